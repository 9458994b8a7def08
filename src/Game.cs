using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using BellaRo;
using BellaRo.Entity;
using BellaRo.Entity.AdventureBook;
using BellaRo.Entity.Online;
using BellaRo.Entity.SideQuest;

/// <summary>
/// The game's engine, kept across scenes: it owns the player profile, the remote user, the
/// player's and the enemy's team, the galaxy tokens and the registries of agents, ships, crews and
/// bullets. Its Update drives every registered agent and, in the battle scene, the managers.
/// Reached through Current, which the first instance sets in Awake.
/// </summary>
public class Game : MonoBehaviour
{
	public const string PLAYER_PREFS_NAME = Settings.PLAYER_PROFILE_DEFAULT_FILENAME;

	// Neither file name is in the code; they follow the per-galaxy BeaconBookmarks_<s>_<g>.dat of
	// Galaxy, and the screenshot goes to the save root.
	private const string ENEMY_TOKENS_FILENAME_FORMAT = "EnemyTokens_{0}_{1}.dat";
	private const string REMOTE_USER_TOKENS_FILENAME_FORMAT = "RemoteUserTokens_{0}_{1}.dat";
	private const string SCREENSHOT_FILENAME = "screenshot.png";

	public static Game Current { get; private set; }

	#region State

	public PlayerProfile CurrentPlayerProfile { get; private set; }
	public RemoteUser CurrentRemoteUser { get; private set; }
	public Team Team { get; private set; }
	public Team EnemyTeam { get; private set; }
	public GalaxyToken PlayerToken { get; private set; }
	public List<GalaxyToken> Tokens { get; private set; }

	public KeyList<int, Agent> Agents { get; private set; }
	public KeyList<int, Bullet> Bullets { get; private set; }
	public KeyList<int, Ship> Ships { get; private set; }
	public KeyList<int, Crew> Crews { get; private set; }

	public bool IsAllowSaveData { get; set; }
	public bool IsPaused { get; private set; }

	public bool IsShipEvaluatorInProgress
	{
		get { return mShipEvaluator != null && mShipEvaluator.IsInProgress; }
	}

	/// <summary>
	/// Explosions, crosshairs and damage numbers are skipped while the ship evaluator simulates.
	/// </summary>
	public bool IsAllowDisplayEffect
	{
		get { return !IsShipEvaluatorInProgress; }
	}

	private int mLastUniqueId;

	private Action<Block> mOnBlockSelected;
	private Action mOnBlockSelectCancel;

	private ShipEvaluator mShipEvaluator;
	private float mCachedPlayerTeamLevel;
	private bool mIsCachePlayerTeamLevelOutdate = true;

	private Dictionary<int, RandomShipTable> mRandomShipTables = new Dictionary<int, RandomShipTable>();

	// The galaxy whose tokens each kind currently holds, so they are written back to its files.
	private int mEnemyTokensSector;
	private int mEnemyTokensGalaxy;
	private int mRemoteUserTokensSector;
	private int mRemoteUserTokensGalaxy;

	#endregion

	#region Unity

	void Awake()
	{
		if (Current != null && Current != this)
		{
			Destroy(gameObject);
			return;
		}

		Current = this;
		DontDestroyOnLoad(gameObject);

		Agents = new KeyList<int, Agent>();
		Bullets = new KeyList<int, Bullet>();
		Ships = new KeyList<int, Ship>();
		Crews = new KeyList<int, Crew>();
		Tokens = new List<GalaxyToken>();
		IsAllowSaveData = true;

		// The options are kept in the prefs (LoadData copies them onto the profile); the audio ones
		// are read from them by AudioController.
		InputWrapper.IsVibrateEnabled = PlayerPrefsWrapper.EnableVibration;

		Initialize();
	}

