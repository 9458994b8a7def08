/*
 * Holds the game's fixed numbers and strings in one class, so the rest of the code reads them by
 * name instead of repeating literals. The values cover several areas: tuning numbers for ships,
 * crew, maintenance, penalties and rewards; small integer codes for rooms, directions, factions,
 * bullets, missions and script commands; bit flags and layer indices; and player-facing text. Most
 * members are const, so each caller gets the value copied in when it is compiled, while the few
 * static fields and arrays are ordinary shared state that any code can change at runtime. No
 * member depends on another being set or called first.
 */
using UnityEngine;
using System;


namespace BellaRo
{
	/// <summary>
	/// Has no instance members, so every member is used through the class name, as in
	/// Settings.SHIP_ROWS. Because const values are copied into callers when they compile, changing
	/// one here only takes effect in code that is rebuilt.
	/// </summary>
	public class Settings
	{
		//****************************************************************************************
		// Game constants
		//****************************************************************************************
		public const string 	PARSE_SERVER_URL			= "https://pantherafrontier.calnera.example/parse/";
		public const string 	USERNAME_KEY				= "terminal.username";
		public const string 	GAME_TYPE_NAME				= "com.calnera.BellaRo";
		public const string		PLAYER_PROFILE_DEFAULT_FILENAME = "player_default.prof";
		public const string 	ANDROID_GCM_SENDER_ID		= "<GCM_SENDER_ID>";
		public const string 	ANONYMOUS_USERNAME       	= "anonymous";
		public const string 	DEFAULT_PARSE_USER_PASSWORD = "<DEFAULT_PARSE_USER_PASSWORD>";
		public const string     GOOGLE_PLAY_PACKAGE_NAME	= "com.calnera.PantheraFrontierUniverse";
		
		/// <summary>
		/// With int arithmetic, any value above 2147 multiplied by this one million overflows
		/// int.MaxValue (2147483647).
		/// </summary>
		public const int 		GLOBAL_ID_SCALE				= 1000000;
		
		/// <summary>
		/// Stored squared so a distance check can compare dx*dx + dz*dz with 144 and skip a square
		/// root. A point at dx = 9, dz = 9 gives 162 and falls outside the radius of 12.
		/// </summary>
		public const float 		SHIELD_SQUARED_RADIUS		= 12 * 12;
		/// <summary>
		/// A squared value like the one above. 255 corresponds to a radius of about 15.97, which is
		/// larger than the inner radius of 12 (squared 144).
		/// </summary>
		public const float 		SHIELD_SQUARED_OUTER_RADIUS = 255;
		
		/// <summary>
		/// A width margin in screen units; the height margin below is zero, so only the horizontal
		/// edges are offset.
		/// </summary>
		public const int 		CLICKABLE_SCREEN_OFFSET_WIDTH = 80;
		public const int 		CLICKABLE_SCREEN_OFFSET_HEIGHT = 0;
		
		public const float 		BLOCK_WIDTH                 = 1.0f;     // a block's width       (x-axis)
		public const float 		BLOCK_HEIGHT                = 1.16f;    // a block's height      (z-axis)
		/// <summary>
		/// Derived at compile time: 1.0 / 2 gives 0.5.
		/// </summary>
		public const float 		HALF_BLOCK_WIDTH            = BLOCK_WIDTH / 2.0f;  
		/// <summary>
		/// Derived at compile time: 1.16 / 2 gives 0.58. Changing BLOCK_HEIGHT changes this value
		/// as well.
		/// </summary>
		public const float 		HALF_BLOCK_HEIGHT           = BLOCK_HEIGHT / 2.0f;  
		public const float 		BLOCK_HEIGHT_GAP            = 0.4f;
		
		public const string		IOS_APP_ID					= "<IOS_APP_ID>";
		public const string		ANDROID_PACKAGE_NAME		= "com.pelratra.pantherafrontier";
		/// <summary>
		/// Holds the same text as the iOS and Android build version names below. Changing only one
		/// of the three makes them disagree.
		/// </summary>
		public const string 	GAME_VERION_NUMBER			= "1.6.0";
		public const string 	GAME_VERSION_CODE_NAME		= "KEPLER";
		public const string 	IOS_BUILD_VERSION_NAME		= "1.6.0";
		public const string 	ANDROID_BUILD_VERSION_NAME  = "1.6.0";
		
		/// <summary>
		/// Kept separate from SAVE_DATA_VERSION, so the two numbers can change independently of
		/// each other.
		/// </summary>
		public const int 		SAVE_VERSION				= 74;
		public const int		SAVE_DATA_VERSION			= 12;
		
		//****************************************************************************************
		// Game Model
		//****************************************************************************************
		public const byte		TOTAL_ROOM_TYPES			= 18;
		/// <summary>
		/// Lies inside the valid TCP/UDP port range of 0 to 65535.
		/// </summary>
		public const int		SERVER_PORT					= 25888;
		public const int		SERVER_CONNECTIONS			= 32;
		
		/// <summary>
		/// Together with SHIP_ROWS this gives a grid of 10 × 6 = 60 cells.
		/// </summary>
		public const int		SHIP_COLUMNS				= 10;
		public const int		SHIP_ROWS					= 6;
		
		/// <summary>
		/// Codes 1 to 4 name the concrete kinds of object, and 100 sits well apart from them as a
		/// catch-all.
		/// </summary>
		public const int		FAMILY_SHIP					= 1;
		public const int		FAMILY_CREW					= 2;
		public const int		FAMILY_DRONE				= 3;
		public const int		FAMILY_BULLET				= 4;
		public const int		FAMILY_OTHER				= 100;
		
		/// <summary>
		/// Kept far above the real room codes 1 to 18, so it cannot collide with a room type when
		/// TOTAL_ROOM_TYPES grows by a few.
		/// </summary>
		public const byte		ROOM_EMPTY					= 90;
		public const byte		ROOM_NONE					= 0;
		public const byte		ROOM_BARRACK				= 1;
		public const byte		ROOM_BRIDGE					= 2;	// deprecated (used for lagency)
		public const byte		ROOM_WEAPON					= 3;	// deprecated (used for lagency)
		public const byte		ROOM_ENGINE					= 4;	// deprecated (used for lagency)
		public const byte		ROOM_CANTEEN				= 5;
		public const byte		ROOM_ENGINEERING			= 6;
		public const byte		ROOM_CARGO					= 7;
		public const byte		ROOM_SHIELD					= 8;
		public const byte		ROOM_RADAR					= 9;
		public const byte		ROOM_CLOAK					= 10;
		public const byte		ROOM_TRAINING				= 11;
		public const byte		ROOM_LIBRARY				= 12;
		public const byte		ROOM_INFIRMARY				= 13;
		public const byte		ROOM_PRISON					= 14;
		public const byte		ROOM_VIP					= 15;
		public const byte		ROOM_RESEARCH				= 16;
		public const byte		ROOM_FOUNDRY				= 17;
		public const byte		ROOM_ARTILLERY				= 18;
		
		
		/// <summary>
		/// Codes 0 to 3 are the four straight directions.
		/// </summary>
		public const byte		DIRECTION_LEFT          = 0;
		public const byte		DIRECTION_RIGHT         = 1;
		public const byte		DIRECTION_DOWN          = 2;
		public const byte		DIRECTION_UP            = 3;
		
