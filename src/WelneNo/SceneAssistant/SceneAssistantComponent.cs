/*
 * Holds, on a scene object, a list of entries that each pair a Unity object with a parameter name
 * and two stored values, one for development and one for builds. ControlledParameterValue keeps
 * one value from a fixed set of Unity and basic types in a matching field and records which in
 * tag, so store and get round-trip a value through a boxed object.
 */
using UnityEngine;
using System.Collections.Generic;using System;

namespace WelneNo.SceneAssistant
{
	public class SceneAssistantComponent : MonoBehaviour
	{
		public List<ControlledObject> controlledObjects = new List<ControlledObject>();
	}

	[System.Serializable]
	public class ControlledObject
	{
		public UnityEngine.Object target;
		public UnityEngine.Object target_cache;

		public System.Enum menu;
		public string controlledParameter;
		public ControlledParameterValue controlledParameterValue_Dev;
		public ControlledParameterValue controlledParameterValue_Build;

		public ControlledObject(UnityEngine.Object target)
		{
			this.target = target;
		}

		/// <summary>
		/// Both value fields receive the same instance, so until one is replaced, storing into the
		/// development value also changes the build value.
		/// </summary>
		public ControlledObject(UnityEngine.Object target, string controlledParameter, ControlledParameterValue controlledParameterValue)
		{
			this.target = target;
			this.controlledParameter = controlledParameter;
			this.controlledParameterValue_Dev = controlledParameterValue;
			this.controlledParameterValue_Build = controlledParameterValue;
		}
	}

	[System.Serializable]
	public class ControlledParameterValue
	{
		//strong typing
		public int intValue;
		public float floatValue;
		public bool boolValue;
		public string stringValue;
		public Vector2 vector2Value;
		public Vector3 vector3Value;
		public Vector4 vector4Value;
		public Color colorValue;
		public Quaternion quaternionValue;
		public Component componentValue;
		public GameObject gameObjectValue;
		public UnityEngine.Object objectValue;
		/// <summary>
		/// Selects which field get returns; fields from earlier stores keep their old contents but
		/// are ignored once tag changes.
		/// </summary>
		public VariableType tag;
		public bool trackValue;

		public void store(object value)
		{
			// Null leaves every field and tag unchanged.
			if (value != null)
			{
				// Matching is on the exact runtime type, so at most one branch runs and subclasses
				// are not caught: a Transform or Material matches no branch and leaves tag as it
				// was, and componentValue is never set here.
				if (value.GetType() == typeof(int))
				{
					this.intValue = (int)value;
					this.tag = VariableType.Int;
				}
				if (value.GetType() == typeof(float))
				{
					this.floatValue = (float)value;
					this.tag = VariableType.Float;
				}
				if (value.GetType() == typeof(bool))
				{
					this.boolValue = (bool)value;
					this.tag = VariableType.Bool;
				}
				if (value.GetType() == typeof(string))
				{
					this.stringValue = (string)value;
					this.tag = VariableType.String;
				}
				if (value.GetType() == typeof(Vector2))
				{
					this.vector2Value = (Vector2)value;
					this.tag = VariableType.Vector2;
				}
				if (value.GetType() == typeof(Vector3))
				{
					this.vector3Value = (Vector3)value;
					this.tag = VariableType.Vector3;
				}
				if (value.GetType() == typeof(Vector4))
				{
					this.vector4Value = (Vector4)value;
					this.tag = VariableType.Vector4;
				}
				if (value.GetType() == typeof(Quaternion))
				{
					this.quaternionValue = (Quaternion)value;
					this.tag = VariableType.Quaternion;
				}
				if (value.GetType() == typeof(Color))
				{
					this.colorValue = (Color)value;
					this.tag = VariableType.Color;
				}
				if (value.GetType() == typeof(GameObject))
				{
					this.gameObjectValue = (GameObject)value;
					this.tag = VariableType.GameObject;
				}
				if (value.GetType() == typeof(UnityEngine.Object))
				{
					this.objectValue = (UnityEngine.Object)value;
					this.tag = VariableType.Object;
				}
			}
		}

		public System.Object get ()
		{
			if (tag == VariableType.Int)
			{
				return this.intValue;
			}
			if (tag == VariableType.Float)
			{
				return this.floatValue;
			}
			if (tag == VariableType.Bool)
			{
				return this.boolValue;
			}
			if (tag == VariableType.String)
			{
				return this.stringValue;
			}
			if (tag == VariableType.Vector2)
			{
				return this.vector2Value;
			}
			if (tag == VariableType.Vector3)
			{
				return this.vector3Value;
			}
			if (tag == VariableType.Vector4)
			{
				return this.vector4Value;
			}
			if (tag == VariableType.Quaternion)
			{
				return this.quaternionValue;
			}
			if (tag == VariableType.Color)
			{
				return this.colorValue;
			}
			if (tag == VariableType.GameObject)
			{
				return this.gameObjectValue;
			}
			if (tag == VariableType.Object)
			{
				return this.objectValue;
			}
			// Reached when tag names a type without a branch above, such as one that store never
			// sets.
			return null;
		}
	}
}