	void Update()
	{
		float deltaTime = Time.deltaTime;

		if (!IsPaused)
		{
			// Backwards, so agents removed during an update do not shift the unvisited ones.
			for (int i = Agents.Count - 1; i >= 0; i--)
			{
				if (i >= Agents.Count)
				{
					continue;
				}

				Agent agent = Agents.ElementAt(i);
				// An agent whose object went with its scene leaves the registry.
				if (agent == null)
				{
					agent.Registered = false;
					Agents.Remove(agent.Id);
					Ships.Remove(agent.Id);
					Crews.Remove(agent.Id);
					Bullets.Remove(agent.Id);
					continue;
				}
				agent.OnUpdate(deltaTime);
			}

			Team.OnUpdate(deltaTime);
			EnemyTeam.OnUpdate(deltaTime);
		}

		// The managers work on the battle scene's objects, so they run only while it is loaded.
		if (Battle.Current != null)
		{
			MissionManager.Current.Update(deltaTime);
			MaintenanceManager.Current.Update(deltaTime);
			UserStatRecorder.Instance.Update(deltaTime);
			AdventureBookManager.Instance.Update(deltaTime);
			// The mysterious ships' refresh reloads the galaxy from its saved bookmarks, so it runs before a distress signal adds one.
			MysteriousQuestManager.Instance.Update(deltaTime);
			DistressMissionManager.Instance.Update(deltaTime);
		}
	}

	#endregion

	#region Start-up, load and save

	/// <summary>
	/// Resets the game state: a new profile, both teams emptied (their agents destroyed), no
	/// galaxy tokens, no running mission and none of the star map's bookmarks. LoadData follows.
	/// </summary>
	public void Initialize()
	{
		CurrentPlayerProfile = new PlayerProfile();

		if (Team == null)
		{
			Team = new Team();
			EnemyTeam = new Team();
			Team.EnemyTeam = EnemyTeam;
			EnemyTeam.EnemyTeam = Team;
			EnemyTeam.Direction = Settings.DIRECTION_LEFT;
		}
		else
		{
			Team.ResetData();
			EnemyTeam.ResetData();
		}

		PlayerToken = new GalaxyToken(Settings.TOKEN_TYPE_PLAYER);
		Tokens.Clear();
		mEnemyTokensSector = 0;
		mRemoteUserTokensSector = 0;

		MissionManager.Current.Reset();

		// The star map's galaxy goes with the game too: its bookmarks are dropped and its travel
		// history read again from the save (none after a reset), so that no save writes the old
		// game's into the next one.
		if (GalaxyController.Current != null && GalaxyController.Current.Galaxy != null)
		{
			GalaxyController.Current.Galaxy.ClearBookmark();
			GalaxyController.Current.Galaxy.LoadTravelHistoryData();
		}

		mIsCachePlayerTeamLevelOutdate = true;
		IsPaused = false;
	}

	/// <summary>
	/// Makes the last played user (or the anonymous one) current and makes sure its save folder
	/// exists.
	/// </summary>
	public void LoadLastPlayedRemoteUser()
	{
		string username = PlayerPrefsWrapper.LastPlayedUsername;
		RemoteUser user = RemoteUser.GetCurrentLoggedInUser();
		if (user == null || string.IsNullOrEmpty(username) || user.Username != username)
		{
			// The guest, or a user known only from its local cache, read below.
			user = RemoteUser.CreateAnonymousUser();
			if (!string.IsNullOrEmpty(username))
			{
				user.Username = username;
			}
		}

		FileManager.CheckAndInitialData();
		FileManager.CreateBlankUserDataForRemoteUserIfNotExist(user);

		if (File.Exists(Path.Combine(FileManager.GetUserDataFolder(user), "cached_remote_user.dat")))
		{
			user.LoadFromLocalUserData();
		}

		CurrentRemoteUser = user;
	}

	public void ReloadCurrentRemoteUserWithParseAuthenUser()
	{
		CurrentRemoteUser = RemoteUser.GetCurrentLoggedInUser();
	}

