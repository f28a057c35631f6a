// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms (Game Center / Play Games
// sign-in, scores, achievements, leaderboard UI): the local user is never signed in, so sign-in
// and reports fail.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private class LocalUser : SocialPlatforms.ILocalUser
        {
            public string userName { get { return ""; } }
            public string id { get { return ""; } }
            public Texture2D image { get { return null; } }
            public bool authenticated { get { return false; } }

            public void Authenticate(Action<bool> callback)
            {
                callback(false);
            }
        }

        private static readonly LocalUser msLocalUser = new LocalUser();

        public static SocialPlatforms.ILocalUser localUser
        {
            get { return msLocalUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback(false);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback(false);
        }

        /// <summary>Shows nothing: there is no platform UI, only a log line.</summary>
        public static void ShowLeaderboardUI()
        {
            Debug.Log("Social: leaderboard UI (not signed in)");
        }

        public static void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements UI (not signed in)");
        }
    }
}
