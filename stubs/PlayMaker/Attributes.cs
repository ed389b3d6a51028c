// Stand-in for PlayMaker (HutongGames): the action attributes. Not Hutong Games' code; written from the game's calls.
using System;

namespace HutongGames.PlayMaker
{
	public enum ActionCategory { Audio, Steamworks, UnityGUI }

	public class ActionCategoryAttribute : Attribute
	{
		public readonly ActionCategory Category;

		public ActionCategoryAttribute(ActionCategory category)
		{
			Category = category;
		}
	}

	public class TooltipAttribute : Attribute
	{
		public readonly string Text;

		public TooltipAttribute(string text)
		{
			Text = text;
		}
	}

	public class RequiredFieldAttribute : Attribute
	{
	}
}