	/// <summary>
	/// Loads the current user's save: the profile (a fresh one when there is none yet), the
	/// hangar and its flown team, the managers' files and the tokens of the profile's galaxy.
	/// Exceptions are let out, so the caller can report a broken save.
	/// </summary>
	public void LoadData()
	{
		FileManager.CheckAndInitialData();
		FileManager.CreateBlankUserDataForRemoteUserIfNotExist(CurrentRemoteUser);
		string userDataFolder = FileManager.GetUserDataFolder(CurrentRemoteUser);

		PlayerProfile profile = new PlayerProfile();
		string profileFileName = Path.Combine(userDataFolder, PLAYER_PREFS_NAME);
		if (File.Exists(profileFileName))
		{
			using (BinaryReader reader = new BinaryReader(File.Open(profileFileName, FileMode.Open)))
			{
				int version = reader.ReadInt32();
				profile.RestoreData(reader, version);
			}
		}
		// The options set since the title are in the prefs; the profile carries them over a reset,
		// whose DeleteAll wipes the prefs, and SaveData puts them back.
		profile.IsMuteBGM = PlayerPrefsWrapper.MuteBMG;
		profile.IsMuteSoundEffect = PlayerPrefsWrapper.MuteSFX;
		profile.IsEnablePhoneVibrate = PlayerPrefsWrapper.EnableVibration;
		CurrentPlayerProfile = profile;

		// The flown team is the hangar's first, as the battle scene flies it; a scene loaded after
		// Initialize (the game over) finds it here.
		Hangar.Current.Load();
		Hangar.Current.LoadTeam(Team, Hangar.Current.GetTeamGuids(0));
		MaintenanceManager.Current.DoMigrationIfNeed();
		MaintenanceManager.Current.Load();
		UserStatRecorder.Instance.Load();
		UserStatRecorder.Instance.StartRecordPlayTime();
		AdventureBookManager.Instance.Initialize();
		AdventureBookManager.Instance.Load();
		SideQuestManager.Initialize();
		SideQuestManager.Load();
		DistressMissionManager.Instance.Load();
		MysteriousQuestManager.Instance.Load();
		ArenaManager.Instance.Load();
		BeaconShop.LoadCentralRestockTime();

		PlayerToken.Sector = profile.Sector;
		PlayerToken.Galaxy = profile.Galaxy;
		PlayerToken.MoveTo(profile.CurrentBeacon);
		ReadGalaxyTokens(Settings.TOKEN_TYPE_ENEMY, profile.Sector, profile.Galaxy);
		ReadGalaxyTokens(Settings.TOKEN_TYPE_REMOTE_USER, profile.Sector, profile.Galaxy);

		mIsCachePlayerTeamLevelOutdate = true;
	}

	/// <summary>
	/// Saves everything the player has: the profile's options back into the prefs, profile, remote
	/// user, flown team, hangar, quests, managers, the current galaxy's bookmarks and travel
	/// history, and the galaxy tokens. Does nothing while saving is not allowed.
	/// </summary>
	public void SaveData()
	{
		if (!IsAllowSaveData)
		{
			return;
		}

		SetBGMOption(!CurrentPlayerProfile.IsMuteBGM);
		SetSoundEffectOption(!CurrentPlayerProfile.IsMuteSoundEffect);
		SetVibrationOption(CurrentPlayerProfile.IsEnablePhoneVibrate);
		SavePlayerProfile();
		CurrentRemoteUser.SaveToLocalUserData();

		if (Team.Ship != null && Team.ReferenceGuid != Guid.Empty)
		{
			Hangar.Current.SaveTeam(Team, Team.ReferenceGuid);
		}
		Hangar.Current.Save();

		MissionManager.Current.SaveQuests();
		MaintenanceManager.Current.Save();
		UserStatRecorder.Instance.Save();
		AdventureBookManager.Instance.Save();
		SideQuestManager.Save();
		DistressMissionManager.Instance.Save();
		MysteriousQuestManager.Instance.Save();
		ArenaManager.Instance.Save();

		if (GalaxyController.Current != null && GalaxyController.Current.Galaxy != null)
		{
			GalaxyController.Current.Galaxy.SaveBookmarks();
			GalaxyController.Current.Galaxy.SaveTravelHistoryData();
		}

		WriteGalaxyTokens(Settings.TOKEN_TYPE_ENEMY, mEnemyTokensSector, mEnemyTokensGalaxy);
		WriteGalaxyTokens(Settings.TOKEN_TYPE_REMOTE_USER, mRemoteUserTokensSector, mRemoteUserTokensGalaxy);
	}