		/// <summary>
		/// Codes 4 to 7 are diagonals, each named horizontal part first and vertical part second,
		/// so LEFT_DOWN combines LEFT (0) and DOWN (2).
		/// </summary>
		public const byte		DIRECTION_LEFT_DOWN     = 4;
		public const byte		DIRECTION_LEFT_UP       = 5;
		public const byte		DIRECTION_RIGHT_DOWN    = 6;
		public const byte		DIRECTION_RIGHT_UP      = 7;
		
		/// <summary>
		/// Area numbers run inclusively from 1 to 99.
		/// </summary>
		public const int		GALAXY_AREA_MAX			= 99;
		public const int		GALAXY_AREA_MIN			= 1;
		/// <summary>
		/// A scale factor for rendering. For example, a distance of 1500 (GALAXY_SIZE) times 0.03
		/// gives 45 render units.
		/// </summary>
		public const float		GALAXY_RENDER_SCALE		= 0.03f;
		public const int		GALAXY_SIZE				= 1500;
		
		public const byte		BEACON_NEBULA			= 1;
		public const byte		BEACON_STARS			= 2;
		public const byte		BEACON_PLANET			= 3;
		
		public const byte		PLANET_BLANK			= 1;
		public const byte		PLANET_SHOP				= 2;
		public const byte 		PLANET_HANGAR			= 3;
		public const byte 		PLANET_STARGATE			= 4;
		public const byte 		PLANET_ARENA			= 5;
		
		/// <summary>
		/// Remote and enemy tokens share the 10s range (11, 12), apart from the player's 1.
		/// </summary>
		public const byte		TOKEN_TYPE_PLAYER		= 1;
		public const byte		TOKEN_TYPE_ENEMY		= 11;
		public const byte		TOKEN_TYPE_REMOTE_USER	= 12;
		
		/// <summary>
		/// A tolerance for float comparisons. Two values count as equal when they differ by less
		/// than 0.05 under this rule, for example 1.00 and 1.04.
		/// </summary>
		public const float		EPSILON					= 0.05f;
		
		public const byte		BULLET_TYPE_GUN				= 1;
		public const byte		BULLET_TYPE_MISSILE			= 2;
		public const byte		BULLET_TYPE_BEAM			= 3;
		public const byte		BULLET_TYPE_BOMB			= 4;
		public const byte		BULLET_TYPE_CLUSTER_MISSILE	= 5;
		
		/// <summary>
		/// Zero means no element. The remaining element codes run from 1 to 4.
		/// </summary>
		public const byte		WEAPON_ELEMENT_TYPE_NONE	= 0;
		public const byte		WEAPON_ELEMENT_TYPE_ELECTRIC= 1;
		public const byte		WEAPON_ELEMENT_TYPE_FIRE	= 2;
		public const byte		WEAPON_ELEMENT_TYPE_GAS		= 3;	// deprecated
		public const byte		WEAPON_ELEMENT_TYPE_ICE		= 4;
		
		
		/// <summary>
		/// Levels are zero-based: level N is stored as N − 1, so level four is 3.
		/// </summary>
		public const byte		WEAPON_LEVEL_ONE			= 0;
		public const byte		WEAPON_LEVEL_TWO			= 1;
		public const byte		WEAPON_LEVEL_THREE			= 2;
		public const byte		WEAPON_LEVEL_FOUR			= 3;
		
		public const byte		MISSION_TYPE_BOUNTY			= 1;
		public const byte		MISSION_TYPE_ESCORT			= 2;
		public const byte		MISSION_TYPE_RESCUE			= 3;
		public const byte		MISSION_TYPE_CAPTURE_SHIP	= 4;
		public const byte		MISSION_TYPE_CAPTURE_LEADER	= 5;
		public const byte		MISSION_TYPE_PRISONER		= 6;
		
		/// <summary>
		/// These codes identify the kind of scene step. They are separate from the COMMAND_ codes
		/// below, even though they reuse small numbers.
		/// </summary>
		public const byte		MISSION_SCENE_QUESTION = 1;
		public const byte		MISSION_SCENE_COMMAND = 2;
		public const byte		MISSION_SCENE_TEXT = 3;
		
		public const byte		DISTRESS_MIN_SPAWNTIME		= 6;
        public const byte		DISTRESS_MAX_SPAWNTIME		= 8;
		
		// used for remote mission let the client knows a certain controller must to handle the command.
		// please checkout MissionCommandHandler.cs to know more details about it.
		public const int		__COMMAND_SHOW_BATTLE_SCREEN				= -1;
		/// <summary>
		/// Like the other negative codes, this one stays below zero, so it never overlaps the
		/// positive COMMAND_ codes.
		/// </summary>
		public const int		__COMMAND_GIVE_REWARD_BY_DAILY_QUEST		= -2;
		public const int		__COMMAND_OFFER_REVIVE_UNCONCIOUS_CREWS		= -3;
		public const int		__COMMAND_END_MISSION_SCENE					= -4;
		
		/// <summary>
		/// The codes are not listed in numeric order; for example, 16 sits between 2 and 3. When
		/// adding a code, check the whole list for a clash. All values shown here are distinct.
		/// </summary>
		public const int		COMMAND_ADD_ENEMY			= 1;
		public const int		COMMAND_ADD_MISSION			= 2;
		public const int		COMMAND_REMOVE_MISSION		= 16;
		public const int		COMMAND_ADD_MISSION_BOOKMARK= 3;
		public const int		COMMAND_BATTLE_START        = 4;
		public const int		COMMAND_BATTLE_END          = 5;
		public const int		COMMAND_SHAKE               = 7;
		public const int		COMMAND_PICTURE				= 8;
		public const int		COMMAND_PICTURE_PLAYER		= 9;
		public const int		COMMAND_PICTURE_ENEMY		= 10;
        public const int		COMMAND_PICTURE_STARMAP		= 11;
		public const int		COMMAND_ADD_ENEMY_RANDOM_BY_FACTION = 12;
		public const int		COMMAND_ADD_ENEMY_RANDOM_BY_FACTION_AND_RANGE = 13;
		public const int		COMMAND_ADD_IF_NOT_EXISTED_ENEMY = 14;
		
		
		/// <summary>
		/// These marker variants use 17 and 18, next to REMOVE_MISSION (16), rather than sitting
		/// beside the codes they extend (2 and 3).
		/// </summary>
		public const int		COMMAND_ADD_MISSION_WITH_MARKER = 17;
		public const int		COMMAND_ADD_MISSION_BOOKMARK_WITH_MARKER = 18;
		
