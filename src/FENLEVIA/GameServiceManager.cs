/*
 * Wraps the VoxelBusters NativePlugins game services for a single leaderboard.
 * InitGameServiceManager reads the first configured leaderboard's global ID, and both showing and
 * reporting use that ID. ShowHighScoreRanking signs in first when needed and opens the board from
 * the sign-in success callback. isShowing refuses a second leaderboard UI until the close callback
 * clears it. Results of sign-in, sign-out and score reports are only logged.
 */
using UnityEngine;
using UnityEngine.UI;
using FENLEVIA.UI;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;
using FENLEVIA.Util;

namespace FENLEVIA
{  
	public class GameServiceManager : Singleton<GameServiceManager>
    {
		private string highScoreID;
		private bool isShowing;
		
		public void InitGameServiceManager()
		{	
			if (NPSettings.GameServicesSettings.LeaderboardMetadataCollection != null)
			{
				// Only element 0 is used. An empty collection throws here, and a null collection
				// leaves highScoreID null.
				highScoreID = NPSettings.GameServicesSettings.LeaderboardMetadataCollection[0].GlobalID;
			}
		}

		public void LoginGameService(System.Action onSignedIn = null)
		{
			// When the services are unavailable, this returns without calling onSignedIn, so a
			// leaderboard show waiting on sign-in never happens.
			if( !NPBinding.GameServices.IsAvailable() )
			{
				return;
			}

			NPBinding.GameServices.LocalUser.Authenticate((_success, _error) =>
			{
				if(_success)
				{
					UnityEngine.Debug.Log("Sign-In Successfully");
					
					UnityEngine.Debug.Log("Local User Details : " + NPBinding.GameServices.LocalUser.ToString());
					if (onSignedIn != null) { onSignedIn(); }
				}
				else
				{
					UnityEngine.Debug.Log("Sign-In Failed with error " + _error);
				}
			});	
		}
		
		public void SignOutGameService()
		{
			NPBinding.GameServices.LocalUser.SignOut((_success, _error) =>
			{
				if(_success)
				{
					UnityEngine.Debug.Log("Local user is signed out successfully!");
				}
				else
				{
					UnityEngine.Debug.Log("Request to signout local user failed.");
					UnityEngine.Debug.Log(string.Format("Error= {0}.", _error.GetPrintableString()));
				}
			});				
		}
		
		/// <summary>
		/// Authentication is asynchronous, so a sign-in started here shows the leaderboard once it
		/// has succeeded.
		/// </summary>
		public void ShowHighScoreRanking()
		{
			if(!NPBinding.GameServices.LocalUser.IsAuthenticated)
			{
				LoginGameService(() => ShowLeaderBoard(highScoreID));
				return;
			}	
			ShowLeaderBoard(highScoreID);
		}

        private void ShowLeaderBoard(string globalID)
        {
			if (isShowing) { return; }

			isShowing = true;

			// The time scope is fixed to the weekly view.
			NPBinding.GameServices.ShowLeaderboardUIWithGlobalID(globalID, eLeaderboardTimeScope.WEEK, (_error) =>
            {
				// isShowing is cleared only when this callback runs; until then, every
				// ShowLeaderBoard call returns early.
				isShowing = false;
				UnityEngine.Debug.Log("Closed leaderboard UI." + _error);
			});
		}
		
		public void ReportHighScore(int score)
		{
			// Relies on highScoreID, which InitGameServiceManager sets, so that method must run
			// first.
			ReportScore(highScoreID, score);
		}
		
		private void ReportScore(string globalID, int score)
		{
			Debug.Log("hiscoreID: " + globalID);

			NPBinding.GameServices.ReportScoreWithGlobalID(globalID, score, (_success, _error)=>{
				//Called when score finishes reporting.
				if (_success)
				{
					Debug.Log(string.Format("[GS] Request to report score to leaderboard with GID= {0} finished successfully.", globalID));
					
					//Print reported score for reference.
					Debug.Log(string.Format("[GS] New score= {0}.", score));
				}
				else
				{
					Debug.Log(string.Format("[GS] Request to report score to leaderboard with GID= {0} failed.", globalID));
					Debug.Log(string.Format("[GS] Error= {0}.", _error.GetPrintableString()));
				}
			});
		}

		private void OnLoadScoresFinished(Score[] _scores, Score _localUserScore, string _error)
		{
			Debug.Log("[GS] OnLoad Score Finished");
		}
	}

}
