// Stands in for VoxelBusters Native Plugins (game services) and VoxelBusters.Utility: a local sign-in, scores kept in memory, leaderboards printed.
using System.Linq;
using System.Text.Json;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    /// <summary>
    /// Every completion callback in this stub runs synchronously before the calling method returns,
    /// and sign-in always succeeds with no dialog, whereas the real plugin finishes these
    /// operations later through the platform's game service.
    /// </summary>
    public delegate void AuthenticationCompletion(bool _success, string _error);
    public delegate void SignOutCompletion(bool _success, string _error);
    public delegate void GameServiceViewClosed(string _error);

    public enum eLeaderboardTimeScope { WEEK }

    public class Score
    {
        public delegate void ReportScoreCompletion(bool _success, string _error);
    }

    public class LeaderboardMetadata
    {
        public string GlobalID;
    }

    public class GameServicesSettings
    {
        public LeaderboardMetadata[] LeaderboardMetadataCollection;
    }

    // Reads Resources/NPSettings: { "leaderboards": [ { "GlobalID": "..." } ] }
    public static class NPSettings
    {
        static GameServicesSettings settings;

        public static GameServicesSettings GameServicesSettings
        {
            get
            {
                if (settings == null)
                {
                    JsonElement boards = JsonDocument.Parse(Resources.Load<TextAsset>("NPSettings").text).RootElement.GetProperty("leaderboards");
                    settings = new GameServicesSettings
                    {
                        LeaderboardMetadataCollection = boards.EnumerateArray().Select(b => new LeaderboardMetadata { GlobalID = b.GetProperty("GlobalID").GetString() }).ToArray()
                    };
                }
                return settings;
            }
        }
    }

    public static class NPBinding
    {
        public static GameServices GameServices { get; } = new GameServices();
    }

    public class GameServices
    {
        const string notAuthenticated = "The requested operation could not be completed because local player has not been authenticated.";
        // leaderboard id -> the local user's best score
        readonly Dictionary<string, long> best = new Dictionary<string, long>();

        public LocalUser LocalUser { get; } = new LocalUser();

        public bool IsAvailable() { return true; }

        public void ReportScoreWithGlobalID(string _leaderboardGID, long _score, Score.ReportScoreCompletion _onCompletion)
        {
            if (!LocalUser.IsAuthenticated) { _onCompletion(false, notAuthenticated); return; }
            if (!best.TryGetValue(_leaderboardGID, out long old) || _score > old)
                best[_leaderboardGID] = _score;
            _onCompletion(true, null);
        }

        // Prints the board instead of showing it, then reports it closed.
        public void ShowLeaderboardUIWithGlobalID(string _leaderboardGID, eLeaderboardTimeScope _timeScope, GameServiceViewClosed _onCompletion)
        {
            if (!LocalUser.IsAuthenticated) { _onCompletion(notAuthenticated); return; }
            Debug.Log("[leaderboard] " + _leaderboardGID + " " + _timeScope + ": "
                + (best.TryGetValue(_leaderboardGID, out long score) ? "1. " + LocalUser.Name + " " + score : "no scores"));
            _onCompletion(null);
        }
    }

    public class LocalUser
    {
        public string Name { get { return "Player"; } }
        public bool IsAuthenticated { get; private set; }

        public void Authenticate(AuthenticationCompletion _onCompletion)
        {
            IsAuthenticated = true;
            _onCompletion(true, null);
        }

        public void SignOut(SignOutCompletion _onCompletion)
        {
            IsAuthenticated = false;
            _onCompletion(true, null);
        }

        public override string ToString()
        {
            return "[LocalUser: Name=" + Name + ", IsAuthenticated=" + IsAuthenticated + "]";
        }
    }
}

namespace VoxelBusters.Utility
{
    public static class StringExtensions
    {
        public static string GetPrintableString(this string _string) { return _string ?? "NULL"; }
    }
}