	public void SavePlayerProfile()
	{
		SavePlayerProfile(PLAYER_PREFS_NAME);
	}

	/// <summary>
	/// Writes the save version, then the profile, into the current user's folder.
	/// </summary>
	public void SavePlayerProfile(string fileName)
	{
		string path = Path.Combine(FileManager.GetUserDataFolder(CurrentRemoteUser), fileName);
		using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
		{
			writer.Write(Settings.SAVE_VERSION);
			CurrentPlayerProfile.WriteData(writer);
		}
	}

	/// <summary>
	/// No device identity is stored anywhere in the code; the machine's name is the nearest one the
	/// runtime gives.
	/// </summary>
	public static string GetBackupDeviceID()
	{
		return Environment.MachineName;
	}

	#endregion

	#region Agents

	public void Pause()
	{
		IsPaused = true;
	}

	public void Resume()
	{
		IsPaused = false;
	}

	/// <summary>
	/// Registers the agent: OnRegister gives it its id, then it joins Agents and is updated every
	/// frame. An agent already registered is left as it is.
	/// </summary>
	public void AddAgent(Agent agent)
	{
		if (agent.Registered)
		{
			return;
		}

		agent.OnRegister();
		if (agent.Id == 0)
		{
			agent.Id = GetUniqueId(Settings.FAMILY_OTHER);
		}
		Agents.Add(agent.Id, agent);
		agent.Registered = true;
	}

	/// <summary>
	/// Unregisters the agent, takes a crew off its team and destroys the agent's object at the end
	/// of the frame. Safe while Update walks the agents, and for agents never registered.
	/// </summary>
	public void RemoveAgent(Agent agent)
	{
		if (agent.Registered)
		{
			agent.OnUnregister();
			Agents.Remove(agent.Id);
			agent.Registered = false;
		}

		Crew crew = agent as Crew;
		if (crew != null && crew.Team != null)
		{
			crew.Team.RemoveOnBoardCrew(crew);
		}

		if (agent != null)
		{
			Destroy(agent.gameObject);
		}
	}

	/// <summary>
	/// family * GLOBAL_ID_SCALE plus a running number from 1 to GLOBAL_ID_SCALE - 1, so the result
	/// is never 0.
	/// </summary>
	public int GetUniqueId(int family)
	{
		mLastUniqueId = mLastUniqueId % (Settings.GLOBAL_ID_SCALE - 1) + 1;
		return family * Settings.GLOBAL_ID_SCALE + mLastUniqueId;
	}

	/// <summary>
	/// A ship object, not registered; the caller restores it (Ship.RestoreData) and registers it.
	/// The prefab path is not in the code; it sits beside the other Prefab/Entity prefabs.
	/// </summary>
	public Ship CreateShip(Vector3 position, Quaternion rotation)
	{
		GameObject prefab = Resources.Load("Prefab/Entity/Ship") as GameObject;
		GameObject shipObject = Instantiate(prefab, position, rotation) as GameObject;
		return shipObject.GetComponent<Ship>();
	}

	/// <summary>
	/// A crew object of the given character type (the style without its palette), not registered.
	/// The per-type prefab path is not in the code; it is named after the CharacterType.
	/// </summary>
	public Crew CreateCrew(byte style, Vector3 position, Quaternion rotation)
	{
		GameObject prefab = Resources.Load("Prefab/Crew/" + ((CharacterType)style).ToString()) as GameObject;
		GameObject crewObject = Instantiate(prefab, position, rotation) as GameObject;
		return crewObject.GetComponent<Crew>();
	}

	public Crew CreateCrewFromCrewData(CrewData data)
	{
		byte characterType = (byte)(data.Style % Enum.GetNames(typeof(CharacterType)).Length);
		Crew crew = CreateCrew(characterType, Vector3.zero, Quaternion.identity);
		crew.Data.CopyFrom(data);
		// Set again through the crew, which gives its sprite the style's palette.
		crew.Style = data.Style;
		return crew;
	}

