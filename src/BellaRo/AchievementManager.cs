/*
 * Turns the game's own achievement keys into platform ids and passes completion reports to Unity's
 * Social API through one shared instance. ReportProgressWithMaxProgress looks the key up and hands
 * the id to ReportProgress at 100 percent. ReportProgress logs the report, sends it, and logs a
 * warning if the platform's callback says it failed. No report is retried or stored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo
{
    /// <summary>
    /// Reports achievements through Unity's Social API (Game Center, Google Play Games). The game
    /// names each achievement by a key of its own (UserStatRecorder); the platform ids are those of
    /// GPGSIds.
    /// </summary>
    public class AchievementManager
    {
        /// <summary>
        /// A key that is not listed here is never reported; ReportProgressWithMaxProgress only logs
        /// a warning for it, so each new achievement key needs an entry here.
        /// </summary>
        private static readonly Dictionary<string, string> mPlatformIds = new Dictionary<string, string>
        {
            { "ACHIEVEMENT_ID_EXPLORE_50", GPGSIds.achievement_explorer },
            { "ACHIEVEMENT_ID_EXPLORE_500", GPGSIds.achievement_great_explorer },
            { "ACHIEVEMENT_ID_EXPLORE_5000", GPGSIds.achievement_legendary_explorer },
            { "ACHIEVEMENT_ID_WIN_5", GPGSIds.achievement_beginners_luck },
            { "ACHIEVEMENT_ID_WIN_50", GPGSIds.achievement_space_commander },
            { "ACHIEVEMENT_ID_WIN_500", GPGSIds.achievement_supreme_commander },
            { "ACHIEVEMENT_ID_GOLD_GAINED_1000", GPGSIds.achievement_pocket_money },
            { "ACHIEVEMENT_ID_GOLD_GAINED_100000", GPGSIds.achievement_breadwinner },
            { "ACHIEVEMENT_ID_GOLD_GAINED_1000000", GPGSIds.achievement_millionaire },
            { "ACHIEVEMENT_ID_GOLD_SPENT_1000", GPGSIds.achievement_customer },
            { "ACHIEVEMENT_ID_GOLD_SPENT_10000", GPGSIds.achievement_big_spender },
            { "ACHIEVEMENT_ID_GOLD_SPENT_100000", GPGSIds.achievement_vip },
            { "ACHIEVEMENT_ID_PLAY_TIME_1H", GPGSIds.achievement_new_commander },
            { "ACHIEVEMENT_ID_PLAY_TIME_10H", GPGSIds.achievement_regular_commander },
            { "ACHIEVEMENT_ID_PLAY_TIME_100H", GPGSIds.achievement_veteran_commander }
        };

        /// <summary>
        /// Made on the first read of Instance and kept for the rest of the run; no other code shown
        /// sets it.
        /// </summary>
        private static AchievementManager mInstance;

        public static AchievementManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new AchievementManager();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Reports the achievement of the game's key as complete.
        /// </summary>
        public void ReportProgressWithMaxProgress(string key)
        {
            string id;
            if (mPlatformIds.TryGetValue(key, out id))
            {
                // 100 is the Social API's full completion, so "ACHIEVEMENT_ID_WIN_5" becomes
                // GPGSIds.achievement_beginners_luck reported at 100 percent.
                ReportProgress(id, 100f);
            }
            else
            {
                Debug.LogWarning("AchievementManager - unknown achievement: " + key);
            }
        }

        /// <summary>
        /// percent is 0 to 100 of the achievement with that platform id.
        /// </summary>
        public void ReportProgress(string id, float percent)
        {
            Debug.Log(string.Format("AchievementManager - report {0}: {1}%", id, percent));
            // The callback runs when the platform answers, and a failed report is only logged.
            Social.ReportProgress(id, percent, (bool success) =>
            {
                if (!success)
                {
                    Debug.LogWarning("AchievementManager - not reported: " + id);
                }
            });
        }

        public void ShowAchievementUIGameCenter()
        {
            // Opens the platform's own achievements screen through the Social API, whatever
            // platform the method's name mentions.
            Social.ShowAchievementsUI();
        }
    }
}