		/// <summary>
		/// Reward commands occupy 21 to 28, with arena rewards at 31.
		/// </summary>
		public const int		COMMAND_CLEAR_REWARD		= 21;
		public const int		COMMAND_GIVE_REWARD			= 22;
		public const int		COMMAND_REWARD				= 23;
		public const int		COMMAND_REWARD_AMOUNT		= 24;
		
		public const int		COMMAND_ADD_REWARD			= 25;
		public const int		COMMAND_ADD_REWARD_AMOUNT	= 26;
		public const int		COMMAND_WAIT_FOR_SECONDS	= 27;
		public const int		COMMAND_SHOW_REWARD			= 28;
		
		public const int		COMMAND_ADD_REWARD_BY_ARENA	= 31;
		
		/// <summary>
		/// Mission lifecycle codes: start is 51, and fail and success are the adjacent 61 and 62.
		/// </summary>
		public const int		COMMAND_MISSION_START		= 51;
		public const int		COMMAND_MISSION_FAIL		= 61;
		public const int		COMMAND_MISSION_SUCCESS		= 62;
		public const int		COMMAND_MISSION_TYPE		= 63;
		
		public const int		COMMAND_QUEST_SET_REMOVABLE		= 71;
		public const int		COMMAND_QUEST_SET_NONREMOVABLE	= 72;
		
		/// <summary>
		/// Player ship commands occupy 121 to 183. Most of the matching enemy commands below are
		/// exactly 100 higher, such as REPAIR (121 and 221) and CHARGE_ENGINES (181 and 281).
		/// </summary>
		public const int		COMMAND_PLAYER_REPAIR			= 121;
		public const int		COMMAND_PLAYER_REPAIR_PERCENT	= 122;
		public const int		COMMAND_PLAYER_CHARGE_WEAPONS	= 123;
		public const int		COMMAND_PLAYER_CHARGE_ROOM		= 124;
		public const int		COMMAND_PLAYER_DAMAGE			= 125;
		public const int		COMMAND_PLAYER_DAMAGE_PERCENT	= 126;
		public const int		COMMAND_PLAYER_DISABLE			= 127;
		public const int		COMMAND_PLAYER_SHIELD			= 128;
		public const int		COMMAND_PLAYER_HULL				= 129;
		public const int		COMMAND_PLAYER_ADD_PRISONER		= 131;
		public const int		COMMAND_PLAYER_ADD_VIP			= 132;
		public const int		COMMAND_PLAYER_REMOVE_PRISONER	= 133;
		public const int		COMMAND_PLAYER_REMOVE_VIP		= 134;
		/// <summary>
		/// BEGIN, ADD and COMMIT use 141, 142 and 149, which leaves 143 to 148 free within this
		/// crew group.
		/// </summary>
		public const int		COMMAND_PLAYER_BEGIN_ADD_CREW	= 141;
		public const int		COMMAND_PLAYER_ADD_CREW			= 142;
		public const int		COMMAND_PLAYER_COMMIT_ADD_CREW	= 149;
		public const int		COMMAND_PLAYER_ADJUST_FUEL		= 171;
		public const int		COMMAND_PLAYER_ADJUST_GOLD		= 172;
		public const int		COMMAND_PLAYER_ADJUST_GEM		= 173;
		public const int		COMMAND_PLAYER_ADJUST_MISSILE	= 174;
		public const int		COMMAND_PLAYER_CHARGE_ENGINES	= 181;
		/// <summary>
		/// Unlike most player and enemy pairs, room-percent damage does not follow the +100 rule:
		/// the player code is 182 and the enemy code is 243.
		/// </summary>
		public const int		COMMAND_PLAYER_DAMAGE_ROOM_PERCENT	= 182;
		public const int		COMMAND_PLAYER_ENABLE			= 183;
		
		/// <summary>
		/// Enemy counterparts of the player codes above. Add 100 to a player code to find most of
		/// its enemy twin.
		/// </summary>
		public const int		COMMAND_ENEMY_REPAIR			= 221;
		public const int		COMMAND_ENEMY_REPAIR_PERCENT	= 222;
		public const int		COMMAND_ENEMY_CHARGE_WEAPONS	= 223;
		public const int		COMMAND_ENEMY_CHARGE_ROOM		= 224;
		public const int		COMMAND_ENEMY_DAMAGE			= 225;
		public const int		COMMAND_ENEMY_DAMAGE_PERCENT	= 226;
		public const int		COMMAND_ENEMY_DISABLE			= 227;
		public const int		COMMAND_ENEMY_SHIELD			= 228;
		public const int		COMMAND_ENEMY_HULL				= 229;
		public const int		COMMAND_ENEMY_ADD_PRISONER		= 231;
		public const int		COMMAND_ENEMY_ADD_VIP			= 232;
		public const int		COMMAND_ENEMY_REMOVE_PRISONER	= 233;
		public const int		COMMAND_ENEMY_REMOVE_VIP		= 234;
		public const int		COMMAND_ENEMY_TOKEN_ADD			= 241;
		public const int		COMMAND_ENEMY_TOKEN_SETOUT		= 242;
		public const int		COMMAND_ENEMY_DAMAGE_ROOM_PERCENT = 243;
		
		/// <summary>
		/// Enemy status and behaviour codes follow at 251 to 256, with invincibility at 261.
		/// </summary>
		public const int		COMMAND_ENEMY_STATUS			= 251;
		public const int		COMMAND_ENEMY_ESCAPE_HULL		= 252;
		public const int		COMMAND_ENEMY_SURRENDER_HULL	= 253;
		public const int		COMMAND_ENEMY_ATTACK_PRISONER	= 254;
		public const int		COMMAND_ENEMY_ATTACK_VIP		= 255;
		public const int		COMMAND_REMOVE_ENEMY			= 256;
		public const int		COMMAND_ENEMY_SET_INVINCIBLE	= 261;
		public const int		COMMAND_ENEMY_CHARGE_ENGINES	= 281;
		