	/// <summary>
	/// A crew built from the data, on board the team's ship on the first free block (placed as
	/// Team.ReviveUnconciousCrew places a crew) and registered. Null when the ship has no free
	/// block.
	/// </summary>
	public Crew CreateAndAddCrewFromCrewData(CrewData data, Team team)
	{
		Crew crew = CreateCrewFromCrewData(data);
		crew.Team = team;
		crew.transform.parent = team.Ship.transform;

		Block block = team.FindAvailableBlockForCrew();
		if (block == null)
		{
			RemoveAgent(crew);
			return null;
		}
		crew.Block = block;
		crew.transform.position = block.Position + new Vector3(0.5f, 0f, 0f);
		crew.clip.Facing = (team.Direction == Settings.DIRECTION_LEFT) ? Facing.Left : Facing.Right;

		team.AddOnBoardCrew(crew);
		AddAgent(crew);
		return crew;
	}

	#endregion

	#region Economy

	/// <summary>
	/// Takes the item out of the shop into the ship's cargo and pays its price in its currency.
	/// </summary>
	public void BuyItemFromBeaconShop(Ship ship, BeaconShop shop, Item item)
	{
		if (!shop.IssueItem(item))
		{
			return;
		}

		ship.Cargo.AddItem(item);
		if (item.Currency == Settings.PRICE_UNIT_GEM)
		{
			CurrentPlayerProfile.PayGem(item.GetPriceInGemUnit());
		}
		else
		{
			CurrentPlayerProfile.PayGold(item.Price);
		}
	}

	public void SellItem(Ship ship, Item item)
	{
		if (ship.Cargo.RemoveItem(item))
		{
			CurrentPlayerProfile.EarnGold(item.RedemptionPrice);
		}
	}

	public void SellItemFromCargo(Item item)
	{
		if (Hangar.Current.Cargo.RemoveItem(item))
		{
			CurrentPlayerProfile.EarnGold(item.RedemptionPrice);
		}
	}

	/// <summary>
	/// Takes the crew holding this data off the ship and pays its redemption price, as the hangar
	/// sale does.
	/// </summary>
	public void SellCrew(Ship ship, CrewData crewData)
	{
		List<Crew> crews = ship.Team.CrewsOnBoard;
		for (int i = crews.Count - 1; i >= 0; i--)
		{
			Crew crew = crews[i];
			if (crew.Data == crewData)
			{
				ship.Team.RemoveOnBoardCrew(crew);
				RemoveAgent(crew);
				break;
			}
		}

		CurrentPlayerProfile.EarnGold(crewData.RedemptionPrice);
	}

	/// <summary>
	/// Pays the price the hangar shows for the ship; the caller removes the team from the hangar.
	/// </summary>
	public void SellTeam(Team team)
	{
		CurrentPlayerProfile.EarnGold(team.Ship.GetSellingPriceInGoldUnit(true, true));
	}

	/// <summary>
	/// Pays the ship's price in its unit, adds the team to the hangar and saves.
	/// </summary>
	public void BuyNewTeam(Team team)
	{
		if (team.Ship.PriceUnit == Settings.PRICE_UNIT_GEM)
		{
			CurrentPlayerProfile.PayGem(team.Ship.Price);
		}
		else
		{
			CurrentPlayerProfile.PayGold(team.Ship.Price);
		}

		Hangar.Current.AddNewTeam(team);
		Hangar.Current.Save();
		UserStatRecorder.Instance.ReportShipBought();
		SaveData();
	}

	/// <summary>
	/// The hangar's free repair: an instant maintenance job for the flown team, finished at once.
	/// </summary>
	public void RepairCurrentShip(bool isRepairHull, bool isRefillMissile)
	{
		if ((!isRepairHull && !isRefillMissile) || Team.Ship == null)
		{
			return;
		}

		Hangar.Current.SaveTeam(Team, Team.ReferenceGuid);
		TeamMaintenanceJob job = MaintenanceManager.Current.CreateNewTeamMaintenanceJob(Team.ReferenceGuid, false, isRepairHull, isRefillMissile, 0, 0);
		if (job != null)
		{
			MaintenanceManager.Current.FinishAndDequeueJob(job, false);
		}
	}

