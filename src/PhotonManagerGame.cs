/*
 * Runs one client's side of a networked race. On start it sends its own car to the other clients
 * with a buffered RPC. Each receiver builds a local copy tied to the sender's view ID and to the
 * sender's entry in PhotonManagerLobby.usersList. The master client sends traffic to each new
 * car's owner and picks that car's color index, which the owner then broadcasts to every client.
 * The start is driven by an "endToTime" room property that every client turns into a countdown,
 * and finish times arrive by RPC to fill topUsers, from which myTop is counted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
public class PhotonManagerGame : Photon.MonoBehaviour
{
    [SerializeField] public static Transform center;
    /// <summary>
    /// In FREE mode, mCarController2 wraps each remote car's target z into a band of this length
    /// centred on the race centre.
    /// </summary>
    public static float distanceCycle = 500;

    /// <summary>
    /// Static, so it keeps its value across scene loads; this class only ever sets it, and only in
    /// FREE mode.
    /// </summary>
    public static bool isCanGo;

    public static float beginDistancePlayers;
    public static float endDistancePlayers;

    public GameObject otherPrefabPlayer;
    /// <summary>
    /// Indexed by the car id received in CreateCar; an id outside this array means no car is
    /// created.
    /// </summary>
    public GameObject[] Prefabs_mCar;

    /// <summary>
    /// Finishers this client has heard of, its own entry included, in arrival order.
    /// </summary>
    private List<UserTop> topUsers = new List<UserTop>();
    /// <summary>
    /// 1-based race place. It starts at 1 and is changed by SendFinish, SendFinishRPC and the
    /// "topUsers" room property.
    /// </summary>
    public int myTop = 1;

    void Awake()
    {
        // Found by path in Awake so it is set before Start resumes the message queue and buffered
        // CreateCar calls begin building cars that read it.
        center = GameObject.Find("Other/Center").transform;
    }

    void Start()
    {
        // LoadScene paused the queue before this scene loaded. Resuming it here delivers the
        // buffered CreateCar and SetColorPlayer calls now that this scene's objects exist.
        PhotonNetwork.isMessageQueueRunning = true;
        // The avatar coroutine runs for the life of this component.
        StartCoroutine(CoroutineLoadAvatars());
        if (PhotonNetwork.inRoom)
        {
            SendMyCar();
            CountdownToStart();
        }
    }

    private void SendMyCar()
    {
        int idCar = PrefsJSON.GetInt("player", "currentcarid");
        // The view ID is assigned to the local car only after the RPC is sent. OthersBuffered also
        // replays the call to players who join later.
        int viewID = PhotonNetwork.AllocateViewID();
        
        // Arguments must match CreateCar's parameter order. usersList[0] is the local player's
        // entry, seeded by the lobby's Awake.
        photonView.RPC("CreateCar", PhotonTargets.OthersBuffered
                , viewID
                , PhotonManagerLobby.usersList[0].idBase
                , idCar
                , PrefsJSON.GetString("cars", string.Empty + idCar, "color")
                , Main.car.transform.position.x
                , PhotonNetwork.player.ID);
        Main.car.GetComponent<PhotonView>().viewID = viewID;

        // The master never receives its own CreateCar, so it asks for its own color here.
        if (PhotonNetwork.isMasterClient)
        {
            SetColors(viewID, PhotonNetwork.player.ID);
        }
    }

    #region мои функции при создании и загрузки
    [PunRPC]
    private void CreateCar(int idView, string idBase, int idCar, string colorHex, float positionX, int playerID)
    {
        // An unknown car id also skips the avatar queue and the color request below.
        if (idCar < 0 || idCar >= Prefabs_mCar.Length)
        {
            return;
        }
        GameObject player = Instantiate(Prefabs_mCar[idCar]);
        // The sender's x and the prefab's y are kept, and z starts at -100 until mCarController2
        // takes over.
        player.transform.position = new Vector3(positionX, player.transform.position.y, -100);
        PhotonView playerView = player.GetComponent<PhotonView>();
        playerView.viewID = idView;
        int index = 0;
        for (int i = 0; i < PhotonManagerLobby.usersList.Count; i++)
        {
            if (PhotonManagerLobby.usersList[i].idBase == idBase)
            {
                index = i;
                break;
            }
        }
        // The avatar is passed only if it has already loaded; otherwise CoroutineLoadAvatars sets
        // it later through go_info.
        player.GetComponent<PlayerInfo>().SetData(PhotonManagerLobby.usersList[index].nickName, PhotonManagerLobby.usersList[index].isLoadAvatar ? PhotonManagerLobby.usersList[index].avatar : null, colorHex);
        PhotonManagerLobby.usersList[index].go_info = player.GetComponent<PlayerInfo>();
        // Queues this user for an avatar fetch by CoroutineLoadAvatars.
        ls_loadavatararray.Add(idBase);

        if (PhotonNetwork.isMasterClient)
        {
            // Traffic goes only to the player who owns the new car.
            GetComponent<TrafficManager>().SendTraffics(PhotonPlayer.Find(playerID));

            SetColors(idView, playerID);
        }
    }

    private void CountdownToStart()
    {
        if (DataTransfer.Inst.multiplayerMode != MultiplayerMode.FREE)
        {
            if (PhotonNetwork.isMasterClient)
            {
                // Only the first write counts, so a countdown already under way is not moved.
                if (!PhotonNetwork.room.CustomProperties.ContainsKey("endToTime"))
                {
                    ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
                    // PhotonNetwork.time is the shared server clock, so every client counts toward
                    // the same moment.
                    ht["endToTime"] = PhotonNetwork.time;
                    PhotonNetwork.room.SetCustomProperties(ht);
                }
            }
        }
        else
        {
            isCanGo = true;
        }
    }

    /// <summary>
    /// Keeps the countdown from starting again when other room properties, such as "p", change
    /// later.
    /// </summary>
    private bool isOnCountdown = false;
    private void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        if (!isOnCountdown)
        {
            if (propertiesThatChanged.ContainsKey("endToTime"))
            {
                isOnCountdown = true;
                // The value is a double because it was stored from PhotonNetwork.time.
                GetComponent<Countdown2>().StartTimerRace((double)propertiesThatChanged["endToTime"]);
            }
        }

        if (propertiesThatChanged.ContainsKey("topUsers"))
        {
            // The value is a semicolon-separated list of nicknames, and the place is the 1-based
            // position of the local nickname. For example, "a;b;me" gives 3; if the name is
            // absent, myTop is left as it was.
            string[] names = ((string)propertiesThatChanged["topUsers"]).Split(';');
            for (int i = 0; i < names.Length; i++)
            {
                if (PhotonManagerLobby.usersList[0].nickName == names[i])
                {
                    myTop = i + 1;
                    break;
                }
            }
        }
    }

    public float MyPlace()
    {
        // Counts other players whose actor ID is lower than the local one.
        int num = 0;
        for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++)
        {
            if (PhotonNetwork.player.ID > PhotonNetwork.otherPlayers[i].ID)
            {
                num++;
            }
        }
        float place = 0;
        // Slots repeat every 2 in FREE mode and every 4 otherwise. For example, three lower IDs
        // give num 3, which is 392.4 in RACE but 3 % 2 = 1, so 403, in FREE.
        switch (num % (DataTransfer.Inst.multiplayerMode == MultiplayerMode.FREE ? 2 : 4))
        {
            case 0:
                place = 407.7f;
                break;
            case 1:
                place = 403f;
                break;
            case 2:
                place = 397f;
                break;
            case 3:
                place = 392.4f;
                break;
        }
        return place;
    }
    #endregion

    #region Мой код для финиша и показа конечной таблицы и выяснения результата пользоватля
    public static void Finish()
    {
        // Needs a scene object named MAIN that carries this component.
        GameObject.Find("MAIN").GetComponent<PhotonManagerGame>().SendFinish();
    }

    public void SendFinish()
    {
        // Kept in server time so SendFinishRPC can compare it with the remote times.
        finishTime = PhotonNetwork.time;
        topUsers.Add(new UserTop(PhotonManagerLobby.usersList[0].nickName, finishTime));
        // The place is the number of finishers known so far, including this one; with two remote
        // finishes already received it is 3.
        myTop = topUsers.Count;
        // Sent to Others without buffering, so only players in the room now receive it.
        photonView.RPC("SendFinishRPC", PhotonTargets.Others, PhotonManagerLobby.usersList[0].nickName, finishTime);
    }

    private struct UserTop
    {
        public string nickName;
        public double timeFinish;

        public UserTop(string _nickName, double _timeFinish)
        {
            nickName = _nickName;
            timeFinish = _timeFinish;
        }
    }
    /// <summary>
    /// Stays 0 until the local player finishes.
    /// </summary>
    private double finishTime;
    [PunRPC]
    public void SendFinishRPC(string nickName, double time)
    {
        topUsers.Add(new UserTop(nickName, time));
        // After the local finish, the place is the count of finishers up to the local time.
        int top = 0;
        // Before the local finish, finishTime is 0, so no positive time counts and myTop is left
        // alone. For example, a local 95.0 against entries 90.2, 95.0 and 101.3 gives 2.
        for (int i = 0; i < topUsers.Count; i++)
        {
            if (finishTime >= topUsers[i].timeFinish)
            {
                top++;
            }
        }
        if (top > 0)
            myTop = top;
    }

    public static int GetMyTop()
    {
        return GameObject.Find("MAIN").GetComponent<PhotonManagerGame>().myTop;
    }
    #endregion

    #region Вход и выход игрирка в текущую игру
    private void OnPhotonPlayerConnected(PhotonPlayer other)
    {
        // SetInfoForMyPlayer publishes idBase and idCar as strings, hence the cast and int.Parse.
        PhotonManagerLobby.usersList.Add(new DataUser((string)other.CustomProperties["idBase"], int.Parse((string)other.CustomProperties["idCar"])
            , other.NickName, other.ID));
        SetPlayersRoomCustomProperties();
    }

    private void OnPhotonPlayerDisconnected(PhotonPlayer other)
    {
        List<DataUser> list = PhotonManagerLobby.usersList;
        // Matches on idLobby, which holds the Photon actor ID, and removes the first match only.
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].idLobby == other.ID)
            {
                list.RemoveAt(i);
                break;
            }
        }
        PhotonManagerLobby.usersList = list;

        if (PhotonNetwork.isMasterClient)
        {
            // Only the master removes the departed player's "player" + ID key.
            PhotonNetwork.room.CustomProperties.Remove("player" + other.ID);
        }

        SetPlayersRoomCustomProperties();
    }


    /// Обоюдоное изменение аватарок и цветов между всеми клиентами
    /// ключи:
    /// r = ставка
    /// p = строка в которой идет перечисление id пользователей, как был добавлен пользователь к серверу и присоединился в текущей комнате
    /// m = режим просто каст во множ. MultiplayerMode

    private void SetPlayersRoomCustomProperties()
    {
        // Only the master rebuilds "p", the ordered list of user ids.
        if (PhotonNetwork.isMasterClient)
        {
            string p = string.Empty;
            for (int i = 0; i < PhotonManagerLobby.usersList.Count; i++)
            {
                // For ids a, b and c this gives "a;b;c", with no trailing separator.
                p += PhotonManagerLobby.usersList[i].idBase + (i + 1 < PhotonManagerLobby.usersList.Count ? ";" : string.Empty);
            }
            // The whole current property table is sent back with "p" replaced.
            ExitGames.Client.Photon.Hashtable hs = PhotonNetwork.room.CustomProperties;
            hs["p"] = p;
            PhotonNetwork.room.SetCustomProperties(hs);
        }
    }

    /// <summary>
    /// Ids waiting for an avatar. CreateCar appends to it and the coroutine removes from the head.
    /// </summary>
    private List<string> ls_loadavatararray = new List<string>();
    IEnumerator CoroutineLoadAvatars()
    {
        bool run = true;
        // run is never cleared, so the loop lasts as long as the coroutine runs.
        while (run)
        {
            // Handles one queued id per pass, then waits one second.
            if (ls_loadavatararray.Count > 0)
            {
                List<DataUser> _usersList = PhotonManagerLobby.usersList;
                for (int i = 0; i < _usersList.Count; i++)
                {
                    if (_usersList[i].idBase == ls_loadavatararray[0])
                    {
                        if (!_usersList[i].isLoadAvatar)
                        {
                            bool isLoaded = false;
                            WWW www = new WWW(cs_main.url_server + "RTDO_getAvatar.php?playerid=" + ls_loadavatararray[0]);
                            // Polls once per frame until the request is done.
                            while (!isLoaded)
                            {
                                if (www.isDone)
                                {
                                    if (www.error == null)
                                    {
                                        try
                                        {
                                            isLoaded = true;
                                            // Checks again by index because the list may have
                                            // changed during the wait, for example when a player
                                            // disconnects.
                                            if (PhotonManagerLobby.usersList[i].idBase == ls_loadavatararray[0])
                                            {
                                                Texture2D tex = TextureScale.Base64ToTexture2D(www.text);
                                                // The sprite rect is a fixed 128x128, so a smaller
                                                // texture throws, and the catch below swallows it.
                                                Sprite sprite = Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));

                                                PhotonManagerLobby.usersList[i].avatar = sprite;
                                                PhotonManagerLobby.usersList[i].go_info.avatar.sprite = sprite;

                                                PhotonManagerLobby.usersList[i].isLoadAvatar = true;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    // A failed request also ends the wait, and there is no retry.
                                    isLoaded = true;
                                }
                                else
                                {
                                    yield return null;
                                }
                            }
                        }
                        break;
                    }
                }
                // The head is removed whether or not a user matched or an avatar loaded.
                ls_loadavatararray.RemoveAt(0);
            }
            yield return new WaitForSeconds(1);
        }
        yield return null;
    }
    #endregion

    #region Cancel

    public void DisconnectRoom()
    {
        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.LeaveRoom();
        }
    }
    #endregion

    #region SetColors
    /// <summary>
    /// The master takes the color index from MapLine and sends it only to the owner of the car.
    /// </summary>
    private void SetColors(int mCarID, int playerID)
    {
        //отправляем запрос клиенту на выбор цвета этой папени
        photonView.RPC("AcceptColor", PhotonPlayer.Find(playerID), GetComponent<MapLine>().GetIndexColorForNewPlayer(), mCarID);

    }


    [PunRPC]
    void AcceptColor(int indexColor, int photonCarID)
    {
        // The owner broadcasts to AllBuffered, so every client, including late joiners, adds the
        // car to MapLine.
        photonView.RPC("SetColorPlayer", PhotonTargets.AllBuffered, indexColor, photonCarID);
    }


    [PunRPC]
    void SetColorPlayer(int indexColor, int photonCarID)
    {
        GetComponent<MapLine>().AddNewPlayer(indexColor, photonCarID);
    }
    #endregion
}