		public const int		COMMAND_LOAD_PLAYER_SHIP		= 301;
		
		public const int		COMMAND_BEGIN_TUTORIAL			= 310;
		public const int		COMMAND_BEGIN_DIALOG			= 321;
		public const int		COMMAND_END_DIALOG				= 322;
		public const int		COMMAND_BEGIN_VISITED_ARENA		= 330;
		
		/// <summary>
		/// Music commands occupy 402 to 411. There is no 401.
		/// </summary>
		public const int		COMMAND_MUSIC_CHANGE_TERRITORY_EMPIRE	= 402;
        public const int        COMMAND_MUSIC_CHANGE_TERRITORY_PEACEFUL = 403;
        public const int        COMMAND_MUSIC_SPACE             = 404;
        public const int        COMMAND_MUSIC_EMPIRE            = 405;
        public const int        COMMAND_MUSIC_PIRATE            = 406;
        public const int        COMMAND_MUSIC_FADEOUT           = 407;
        public const int        COMMAND_MUSIC_FEDERATION        = 408;
        public const int        COMMAND_MUSIC_SHOP              = 409;
        public const int        COMMAND_MUSIC_EMPIREFAST        = 410;
        public const int        COMMAND_MUSIC_MYSTERIOUS        = 411;
		
        /// <summary>
        /// Sound effect commands occupy 450 to 457.
        /// </summary>
        public const int		COMMAND_SFX_BEEP				= 450;
        public const int		COMMAND_SFX_NEWCREW				= 451;
        public const int		COMMAND_SFX_BIGBOMB				= 452;
        public const int		COMMAND_SFX_BOMB				= 453;
		public const int		COMMAND_SFX_ACTIVATE			= 454;
		public const int		COMMAND_SFX_BUY					= 455;
		public const int		COMMAND_SFX_FIX					= 456;
		public const int		COMMAND_SFX_ALERT				= 457;
		
		public const int		COMMAND_NEXT_IS_BOSS			= 498;
		public const int		COMMAND_SILENT_AFTER_BATTLE		= 499;
		
		/// <summary>
		/// Unlock and progress commands occupy 501 to 505, menu unlocks occupy 511 to 516, and the
		/// sector unlock is 521.
		/// </summary>
		public const int		COMMAND_PLAYER_UNLOCK_FEATURE_HANGAR = 501;
		public const int		COMMAND_PLAYER_UNLOCK_FEATURE_BEACON_SHOP = 502;
		public const int		COMMAND_PLAYER_UNLOCK_BEACON_SHOP_MODULE_KEY = 503;
		public const int		COMMAND_PLAYER_UPDATE_OVERALL_PROGRESS = 504;
		public const int		COMMAND_PLAYER_UNLOCK_FEATURE_STARGATE = 505;
		
		public const int		COMMAND_PLAYER_UNLOCK_MAINTENANCE_MENU = 511;
		public const int		COMMAND_PLAYER_UNLOCK_CARGO_MENU = 512;
		public const int		COMMAND_PLAYER_UNLOCK_MODULE_INSTALL_MENU = 513;
		public const int		COMMAND_PLAYER_UNLOCK_CREW_MANAGEMENT_MENU = 514;
		public const int		COMMAND_PLAYER_UNLOCK_CASH_STORE_MENU = 515;
		public const int		COMMAND_PLAYER_UNLOCK_BANK_MENU = 516;
		public const int		COMMAND_PLAYER_UNLOCK_SECTOR = 521;
		
		public const int		COMMAND_SHOW_NAVIGATION_BAR = 601;
        public const int		COMMAND_HIDE_NAVIGATION_BAR = 602;
		
		public const int		COMMAND_ANSWER_VALIDATE		= 651;
		
		public const int		COMMAND_SET_DEFAULT_FB_POST_MESSAGE = 701;
		
		/// <summary>
		/// Button state commands occupy 751 to 755: enable and disable, then show and hide, then
		/// the rating dialog.
		/// </summary>
		public const int		COMMAND_UI_ENABLE_BUTTON	= 751;
		public const int		COMMAND_UI_DISABLE_BUTTON   = 752;
		public const int		COMMAND_UI_SHOW_BUTTON		= 753;
		public const int		COMMAND_UI_HIDE_BUTTON		= 754;
		public const int		COMMAND_UI_SHOW_RATE_APP_DAILOG = 755;
		
		public const int		COMMAND_RANDOM_THEN_START_MISSION = 801;
		
		/// <summary>
		/// Integer variable writes use 821 to 823 (set, decrement, increment). Comparisons use 851
		/// to 854, and a combined compare-and-start uses 871.
		/// </summary>
		public const int		COMMAND_MISSIONMNG_GLOBAL_VARIABLE_SET_INT = 821;
		public const int		COMMAND_MISSIONMNG_GLOBAL_VARIABLE_DEC_INT = 822;
		public const int		COMMAND_MISSIONMNG_GLOBAL_VARIABLE_INC_INT = 823;
		public const int		COMMAND_MISSIONMNG_GLOBAL_VARIABLE_COMPARE_EQ_INT		= 851;
		public const int		COMMAND_MISSIONMNG_GLOBAL_VARIABLE_COMPARE_NEQ_INT		= 852;
		public const int		COMMAND_MISSIONMNG_GLOBAL_VARIABLE_COMPARE_GREATER_INT	= 853;
		public const int		COMMAND_MISSIONMNG_GLOBAL_VARIABLE_COMPARE_LESS_INT		= 854;
		
		public const int		COMMAND_MISSIONMNG_GLOBAL_VARIABLE_COMPARE_EQ_INT_THEN_START_MISSION = 871;
		
		public const int		COMMAND_ADVENTUREBOOK_DISCOVER_LOCATION = 901;
		public const int		COMMAND_ADVENTUREBOOK_TREASURE_COLLECT = 902;
		public const int		COMMAND_ADVENTUREBOOK_CAPTURE_BOUNTYHUNTER = 903;
		
		public const int		COMMAND_ADD_ENEMY_ARENA	= 921;
		public const int		COMMAND_ADD_ENEMY_REMOTE_USER	= 922;
		
		public const int		COMMAND_BLUE_PRINT_UNLOCK = 1001;
		
