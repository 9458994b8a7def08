/*
 * Runs one scripted mission step per scene object: an integer command code picks the action, and
 * Value, Text and Text2 carry its parameters. RestoreData reads the code and the optional
 * parameters from a binary record, Initial clears the step state, and Update is then called with
 * the frame time until the chosen case calls End. Simple cases act and end in the same frame.
 * Cases that move the camera, wait or play rewards step through mState and mTimer over several
 * frames; they save the input mask before blocking input and restore it just before End. A few
 * cases insert a new command scene as Next so a follow-up step runs after this one, and private
 * helpers apply hull, shield, damage and repair values, pick random enemy ships and look up reward
 * modules and crew data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BellaRo.Entity.Online;
using BellaRo.Utilities;
using BellaRo.Entity.AdventureBook;
using BellaRo.Entity.SideQuest;

namespace BellaRo
{
    /// <summary>
    /// One instance serves one command. The class relies on the inherited Mission, Next and End:
    /// Mission is passed to bookmark, prisoner and VIP calls and copied into chained scenes, Next
    /// is rewired when a case inserts a follow-up scene, and End is how every case finishes its
    /// step.
    /// </summary>
    public class CommandScene : MissionScene
    {
        #region Command Code

        /// <summary>
        /// Story commands of the QuestGeneratorTest prototype. No script uses them and Update has no
        /// case for them, so each logs and ends; the codes sit above every script command.
        /// </summary>
        public static class MissionCommand
        {
            public const int JumpToSpecificLocation = 9001;
            public const int AskToFollowMission = 9002;
            public const int EnterHistoryRoom = 9003;
            public const int RecievedMessageComingFromTheGovernment = 9004;
            public const int HasReachedLocationAndStopScene = 9005;
            public const int AskToReturnToGovermentShip = 9006;
            public const int EvilRebelCapturedAndBringTheKingWithThem = 9007;
            public const int FaceTo = 9008;
        }

        /// <summary>
        /// Negative codes sit outside the positive script range. Update runs -1 as a pan to the
        /// player ship, -2 through the same case as GIVE_REWARD, -3 as a crew revival that waits
        /// until it completes, and -4 as an immediate end.
        /// </summary>
        [Obsolete] public const int COMMAND_PAN_TO_PLAYER_SHIP = -1;
        [Obsolete] public const int COMMAND_COMMIT_REWARD = -2;
        [Obsolete] public const int COMMAND_REVIVE_CREW = -3;
        [Obsolete] public const int COMMAND_DO_NOTHING = -4;

        /// <summary>
        /// Enemy-loading codes: 1 loads a ship named by Text, 12 and 13 pick a random ship of the
        /// faction named in Text (13 within a level range from Value.x and Value.y), and 14 loads
        /// only when the enemy team has no ship. Numbers inside a group are not consecutive, so
        /// check every constant here before adding a code; two case labels with the same value in
        /// Update's switch will not compile.
        /// </summary>
        [Obsolete] public const int COMMAND_ADD_ENEMY = 1;
        [Obsolete] public const int COMMAND_ADD_ENEMY_RANDOM_BY_FACTION = 12;
        [Obsolete] public const int COMMAND_ADD_ENEMY_RANDOM_BY_FACTION_WITH_RANGE = 13;
        [Obsolete] public const int COMMAND_ADD_IF_NOT_EXISTED_ENEMY = 14;
        /// <summary>
        /// Mission bookmark codes: 2 and 17 bookmark the current mission on a random nearby beacon
        /// or a named static beacon, 3 and 18 create a quest from the database and bookmark it on a
        /// named static beacon, and 16 removes a bookmark whose title equals Text.
        /// </summary>
        [Obsolete] public const int COMMAND_ADD_MISSION = 2;
        [Obsolete] public const int COMMAND_ADD_MISSION_BOOKMARK = 3;
        [Obsolete] public const int COMMAND_REMOVE_MISSION = 16;
        [Obsolete] public const int COMMAND_ADD_MISSION_WITH_SIDE_QUEST = 17;
        [Obsolete] public const int COMMAND_ADD_MISSION_BOOKMARK_WITH_MISSION_DATA = 18;
        
        /// <summary>
        /// 4 and 5 bracket a battle. 4 switches to battle mode, starts the battle coroutine and
        /// blocks all input for four seconds; 5 goes back to the space music and ends the battle
        /// within one frame.
        /// </summary>
        [Obsolete] public const int COMMAND_BATTLE_START = 4;
        [Obsolete] public const int COMMAND_BATTLE_END = 5;
        /// <summary>
        /// 7 shakes the enemy, player or dialog camera chosen by Text; 8 shows a dialog portrait
        /// named by Text, 9 and 10 frame the player or enemy ship, and 11 switches to the star map.
        /// </summary>
        [Obsolete] public const int COMMAND_SHAKE = 7;
        [Obsolete] public const int COMMAND_PICTURE = 8;
        [Obsolete] public const int COMMAND_PICTURE_PLAYER = 9;
        [Obsolete] public const int COMMAND_PICTURE_ENEMY = 10;
        [Obsolete] public const int COMMAND_PICTURE_STARMAP = 11;

        /// <summary>
        /// Reward codes: 21 clears pending rewards, 22 commits them and waits for the reward
        /// display to finish, 23 adds one reward described by Text, and 24 adds a rounded Value.x
        /// amount of the resource or random module named in Text.
        /// </summary>
        [Obsolete] public const int COMMAND_CLEAR_REWARD = 21;
        [Obsolete] public const int COMMAND_GIVE_REWARD = 22;
        [Obsolete] public const int COMMAND_REWARD = 23;
        [Obsolete] public const int COMMAND_REWARD_AMOUNT = 24;
        [Obsolete] public const int COMMAND_ADD_REWARD = 25;
        [Obsolete] public const int COMMAND_ADD_REWARD_AMOUNT = 26;       
        /// <summary>
        /// Waits Value.z seconds with all input blocked and the dialog text dot hidden.
        /// </summary>
        [Obsolete] public const int COMMAND_WAIT_FOR_SECONDS = 27;
        [Obsolete] public const int COMMAND_SHOW_REWARD = 28;

        [Obsolete] public const int COMMAND_MISSION_FAIL = 61;
        /// <summary>
        /// Of the mission outcome codes, only 62 does more than end the step: it reports a mission
        /// success to the stat recorder first.
        /// </summary>
        [Obsolete] public const int COMMAND_MISSION_SUCCESS = 62;
        [Obsolete] public const int COMMAND_MISSION_TYPE = 63;
        [Obsolete] public const int COMMAND_MISSION_START = 51;

        /// <summary>
        /// Both codes change the expiry of the quest that the current mission references: 71 sets
        /// it to DateTime.MaxValue, 72 to 24 hours after the moment the command runs.
        /// </summary>
        [Obsolete] public const int COMMAND_QUEST_NEVER_EXPIRE = 71;
        [Obsolete] public const int COMMAND_QUEST_EXPIRE_IN_ONE_DAY = 72;

        /// <summary>
        /// Player ship codes live in the 120s and 180s. Most enemy codes are the player code plus
        /// 100 (121 becomes 221, 181 becomes 281). Room damage is the exception: 182 for the
        /// player, 243 for the enemy. Player enable, 183, has no enemy counterpart.
        /// </summary>
        [Obsolete] public const int COMMAND_PLAYER_REPAIR = 121;
        [Obsolete] public const int COMMAND_PLAYER_REPAIR_PERCENT = 122;
        [Obsolete] public const int COMMAND_PLAYER_CHARGE_WEAPONS = 123;
        [Obsolete] public const int COMMAND_PLAYER_CHARGE_ROOM = 124;
        [Obsolete] public const int COMMAND_PLAYER_CHARGE_ENGINE = 181;
        /// <summary>
        /// 125 and 126 run as a timed sequence on the player ship with a camera pan, shake, sound
        /// and a damage number. The enemy versions 225 and 226 apply damage in a single frame with
        /// none of that.
        /// </summary>
        [Obsolete] public const int COMMAND_PLAYER_DAMAGE = 125;
        [Obsolete] public const int COMMAND_PLAYER_DAMAGE_ROOM_PERCENT = 182;
        [Obsolete] public const int COMMAND_PLAYER_DAMAGE_PERCENT = 126;
        [Obsolete] public const int COMMAND_PLAYER_DISABLE = 127;
        [Obsolete] public const int COMMAND_PLAYER_ENABLE = 183;
        [Obsolete] public const int COMMAND_PLAYER_SHIELD = 128;
        [Obsolete] public const int COMMAND_PLAYER_HULL = 129;
        
        /// <summary>
        /// Prisoner and VIP codes pass Text as the name, together with the current Mission, to the
        /// team's add or remove method; 131 to 134 act on the player team and 231 to 234 on the
        /// enemy team.
        /// </summary>
        [Obsolete] public const int COMMAND_PLAYER_ADD_PRISONER = 131;
        [Obsolete] public const int COMMAND_PLAYER_ADD_VIP = 132;
        [Obsolete] public const int COMMAND_PLAYER_REMOVE_PRISONER = 133;
        [Obsolete] public const int COMMAND_PLAYER_REMOVE_VIP = 134;

        [Obsolete] public const int COMMAND_ENEMY_REPAIR = 221;
        [Obsolete] public const int COMMAND_ENEMY_REPAIR_PERCENT = 222;
        [Obsolete] public const int COMMAND_ENEMY_CHARGE_WEAPONS = 223;
        [Obsolete] public const int COMMAND_ENEMY_CHARGE_ROOM = 224;
        [Obsolete] public const int COMMAND_ENEMY_CHARGE_ENGINE = 281;
        [Obsolete] public const int COMMAND_ENEMY_DAMAGE = 225;
        [Obsolete] public const int COMMAND_ENEMY_DAMAGE_PERCENT = 226;
        [Obsolete] public const int COMMAND_ENEMY_DAMAGE_ROOM_PERCENT = 243;
        [Obsolete] public const int COMMAND_ENEMY_DISABLE = 227;
        [Obsolete] public const int COMMAND_ENEMY_SHIELD = 228;
        [Obsolete] public const int COMMAND_ENEMY_HULL = 229;

        [Obsolete] public const int COMMAND_ENEMY_ADD_PRISONER = 231;
        [Obsolete] public const int COMMAND_ENEMY_ADD_VIP = 232;
        [Obsolete] public const int COMMAND_ENEMY_REMOVE_PRISONER = 233;
        [Obsolete] public const int COMMAND_ENEMY_REMOVE_VIP = 234;

        /// <summary>
        /// 241 places an enemy token on the beacon nearest the player, refused while any enemy
        /// token already exists; 242 passes the enemy token on the player's beacon to
        /// SetOutEnemyToken.
        /// </summary>
        [Obsolete] public const int COMMAND_ADD_ENEMY_TOKEN = 241;
        [Obsolete] public const int COMMAND_SET_OUT_ENEMY_TOKEN = 242;

        /// <summary>
        /// 251 sets the enemy captain neutral or hostile from Text, 252 and 253 store the captain's
        /// escape and surrender hull thresholds from Value.z, 254 and 255 make the enemy focus on a
        /// named prisoner or VIP module, 256 removes the enemy ship and 261 sets invincibility from
        /// Value.x.
        /// </summary>
        [Obsolete] public const int COMMAND_ENEMY_STATUS = 251;
        [Obsolete] public const int COMMAND_ENEMY_ESCAPE_HULL = 252;
        [Obsolete] public const int COMMAND_ENEMY_SURRENDER_HULL = 253;
        [Obsolete] public const int COMMAND_ENEMY_ATTACK_PRISONER = 254;
        [Obsolete] public const int COMMAND_ENEMY_ATTACK_VIP = 255;
        [Obsolete] public const int COMMAND_REMOVE_ENEMY = 256;
        [Obsolete] public const int COMMAND_SET_ENEMY_INVINCIBLE = 261;

        /// <summary>
        /// Loads the player team from the file named by Text.
        /// </summary>
        [Obsolete] public const int COMMAND_LOAD_PLAYER_SHIP = 301;
        
        /// <summary>
        /// Starts the tutorial named by Text and keeps the scene running until that tutorial
        /// reports it has finished.
        /// </summary>
        [Obsolete] public const int COMMAND_BEGIN_TUTORIAL = 310;

        [Obsolete] public const int COMMAND_BEGIN_DIALOG = 321;
        [Obsolete] public const int COMMAND_END_DIALOG = 322;

        /// <summary>
        /// Records the player's first visit to the arena on the profile.
        /// </summary>
        [Obsolete] public const int COMMAND_BEGIN_VISITED_ARENA = 330;
        
        //--------------------------------------------------------------------------------------
        // Music Command
        [Obsolete] public const int COMMAND_MUSIC_CHANGE_TERRITORY_EMPIRE = 402;
        [Obsolete] public const int COMMAND_MUSIC_CHANGE_TERRITORY_PEACEFUL = 403;
        /// <summary>
        /// For 404 to 406, 408, 410 and 411, an empty or null Text plays the theme normally, and
        /// "force" or "forced" in any letter case plays it forced; any other text plays nothing.
        /// 402 and 403 change the music territory, 407 fades out and 409 plays the shop theme
        /// without reading Text.
        /// </summary>
        [Obsolete] public const int COMMAND_MUSIC_SPACE = 404;
        [Obsolete] public const int COMMAND_MUSIC_EMPIRE = 405;
        [Obsolete] public const int COMMAND_MUSIC_PIRATE = 406;
        [Obsolete] public const int COMMAND_MUSIC_FADEOUT = 407;
        [Obsolete] public const int COMMAND_MUSIC_FEDERATION = 408;
        [Obsolete] public const int COMMAND_MUSIC_SHOP = 409;
        [Obsolete] public const int COMMAND_MUSIC_EMPIREFAST = 410;
        [Obsolete] public const int COMMAND_MUSIC_MYSTERIOUS = 411;
        
        //--------------------------------------------------------------------------------------
        // SFX Command
        [Obsolete] public const int COMMAND_SFX_BEEP = 450;
        /// <summary>
        /// Each sound effect code plays one sound through SystemAudio and ends in the same frame.
        /// </summary>
        [Obsolete] public const int COMMAND_SFX_NEWCREW = 451;
        [Obsolete] public const int COMMAND_SFX_BIGBOMB = 452;
        [Obsolete] public const int COMMAND_SFX_BOMB = 453;
        [Obsolete] public const int COMMAND_SFX_ACTIVATE = 454;
        [Obsolete] public const int COMMAND_SFX_BUY = 455;
        [Obsolete] public const int COMMAND_SFX_FIX = 456;
        [Obsolete] public const int COMMAND_SFX_ALERT = 457;

        //--------------------------------------------------------------------------------------
        // Map Command
        [Obsolete] public const int COMMAND_NEXT_IS_BOSS = 498;
        /// <summary>
        /// 498 and 499 set a flag on the current Battle; no case here clears either flag.
        /// </summary>
        [Obsolete] public const int COMMAND_SILENT_AFTER_BATTLE = 499;

        //--------------------------------------------------------------------------------------
        // Prologue Command
        [Obsolete] public const int COMMAND_LOCK_BEACON_SHOP = 503;   
        /// <summary>
        /// Prologue codes run from 501 to 521 out of order. 503 parses Text as an integer beacon
        /// shop key, 504 sets overall progress from Value.z, and 521 unlocks the sector in rounded
        /// Value.x. 501, 502 and 505 set an unlock flag and recount galaxy nodes; 511 to 516 set a
        /// menu unlock flag only.
        /// </summary>
        [Obsolete] public const int COMMAND_UNLOCK_SHOP = 502;        
        [Obsolete] public const int COMMAND_UNLOCK_HANGAR = 501;      
        [Obsolete] public const int COMMAND_UNLOCK_STARGATE = 505;    
        [Obsolete] public const int COMMAND_SET_PROGRESS = 504;       
        [Obsolete] public const int COMMAND_UNLOCX_BANK_MENU = 516;
        [Obsolete] public const int COMMAND_UNLOCK_CARGO_MENU = 512;   
        [Obsolete] public const int COMMAND_UNLOCK_CASHSTORE_MENU = 515;
        [Obsolete] public const int COMMAND_UNLOCK_CREWMANAGEMENT_MENU = 514;
        [Obsolete] public const int COMMAND_UNLOCK_MODULEINSTALL_MENU = 513;
        [Obsolete] public const int COMMAND_UNLOCK_MAINTENANCE_MENU = 511;
        [Obsolete] public const int COMMAND_UNLOCK_SECTOR = 521;
        
        //--------------------------------------------------------------------------------------
        // Resource Command
        [Obsolete] public const int COMMAND_ADD_LEAD = 172;
        /// <summary>
        /// Resource codes 171 to 174 read a rounded Value.x. Gold (172) and gems (173) pay the
        /// magnitude when negative and earn it otherwise; fuel and missiles are added and clamped
        /// to the ship's capacity. 601 and 602 show or hide the dialog resource bar.
        /// </summary>
        [Obsolete] public const int COMMAND_ADD_FUEL = 171;
        [Obsolete] public const int COMMAND_ADD_MISSILE = 174;
        [Obsolete] public const int COMMAND_ADD_GEM = 173;
        [Obsolete] public const int COMMAND_SHOW_RESOURCE = 601;
        [Obsolete] public const int COMMAND_HIDE_RESOURCE = 602;

        //--------------------------------------------------------------------------------------
        // Battle data control Command
        [Obsolete] public const int COMMAND_CLEAR_CREW_TO_BE_ADDED_TO_TEAM = 141;
        /// <summary>
        /// Crew codes work as a batch: 141 clears the pending crew list, each 142 appends the crew
        /// record whose database key is Text, and 149 commits the list and waits until adding
        /// finishes.
        /// </summary>
        [Obsolete] public const int COMMAND_ADD_CREW_TO_BE_ADDED_TO_TEAM = 142;
        [Obsolete] public const int COMMAND_ADD_CREW = 149;

        //--------------------------------------------------------------------------------------
        // Mission list command
        [Obsolete] public const int COMMAND_ADD_TELEPORTER_MISSION = 651;

        //--------------------------------------------------------------------------------------
        // Social
        [Obsolete] public const int COMMAND_SET_DEFAULT_FB_POST_MESSAGE = 701;
        
        //--------------------------------------------------------------------------------------
        // Challenge
        [Obsolete]
        public const int COMMAND_RANDOM_THEN_START_MISSION = 801;
        
        //--------------------------------------------------------------------------------------
        // RANDOM_RESOURCE
        [Obsolete]
        public const int COMMAND_ADD_REWARD_BY_ARENA = 31;
        
        //--------------------------------------------------------------------------------------
        // Check Variable
        [Obsolete] public const int COMMAND_SET_MISSIONMNG_GLOBAL_INT_VARIABLE = 821;
        /// <summary>
        /// Global integer codes: 821 sets the variable keyed by trimmed Text to floor(Value.x), 822
        /// and 823 subtract or add one, and 851 to 854 compare the variable with floor(Value.x)
        /// and, on success, chain a mission bookmark step.
        /// </summary>
        [Obsolete] public const int COMMAND_INCREASE1_MISSIONMNG_GLOBAL_INT_VARIABLE = 823;
        [Obsolete] public const int COMMAND_DECREASE1_MISSIONMNG_GLOBAL_INT_VARIABLE = 822;
        [Obsolete] public const int COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_EQUAL = 851;
        [Obsolete] public const int COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_NOT_EQUAL = 852;
        [Obsolete] public const int COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_GREATER = 853;
        [Obsolete] public const int COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_LESS = 854;
        [Obsolete] public const int COMMAND_MUSIC_CHALLENGE = 871;

        //--------------------------------------------------------------------------------------
        // Equipement
        [Obsolete]
        public const int COMMAND_BLUE_PRINT_UNLOCK = 1001;

        //--------------------------------------------------------------------------------------
        // AdventureBook
        [Obsolete]
        public const int COMMAND_ADVENTUREBOOK_DISCOVER_LOCATION = 901;
        /// <summary>
        /// Adventure book codes: 901 marks the player's current beacon as a discovered planet of
        /// its ancient location, 902 collects one piece of the treasure keyed by Text, and 903
        /// records a capture of the bounty hunter keyed by Text.
        /// </summary>
        [Obsolete]
        public const int COMMAND_ADVENTUREBOOK_COLLECT_TREASURE = 902;
        [Obsolete]
        public const int COMMAND_ADVENTUREBOOK_CAPTURE_BOUNTY_HUNTER = 903;

        //--------------------------------------------------------------------------------------
        // Remote Team
        [Obsolete]
        public const int COMMAND_ADD_ENEMY_ARENA = 921;
        /// <summary>
        /// 921 loads the enemy for the current arena round, falling back to a random bot or a
        /// random faction ship; 922 loads the remote user team found on the player's beacon, or a
        /// random bot team when none is there.
        /// </summary>
        [Obsolete]
        public const int COMMAND_GO_ARENABATTLE = 922;

        //--------------------------------------------------------------------------------------
        // UI
        [Obsolete]
        public const int COMMAND_UI_ENABLE_BUTTON = 751;
        /// <summary>
        /// 751 to 754 enable, disable, show or hide one of the buttons that GetButtonObjectByKey
        /// recognises by the key in Text; 755 shows the rate dialog unless the player has already
        /// rated.
        /// </summary>
        [Obsolete]
        public const int COMMAND_UI_DISABLE_BUTTON = 752;
        [Obsolete]
        public const int COMMAND_UI_SHOW_BUTTON = 753;
        [Obsolete]
        public const int COMMAND_UI_HIDE_BUTTON = 754;
        [Obsolete]
        public const int COMMAND_SHOW_RATE_APP_DIALOG = 755;

        //--------------------------------------------------------------------------------------
        [Obsolete]
        public const int COMMAND_FORCE_GAMEOVER = 8001;
        
        //--------------------------------------------------------------------------------------
        [Obsolete]
        public const int COMMAND_BATTLE_COUNTDOWN_INIT = 1021;
        /// <summary>
        /// Countdown codes drive Battle.Current.CountdownClock(): 1021 initializes it, 1022 starts
        /// it with Value.x seconds and Text as its label, 1023 to 1025 pause, resume or stop it,
        /// and 1026 and 1027 set the warning time or the time left from Value.x.
        /// </summary>
        [Obsolete]
        public const int COMMAND_BATTLE_COUNTDOWN_START = 1022;
        [Obsolete]
        public const int COMMAND_BATTLE_COUNTDOWN_PAUSE = 1023;
        [Obsolete]
        public const int COMMAND_BATTLE_COUNTDOWN_RESUME = 1024;
        [Obsolete]
        public const int COMMAND_BATTLE_COUNTDOWN_STOP = 1025;

        [Obsolete]
        public const int COMMAND_BATTLE_COUNTDOWN_SET_WARNING_TIMELEFT = 1026;
        [Obsolete]
        public const int COMMAND_BATTLE_COUNTDOWN_SET_TIMELEFT = 1027;

        //--------------------------------------------------------------------------------------
        // SideQuest
        [Obsolete]
        public const int COMMAND_SIDE_QUEST_UNSEEN = 1051;
        /// <summary>
        /// Side quest codes set the status of the side quest whose id is Text to Unseen (1051),
        /// Seen (1052) or Completed (1053).
        /// </summary>
        [Obsolete]
        public const int COMMAND_SIDE_QUEST_SEEN = 1052;
        [Obsolete]
        public const int COMMAND_SIDE_QUEST_COMPLETE = 1053;


        #endregion

        /// <summary>
        /// Seconds the player damage commands wait in state 2, after battle mode is confirmed,
        /// before the damage lands, so the camera has time to settle on the player ship.
        /// </summary>
        private const float kPanDurationForCommandDamage = 0.5f;
        /// <summary>
        /// Seconds the damage commands hold in state 3 after the damage lands, before input is
        /// given back, so the shake and the damage number stay on screen.
        /// </summary>
        private const float kPanPauseDurationForCommandDamage = 1f;

        /// <summary>
        /// Selects the case Update runs; it is set by the int constructor, by RestoreData or
        /// directly by chaining cases. Update reads it every frame, so changing it while a
        /// multi-frame case is in progress would move to a different case with the old mState.
        /// </summary>
        public int Command;
        /// <summary>
        /// Three numeric parameters. RestoreData fills x and y from 32-bit integers and z from a
        /// float, so restored x and y are whole numbers while z can be fractional. Most amounts and
        /// percentages read z; resource, sector, side quest and level values read x; the chained
        /// variable check reads y.
        /// </summary>
        public Vector3 Value;
        /// <summary>
        /// Main string parameter. RestoreData leaves it null when flag 0x8 is absent, and many
        /// cases call Trim, ToLower or Split on it directly, so commands that read Text require it
        /// to be present in their data.
        /// </summary>
        public string Text;
        /// <summary>
        /// Read only by the global variable check commands, which pass it on as the Text of the
        /// mission bookmark scene they chain.
        /// </summary>
        public string Text2;

        //  local variable
        private int mState;
        /// <summary>
        /// Per-command scratch clock, reset to zero with mState in Initial. Pan, picture and damage
        /// cases count it up and compare with a threshold; WAIT_FOR_SECONDS and BATTLE_START load a
        /// duration and count it down to zero or below.
        /// </summary>
        private float mTimer;
        /// <summary>
        /// Input mask captured before a case blocks input and handed back through SetEnableOnly
        /// when the case ends. The save must run before SetDisable, otherwise the blocked mask
        /// would be the one restored.
        /// </summary>
        private byte mSavedInputMask;
        /// <summary>
        /// Counts Update calls since Initial; it is increased once after the switch on every frame
        /// except when PICTURE_ENEMY returns early.
        /// </summary>
        private int mFrameStateCount;
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandScene"/> class.
        /// </summary>
        public CommandScene()
        {
            // Sets the scene type; the int overload chains to this constructor, so every instance
            // is tagged the same way.
            SceneType = GameConstant.SceneType.CommandScene;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandScene"/> class.
        /// </summary>
        /// <param name="command">Command.</param>
        public CommandScene(int command)
            : this()
        {
            // Only the code is set here. Value stays the zero vector and Text and Text2 stay null
            // until assigned, which is what the chaining cases in Update do right after
            // construction.
            Command = command;
        }

        /// <summary>
        /// Debugging information.
        /// </summary>
        public override string GetSceneDebugInfo()
        {
            // Goes through CommandCodeToString, which names only part of the codes; any other code
            // shows as "Undefined code: " followed by its number.
            return "Command: " + CommandCodeToString(Command);
        }

        /// <summary>
        /// Initial this scene.
        /// </summary>
        public override void Initial()
        {
            // The base runs first, then the step state is cleared so every command case begins in
            // state 0 with a zero timer.
            base.Initial();

            mState = 0;
            mTimer = 0;
            mFrameStateCount = 0;
        }

        /// <summary>
        /// End this scene
        /// </summary>
        public override void End ()
        {
            // Defers to the base; every case in Update calls this to finish its step.
            base.End ();
        }

        /// <summary>
        /// Restore scene data from a BinaryReader.
        /// </summary>
        /// <param name="reader">BinaryReader for reading data.</param>
        /// <param name="version">Version Number.</param>
        public override void RestoreData(BinaryReader reader, int version)
        {
            // Record layout: an int32 command code, one flag byte, then each optional field whose
            // flag bit is set, in the fixed order x, y, z, Text, Text2. Reading must follow this
            // order because nothing in the stream marks where a field starts.
            Command = reader.ReadInt32();

            // Defaults for fields whose flag bit is clear, so an absent number becomes 0 and an
            // absent string null.
            int intValue1 = 0;
            int intValue2 = 0;
            float floatValue = 0;
            string text = null;
            string text2 = null;

            // Flag bits: 0x1 an int for Value.x, 0x2 an int for Value.y, 0x4 a float for Value.z,
            // 0x8 Text, 0x10 Text2. For example, flags 0x0D (1 + 4 + 8) read an int, a float and a
            // string, leaving y at 0 and Text2 null.
            byte availableData = reader.ReadByte();
            if ((availableData & 0x1) == 0x1)
            {
                intValue1 = reader.ReadInt32();
            }

            if ((availableData & 0x2) == 0x2)
            {
                intValue2 = reader.ReadInt32();
            }

            if ((availableData & 0x4) == 0x4)
            {
                floatValue = reader.ReadSingle();
            }

            if ((availableData & 0x8) == 0x8)
            {
                text = reader.ReadString();
            }

            if ((availableData & 0x10) == 0x10)
            {
                text2 = reader.ReadString();
            }

            // The integers become floats inside the Vector3, so values above 16,777,216 in
            // magnitude may not be stored exactly.
            Value = new Vector3(intValue1, intValue2, floatValue);
            // Absent strings are written back as null, replacing any Text or Text2 set before
            // RestoreData was called.
            Text = text;
            Text2 = text2;
        }

        /// <summary>
        /// Update the scene.
        /// </summary>
        /// <param name="deltaTime">Time since last frame.</param>
        public override void Update(float deltaTime)
        {
            // The base update runs before the command each frame. The same case then runs every
            // frame until it calls End, which is why multi-frame cases key their work on mState.
            base.Update(deltaTime);

            switch (Command)
            {
                default:
                    // An unknown code is logged and ended at once, so it finishes in its first
                    // frame instead of staying active.
                    UnityEngine.Debug.LogError(String.Format("Cannot interprete command: {0}", Command));
                    End();
                    break;

                //------------------------------------------------------------------------------------------------------
                //  PAN TO PLAYER SHIP
                case COMMAND_PAN_TO_PLAYER_SHIP:
                    // The timer is never reset here, so state 1 ends once the total time since the
                    // command began reaches one second. State 0 runs on the first frame: it
                    // switches to battle mode and pans, pans only if another ship is selected, or
                    // ends at once when the view already shows the player ship in battle.
                    mTimer += deltaTime;
                    if (mState == 0 && mTimer >= 0)
                    {
                        if (Battle.Current.Mode != Battle.SceneMode.Battle)
                        {
                            Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
                            Battle.Current.PanToPlayerShip();
                            mState++;
                        }
                        else if (Battle.Current.mSelectedShip != Game.Current.Team.Ship)
                        {
                            Battle.Current.PanToPlayerShip();
                            mState++;
                        }
                        else
                        {
                            End();
                        }
                    }
                    else if (mState == 1 && mTimer >= 1f)
                    {
                        End();
                    }
                    break;

                //------------------------------------------------------------------------------------------------------
                //  BATTLE 
                case COMMAND_BATTLE_START:
                    // Four steps: state 0 asks for battle mode (or jumps to state 2 when already
                    // in it), state 1 waits until Mode reports Battle, state 2 starts the battle
                    // once, and state 3 counts the input lock down.
                    if (mState == 0)
                    {
                        if (Battle.Current.Mode != Battle.SceneMode.Battle)
                        {
                            Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
                            mState++;
                        }
                        else
                        {
                            mState = 2;
                        }
                    }
                    else if (mState == 1)
                    {
                        // Waits with no time limit; the step does not advance until the mode
                        // change has been applied.
                        if (Battle.Current.Mode == Battle.SceneMode.Battle)
                        {
                            mState++;
                        }
                    }
                    else if (mState == 2)
                    {
                        // Runs only once because mState advances in the same frame. The mask is
                        // saved before SetDisable(0xFF) blocks every input bit, and the
                        // four-second countdown begins on the next frame.
                        Battle.Current.StartCoroutine(Battle.Current.StartBattle());
                        mSavedInputMask = InputWrapper.InputMask;
                        InputWrapper.SetDisable(0xFF);
                        mState++;
                        mTimer = 4.0f;
                    }
                    else if (mState == 3)
                    {
                        // Input is restored in the same frame the countdown reaches zero or below,
                        // just before End.
                        if (mTimer > 0)
                        {
                            mTimer -= deltaTime;
                            if (mTimer <= 0)
                            {
                                InputWrapper.SetEnableOnly(mSavedInputMask);
                                End();
                            }
                        }
                    }

                    break;

                //-----------------------------------------------------------
                //   END BATTLE COMMAND
                case COMMAND_BATTLE_END:
                    // Switches back to the space music and ends the battle, all in one frame.
                    Battle.Current.BackToSpaceTheme();
                    Battle.Current.EndBattle();
                    End();
                    break;

                //-----------------------------------------------------------
                //  WAIT FOR SECONDS
                case COMMAND_WAIT_FOR_SECONDS:
                    // State 0 loads Value.z seconds, hides the dialog text dot and blocks all
                    // input after saving the mask. State 1 subtracts the frame time. For example,
                    // Value.z = 2.5 ends on the first frame where the summed frame times reach
                    // 2.5; a value of zero or less ends on the next frame.
                    if (mState == 0)
                    {
                        mTimer = Value.z;
                        mState++;
                        mSavedInputMask = InputWrapper.InputMask;
                        DialogUI.Current.HideTextDot();
                        InputWrapper.SetDisable(0xFF);
                    }
                    else if (mState == 1)
                    {
                        mTimer -= deltaTime;
                        if (mTimer <= 0)
                        {
                            InputWrapper.SetEnableOnly(mSavedInputMask);
                            End();
                        }
                    }
                    break;

                //-----------------------------------------------------------
                //  MISSION
                case COMMAND_MISSION_START:
                    End();
                    break;

                case COMMAND_MISSION_TYPE:
                    End();
                    break;

                case COMMAND_MISSION_FAIL:
                    End();
                    break;

                case COMMAND_MISSION_SUCCESS:
                    // Reports the success to the stat recorder before ending.
                    UserStatRecorder.Instance.ReportMissionSuccess();
                    End();
                    break;

                //-----------------------------------------------------------
                //  QUEST EXPIRE TIME
                case COMMAND_QUEST_NEVER_EXPIRE:
                    {
                        // The quest is found through the current mission's QuestReferenceGuid.
                        // When it is missing only a warning is logged and the scene still ends.
                        Guid questGuid = MissionManager.Current.Mission.QuestReferenceGuid;
                        Quest quest = MissionManager.Current.GetQuestFromGuid(questGuid);
                        if (quest != null)
                        {
                            quest.ExpiredTime = DateTime.MaxValue;
                        }
                        else
                        {
                            Debug.LogWarning("Cannot find quest: " + questGuid.ToString());
                        }
                        End();
                    }
                    break;

                case COMMAND_QUEST_EXPIRE_IN_ONE_DAY:
                    {
                        Guid questGuid = MissionManager.Current.Mission.QuestReferenceGuid;
                        Quest quest = MissionManager.Current.GetQuestFromGuid(questGuid);
                        if (quest != null)
                        {
                            // Uses the local clock, so the quest expires 24 hours after the moment
                            // the command runs.
                            quest.ExpiredTime = DateTime.Now.AddHours(24);
                        }
                        else
                        {
                            Debug.LogWarning("Cannot find quest: " + questGuid.ToString());
                        }
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  PICTURE - COMMAND_PICTURE
                //              COMMAND_PICTURE_PLAYER
                //              COMMAND_PICTURE_ENEMY
                //              COMMAND_PICTURE_STARMAP
                case COMMAND_PICTURE:
                    mTimer += deltaTime;
                    if (mState == 0)
                    {
                        // The picture defaults to the pilot. Text is trimmed, and matching is
                        // case-sensitive, so "Pilot" or an unknown name shows the pilot picture.
                        // Several names share a picture, such as federal, federation and tigris,
                        // or operator and operation.
                        byte f = DialogUI.PICTURE_ID_PILOT;
                        string text = Text.Trim();
                        UnityEngine.Debug.Log(String.Format("Show Dialog picture: {0}", text));
                        if (text == "pilot") f = DialogUI.PICTURE_ID_PILOT;
                        else if (text == "government") f = DialogUI.PICTURE_ID_GOVERNMENT;
                        else if (text == "kidnapper") f = DialogUI.PICTURE_ID_KIDNAPPER;
                        else if (text == "federal") f = DialogUI.PICTURE_ID_FEDERAL;
                        else if (text == "federation") f = DialogUI.PICTURE_ID_FEDERAL;
                        else if (text == "tigris") f = DialogUI.PICTURE_ID_FEDERAL;
                        else if (text == "operator") f = DialogUI.PICTURE_ID_OPERATOR;
                        else if (text == "operation") f = DialogUI.PICTURE_ID_OPERATOR;
                        else if (text == "rebel") f = DialogUI.PICTURE_ID_REBEL;
                        else if (text == "wolf") f = DialogUI.PICTURE_ID_WOLF;
                        else if (text == "pirate") f = DialogUI.PICTURE_ID_PIRATE;
                        else if (text == "civilian") f = DialogUI.PICTURE_ID_CIVILIAN;
                        else if (text == "malecat") f = DialogUI.PICTURE_ID_MALECAT;
                        else if (text == "femalecat") f = DialogUI.PICTURE_ID_FEMALECAT;
                        else if (text == "leo") f = DialogUI.PICTURE_ID_LEO;
                        else if (text == "lynx") f = DialogUI.PICTURE_ID_LYNX;
                        else if (text == "panther") f = DialogUI.PICTURE_ID_PANTHER;
                        else if (text == "siamese") f = DialogUI.PICTURE_ID_SIAMESE;
                        else if (text == "wolfcrew") f = DialogUI.PICTURE_ID_WOLFCREW;
                        else if (text == "catherine") f = DialogUI.PICTURE_ID_CATHERINE;
                        else if (text == "tigerhood") f = DialogUI.PICTURE_ID_TIGERHOOD;
                        else if (text == "cheetahbonny") f = DialogUI.PICTURE_ID_CHEETAHBONNY;
                        else if (text == "blackwhisker") f = DialogUI.PICTURE_ID_BLACKWHISKER;
                        else if (text == "wolfmidboss") f = DialogUI.PICTURE_ID_WOLFMIDBOSS;
                        else if (text == "generalnoxx") f = DialogUI.PICTURE_ID_GENERALNOXX;
                        else if (text == "foxynurse") f = DialogUI.PICTURE_ID_FOXYNURSE;
                        else if (text == "wolflady") f = DialogUI.PICTURE_ID_WOLFLADY;
                        else if (text == "vip") f = DialogUI.PICTURE_ID_VIP;
                        else if (text == "bunny") f = DialogUI.PICTURE_ID_BUNNY;

                        // The picture is set once, in state 0; the later states only handle the
                        // scene mode and input.
                        DialogUI.Current.SetPicture(f);

                        // A saved mask of zero is replaced by INPUT_BLOCK_HUD, so that is the mask
                        // SetEnableOnly receives when the picture step ends.
                        mSavedInputMask = InputWrapper.InputMask;
                        if (mSavedInputMask == 0)
                        {
                            mSavedInputMask = InputWrapper.INPUT_BLOCK_HUD;
                        }
                        // Only dialog input is blocked while the picture is shown, unlike the wait
                        // and battle cases, which block every input bit.
                        InputWrapper.SetDisable(InputWrapper.INPUT_BLOCK_DIALOG);
                        mState = 1;
                    }
                    else if (mState == 1)
                    {
                        // The dialog mode is requested every frame until Mode reports Dialog. Mode
                        // is checked right after the request, so if the change applies at once the
                        // state advances in the same frame.
                        if (Battle.Current.Mode != Battle.SceneMode.Dialog)
                        {
                            Battle.Current.ChangeSceneMode(Battle.SceneMode.Dialog);
                        }

                        if (Battle.Current.Mode == Battle.SceneMode.Dialog)
                        {
                            mState = 2;
                        }
                    }
                    else if (mState == 2)
                    {
                        // Runs on the frame after dialog mode is confirmed; the saved mask is
                        // restored before End.
                        InputWrapper.SetEnableOnly(mSavedInputMask);
                        End();
                    }
                    break;

                case COMMAND_PICTURE_ENEMY:
                    {
                        // Without an enemy ship the step ends before input is touched, so there is
                        // nothing to restore. The return leaves Update early, so the frame counter
                        // is not increased on this frame.
                        if (Battle.Current.EnemyTeam.Ship == null)
                        {
                            End();
                            return;
                        }
                        mTimer += deltaTime;
                        // State 0 needs a positive timer, so it runs on the first frame with a
                        // positive frame time. It stops any camera shake, then goes to state 1
                        // when battle mode must be requested or straight to state 2, resetting the
                        // timer either way.
                        if (mState == 0 && mTimer > 0)
                        {
                            Battle.Current.StopShakingCamera();
                            if (Battle.Current.Mode != Battle.SceneMode.Battle)
                            {
                                Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
                                mState = 1;
                                mTimer = 0f;
                            } else {
                                mState = 2;
                                mTimer = 0.0f;
                            }
                            // The mask is saved in state 0 whichever branch was taken, so state 3
                            // always has a mask to restore.
                            mSavedInputMask = InputWrapper.InputMask;
                            if (mSavedInputMask == 0)
                            {
                                mSavedInputMask = InputWrapper.INPUT_BLOCK_HUD;
                            }
                            InputWrapper.SetDisable(InputWrapper.INPUT_BLOCK_DIALOG);
                        }
                        else if (mState == 1 && mTimer >= 1f)
                        {
                            // State 1 always waits the full second, without checking whether Mode
                            // has become Battle.
                            mState = 2;
                            mTimer = 0.0f;
                        }
                        else if (mState == 2 && mTimer > 1)
                        {
                            // State 2 moves on only after more than one second. Worked timing from
                            // outside battle mode: one second in state 1, just over one second in
                            // state 2, then one frame each for states 3 and the end. In battle,
                            // the split camera focuses its right side on the enemy; otherwise the
                            // camera pans to the enemy ship.
                            if (Battle.Current.IsInBattle())
                            {
                                CameraSplit.Current.FocusRight(Game.Current.Team.Ship, Game.Current.EnemyTeam.Ship);
                            }
                            else
                            {
                                Battle.Current.PanToEnemyShip();
                            }
                            mState = 3;
                        }
                        else if (mState == 3)
                        {
                            // The enemy ship is selected one frame after the camera move, and
                            // input is restored before End.
                            Battle.Current.SelectShip(Game.Current.EnemyTeam.Ship);
                            mState++;
                            InputWrapper.SetEnableOnly(mSavedInputMask);
                            End();
                        }
                    }
                    break;

                case COMMAND_PICTURE_PLAYER:
                    {
                        // Same start as the enemy picture, except this case has no early exit for
                        // a missing ship and logs start and end timestamps.
                        mTimer += deltaTime;
                        if (mState == 0 && mTimer > 0)
                        {
                            UnityEngine.Debug.LogFormat("[CommandScene::PICTURE_SHIP] start...{0}", DateTime.Now.ToString());
                            Battle.Current.StopShakingCamera();
                            if (Battle.Current.Mode != Battle.SceneMode.Battle)
                            {
                                Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
                                mState = 1;
                                mTimer = 0f;
                            } else {
                                mState = 2;
                                mTimer = 0.0f;
                            }
                            mSavedInputMask = InputWrapper.InputMask;
                            if (mSavedInputMask == 0)
                            {
                                mSavedInputMask = InputWrapper.INPUT_BLOCK_HUD;
                            }
                            InputWrapper.SetDisable(InputWrapper.INPUT_BLOCK_DIALOG);
                        }
                        else if (mState == 1)
                        {
                            // Leaves state 1 after one second or as soon as Mode reports Battle,
                            // whichever comes first, so this sequence can be shorter than the
                            // enemy version.
                            if (mTimer >= 1f || Battle.Current.Mode == Battle.SceneMode.Battle)
                            {
                                mState = 2;
                                mTimer = 0.0f;
                            }
                        }
                        else if (mState == 2)
                        {
                            // Acts on the first frame of state 2, with no extra wait. In battle
                            // the split camera focuses its left side on the player ship; otherwise
                            // it pans there.
                            if (Battle.Current.IsInBattle())
                            {
                                CameraSplit.Current.FocusLeft(Game.Current.Team.Ship, Game.Current.EnemyTeam.Ship);
                            }
                            else
                            {
                                Battle.Current.PanToPlayerShip();
                            }
                            mState = 3;
                        }
                        else if (mState == 3)
                        {
                            // Selects the player ship, restores the saved mask and ends one frame
                            // after the camera move.
                            Battle.Current.SelectShip(Game.Current.Team.Ship);
                            mState++;
                            InputWrapper.SetEnableOnly(mSavedInputMask);
                            UnityEngine.Debug.LogFormat("[CommandScene::PICTURE_SHIP] end...{0}", DateTime.Now.ToString());
                            End();
                        }
                    }
                    break;

                case COMMAND_PICTURE_STARMAP:
                    // Requests star map mode and ends in the same frame without waiting for the
                    // mode change.
                    Battle.Current.ChangeSceneMode(Battle.SceneMode.StarMap);
                    End();
                    break;

                case COMMAND_FORCE_GAMEOVER:
                    {
                        UnityEngine.Debug.Log("Force Gameover");
                        // Forces the game over and ends this step at once.
                        Battle.Current.ForceToGameOver();
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  ADD MISSION
                //  COMMAND_ADD_MISSION
                //  COMMAND_ADD_MISSION_WITH_SIDE_QUEST
                case COMMAND_ADD_MISSION:
                case COMMAND_ADD_MISSION_WITH_SIDE_QUEST:
                    {
                        // Value.z chooses the target. At 1 or more, a random beacon near the
                        // player is bookmarked with Text as the title. Below 1, Text must read
                        // "title@beaconName" and the named static beacon is bookmarked.
                        UnityEngine.Debug.Log("Execute: AddMissionCommand");
                        float distance = this.Value.z;
                        Beacon currentBeacon = Game.Current.CurrentPlayerProfile.CurrentBeacon;
                        Beacon? b = null;

                        string missionName = MissionManager.Current.Mission.QuestName;
                        string title = string.Empty;
                        int sideQuestValue = 0;
                        // Only the side quest variant reads Value.x as the bookmark's side quest
                        // value; the plain variant passes 0. The global variable checks chain this
                        // variant.
                        if (Command == COMMAND_ADD_MISSION_WITH_SIDE_QUEST)
                        {
                            sideQuestValue = Convert.ToInt32(Value.x);
                        }
                        // The search radius is Value.z minus 1, scaled by the player token's
                        // MoveRadius, or by 100 when no StarMapController exists. For example,
                        // Value.z = 1.3 gives 0.3, which is 30 without a star map or 0.3 times
                        // MoveRadius with one.
                        if (distance >= 1)
                        {
                            title = Text;
                            distance -= 1;

                            // 0.0 - 1.0
                            // every 0.1 is 100 pixels

                            if (StarMapController.Instance != null)
                            {
                                distance *= StarMapController.Instance.PlayerToken.MoveRadius;
                            }
                            else
                            {
                                distance *= 100;
                            }

                            // Searches around the player's current beacon; when no beacon is found
                            // only an error is logged and no bookmark is added.
                            b = GalaxyController.Current.Galaxy.FindNearestBeacon(currentBeacon, distance, true);

                            if (b != null && b.HasValue)
                            {
                                // The bookmark is of mission type and carries this scene's
                                // Mission, the title from Text and the side quest value.
                                Galaxy.AddGalaxyBookmark(GalaxyController.Current.Galaxy, b.Value, Settings.BOOKMARK_TYPE_MISSION, Mission, title, sideQuestValue);
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("Cannot add mission: Cannot find the target beacon.");
                            }
                        }
                        else
                        {
                            // Text must contain an '@': the title is the part before the first one
                            // and the beacon name is the part after it; any further '@' sections
                            // are ignored. Without an '@', reading textSplit[1] throws.
                            string[] textSplit = Text.Split('@');
                            title = textSplit[0];
                            string name = textSplit[1];

                            UnityEngine.Debug.LogFormat("Add mission {0} to static beacon: {1}", title, name);

                            Beacon targetBeacon = Beacon.Empty;

                            Galaxy targetGalaxy = null;

                            int sectorId = 0;
                            int galaxyId = 0;

                            bool success = false;

                            // The beacon name is mapped to a sector and galaxy. When that is the
                            // current galaxy, the live galaxy object is used. Otherwise a galaxy
                            // object is created, and its bookmarks and travel history are loaded
                            // before the change and saved after it.
                            if (StaticBeaconManager.Current.TryGetSectorAndGalaxyIDFromNameMappping(name, out sectorId, out galaxyId))
                            {
                                if (sectorId == GalaxyController.Current.Galaxy.sectorId && galaxyId == GalaxyController.Current.Galaxy.galaxyId)
                                {
                                    targetGalaxy = GalaxyController.Current.Galaxy;
                                    success = StaticBeaconManager.Current.TryGetStaticBeacon(name, out targetBeacon);
                                }
                                else
                                {
                                    targetGalaxy = Galaxy.CreateGalaxy(sectorId, galaxyId);
                                    targetGalaxy.LoadBookMarks();
                                    targetGalaxy.LoadTravelHistoryData();
                                    success = StaticBeaconManager.Current.TryGetStaticBeaconFromOtherSectorGalaxy(sectorId, galaxyId, name, out targetBeacon);
                                }

                                if (success)
                                {
                                    // Any bookmark already on the beacon is cleared first, so the
                                    // new mission bookmark replaces it.
                                    if (targetGalaxy.TryToClearBookmark(targetBeacon))
                                    {
                                        UnityEngine.Debug.Log("Found old bookmark on this static beacon => Removed");
                                    }

                                    b = targetBeacon;
                                    if (b != null && b.HasValue)
                                    {
                                        Galaxy.AddGalaxyBookmark(targetGalaxy, b.Value, Settings.BOOKMARK_TYPE_MISSION, Mission, title, sideQuestValue);
                                        // Both the bookmarks and the travel history of the target
                                        // galaxy are saved, including when it is the current
                                        // galaxy.
                                        targetGalaxy.SaveBookmarks();
                                        targetGalaxy.SaveTravelHistoryData();
                                    }
                                    else
                                    {
                                        UnityEngine.Debug.LogError("Cannot add mission: Cannot find the target beacon.");
                                    }
                                }
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("Cannot add mission: Cannot find beacon by name: " + name);
                            }
                        }
                        // The step ends whether or not a bookmark was added; failures are only
                        // logged.
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  ADD MISSION
                //  COMMAND_ADD_MISSION_BOOKMARK
                case COMMAND_ADD_MISSION_BOOKMARK:
                    {
                        // Uses the same "title@beaconName" format and static beacon lookup as
                        // ADD_MISSION, but the bookmark points to a new quest created from the
                        // database by title, not to the current mission.
                        string[] textSplit = Text.Split('@');
                        string title = textSplit[0];
                        string name = textSplit[1];

                        UnityEngine.Debug.LogFormat("Add Quest {0} to static beacon: {1}", title, name);

                        Beacon targetBeacon = Beacon.Empty;

                        Galaxy targetGalaxy = null;

                        int sectorId = 0;
                        int galaxyId = 0;

                        bool success = false;

                        if (StaticBeaconManager.Current.TryGetSectorAndGalaxyIDFromNameMappping(name, out sectorId, out galaxyId))
                        {
                            if (sectorId == GalaxyController.Current.Galaxy.sectorId && galaxyId == GalaxyController.Current.Galaxy.galaxyId)
                            {
                                targetGalaxy = GalaxyController.Current.Galaxy;
                                success = StaticBeaconManager.Current.TryGetStaticBeacon(name, out targetBeacon);
                            }
                            else
                            {
                                targetGalaxy = Galaxy.CreateGalaxy(sectorId, galaxyId);
                                targetGalaxy.LoadBookMarks();
                                targetGalaxy.LoadTravelHistoryData();
                                success = StaticBeaconManager.Current.TryGetStaticBeaconFromOtherSectorGalaxy(sectorId, galaxyId, name, out targetBeacon);
                            }

                            if (success)
                            {
                                if (targetGalaxy.TryToClearBookmark(targetBeacon))
                                {
                                    UnityEngine.Debug.Log("Found old bookmark on this static beacon => Removed");
                                }

                                // The new quest never expires and is registered with the mission
                                // manager before its bootstrap mission is attached to the
                                // bookmark.
                                Quest bootStrapQuest = Quest.CreateFromDatabase(title);
                                bootStrapQuest.ExpiredTime = DateTime.MaxValue;
                                MissionManager.Current.__add_quest__(bootStrapQuest);

                                // The side quest value is always 0 here. MissionName is set to the
                                // bootstrap name, and NotifyUpdate is called only after that field
                                // is set.
                                BeaconBookmark b = Galaxy.AddGalaxyBookmark(targetGalaxy, targetBeacon, Settings.BOOKMARK_TYPE_MISSION, bootStrapQuest.GetBootStrapMission(), title, 0);
                                b.MissionName = Settings.BOOTSTRAP_MISSION_NAME;
                                b.NotifyUpdate();

                                targetGalaxy.SaveBookmarks();
                                targetGalaxy.SaveTravelHistoryData();
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("Cannot add mission: Cannot find the target beacon.");
                            }
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("Cannot add mission: Cannot find beacon by name: " + name);
                        }
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  ADD MISSION BOOKMARK - WITH Mission Data
                //  COMMAND_ADD_MISSION_BOOKMARK_WITH_MISSION_DATA
                case COMMAND_ADD_MISSION_BOOKMARK_WITH_MISSION_DATA:
                    {
                        // Text format is "questKey#shownTitle@beaconName". For "Q1#First
                        // Run@Gate", the quest is created from "Q1", the bookmark title is
                        // replaced by "First Run" and the beacon named "Gate" is used. The part
                        // before the '@' must contain a '#', or titleSplit[1] throws.
                        string[] textSplit = Text.Split('@');

                        string[] titleSplit = textSplit[0].Split('#');

                        string title = titleSplit[0];
                        string titleNickName = titleSplit[1];

                        string name = textSplit[1];

                        Debug.LogFormat("Add Quest {0} to static beacon: {1}", title, name);

                        Beacon targetBeacon = Beacon.Empty;

                        Galaxy targetGalaxy = null;

                        int targetSectorId = 0;
                        int targetGalaxyId = 0;

                        int targetSideQuestValue = 0;

                        if (Command == COMMAND_ADD_MISSION_BOOKMARK_WITH_MISSION_DATA)
                        {
                            // Value.x, rounded by Convert.ToInt32, becomes the bookmark's side
                            // quest value.
                            targetSideQuestValue = Convert.ToInt32(Value.x);
                        }

                        bool success = false;

                        if (StaticBeaconManager.Current.TryGetSectorAndGalaxyIDFromNameMappping(name, out targetSectorId, out targetGalaxyId))
                        {
                            if (targetSectorId == GalaxyController.Current.Galaxy.sectorId && targetGalaxyId == GalaxyController.Current.Galaxy.galaxyId)
                            {
                                targetGalaxy = GalaxyController.Current.Galaxy;
                                success = StaticBeaconManager.Current.TryGetStaticBeacon(name, out targetBeacon);
                            }
                            else
                            {
                                targetGalaxy = Galaxy.CreateGalaxy(targetSectorId, targetGalaxyId);
                                targetGalaxy.LoadBookMarks();
                                targetGalaxy.LoadTravelHistoryData();
                                success = StaticBeaconManager.Current.TryGetStaticBeaconFromOtherSectorGalaxy(targetSectorId, targetGalaxyId, name, out targetBeacon);
                            }

                            if (success)
                            {
                                if (targetGalaxy.TryToClearBookmark(targetBeacon))
                                {
                                    Debug.Log("Found old bookmark on this static beacon => Removed");
                                }

                                Quest bootStrapQuest = Quest.CreateFromDatabase(title);
                                bootStrapQuest.ExpiredTime = DateTime.MaxValue;
                                MissionManager.Current.__add_quest__(bootStrapQuest);

                                BeaconBookmark b = Galaxy.AddGalaxyBookmark(targetGalaxy, targetBeacon, Settings.BOOKMARK_TYPE_MISSION, bootStrapQuest.GetBootStrapMission(), title, targetSideQuestValue);
                                b.MissionName = Settings.BOOTSTRAP_MISSION_NAME;
                                // Title is overwritten after AddGalaxyBookmark, which received the
                                // database key, and NotifyUpdate runs after both fields are set.
                                b.Title = titleNickName;
                                b.NotifyUpdate();

                                targetGalaxy.SaveBookmarks();
                                targetGalaxy.SaveTravelHistoryData();
                            }
                            else
                            {
                                Debug.LogError("Cannot add mission: Cannot find the target beacon. " + name);
                            }
                        }
                        else
                        {
                            Debug.LogError("Cannot add mission: Cannot find beacon by name: " + name);
                        }

                        End();

                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_REMOVE_MISSION
                case COMMAND_REMOVE_MISSION:
                    {
                        // Text is the bookmark title to remove. Only bookmarks of the current
                        // galaxy are searched, and a match must also be a mission bookmark of the
                        // quest the current mission references.
                        string missionName = this.Text;

                        Debug.Log("CMD Remove mission :" + missionName);

                        KeyList<int, BeaconBookmark> bookmarks = GalaxyController.Current.Galaxy.Bookmarks;
                        BeaconBookmark removeBeaconBookmark = null;

                        int count = bookmarks.Count;
                        // Walks from the last index down and stops at the first match, so when
                        // several bookmarks match, only the one with the highest index is removed.
                        for (int i = count - 1; i >= 0; --i)
                        {
                            removeBeaconBookmark = bookmarks.ElementAt(i);

                            if (removeBeaconBookmark.IsAnyTypeOfBookmarkMission() &&
                                removeBeaconBookmark.QuestGuid == this.Mission.QuestReferenceGuid &&
                                removeBeaconBookmark.Title == missionName)
                            {
                                break;
                            }

                            // Cleared on each miss, so the variable holds a bookmark after the
                            // loop only when a match caused the break.
                            removeBeaconBookmark = null;
                        }

                        if (removeBeaconBookmark != null)
                        {
                            Debug.Log(String.Format("Remove bookmark: {0}", removeBeaconBookmark.BookMarkID));
                            GalaxyController.Current.Galaxy.RemoveBeaconBookmark(removeBeaconBookmark);
                        }
                        else
                        {
                            Debug.LogWarning("Cannot find bookmark to be removed");
                        }

                        End();
                    }
                    break;

                case COMMAND_GO_ARENABATTLE:
                    {
                        // Looks for a remote user token on the player's current beacon and uses
                        // the first one found; the as-cast relies on every token of that type
                        // being a GalaxyRemoteUserToken.
                        bool hasFoundIt = false;

                        for (int i = 0; i < Game.Current.Tokens.Count; ++i)
                        {
                            GalaxyToken token = Game.Current.Tokens[i];
                            if (token.Beacon == Game.Current.CurrentPlayerProfile.CurrentBeacon &&
                               token.TokenType == Settings.TOKEN_TYPE_REMOTE_USER)
                            {
                                RemoteTeam remoteTeam = (token as GalaxyRemoteUserToken).RemoteTeam;
                                // Save to temp...
                                string filePath = Path.Combine(FileManager.GetGameTempFolder(true), "_temp_remote_team_.team");
                                using (FileStream tempFile = new FileStream(filePath, System.IO.FileMode.Create))
                                {
                                    using (BinaryWriter tempFileWriter = new BinaryWriter(tempFile))
                                    {
                                        // BinaryWriter.Write(byte[]) writes the bytes with no
                                        // length prefix, so the file holds only the converted team
                                        // data.
                                        tempFileWriter.Write(Utility.ConvertStringToByteArrayWithoutEncoding(remoteTeam.RawData));
                                    }
                                }
                                // The enemy team is loaded from the temp file under the remote
                                // team's name.
                                Battle.Current.LoadEnemyTeamByFullPathFileName(remoteTeam.Name, filePath, false, false);
                                hasFoundIt = true;
                                break;
                            }
                        }

                        if (!hasFoundIt)
                        {
                            // Random.Range with int arguments excludes its upper bound, so the bot
                            // index runs from 0 to the available count minus 1.
                            string userName = CacheRemoteTeamStorage.Instance.GetBotAt(UnityEngine.Random.Range(0, CacheRemoteTeamStorage.Instance.GetBotTeamAvailable()));
                            Debug.LogWarning(String.Format("Cannot find Remote user in the same beacon.\nChoose from bot instead: {0}", userName));
                            Battle.Current.LoadBotTeam(userName, false, false);
                        }

                        End();
                    }   
                    break;

                case COMMAND_ADD_ENEMY_ARENA:
                    {
                        // The round's RemoteTeamUsername decides the source: "botteam:X" loads
                        // cached bot team X through the temp file, "enemyteam:X" loads team file X
                        // directly, and any other value, a missing bot or a thrown exception sets
                        // okay to false and falls back below.
                        bool okay = true;

                        try
                        {
                            Entity.ArenaManager.ArenaRound currentRound = Entity.ArenaManager.Instance.GetCurrentRound();

                            // Cache Remote Team
                            if (currentRound.RemoteTeamUsername.StartsWith("botteam:") == true)
                            {
                                string botName = currentRound.RemoteTeamUsername.Substring("botteam:".Length);
                                RemoteTeam botRemoteTeam = CacheRemoteTeamStorage.Instance.LoadBotTeam(botName);
                                if (botRemoteTeam != null)
                                {
                                    // Save to temp...
                                    string filePath = Path.Combine(FileManager.GetGameTempFolder(true), "_temp_remote_team_.team");
                                    using (BinaryWriter tempFileWriter = new BinaryWriter(File.Open(filePath, System.IO.FileMode.Create)))
                                    {
                                        byte[] data = Utility.ConvertStringToByteArrayWithoutEncoding(botRemoteTeam.RawData);
                                        tempFileWriter.Write(data);
                                    }

                                    Battle.Current.LoadEnemyTeamByFullPathFileName(currentRound.RemoteTeamDisplayName, filePath, false, false);
                                }
                                else
                                {
                                    okay = false;
                                }
                                
                            }
                            else if (currentRound.RemoteTeamUsername.StartsWith("enemyteam:") == true)
                            {
                                string fileName = currentRound.RemoteTeamUsername.Substring("enemyteam:".Length);
                                Battle.Current.LoadEnemyTeam(fileName, false, false);
                            }
                            else
                            {
                                okay = false;
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception while loading is logged by its message and sends the
                            // step to the fallback instead of stopping the scene.
                            Debug.LogErrorFormat("[CommandScene::Update] COMMAND_ADD_ENEMY_ARENA: failed to load enemy due to error: {0}", e.Message);
                            okay = false;
                        }

                        if (okay == false)
                        {
                            // Fallback: with n factions in the sector's random ship table, a
                            // cached bot team is used with probability 1/(n+1) if one exists. For
                            // example, 3 factions give 0.25; otherwise a random faction ship is
                            // loaded through AddEnemyCommand_GetPlayerTeamLevelCallback.
                            RandomShipTable table = Game.Current.GetRandomShipTableForSector(Game.Current.CurrentPlayerProfile.Sector);

                            int totalFaction = table.Count;
                            float oneOverFaction = 1.0f / (totalFaction + 1);

                            string[] botUsernames = CacheRemoteTeamStorage.Instance.GetRandomBotTeamUsernames(1);
                            bool hasBotTeam = false;

                            // A bot counts as available only when the first returned username is
                            // non-empty.
                            if (botUsernames.Length > 0 &&
                                string.IsNullOrEmpty(botUsernames[0]) == false)
                            {
                                hasBotTeam = true;
                            }

                            Entity.ArenaManager.ArenaRound currentRound = Entity.ArenaManager.Instance.GetCurrentRound();

                            float r = UnityEngine.Random.value;

                            if (r < oneOverFaction && hasBotTeam == true)
                            {
                                RemoteTeam botRemoteTeam = CacheRemoteTeamStorage.Instance.LoadBotTeam(botUsernames[0]);

                                if (botRemoteTeam != null)
                                {
                                    // Save to temp...
                                    string filePath = Path.Combine(FileManager.GetGameTempFolder(true), "_temp_remote_team_.team");
                                    using (BinaryWriter tempFileWriter = new BinaryWriter(File.Open(filePath, System.IO.FileMode.Create)))
                                    {
                                        byte[] data = Utility.ConvertStringToByteArrayWithoutEncoding(botRemoteTeam.RawData);
                                        tempFileWriter.Write(data);
                                    }

                                    Battle.Current.LoadEnemyTeamByFullPathFileName(currentRound.RemoteTeamDisplayName, filePath, false, false);
                                }
                                else
                                {
                                    // When the chosen bot team cannot be loaded, the same random
                                    // ship path as the other branch is used.
                                    float averageLevel = Game.Current.AsyncGetPlayerTeamLevel();
                                    AddEnemyCommand_GetPlayerTeamLevelCallback(averageLevel);
                                }
                            }
                            else
                            {
                                float averageLevel = Game.Current.AsyncGetPlayerTeamLevel();
                                AddEnemyCommand_GetPlayerTeamLevelCallback(averageLevel);
                            }
                        }
                        // The step ends in the same frame whichever source was used.
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  Add Enemy command
                //  COMMAND_ADD_ENEMY
                case COMMAND_ADD_ENEMY:
                    {
                        // Looks for "<ship data folder>/<Text>.team"; when it does not exist, a
                        // fixed default ship is loaded instead and a warning is logged.
                        string shipName = Text;
                        string playerShipDataFolder = FileManager.GetGameDataShipDataFolder();
                        string shipFileName = Path.Combine(playerShipDataFolder, shipName + ".team");
                        if (!File.Exists(shipFileName))
                        {
                            shipName = "RD-RS-103";
                            Debug.LogWarning(String.Format("Cannot find enemy file name: {0}.\nChoose default enemy name: {1}", shipFileName, shipName));
                        }
                        Battle.Current.LoadEnemyTeam(shipName, false, true);

                        // A random module of the loaded enemy ship is picked, and its item name is
                        // stored as reward slot 0. REWARD "any_module enemyship" reads it later.
                        // The ship needs at least one module, since index 0 of an empty list
                        // throws.
                        int crewCount = Battle.Current.EnemyTeam.Ship.Modules.Count;
                        int crewIndex = UnityEngine.Random.Range(0, crewCount);
                        BellaRo.Module crewData = Battle.Current.EnemyTeam.Ship.Modules[crewIndex];

                        MissionManager.Current.SetRewardModuleNameFromEnemy(0, crewData.ItemName);

                        End();
                    }
                    break;

                case COMMAND_ADD_IF_NOT_EXISTED_ENEMY:
                    {
                        Debug.Log("Execute command COMMAND_ADD_IF_NOT_EXISTED_ENEMY");
                        // Loads only when an enemy team exists and has no ship. A null enemy team
                        // takes the else branch and logs that the enemy exists.
                        if (Battle.Current.EnemyTeam != null && Battle.Current.EnemyTeam.Ship == null)
                        {
                            string shipName = Text;
                            string playerShipDataFolder = FileManager.GetGameDataShipDataFolder();
                            string shipFileName = Path.Combine(playerShipDataFolder, shipName + ".team");
                            if (!File.Exists(shipFileName))
                            {
                                shipName = "Wolf01";
                                Debug.LogWarning(String.Format("Cannot find enemy file name: {0}.\nChoose default enemy name: {1}", shipFileName, shipName));
                            }
                            Battle.Current.LoadEnemyTeam(shipName, false, true);
                        }
                        else
                        {
                            Debug.Log("Enemy existed. Do not added.");
                        }

                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  Random Enemy by Faction
                //  COMMAND_ADD_ENEMY_RANDOM_BY_FACTION
                //  COMMAND_ADD_ENEMY_RANDOM_BY_FACTION_WITH_RANGE
                case COMMAND_ADD_ENEMY_RANDOM_BY_FACTION:
                case COMMAND_ADD_ENEMY_RANDOM_BY_FACTION_WITH_RANGE:
                    {
                        // The level from AsyncGetPlayerTeamLevel is only logged by the callback;
                        // the ship is chosen from Text, Value and the current sector.
                        float averageLevel = Game.Current.AsyncGetPlayerTeamLevel();
                        AddEnemyCommand_GetPlayerTeamLevelCallback(averageLevel);
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  ENEMY STATUS
                //  COMMAND_ENEMY_STATUS
                case COMMAND_ENEMY_STATUS:
                    // Text is trimmed and compared case-sensitively; anything other than "neutral"
                    // or "hostile" is logged and treated as neutral.
                    string status = Text;
                    status = status.Trim();
                    if (status == "neutral")
                    {
                        //	Set enemy status to neutral
                        UnityEngine.Debug.Log("Set Enemy status:<color=green>NEUTRAL</color>");
                        Game.Current.EnemyTeam.Captain.MakeNeutral();
                    }
                    else if (status == "hostile")
                    {
                        //	Set enemy status to hostile
                        UnityEngine.Debug.Log("Set Enemy status:<color=red>HOSTILE</color>");
                        Game.Current.EnemyTeam.Captain.MakeHostile();
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Undefine status " + status + "\nSet Enemy status:<color=green>NEUTRAL</color>");
                        Game.Current.EnemyTeam.Captain.MakeNeutral();
                    }
                    End();
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_ENEMY_ESCAPE_HULL
                //  COMMAND_ENEMY_SURRENDER_HULL
                case COMMAND_ENEMY_ESCAPE_HULL:
                    {
                        // Value.z is stored unchanged as the captain's escape threshold in percent
                        // of hull; no range check is made.
                        float percent = Value.z;
                        Game.Current.EnemyTeam.Captain.EscapeHullPercent = percent;
                        End();
                    }
                    break;

                case COMMAND_ENEMY_SURRENDER_HULL:
                    {
                        // Value.z is stored unchanged as the captain's surrender threshold in
                        // percent of hull.
                        float percent = Value.z;
                        Game.Current.EnemyTeam.Captain.SurrenderHullPercent = percent;
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                case COMMAND_SHAKE:
                    {
                        // Text is lowercased, so "Enemy" works; an unknown target shakes nothing
                        // and the step still ends.
                        string text = Text.ToLower();
                        if (text == "enemy")
                        {
                            Battle.Current.ShakeEnemyCamera();
                        }
                        else if (text == "player")
                        {
                            Battle.Current.ShakePlayerCamera();
                        }
                        else if (text == "dialog")
                        {
                            DialogUI.Current.ShakeCamera();
                        }

                        End();
                    }
                    break;


                //---------------------------------------------------------------------
                //  COMMAND_PLAYER_REPAIR
                //  COMMAND_PLAYER_REPAIR_PERCENT
                //  COMMAND_ENEMY_REPAIR
                //  COMMAND_ENEMY_REPAIR_PERCENT
                case COMMAND_PLAYER_REPAIR:
                    // Repairs Value.z points; RepairShip floors the value before casting it to a
                    // byte.
                    RepairShip(Game.Current.Team, Value.z);
                    End();
                    break;

                case COMMAND_PLAYER_REPAIR_PERCENT:
                    // The percentage is taken of the ship's current Health, not of a maximum. For
                    // example, Value.z = 25 with Health 80 repairs 20 points.
                    RepairShip(Game.Current.Team, (Value.z / 100f) * Game.Current.Team.Ship.Health);
                    End();
                    break;

                case COMMAND_ENEMY_REPAIR:
                    RepairShip(Game.Current.EnemyTeam, Value.z);
                    End();
                    break;

                case COMMAND_ENEMY_REPAIR_PERCENT:
                    // Same as the player percent repair, with 0.01 in place of dividing by 100,
                    // applied to the enemy ship.
                    RepairShip(Game.Current.EnemyTeam, (Value.z * 0.01f) * Game.Current.EnemyTeam.Ship.Health);
                    End();
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_PLAYER_DAMAGE
                //  COMMAND_PLAYER_DAMAGE_PERCENT
                //  COMMAND_ENEMY_DAMAGE
                //  COMMAND_ENEMY_DAMAGE_PERCENT
                case COMMAND_PLAYER_DAMAGE:
                case COMMAND_PLAYER_DAMAGE_PERCENT:
                    // Five steps: state 0 saves the mask, blocks all input and asks for battle
                    // mode with a pan (or goes straight to state 2); state 1 waits for Mode to
                    // report Battle; state 2 waits kPanDurationForCommandDamage and applies the
                    // damage; state 3 holds for kPanPauseDurationForCommandDamage; state 4
                    // restores input and ends.
                    if (mState == 0)
                    {
                        mSavedInputMask = InputWrapper.InputMask;
                        InputWrapper.SetDisable(InputWrapper.INPUT_BLOCK_ALL);
                        if (Battle.Current.Mode != Battle.SceneMode.Battle)
                        {
                            Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
                            Battle.Current.PanToPlayerShip();
                            mState = 1;
                        }
                        else
                        {
                            mState = 2;
                            mTimer = 0.0f;
                        }
                    }
                    else if (mState == 1)
                    {
                        if (Battle.Current.Mode == Battle.SceneMode.Battle)
                        {
                            mState = 2;
                            mTimer = 0.0f;
                        }
                    }
                    else if (mState == 2)
                    {
                        mTimer += deltaTime;
                        if (mTimer > kPanDurationForCommandDamage)
                        {
                            float damage = 0;
                            // Fixed damage uses Value.z directly; percent damage takes Value.z
                            // percent of current Health. For example, 30 with Health 50 gives 15,
                            // and 1 with Health 50 gives 0.5.
                            if (Command == COMMAND_PLAYER_DAMAGE)
                            {
                                damage = Value.z;
                            }
                            else if (Command == COMMAND_PLAYER_DAMAGE_PERCENT)
                            {
                                damage = (Value.z * 0.01f) * Game.Current.Team.Ship.Health;
                            }

                            // Damage is raised to at least 1, so 0.5 becomes 1 and every run
                            // applies and displays a non-zero number.
                            float damageAtLeastOne = 1;
                            damageAtLeastOne = Math.Max(damageAtLeastOne, damage);

                            DamageShip(Game.Current.Team, damageAtLeastOne);

                            Battle.Current.ShakePlayerCamera();
                            SystemAudio.Instance.EventDamaged();
                            // The damage number shows the floored value at the player ship's
                            // position, through the left camera of the split view.
                            BattleUI.Current.ShowDamageDisplay(CameraSplit.Current.LeftCamera, Battle.Current.Team.Ship.transform.position, Mathf.FloorToInt(damageAtLeastOne), DamageDisplayController.STYLE_CRITICAL_01);

                            mState = 3;
                            mTimer = 0.0f;
                        }
                    }
                    else if (mState == 3)
                    {
                        mTimer += deltaTime;
                        if (mTimer > kPanPauseDurationForCommandDamage)
                        {
                            // allow enough time to see the damage.
                            mTimer = 0.0f;
                            mState = 4;
                        }
                    }
                    else if (mState == 4)
                    {
                        InputWrapper.SetEnableOnly(mSavedInputMask);
                        End();
                    }

                    break;

                case COMMAND_PLAYER_DAMAGE_ROOM_PERCENT:
                    if (mState == 0)
                    {
                        mSavedInputMask = InputWrapper.InputMask;
                        InputWrapper.SetDisable(InputWrapper.INPUT_BLOCK_ALL);
                        if (Battle.Current.Mode != Battle.SceneMode.Battle)
                        {
                            Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
                            Battle.Current.PanToPlayerShip();
                            mState = 1;
                        }
                        else
                        {
                            mState = 2;
                            mTimer = 0.0f;
                        }
                    }
                    else if (mState == 1)
                    {
                        if (Battle.Current.Mode == Battle.SceneMode.Battle)
                        {
                            mState = 2;
                            mTimer = 0.0f;
                        }
                    }
                    else if (mState == 2)
                    {
                        mTimer += deltaTime;
                        if (mTimer > kPanDurationForCommandDamage)
                        {
                            // Text names the room type. Each room of that type takes floor(module
                            // Health × Value.z / 100), clamped to 1..255. For example, Health 30
                            // at 50 gives 15, and Health 3 at 10 gives 0.3, floored to 0 and
                            // clamped up to 1.
                            float damage = Value.z;
                            string roomName = Text;
                            byte roomType = Room.GetRoomType(roomName);
                            Ship targetShip = Game.Current.Team.Ship;
                            Vector3 damagePosition = Vector3.zero;
                            for (int i = 0; i < targetShip.Rooms.Count; ++i)
                            {
                                if (targetShip.Rooms[i].RoomType == roomType)
                                {
                                    int health = targetShip.Rooms[i].Module.Health;
                                    int damageHealth = Mathf.Clamp(Mathf.FloorToInt(health * (damage / 100f)), 1, 255);
                                    targetShip.Rooms[i].Module.SetDamage((byte)damageHealth);
                                    // When several rooms match, the damage number appears at the
                                    // last matched module; with no match it appears at
                                    // Vector3.zero.
                                    damagePosition = targetShip.Rooms[i].Module.gameObject.transform.position;
                                    // Capability is checked again right after each SetDamage.
                                    targetShip.Rooms[i].Module.ForceCheckCapability();
                                }
                            }

                            Battle.Current.ShakePlayerCamera();
                            SystemAudio.Instance.EventDamaged();
                            // The displayed number is 0 because the damage differs per room.
                            BattleUI.Current.ShowDamageDisplay(CameraSplit.Current.LeftCamera, damagePosition, 0, DamageDisplayController.STYLE_CRITICAL_01);

                            mState = 3;
                            mTimer = 0.0f;
                        }
                    }
                    else if (mState == 3)
                    {
                        mTimer += deltaTime;
                        if (mTimer > kPanPauseDurationForCommandDamage)
                        {
                            // allow enough time to see the damage.
                            mTimer = 0.0f;
                            mState = 4;
                        }
                    }
                    else if (mState == 4)
                    {
                        InputWrapper.SetEnableOnly(mSavedInputMask);
                        End();
                    }

                    break;

                case COMMAND_ENEMY_DAMAGE_ROOM_PERCENT:
                    {
                        // Uses the same per-room damage formula as the player version, but applies
                        // it to the enemy ship within one frame, without the camera, sound, input
                        // and capability steps.
                        float damage = Value.z;
                        string roomName = Text;
                        byte roomType = Room.GetRoomType(roomName);
                        Ship targetShip = Game.Current.EnemyTeam.Ship;
                        for (int i = 0; i < targetShip.Rooms.Count; ++i)
                        {
                            if (targetShip.Rooms[i].RoomType == roomType)
                            {
                                int health = targetShip.Rooms[i].Module.Health;
                                int damageHealth = Mathf.Clamp(Mathf.FloorToInt(health * (damage / 100f)), 1, 255);
                                targetShip.Rooms[i].Module.SetDamage((byte)damageHealth);
                            }
                        }

                        End();
                    }
                    break;

                case COMMAND_ENEMY_DAMAGE:
                    {
                        // Value.z is applied as fixed damage, raised to at least 1 as in the
                        // player version.
                        float damage = Value.z;

                        float damageAtLeastOne = 1;
                        damageAtLeastOne = Math.Max(damageAtLeastOne, damage);

                        DamageShip(Game.Current.EnemyTeam, damageAtLeastOne);
                        End();
                    }
                    break;

                case COMMAND_ENEMY_DAMAGE_PERCENT:
                    {
                        // Takes Value.z percent of the enemy ship's current Health, raised to at
                        // least 1.
                        float damage = (Value.z * 0.01f) * Game.Current.EnemyTeam.Ship.Health;

                        float damageAtLeastOne = 1;
                        damageAtLeastOne = Math.Max(damageAtLeastOne, damage);

                        DamageShip(Game.Current.EnemyTeam, damageAtLeastOne);

                        End();
                    }
                    break;

                case COMMAND_PLAYER_DISABLE:
                    {
                        // Every module in the player ship's rooms of the type named by Text is
                        // disabled; with no player ship nothing happens.
                        string roomName = Text;
                        byte roomType = Room.GetRoomType(roomName);
                        if (roomType >= 0)
                        {
                            Ship targetShip = Game.Current.Team.Ship;
                            if (targetShip != null)
                            {
                                List<Room> rooms = targetShip.FindRooms(roomType);
                                for (int id = rooms.Count - 1; id >= 0; --id)
                                {
                                    rooms[id].Module.DisableModule();
                                }
                            }
                        }
                        End();
                    }
                    break;

                case COMMAND_PLAYER_ENABLE:
                    {
                        // The counterpart of PLAYER_DISABLE: every module in rooms of the named
                        // type is enabled again.
                        string roomName = Text;
                        byte roomType = Room.GetRoomType(roomName);
                        if (roomType >= 0)
                        {
                            Ship targetShip = Game.Current.Team.Ship;
                            if (targetShip != null)
                            {
                                List<Room> rooms = targetShip.FindRooms(roomType);
                                for (int id = rooms.Count - 1; id >= 0; --id)
                                {
                                    rooms[id].Module.EnableModule();
                                }
                            }
                        }
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_PLAYER_SHIELD
                //  COMMAND_PLAYER_HULL
                case COMMAND_PLAYER_SHIELD:
                    // Nothing changes now: the value is stored on the ship as the shield to force
                    // when the battle starts, with setInPercent false, so Value.z is an absolute
                    // amount.
                    ForceSetRemainingShieldWhenBattleStart(Game.Current.Team, false, Value.z);
                    End();
                    break;

                case COMMAND_ENEMY_SHIELD:
                    // Stores the forced starting shield for the enemy ship, again as an absolute
                    // amount.
                    ForceSetRemainingShieldWhenBattleStart(Game.Current.EnemyTeam, false, Value.z);
                    End();
                    break;

                case COMMAND_PLAYER_HULL:
                    // With setInPercent true, Value.z percent of the current Health is applied as
                    // damage. For example, 40 with Health 50 deals 20 points.
                    ForceSetShipRemainingHull(Game.Current.Team, true, Value.z);
                    End();
                    break;

                case COMMAND_ENEMY_HULL:
                    // Same percent-of-current-Health damage, applied to the enemy ship.
                    ForceSetShipRemainingHull(Game.Current.EnemyTeam, true, Value.z);
                    End();
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_REMOVE_ENEMY
                //  COMMAND_SET_ENEMY_INVINCIBLE
                case COMMAND_REMOVE_ENEMY:
                    // Removes the enemy ship and ends at once.
                    Battle.Current.RemoveEnemyShip();
                    End();
                    break;

                case COMMAND_SET_ENEMY_INVINCIBLE:
                    {
                        // Any Value.x above zero turns invincibility on; zero or a negative value
                        // turns it off. Nothing happens without an enemy team.
                        float invincible = Value.x;
                        if (Battle.Current.EnemyTeam != null)
                        {
                            Battle.Current.EnemyTeam.SetInvincible(invincible > 0f);
                        }
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_ENEMY_ATTACK_PRISONER
                //  COMMAND_ENEMY_ATTACK_VIP
                case COMMAND_ENEMY_ATTACK_PRISONER:
                    {
                        // Searches the player ship's modules from last to first for a prison
                        // module whose PrisonerName equals Text; the first hit becomes a focused
                        // attack target of the enemy captain.
                        string prisonerName = Text;
                        Module targetModule = null;
                        List<Module> modules = Game.Current.Team.Ship.Modules;
                        for (int i = modules.Count - 1; i >= 0; --i)
                        {
                            Module module = modules[i];
                            // Only prison modules are cast and checked for the prisoner
                            // name.
                            if (module.RoomType != Settings.ROOM_PRISON)
                            {
                                continue;
                            }

                            PrisonModule prisonModule = module as PrisonModule;
                            if (prisonModule.PrisonerName == prisonerName)
                            {
                                targetModule = prisonModule;
                                break;
                            }
                        }

                        // The enemy captain must be a TaskBasedCaptain, because the as-cast result
                        // is used directly; when no module matches, nothing changes.
                        if (targetModule != null)
                        {
                            (Game.Current.EnemyTeam.Captain as TaskBasedCaptain).AddFocusedAttackModule(targetModule);
                        }
                        End();
                    }
                    break;

                case COMMAND_ENEMY_ATTACK_VIP:
                    {
                        // Same search as the prisoner case, over VIP modules and their VIPName.
                        string vipName = Text;
                        Module targetModule = null;
                        List<Module> modules = Game.Current.Team.Ship.Modules;
                        for (int i = modules.Count - 1; i >= 0; --i)
                        {
                            Module module = modules[i];
                            // Only VIP modules are cast and checked for the VIP name.
                            if (module.RoomType != Settings.ROOM_VIP)
                            {
                                continue;
                            }

                            VIPModule vipModule = module as VIPModule;
                            if (vipModule.VIPName == vipName)
                            {
                                targetModule = vipModule;
                                break;
                            }
                        }

                        if (targetModule != null)
                        {
                            (Game.Current.EnemyTeam.Captain as TaskBasedCaptain).AddFocusedAttackModule(targetModule);
                        }
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_PLAYER_ADD_PRISONER
                //  COMMAND_PLAYER_ADD_VIP
                //  COMMAND_PLAYER_REMOVE_PRISONER
                //  COMMAND_PLAYER_REMOVE_VIP
                case COMMAND_PLAYER_ADD_PRISONER:
                    {
                        // Text is the prisoner name, passed with the current Mission so the team
                        // can tie the prisoner to it.
                        string text = Text;
                        Game.Current.Team.AddPrisoner(Mission, text);
                        End();
                    }
                    break;

                case COMMAND_PLAYER_ADD_VIP:
                    {
                        string text = Text;
                        // Text is the VIP name; the current Mission is passed along with it.
                        Game.Current.Team.AddVIP(Mission, text);
                        End();
                    }
                    break;

                case COMMAND_PLAYER_REMOVE_PRISONER:
                    {
                        string text = Text;
                        // Removes the prisoner named by Text in the context of the current
                        // Mission.
                        Game.Current.Team.RemovePrisoner(Mission, text);
                        End();
                    }
                    break;

                case COMMAND_PLAYER_REMOVE_VIP:
                    {
                        string text = Text;
                        // Removes the VIP named by Text in the context of the current Mission.
                        Game.Current.Team.RemoveVIP(Mission, text);
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_ENEMY_ADD_PRISONER
                //  COMMAND_ENEMY_ADD_VIP
                //  COMMAND_ENEMY_REMOVE_PRISONER
                //  COMMAND_ENEMY_REMOVE_VIP
                case COMMAND_ENEMY_ADD_PRISONER:
                    {
                        string text = Text;
                        // Enemy counterpart of PLAYER_ADD_PRISONER, acting on the enemy team.
                        Game.Current.EnemyTeam.AddPrisoner(Mission, text);
                        End();
                    }
                    break;

                case COMMAND_ENEMY_ADD_VIP:
                    {
                        string text = Text;
                        // Enemy counterpart of PLAYER_ADD_VIP.
                        Game.Current.EnemyTeam.AddVIP(Mission, text);
                        End();
                    }
                    break;

                case COMMAND_ENEMY_REMOVE_PRISONER:
                    {
                        string text = Text;
                        // Enemy counterpart of PLAYER_REMOVE_PRISONER.
                        Game.Current.EnemyTeam.RemovePrisoner(Mission, text);
                        End();
                    }
                    break;

                case COMMAND_ENEMY_REMOVE_VIP:
                    {
                        string text = Text;
                        // Enemy counterpart of PLAYER_REMOVE_VIP.
                        Game.Current.EnemyTeam.RemoveVIP(Mission, text);
                        End();
                    }
                    break;

                //-----------------------------------------------------------------------
                //  COMMAND_PLAYER_CHARGE_ROOM       
                //  COMMAND_ENEMY_CHARGE_ROOM        
                //
                case COMMAND_ENEMY_CHARGE_ROOM:
                case COMMAND_PLAYER_CHARGE_ROOM:
                    {
                        // Text is lowercased. "engine" passes Value.z / 100 as a fraction, while
                        // "cloak" passes Value.z unchanged as a percent to every cloak module. For
                        // example, 50 gives 0.5 to the engine and 50 to each cloak; any other room
                        // name changes nothing.
                        string room = Text.ToLower();
                        float remainCharging = Value.z;
                        // The ship is chosen by the command code and used without a null check, so
                        // the chosen team must have a ship.
                        Ship ship = null;
                        if (Command == COMMAND_PLAYER_CHARGE_ROOM)
                        {
                            ship = Game.Current.Team.Ship;
                        }
                        else if (Command == COMMAND_ENEMY_CHARGE_ROOM)
                        {
                            ship = Game.Current.EnemyTeam.Ship;
                        }

                        if (room == "engine")
                        {
                            ship.ResetChargingEngine(remainCharging / 100f);
                        }
                        else if (room == "cloak")
                        {
                            for (int i = 0; i < ship.Modules.Count; ++i)
                            {
                                if (ship.Modules[i].RoomType == Settings.ROOM_CLOAK)
                                {
                                    (ship.Modules[i] as CloakModule).SetRemainRechargeInPercent(remainCharging);
                                }
                            }
                        }
                        End();
                    }
                    break;


                //------------------------------------------------------------------------
                //  COMMAND_PLAYER_CHARGE_WEAPONS
                //  COMMAND_ENEMY_CHARGE_WEAPONS
                //
                case COMMAND_PLAYER_CHARGE_WEAPONS:
                case COMMAND_ENEMY_CHARGE_WEAPONS:
                    {

                        // Every weapon module of the chosen ship receives Value.z unchanged as its
                        // recharge time value.
                        float remainCharging = Value.z;
                        Ship ship = null;
                        if (Command == COMMAND_PLAYER_CHARGE_WEAPONS)
                        {
                            ship = Game.Current.Team.Ship;
                        }
                        else if (Command == COMMAND_ENEMY_CHARGE_WEAPONS)
                        {
                            ship = Game.Current.EnemyTeam.Ship;
                        }
                        for (int i = 0; i < ship.Modules.Count; ++i)
                        {
                            Module m = ship.Modules[i];
                            if (m.RoomType == Settings.ROOM_WEAPON)
                            {
                                WeaponModule wm = m as WeaponModule;
                                wm.SetRechargeTimeTo(remainCharging);
                            }
                        }

                        End();
                    }
                    break;


                //-----------------------------------------------------------------------
                //  COMMAND_PLAYER_CHARGE_ENGINE
                //  COMMAND_ENEMY_CHARGE_ENGINE
                //
                case COMMAND_PLAYER_CHARGE_ENGINE:
                case COMMAND_ENEMY_CHARGE_ENGINE:
                    {
                        // Value.z is a percentage turned into a fraction, the same scaling as the
                        // engine branch of CHARGE_ROOM. For example, 75 gives 0.75.
                        float enginePower = Value.z;
                        Ship ship = null;
                        if (Command == COMMAND_PLAYER_CHARGE_ENGINE)
                        {
                            ship = Game.Current.Team.Ship;
                        }
                        else if (Command == COMMAND_ENEMY_CHARGE_ENGINE)
                        {
                            ship = Game.Current.EnemyTeam.Ship;
                        }
                        ship.ResetChargingEngine(enginePower * 0.01f);

                        End();
                    }
                    break;

                case COMMAND_LOAD_PLAYER_SHIP:
                    {
                        // Loads the player team from the file named by Text and ends in the same
                        // frame.
                        string fileName = Text;
                        Battle.Current.LoadTeam(fileName);
                        End();
                    }
                    break;

                //--------------------------------------------------------------------
                //  COMMAND_BEGIN_DIALOG
                //  COMMAND_END_DIALOG
                case COMMAND_BEGIN_DIALOG:
                    UnityEngine.Debug.LogError("Did not implemented");
                    End();
                    break;

                case COMMAND_END_DIALOG:
                    UnityEngine.Debug.LogError("Did not implemented");
                    End();
                    break;

                //--------------------------------------------------------------------
                //  COMMAND_CLEAR_REWARD
                case COMMAND_CLEAR_REWARD:
                    // Clears every pending reward on the battle at once.
                    Battle.Current.ClearAllReward();
                    End();
                    break;

                //-----------------------------------------------------------------------
                //  COMMAND_GIVE_REWARD
                case COMMAND_COMMIT_REWARD:
                case COMMAND_GIVE_REWARD:
                    {
                        // Reaches battle mode first (waiting in state 1 when a switch is needed),
                        // commits the rewards once in state 2, waits in state 3 until no reward is
                        // in progress, then ends one frame later in state 4.
                        if (mState == 0)
                        {
                            if (Battle.Current.Mode != Battle.SceneMode.Battle)
                            {
                                Battle.Current.ChangeSceneMode(Battle.SceneMode.Battle);
                                mState++;
                            }
                            else
                            {
                                mState = 2;
                            }
                        }
                        else if (mState == 1)
                        {
                            if (Battle.Current.Mode == Battle.SceneMode.Battle)
                            {
                                mState++;
                            }
                        }
                        else if (mState == 2)
                        {
                            // The state advances in the same frame, so CommitReward runs only once
                            // however long the display takes.
                            Battle.Current.CommitReward();
                            mState++;
                        }
                        else if (mState == 3)
                        {
                            // Waits with no time limit for the reward display to finish.
                            if (!Battle.Current.IsRewardInProgress)
                            {
                                mState = 4;
                            }
                        }
                        else if (mState == 4)
                        {
                            End();
                            UnityEngine.Debug.Log("End");
                        }

                        break;
                    }

                //---------------------------------------------------------------------
                //  COMMAND_REWARD_AMOUNT
                case COMMAND_REWARD_AMOUNT:
                    {
                        // Value.x is rounded with Mathf.RoundToInt, which rounds halves to even,
                        // so 2.5 gives 2 and 3.5 gives 4. For "module", that many random module
                        // items are added.
                        string text = Text;

                        int amount = Mathf.RoundToInt(Value.x);

                        if (text == "module")
                        {
                            for (int i = 0; i < amount; ++i)
                            {
                                Battle.Current.AddRewardAsModuleItem(ModuleItem.GetRandomModuleItem());
                            }
                        }
                        else
                        {
                            byte type = 0;
                            if (text == "gold") type = GameResource.RES_GOLD;
                            else if (text == "fuel") type = GameResource.RES_FUEL;
                            else if (text == "gem") type = GameResource.RES_GEM;
                            else if (text == "missile") type = GameResource.RES_MISSILE;

                            // Resource names are matched case-sensitively. An unknown name leaves
                            // type at 0, and nothing is added.
                            if (type > 0)
                            {
                                UnityEngine.Debug.Log(String.Format("Add reward: {0} => {1}", type, amount));
                                Battle.Current.AddRewardAsGameResource(type, amount);
                            }
                        }

                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_REWARD
                //  text = "<type> <param>", or a specific module name
                case COMMAND_REWARD:
                    {
                        // Text is split on spaces. With at least two parts, the first (lowercased)
                        // is the reward type and the second (lowercased) its parameter. A single
                        // word goes to the specific module name table instead.
                        string text = Text;

                        int amount = 0;
                        string[] textSplit = text.Split(' ');
                        if (textSplit.Length >= 2)
                        {
                            string rewardType = textSplit[0].ToLower();
                            string param = textSplit[1].ToLower();

                            if (rewardType == "fuel")
                            {
                                if (param == "low")
                                {
                                    // Int Random.Range excludes its upper bound, so fuel is 1–2
                                    // for low, 3–5 for med and 6–10 for high; an unknown parameter
                                    // is treated as low.
                                    amount = UnityEngine.Random.Range(1, 3);
                                }
                                else if (param == "med")
                                {
                                    amount = UnityEngine.Random.Range(3, 6);
                                }
                                else if (param == "high")
                                {
                                    amount = UnityEngine.Random.Range(6, 11);
                                }
                                else
                                {
                                    amount = UnityEngine.Random.Range(1, 3);
                                }
                                Battle.Current.AddRewardAsGameResource(GameResource.RES_FUEL, amount);
                            }
                            else if (rewardType == "missile")
                            {
                                if (param == "low")
                                {
                                    // With the exclusive upper bound, missiles are 2 for low, 4
                                    // for med and 6 or 7 for high; an unknown parameter is treated
                                    // as low.
                                    amount = UnityEngine.Random.Range(2, 3);
                                }
                                else if (param == "med")
                                {
                                    amount = UnityEngine.Random.Range(4, 5);
                                }
                                else if (param == "high")
                                {
                                    amount = UnityEngine.Random.Range(6, 8);
                                }
                                else
                                {
                                    amount = UnityEngine.Random.Range(2, 3);
                                }
                                Battle.Current.AddRewardAsGameResource(GameResource.RES_MISSILE, amount);
                            }
                            else if (rewardType == "gold")
                            {
                                int minGold = 0;
                                int maxGold = 0;
                                if (param == "low")
                                {
                                    // Gold scales with the sector. Worked for sector 3: low
                                    // 275–350, med 500–650, high 800–950, veryhigh 1400–1600, and
                                    // an unknown parameter 150–300.
                                    minGold = (Game.Current.CurrentPlayerProfile.Sector - 1) * 100 + 75;
                                    maxGold = (Game.Current.CurrentPlayerProfile.Sector - 1) * 100 + 150;
                                }
                                else if (param == "med")
                                {
                                    minGold = (Game.Current.CurrentPlayerProfile.Sector - 1) * 150 + 200;
                                    maxGold = (Game.Current.CurrentPlayerProfile.Sector - 1) * 150 + 350;
                                }
                                else if (param == "high")
                                {
                                    minGold = (Game.Current.CurrentPlayerProfile.Sector - 1) * 200 + 400;
                                    maxGold = (Game.Current.CurrentPlayerProfile.Sector - 1) * 200 + 550;
                                }
                                else if (param == "veryhigh")
                                {
                                    minGold = (Game.Current.CurrentPlayerProfile.Sector - 1) * 300 + 800;
                                    maxGold = (Game.Current.CurrentPlayerProfile.Sector - 1) * 300 + 1000;
                                }
                                else
                                {
                                    minGold = Game.Current.CurrentPlayerProfile.Sector * 50;
                                    maxGold = Game.Current.CurrentPlayerProfile.Sector * 100;
                                }
                                // Adding 1 makes maxGold reachable, because int Random.Range
                                // excludes its upper bound.
                                amount = UnityEngine.Random.Range(minGold, maxGold + 1);
                                Battle.Current.AddRewardAsGameResource(GameResource.RES_GOLD, amount);
                            }
                            else if (rewardType == "module")
                            {
                                // The module name is every part after the first, rejoined with
                                // single spaces and kept in its original letter case. Runs of
                                // spaces survive, since Split keeps the empty parts between them.
                                string name = string.Empty;
                                for (int i = 1; i < textSplit.Length; ++i)
                                {
                                    name += textSplit[i];
                                    if (i < textSplit.Length - 1)
                                    {
                                        name += " ";
                                    }
                                }
                                UnityEngine.Debug.Log(string.Format("Execute Command Reward: {0}", name));
                                // When the reward database has no module by that name, 400 gold is
                                // given instead.
                                ModuleItem item = GetRewardModuleItemFromBeaconShopDatabase(name);
                                if (item != null)
                                {
                                    Battle.Current.AddRewardAsModuleItem(item);
                                }
                                else
                                {
                                    // Reward alternative
                                    Battle.Current.AddRewardAsGameResource(GameResource.RES_GOLD, 400);
                                }
                            }
                            else if (rewardType == "any_module")
                            {
                                // The parameter is everything after the first space of the raw
                                // Text, not lowercased, so only the exact lowercase keywords
                                // match. For example, "any_module weapon" yields "weapon".
                                int split = Text.IndexOf(' ');

                                byte moduleType = 0;
                                bool isEnemyRelated = false;

                                if (split + 1 < Text.Length)
                                {
                                    string moduleParam = Text.Substring(split + 1);
                                    UnityEngine.Debug.Log(string.Format("{0} => {1}", Text, moduleParam));
                                    switch (moduleParam)
                                    {
                                        case "weapon":
                                            moduleType = ModuleItem.WEAPON;
                                            break;

                                        case "shield":
                                            moduleType = ModuleItem.SHIELD;
                                            break;

                                        case "cloak":
                                            moduleType = ModuleItem.CLOAK;
                                            break;

                                        case "infirmary":
                                            moduleType = ModuleItem.INFIRMARY;
                                            break;

                                        case "canteen":
                                            moduleType = ModuleItem.CANTEEN;
                                            break;

                                        case "utility":
                                            // A utility reward draws 0–4 with equal chance: four
                                            // outcomes choose a module type, and a draw of 4
                                            // leaves the type at 0, which ends in the 100 gold
                                            // fallback below.
                                            switch (UnityEngine.Random.Range(0, 5))
                                            {
                                                case 0:
                                                    moduleType = ModuleItem.UTILITY;
                                                    break;

                                                case 1:
                                                    moduleType = ModuleItem.OXYGEN;
                                                    break;

                                                case 2:
                                                    moduleType = ModuleItem.PRISON;
                                                    break;

                                                case 3:

                                                    moduleType = ModuleItem.VIP;
                                                    break;

                                                default:
                                                    moduleType = 0;
                                                    break;
                                            }
                                            break;

                                        case "radar":
                                            moduleType = ModuleItem.BLOODHOUND;
                                            break;

                                        case "engineeringbay":
                                            moduleType = ModuleItem.ENGINEERING_BAY;
                                            break;

                                        case "enemyship":
                                            // Uses the module name that ADD_ENEMY stored as reward
                                            // slot 0 when the enemy ship was loaded.
                                            moduleType = 0;
                                            isEnemyRelated = true;
                                            break;

                                        default:
                                            moduleType = 0;
                                            break;
                                    }
                                }

                                bool isSuccess = false;
                                // A type with no available module in the reward database returns
                                // null and leads to the gold fallback.
                                if (moduleType != 0)
                                {
                                    ModuleItem item = GetRewardModuleByType(moduleType);
                                    if (item != null)
                                    {
                                        Battle.Current.AddRewardAsModuleItem(item);
                                        isSuccess = true;
                                    }
                                }
                                else if (isEnemyRelated)
                                {
                                    string rewardModuleFromEnemy = MissionManager.Current.GetRewardModuleNameFromEnemy(0);
                                    if (!string.IsNullOrEmpty(rewardModuleFromEnemy))
                                    {
                                        ModuleItem item = GetRewardModuleItemFromBeaconShopDatabase(rewardModuleFromEnemy);
                                        Battle.Current.AddRewardAsModuleItem(item);
                                        isSuccess = true;
                                    }
                                }

                                // Any keyword that produced no module gives 100 gold and logs the
                                // text.
                                if (!isSuccess)
                                {
                                    UnityEngine.Debug.LogError(string.Format("Reward command any_module: Cannot parse text: {0}.\nGive 100 Gold instead.", Text));
                                    Battle.Current.AddRewardAsGameResource(GameResource.RES_GOLD, 100);
                                }
                            }
                            else if (rewardType == "blueprint")
                            {
                                // Uses the second part in its original letter case, not the
                                // lowercased param, as the blueprint name.
                                string blueprintName = textSplit[1];

                                UnityEngine.Debug.Log("[BluePrint] - UnLock Store Ship By ID : " + blueprintName);

                                BluePrintItem bluePrintItem = BluePrintItem.CreateFromBluePrintName(blueprintName);

                                Battle.Current.AddRewardAsBluePrint(bluePrintItem);
                            }
                        }
                        else
                        {
                            // A single word, such as a mission reward key, is mapped through
                            // GetRewardModulItemSpecificByName. When nothing matches, only an
                            // error is logged and no reward is added.
                            string moduleName = this.Text;

                            Debug.Log(String.Format("Execute Command Reward with specific module: {0}", moduleName));

                            ModuleItem item = GetRewardModulItemSpecificByName(moduleName);
                            if (item != null)
                            {
                                Battle.Current.AddRewardAsModuleItem(item);
                            }
                            else
                            {
                                Debug.LogError(String.Format("Cannot find module with name: {0}", moduleName));
                            }
                        }

                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_REWARD by Arena
                case COMMAND_ADD_REWARD_BY_ARENA:
                    {
                        // Adds the current arena round's gem, missile and gold amounts as three
                        // separate rewards.
                        Entity.ArenaManager.ArenaRound currentRound = Entity.ArenaManager.Instance.GetCurrentRound();

                        Battle.Current.AddRewardAsGameResource(GameResource.RES_GEM, currentRound.RewardGemAmount);
                        Battle.Current.AddRewardAsGameResource(GameResource.RES_MISSILE, currentRound.RewardMissileAmount);
                        Battle.Current.AddRewardAsGameResource(GameResource.RES_GOLD, currentRound.RewardGoldAmount);
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_BEGIN_TUTORIAL
                case COMMAND_BEGIN_TUTORIAL:
                    // Starts the tutorial named by Text when a tutorial controller exists. State 1
                    // then waits until it reports finished, or ends when no controller is present.
                    if (mState == 0)
                    {
                        if (TutorialController.Current != null)
                        {
                            string tutorial = Text;
                            TutorialController.Current.Begin(tutorial);
                        }
                        mState++;
                    }
                    else if (mState == 1)
                    {
                        if (TutorialController.Current == null || TutorialController.Current.IsTutorialFinish)
                        {
                            End();
                        }
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_BEGIN_VISITED_ARENA
                case COMMAND_BEGIN_VISITED_ARENA:
                    {
                        // Records the first arena visit on the player profile.
                        Game.Current.CurrentPlayerProfile.ArenaFirstVisit();
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_MUSIC_CHANGE_TERRITORY_EMPIRE
                //  COMMAND_MUSIC_CHANGE_TERRITORY_PEACEFUL
                case COMMAND_MUSIC_CHANGE_TERRITORY_EMPIRE:
                    {
                        // Switches the music territory and ends at once.
                        BellaRoMusicPlayer.Instance.ChangeTerritory(BellaRoMusicPlayer.Territory.Empire);
                        End();
                    }
                    break;
                case COMMAND_MUSIC_CHANGE_TERRITORY_PEACEFUL:
                    {
                        BellaRoMusicPlayer.Instance.ChangeTerritory(BellaRoMusicPlayer.Territory.Peaceful);
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_MUSIC_SPACE
                //  COMMAND_MUSIC_EMPIRE
                //  COMMAND_MUSIC_PIRATE
                //  COMMAND_MUSIC_FADEOUT
                //  COMMAND_MUSIC_FEDERATION
                //  COMMAND_MUSIC_SHOP
                //  COMMAND_MUSIC_EMPIREFAST
                //  COMMAND_MUSIC_MYSTERIOUS
                case COMMAND_MUSIC_SPACE:
                    {
                        // A null or empty Text plays the space theme normally, and "force" or
                        // "forced" in any letter case forces it. Any other non-empty text plays
                        // nothing. The themes below follow the same rule and pass true or false to
                        // the player.
                        string param = Text;
                        if (!String.IsNullOrEmpty(param))
                        {
                            if (param.ToLower() == "forced" || param.ToLower() == "force")
                            {
                                BellaRoMusicPlayer.Instance.ForcePlaySpaceTheme();
                            }
                        }
                        else
                        {
                            BellaRoMusicPlayer.Instance.PlaySpaceTheme();
                        }
                        End();
                    }
                    break;

                case COMMAND_MUSIC_EMPIRE:
                    {
                        // Same parameter rule as COMMAND_MUSIC_SPACE, applied to the empire theme.
                        string param = Text;
                        if (!String.IsNullOrEmpty(param))
                        {
                            if (param.ToLower() == "forced" || param.ToLower() == "force")
                            {
                                BellaRoMusicPlayer.Instance.PlayEmpireTheme(true);
                            }
                        }
                        else
                        {
                            BellaRoMusicPlayer.Instance.PlayEmpireTheme(false);
                        }
                        End();
                    }
                    break;

                case COMMAND_MUSIC_PIRATE:
                    {
                        // Same parameter rule, applied to the pirate theme.
                        string param = Text;
                        if (!String.IsNullOrEmpty(param))
                        {
                            if (param.ToLower() == "forced" || param.ToLower() == "force")
                            {
                                BellaRoMusicPlayer.Instance.PlayPirateTheme(true);
                            }
                        }
                        else
                        {
                            BellaRoMusicPlayer.Instance.PlayPirateTheme(false);
                        }
                        End();
                    }
                    break;

                case COMMAND_MUSIC_FADEOUT:
                    {
                        // Fades the music out and ends at once.
                        BellaRoMusicPlayer.Instance.FadeOut();
                        End();
                    }
                    break;

                case COMMAND_MUSIC_FEDERATION:
                    {
                        // Same parameter rule, applied to the federation theme.
                        string param = Text;
                        if (!String.IsNullOrEmpty(param))
                        {
                            if (param.ToLower() == "forced" || param.ToLower() == "force")
                            {
                                BellaRoMusicPlayer.Instance.PlayFederationTheme(true);
                            }
                        }
                        else
                        {
                            BellaRoMusicPlayer.Instance.PlayFederationTheme(false);
                        }
                        End();
                    }
                    break;

                case COMMAND_MUSIC_SHOP:
                    {
                        // Plays the shop theme without reading Text.
                        BellaRoMusicPlayer.Instance.PlayShopTheme();
                        End();
                    }
                    break;

                case COMMAND_MUSIC_EMPIREFAST:
                    {
                        // Same parameter rule, applied to PlayOpeningSequenceTheme.
                        string param = Text;
                        if (!String.IsNullOrEmpty(param))
                        {
                            if (param.ToLower() == "forced" || param.ToLower() == "force")
                            {
                                BellaRoMusicPlayer.Instance.PlayOpeningSequenceTheme(true);
                            }
                        }
                        else
                        {
                            BellaRoMusicPlayer.Instance.PlayOpeningSequenceTheme(false);
                        }
                        End();
                    }
                    break;

                case COMMAND_MUSIC_MYSTERIOUS:
                    {
                        // Same parameter rule, applied to the mysterious space theme.
                        string param = Text;
                        if (!String.IsNullOrEmpty(param))
                        {
                            if (param.ToLower() == "forced" || param.ToLower() == "force")
                            {
                                BellaRoMusicPlayer.Instance.PlayMysteriousSpaceTheme(true);
                            }
                        }
                        else
                        {
                            BellaRoMusicPlayer.Instance.PlayMysteriousSpaceTheme(false);
                        }
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_SFX_BEEP                                
                //  COMMAND_SFX_NEWCREW                             
                //  COMMAND_SFX_BIGBOMB                             
                //  COMMAND_SFX_BOMB                                
                //  COMMAND_SFX_ACTIVATE                            
                //  COMMAND_SFX_BUY                               
                //  COMMAND_SFX_FIX                               
                //  COMMAND_SFX_ALERT
                case COMMAND_SFX_BEEP:
                    {
                        // Each sound effect case plays its sound through SystemAudio and ends in
                        // the same frame.
                        SystemAudio.Instance.EventBeep();
                        End();
                    }
                    break;

                case COMMAND_SFX_NEWCREW:
                    {
                        SystemAudio.Instance.EventNewCrew();
                        End();
                    }
                    break;

                case COMMAND_SFX_BOMB:
                    {
                        SystemAudio.Instance.EventBomb();
                        End();
                    }
                    break;

                case COMMAND_SFX_BIGBOMB:
                    {
                        SystemAudio.Instance.EventBigBomb();
                        End();
                    }
                    break;

                case COMMAND_SFX_ACTIVATE:
                    {
                        SystemAudio.Instance.EventActivate();
                        End();
                    }
                    break;

                case COMMAND_SFX_BUY:
                    {
                        SystemAudio.Instance.Buy();
                        End();
                    }
                    break;

                case COMMAND_SFX_FIX:
                    {
                        SystemAudio.Instance.Maintenance();
                        End();
                    }
                    break;

                case COMMAND_SFX_ALERT:
                    {
                        SystemAudio.Instance.Alert();
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_NEXT_IS_BOSS
                case COMMAND_NEXT_IS_BOSS:
                    {
                        // Sets the battle's boss flag; nothing in this class clears it.
                        Battle.Current.nextIsBoss = true;

                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_SILENT_AFTER_BATTLE
                case COMMAND_SILENT_AFTER_BATTLE:
                    {
                        // Sets the battle's silent-after-battle flag; nothing in this class clears
                        // it.
                        Battle.Current.silentAfterBattle = true;

                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_LOCK_BEACON_SHOP
                case COMMAND_LOCK_BEACON_SHOP:
                    {
                        // Text must parse as an integer. Non-numeric text does nothing, and a
                        // false result from UnlockBeaconShopKey logs a warning.
                        string tokenStr = this.Text;
                        int value;

                        if (int.TryParse(tokenStr, out value))
                        {
                            bool unlockSuccess = Game.Current.CurrentPlayerProfile.UnlockBeaconShopKey(value);
                            if (!unlockSuccess)
                            {
                                Debug.LogWarning(String.Format("Cannot unlock beacon shop key: {0}", value));
                            }
                        }

                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_UNLOCK_SHOP
                case COMMAND_UNLOCK_SHOP:
                    {
                        // After the unlock flag is set, the galaxy nodes are counted again. The
                        // hangar and stargate cases follow the same order.
                        Game.Current.CurrentPlayerProfile.IsUnlockShop = true;
                        GalaxyController.Current.Galaxy.CountAllNode();
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_UNLOCK_HANGAR
                case COMMAND_UNLOCK_HANGAR:
                    {
                        Game.Current.CurrentPlayerProfile.IsUnlockHangar = true;
                        GalaxyController.Current.Galaxy.CountAllNode();
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_UNLOCK_STARGATE
                case COMMAND_UNLOCK_STARGATE:
                    {
                        Game.Current.CurrentPlayerProfile.IsUnlockStarGate = true;
                        GalaxyController.Current.Galaxy.CountAllNode();
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_SET_PROGRESS
                case COMMAND_SET_PROGRESS:
                    {
                        // Value.z is passed as the overall progress; the galaxy nodes are
                        // recounted and the progress is sent to the analytics manager afterwards.
                        float progress = Value.z;
                        Game.Current.CurrentPlayerProfile.SetOverallProgress(progress);
                        GalaxyController.Current.Galaxy.CountAllNode();
                        GoogleAnalyticManager.current.TrackPlayerProgress();
                        End();
                    }
                    break;
                //------------------------------------------------------------------
                //	COMMAND_UNLOCX_BANK_MENU
                case COMMAND_UNLOCX_BANK_MENU:
                    {
                        // Each menu unlock case sets one flag on the player profile and ends,
                        // without recounting galaxy nodes.
                        Game.Current.CurrentPlayerProfile.IsUnlockBankMenu = true;
                        End();
                    }
                    break;

                //------------------------------------------------------------------
                //	COMMAND_UNLOCK_CARGO_MENU
                case COMMAND_UNLOCK_CARGO_MENU:
                    {
                        Game.Current.CurrentPlayerProfile.IsUnlockCargoMenu = true;
                        End();
                    }
                    break;

                //------------------------------------------------------------------
                //	COMMAND_UNLOCK_CASHSTORE_MENU
                case COMMAND_UNLOCK_CASHSTORE_MENU:
                    {
                        Game.Current.CurrentPlayerProfile.IsUnlockCashStoreMenu = true;
                        End();
                    }
                    break;

                //------------------------------------------------------------------
                //	COMMAND_UNLOCK_CREWMANAGEMENT_MENU
                case COMMAND_UNLOCK_CREWMANAGEMENT_MENU:
                    {
                        Game.Current.CurrentPlayerProfile.IsUnlockCrewManagementMenu = true;
                        End();
                    }
                    break;

                //------------------------------------------------------------------
                //	COMMAND_UNLOCK_MODULEINSTALL_MENU
                case COMMAND_UNLOCK_MODULEINSTALL_MENU:
                    {
                        Game.Current.CurrentPlayerProfile.IsUnlockModuleInstallMenu = true;
                        End();
                    }
                    break;

                //------------------------------------------------------------------
                //	COMMAND_UNLOCK_MAINTENANCE_MENU
                case COMMAND_UNLOCK_MAINTENANCE_MENU:
                    {
                        Game.Current.CurrentPlayerProfile.IsUnlockMaintenanceMenu = true;
                        End();
                    }
                    break;

                //------------------------------------------------------------------
                //	COMMAND_UNLOCK_SECTOR
                case COMMAND_UNLOCK_SECTOR:
                    {
                        // The sector number is rounded Value.x, with halves rounded to even.
                        int value = Mathf.RoundToInt(Value.x);
                        Game.Current.CurrentPlayerProfile.UnlockSector(value);
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_ADD_GEM
                case COMMAND_ADD_GEM:
                    {
                        // The sign of rounded Value.x picks the call and its magnitude is the
                        // amount. For example, -30 pays 30 gems, 30 earns 30, and 0 earns 0.
                        int value = Mathf.RoundToInt(Value.x);

                        if (value < 0)
                        {
                            Game.Current.CurrentPlayerProfile.PayGem(Mathf.Abs(value));
                        }
                        else
                        {
                            Game.Current.CurrentPlayerProfile.EarnGem(Mathf.Abs(value));
                        }
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_ADD_LEAD
                case COMMAND_ADD_LEAD:
                    {
                        // Same sign rule as COMMAND_ADD_GEM, applied to gold.
                        int value = Mathf.RoundToInt(Value.x);

                        if (value < 0)
                        {
                            Game.Current.CurrentPlayerProfile.PayGold(Mathf.Abs(value));
                        }
                        else
                        {
                            Game.Current.CurrentPlayerProfile.EarnGold(Mathf.Abs(value));
                        }
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_ADD_FUEL
                case COMMAND_ADD_FUEL:
                    {
                        // Fuel is clamped to 0..FuelTank. For example, fuel 8 with tank 10 and
                        // Value.x 5 gives 10, while Value.x -20 gives 0.
                        int value = Mathf.RoundToInt(Value.x);
                        int newFuelValue = Game.Current.Team.Fuel + value;
                        Game.Current.Team.Fuel = Mathf.Clamp(newFuelValue, 0, Game.Current.Team.Ship.FuelTank);
                        End();
                    }
                    break;

                //---------------------------------------------------------------------
                //  COMMAND_ADD_MISSILE
                case COMMAND_ADD_MISSILE:
                    {
                        // Missiles are clamped to 0..MagazineSize in the same way as fuel.
                        int value = Mathf.RoundToInt(Value.x);
                        int newMissileValue = Game.Current.Team.Missiles + value;
                        Game.Current.Team.Missiles = Mathf.Clamp(newMissileValue, 0, Game.Current.Team.Ship.MagazineSize);
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_SHOW_RESOURCE
                case COMMAND_SHOW_RESOURCE:
                    {
                        // Shows the resource bar on the dialog UI.
                        DialogUI.Current.ShowResourceBar();
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_HIDE_RESOURCE
                case COMMAND_HIDE_RESOURCE:
                    {
                        // Hides the resource bar on the dialog UI.
                        DialogUI.Current.HideResourceBar();
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_ADD_TELEPORTER_MISSION
                case COMMAND_ADD_TELEPORTER_MISSION:
                    {
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_SET_DEFAULT_FB_POST_MESSAGE
                case COMMAND_SET_DEFAULT_FB_POST_MESSAGE:
                    {
                        // Stores Text, which may be null, as the profile's default post message.
                        Game.Current.CurrentPlayerProfile.DefaultFacebookPostMessage = Text;
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_ADD_ENEMY_TOKEN
                case COMMAND_ADD_ENEMY_TOKEN:
                    {
                        bool hasEnemyToken = false;
                        // Only one enemy token may exist, so a second add is refused.
                        for (int i = 0; i < Game.Current.Tokens.Count; ++i)
                        {
                            if (Game.Current.Tokens[i].TokenType == Settings.TOKEN_TYPE_ENEMY)
                            {
                                hasEnemyToken = true;
                                break;
                            }
                        }

                        if (!hasEnemyToken)
                        {
                            // Text is the token name, and Value.x is used unscaled as the search
                            // distance, unlike ADD_MISSION. The "MysteriousShip" token is refused
                            // once overall progress is 5.5 or more.
                            string tokenName = Text;
                            float distance = Value.x;
                            bool canAdd = true;
                            if (tokenName == "MysteriousShip" && Game.Current.CurrentPlayerProfile.OverallProgress >= 5.5)
                            {
                                canAdd = false;
                                Debug.LogWarning("Cannot add Enemy Token for Mysterious Ship");
                            }

                            if (canAdd)
                            {
                                // The token goes on the beacon nearest the player in the current
                                // galaxy, in the player's sector and galaxy. When no beacon is
                                // found, only an error is logged.
                                Beacon? nearestBeacon = GalaxyController.Current.Galaxy.FindNearestBeacon(Game.Current.CurrentPlayerProfile.CurrentBeacon, distance, true);
                                if (nearestBeacon.HasValue)
                                {
                                    int sector = Game.Current.CurrentPlayerProfile.Sector;
                                    int galaxy = Game.Current.CurrentPlayerProfile.Galaxy;
                                    GalaxyEnemyTokenController tokenController = Game.Current.AddEnemyToken(tokenName, sector, galaxy, nearestBeacon.Value);
                                    // The new token is parented under the StarMapController, which
                                    // must exist for this line to run.
                                    tokenController.transform.parent = StarMapController.Instance.transform;
                                }
                                else
                                {
                                    Debug.LogError("Cannot find nearest beacon for Mysterious Ship");
                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Duplicate adding Mysterious Ship quest ...");
                        }
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_SET_OUT_ENEMY_TOKEN
                case COMMAND_SET_OUT_ENEMY_TOKEN:
                    {
                        // Takes the first enemy token on the player token's beacon; without one
                        // nothing is set out.
                        GalaxyEnemyToken enemyToken = null;
                        for (int i = 0; i < Game.Current.Tokens.Count; ++i)
                        {
                            if (Game.Current.Tokens[i].TokenType == Settings.TOKEN_TYPE_ENEMY && Game.Current.Tokens[i].Beacon == Game.Current.PlayerToken.Beacon)
                            {
                                enemyToken = Game.Current.Tokens[i] as GalaxyEnemyToken;
                                break;
                            }
                        }

                        if (enemyToken != null)
                        {
                            Game.Current.SetOutEnemyToken(enemyToken);
                        }
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_UI_DISABLE_BUTTON
                //  COMMAND_UI_ENABLE_BUTTON
                //  COMMAND_UI_HIDE_BUTTON
                //  COMMAND_UI_SHOW_BUTTON
                case COMMAND_UI_DISABLE_BUTTON:
                    {
                        // Only the keys known to GetButtonObjectByKey resolve. Setting enabled
                        // turns off the button component but leaves the object visible.
                        string key = Text;
                        NGUIButtonEvent button = GetButtonObjectByKey(key);
                        if (button != null)
                        {
                            button.enabled = false;
                        }
                        End();
                    }
                    break;

                case COMMAND_UI_ENABLE_BUTTON:
                    {
                        string key = Text;
                        // Turns the button component back on.
                        NGUIButtonEvent button = GetButtonObjectByKey(key);
                        if (button != null)
                        {
                            button.enabled = true;
                        }
                        End();
                    }
                    break;

                case COMMAND_UI_HIDE_BUTTON:
                    {
                        string key = Text;
                        // Hides the button by deactivating its whole game object.
                        NGUIButtonEvent button = GetButtonObjectByKey(key);
                        if (button != null)
                        {
                            button.gameObject.SetActive(false);
                        }
                        End();
                    }
                    break;

                case COMMAND_UI_SHOW_BUTTON:
                    {
                        string key = Text;
                        // Shows the button by reactivating its game object.
                        NGUIButtonEvent button = GetButtonObjectByKey(key);
                        if (button != null)
                        {
                            button.gameObject.SetActive(true);
                        }
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_REVIVE_CREW
                case COMMAND_REVIVE_CREW:
                    // Begins the crew revival once, waits until it is no longer in progress, then
                    // ends one frame later.
                    if (mState == 0)
                    {
                        Battle.Current.BeginReviveUnConciousCrewFromBattle(false);
                        mState = 1;
                    }
                    else if (mState == 1)
                    {
                        if (!Battle.Current.IsReviveCrewInProgress)
                        {
                            mState = 2;
                        }
                    }
                    else if (mState == 2)
                    {
                        End();
                    }
                    break;

                case COMMAND_DO_NOTHING:
                // A code from MissionSceneCommand shares this case, so its value must differ from
                // every code in this class for the switch to compile.
                case MissionSceneCommand.DisplayDemoMessage:
                    End();
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_CLEAR_CREW_TO_BE_ADDED_TO_TEAM
                case COMMAND_CLEAR_CREW_TO_BE_ADDED_TO_TEAM:
                    {
                        // Clears the pending crew list, which ADD_CREW_TO_BE_ADDED_TO_TEAM then
                        // fills.
                        Battle.Current.ClearCrewDataToBeAdded();
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_ADD_CREW_TO_BE_ADDED_TO_TEAM
                case COMMAND_ADD_CREW_TO_BE_ADDED_TO_TEAM:
                    {
                        // Before using this command, please clear the CrewData to be added.

                        string tempString = Text;
                        // The crew data file is loaded again for each lookup; a key with no match
                        // passes whatever the query returns to AddNewCrewDataToBeAdded.
                        CrewData aCrewData = GetCrewDataByPrimaryKey(tempString);
                        Battle.Current.AddNewCrewDataToBeAdded(aCrewData);
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_ADD_CREW
                case COMMAND_ADD_CREW:
                    {
                        // Commits the pending crew once, then ends when no crew adding is in
                        // progress.
                        if (mState == 0)
                        {
                            Battle.Current.CommitAddingCrew();
                            mState = 1;
                        }
                        else if (mState == 1)
                        {
                            if (!Battle.Current.IsAddingCrewInProgress)
                            {
                                End();
                            }
                        }
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_CHALLENGE
                case COMMAND_RANDOM_THEN_START_MISSION:
                    {
                        // Random.value × 100 lies in 0..100 and is compared with Value.z. For
                        // example, Value.z = 30 succeeds about 30% of the time, 0 never succeeds,
                        // and 100 almost always does.
                        float value = Value.z;
                        float challenge = UnityEngine.Random.value * 100;
                        UnityEngine.Debug.Log(string.Format("r = {0}, challenge: {1}", challenge, value));

                        string mission = Text;

                        if (challenge < value)
                        {
                            MissionScene next = this.Next;
                            // On success, a MISSION_START scene carrying the same Text and Mission
                            // is inserted between this scene and its old Next, so it runs right
                            // after this one.
                            CommandScene c = new CommandScene(COMMAND_MISSION_START);
                            c.Text = this.Text;
                            c.Next = next;
                            c.Mission = this.Mission;
                            this.Next = c;
                        }

                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_SET_MISSIONMNG_GLOBAL_INT_VARIABLE
                case COMMAND_SET_MISSIONMNG_GLOBAL_INT_VARIABLE:
                    {
                        // Sets the key from trimmed Text to floor(Value.x); for example, 2.7
                        // stores 2 and -0.5 stores -1.
                        int defVal = Mathf.FloorToInt(Value.x);
                        string varKey = Text.Trim();
                        MissionManager.Current.SetGlobalIntVariable(varKey, defVal);
                        End();
                    }
                    break;

                case COMMAND_DECREASE1_MISSIONMNG_GLOBAL_INT_VARIABLE:
                    {
                        // A missing variable is read as 0, so the first decrement stores -1 and
                        // the first increment below stores 1.
                        string varKey = Text.Trim();
                        int value = MissionManager.Current.GetGlobalIntVariable(varKey, 0);
                        value -= 1;
                        MissionManager.Current.SetGlobalIntVariable(varKey, value);
                        End();
                    }
                    break;

                case COMMAND_INCREASE1_MISSIONMNG_GLOBAL_INT_VARIABLE:
                    {
                        string varKey = Text.Trim();
                        int value = MissionManager.Current.GetGlobalIntVariable(varKey, 0);
                        value += 1;
                        MissionManager.Current.SetGlobalIntVariable(varKey, value);
                        End();
                    }
                    break;

                //-------------------------------------------------------------------------
                //  COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_EQUAL
                case COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_EQUAL:
                case COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_NOT_EQUAL:
                case COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_GREATER:
                case COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_LESS:
                    {
                        // The comparison runs only when the variable exists; a missing variable
                        // chains nothing, even for the not-equal check. The variable is compared
                        // with floor(Value.x).
                        string varKey = Text.Trim();
                        int defVal = Mathf.FloorToInt(Value.x);

                        if (MissionManager.Current.IsGlobalIntVariableExists(varKey))
                        {
                            int varValue = MissionManager.Current.GetGlobalIntVariable(varKey, 0);
                            bool condition = false;

                            if (Command == COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_EQUAL)
                            {
                                condition = (varValue == defVal);
                            }
                            else if (Command == COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_NOT_EQUAL)
                            {
                                condition = (varValue != defVal);
                            }
                            else if (Command == COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_GREATER)
                            {
                                condition = (varValue > defVal);
                            }
                            else if (Command == COMMAND_CHECK_MISSIONMNG_GLOBAL_INT_VARIABLE_IS_LESS)
                            {
                                condition = (varValue < defVal);
                            }

                            if (condition)
                            {
                                // On success, a side quest mission bookmark scene is chained.
                                // Text2 becomes its Text, floor(Value.y) its side quest value and
                                // Value.z its distance. For example, variable 3 with Value (2, 5,
                                // 1.2) under IS_GREATER chains side quest 5 and, since 1.2 is at
                                // least 1, a random nearby beacon.
                                int commandCode = Mathf.FloorToInt(Value.y);
                                float value = Value.z;
                                string text = this.Text2;

                                MissionScene next = this.Next;
                                CommandScene c = new CommandScene(COMMAND_ADD_MISSION_WITH_SIDE_QUEST);
                                c.Text = text;
                                c.Value.x = commandCode;
                                c.Value.z = value;
                                // Text2 of the chained scene is set to empty, and the scene is
                                // inserted before the old Next.
                                c.Text2 = string.Empty;
                                c.Next = next;
                                c.Mission = this.Mission;
                                this.Next = c;
                            }
                        }
                        End();
                    }
                    break;

                case COMMAND_MUSIC_CHALLENGE:
                    {
                        End();

                    }
                    break;

                //----------------------------------------------------------
                //  COMMAND_BLUE_PRINT_UNLOCK
                case COMMAND_BLUE_PRINT_UNLOCK:
                    {
                        // Text is the store ship name to unlock.
                        string shipName = Text;

                        ShipStore.Current.UnLockStoreShipByName(shipName);

                        End();
                    }
                    break;

                //----------------------------------------------------------
                //  COMMAND_ADVENTUREBOOK_DISCOVER_LOCATION
                case COMMAND_ADVENTUREBOOK_DISCOVER_LOCATION:
                    {
                        // The player's beacon must belong to an ancient location, because the
                        // lookup result is read directly. The reward and the UI notice happen only
                        // when marking the planet returns true.
                        int currentSector = GalaxyController.Current.Galaxy.sectorId;
                        int currentGalaxy = GalaxyController.Current.Galaxy.galaxyId;
                        Beacon currentBeacon = Game.Current.CurrentPlayerProfile.CurrentBeacon;

                        AncientLocation currentAncientLocation = AdventureBookManager.Instance.AncientLocation_TryGetAncientLocationByBeacon(currentSector, currentGalaxy, currentBeacon);

                        if (AdventureBookManager.Instance.AncientLocation_MarkPlanetAsDiscovered(currentAncientLocation.Key, currentSector, currentGalaxy, currentBeacon))
                        {
                            Battle.Current.AddRewardAsAdventureBookAchieveItemWithAncientLocation(currentAncientLocation);
                            Debug.Log(String.Format("Mark location [{0}] discovery success: {1}/{2}", currentAncientLocation.Name, currentAncientLocation.NumberOfDiscoveredPlanet, currentAncientLocation.NumberOfTotalPlanet));

                            BattleUI.Current.NotifyAdventureBookWasUpdated();
                        }

                        End();
                    }
                    break;

                //----------------------------------------------------------
                //  COMMAND_ADVENTUREBOOK_COLLECT_TRESURE
                case COMMAND_ADVENTUREBOOK_COLLECT_TREASURE:
                    {
                        // The key is trimmed Text. An unknown key or a failed collection only logs
                        // an error; success adds the treasure as an achievement reward and
                        // refreshes the adventure book notice.
                        string treasureKey = Text.Trim();
                        Treasure aTreasure = null;

                        if (AdventureBookManager.Instance.Treasure_TryGetTreasureByKey(treasureKey, out aTreasure))
                        {
                            if (AdventureBookManager.Instance.Treasure_CollectPieceOfTreasure(treasureKey))
                            {
                                Battle.Current.AddRewardAsAdventureBookAchieveItemWithTreaure(aTreasure);
                                Debug.Log(String.Format("Collect Treasure [{0}] - Success! - {1}/{2}", treasureKey, aTreasure.NumberOfCollectedPeices, aTreasure.NumberOfTotalPeices));

                                BattleUI.Current.NotifyAdventureBookWasUpdated();
                            }
                            else
                            {
                                Debug.LogError(String.Format("Collect Treasure [{0}] - Failed!", treasureKey));
                            }
                        }
                        else
                        {
                            Debug.LogError(String.Format("The given treasure key [{0}] is invalid", treasureKey));
                        }

                        End();
                    }
                    break;

                //----------------------------------------------------------
                //  COMMAND_ADVENTUREBOOK_CAPTURE_BOUNTY_HUNTER
                case COMMAND_ADVENTUREBOOK_CAPTURE_BOUNTY_HUNTER:
                    {
                        // An unknown key logs an error. When the capture call returns false, no
                        // reward is added and nothing is logged.
                        string bountyHunterKey = Text.Trim();
                        Entity.AdventureBook.BountyHunter aBountyHunter = null;

                        if (AdventureBookManager.Instance.BountyHunter_TryGetBountyHunterByKey(bountyHunterKey, out aBountyHunter))
                        {
                            if (AdventureBookManager.Instance.BountyHunter_Capture(bountyHunterKey))
                            {
                                Battle.Current.AddRewardAsAdventureBookAchieveItemWithBountyHunter(aBountyHunter);
                                Debug.Log(String.Format("Capture {0} - Success! - {1}/{2}", bountyHunterKey, aBountyHunter.NumberOfCaptures, aBountyHunter.NumberOfRequiredCaptures));

                                BattleUI.Current.NotifyAdventureBookWasUpdated();
                            }
                        }
                        else
                        {
                            Debug.LogError(String.Format("The BountyHunter key [{0}] is invalid", bountyHunterKey));
                        }

                        End();
                    }
                    break;

                case COMMAND_SHOW_RATE_APP_DIALOG:
                    {
                        // The dialog is shown only while the stored preference says the app has
                        // not been rated.
                        if (!PlayerPrefsWrapper.AlreadyRateApp) {
                            Game.Current.ShowRateAppDialog();
                        }
                        End();
                    }
                    break;

                #region New Battle - Countdown
                
                //--------------------------------------------
                //  Elimination Countdown
                case COMMAND_BATTLE_COUNTDOWN_INIT:
                    {
                        Debug.LogFormat("[CommandScene] COMMAND_BATTLE_COUNTDOWN_INIT");
                        // Prepares the battle countdown clock for a later start.
                        Battle.Current.CountdownClock().Initialize();

                        End();
                    }
                    break;

                case COMMAND_BATTLE_COUNTDOWN_START:
                    {
                        Debug.LogFormat("[CommandScene] COMMAND_BATTLE_COUNTDOWN_START");

                        // Value.x is the countdown length in seconds and Text its label; the label
                        // is set right after the start.
                        float timeout = Value.x;    // in seconds
                        string text = Text;

                        Battle.Current.CountdownClock().StartCountdown(timeout);
                        Battle.Current.CountdownClock().SetLabel(text);

                        End();
                    }
                    break;

                case COMMAND_BATTLE_COUNTDOWN_STOP:
                    {
                        Debug.LogFormat("[CommandScene] COMMAND_BATTLE_COUNTDOWN_STOP");
                        // Stops the countdown clock and ends.
                        Battle.Current.CountdownClock().Stop();

                        End();
                    }
                    break;

                case COMMAND_BATTLE_COUNTDOWN_PAUSE:
                    {
                        Debug.LogFormat("[CommandScene] COMMAND_BATTLE_COUNTDOWN_PAUSE");

                        // Pauses the countdown clock; COMMAND_BATTLE_COUNTDOWN_RESUME continues
                        // it.
                        Battle.Current.CountdownClock().Pause();

                        End();
                    }
                    break;

                case COMMAND_BATTLE_COUNTDOWN_RESUME:
                    {
                        Debug.LogFormat("[CommandScene] COMMAND_BATTLE_COUNTDOWN_RESUME");

                        // Resumes a paused countdown clock.
                        Battle.Current.CountdownClock().Resume();

                        End();
                    }
                    break;

                case COMMAND_BATTLE_COUNTDOWN_SET_WARNING_TIMELEFT:
                    {
                        Debug.LogFormat("[CommandScene] COMMAND_BATTLE_COUNTDOWN_SET_WARNING_TIMELEFT");

                        // Value.x is the time left, in seconds, at which the clock enters its
                        // warning state.
                        float timeleft = Value.x;

                        Battle.Current.CountdownClock().SetWarningTimeLeft(timeleft);

                        End();
                    }
                    break;

                case COMMAND_BATTLE_COUNTDOWN_SET_TIMELEFT:
                    {
                        Debug.LogFormat("[CommandScene] COMMAND_BATTLE_COUNTDOWN_SET_TIMELEFT");

                        // Value.x replaces the clock's remaining time.
                        float timeleft = Value.x;

                        Battle.Current.CountdownClock().SetTimeLeft(timeleft);

                        End();
                    }
                    break;

                #endregion

                #region Side Quest Command
                case COMMAND_SIDE_QUEST_UNSEEN:
                    {
                        // Text is the side quest id; the status becomes Unseen. The next two cases
                        // set Seen and Completed the same way.
                        string sideId = Text;
                        SideQuestManager.UpdateSideQuestStatus(sideId, SideQuestStatusEnum.Unseen);
                        End();
                    }
                    break;
                case COMMAND_SIDE_QUEST_SEEN:
                    {
                        string sideId = Text;
                        SideQuestManager.UpdateSideQuestStatus(sideId, SideQuestStatusEnum.Seen);
                        End();
                    }
                    break;
                case COMMAND_SIDE_QUEST_COMPLETE:
                    {
                        string sideId = Text;
                        SideQuestManager.UpdateSideQuestStatus(sideId, SideQuestStatusEnum.Completed);
                        End();
                    }
                    break;
                #endregion
            }

            // Runs after every case on each frame, except when PICTURE_ENEMY returns early.
            mFrameStateCount++;
        }


        /// <summary>
        /// Only stores the values on the ship for the start of the next battle; a null team or ship
        /// is ignored.
        /// </summary>
        private void ForceSetRemainingShieldWhenBattleStart(Team team, bool setInPercent, float value)
        {
            if (team != null && team.Ship != null)
            {
                team.Ship.IsForceSetShieldWhenBattleStart = true;
                team.Ship.IsForceSetShieldWhenBattleStartInPercent = setInPercent;
                team.Ship.ForceSetShieldWhenBattleStart = value;
            }
        }

        /// <summary>
        /// With setInPercent, the damage is hull percent of current Health; otherwise it is Health
        /// minus hull, which leaves hull points. For example, with Health 50, a hull of 30 in
        /// absolute mode deals 20.
        /// </summary>
        private void ForceSetShipRemainingHull(Team team, bool setInPercent, float hull)
        {
            if (team != null && team.Ship != null)
            {
                float hullDamage = 0;
                if (setInPercent)
                {
                    hullDamage = hull * 0.01f * team.Ship.Health;
                }
                else
                {
                    hullDamage = team.Ship.Health - hull;
                }
                // The float damage is cast straight to a byte before it is applied.
                team.Ship.ReceiveDamage((byte)hullDamage);
            }
        }

        /// <summary>
        /// The damage is floored, then cast to a byte; a null team or ship is ignored.
        /// </summary>
        private void DamageShip(Team team, float damage)
        {
            if (team != null && team.Ship != null)
            {
                team.Ship.ReceiveDamage((byte)Mathf.FloorToInt(damage));
            }
        }

        /// <summary>
        /// The repair amount is floored, then cast to a byte; a null team or ship is ignored.
        /// </summary>
        private void RepairShip(Team team, float value)
        {
            if (team != null && team.Ship != null)
            {
                team.Ship.RepairDamage((byte)Mathf.FloorToInt(value));
            }
        }

        /// <summary>
        /// The faction comes from lowercased Text: "rebel", "pirate", "wolf" or "panthera"; empty
        /// or unknown text gives Rebel. The level argument is only logged.
        /// </summary>
        private void AddEnemyCommand_GetPlayerTeamLevelCallback(float level)
        {
            Debug.Log("Level - " + level);
            string tempString = string.Empty;

            if (!string.IsNullOrEmpty(this.Text))
            {
                tempString = this.Text.ToLower();
            }

            byte faction = 0;
            if (tempString == "rebel")
            {
                faction = Faction.Rebel;
            }
            else if (tempString == "pirate")
            {
                faction = Faction.Pirate;
            }
            else if (tempString == "wolf")
            {
                faction = Faction.Wolf;
            }
            else if (tempString == "panthera")
            {
                faction = Faction.Panther;
            }
            else
            {
                faction = Faction.Rebel;
            }

            // The random ship table belongs to the player's current sector.
            RandomShipTable table = Game.Current.GetRandomShipTableForSector(Game.Current.CurrentPlayerProfile.Sector);

            string enemyFile = string.Empty;

            if (this.Command == COMMAND_ADD_ENEMY_RANDOM_BY_FACTION)
            {
                int playerLevel = Mathf.FloorToInt(this.Value.x);

                // Picks any ship of the faction from the table.
                enemyFile = table.RandomShip(faction);
                Debug.Log(String.Format("Random enemy by faction: {0} => {1}", tempString, enemyFile));
            }
            else if (this.Command == COMMAND_ADD_ENEMY_RANDOM_BY_FACTION_WITH_RANGE)
            {
                int playerMinLevel = Mathf.FloorToInt(this.Value.x);
                int playerMaxLevel = Mathf.FloorToInt(this.Value.y);

                int currentSector = Game.Current.CurrentPlayerProfile.Sector;

                // The range is shifted by the sector: min and max each gain sector minus 1. For
                // example, the range 2..4 in sector 3 becomes 4..6.
                playerMinLevel = playerMinLevel + currentSector - 1;
                playerMaxLevel = playerMaxLevel + currentSector - 1;

                enemyFile = table.RandomShip(faction, playerMinLevel, playerMaxLevel);
                Debug.Log(String.Format("Random enemy by faction: {0} and range: [{1}, {2}] => {3}", tempString, playerMinLevel, playerMaxLevel, enemyFile));
            }

            string playerShipDataFolder = FileManager.GetGameDataShipDataFolder();

            string enemyFileName = Path.Combine(playerShipDataFolder, string.Format("{0}.team", enemyFile));

            // The chosen name must have a .team file in the ship data folder; otherwise a fixed
            // default ship name is loaded.
            if (!File.Exists(enemyFileName))
            {
                Debug.Log(String.Format("Ship [{0}] is not found. Use Wolf01 instead.", enemyFileName));
                enemyFile = "RD-PM-101";
            }

            Battle.Current.LoadEnemyTeam(enemyFile, false, true);
        }

        //--------------------------------------------------------------------

        /// <summary>
        /// Convert the command to string debugging.
        /// </summary>
        public override string ToString()
        {
            // Uses the same code-to-name table as the debug info.
            return "CommandScene: " + CommandCodeToString(Command);
        }

        //===========================================================================================================================================
        private NGUIButtonEvent GetButtonObjectByKey(string key)
        {
            // Only these two keys resolve; any other key logs a warning and returns null, and the
            // UI button cases then do nothing.
            if (key == "BattleUI.BttnShopOrHangar") return BattleUI.Current.BttnShopOrHangar;
            if (key == "BattleUI.BttnShare") return BattleUI.Current.BttnShare;
            Debug.LogWarning(String.Format("Try to get button <color=blue>{0}</color>, but it's not exist.", key));
            return null;
        }

        /// <summary>
        /// Convert command code to string.
        /// </summary>
        public static string CommandCodeToString(int commandCode)
        {
            switch (commandCode)
            {
                default:
                    // Codes with no case here return a numeric label, for example "Undefined code:
                    // 9001".
                    return "Undefined code: " + commandCode;

                case COMMAND_ADD_ENEMY:
                    return "COMMAND_ADD_ENEMY";

                case COMMAND_ADD_ENEMY_RANDOM_BY_FACTION:
                    return "COMMAND_ADD_ENEMY_RANDOM_BY_FACTION";

                case COMMAND_ADD_IF_NOT_EXISTED_ENEMY:
                    return "COMMAND_ADD_IF_NOT_EXISTED_ENEMY";
                case COMMAND_ADD_MISSION:
                    return "COMMAND_ADD_MISSION";

                case COMMAND_REMOVE_MISSION:
                    return "COMMAND_REMOVE_MISSION";

                case COMMAND_ADD_MISSION_BOOKMARK:
                    return "COMMAND_ADD_MISSION_BOOKMARK";

                case COMMAND_BATTLE_START:
                    return "COMMAND_BATTLE_START";

                case COMMAND_SHAKE:
                    return "COMMAND_SHAKE";

                case COMMAND_PICTURE:
                    return "COMMAND_PICTURE";

                case COMMAND_PICTURE_PLAYER:
                    return "COMMAND_PICTURE_PLAYER";

                case COMMAND_PICTURE_ENEMY:
                    return "COMMAND_PICTURE_ENEMY";

                case COMMAND_PICTURE_STARMAP:
                    return "COMMAND_PICTURE_STARMAP";

                case COMMAND_CLEAR_REWARD:
                    return "COMMAND_CLEAR_REWARD";

                case COMMAND_GIVE_REWARD:
                    return "COMMAND_GIVE_REWARD";

                case COMMAND_REWARD:
                    return "COMMAND_REWARD";

                case COMMAND_REWARD_AMOUNT:
                    return "COMMAND_REWARD_AMOUNT";

                case COMMAND_ADD_REWARD:
                    return "COMMAND_ADD_REWARD";

                case COMMAND_ADD_REWARD_AMOUNT:
                    return "COMMAND_ADD_REWARD_AMOUNT";

                case COMMAND_WAIT_FOR_SECONDS:
                    return "COMMAND_WAIT_FOR_SECONDS";

                case COMMAND_SHOW_REWARD:
                    return "COMMAND_SHOW_REWARD";

                case COMMAND_MISSION_FAIL:
                    return "COMMAND_MISSION_FAIL";

                case COMMAND_MISSION_SUCCESS:
                    return "COMMAND_MISSION_SUCCESS";

                case COMMAND_MISSION_TYPE:
                    return "COMMAND_MISSION_TYPE";

                case COMMAND_MISSION_START:
                    return "COMMAND_MISSION_START";

                case COMMAND_PLAYER_REPAIR:
                    return "COMMAND_PLAYER_REPAIR";

                case COMMAND_PLAYER_REPAIR_PERCENT:
                    return "COMMAND_PLAYER_REPAIR_PERCENT";

                case COMMAND_PLAYER_CHARGE_WEAPONS:
                    return "COMMAND_PLAYER_CHARGE_WEAPONS";

                case COMMAND_PLAYER_CHARGE_ROOM:
                    return "COMMAND_PLAYER_CHARGE_ROOM";

                case COMMAND_PLAYER_DAMAGE:
                    return "COMMAND_PLAYER_DAMAGE";

                case COMMAND_PLAYER_DAMAGE_ROOM_PERCENT:
                    return "COMMAND_PLAYER_DAMAGE_ROOM_PERCENT";

                case COMMAND_PLAYER_DAMAGE_PERCENT:
                    return "COMMAND_PLAYER_DAMAGE_PERCENT";

                case COMMAND_PLAYER_DISABLE:
                    return "COMMAND_PLAYER_DISABLE";
                case COMMAND_PLAYER_ENABLE:
                    return "COMMAND_PLAYER_ENABLE";

                case COMMAND_PLAYER_SHIELD:
                    return "COMMAND_PLAYER_SHIELD";

                case COMMAND_PLAYER_HULL:
                    return "COMMAND_PLAYER_HULL";

                case COMMAND_PLAYER_ADD_PRISONER:
                    return "COMMAND_PLAYER_ADD_PRISONER";

                case COMMAND_PLAYER_ADD_VIP:
                    return "COMMAND_PLAYER_ADD_VIP";

                case COMMAND_PLAYER_REMOVE_PRISONER:
                    return "COMMAND_PLAYER_REMOVE_PRISONER";

                case COMMAND_PLAYER_REMOVE_VIP:
                    return "COMMAND_PLAYER_REMOVE_VIP";

                case COMMAND_ENEMY_REPAIR:
                    return "COMMAND_ENEMY_REPAIR";

                case COMMAND_ENEMY_REPAIR_PERCENT:
                    return "COMMAND_ENEMY_REPAIR_PERCENT";

                case COMMAND_ENEMY_CHARGE_WEAPONS:
                    return "COMMAND_ENEMY_CHARGE_WEAPONS";

                case COMMAND_ENEMY_CHARGE_ROOM:
                    return "COMMAND_ENEMY_CHARGE_ROOM";

                case COMMAND_ENEMY_DAMAGE:
                    return "COMMAND_ENEMY_DAMAGE";

                case COMMAND_ENEMY_DAMAGE_PERCENT:
                    return "COMMAND_ENEMY_DAMAGE_PERCENT";

                case COMMAND_ENEMY_DISABLE:
                    return "COMMAND_ENEMY_DISABLE";

                case COMMAND_ENEMY_SHIELD:
                    return "COMMAND_ENEMY_SHIELD";

                case COMMAND_ENEMY_HULL:
                    return "COMMAND_ENEMY_HULL";

                case COMMAND_ENEMY_ADD_PRISONER:
                    return "COMMAND_ENEMY_ADD_PRISONER";

                case COMMAND_ENEMY_ADD_VIP:
                    return "COMMAND_ENEMY_ADD_VIP";

                case COMMAND_ENEMY_REMOVE_PRISONER:
                    return "COMMAND_ENEMY_REMOVE_PRISONER";

                case COMMAND_ENEMY_REMOVE_VIP:
                    return "COMMAND_ENEMY_REMOVE_VIP";

                case COMMAND_ENEMY_STATUS:
                    return "COMMAND_ENEMY_STATUS";

                case COMMAND_ENEMY_ESCAPE_HULL:
                    return "COMMAND_ENEMY_ESCAPE_HULL";

                case COMMAND_ENEMY_SURRENDER_HULL:
                    return "COMMAND_ENEMY_SURRENDER_HULL";

                case COMMAND_ENEMY_ATTACK_PRISONER:
                    return "COMMAND_ENEMY_ATTACK_PRISONER";

                case COMMAND_ENEMY_ATTACK_VIP:
                    return "COMMAND_ENEMY_ATTACK_VIP";

                case COMMAND_REMOVE_ENEMY:
                    return "COMMAND_REMOVE_ENEMY";

                case COMMAND_LOAD_PLAYER_SHIP:
                    return "COMMAND_LOAD_PLAYER_SHIP";

                case COMMAND_BEGIN_TUTORIAL:
                    return "COMMAND_BEGIN_TUTORIAL";

                case COMMAND_BEGIN_DIALOG:
                    return "COMMAND_BEGIN_DIALOG";

                case COMMAND_END_DIALOG:
                    return "COMMAND_END_DIALOG";

                case COMMAND_BEGIN_VISITED_ARENA:
                    return "COMMAND_BEGIN_VISITED_ARENA";

                case COMMAND_MUSIC_CHANGE_TERRITORY_EMPIRE:
                    return "COMMAND_MUSIC_CHANGE_TERRITORY_EMPIRE";

                case COMMAND_MUSIC_CHANGE_TERRITORY_PEACEFUL:
                    return "COMMAND_MUSIC_CHANGE_TERRITORY_PEACEFUL";

                case COMMAND_MUSIC_SPACE:
                    return "COMMAND_MUSIC_SPACE";

                case COMMAND_MUSIC_EMPIRE:
                    return "COMMAND_MUSIC_EMPIRE";

                case COMMAND_MUSIC_PIRATE:
                    return "COMMAND_MUSIC_PIRATE";

                case COMMAND_MUSIC_FADEOUT:
                    return "COMMAND_MUSIC_FADEOUT";

                case COMMAND_MUSIC_FEDERATION:
                    return "COMMAND_MUSIC_FEDERATION";

                case COMMAND_MUSIC_SHOP:
                    return "COMMAND_MUSIC_SHOP";

                case COMMAND_MUSIC_EMPIREFAST:
                    return "COMMAND_MUSIC_EMPIREFAST";

                case COMMAND_MUSIC_MYSTERIOUS:
                    return "COMMAND_MUSIC_MYSTERIOUS";

                case COMMAND_SFX_BEEP:
                    return "COMMAND_SFX_BEEP";

                case COMMAND_SFX_NEWCREW:
                    return "COMMAND_SFX_NEWCREW";

                case COMMAND_SFX_BIGBOMB:
                    return "COMMAND_SFX_BIGBOMB";

                case COMMAND_SFX_BOMB:
                    return "COMMAND_SFX_BOMB";

                case COMMAND_SFX_ACTIVATE:
                    return "COMMAND_SFX_ACTIVATE";

                case COMMAND_SFX_BUY:
                    return "COMMAND_SFX_BUY";

                case COMMAND_SFX_FIX:
                    return "COMMAND_SFX_FIX";

                case COMMAND_NEXT_IS_BOSS:
                    return "COMMAND_NEXT_IS_BOSS";

                case COMMAND_SILENT_AFTER_BATTLE:
                    return "COMMAND_SILENT_AFTER_BATTLE";

                case COMMAND_SET_DEFAULT_FB_POST_MESSAGE:
                    return "COMMAND_SET_DEFAULT_FB_POST_MESSAGE";

                case COMMAND_UI_DISABLE_BUTTON:
                    return "COMMAND_UI_DISABLE_BUTTON";

                case COMMAND_UI_ENABLE_BUTTON:
                    return "COMMAND_UI_ENABLE_BUTTON";

                case COMMAND_UI_HIDE_BUTTON:
                    return "COMMAND_UI_HIDE_BUTTON";

                case COMMAND_UI_SHOW_BUTTON:
                    return "COMMAND_UI_SHOW_BUTTON";

                case COMMAND_RANDOM_THEN_START_MISSION:
                    return "COMMAND_RANDOM_THEN_START_MISSION";

                case COMMAND_SET_ENEMY_INVINCIBLE:
                    return "COMMAND_SET_ENEMY_INVINCIBLE";

                case COMMAND_SET_MISSIONMNG_GLOBAL_INT_VARIABLE:
                    return "COMMAND_SET_MISSIONMNG_GLOBAL_INT_VARIABLE";

                case COMMAND_ADVENTUREBOOK_DISCOVER_LOCATION:
                    return "COMMAND_ADVENTUREBOOK_DISCOVER_LOCATION";

                case COMMAND_ADD_ENEMY_ARENA:
                    return "COMMAND_ADD_ENEMY_ARENA";

                case COMMAND_ADD_REWARD_BY_ARENA:
                    return "COMMAND_ADD_REWARD_BY_ARENA";

                case COMMAND_SHOW_RATE_APP_DIALOG:
                    return "COMMAND_SHOW_RATE_APP_DIALOG";

                case COMMAND_BLUE_PRINT_UNLOCK:
                    return "COMMAND_BLUE_PRINT_UNLOCK";

                case COMMAND_BATTLE_COUNTDOWN_START:
                    return "COMMAND_BATTLE_COUNTDOWN_START";

                case COMMAND_BATTLE_COUNTDOWN_PAUSE:
                    return "COMMAND_BATTLE_COUNTDOWN_PAUSE";

                case COMMAND_BATTLE_COUNTDOWN_RESUME:
                    return "COMMAND_BATTLE_COUNTDOWN_RESUME";

                case COMMAND_BATTLE_COUNTDOWN_STOP:
                    return "COMMAND_BATTLE_COUNTDOWN_STOP";

                case COMMAND_BATTLE_COUNTDOWN_SET_WARNING_TIMELEFT:
                    return "COMMAND_BATTLE_COUNTDOWN_SET_WARNING_TIMEOUT";

                case COMMAND_BATTLE_COUNTDOWN_SET_TIMELEFT:
                    return "COMMAND_BATTLE_COUNTDOWN_SET_TIME_LEFT";
            }
        }
        //=======================================================//
        // Utilities
        //=======================================================//
        private ModuleItem GetRewardModuleByType(byte moduleType)
        {
            ModuleItem item = null;
            // The reward database is loaded on first use. The lookup can return null, and the
            // any_module case then falls back to gold.
            if (!RewardModuleItemDatabase.GetInstance().IsLoaded)
            {
                RewardModuleItemDatabase.GetInstance().Load();
            }
            item = RewardModuleItemDatabase.GetInstance().GetAvailableModuleItemByType(moduleType);
            return item;
        }

        private ModuleItem GetRewardModuleItemFromBeaconShopDatabase(string name)
        {
            // Same lazy load; the lookup is by item name.
            if (!RewardModuleItemDatabase.GetInstance().IsLoaded)
            {
                RewardModuleItemDatabase.GetInstance().Load();
            }
            return RewardModuleItemDatabase.GetInstance().GetModuleItem(name);

        }

        private ModuleItem GetRewardModulItemSpecificByName(String name)
        {
            ModuleItem item = null;
            UnityEngine.Debug.Log("Get module reward: " + name);
            // Maps fixed mission reward keys to module names in the reward database; any other
            // name returns null.
            if (name == "mainstory02module")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Missile");
            }
            else if (name == "Mission1-2_MissileLauncher")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Lesser Missile");
            }
            else if (name == "Mission1-3_BetterShield")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Prototype Shield");
            }
            else if (name == "Mission1-4_LesserFireMissile")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Lesser Fire Missile");
            }
            else if (name == "Mission1-5_CloakModule01")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Standard Cloak");
            }
            else if (name == "Mission1-5_WeaponModule01")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Fire Missile");
            }
            else if (name == "Mission1-5_WeaponModule02")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Heavy Fire Missile");
            }
            else if (name == "Mission1-5_BarrackModule01")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Heavy Fire Missile");
            }
            else if (name == "Mission1-5_BarrackModule02")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Standard Barrack");
            }
            else if (name == "Mission2-1_LesserLaserBeam")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Lesser Beam");
            }
            else if (name == "Mission2-2_LesserGasMissile")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Lesser Gas Missile");
            }
            else if (name == "Mission2-3_BombWeapon")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Lesser Bomb");
            }
            else if (name == "Mission2-4_IceMissile")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Lesser Ice Missile");
            }
            else if (name == "Mission2-5_BridgeModule")
            {
                item = GetRewardModuleItemFromBeaconShopDatabase("Standard Bridge");
            }

            return item;
        }

        private CrewData GetCrewDataByPrimaryKey(string key)
        {
            CrewData crew = null;
            // Each call builds a new database and loads the crew file from the game data folder,
            // so repeated lookups read the file again.
            CrewDataDB dataDB = new CrewDataDB();

            string crewDataFileName = Path.Combine(FileManager.GetGameDataFolder(), "CrewData.dat");


            dataDB.LoadFromFile(crewDataFileName, false);
            // The result is null when no record has that key; the caller passes it on unchanged.
            crew = dataDB.QueryByDatabaseKey(key);
            return crew;
        }

        private CrewData GetCrewDataByName(string name)
        {
            CrewData crew = null;
            CrewDataDB dataDB = new CrewDataDB();

            string crewDataFileName = Path.Combine(FileManager.GetGameDataFolder(), "CrewData.dat");

            dataDB.LoadFromFile(crewDataFileName, false);
            if (name == "CatFemale_LV1")
            {
                crew = dataDB.QueryByCrewName("Cat");
            }
            else if (name == "CatMale_LV1")
            {
                crew = dataDB.QueryByCrewName("TomCat");
            }
            else if (name == "Leo_LV1")
            {
                crew = dataDB.QueryByCrewName("Leo");
            }
            else if (name == "Lynx_LV1")
            {
                crew = dataDB.QueryByCrewName("Lynx");
            }
            else
            {
                crew = dataDB.QueryByCrewName(name);
            }

            if (crew == null)
            {
                crew = CrewData.CreateRandomData();
                crew.Style = CrewData.STYLE_CRAP;
            }

            return crew;
        }
    }// End of class
}// End of namespace
