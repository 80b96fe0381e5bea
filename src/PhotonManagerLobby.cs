/*
 * Handles connecting to Photon, listing, creating and joining rooms, and starting the race. It
 * also owns usersList, the static roster that PhotonManagerGame reads during the race. Entry 0 is
 * the local player, seeded from saved prefs in Awake. Remote players are appended as they connect,
 * built from the "idBase" and "idCar" properties each client publishes. Rooms carry mode "m" and
 * rate "r" properties that show in the lobby list, and StartRace has the master call LoadScene on
 * every client.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonManagerLobby : Photon.MonoBehaviour
{

    /// <summary>
    /// Static, so it survives the load of the game scene and is shared with PhotonManagerGame.
    /// </summary>
    public static List<DataUser> usersList = new List<DataUser>();

    private MultiplayerMode currentMode;

    // Use this for initialization
    void Awake()
    {
        // Seeds only an empty list, so coming back to this scene adds no second local entry.
        if (usersList.Count == 0)
        {
            usersList.Add(new DataUser(PrefsJSON.GetString("player", "asset"), 1, PrefsJSON.GetString("player", "name"), 0));
        }
    }

    // Use this for initialization
    void Start()
    {
    }

    #region Connect
    public void Connect()
    {
        DisconnectRoom();

        // The game version is the part of Application.version before the first 'x'; for example,
        // "1.2x5" gives "1.2".
        PhotonNetwork.ConnectUsingSettings(Application.version.Split('x')[0]);
    }

    void OnConnectedToServer()
    {
        print("connect server");
        // Publishes the local nickname and properties so other clients can read them in
        // OnPhotonPlayerConnected.
        SetInfoForMyPlayer();
        PhotonNetwork.JoinLobby();
    }

    void OnJoinedLobby()
    {
        SetInfoForMyPlayer();
    }
    #endregion

    #region ConnectFunction
    public bool isConnected
    {
        get
        {
            return PhotonNetwork.insideLobby || PhotonNetwork.inRoom;
        }
    }

    /// <summary>
    /// Refreshed on every room list update and read by GetRoomsMode.
    /// </summary>
    public RoomInfo[] roomsList;
    public RoomInfo[] GetRooms()
    {
        if (roomsList.Length != PhotonNetwork.GetRoomList().Length)
        {
            print("вот и косячок " + roomsList.Length + " " + PhotonNetwork.GetRoomList().Length);
        }
        // Returns the live list, not the cached roomsList.
        return PhotonNetwork.GetRoomList();
    }

    public void OnReceivedRoomListUpdate()
    {
        roomsList = PhotonNetwork.GetRoomList();
    }

    public void CreateNewRoom(string name, MultiplayerMode mode, ExitGames.Client.Photon.Hashtable customProperties = null)
    {
        if (customProperties == null)
        {
            customProperties = new ExitGames.Client.Photon.Hashtable();
        }

        // A caller-supplied mode or rate takes priority over these defaults.
        if (!customProperties.ContainsKey("m"))
        {
            customProperties.Add("m", GetStringMode(mode));
        }

        // A room with no rate given plays for none; LoadScene reads it.
        if (!customProperties.ContainsKey("r"))
        {
            customProperties.Add("r", 0);
        }

        // Only these keys are shown to clients browsing the lobby; GetRoomsMode filters on "m".
        string[] lobbyAvaiableKeys = new string[] { "m", "r", "p" };
        PhotonNetwork.CreateRoom(name, new RoomOptions()
        {
            MaxPlayers = GetMaxPlayersForMode(mode),
            CustomRoomProperties = customProperties,
            CustomRoomPropertiesForLobby = lobbyAvaiableKeys
        }, TypedLobby.Default);
    }

    /// <summary>
    /// Same defaults as CreateNewRoom, but an existing room with this name is joined instead, and
    /// the options then have no effect.
    /// </summary>
    public void JoinOrCreateRoom(string name, MultiplayerMode mode, ExitGames.Client.Photon.Hashtable customProperties = null)
    {
        if (customProperties == null)
        {
            customProperties = new ExitGames.Client.Photon.Hashtable();
        }

        if (!customProperties.ContainsKey("m"))
        {
            customProperties.Add("m", GetStringMode(mode));
        }

        // A room with no rate given plays for none; LoadScene reads it.
        if (!customProperties.ContainsKey("r"))
        {
            customProperties.Add("r", 0);
        }

		string[] lobbyAvaiableKeys = new string[] { "m", "r", "p" };
        PhotonNetwork.JoinOrCreateRoom(name, new RoomOptions()
        {
            MaxPlayers = GetMaxPlayersForMode(mode),
            CustomRoomProperties = customProperties,
			CustomRoomPropertiesForLobby = lobbyAvaiableKeys
        }, TypedLobby.Default);
    }

    public void JoinRoom(string roomName)
    {
        PhotonNetwork.JoinRoom(roomName);
    }

    void OnJoinedRoom()
    {
        AddPlayerInRoomProperties();
        DataTransfer.Inst.modeType = ModeType.ONLINE;
        // The mode is parsed back from the enum name stored in "m".
        DataTransfer.Inst.multiplayerMode = GetMode(PhotonNetwork.room.CustomProperties["m"].ToString());
    }

    void AddPlayerInRoomProperties()
    {
        // Keys the local idBase under "player" followed by the local actor ID.
        PhotonNetwork.room.CustomProperties.Add("player" + PhotonNetwork.player.ID, usersList[0].idBase);
    }

    void OnPhotonJoinRoomFailed()
    {
        print("OnPhotonJoinRoomFailed");

    }

    public void DisconnectRoom()
    {
        if(PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
            
        }
    }

    void OnLeftRoom()
    {
        print("Вышел из комнаты");
    }

    public static string[] GetStringsMode()
    {
        return System.Enum.GetNames(typeof(MultiplayerMode));
    }

    public static string GetStringMode(MultiplayerMode mode)
    {
        return System.Enum.GetName(typeof(MultiplayerMode), mode);
    }

    public static MultiplayerMode GetMode(string mode)
    {
        // Enum.Parse throws if the string is not a MultiplayerMode name.
        return  (MultiplayerMode)System.Enum.Parse(typeof(MultiplayerMode), mode);
    }

    public void SetInfoForMyPlayer()
    {
        PhotonNetwork.player.NickName = usersList[0].nickName;

        PhotonPlayer player = PhotonNetwork.player;
        ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
        // Concatenating with an empty string stores both values as strings.
        ht.Add("idBase", string.Empty + usersList[0].idBase);
        ht.Add("idCar", string.Empty + usersList[0].idCar);
        player.SetCustomProperties(ht);
    }

    public PhotonPlayer[] GetAllPlayers()
    {
        return PhotonNetwork.playerList;
    }

    public PhotonPlayer[] GetOtherPlayers()
    {
        return PhotonNetwork.otherPlayers;
    }

    private void OnPhotonPlayerConnected(PhotonPlayer other)
    {
        usersList.Add(new DataUser((string)other.CustomProperties["idBase"], int.Parse((string)other.CustomProperties["idCar"])
            , other.NickName, other.ID));

        print("New player: " + other.NickName + " | ID: " + other.ID);
    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer other)
    {
        if (PhotonNetwork.isMasterClient)
        {
            PhotonNetwork.room.CustomProperties.Remove("player" + other.ID);
        }

        

        print("игрок вышел");
    }

    public void StartRace()
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Non-FREE rooms are closed and hidden once the race starts; FREE rooms stay open for
            // joining.
            if (PhotonNetwork.room.CustomProperties["m"].ToString() != GetStringMode(MultiplayerMode.FREE))
            {
                PhotonNetwork.room.IsOpen = false;
                PhotonNetwork.room.IsVisible = false;
            }
            // All includes the master, so it loads too.
            photonView.RPC("LoadScene", PhotonTargets.All, "scene_Game");
        }
    }
    #endregion

    #region Режимы и кол-во пользователей, ставок
    public byte GetMaxPlayersForMode(MultiplayerMode mode)
    {
        // The default covers NONE and null_value.
        switch (mode)
        {
            case MultiplayerMode.FREE:
                return 8;
            case MultiplayerMode.RACE:
                return 4;
            case MultiplayerMode.DRAG:
                return 2;
            case MultiplayerMode.DROPOUT:
                return 4;
            default:
                return 2;
        }
    }

    public RoomInfo[] GetRoomsMode(MultiplayerMode mode)
    {
        List<RoomInfo> rooms = new List<RoomInfo>();
        for (int i = 0; i < roomsList.Length; i++)
        {
            // Assumes every listed room has "m"; rooms made through this class always set it.
            if (roomsList[i].CustomProperties["m"].ToString() == GetStringMode(mode))
            {
                rooms.Add(roomsList[i]);
            }
        }

        return rooms.ToArray();
    }

    public int GetCountPlayersInPhoton()
    {
        return PhotonNetwork.countOfPlayers;
    }
    public int GetCountPlayersInRooms()
    {
        return PhotonNetwork.countOfPlayersInRooms;
    }

    public int GetCountRoomsInPhoton()
    {
        return PhotonNetwork.countOfRooms;
    }
    #endregion

    #region мой код
    [PunRPC]
    public void LoadScene(string namelevel)
    {
        // Read as a string and parsed, since "r" may arrive as any type.
        int rate = int.Parse(PhotonNetwork.room.CustomProperties["r"].ToString());
        MoneyTransaction.DeleteMoney(rate);
        // The prize is the rate times the players present at load; for example, 100 with 4 players
        // gives 400.
        DataTransfer.Inst.winRate = rate * (PhotonNetwork.room.PlayerCount);
        // Pauses incoming messages during the load; PhotonManagerGame.Start resumes them.
        PhotonNetwork.isMessageQueueRunning = false;
        cs_main.LoadLevel(namelevel, true);
    }

    public void OnClickButton()
    {

        PlayerPrefs.SetString("_ismp", "True");
        JoinOrCreateRoom("test", MultiplayerMode.DRAG);
        
    }

    #endregion
}

/// <summary>
/// One roster entry. idLobby holds the Photon actor ID and is used to remove the entry on
/// disconnect. avatar and isLoadAvatar are filled by the avatar coroutine, and go_info links to the
/// car's PlayerInfo.
/// </summary>
public class DataUser
{
    public string idBase = "1";
    public int idLobby;

    public string nickName = "mp";
    public int idCar;

    public Sprite avatar;
    public bool isLoadAvatar;

    public PlayerInfo go_info;

    public DataUser() { }

    public DataUser(string _idBase, int _idCar, string _nickName, int _idLobby)
    {
        idBase = _idBase;
        idCar = _idCar;
        nickName = _nickName;
        idLobby = _idLobby;
    }
}

/// <summary>
/// Names travel as strings in the "m" room property, so renaming a member breaks GetMode for rooms
/// created under the old name.
/// </summary>
public enum MultiplayerMode { FREE, RACE, DRAG, DROPOUT, NONE, null_value }
