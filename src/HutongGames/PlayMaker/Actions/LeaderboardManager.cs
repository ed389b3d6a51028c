using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory(ActionCategory.UnityGUI )]
	[Tooltip("Posts high score to leaderboards.")]
	public class LeaderboardManager : FsmStateAction
	{
		[Tooltip("Put the highest score global here")]
		public FsmInt HighScore;

		[Tooltip("status text to see LB post status")]
		public FsmGameObject statusText;

		[Tooltip("Scroll view content window in which to put downloaded LB data")]
		public FsmGameObject LeaderBoardContent;

		[Tooltip("Put the LeaderBoardRow prefab here")]
		public FsmGameObject LeaderBoardRow;

		[Tooltip("Put the game difficulty global here")]
		public FsmInt gameDifficulty;

		Text txt;

		private Steamworks.SteamLeaderboard_t m_CurrentLeaderboard;

		/// <summary>
		/// Ten slots, matching the -4..+5 range requested in OnUpdate.
		/// </summary>
		private Steamworks.LeaderboardEntry_t[] m_leaderboardEntries = new Steamworks.LeaderboardEntry_t[10];

		private testLeaderboardEntry[] testArray = new testLeaderboardEntry[100];

		// The rows the last download put under the content, removed before the next one is shown.
		private List<GameObject> rows = new List<GameObject>();

		[Tooltip("Number of leaderboard entries to download")]
		public int m_nLeaderboardEntries;

		private Steamworks.CallResult<Steamworks.LeaderboardFindResult_t> m_callResultFindLeaderboard;

		private Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t> m_callResultUploadScore;

		private Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t> m_callResultDownloadScore;

		private bool shouldConnectToLeaderboard = true;
		private bool shouldUploadScore;
		private bool shouldDownloadScores;
		private bool downloadedLeaderboardEntries;

		public override void OnEnter()
		{

			populateTestLeaderBoardEntries ();

			shouldConnectToLeaderboard = true;
			shouldUploadScore = false;

			// New CallResult objects are made on every entry into the state, so callbacks
			// registered on earlier ones are no longer held here.
			m_callResultFindLeaderboard = new Steamworks.CallResult<Steamworks.LeaderboardFindResult_t>();
			m_callResultUploadScore = new Steamworks.CallResult<Steamworks.LeaderboardScoreUploaded_t>();
			m_callResultDownloadScore = new Steamworks.CallResult<Steamworks.LeaderboardScoresDownloaded_t>();

			// statusText must carry a Text component, because txt is written to every frame on
			// easy difficulties.
			txt = statusText.Value.GetComponent<Text>();
		}

		public override void OnUpdate()
		{
			// We will only try to connect to the leaderboard for HARD and HARDCORE mode
			if (gameDifficulty.Value >= 2) {
				if (SteamManager.Initialized) {
	
					if (shouldConnectToLeaderboard == true) {
						//********* GETTING LEADERBOARD HANDLE
						// submit a call to make steamworks search for the "High Score" leaderboard
						shouldConnectToLeaderboard = false;
						FindLeaderboard ("High Score");
					}
		
					if (shouldUploadScore == true) {
						shouldUploadScore = false;

						// ********* UPLOAD SCORE TO LEADERBOARD
						UploadScore (HighScore.Value); // will only run current code if the m_currentLeaderboard has a valid SteamLeaderboard_t struct with a handle.
					}

					if (shouldDownloadScores == true) {
						Debug.Log ("downloadedLeaderboardEntries conditional fired.");
						shouldDownloadScores = false;

						// ********* DOWNLOAD LEADERBOARD SCORES
						DownloadScores (Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 4, 5);

					}
		
					// Set only by a successful OnDownloadScore, so the table is built once per
					// successful download.
					if (downloadedLeaderboardEntries) {
						Debug.Log ("downloadedLeaderboardEntries conditional fired.");
						downloadedLeaderboardEntries = false;
						populateTable ();

					}
		
				} else {
					Debug.Log ("SAL_LeaderboardManager error: no SteamManager instance found.");
				}
			} else {
				Debug.Log ("Easy mode: will not upload score to leaderboard.");
				txt.text = "Easy mode: will not upload score to leaderboard.";
			}

		}

		private void populateTable() {
			float totalHeight = 0f;
			foreach (GameObject row in rows) {
				GameObject.Destroy (row);
			}
			rows.Clear ();
			for( int i = 0; i < m_nLeaderboardEntries; ++i )
			{
						// Instatiate prefab
						GameObject gameObject = GameObject.Instantiate(LeaderBoardRow.Value);
						rows.Add (gameObject);


						// Used only when the prefab has no RectTransform.
						float height = 20f; // set it to something sensible in case there is no rect found.
		float vertMargin = 2f;

						RectTransform gameObjectRectTransform = gameObject.GetComponent<RectTransform>();
						if ( gameObjectRectTransform != null )
						{
							height = (gameObjectRectTransform.rect.height + vertMargin);
						}

						// Sums every row's height so the content can be sized to fit all rows: 10
						// rows of 22 give 220.
						totalHeight += height;

						// Parent it to the content
						gameObject.transform.SetParent( LeaderBoardContent.Value.transform );
						gameObject.transform.localScale = Vector3.one;
						// Rows are stacked downward by their index. With a 20 high row plus the 2
						// margin, row 3 sits at y = -66.
						gameObject.transform.localPosition = new Vector2(0, -height * i );

				GameObject usernameObject = gameObject.transform.FindChild("Name").gameObject;

						if ( usernameObject != null )
						{
							Text textComponent = usernameObject.GetComponent<Text>();
							if ( textComponent != null )
							{
								textComponent.text = Steamworks.SteamFriends.GetFriendPersonaName(m_leaderboardEntries[i].m_steamIDUser);
							}
						}

				GameObject scoreObject = gameObject.transform.FindChild("Score").gameObject;

						if ( scoreObject != null )
						{
				Text textComponent2 = scoreObject.transform.GetComponent<Text>();
							if ( textComponent2 != null )
							{
								textComponent2.text = m_leaderboardEntries[i].m_nScore.ToString();
							}
						}

			}

			// resize the content window
			RectTransform LeaderBoardContentRectTransform = LeaderBoardContent.Value.GetComponent<RectTransform>();

			if (LeaderBoardContentRectTransform != null) {
				// Resizing the content's vertical size lets the scroll view scroll over every
				// placed row.
				LeaderBoardContentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
			}
		}


		private void populateTestLeaderBoardEntries() {
			for( int i = 0; i < testArray.Length; ++i ) {
			
				testArray[i].username = "username";
				testArray[i].rank = i + 1;
				// Integer division gives falling sample scores: rank 1 gets 55000, rank 2 gets
				// 27500, and rank 100 gets 550.
				testArray[i].highscore = 55000/(i+1);
				Debug.Log ("TestLeaderboardEntry " + (i + 1) + " score: " + testArray[i].highscore);
			}
		}


		// Function: DownloadScores()
		// This function attempts to download leaderboard rows relative to the current user.
		// Parameters:
		//   Steamworks.ELeaderboardDataRequest requestType: choose between GlobalAroundUser or Friends
		//   interger: rangeBelow - how many "rows" above the current user you would like included
		//   interger: rangeAbove - how many "rows" below the current user you would like included
		public bool DownloadScores( Steamworks.ELeaderboardDataRequest requestType, int rangeBelow, int rangeAbove )
		{
			// A handle of 0 means OnFindLeaderboard has not stored a found leaderboard yet.
			if ( m_CurrentLeaderboard.m_SteamLeaderboard == 0 )
			{
				// leaderboard not found
				Debug.Log ("DownloadScore() failed.");
				return false;
			}

			// Taking the absolute value lets callers pass either 4 or -4 and get the same range.
			rangeBelow = Mathf.Abs (rangeBelow); // range below is an absolute value (number of rows)

			// The range below is passed negated, so the call from OnUpdate (4, 5) asks for rows
			// -4..+5 around the user. That is at most 10 rows (4 before, the user, 5 after), which
			// fits the 10-slot array.
			Steamworks.SteamAPICall_t hSteamAPICall = Steamworks.SteamUserStats.DownloadLeaderboardEntries( m_CurrentLeaderboard, requestType, -rangeBelow, rangeAbove );
			m_callResultDownloadScore.Set( hSteamAPICall, OnDownloadScore );

			return true;
		}

		public void OnDownloadScore( Steamworks.LeaderboardScoresDownloaded_t pResult, bool bIOFailure )
		{
			if ( bIOFailure == false )
			{
				// Caps at 10 because m_leaderboardEntries has only 10 slots, and a larger count
				// would index past the array.
				m_nLeaderboardEntries = Mathf.Min( pResult.m_cEntryCount, m_leaderboardEntries.Length );
				for ( int i = 0; i < m_nLeaderboardEntries; i++ )
				{
					// null and 0 request no extra detail values per entry.
					Steamworks.SteamUserStats.GetDownloadedLeaderboardEntry( pResult.m_hSteamLeaderboardEntries, i, out m_leaderboardEntries[i], null, 0); 

					Debug.Log("User: " + Steamworks.SteamFriends.GetFriendPersonaName(m_leaderboardEntries[i].m_steamIDUser) + "Score: " + m_leaderboardEntries[i].m_nScore);
				}
				shouldDownloadScores = false;
				downloadedLeaderboardEntries = true;
			}
			else
			{
				// On an IO failure, the download is requested again on the next frame.
				shouldDownloadScores = true;
			}
		}

		public void FindLeaderboard( string leaderboardName ) {
			Steamworks.SteamAPICall_t hSteamApiCall = Steamworks.SteamUserStats.FindLeaderboard(leaderboardName);

			m_callResultFindLeaderboard.Set( hSteamApiCall, OnFindLeaderboard );

		}

		public void OnFindLeaderboard( Steamworks.LeaderboardFindResult_t pResult, bool bIOFailure )
		{
			if (pResult.m_bLeaderboardFound == 0 || bIOFailure) {
				Debug.Log ("Leaderboard could not be found!");
				if (txt != null) {
					txt.text = "Leaderboard could not be found!";
				}

				// Setting the flag again makes OnUpdate retry the search on the next frame.
				shouldConnectToLeaderboard = true;
				return;
			} 

			m_CurrentLeaderboard = pResult.m_hSteamLeaderboard;
			Debug.Log ("OnFindLeaderboard success: managed to assign handle to leaderboard " + m_CurrentLeaderboard.ToString() + ".");
			shouldConnectToLeaderboard = false;
			shouldUploadScore = true;
			// Both flags are set together. OnUpdate checks upload before download, so the upload
			// call is issued first in the same frame.
			shouldDownloadScores = true;

		}

		// Function: UploadScore()
		// This function attempts to upload a given score. It first will check that it found a SteamLeaderboard_t with all the proper details,
		// if it didn't the function will return a false
		// parameters:
		//   score: the score being posted
		public bool UploadScore( int score)
		{
			if ( m_CurrentLeaderboard.m_SteamLeaderboard == 0 ) // if there is no proper handle for currentLeaderboard
			{
				Debug.Log ( "UploadScore() failed.");
				return false;
			}

			// KeepBest has Steam keep the better of the stored score and this one, so a lower
			// score doesn't replace a higher one.
			Steamworks.SteamAPICall_t hSteamAPICall = Steamworks.SteamUserStats.UploadLeaderboardScore( m_CurrentLeaderboard, Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0 );

			m_callResultUploadScore.Set( hSteamAPICall, OnUploadScore );

			return true;
		}

		public void OnUploadScore( Steamworks.LeaderboardScoreUploaded_t pResult, bool bIOFailure )
		{

			if ( pResult.m_bSuccess == 0 || bIOFailure)
			{
				Debug.Log( "Posting to Steam Leaderboards..."); // False equals failed success. m_bSuccess if set to whether or not the submit actually happened.
				if (txt != null) {
					txt.text = "Posting to Steam Leaderboards...";
				}
				// A failed upload is retried on the next OnUpdate frame.
				shouldUploadScore = true;

			} else if (pResult.m_bSuccess == 1) {
				Debug.Log( "Score uploaded to Steam Leaderboards."); // True equals successful.
				if (txt != null) {
					txt.text = "Score uploaded to Steam Leaderboards.";
				}
				shouldUploadScore = false;

			}

		}

	}


}
