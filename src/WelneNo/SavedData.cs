namespace WelneNo
{
	/// <summary>
	/// What a save holds: level progress, score and whether subtitles are shown. Written as XML.
	/// </summary>
	public class SavedData
	{
		public int progress;
		public int score;
		public bool toggleSubtitles = true;

		public int getProgress()
		{
			return progress;
		}

		public void setProgress(int progress)
		{
			this.progress = progress;
		}

		public int getScore()
		{
			return score;
		}

		public void setScoreAbsolute(int score)
		{
			this.score = score;
		}

		public bool getToggleSubtitles()
		{
			return toggleSubtitles;
		}

		public void setToggleSubtitles(bool toggleSubtitles)
		{
			this.toggleSubtitles = toggleSubtitles;
		}
	}
}
