// Stand-in for PlayMaker (HutongGames): FSM variables. Not Hutong Games' code; written from the game's calls.
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public enum VariableType { Float, Int, Bool, GameObject, String }

	/// <summary>A variable an FSM can name; an action field holding the same object is bound to it.</summary>
	public abstract class NamedVariable
	{
		public string Name;

		protected NamedVariable(string name)
		{
			Name = name;
		}

		public abstract VariableType VariableType { get; }
	}

	public class FsmFloat : NamedVariable
	{
		public float Value;

		public FsmFloat(string name = "") : base(name)
		{
		}

		public override VariableType VariableType
		{
			get { return VariableType.Float; }
		}

		public static implicit operator FsmFloat(float value)
		{
			return new FsmFloat { Value = value };
		}
	}

	public class FsmInt : NamedVariable
	{
		public int Value;

		public FsmInt(string name = "") : base(name)
		{
		}

		public override VariableType VariableType
		{
			get { return VariableType.Int; }
		}
	}

	public class FsmBool : NamedVariable
	{
		public bool Value;

		public FsmBool(string name = "") : base(name)
		{
		}

		public override VariableType VariableType
		{
			get { return VariableType.Bool; }
		}
	}

	public class FsmString : NamedVariable
	{
		public string Value = "";

		public FsmString(string name = "") : base(name)
		{
		}

		public override VariableType VariableType
		{
			get { return VariableType.String; }
		}
	}

	public class FsmGameObject : NamedVariable
	{
		public GameObject Value;

		public FsmGameObject(string name = "") : base(name)
		{
		}

		public override VariableType VariableType
		{
			get { return VariableType.GameObject; }
		}
	}

	/// <summary>A value of any type: fixed (Type and the xValue fields), or read from NamedVar when that is set.</summary>
	public class FsmVar
	{
		VariableType type;
		float f;
		int i;
		bool b;
		public NamedVariable NamedVar;

		public VariableType Type
		{
			get { return NamedVar?.VariableType ?? type; }
			set { type = value; }
		}

		public float floatValue
		{
			get { return NamedVar is FsmFloat v ? v.Value : f; }
			set { f = value; }
		}

		public int intValue
		{
			get { return NamedVar is FsmInt v ? v.Value : i; }
			set { i = value; }
		}

		public bool boolValue
		{
			get { return NamedVar is FsmBool v ? v.Value : b; }
			set { b = value; }
		}
	}

	/// <summary>The variables of one FSM, or the globals (GlobalVariables).</summary>
	public class FsmVariables
	{
		public static FsmVariables GlobalVariables
		{
			get { return PlayMakerGlobals.Instance.Variables; }
		}

		public FsmFloat[] FloatVariables = new FsmFloat[0];
		public FsmInt[] IntVariables = new FsmInt[0];
		public FsmBool[] BoolVariables = new FsmBool[0];
		public FsmString[] StringVariables = new FsmString[0];

		static T Find<T>(T[] vars, string name) where T : NamedVariable
		{
			return vars?.FirstOrDefault(v => v.Name == name);
		}

		/// <summary>Any type; null when absent.</summary>
		public NamedVariable FindVariable(string name)
		{
			return (NamedVariable)Find(FloatVariables, name) ?? Find(IntVariables, name) ?? (NamedVariable)Find(BoolVariables, name) ?? Find(StringVariables, name);
		}

		public FsmInt FindFsmInt(string name)
		{
			return Find(IntVariables, name);
		}

		public FsmInt GetFsmInt(string name)
		{
			return Find(IntVariables, name);
		}

		public FsmBool FindFsmBool(string name)
		{
			return Find(BoolVariables, name);
		}

		public FsmString FindFsmString(string name)
		{
			return Find(StringVariables, name);
		}
	}
}