		// Countdown Timer
		public const int		COMMAND_BATTLE_COUNTDOWN_INIT	= 1021;
		/// <summary>
		/// The countdown group runs from 1021 (init) to 1027. Start, pause, resume and stop are
		/// consecutive codes.
		/// </summary>
		public const int		COMMAND_BATTLE_COUNTDOWN_START	= 1022;
		public const int		COMMAND_BATTLE_COUNTDOWN_PAUSE	= 1023;
		public const int		COMMAND_BATTLE_COUNTDOWN_RESUME	= 1024;
		public const int		COMMAND_BATTLE_COUNTDOWN_STOP	= 1025;
		public const int		COMMAND_BATTLE_COUNTDOWN_SET_WARNING_TIME_LEFT	= 1026;
		public const int		COMMAND_BATTLE_COUNTDOWN_SET_TIME_LEFT	= 1027;
		
		// SideQuest Status for QuestBook 
		public const int		COMMAND_SIDEQUEST_UPDATE_STATUS_UNSEEN	= 1051;
		/// <summary>
		/// The sidequest status codes 1051 to 1053 follow the order unseen, seen, completed.
		/// </summary>
		public const int		COMMAND_SIDEQUEST_UPDATE_STATUS_SEEN	= 1052;
		public const int		COMMAND_SIDEQUEST_UPDATE_STATUS_COMPLETED	= 1053;
		
		/// <summary>
		/// Set far apart from every other code (8001), so it cannot be mistaken for a neighbour in
		/// any group.
		/// </summary>
		public const int		COMMAND_FORCE_GAMEOVER = 8001;
		
		//**********************************************************************
		// Indicators for missions
		//**********************************************************************
		public const byte		BOOKMARK_TYPE_NONE              = 1;
		/// <summary>
		/// Bookmark codes start at 1, and NONE is 1 rather than 0. A zero-initialised byte
		/// therefore matches none of these values.
		/// </summary>
		public const byte		BOOKMARK_TYPE_MISSION           = 2;
		public const byte		BOOKMARK_TYPE_DAILY_QUEST_MISSION = 3;
		public const byte		BOOKMARK_TYPE_MYSTERIOUS_SHIP	= 4;
		
		public const byte		QUEST_TYPE_BOUNTY        = 1;
		public const byte		QUEST_TYPE_HIJACK        = 2;
		public const byte		QUEST_TYPE_ESCORT        = 3;
		public const byte		QUEST_TYPE_RESCUE        = 4;
		public const byte		QUEST_TYPE_PRISONER      = 5;
		public const byte		QUEST_TYPE_KIDNAP        = 6;
		
		/// <summary>
		/// Captain codes 1 to 4 are regular captains. Code 10 and remote code 101 are set apart
		/// from them.
		/// </summary>
		public const byte		CAPTAIN_TYPE_TRAINING_CAPTAIN       = 1;
		public const byte		CAPTAIN_TYPE_WOLF_CAPTAIN			= 2;
		public const byte		CAPTAIN_TYPE_PIRATE_CAPTAIN			= 3;
		public const byte		CAPTAIN_TYPE_REBEL_CAPTAIN          = 4;
		public const byte		CAPTAIN_TYPE_SHIP_EVALUATE_CAPTAIN  	= 10;
		public const byte		CAPTAIN_TYPE_REMOTE					= 101;
		
		/// <summary>
		/// Must equal the number of CHARACTER_TYPE_ codes below. These run from 0 to 20, giving 21
		/// values, so they can index an array of this length.
		/// </summary>
		public const int		TOTAL_CHARACTER_TYPES	= 21;
		
		public const int		CHARACTER_TYPE_COMMONF	= 0;
		public const int		CHARACTER_TYPE_COMMONM	= 1;
		public const int		CHARACTER_TYPE_LEO		= 2;
		public const int		CHARACTER_TYPE_LYNX		= 3;
		public const int		CHARACTER_TYPE_PANTHER	= 4;
		public const int		CHARACTER_TYPE_PIRATE	= 5;
		public const int		CHARACTER_TYPE_REBEL	= 6;
		public const int		CHARACTER_TYPE_REBELLEADER	= 7;
		public const int		CHARACTER_TYPE_SIAMESE	= 8;
		public const int		CHARACTER_TYPE_VIP		= 9;
		public const int		CHARACTER_TYPE_WOLF		= 10;
		public const int		CHARACTER_TYPE_WOLFCOMMANDER	= 11;
		
		/// <summary>
		/// Cyborg variants take 12 to 18, after the base types 0 to 11. Not every base type has a
		/// cyborg code.
		/// </summary>
		public const int		CHARACTER_TYPE_COMMONF_CYBORG	= 12;
		public const int		CHARACTER_TYPE_COMMONM_CYBORG	= 13;
		public const int		CHARACTER_TYPE_LEO_CYBORG		= 14;
		public const int		CHARACTER_TYPE_LYNX_CYBORG		= 15;
		public const int		CHARACTER_TYPE_PANTHER_CYBORG	= 16;
		public const int		CHARACTER_TYPE_REBEL_CYBORG		= 17;
		public const int		CHARACTER_TYPE_SIAMESE_CYBORG	= 18;
		
		public const int		CHARACTER_TYPE_FOXY				= 19;
		public const int		CHARACTER_TYPE_WOLFLADY			= 20;
		
		/// <summary>
		/// With heat rising by 0.2 per step, it takes 50 steps to go from 0 to the maximum strength
		/// of 10.
		/// </summary>
		public const int		FIRE_DAMAGE_MAX_HEAT_STRENGTH	= 10;
		public const float		FIRE_DAMAGE_HEAT_INCREASE_RATE	= 0.2f;
		public const float		FIRE_DAMAGE_TIME_TO_SPREAD		= 5f;
		public const float		FIRE_DAMAGE_CREW_DAMAGE_RATE	= 0.5f;
		public const float		FIRE_DAMAGE_ROOM_DAMAGE_RATE	= 0.5f;
		public const float		FIRE_DAMAGE_HULL_DAMAGE_RATE	= 3f;
		
		public const byte		CREW_SKILL_TYPE_PILOT       = 1;
		public const byte		CREW_SKILL_TYPE_ENGINEERING = 2;
		public const byte		CREW_SKILL_TYPE_WEAPON      = 3;
		public const byte		CREW_SKILL_TYPE_SCIENCE     = 4;
		
		/// <summary>
		/// A fraction of full HP. A crew member with 100 HP is below it at 39 HP and not at 40.
		/// </summary>
		public const float		CREW_ALERT_WHEN_HP_BELOW	= 0.4f;
		
		public const int		DAMAGE_TYPE_NORMAL			= 1;
		public const int		DAMAGE_TYPE_FIRE			= 2;
		