	#endregion

	#region Galaxy tokens

	public GalaxyEnemyTokenController AddEnemyToken(string questName, int sector, int galaxy, Beacon beacon)
	{
		GalaxyEnemyToken token = new GalaxyEnemyToken(questName);
		token.Sector = sector;
		token.Galaxy = galaxy;
		token.MoveTo(beacon);
		Tokens.Add(token);
		return GalaxyController.Current.CreateEnemyTokenController(token);
	}

	public void RemoveEnemyToken(GalaxyEnemyToken token)
	{
		Tokens.Remove(token);
		token.ManageOnRemoved();
	}

	/// <summary>
	/// The token leaves its beacon for the nearest free beacon one jump away (the player's move
	/// radius, or 100 without a star map, as COMMAND_ADD_ENEMY_TOKEN measures it).
	/// </summary>
	public void SetOutEnemyToken(GalaxyEnemyToken token)
	{
		float distance = 100f;
		if (StarMapController.Instance != null)
		{
			distance = StarMapController.Instance.PlayerToken.MoveRadius;
		}

		Beacon? beacon = GalaxyController.Current.Galaxy.FindNearestFreeBeacon(token.Beacon, distance, true);
		if (beacon.HasValue)
		{
			token.MoveTo(beacon.Value);
			token.ResetPointToCurrentBeacon(true);
		}
	}

	/// <summary>
	/// Every enemy token that stays on the player's beacon and may move sets out.
	/// </summary>
	public void SetOutAllEnemyTokens()
	{
		for (int i = 0; i < Tokens.Count; i++)
		{
			GalaxyEnemyToken token = Tokens[i] as GalaxyEnemyToken;
			if (token != null && token.IsAllowToMove && token.Beacon == PlayerToken.Beacon)
			{
				SetOutEnemyToken(token);
			}
		}
	}

	public bool IsEnemyTokenStayOnBeacon(Beacon beacon)
	{
		for (int i = 0; i < Tokens.Count; i++)
		{
			if (Tokens[i].TokenType == Settings.TOKEN_TYPE_ENEMY && Tokens[i].Beacon == beacon)
			{
				return true;
			}
		}
		return false;
	}

	public void AddGalaxyRemoteUserToken(RemoteTeam remoteTeam, Guid questGuid, string questName, int sector, int galaxy, Beacon beacon)
	{
		GalaxyRemoteUserToken token = new GalaxyRemoteUserToken(remoteTeam, questGuid, questName);
		token.Sector = sector;
		token.Galaxy = galaxy;
		token.MoveTo(beacon);
		Tokens.Add(token);
	}

	public void RemoveRemotePlayerToken(GalaxyRemoteUserToken token)
	{
		Tokens.Remove(token);
		token.ManageOnRemove();
	}

	/// <summary>
	/// Writes the enemy tokens back to their galaxy's file, then holds the given galaxy's ones.
	/// </summary>
	public void LoadGalaxyEnemyTokens(int sector, int galaxy)
	{
		if (IsAllowSaveData)
		{
			WriteGalaxyTokens(Settings.TOKEN_TYPE_ENEMY, mEnemyTokensSector, mEnemyTokensGalaxy);
		}
		ReadGalaxyTokens(Settings.TOKEN_TYPE_ENEMY, sector, galaxy);
	}

	public void LoadGalaxyRemoteUserTokens(int sector, int galaxy)
	{
		if (IsAllowSaveData)
		{
			WriteGalaxyTokens(Settings.TOKEN_TYPE_REMOTE_USER, mRemoteUserTokensSector, mRemoteUserTokensGalaxy);
		}
		ReadGalaxyTokens(Settings.TOKEN_TYPE_REMOTE_USER, sector, galaxy);
	}

