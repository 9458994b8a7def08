// The start: holds the build's scene list, loads scene 0 and runs frames, with the player's
// commands read from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
	// The persistent singletons (DontDestroyOnLoad) come with the title scene, the first that needs them, and with the
	// quest debugger's main scene, where a debug run starts and starts over.
	static readonly string[] Persistent = { "SceneManager", "AuthenticationManager", "ConfirmDialogUI", "ProgressDialogUI",
		"AudioController", "BgmPlayer", "Game", "GemBackupManager",
		"AdventureBookBackupManager", "ParseEntityInitializer", "ParsePushNotificationSetup", "XSystemInitializer",
		"XLogProcessor", "SpecialOfferAdsUI", "GachaponDetailUI" };

	// The sound players that the game finds with FindObjectOfType: every scene holds its own.
	static readonly string[] Audio = { "SystemAudio", "BellaRoMusicPlayer", "CommonAudio" };

	// The battle scene's root scripts; the quest debugger's play scene is a copy of it.
	static readonly string[] BattleScene = { "StarMapController", "Battle+Terminal", "BattleUI", "CameraSplit", "StarMapUI", "DialogUI",
		"MissionSceneController", "InGameMenuController", "GameResourceUIWidget", "TutorialController", "TutorialUI",
		"RewardPanelUI", "ActivityIndicatorUI", "JALRATOMaterialBox", "BackgroundController", "HintPointerController", "BattleNet",
		"TwoStepRatingDialogUI" };

	// The developer tools work on the game's persistent objects with the star map or with the battle scene.
	static readonly string[] OnStarMap = new[] { "StarMapController", "StarMapUI" }.Concat(Persistent).ToArray();
	static readonly string[] InBattle = BattleScene.Concat(Persistent).Concat(Audio).ToArray();

	// A developer tool's scene, named after it: the roots it works on, then the tool's object.
	static string[] Scene(string name, IEnumerable<string> roots, string tool = null)
	{
		return new[] { name }.Concat(roots).Append(tool ?? name).ToArray();
	}

	// Scene name, then its root scripts; "A+B" puts both scripts on one GameObject, "-A" starts hidden.
	// The title's dialogs are the objects its inspector links give (TitleScene.SettingsDialog, ...).
	public static readonly string[][] Scenes = new[]
	{
		new[] { "SplashScreen", "SplashScreenScene" },
		new[] { "TitleScene", "TitleScene" }.Concat(Persistent).Concat(Audio).ToArray(),
		new[] { "Preparation", "PreparationScene", "PreparationUI", "-FirstTimeAskDisplayNameDialog" }.Concat(Audio).ToArray(),
		new[] { "IntroScene", "IntroCutsceneController", "SceneTransitionManager", "CameraShake" }.Concat(Audio).ToArray(),
		new[] { "Battle" }.Concat(BattleScene).Concat(Audio).ToArray(),
		new[] { "GameOver", "GameOverUIPage", "InGameMenuController" }.Concat(Audio).ToArray(),
		new[] { "QuestDebuggerMainScene", "QuestDebugger" }.Concat(Persistent).Concat(Audio).ToArray(),
		new[] { "QuestDebuggerPlayScene" }.Concat(BattleScene).Concat(Audio).ToArray(),
		new[] { "Loading" },
		// The developer tools' scenes, each named after its tool (start one with its name as the player's argument).
		Scene("CaptainDebugger", new[] { "QuestDebugger" }.Concat(Persistent).Concat(Audio), "CaptainDebugger+DebugOnInspector"),
		Scene("GalaxyCreatorBootStrap", OnStarMap),
		Scene("StarMapTestSceneController", OnStarMap),
		Scene("GalaxyTestFindBeaconController", OnStarMap),
		Scene("GalaxyTestFindNearestBeaconController", OnStarMap),
		Scene("PlayerTokenTester", OnStarMap),
		Scene("TestUnreachablePlanets", OnStarMap),
		Scene("ShipBuilderHelper", InBattle),
		// The ship debuggers go on the battle's ship, room or crew member while it plays (inspect adds them).
		new[] { "ShipDebugger" }.Concat(InBattle).ToArray(),
		new[] { "BellaRoMoreDetailDebugger" }.Concat(InBattle).ToArray(),
		Scene("TestShipDrawer", InBattle),
		Scene("TestHangar", Persistent),
		Scene("TestShipCargo", Persistent, "Ship+TestShipCargo"),
		Scene("TestAddCrewOnFly", InBattle),
		Scene("TestAddDailyQuest", InBattle),
		Scene("TestRewardPanelUI", Persistent.Concat(new[] { "JALRATOMaterialBox" }), "RewardPanelUI+TestRewardPanelUI"),
		Scene("TestJALRATOTableView", new[] { "JALRATOMaterialBox" }),
		Scene("CrewDatabaseSceneTester", Persistent),
		Scene("DialogTest", Persistent.Concat(new[] { "DialogUI", "MissionSceneController" }).Concat(Audio)),
		Scene("TestAdventureBookBackup", Persistent),
		Scene("TestRedeem", new[] { "XSystemInitializer" }),
		Scene("TestAdjustRenderQueueDynamic", new string[0], "TestAdjustRenderQueueDynamic+MeshRenderer"),
		Scene("TestCoroutine", new[] { "ConfirmDialogUI" }.Concat(Audio)),
		Scene("WP620PerfTester", InBattle),
		Scene("TestParseIOS", Persistent),
		Scene("TestGameCenter_iOS", Persistent),
		Scene("TestAchievement_iOS", Persistent),
		Scene("TestInAppPurchase_WP8", new[] { "OnScreenDebugUI" }),
		Scene("TestWP8Integration", new[] { "OnScreenDebugUI" }),
	}.Concat(("OnScreenDebugUI DebugWindowUI GalaxyTestGeneralController TestMissionReader TestColorPicker TestSharedMaterial TestAOTCompiler " +
		"TestScriptableObject WP8PerformanceTest TestParseWP8 TestIOSRateApp TestIOSAdjust TestIOSNotification WP8TestFailure").Split(' ').Select(tool => Scene(tool, new string[0]))).ToArray();

	/// <summary>
	/// Registers the scene list with the engine; scripts not in the build are left out with a warning.
	/// </summary>
	public static void RegisterScenes()
	{
		Type[] types = typeof(BellaRo.Settings).Assembly.GetTypes().Concat(typeof(Component).Assembly.GetTypes()).ToArray();
		foreach (string[] scene in Scenes)
		{
			var roots = new List<object>();
			foreach (string root in scene.Skip(1))
			{
				Type[] group = root.TrimStart('-').Split('+').Select(name => types.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t))).ToArray();
				if (group.Contains(null)) Console.Error.WriteLine("Scene " + scene[0] + ": " + root + " is not in the build");
				group = group.Where(t => t != null).ToArray();
				if (group.Length > 0) roots.Add(group);
				if (group.Length > 0 && root.StartsWith("-")) Host.StartInactive(group[0]);
			}
			Host.RegisterScene(scene[0], roots.ToArray());
		}
		// Arrays of the scenes' content that the game indexes: the dialog's answer buttons, beacon meshes by planet group, nebulae, stars, background props,
		// the star gate's sector buttons, the battle's damage numbers, a crew sprite's clips (BellaRo.AnimationType) and its one palette of blank frames, the rating dialog's stars,
		// the gacha machine's materials and its page's pictures for its crew, weapon and module looks.
		string[] arrays = { "DialogUI.Choices 4", "VisitableBeacon.beaconPlanetNormalType_Meshes 3", "VisitableBeacon.beaconPlanetAbandonedStationType_Meshes 3",
			"VisitableBeacon.beaconPlanetNewEarthType_Meshes 3", "VisitableBeacon.beaconPlanetAsteroidType_Meshes 3", "VisitableBeacon.beaconPlanetUnvisitedType_Meshes 3",
			"BackgroundController.NebulaPrefabs 2", "GalaxyController.NebulaPrefabs 2", "GalaxyController.StarsPrefabs 2",
			"BackgroundSprites.newEarth 4", "BackgroundSprites.questSpaceship 3", "CrewInfoCardController.ExpLabel 4", "CrewInfoCardController.ExpBar 4",
			"StarGateUIPage.BttnSectors 3", "StarGateUIPage.BttnSectorImages 3", "StarGateUIPage.BttnSectorBackgrounds 3", "StarGateUIPage.TextureThumbnailSectors 3", "StarGateUIPage.SectorSpriteName 3",
			"BattleUI.DamageDisplayControllers 8", "FrameAnimator.animations 5", "FrameAnimator.sheets 1", "SpriteSheet.sprites 1", "TwoStepRatingDialogUI.btnStars 5",
			"GajapongMachineController.HeadMateiralSet 3", "GajapongMachineController.LeftArmMateiralSet 3", "GajapongMachineController.RightArmMateiralSet 3",
			"GajapongMachineController.BaseMateiralSet 3", "GajapongMachineController.LogoMaterialSet 3",
			"GajapongUIPage.BannerTextures 3", "GajapongUIPage.DetailTextures 3", "GajapongUIPage.MachineLogoTextures 3" };
		foreach (string array in arrays) Host.SetArrayLength(array.Split(' ')[0], int.Parse(array.Split(' ')[1]));
		// The project's script execution order: the tutorial's hint pointer runs after the other scripts, so that a room tapped
		// through it also reaches the page beneath (the module install tutorial's page reads that release on the pointer's input
		// layer, which the pointer turns off once tapped).
		Host.SetExecutionOrder("HintPointerController", 100);
		// The star map's pictures of the ancient locations, each named after its location's ThumbnailSpriteName (AdventureBook/AncientLocation.asset).
		Host.SetSceneValue("VisitableBeacon.ancientLocationBeaconTextures", new[] { new Texture2D(1, 1) { name = "ancient_ruins" } });
		// The game's scene changes pass through the empty loading scene.
		Host.SetSceneValue("SceneManager.IntermediateSceneName", "Loading");
		// The NGUI alpha animations (the title's touch-to-start blink, ...) fade in over a second.
		Host.SetSceneValue("BellaRoNGUIAnimatedAlpha.AlphaCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
		// The player token's jump radius, the one the code measures with when there is no star map.
		Host.SetSceneValue("PlayerTokenController.MoveRadius", 100f);
		// A table links each cell it makes to itself; the gacha detail's table makes its cells from the detail's cell prefab.
		Host.SetSceneValue("JALRATOTableViewCellController.TableView", null);
		Host.SetSceneValue("GachaponDetailUI.table", typeof(GachaponDetailTableviewController));
		Host.SetSceneValue("GachaponDetailTableviewController.CellControllerPrefab.BoxCollider", new[] { "size=200,200,1" });
		Host.SetSceneValue("GachaponDetailTableviewController.CellControllerPrefab.GachaponDetailTableviewCellController", new[] { "" });
		// The adventure book's tables list their entries a row each.
		foreach (string table in new[] { "Daily", "Location", "Treasure", "Bounty" })
			Host.SetSceneValue("AdventureBookUIPage." + table + "TableViewController.Orientation", JALRATOTableViewOrientation.Vertical);
		// The patch notes are for the build named in the dialog, set in the scene.
		Host.SetSceneValue("UpdatePatchInfoDialog.AndroidBUildVersionName", "1.6.0");
		// The battle's split view: each camera hangs under the parent the split moves, a linear half-second pan to a 70/30 split.
		Host.SetSceneValue("CameraSplit.LeftCamera.parent", "LeftParent");
		Host.SetSceneValue("CameraSplit.RightCamera.parent", "RightParent");
		Host.SetSceneValue("CameraSplit.PanDuration", 0.5f);
		Host.SetSceneValue("CameraSplit.PanCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
		Host.SetSceneValue("CameraSplit.SwingXPercentage", 0.7f);
		// The player's side is the scene's main camera, which the hint pointer (a prefab, with no camera of its own) points through.
		Host.SetSceneValue("CameraSplit.LeftCamera.tag", "MainCamera");
		Host.SetSceneValue("HintPointerController.InGameCamera", null);
		// A task card's highlight fades in once; each ship's cloak sprite fades in to cloak and out to uncloak.
		Host.SetSceneValue("TaskCardController.HilightSprite.TweenAlpha", new[] { "style=Once" });
		// A task card's drag messages reach its card event on the card's sprite, the object pressed.
		Host.SetSceneValue("TaskCardController.Sprite.TaskCardEvent", new[] { "" });
		foreach (string cloak in new[] { "BattleUI.PlayerCloakSprite.TweenAlpha", "BattleUI.EnemyCloakSprite.TweenAlpha" })
			Host.SetSceneValue(cloak, new[] { "from=0 to=1", "from=1 to=0" });
		// The reward panel's cells are item cards (200 square, as the gacha detail's: its table makes the few on screen).
		Host.SetSceneValue("RewardTableViewController.CellControllerPrefab.BoxCollider", new[] { "size=200,200,1" });
		Host.SetSceneValue("RewardTableViewController.CellControllerPrefab.PTFItemTableViewCellController", new[] { "" });
		// The game-over page's penalty dialog tells what the crew lose (Crew.ApplyPenaltySkillExpWhenDie).
		Host.SetSceneValue("GameOverUIPage.LblCrewExpLostDescription.parent", "PenaltyDialog");
		Host.SetSceneValue("GameOverUIPage.LblCrewExpLostDescription.text",
			string.Format("Each crew member loses {0}% of each skill's experience", BellaRo.Settings.PENALTY_REDUCE_EACH_CREW_EXP_IN_PERCENT));
		// The title's dialogs and the star map's travel dialog start hidden; dialog buttons take input on the dialog layer.
		foreach (string dialog in new[] { "TitleScene.SettingsDialog", "TitleScene.TechnicalInfoDialog", "TitleScene.UpdatePatchDialog", "StarMapUI.TravelDialog" })
			Host.SetSceneValue(dialog + ".activeSelf", false);
		foreach (string button in new[] { "TitleSceneSettingsDialog.BttnResetProgress", "TechnicalInfoDialog.BttnJoinBetaGroup", "TechnicalInfoDialog.BttnContactSupport", "UpdatePatchInfoDialog.BttnClose",
			"ConfirmDialogUI.confirmButton", "ConfirmDialogUI.cancelButton", "ArenaDialogUI.BttnLetsBattle", "ArenaDialogUI.BttnNotNow", "ArenaDialogUI.BttnClose",
			"ArenaDialogUI.BttnWatchAd", "ArenaDialogUI.BttnOfflineClose", "ArenaDialogUI.BttnCheckingClose", "RedeemDialog.bttnRedeem", "RedeemDialog.bttnCancel",
			"RedeemDialog.bttnCancelWhileProgress", "RedeemDialog.bttnRedeemSuccessDone", "RedeemDialog.bttnRedeemFailRetry", "RedeemDialog.bttnRedeemFailClose" })
			Host.SetSceneValue(button + ".InputLayer", BellaRo.Settings.INPUT_LAYER_DIALOG);
		// The revive dialog's buttons take input on the overlay layer, the one its show leaves on.
		foreach (string button in new[] { "ReviveCrewDialog.BttnRIP", "ReviveCrewDialog.BttnRevive" })
			Host.SetSceneValue(button + ".InputLayer", (byte)InputMask.ReservedForOverlay);
		// The tools' scenes: the ship the drawer tester loads, the table-view tester's cells, the on-screen debug lines,
		// the colour picker's red, green and blue sliders, the Parse tester's full run ticked.
		Host.SetSceneValue("TestShipDrawer.ShipName", "playercontest06");
		foreach (string cell in new[] { "BoxCollider", "JALRATOTestTableViewCellController" })
			Host.SetSceneValue("JALRATOTestTableViewController.CellControllerPrefab." + cell, new[] { "" });
		Host.SetArrayLength("OnScreenDebugUI.LblMessages", 5);
		Host.SetArrayLength("TestColorPicker.Sliders", 3);
		Host.SetArrayLength("TestColorPicker.ColorText", 3);
		Host.SetSceneValue("TestParseIOS.Step01_Test_Full", true);
	}

	public static int Main(string[] args)
	{
		RegisterScenes();
		if (args.Length > 0) StartScene(args[0]);
		else Host.LoadFirstScene();
		Host.Step();
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			try
			{
				Run(words);
			}
			catch (Exception e)
			{
				Console.WriteLine("Command failed: " + e.Message);
			}
		}
		return 0;
	}

	/// <summary>
	/// Starts the named scene instead of scene 0, as a developer presses play in it. A scene that holds the game
	/// starts on the last played save, loaded before the scene as the preparation scene loads it.
	/// </summary>
	public static void StartScene(string name)
	{
		if (Scenes.Any(scene => scene[0] == name && scene.Contains("Game")))
		{
			new GameObject("Game").AddComponent<Game>();
			Game.Current.LoadLastPlayedRemoteUser();
			Game.Current.LoadData();
			// The static singleton holds its galaxy's static beacons, as in an editor that has played the game before.
			StaticBeaconManager.Current.LoadCurrentGalaxyStaticBeacons(Game.Current.CurrentPlayerProfile.Sector, Game.Current.CurrentPlayerProfile.Galaxy);
		}
		UnityEngine.SceneManagement.SceneManager.LoadScene(name);
		// The beacon finders' scenes link the galaxy controller that the star map makes in its first frames.
		if (name.StartsWith("GalaxyTestFind")) { Host.Step(3); Run(new[] { "inspect", name + ".currentGalaxyController", "GalaxyController(Clone)" }); }
	}

	public static void Run(string[] words)
	{
		switch (words[0])
		{
		case "click":
			GameObject target = Find(string.Join(" ", words.Skip(1)));
			if (target == null) { Console.WriteLine("No active object " + words[1]); return; }
			Click(target);
			break;
		case "tap":
			Host.SetMousePosition(float.Parse(words[1]), float.Parse(words[2]));
			Host.SetMouseButton(0, true);
			Host.Step();
			Host.SetMouseButton(0, false);
			Host.Step();
			break;
		case "key":
			foreach (string name in words.Skip(1).SelectMany(keys => keys.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
			{
				// A key a frame; a printable key types its character (its code is that character), Return a new line;
				// a digit is its key ("1" is Alpha1), and "Shift+R" holds Shift for the capital.
				bool shift = name.StartsWith("Shift+", StringComparison.OrdinalIgnoreCase);
				string code = shift ? name.Substring(6) : name;
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), code.Length == 1 && char.IsDigit(code[0]) ? "Alpha" + code : code, true);
				char typed = key == KeyCode.Return ? '\n' : key >= KeyCode.Space && key < KeyCode.Delete ? (char)key : '\0';
				Host.SetKey(KeyCode.LeftShift, shift);
				Host.PressKey(key, shift ? char.ToUpperInvariant(typed) : typed);
				Host.Step();
			}
			Host.SetKey(KeyCode.LeftShift, false);
			break;
		case "drag":
			GameObject item = Find(words[1]), onto = words.Length > 2 ? Find(words[2]) : null;
			// "drag NAME X Y": onto a point of the screen.
			string[] point = words.Length > 2 ? words[2].Split(' ') : new string[0];
			float x, y;
			if (item != null && point.Length == 2 && float.TryParse(point[0], out x) && float.TryParse(point[1], out y)) { Drag(item, x, y); break; }
			if (item == null || onto == null) { Console.WriteLine("No active object " + (item == null ? words[1] : words.Length > 2 ? words[2] : "to drop on")); return; }
			Drag(item, onto);
			break;
		case "type":
			GameObject field = Find(words[1]);
			UIInput input = field == null ? null : field.GetComponent<UIInput>();
			if (input == null) { Console.WriteLine("No active input " + words[1]); return; }
			input.value = words.Length > 2 ? words[2] : "";
			input.Submit();
			Host.Step();
			break;
		case "wait":
			Host.Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
			break;
		case "screen":
			Console.WriteLine("Scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
			{
				if (label.gameObject.activeInHierarchy) Console.WriteLine(PathOf(label.transform) + ": " + label.text);
			}
			foreach (UnityEngine.UI.Text text in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>())
			{
				if (text.gameObject.activeInHierarchy) Console.WriteLine(PathOf(text.transform) + ": " + text.text);
			}
			// What the scripts draw with OnGUI, and the debug lines they show in the inspector.
			foreach (string text in Host.GuiTexts) Console.WriteLine("GUI: " + text);
			foreach (DebugOnInspector inspector in UnityEngine.Object.FindObjectsOfType<DebugOnInspector>())
			{
				foreach (string line in inspector.Lines) Console.WriteLine(PathOf(inspector.transform) + ": " + line);
			}
			QuestDebugger shown = QuestDebugger.Instance;
			if (shown == null || !shown.HasBeenStarted) break;
			// The debugger's window: the current mission's scenes, ">" the current one, "*" a breakpoint.
			Console.WriteLine("QuestDebugger: " + shown.QuestName + ", mission " + shown.CurrentMissionName + ", " + shown.CurrentPlayingState);
			for (int i = 0; i < shown.CachedCurrentMissionScenesAsArray.Length; i++)
			{
				BellaRo.MissionScene scene = shown.CachedCurrentMissionScenesAsArray[i];
				Console.WriteLine((shown.IsCurrentMissionScene(scene) ? ">" : " ") + (shown.HasSetBreakpointAt(scene) ? "*" : " ") + i + " " + scene);
			}
			break;
		case "debug":
			// The quest debugger's window: "debug QUEST" begins it in the play scene, "debug N" sets a breakpoint at
			// the Nth scene of the current mission (see screen), "debug step" lets one scene pass, "debug play" and "debug over".
			QuestDebugger debugger = QuestDebugger.Instance;
			int index;
			if (debugger == null || words.Length < 2) { Console.WriteLine("No quest debugger here (scene QuestDebuggerMainScene)"); return; }
			if (words[1] == "step") debugger.TriggerNextStep();
			else if (words[1] == "play") debugger.SetPlayingState(QuestDebugger.PlayingState.Play);
			else if (words[1] == "over") debugger.StartOver();
			else if (int.TryParse(words[1], out index)) debugger.SetBreakpointAt(debugger.CachedCurrentMissionScenesAsArray[index]);
			else debugger.BeginDebug(words[1], "Default");
			Host.Step();
			break;
		case "inspect":
			// The inspector's part: "inspect Script.field" shows a field of the scene's script, "inspect Script.field VALUE" sets it
			// (a link to a script: the active object of that name or path, as one is dragged onto the field); "inspect Script OBJECT"
			// adds the script to the active object of that name or path, as the inspector's Add Component. A list shows its items.
			string[] member = words[1].Split('.');
			Type scriptType = typeof(BellaRo.Settings).Assembly.GetTypes().First(t => t.Name == member[0] && typeof(Component).IsAssignableFrom(t));
			if (member.Length == 1) { Find(words[2]).AddComponent(scriptType); Host.Step(); break; }
			UnityEngine.Object script = UnityEngine.Object.FindObjectOfType(scriptType);
			System.Reflection.FieldInfo inspected = script.GetType().GetField(member[1]);
			if (words.Length > 2) inspected.SetValue(script, typeof(Component).IsAssignableFrom(inspected.FieldType) ? Find(words[2]).GetComponent(inspected.FieldType)
				: Convert.ChangeType(words[2], inspected.FieldType, System.Globalization.CultureInfo.InvariantCulture));
			object value = inspected.GetValue(script);
			Console.WriteLine(words[1] + ": " + (value is System.Collections.IList ? string.Join(", ", ((System.Collections.IList)value).Cast<object>()) : value));
			Host.Step();
			break;
		case "quit":
			Application.Quit();
			break;
		default:
			Console.WriteLine("Commands: click NAME, drag NAME ONTO, drag NAME X Y, tap X Y, key KEYCODE..., type NAME TEXT, wait SECONDS, screen, debug QUEST|N|step|play|over, inspect SCRIPT.FIELD [VALUE], quit");
			break;
		}
	}

	/// <summary>
	/// What a player's click does to an object: press, release and click, a frame each.
	/// </summary>
	public static void Click(GameObject target)
	{
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Host.Step();
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		Host.Step();
	}

	/// <summary>
	/// A finger pressed on a HUD object where it last touched the screen, dragged to screen pixels x y and lifted there.
	/// The HUD's layout is not in the scenes, so the object is taken to be under the finger.
	/// </summary>
	public static void Drag(GameObject held, float x, float y)
	{
		Vector2 from = Input.mousePosition;
		Host.SetMouseButton(0, true);
		held.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Host.SetMousePosition(x, y);
		held.SendMessage("OnDrag", new Vector2(x, y) - from, SendMessageOptions.DontRequireReceiver);
		held.SendMessage("OnDragOut", held, SendMessageOptions.DontRequireReceiver);
		Host.Wait(0.6f);
		Host.SetMouseButton(0, false);
		held.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		Host.Step();
	}

	/// <summary>
	/// What a player's drag of an object onto another does: press, drag start, the drag over the other object,
	/// drag end and release there.
	/// </summary>
	public static void Drag(GameObject item, GameObject onto)
	{
		item.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Host.Step();
		item.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
		UICamera.hoveredObject = onto;
		item.SendMessage("OnDrag", Vector2.one, SendMessageOptions.DontRequireReceiver);
		item.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
		item.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		onto.SendMessage("OnDrop", item, SendMessageOptions.DontRequireReceiver);
		Host.Step();
	}

	static string PathOf(Transform transform)
	{
		return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
	}

	/// <summary>
	/// The active object of that name, or whose path ends with the given a/b/c path; "NAME#2" is the second of that name.
	/// </summary>
	public static GameObject Find(string path)
	{
		int hash = path.LastIndexOf('#'), nth;
		if (hash < 0 || !int.TryParse(path.Substring(hash + 1), out nth)) nth = 1;
		else path = path.Substring(0, hash);
		foreach (Transform transform in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			if (transform.gameObject.activeInHierarchy && ("/" + PathOf(transform)).EndsWith("/" + path) && --nth == 0) return transform.gameObject;
		}
		return null;
	}
}
