// Stand-in of the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform): not the real sign-in service; it refuses every sign-in.
using System;
using System.Collections.Generic;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;

        // Control surface for tests: what reached the service (nothing is accepted while no one is signed in).
        public static readonly List<string> reportedAchievements = new List<string>();
        public static readonly List<byte[]> cloudSaves = new List<byte[]>();
        public static int signInRequests;

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        public void Authenticate(Action<bool> callback)
        {
            signInRequests++;
            if (callback != null)
            {
                callback(false);
            }
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        public void SignOut()
        {
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reportedAchievements.Add(achievementID);
            if (callback != null)
            {
                callback(false);
            }
        }

        public void ShowAchievementsUI()
        {
        }

        public void SaveToCloud(string fileName, byte[] data, TimeSpan totalPlayTime, Action<bool> callback)
        {
            cloudSaves.Add(data);
            if (callback != null)
            {
                callback(false);
            }
        }

        // Control surface for tests: forgets what was sent.
        public static void Reset()
        {
            reportedAchievements.Clear();
            cloudSaves.Clear();
            signInRequests = 0;
        }
    }
}
