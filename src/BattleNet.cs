/*
 * Links two players for a PvP battle using Unity's legacy Network and MasterServer APIs. The OnGUI
 * buttons either host a game registered with the master server or list hosts to join. On
 * connecting, the client saves its team to a temp file and sends the bytes to the server. The
 * server loads those bytes as the enemy team under a RemoteCaptain, starts the battle and sends
 * its own team back, and the client then does the same. After that, ConnectWithBattle hooks the
 * local player's crew moves, weapon fire and cloak, turns crews and modules into list-index ids,
 * and sends JSON messages that the other side parses and passes to its RemoteCaptain.
 */
using BellaRo;
using BellaRo.AI;
using System.IO;
using UnityEngine;
using System.Collections.Generic;

public class BattleNet : MonoBehaviour
{
    /// <summary>
    /// One path serves two purposes: saving the local team and writing the received remote team.
    /// Each write replaces the file.
    /// </summary>
    private const string TEMP_PVP_FILENAME = "_temp_pvp_remote_team_.team";
	/// <summary>
	/// The host-list request filters on this type name, so both peers must use the same value to
	/// see each other.
	/// </summary>
	private const string TYPE_NAME = "xom.telvemex.pantherafrontier.battlenet";
	private const string GAME_NAME = "dortarel";

	/// <summary>
	/// Stays null until the master server reports a host list after Refresh hosts.
	/// </summary>
	private HostData[] mHostList;
	private Battle CurrentBattle;

	/// <summary>
	/// Ids are positions in the local team's lists at connect time. Only the index crosses the
	/// network.
	/// </summary>
	private Dictionary <int, Crew> mCrewIdMapping;
	private Dictionary <int, Module> mModuleIdMapping;
    private RemoteCaptain mRemoteCaptain;
    private bool mIsShowGUI = true;

	// Use this for initialization
	void Start ()
	{
		// Every RPC in this class goes through GetComponent<NetworkView>(), so one is added if the
		// object has none.
		if (this.GetComponent<NetworkView> () == null) {
			this.gameObject.AddComponent<NetworkView> ();
		}

        mIsShowGUI = true;
    }

    void StartServer()
    {
        // Allows two connections on port 25000 and turns on NAT punch-through when the machine has
        // no public address.
        Network.InitializeServer(2, 25000, !Network.HavePublicAddress());
        MasterServer.RegisterHost(TYPE_NAME, GAME_NAME);
    }

    void JoinServer(HostData hostData)
    {
        Network.Connect(hostData);
    }

    void RefreshHostList()
    {
        MasterServer.RequestHostList(TYPE_NAME);
    }

    void OnServerInitialized()
    {
        Debug.Log("Server initialized");
    }

    void OnConnectedToServer()
    {
        Debug.Log ("Server joined");

		// The team goes through the save routine into a file and is read back as raw bytes,
		// because the RPC carries a byte array.
		string tempFilename = Path.Combine(FileManager.GetGameTempFolder(true), TEMP_PVP_FILENAME);
		BellaRo.Utilities.Utility.SaveTeam(Game.Current.Team, tempFilename);

        // Load guest ship
        byte[] teamData = null;
        using (BinaryReader read = new BinaryReader(File.OpenRead(tempFilename)))
        {
            teamData = read.ReadBytes( (int) read.BaseStream.Length );
        }
        // The client starts the handshake; the server answers with its own team in
        // ServerSide_TellClientToLoadServerTeam.
        GetComponent<NetworkView>().RPC("ServerSide_LoadGuestShipAsEnemyAndStartBattle", RPCMode.Server
												, teamData);
    }

    void OnMasterServerEvent(MasterServerEvent msEvent)
    {
		if (msEvent == MasterServerEvent.HostListReceived)
		{
			mHostList = MasterServer.PollHostList();
		}
    }