		/// <summary>
		/// Each layer except ALL is one bit, so layers combine with |, such as DEFAULT | UI = 0x03,
		/// and are tested with (mask &amp; INPUT_LAYER_UI) != 0. ALL sets all eight bits, including
		/// 0x20, 0x40 and 0x80, which have no name here.
		/// </summary>
		public const byte		INPUT_LAYER_ALL				= 0xFF;
		public const byte		INPUT_LAYER_DEFAULT			= 0x01;
		public const byte		INPUT_LAYER_UI				= 0x02;
		public const byte		INPUT_LAYER_DIALOG			= 0x04;
		public const byte		INPUT_LAYER_TUTORIAL		= 0x08;
		public const byte		INPUT_LAYER_HINT_MESSAGE	= 0x10;
		
		public const int		ITEM_FAMILY_MODULE			= 1;
		public const int		ITEM_FAMILY_OTHER			= 2;
		
		public const byte		PRICE_UNIT_GOLD				= 1;
		public const byte		PRICE_UNIT_GEM				= 2;
		
		public const byte		GAME_RESOURCE_TYPE_GOLD		= 1;
		public const byte		GAME_RESOURCE_TYPE_GEMS		= 2;
		public const byte		GAME_RESOURCE_TYPE_FUEL		= 3;
		public const byte		GAME_RESOURCE_TYPE_MISSILE	= 4;
		
		/// <summary>
		/// 4320 minutes equals 72 hours, or three days.
		/// </summary>
		public const float 		SHOP_EXPIRATION_TIME_MINUTES = 4320f;
		/// <summary>
		/// Seven rarity levels. As zero-based indices they run from 0 to 6.
		/// </summary>
		public const int		MODULE_ITEM_NUMBER_OF_TOTAL_RARITY_LEVELS = 7;
		public const int		HANGAR_MAX_SHIP_SLOTS		= 20;
		/// <summary>
		/// At BANK_GOLD_TO_GEM_EXCHANGE_RATE of 200 gold per gem, 500 gems equal 100000 gold.
		/// </summary>
		public const int		HANGAR_SHIP_NEW_SLOT_PRICE_GEMS = 500;

        public const float      MAX_TIME_DISABLE_INNPUT_WARPPER = 0.1f; 

		//**********************************************************************
		// Maintenance
		//**********************************************************************
		public const bool		FIXED_TIME_FOR_MAINTENANCE = true; 
		/// <summary>
		/// At the bank rate of 200 gold per gem, 3 gems equal 600 gold, the same as the gold price
		/// on the next line.
		/// </summary>
		public const int		GEMS_REQUIRED_FOR_INSTANT_MAINTENANCE_EACH = 3;
		public const int		GOLD_REQUIRED_FOR_INSTANT_MAINTENANCE_EACH = 600;

		/// <summary>
		/// Hull, fuel and missile maintenance each take 20 minutes. At
		/// PRICE_GOLD_PER_MINUTE_FOR_INSTANT_MAINTENANCE of 200, skipping one of them would cost 20
		/// × 200 = 4000 gold.
		/// </summary>
		public const int		MAINTENANCE_REQUIRE_TIME_MINUTES_HULL = 20;
		public const int		MAINTENANCE_REQUIRE_TIME_MINUTES_FUEL = 20;
		public const int		MAINTENANCE_REQUIRE_TIME_MINUTES_MISSILE = 20;
		
		public const int		PRICE_GOLD_PER_MINUTE_FOR_INSTANT_MAINTENANCE = 200;
		
		/// <summary>
		/// At 0.01 minutes per percent, restoring 100 percent takes one minute.
		/// </summary>
		public const float		MINUTES_REQUIRE_FOR_MAINTENACE_ONE_PERCENT_OF_HULL = 0.01f;
		public const float		MINUTES_REQUIRE_FOR_MAINTENACE_ONE_PERCENT_OF_MISSILE = 0.01f;
		
		public const string     GAME_GEM_CURRENCY_NAME = "Catmium";
		/// <summary>
		/// Gold per gem. For example, 10 gems cost 2000 gold.
		/// </summary>
		public const int		BANK_GOLD_TO_GEM_EXCHANGE_RATE = 200;
		
		public const int		NUMBER_OF_BEACON_SHOP_UNLOCK_KEYS = 20;
		
		//**********************************************************************
		// Crew members
		//**********************************************************************
		public const string		DEFAULT_CREW_NAME	= "Anonymous";
		/// <summary>
		/// The skill bonuses below are per level. At this top level of 10 they reach: repair 0.25,
		/// cloak recharge 5, shield and weapon recharge 0.2 each, and evasion and accuracy 30 each.
		/// </summary>
		public const float		MAX_ALL_SKILL_LEVEL = 10f;
		public const float 		REPAIR_BONUS_PER_ENGINEERING_SKILL_LEVEL = 0.025f;
		public const float 		CLOAK_RECHARGE_BONUS_PER_SCIENCE_SKILL_LEVEL = 0.5f;
		public const float 		SHIELD_RECHARGE_BONUS_PER_SCIENCE_SKILL_LEVEL = 0.02f;
		public const float 		WEAPON_RECHARGE_BONUS_PER_WEAPON_SKILL_LEVEL = 0.02f;
		public const float 		BRIDGE_EVASION_BONUS_PER_PILOT_SKILL_LEVEL = 3f;
		public const float 		WEAPON_ACCURACY_BONUS_PER_WEAPON_SKILL_LEVEL = 3f;
		public const float 		MAX_EXP_GAIN_PER_BATTLE_FOR_WEAPON_SKILL = 150.0f;
		
		public const float 		MAX_EXP_GAIN_PER_BATTLE_FOR_PILOT_SKILL = 150.0f;
		public const float 		MAX_EXP_GAIN_PER_BATTLE_FOR_ENGINEERING_SKILL = 150.0f;
		public const float 		MAX_EXP_GAIN_PER_BATTLE_FOR_SCIENCE_SKILL = 150.0f;
		/// <summary>
		/// At 50 experience per second, an engineer reaches the 150 per-battle cap for engineering
		/// after 3 seconds.
		/// </summary>
		public const float 		ENGINEER_EXP_GAIN_PER_SECOND = 50.0f;
		
		//**********************************************************************
		// Ship and Models
		//**********************************************************************
		public const int 		SHIP_ATTRIBUTE_MIN_HULL		= 20;
		public const int 		SHIP_ATTRIBUTE_MAX_HULL		= 100;
		
		public const int 		SHIP_ATTRIBUTE_MIN_SHIELD	= 20;
		public const int 		SHIP_ATTRIBUTE_MAX_SHIELD	= 100;
		
		public const int 		SHIP_ATTRIBUTE_MIN_ACCURACY	= 20;
		public const int		SHIP_ATTRIBUTE_MAX_ACCOURACY	= 100;
		
