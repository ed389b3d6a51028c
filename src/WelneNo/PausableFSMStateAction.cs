using HutongGames.PlayMaker;

namespace WelneNo
{
	/// <summary>
	/// A PlayMaker action whose update stops while the game is paused, and which hears GameState's pause and
	/// resume while its state is active.
	/// </summary>
	public class PausableFSMStateAction : FsmStateAction
	{
		public override void Awake()
		{
			_Awake();
		}

		public override void OnEnter()
		{
			GameState.OnPauseGame += OnPauseGame;
			GameState.OnResumeGame += OnResumeGame;
			_OnEnter();
		}

		public override void OnUpdate()
		{
			if (GameState.gameState != GameState.eGameState.Paused)
			{
				GameUpdateLoop();
			}
		}

		public override void OnExit()
		{
			GameState.OnPauseGame -= OnPauseGame;
			GameState.OnResumeGame -= OnResumeGame;
			_OnExit();
		}

		public virtual void _Awake()
		{
		}

		public virtual void _OnEnter()
		{
		}

		public virtual void GameUpdateLoop()
		{
		}

		public virtual void _OnExit()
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
