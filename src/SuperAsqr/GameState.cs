/*
 * Holds game-wide settings and progress in static properties shared across the program, with
 * defaults set by the static constructor. SaveSettings writes a fixed set of them to CCUserDefault
 * and stamps SettingsVersion. LoadSettings reads them back only when that stamp exists, so a fresh
 * install keeps the defaults. Per-level stars and orbs are stored directly under keys built from
 * the level number, and the totals sum those keys over levels 1 to TotalLevelCount. ShowShadow,
 * Players, PlaysIPodMusic and the current challenge, its data and counter are never saved or
 * loaded here.
 */
using System;
using System.Collections.Generic;

using Cocos2D;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace SuperAsqr
{
    public class GameState
    {
        #region shared members.
        public static bool PlaySound
        {
            get;
            set;
        }

        public static bool PlayMusic
        {
            get;
            set;
        }

        public static bool PlaysIPodMusic
        {
            get;
            set;
        }

        public static int CurrentMusicNo
        {
            get;
            set;
        }

        public static int CurrentLevel
        {
            get;
            set;
        }

        public static int HighestLevel
        {
            get;
            set;
        }

        public static int TotalLevelCount
        {
            get;
            set;
        }

        public static GameTypes GameType
        {
            get;
            set;
        }

        public static int CurrentMultiPlayerLevel
        {
            get;
            set;
        }

        public static float MultiPlayerScaleFactor
        {
            get;
            set;
        }

        public static MultiPlayerTypes MultiPlayerType
        {
            get;
            set;
        }

        public static SinglePlayerTypes SinglePlayerType
        {
            get;
            set;
        }

        public static Dictionary<int, HeroSprite> Players
        {
            get;
            set;
        }

        public static bool ShowShadow
        {
            get;
            set;
        }

        /// <summary>
        /// Persisted as one string joined with '#', so an id must not contain '#' or it comes back
        /// as two ids on load.
        /// </summary>
        public static List<string> PurchasedStoreItemIds
        {
            get;
            set;
        }

        /// <summary>
        /// One part of the orb balance: GetTotalOrbCount adds purchased and offer-wall orbs to the
        /// level orbs and subtracts SpentOrbs.
        /// </summary>
        public static int PurchasedOrbs
        {
            get;
            set;
        }

        public static int SpentOrbs
        {
            get;
            set;
        }

        public static int OfferWallOrbs
        {
            get;
            set;
        }

        public static bool RemoveAds
        {
            get;
            set;
        }

        public static string CurrentDecalId
        {
            get;
            set;
        }

        public static Dictionary<StoreItemCategory, List<StoreItem>> StoreItems
        {
            get;
            set;
        }

        public static int TouchSensitivity
        {
            get;
            set;
        }
        #endregion

        #region additional members.
        public static Languages Language
        {
            get;
            set;
        }

        public static bool PreOrdered
        {
            get;
            set;
        }

        public static Challenges Challenge
        {
            get;
            set;
        }

        public static string ChallengeData
        {
            get;
            set;
        }

        public static int ChallengeCounter
        {
            get;
            set;
        }

        public static int CompletedChallenges
        {
            get;
            set;
        }
        #endregion

        #region constructors.
        /// <summary>
        /// Runs before the first access to any member, so these values hold until LoadSettings
        /// replaces the persisted ones.
        /// </summary>
        static GameState()
        {
            GameState.PlayMusic = true;
            GameState.PlaySound = true;
            GameState.PlaysIPodMusic = false;

            GameState.CurrentMusicNo = 0;
            GameState.CurrentLevel = 1;
            GameState.HighestLevel = 1;
            GameState.TotalLevelCount = 100;
            GameState.GameType = GameTypes.SinglePlayer;
            GameState.MultiPlayerType = MultiPlayerTypes.Race;
            GameState.ShowShadow = true;

            GameState.MultiPlayerScaleFactor = 1;

            GameState.StoreItems = new Dictionary<StoreItemCategory, List<StoreItem>>();
            GameState.PurchasedStoreItemIds = new List<string>();
            GameState.PurchasedOrbs = 0;
            GameState.SpentOrbs = 0;
            GameState.OfferWallOrbs = 0;

            GameState.CurrentDecalId = string.Empty;

            GameState.TouchSensitivity = 5;

            GameState.Language = Languages.English;
            GameState.RemoveAds = false;
            GameState.PreOrdered = false;

            GameState.Challenge = Challenges.None;
            GameState.ChallengeData = string.Empty;
            GameState.ChallengeCounter = 0;
            GameState.CompletedChallenges = 0;

            // Created empty here; nothing in this class adds entries.
            GameState.Players = new Dictionary<int, HeroSprite>();
        }

        public static void LoadSettings()
        {
            CCUserDefault defaults = CCUserDefault.SharedUserDefault;

            // SettingsVersion is written only by SaveSettings (as 1.1), so before the first save
            // the key returns the default 0, the whole block is skipped and the constructor
            // defaults stay.
            if (defaults.GetFloatForKey("SettingsVersion", 0) > 0)
            {
                GameState.PlaySound = defaults.GetBoolForKey("PlaySound", true);
                GameState.PlayMusic = defaults.GetBoolForKey("PlayMusic", true);
                GameState.CurrentMusicNo = defaults.GetIntegerForKey("CurrentMusicNo", 0);

                GameState.CurrentLevel = defaults.GetIntegerForKey("CurrentLevel", 1);
                GameState.HighestLevel = defaults.GetIntegerForKey("HighestLevel", 1);

                GameState.PurchasedOrbs = defaults.GetIntegerForKey("PurchasedOrbs", 0);
                GameState.SpentOrbs = defaults.GetIntegerForKey("SpentOrbs", 0);
                GameState.OfferWallOrbs = defaults.GetIntegerForKey("OfferWallOrbs", 0);

                GameState.RemoveAds = defaults.GetBoolForKey("RemoveAds", false);

                GameState.CurrentDecalId = defaults.GetStringForKey("DecalId", string.Empty);

                // Cleared before refilling so loading twice does not duplicate ids.
                GameState.PurchasedStoreItemIds.Clear();

                // Split always returns at least one element, so the length check always passes and
                // an empty stored string adds one empty id.
                string[] storeItems = defaults.GetStringForKey("PurchasedStoreItemIds", string.Empty).Split("#".ToCharArray());
                if (storeItems.Length > 0)
                {
                    GameState.PurchasedStoreItemIds.AddRange(storeItems);
                }

                GameState.TouchSensitivity = defaults.GetIntegerForKey("TouchSensitivity", 5);

                // Enum.Parse throws if the stored text is not a member name of Languages.
                GameState.Language = (Languages)Enum.Parse(typeof(Languages), defaults.GetStringForKey("Language", "English"));

                GameState.CompletedChallenges = defaults.GetIntegerForKey("CompletedChallenges", 0);
            }
        }

        public static void SaveSettings()
        {
            CCUserDefault defaults = CCUserDefault.SharedUserDefault;

            // Any value above zero makes LoadSettings read the keys written below.
            defaults.SetFloatForKey("SettingsVersion", 1.1f);

            defaults.SetBoolForKey("PlayMusic", GameState.PlayMusic);
            defaults.SetBoolForKey("PlaySound", GameState.PlaySound);
            defaults.SetIntegerForKey("CurrentMusicNo", GameState.CurrentMusicNo);

            defaults.SetIntegerForKey("CurrentLevel", GameState.CurrentLevel);
            defaults.SetIntegerForKey("HighestLevel", GameState.HighestLevel);

            defaults.SetIntegerForKey("PurchasedOrbs", GameState.PurchasedOrbs);
            defaults.SetIntegerForKey("SpentOrbs", GameState.SpentOrbs);
            defaults.SetIntegerForKey("OfferWallOrbs", GameState.OfferWallOrbs);

            defaults.SetBoolForKey("RemoveAds", GameState.RemoveAds);

            defaults.SetStringForKey("DecalId", GameState.CurrentDecalId);

            string storeItemString = string.Empty;
            
            // Puts '#' between ids but not after the last; e.g. ["a","b"] becomes "a#b", and an
            // empty list stores an empty string.
            for (int i = 0; i < GameState.PurchasedStoreItemIds.Count; i++)
            {
                storeItemString += GameState.PurchasedStoreItemIds[i] + (i < GameState.PurchasedStoreItemIds.Count - 1 ? "#" : "");
            }

            defaults.SetStringForKey("PurchasedStoreItemIds", storeItemString);

            defaults.SetIntegerForKey("TouchSensitivity", GameState.TouchSensitivity);

            defaults.SetStringForKey("Language", GameState.Language.ToString());

            defaults.SetIntegerForKey("CompletedChallenges", GameState.CompletedChallenges);

            // Commits everything written above in one step.
            defaults.Flush();
        }

        /// <summary>
        /// Reads key "Level{n}Stars" for the current level, e.g. "Level3Stars" when CurrentLevel is
        /// 3, using the overload without an explicit default.
        /// </summary>
        public static Int32 GetLevelStarCount()
        {
            return CCUserDefault.SharedUserDefault.GetIntegerForKey("Level" + GameState.CurrentLevel.ToString() + "Stars");
        }

        /// <summary>
        /// Stores under the current level's key and flushes at once, apart from SaveSettings.
        /// </summary>
        public static void SetLevelStarCount(Int32 count)
        {
            CCUserDefault defaults = CCUserDefault.SharedUserDefault;

            defaults.SetIntegerForKey("Level" + GameState.CurrentLevel.ToString() + "Stars", count);
            defaults.Flush();
        }

        /// <summary>
        /// Sums stars over levels 1 through TotalLevelCount; a level with no stored key counts 0.
        /// </summary>
        public static Int32 GetAllStarCount()
        {
            int count = 0;

            for (int i = 1; i <= GameState.TotalLevelCount; i++)
            {
                count += CCUserDefault.SharedUserDefault.GetIntegerForKey("Level" + i.ToString() + "Stars", 0);
            }

            return count;
        }

        public static void SetLevelOrbCount(Int32 count)
        {
            CCUserDefault defaults = CCUserDefault.SharedUserDefault;

            // Overwrites, rather than adds to, the current level's orb count.
            defaults.SetIntegerForKey("Level" + GameState.CurrentLevel.ToString() + "Orbs", count);
            defaults.Flush();
        }

        public static int GetTotalOrbCount()
        {
            int count = 0;

            for (int i = 1; i <= GameState.TotalLevelCount; i++)
            {
                count += CCUserDefault.SharedUserDefault.GetIntegerForKey("Level" + i.ToString() + "Orbs", 0);
            }

            // E.g. level orbs 30, purchased 10, offer wall 5 and spent 20 give 25; the result goes
            // below zero if SpentOrbs exceeds the rest.
            return ( count + GameState.PurchasedOrbs + GameState.OfferWallOrbs - GameState.SpentOrbs);
        }

        /// <summary>
        /// Returns true in every case.
        /// </summary>
        public static bool IsLocalPlay()
        {
            return true;
        }
        #endregion
    }
}