		public const int 		SHIP_ATTRIBUTE_MIN_EVASION	= 20;
		public const int 		SHIP_ATTRIBUTE_MAX_EVASION	= 100;
		
		public const int 		SHIP_ATTRIBUTE_MIN_MISSILES	= 20;
		public const int 		SHIP_ATTRIBUTE_MAX_MISSILES	= 200;
		
		public const int 		SHIP_ATTRIBUTE_MIN_CREWS	= 2;
		public const int 		SHIP_ATTRIBUTE_MAX_CREWS	= 6;
		
		public const int 		SHIP_ATTRIBUTE_MIN_FUEL		= 20;
		public const int 		SHIP_ATTRIBUTE_MAX_FUEL		= 100;
		
		/// <summary>
		/// The ship, module and crew rates are each 0.2. For example, something worth 1000 gold
		/// redeems for 200.
		/// </summary>
		public const float 		SHIP_SELLING_PRICE_RATE     = 0.2f;
		public const float		DEFAULT_MODULE_ITEM_REDEMPTION_RATE = 0.2f;
		public const float		DEFAULT_CREW_REDEMPTION_RATE  = 0.2f;
		
		/// <summary>
		/// Faction codes run from 1 to 4. There is no zero faction.
		/// </summary>
		public const byte 		SHIP_FACTION_REBEL          = 1;
		public const byte 		SHIP_FACTION_PIRATE         = 2;
		public const byte 		SHIP_FACTION_WOLF           = 3;
		public const byte 		SHIP_FACTION_PANTHERA       = 4;
		
		/// <summary>
		/// A fraction of full hull. A ship with 100 hull is below it at 29 and not at 30.
		/// </summary>
		public const float 		SHIP_START_WARNING_WHEN_SHIP_HP_BELOW = 0.3f;
		
		//**********************************************************************
		// Mission/ Quest / Evolution
		//**********************************************************************  
		public const float		CHANCE_TO_PLAY_RANDOM_ON_VISITED_BEACON = 0.5f;
		public const string	 	HASH_TAG = "#PantheraFrontier";
		
		public const int		RANDOM_QUEST_EXPIRE_HOUR = 24;
		/// <summary>
		/// Expiry hours range from 12 to 24, and the upper bound equals RANDOM_QUEST_EXPIRE_HOUR.
		/// </summary>
		public const int		DAILY_QUEST_EXPIRE_HOURS_MIN = 12;
		public const int		DAILY_QUEST_EXPIRE_HOURS_MAX = 24;
		
		public const int		DAILY_QUEST_LIMIT_NUMBER = 1;
		/// <summary>
		/// The three tiers at 4 each add up to 12 per day.
		/// </summary>
		public const int		DAILY_QUEST_TIER_1_PER_DAY = 4;
		public const int		DAILY_QUEST_TIER_2_PER_DAY = 4;
		public const int		DAILY_QUEST_TIER_3_PER_DAY = 4;
		
		public const string		DEFAULT_QUEST = "peaceful";
		
		public const int		MYSTERIOUS_QUEST_REMOTE_USE = 0;
		public const int		MYSTERIOUS_QUEST_BOT_USE = 3;
		
		//**********************************************************************
		// Game Over / Penalty
		//**********************************************************************
		public const float 		PENALTY_REDUCE_PLAYER_GOLD_IN_PERCENT = 10;
		public const int		PENALTY_REDUCE_PLAYER_GOLD_MAX = 10000;
		public const float 		PENALTY_REDUCE_EACH_CREW_EXP_IN_PERCENT = 1;
		
		public const int		PENALTY_GEM_IGNORE_GAMEOVER_PENALTY = 10;
		
		/// <summary>
		/// At the bank rate of 200 gold per gem, 10 gems equal 2000 gold, the same as the gold
		/// price on the next line.
		/// </summary>
		public const int		REVIVE_CREW_PRICE_IN_GEM_UNIT = 10;
		public const int		REVIVE_CREW_PRICE_IN_GOLD_UNIT = 2000;
		
		//**********************************************************************
		// UI
		//**********************************************************************
		
		public const bool 		FORCE_UIROOT_SCALE_TYPE_AS_CONSTRAIN = false;
		
		//**********************************************************************
		// Adventure Book
		//**********************************************************************
		public const int		ADVENTUREBOOK_REWARD_TYPE_NONE = 0;
		public const int		ADVENTUREBOOK_REWARD_TYPE_GOLD = 1;
		public const int		ADVENTUREBOOK_REWARD_TYPE_GEM = 2;
		public const int		ADVENTUREBOOK_REWARD_TYPE_MODULE = 3;
		public const int		ADVENTUREBOOK_REWARD_TYPE_BLUEPRINT = 4;
		public const int		ADVENTUREBOOK_REWARD_TYPE_SHIP = 5;
		
		//**********************************************************************
		// Daily Quest / Special Random
		//**********************************************************************
		
		public const bool		GIVE_SPECIAL_GEMS_AS_REWARDS_FOR_DAILY_QUEST = false;
		
		/// <summary>
		/// A per-day count. At 5, a sixth request on the same day exceeds it.
		/// </summary>
		public const int		NUMBER_OF_RANDOM_REMOTE_TEAM_DOWNLOAD_PER_DAY = 5;
		
		//**********************************************************************
		// Scheduled Local Notification / Maintenance
		//**********************************************************************
		public const bool		IS_ALLOW_SCHEDULE_NOTIFICATION_FOR_MAINTENANCE  = true;
		
		//**********************************************************************
		// Scheduled Local Notification / Recall to Comeback
		//**********************************************************************
		public const int		RECALL_TO_COMEBACK_INTERVALS_IN_DAYS = 30;
		/// <summary>
		/// Text shown to players, paired with the 30-day interval above.
		/// </summary>
		public const string		RECALL_TO_COMEBACK_MESSAGE = "Commander, Your ship is in danger !!";
		public const bool		IS_ALLOW_SCHEDULE_NOTIFICATION_FOR_RECALL_TO_COMEBACK = true;
		
		//**********************************************************************
		// Gachapon Machine
		//**********************************************************************
		public const int		GAJAPONG_GEMS_PER_DRAW = 250;
		
		public const int		GAJAPONG_10CALL_MODULE = 11;
		public const int		GAJAPONG_10CALL_WEAPON = 11;
		public const int		GAJAPONG_10CALL_CREW = 11;
		
