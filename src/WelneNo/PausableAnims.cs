/*
 * Holds layer indices and playback fields; its pause and resume overrides are empty and change
 * nothing.
 */
using UnityEngine;

namespace WelneNo
{
	public class PausableAnims : PausableMonoBehaviour
	{	
		public int[] layers;

		private float animPos;
		private float animSpeed;
		private float animStateName;

		public override void OnPauseGame()
		{

		}

		public override void OnResumeGame()
		{
		}
	}
}
