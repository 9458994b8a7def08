using UnityEngine;
using System;

namespace BellaRo
{
    /// <summary>
    /// Player preferences wrapper.
    /// Use this class when get/set info from player preferences.
    /// </summary>
    public class PlayerPrefsWrapper
    {
        #region Constructor

        public PlayerPrefsWrapper()
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Get and set value for get last open date.
        /// </summary>
        /// <value>The last open date.</value>
        public static DateTime LastOpenGamedate
        {
            get
            {
                DateTime lastOpenDate = DateTime.MinValue;
                try
                {
                    if (PlayerPrefs.HasKey("LastOpenGamedate"))
                    {
                        string lastDateString = PlayerPrefs.GetString("LastOpenGamedate", string.Empty);
                        lastOpenDate = DateTime.Parse(lastDateString);
                    }
                }
                catch (Exception exp)
                {
                    Debug.Log("Error occurred while trying to get LastOpenGamedate from PlayerPrefs:\n" + exp.Message);
                }

                return lastOpenDate;
            }

            set
            {
                string lastOpenGameDate = value.ToString();
                PlayerPrefs.SetString("LastOpenGamedate", lastOpenGameDate);
            }

        }

        /// <summary>
        /// Get and set value for get open game count.
        /// </summary>
        /// <value>The open game count.</value>
        public static int OpenGameCount
        {
            get
            {
                int openGameCount = PlayerPrefs.GetInt("OpenGameCount", 0);
                return openGameCount;
            }

            set
            {
                PlayerPrefs.SetInt("OpenGameCount", value);
            }

        }

