/*
 * Animates the pause menu background while the game is paused. Pausing restores the original
 * colour and starts a coroutine that shifts the blue channel each frame. Resuming stops that
 * coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace WelneNo
{
	public class PauseMenu : PausableMonoBehaviour {

		private Coroutine gradientColor;
		public GameObject background;
		private Color origColor;
		private Image bgColor;

		public override void _Start () {
			gradientColor = null;
			if (background != null) {
				bgColor = background.GetComponent<Image>();
				if (bgColor != null) {
					origColor = bgColor.color;
				}
			}
		}

		public override void OnPauseGame () {
			if (bgColor != null) {
				bgColor.color = origColor;
			}
			gradientColor = StartCoroutine (animateColor ());
		}

		public override void OnResumeGame () {
			StopCoroutine (gradientColor); 
			gradientColor = null;
		}

		IEnumerator animateColor () {
			float t = 0.1f;
			while (true) {
				if (bgColor != null) {
					// Blue follows sin(t), with t starting at 0.1 and rising 0.05 per frame, so
					// one full cycle takes about 126 frames (2π / 0.05).
					bgColor.color = new Color (bgColor.color.r, bgColor.color.g, Mathf.Sin(t), bgColor.color.a);
					t += 0.05f;
				}
				yield return null;
			}
		}
	}
}