    void OnGUI()
    {
        // The buttons show only while this peer is neither hosting nor connected; Close hides
        // them, and only Start sets the flag back.
        if (mIsShowGUI && !Network.isClient && !Network.isServer)
        {
            if (GUI.Button(new Rect(100, 100, 100, 50), "Start server"))
                StartServer();

            if (GUI.Button(new Rect(100, 150, 100, 50), "Refresh hosts"))
                RefreshHostList();

            if (GUI.Button(new Rect(100, 275, 100, 50), "Close"))
                mIsShowGUI = false;
            
            if (mHostList != null)
            {
                for (int i = 0; i < mHostList.Length; i++)
                {
                    // Each known host gets a button, stacked 110 px apart below y 100.
                    if (GUI.Button(new Rect(400, 100 + (110 * i), 100, 50), mHostList[i].gameName))
                        JoinServer(mHostList[i]);
                }
            }
        }
    }

	public void ConnectWithBattle(Battle battle) {
		// The previous battle's callbacks are cleared so it stops sending messages once a new
		// battle is connected.
		if (CurrentBattle != null) {
			CurrentBattle.OnPlayerDidCloak = null;
			CurrentBattle.OnPlayerDidFireWeapon = null;
			CurrentBattle.OnPlayerDidMoveCrew = null;
		}

		CurrentBattle = battle;
		// The mappings are built before the callbacks are hooked, so the first reported action can
		// already be turned into an id.
		MakeCrewIdMapping();
		MakeModuleIdMapping();

		CurrentBattle.OnPlayerDidMoveCrew = PlayerDidMoveCrew;
		CurrentBattle.OnPlayerDidCloak = PlayerDidCloak;
		CurrentBattle.OnPlayerDidFireWeapon = PlayerDidFireWeapon;
	}

	private void MakeCrewIdMapping() {
		if (mCrewIdMapping == null) {
			mCrewIdMapping = new Dictionary <int, Crew> ();
		}

		mCrewIdMapping.Clear();
		// A crew's id is its index at this moment; for example, the third crew on board gets id 2.
		// Crews added later are not mapped, so their moves are not sent.
		for (int i = 0; i < Battle.Current.Team.CrewsOnBoard.Count; ++i) {
			mCrewIdMapping[i] = Battle.Current.Team.CrewsOnBoard[i];
		}
	}

	private void MakeModuleIdMapping() {
		if (mModuleIdMapping == null) {
			mModuleIdMapping = new Dictionary <int, Module> ();
		}

		mModuleIdMapping.Clear();
		for (int i = 0; i < Battle.Current.Team.Ship.Modules.Count; ++i) {
			mModuleIdMapping[i] = Battle.Current.Team.Ship.Modules[i];
		}
	}

    private void PlayerDidCloak()
    {
        RemoteCaptainCloakMessage message = new RemoteCaptainCloakMessage();
        SendMessage(message);
    }

	private void PlayerDidFireWeapon(WeaponModule weapon, Block targetBlock) {
		RemoteCaptainWeaponFireMessage message = new RemoteCaptainWeaponFireMessage ();

		int weaponId = -1;
		// A linear reverse lookup by reference; a weapon that is not mapped leaves -1, and nothing
		// is sent.
		foreach (KeyValuePair <int, Module> entry in mModuleIdMapping) {
			if (entry.Value == weapon) {
				weaponId = entry.Key;
				break;
			}
		}
		if (weaponId < 0) {
			return;
		}
		message.ModuleID = weaponId;

		int row = targetBlock.Row;
		int column = targetBlock.Column;
		// Column goes to x and row goes to y.
		message.TargetBlockPosition.x = column;
		message.TargetBlockPosition.y = row;

		SendMessage(message);
	}

	private void PlayerDidMoveCrew(Crew crew, Block targetBlock) {
		RemoteCaptainMoveCrewMessage message = new RemoteCaptainMoveCrewMessage ();

		int crewId = -1;
		foreach (KeyValuePair <int, Crew> entry in mCrewIdMapping) {
			if (entry.Value == crew) {
				crewId = entry.Key;
				break;
			}
		}
		if (crewId < 0) {
			return;
		}
		message.CrewID = crewId;

		int row = targetBlock.Row;
		int column = targetBlock.Column;
		message.BlockPosition.x = column;
		message.BlockPosition.y = row;
		
		SendMessage(message);
	}