	private string GetGalaxyTokensFileName(byte tokenType, int sector, int galaxy)
	{
		string format = (tokenType == Settings.TOKEN_TYPE_ENEMY) ? ENEMY_TOKENS_FILENAME_FORMAT : REMOTE_USER_TOKENS_FILENAME_FORMAT;
		return Path.Combine(FileManager.GetUserDataFolder(CurrentRemoteUser), string.Format(format, sector, galaxy));
	}

	/// <summary>
	/// File layout: save version, count, then each token's WriteData. Sector 0 means no galaxy's
	/// tokens are held yet.
	/// </summary>
	private void WriteGalaxyTokens(byte tokenType, int sector, int galaxy)
	{
		if (sector == 0)
		{
			return;
		}

		List<GalaxyToken> tokens = Tokens.FindAll(t => t.TokenType == tokenType);
		using (BinaryWriter writer = new BinaryWriter(File.Open(GetGalaxyTokensFileName(tokenType, sector, galaxy), FileMode.Create)))
		{
			writer.Write(Settings.SAVE_VERSION);
			writer.Write(tokens.Count);
			for (int i = 0; i < tokens.Count; i++)
			{
				if (tokenType == Settings.TOKEN_TYPE_ENEMY)
				{
					(tokens[i] as GalaxyEnemyToken).WriteData(writer);
				}
				else
				{
					(tokens[i] as GalaxyRemoteUserToken).WriteData(writer);
				}
			}
		}
	}

