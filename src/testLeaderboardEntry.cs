/// <summary>
/// A row of the leaderboard table.
/// </summary>
public struct testLeaderboardEntry
{
	public string username;
	public int rank;
	public int highscore;
}