		/// <summary>
		/// Draw types are zero-based from 0 to 2, so they can index a three-element array.
		/// </summary>
		public const int		GAJAPONG_TYPE_CREW = 0;
		public const int		GAJAPONG_TYPE_WEAPON = 1;
		public const int		GAJAPONG_TYPE_MODULE = 2;
		
		/// <summary>
		/// Static fields, not const: the array reference and its elements can be changed at
		/// runtime, and the change is seen everywhere. Index i here matches index i in
		/// UNIVERSE_SECTOR_DESCRIPTIONS, and both have three entries, so index 3 or above throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static string[] UNIVERSE_SECTOR_NAMES = new string[] {"Panthera Federation", "Pirate Paradise", "Wolf Empire"};
		
		public static string[] UNIVERSE_SECTOR_DESCRIPTIONS = new string[] {
			"Home to the Panthera Federation, the Panthera Sector is an area of peace and harmony where many diverse cultures integrate.",
			"A paradise for those seeking riches and adventure, this sector is littered with untouched resources from gemstones to rare metals.",
			"The central of Wolf Empire, the region is subdivided into 4 discrete territories. This sector is crowded with strong wolf enemies."
		};
		
		/// <summary>
		/// Holds one-based sector numbers 1 to 3. Subtract one before indexing the three-element
		/// name and description arrays.
		/// </summary>
		public static int[] UNLOCK_SECTORS = new int[] { 1, 2, 3 };
		
		/// <summary>
		/// Five sectors in total, while the name and description arrays above hold only three
		/// entries. Sectors 4 and 5 therefore have no entry in them.
		/// </summary>
		public const int		NUMBER_OF_TOTAL_SECTORS = 5;
		
		//**********************************************************************
		// Universe/ Galaxy / Mini-map / Planet map / Player Progress
		//**********************************************************************
		public const float		PLAYER_PROGRESS_WHEN_ENEMY_1_3_WAS_DEFEATED = 3;
		public const float		PLAYER_PROGRESS_WHEN_FINISH_PHANTOM_SHIP = 5f;
		public const float		PLAYER_PROGRESS_WHEN_FINISH_HANGAR_TUTORIAL = 5.25f;
		public const float		PLAYER_PROGRESS_WHEN_ENEMY_1_9_WAS_DEFEATED = 9f;
		public const float		PLAYER_PROGRESS_WHEN_ENEMY_1_10_WAS_DEFEATED = 10f;
		
		//**********************************************************************
		// Hint messages
		//**********************************************************************
		public static string[]  HINTS_TEXT = new string[] {
			"Tips: Your Daily Missions in the Adventure Book will reset every day at midnight.",
			"Tips: Use the Cloak Module to dodge an enemy's Beam Attack.",
			"Tips: Bomb attacks are very effective at wiping out enemy crew.",
			"Tips: Shop Stations restock inventory every 4 hours.",
			"Tips: If things get too dicey in combat, you can warp out of a battle!",
			"Tips: Radar Modules increase weapon accuracy significantly when operated.",
			"Tips: Training Modules boost your crew members' earned experience.",
			"Tips: The Foundry Module refills your missiles after each fight.",
			"Tips: You can trade Gold for Catmium in the Catmium Menu.",
			"Tips: Your ship's Hull and Missiles are automatically restored at the Hangar.",
			"Tips: Always visit the Hangar and prepare before taking on an important battle!",
			"Tips: Ice Weapons and Gas Weapons don't damage enemy Module Rooms.",
		};
		
		//**********************************************************************
		// Server Connection
		//**********************************************************************
		public static int		INTERNET_VERIFIT_MAXIMUM_RETRY_TIME = 2;
		
		
		public static string	BOOTSTRAP_MISSION_NAME = "__Bootstrap__";
		
		public static string	DEFAULT_CACHE_REMOTE_TEAM_NAME_IF_NAME_IS_EMPTY = "Mysterious Ship";
		
		/// <summary>
		/// A static bool that can be switched at runtime, unlike the const flags above.
		/// </summary>
		public static bool		VERBOSE_DATABASE_SYNC = false;
		
		public static string	OBSOLETE_FEATURE_SINCE_V_1_6 = "Not support since version 1.6.0";
		
		//**********************************************************************
		// Layer Index
		//**********************************************************************
		public const int LAYER_DEFAULT			= 0;
		public const int LAYER_IGNORE			= 10;
		public const int LAYER_DRAGGING			= 11;

		/// <summary>
		/// Enhancement kinds run from 1 to 3.
		/// </summary>
		public const byte		HANGAR_ENHANCEKIND_CREW_SLOTS = 1;
		public const byte		HANGAR_ENHANCEKIND_SHIP_SLOTS = 2;
		public const byte		HANGAR_ENHANCEKIND_CARGO_SLOTS = 3;
		
		public const float WEAPON_ICON_SCALE_RATIO		= 0.6f;
		
		/// <summary>
		/// 0x1F sets the low five bits, which covers layers 0 to 4.
		/// </summary>
		public const int MASK_LAYER_ITEM_SPRITE_PARTICLE = 0x0000001F;
		
		public const int LAYER_STARMAP			= 12;
		
		// Maximum number of crew to display.
		public const int MAX_CREW_SLOT_MANAMENT = 8;
		
		public const int ANTI_CHEAT_GEM_CHANGE_LIMIT = 1000;
		
		/// <summary>
		/// Marker kinds run from 0 to 5.
		/// </summary>
		public const int		BEACON_MARKER_NORMAL		= 0;
		public const int		BEACON_MARKER_ELITE			= 1;
		public const int		BEACON_MARKER_BOSS			= 2;
		public const int		BEACON_MARKER_BOUNTY		= 3;
		public const int		BEACON_MARKER_SIDEQUEST		= 4;
		public const int		BEACON_MARKER_DISTRESS		= 5;
		
		public const string		TERMS_OF_SERVICE_URL = @"http://weltedor.example/terms.html";
		/// <summary>
		/// Contains the 62 letters and digits plus 16 symbols, 78 characters in all. A name passes
		/// a check against this set only if every character appears in it.
		/// </summary>
		public const string		CHARACTER_NAME_SUPPORT_CHARACTERS = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.-_[]{}()<>#$%&*";
		/// <summary>
		/// Letters and digits only, 62 characters in all, so none of the symbols allowed in names
		/// are accepted here.
		/// </summary>
		public const string		RESTORE_ID_SUPPORT_CHARACTERS = @"abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		
		/// <summary>
		/// Static, so it is called as Settings.IsPaidApp() without an instance.
		/// </summary>
		public static bool IsPaidApp()
		{
			// The result is fixed, so every caller gets true and any false branch at a call site
			// is never taken.
			return true;
		}
	}
}