	/// <summary>
	/// Replaces the held tokens of this kind with the galaxy's saved ones (none when it has no
	/// file). Their map controllers are rebuilt by GalaxyController.SyncAllGalaxyTokenControllers.
	/// </summary>
	private void ReadGalaxyTokens(byte tokenType, int sector, int galaxy)
	{
		Tokens.RemoveAll(t => t.TokenType == tokenType);
		if (tokenType == Settings.TOKEN_TYPE_ENEMY)
		{
			mEnemyTokensSector = sector;
			mEnemyTokensGalaxy = galaxy;
		}
		else
		{
			mRemoteUserTokensSector = sector;
			mRemoteUserTokensGalaxy = galaxy;
		}

		string fileName = GetGalaxyTokensFileName(tokenType, sector, galaxy);
		if (!File.Exists(fileName))
		{
			return;
		}

		using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open)))
		{
			int version = reader.ReadInt32();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				if (tokenType == Settings.TOKEN_TYPE_ENEMY)
				{
					GalaxyEnemyToken token = new GalaxyEnemyToken(string.Empty);
					token.RestoreData(reader, version);
					Tokens.Add(token);
				}
				else
				{
					GalaxyRemoteUserToken token = new GalaxyRemoteUserToken(null, Guid.Empty, string.Empty);
					token.RestoreData(reader, version);
					Tokens.Add(token);
				}
			}
		}
	}

	#endregion

	#region Block selection

	/// <summary>
	/// Puts the battle screen into block selection on the ship; the choice is reported through
	/// OnBlockSelected or OnBlockSelectCancel.
	/// </summary>
	public void SelectShipBlock(Ship ship, Action<Block> onSelected, Action onCancel)
	{
		mOnBlockSelected = onSelected;
		mOnBlockSelectCancel = onCancel;
		if (Battle.Current != null)
		{
			Battle.Current.OnSelectShipBlock(ship);
		}
	}

	public void OnBlockSelected(Block block)
	{
		Action<Block> onSelected = mOnBlockSelected;
		mOnBlockSelected = null;
		mOnBlockSelectCancel = null;
		if (onSelected != null)
		{
			onSelected(block);
		}
	}

	public void OnBlockSelectCancel()
	{
		Action onCancel = mOnBlockSelectCancel;
		mOnBlockSelected = null;
		mOnBlockSelectCancel = null;
		if (onCancel != null)
		{
			onCancel();
		}
	}

	#endregion

	#region Others

	/// <summary>
	/// Loaded once per sector from the game data and kept.
	/// </summary>
	public RandomShipTable GetRandomShipTableForSector(int sector)
	{
		RandomShipTable table;
		if (!mRandomShipTables.TryGetValue(sector, out table))
		{
			table = new RandomShipTable();
			table.Load(FileManager.GetFullPathFileNameForRandomShipTable(sector));
			mRandomShipTables[sector] = table;
		}
		return table;
	}

	/// <summary>
	/// The player team's level as the ship evaluator last reported it; an outdated value is
	/// evaluated again first (the evaluator reports at once, before its first yield).
	/// </summary>
	public float AsyncGetPlayerTeamLevel()
	{
		if (mIsCachePlayerTeamLevelOutdate && !IsShipEvaluatorInProgress)
		{
			if (mShipEvaluator == null)
			{
				mShipEvaluator = new ShipEvaluator();
				mShipEvaluator.Initialize();
			}
			mIsCachePlayerTeamLevelOutdate = false;
			StartCoroutine(mShipEvaluator.BeginEvaluate(Team.ReferenceGuid.ToString(), string.Empty, level => mCachedPlayerTeamLevel = level));
		}
		return mCachedPlayerTeamLevel;
	}

	public void MarkCachePlayerTeamLevelOutdate()
	{
		mIsCachePlayerTeamLevelOutdate = true;
	}

	/// <summary>
	/// Captures the screen at the end of the frame and reports the image file's path.
	/// </summary>
	public void TakeScreenshotAsync(Action<string> onFinished)
	{
		StartCoroutine(TakeScreenshot(onFinished));
	}

	private IEnumerator TakeScreenshot(Action<string> onFinished)
	{
		string fileName = Path.Combine(FileManager.GetGameRootFolder(), SCREENSHOT_FILENAME);
		if (File.Exists(fileName))
		{
			File.Delete(fileName);
		}

		yield return new WaitForEndOfFrame();
		ScreenCapture.CaptureScreenshot(fileName);

		while (!File.Exists(fileName))
		{
			yield return null;
		}

		if (onFinished != null)
		{
			onFinished(fileName);
		}
	}

	/// <summary>
	/// Shows the rating dialog; rating or giving feedback marks the app as rated.
	/// </summary>
	public void ShowRateAppDialog()
	{
		TwoStepRatingDialogUI dialog = TwoStepRatingDialogUI.GetInstance();
		if (dialog == null)
		{
			return;
		}

		StartCoroutine(dialog.Show(result =>
		{
			if (result != TwoStepRatingDialogUI.DialogResultCancel)
			{
				PlayerPrefsWrapper.AlreadyRateApp = true;
				PlayerPrefsWrapper.Save();
			}
		}));
	}

	public void SetBGMOption(bool isOn)
	{
		AudioController.Instance.MuteBgm = !isOn;
		CurrentPlayerProfile.IsMuteBGM = !isOn;
	}

	public void SetSoundEffectOption(bool isOn)
	{
		AudioController.Instance.MuteSfx = !isOn;
		CurrentPlayerProfile.IsMuteSoundEffect = !isOn;
	}

	public void SetVibrationOption(bool isOn)
	{
		InputWrapper.IsVibrateEnabled = isOn;
		PlayerPrefsWrapper.EnableVibration = isOn;
		PlayerPrefsWrapper.Save();
		CurrentPlayerProfile.IsEnablePhoneVibrate = isOn;
	}

	// The thresholds are not in the code. The book opens with story progress 3 (enemy 1-3
	// defeated, where the first backup and the quest reset also start), and its four tabs with it.
	public bool IsAdventureBookAvailable()
	{
		return CurrentPlayerProfile.OverallProgress >= Settings.PLAYER_PROGRESS_WHEN_ENEMY_1_3_WAS_DEFEATED;
	}

	public bool IsAdventureBookDailyQuestAvailable()
	{
		return IsAdventureBookAvailable();
	}

	public bool IsAdventureBookTreasureAvailable()
	{
		return IsAdventureBookAvailable();
	}

	public bool IsAdventureBookLocationAvailable()
	{
		return IsAdventureBookAvailable();
	}

	public bool IsAdventureBookBountyAvailable()
	{
		return IsAdventureBookAvailable();
	}

	#endregion
}