        /// <summary>
        /// Get and set value for get mute BGM (back ground music).
        /// </summary>
        /// <value><c>true</c> if mute BGM; otherwise, <c>false</c>.</value>
        public static bool SoundBMG
        {
            get
            {
                int muteBGM = PlayerPrefs.GetInt("SoundBMG", 0);
                return muteBGM == 1;
            }

            set
            {
                PlayerPrefs.SetInt("SoundBMG", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Get and set value for get mute BGM (back ground music).
        /// </summary>
        /// <value><c>true</c> if mute BGM; otherwise, <c>false</c>.</value>
        public static bool MuteBMG
        {
            get
            {
                int muteBGM = PlayerPrefs.GetInt("MuteBMG", 0);
                return muteBGM == 1;
            }

            set
            {
                PlayerPrefs.SetInt("MuteBMG", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Get and set value for get mute SFX (sound effect).
        /// </summary>
        /// <value><c>true</c> if mute SFX; otherwise, <c>false</c>.</value>
        public static bool MuteSFX
        {
            get
            {
                int muteBGM = PlayerPrefs.GetInt("MuteSFX", 0);
                return muteBGM == 1;
            }

            set
            {
                PlayerPrefs.SetInt("MuteSFX", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Get and set value for get enable vibration.
        /// </summary>
        /// <value><c>true</c> if enable vibration; otherwise, <c>false</c>.</value>
        public static bool EnableVibration
        {
            get
            {
                int enableVibrator = PlayerPrefs.GetInt("EnableVibration", 0);
                return enableVibrator == 1;
            }

            set
            {
                PlayerPrefs.SetInt("EnableVibration", value ? 1 : 0);
            }
        }


        /// <summary>
        /// Get and set value for get if game was over.
        /// </summary>
        /// <value><c>true</c> if this instance is game was over; otherwise, <c>false</c>.</value>
        /// <remark>
        /// This value will be <c>true</c> when values are:
        ///     1 - is now game running in after game battle result scene.
        ///     2 - last game battle result was over.
        /// </remark>
        public static bool GameWasOver
        {
            get
            {
                int gameOver = PlayerPrefs.GetInt("GameWasOver", 0);
                return gameOver == 1;
            }

            set
            {
                PlayerPrefs.SetInt("GameWasOver", value ? 1 : 0);
            }
        }

        #endregion

        #region Daily Reward

        public static void SetMissionManagerRewardFromEnemy(int index, string moduleName)
        {
            PlayerPrefs.SetString(string.Format("MissionMng.RewardFromEnm[{0}]", index), moduleName);
        }

        public static string GetMissionManagerRewardFromEnemy(int index)
        {
            string key = string.Format("MissionMng.RewardFromEnm[{0}]", index);
            return PlayerPrefs.GetString(key, string.Empty);
        }

        #endregion

        #region Battle

        public static string BattleLastShip
        {
            get
            {
                return PlayerPrefs.GetString("battle.lastship", string.Empty);
            }

            set
            {
                PlayerPrefs.SetString("battle.lastship", value);
            }
        }

        #endregion

        /// <summary>
        /// Has followed the Fan Page
        /// </summary>
        public static bool HasFollowedFanPage
        {
            get
            {
                int flag = PlayerPrefs.GetInt("HasFollowedFanPage", 0);
                return flag == 1;
            }
            set
            {
                PlayerPrefs.SetInt("HasFollowedFanPage", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Have already shown the UpdatePatch dialog to user
        /// </summary>
        public static bool HasShownPatchUpdateInfoDialog
        {
            get
            {
                string flagKey = "HasShownUpdatePatchDialog-";
                #if UNITY_ANDROID
                flagKey += "Android";
                #elif UNITY_IOS
                flagKey += "IOS";
                #endif

                flagKey += "-1.6.0";

                int flag = PlayerPrefs.GetInt(flagKey, 0);
                return flag == 1;
            }

            set
            {

                string flagKey = "HasShownUpdatePatchDialog-";
                #if UNITY_ANDROID
                flagKey += "Android";
                #elif UNITY_IOS
                flagKey += "IOS";
                #endif

                flagKey += "-1.6.0";
                PlayerPrefs.SetInt(flagKey, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Has Special Offer given
        /// </summary>
        public static bool HasSpecialOfferGiven
        {
            get
            {
                int flag = PlayerPrefs.GetInt("SpecialOffer001_HasBeenGiven", 0);
                return flag == 1;
            }

            set
            {
                PlayerPrefs.SetInt("SpecialOffer001_HasBeenGiven", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Last played, who login username
        /// </summary>
        public static string LastPlayedUsername
        {
            get
            {
                if (PlayerPrefs.HasKey("LastPlayedUsername"))
                {
                    string username = PlayerPrefs.GetString("LastPlayedUsername");
                    return username;
                }

                return string.Empty;
            }

            set
            {
                PlayerPrefs.SetString("LastPlayedUsername", value.ToString());
            }
        }

        public static bool HasAlreadyAskForDisplayName
        {
            get
            {
                if (PlayerPrefs.HasKey("HasAlreadyAskForDisplayName"))
                {
                    int alreadyAsk = PlayerPrefs.GetInt("HasAlreadyAskForDisplayName", 0);
                    return alreadyAsk == 1;
                }

                return false;
            }

            set
            {
                PlayerPrefs.SetInt("HasAlreadyAskForDisplayName", value ? 1 : 0);
            }
        }

        /// <summary>
        /// Get and set value for get last download random remote team date time.
        /// </summary>
        public static DateTime LastDownloadRandomRemoteTeamDateTime
        {
            get
            {
                DateTime lastDate = DateTime.MinValue;
                if (PlayerPrefs.HasKey("LastDownloadRandomRemoteTeamDateTime"))
                {
                    string lastDateString = PlayerPrefs.GetString("LastDownloadRandomRemoteTeamDateTime");
                    if ( !DateTime.TryParse(lastDateString, out lastDate) )
                    {
                        lastDate = DateTime.MinValue;
                    }
                }

                return lastDate;
                
            }

            set
            {
                string lastDate = value.ToString();
                PlayerPrefs.SetString("LastDownloadRandomRemoteTeamDateTime", lastDate);
            }

        }
        
		/// <summary>
		/// Gets and sets a value indicating whether [already rate application].
		/// </summary>
		/// <value><c>true</c> if [user already rate app]; otherwise, <c>false</c>.</value>
		public static bool AlreadyRateApp
		{
			get
			{
				if (PlayerPrefs.HasKey("UserAlreadyRateApp"))
				{
					int intValue = PlayerPrefs.GetInt("UserAlreadyRateApp");
					if ( intValue > 0)
					{
						return true;
					}
				}

				return false;
			}

			set
			{
				int intValue = value ? 1 : 0;
				PlayerPrefs.SetInt("UserAlreadyRateApp", intValue);
			}
		}

        #region New Crew, New Gachapon ,New Shop Badge

        public static bool ShowNewCrewBadge
        {
            get
            {
                if (PlayerPrefs.HasKey("ShowNewCrewBadge"))
                {
                    int intValue = PlayerPrefs.GetInt("ShowNewCrewBadge");
                    if (intValue > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public static string[] GetNewCrewBadgeList
        {
            get
            {
                if (PlayerPrefs.HasKey("NewCrewList"))
                {
                    string crewName = PlayerPrefs.GetString("NewCrewList");
                    string[] arrayName = crewName.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                    return arrayName;
                }

                return new string[0];
            }
        }

        public static void AddNewCrewBadge(string _name)
        {
            string crewName = PlayerPrefs.GetString("NewCrewList");
            crewName = crewName + "#" + _name;

            PlayerPrefs.SetString("NewCrewList", crewName);
            PlayerPrefs.SetInt("ShowNewCrewBadge", 1);
        }

        public static void RemoveNewCrewBadgeByName(string _name)
        {
            string crewNames = PlayerPrefs.GetString("NewCrewList");
            string[] names = crewNames.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);

            crewNames = string.Empty;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == _name)
                {
                    continue;
                }

                crewNames = crewNames + "#" + names[i];
            }

            PlayerPrefs.SetString("NewCrewList", crewNames);

            PlayerPrefs.SetInt("ShowNewCrewBadge", crewNames != string.Empty ? 1: 0);
        }

        public static void RemoveAllNewCrewBadge()
        {
            PlayerPrefs.SetString("NewCrewList", string.Empty);
            PlayerPrefs.SetInt("ShowNewCrewBadge", 0);
        }

        public static bool ShowNewGachaponBadge
        {
            get
            {
                if (PlayerPrefs.HasKey("ShowNewGachaponBadge"))
                {
                    int intValue = PlayerPrefs.GetInt("ShowNewGachaponBadge");
                    if (intValue > 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                int intValue = value ? 1 : 0;
                PlayerPrefs.SetInt("ShowNewGachaponBadge", intValue);
            }
        }

        public static bool ShowNewShopBadge
        {
            get
            {
                if (PlayerPrefs.HasKey("ShowNewShopBadge"))
                {
                    int intValue = PlayerPrefs.GetInt("ShowNewShopBadge");
                    if (intValue > 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                int intValue = value ? 1 : 0;
                PlayerPrefs.SetInt("ShowNewShopBadge", intValue);
            }
        }

        public static string[] ReviveCrewList
        {
            get
            {
                if (PlayerPrefs.HasKey("ReviveCrewList"))
                {
                    string crewName = PlayerPrefs.GetString("ReviveCrewList");
                    string[] arrayName = crewName.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                    return arrayName;
                }

                return new string[0];
            }
        }

        public static void AddReviveCrew(string _name)
        {
            string crewName = PlayerPrefs.GetString("ReviveCrewList");
            
            crewName = crewName == string.Empty ? _name : crewName + "#" + _name;

            PlayerPrefs.SetString("ReviveCrewList", crewName);
        }

        public static void RemoveAllReviveCrewList()
        {
            PlayerPrefs.SetString("ReviveCrewList", string.Empty);
        }

        #endregion

        /// <summary>
        /// Delete all player preferences.
        /// </summary>
        public static void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }

        /// <summary>
        /// Save all player prefereces.
        /// </summary>
        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
