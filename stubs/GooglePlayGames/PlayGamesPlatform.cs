// Stand-in of the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform): not the real sign-in service; it refuses every sign-in unless a test's own AcceptNextSignIn call lets the next one through.
using System;
using System.Collections.Generic;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;
        static bool acceptNext;
        static bool signedIn;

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
            signedIn = acceptNext;
            acceptNext = false;
            if (callback != null)
            {
                callback(signedIn);
            }
        }

        public bool IsAuthenticated()
        {
            return signedIn;
        }

        public void SignOut()
        {
            signedIn = false;
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reportedAchievements.Add(achievementID);
            if (callback != null)
            {
                callback(signedIn);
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
                callback(signedIn);
            }
        }

        // Control surface for tests: lets the next sign-in succeed.
        public static void AcceptNextSignIn()
        {
            acceptNext = true;
        }

        // Control surface for tests: forgets what was sent and signs out; sign-ins are refused again.
        public static void Reset()
        {
            acceptNext = false;
            signedIn = false;
            reportedAchievements.Clear();
            cloudSaves.Clear();
            signInRequests = 0;
        }
    }
}