    void SendMessage(RemoteCaptainMessage message)
    {
        // The message is turned into a JSON string because the RPC parameter is a string.
        Dictionary<string, object> jsonObj = message.ToDictionary();
        string rawMessage = MiniJSON.Json.Serialize(jsonObj);

        Debug.Log("Send message: " + rawMessage);

        // A client sends only to the server, and the server sends to the other peers. When neither
        // is connected, nothing is sent.
        if (Network.isClient)
        {
            GetComponent<NetworkView>().RPC("ServerSide_ReceiveRemoteCaptainMessage", RPCMode.Server
                                                    , rawMessage);
        }
        else if (Network.isServer)
        {
            GetComponent<NetworkView>().RPC("ClientSide_ReceiveRemoteCaptainMessage", RPCMode.Others
                                                    , rawMessage);
        }
    }

    void ServerSide_TellClientToLoadServerTeam()
    {
		string tempFilename = Path.Combine(FileManager.GetGameTempFolder(true), TEMP_PVP_FILENAME);
		BellaRo.Utilities.Utility.SaveTeam(Game.Current.Team, tempFilename);

		byte[] teamData = null;
		using (BinaryReader read = new BinaryReader(File.OpenRead(tempFilename)))
		{
			teamData = read.ReadBytes( (int) read.BaseStream.Length );
		}
		GetComponent<NetworkView>().RPC("ClientSide_LoadServerShipAsEnemyAndStartBattle", RPCMode.Others
														, teamData);
    }

    [RPC]
    void ServerSide_LoadGuestShipAsEnemyAndStartBattle(byte[] teamData)
    {
        // RPC handlers check their role so that only the intended side acts on the call.
        if (!Network.isServer)
            return;

		string tempFilename = Path.Combine(FileManager.GetGameTempFolder(true), TEMP_PVP_FILENAME);
		using (BinaryWriter writer = new BinaryWriter(File.Open(tempFilename, FileMode.Create))) {
			writer.Write( teamData );
		}
		Battle.Current.LoadEnemyTeamByFullPathFileName("Guest", tempFilename, false, false);
        // Captain type 101 is cast to RemoteCaptain, and every later incoming message on this side
        // goes to this instance.
        mRemoteCaptain = Captain.CreateCaptain(101) as RemoteCaptain;
        Battle.Current.EnemyTeam.SetCaptain(mRemoteCaptain);

        Battle.Current.StartCoroutine(Battle.Current.StartBattle());
        // Channel 1 is also the one the countdown clock checks before it counts down.
        InputWrapper.SetEnableOnly(1);
        ConnectWithBattle(Battle.Current);
        
        // The server's team is sent only after the guest team is loaded and the server's battle
        // has started.
        ServerSide_TellClientToLoadServerTeam();
    }

    [RPC]
    void ServerSide_ReceiveRemoteCaptainMessage(string rawMessage)
    {
        if (!Network.isServer)
            return;
        
		RemoteCaptainMessage message = RemoteCaptainMessage.Parse (rawMessage);

        // Relies on mRemoteCaptain, which is set when the enemy team is loaded during the
        // handshake.
        mRemoteCaptain.ReceiveMessage(message);
    }

    [RPC]
    void ClientSide_LoadServerShipAsEnemyAndStartBattle(byte[] teamData)
    {
        if (!Network.isClient)
            return;

		string tempFilename = Path.Combine(FileManager.GetGameTempFolder(true), TEMP_PVP_FILENAME);
		using (BinaryWriter writer = new BinaryWriter(File.Open(tempFilename, FileMode.Create))) {
			writer.Write( teamData );
		}
		// The client sends nothing back from here, which ends the handshake.
		Battle.Current.LoadEnemyTeamByFullPathFileName("Server", tempFilename, false, false);

		mRemoteCaptain = Captain.CreateCaptain(101) as RemoteCaptain;
		Battle.Current.EnemyTeam.SetCaptain(mRemoteCaptain);
		
		Battle.Current.StartCoroutine(Battle.Current.StartBattle());
        InputWrapper.SetEnableOnly(1);
        ConnectWithBattle(Battle.Current);
    }

    [RPC]
    void ClientSide_ReceiveRemoteCaptainMessage(string rawMessage)
    {
        if (!Network.isClient)
            return;

		RemoteCaptainMessage message = RemoteCaptainMessage.Parse (rawMessage);
        mRemoteCaptain.ReceiveMessage(message);
    }
}
