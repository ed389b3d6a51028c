using UnityEngine;

namespace WelneNo
{
	/// <summary>
	/// A component whose game loop stops while the game is paused, and which hears GameState's pause and
	/// resume for as long as it lives.
	/// </summary>
	public class PausableMonoBehaviour : MonoBehaviour
	{
		void Awake()
		{
			GameState.OnPauseGame += OnPauseGame;
			GameState.OnResumeGame += OnResumeGame;
		}

		void Start()
		{
			_Start();
		}

		public virtual void Update()
		{
			if (GameState.gameState != GameState.eGameState.Paused)
			{
				GameUpdateLoop();
			}
		}

		void OnDestroy()
		{
			GameState.OnPauseGame -= OnPauseGame;
			GameState.OnResumeGame -= OnResumeGame;
			_OnDestroy();
		}

		public virtual void _Start()
		{
		}

		public virtual void GameUpdateLoop()
		{
		}

		public virtual void _OnDestroy()
		{
		}

		public virtual void OnPauseGame()
		{
		}

		public virtual void OnResumeGame()
		{
		}
	}
}
