/*
 * Runs the multiplayer menu on top of Photon. It handles quick matching into rated or free rooms,
 * creating a room from dropdown settings, browsing rooms by mode or by friends, and the in-room
 * lobby screen. The shared state is PhotonManagerLobby.usersList: index 0 is the local player,
 * OnJoinedRoom appends the other players, and disconnects remove them. UpdateUsers draws that list
 * into four slots, and LoadAvatar fills in avatars fetched over HTTP. Room settings travel in room
 * custom properties: "r" holds the rate, "p" the player ids, "daytime" the time of day, and "m"
 * the mode name is read back. Photon callbacks trigger the refreshes, and Start must run first
 * because it fills the dropdowns that the other handlers index into.
 */
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class cs_Lobby : Photon.MonoBehaviour
{

    /// <summary>
    /// Menu controller whose WindowUI string decides which refreshes Update and UpdateLobbys
    /// actually perform.
    /// </summary>
    public cs_menuui menu;
    public GameObject mp_photon_load;
    public GameObject mp_list_load;
    public PhotonManagerLobby managerLobby;
    public Transform trCreateLobby;
    public GameObject LobbyCreateLoading;
    /// <summary>
    /// The three create-room dropdowns are found under trCreateLobby in Start instead of being
    /// assigned in the inspector.
    /// </summary>
    Dropdown input_modes;
    Dropdown input_time;
    Dropdown input_rate;
    /// <summary>
    /// Four slot parents for the lobby player cards; UpdateUsers keeps exactly one child in each
    /// slot.
    /// </summary>
    public Transform[] Users;
    public GameObject prefab_user;
    public GameObject prefab_none;
    public GameObject prefab_invite;
    public Sprite AvatarDefault;
    public Transform lobbysParent;
    public GameObject prefab_lobby_item;
    /// <summary>
    /// Room-list filter; option 0 means all modes, so option k stands for mode k - 1.
    /// </summary>
    public Dropdown input_lobby_mode;
    public Text NameLobbyNick;
    public Text createLobbyText;

    void Start()
    {
        // Option indexes in input_modes are cast straight to MultiplayerMode, so options must be
        // added in the same order GetStringsMode returns them.
        input_modes = trCreateLobby.Find("game_mode/layout/Dropdown").GetComponent<Dropdown>();
        string[] modes = PhotonManagerLobby.GetStringsMode();
        // "All" is inserted before the loop so every real mode sits one index higher in the filter
        // than in input_modes.
        input_lobby_mode.options.Add(new Dropdown.OptionData(Lang.Get("mp_mode_ALL")));
        for (int i = 0; i < modes.Length; i++)
        {
            // Localized mode strings hold "name/number"; part 0 is the display name, and
            // DropChangeNumber uses part 1.
            Dropdown.OptionData op = new Dropdown.OptionData(Lang.Get("mp_mode_" + modes[i]).Split('/')[0]);
            input_modes.options.Add(op);
            input_lobby_mode.options.Add(op);
        }

        input_time = trCreateLobby.Find("time_mode/layout/Dropdown").GetComponent<Dropdown>();
        input_time.options.Add(new Dropdown.OptionData(Lang.Get("mp_daytime_auto")));
        input_time.options.Add(new Dropdown.OptionData(Lang.Get("mp_daytime_day")));
        input_time.options.Add(new Dropdown.OptionData(Lang.Get("mp_daytime_night")));

        input_rate = trCreateLobby.Find("rate_mode/layout/Dropdown").GetComponent<Dropdown>();
        // Only the existing first option is relabelled, so index 0 always means no rate;
        // CreateLobby parses any other option's text as a number.
        input_rate.options[0].text = Lang.Get("mp_rate_none");
        // Rate stays locked until DropChangeNumber runs for a mode other than FREE.
        input_rate.interactable = false;
        // The second argument to Lang.Get is a red "closed" tag that the localized info text can
        // embed.
        createLobbyText.text = Lang.Get("info_mode_" + (MultiplayerMode)input_modes.value, "<color=#ff0000>[" + Lang.Get("info_mode_close") + "] </color>");
    }

	/// <summary>
	/// Quick match: activates the chosen car, sets the "_ismp" flag, then picks a random unrated
	/// room of any mode.
	/// </summary>
	public void StartRandomGame()
	{
        GetComponent<CarManager>().carSettings[DataTransfer.Inst.idCar].Activate();
        PlayerPrefs.SetString("_ismp", "True");
		RoomInfo[] rooms = managerLobby.roomsList;
		RandomRoom (rooms);
	}
	/// <summary>
	/// Recursive random pick. A room whose rate "r" is not "0" is dropped from a copy and the pick
	/// repeats, so each call shrinks the array by one. When the array empties, it falls back to
	/// free roam.
	/// </summary>
	void RandomRoom(RoomInfo[] rooms)
	{
		if(rooms.Length > 0)
		{
			RoomInfo room = rooms[Random.Range(0,rooms.Length)];
			// Assumes every listed room carries an "r" property; rated rooms are skipped so quick
			// match never charges a rate.
			if(room.CustomProperties["r"].ToString()=="0")
			{
				mp_list_load.SetActive(true);
				managerLobby.JoinRoom(room.Name);
			}else{
				List<RoomInfo> rest = new List<RoomInfo>(rooms);
				rest.Remove(room);
				RandomRoom(rest.ToArray());
			}
		}else{
			mp_list_load.SetActive(true);
			StartRandomFree ();
		}
	}


	/// <summary>
	/// Joins the first FREE room that is not full. If there are no FREE rooms, it joins or creates
	/// the shared "RTD Online" room with auto daytime. If every FREE room is full, it creates a new
	/// numbered room with day time.
	/// </summary>
	public void StartRandomFree()
	{
        GetComponent<CarManager>().carSettings[DataTransfer.Inst.idCar].Activate();
        PlayerPrefs.SetString("_ismp", "True");
		RoomInfo[] rooms = managerLobby.GetRoomsMode (MultiplayerMode.FREE);
		foreach(RoomInfo room in rooms) 
		{
			if(room.PlayerCount != room.MaxPlayers)
			{
				managerLobby.JoinRoom (room.Name);
				return;
			}
		}
		if (rooms.Length == 0)
		{
			ExitGames.Client.Photon.Hashtable cp = new ExitGames.Client.Photon.Hashtable ();
			cp ["r"] = 0;
			// Seeds "p" with the local player's id; SetPlayersRoomCustomProperties later rewrites
			// it with everyone's ids.
			cp ["p"] = PhotonManagerLobby.usersList[0].idBase;
			cp ["daytime"] = "auto";
			managerLobby.JoinOrCreateRoom ("RTD Online", MultiplayerMode.FREE, cp);
		}else
		{
			ExitGames.Client.Photon.Hashtable cp = new ExitGames.Client.Photon.Hashtable ();
			cp ["r"] = 0;
			cp ["p"] = PhotonManagerLobby.usersList[0].idBase;
			cp ["daytime"] = "day";
			// The cast applies before the modulo: a network time of 12345.6 gives 12345 % 1000 =
			// 345, so the name is "RTD #345". Two players creating rooms in the same second pick
			// the same name and both join it.
			string name = "RTD #" + (int)PhotonNetwork.time % 1000;
			managerLobby.JoinOrCreateRoom (name, MultiplayerMode.FREE, cp);
		}
	}

    /// <summary>
    /// Photon callback: the master rewrites the player-id list, then the slots and any missing
    /// avatars are refreshed.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer other)
    {
        SetPlayersRoomCustomProperties();
        UpdateUsers();
        StartCoroutine(LoadAvatar());
    }

    /// <summary>
    /// Only the master client publishes "p" and can press Start; other clients get a disabled
    /// button with a waiting label. It runs on join, player changes and master switch, so the
    /// button follows whoever is master.
    /// </summary>
    void SetPlayersRoomCustomProperties()
    {
        if (PhotonNetwork.isMasterClient)
        {
            string idplayers = string.Empty;
            for (int i = 0; i < PhotonManagerLobby.usersList.Count; i++)
            {
                // Joins ids with ";" without a trailing separator, e.g. ids a, b, c give "a;b;c".
                // UpdateLobbys splits on the same separator to find friends' rooms.
                idplayers += PhotonManagerLobby.usersList[i].idBase + ((i + 1 < PhotonManagerLobby.usersList.Count) ? ";" : string.Empty);
            }
            // Writes back the room's own property table with only "p" changed, leaving rate, mode
            // and daytime untouched.
            ExitGames.Client.Photon.Hashtable cp = PhotonNetwork.room.CustomProperties;
            cp["p"] = idplayers;
            PhotonNetwork.room.SetCustomProperties(cp);

            butStart.interactable = true;
            butStart.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = Lang.Get("mp_lobby_startgame");
        }
        else
        {
            butStart.interactable = false;
            butStart.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = Lang.Get("mp_lobby_startwait");
        }
    }

    /// <summary>
    /// A new master must take over the Start button and the "p" bookkeeping.
    /// </summary>
    void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        SetPlayersRoomCustomProperties();
    }

    /// <summary>
    /// Rebuilds all four slots from usersList. A slot below the mode's player limit gets a player
    /// card if a user fills it and an invite button otherwise, and slots beyond the limit get a
    /// placeholder. A 2-player mode with one user shows a card, an invite, and two placeholders.
    /// </summary>
    public void UpdateUsers()
    {
        ExitGames.Client.Photon.Hashtable cp = PhotonNetwork.room.CustomProperties;
        int maxPlayers = managerLobby.GetMaxPlayersForMode(PhotonManagerLobby.GetMode((string)cp["m"]));
        int masterClientID = PhotonNetwork.room.MasterClientId;
        List<DataUser> users = PhotonManagerLobby.usersList;
        List<cs_friends.Friend> friends = GetComponent<cs_friends>().friends;

        for (int i = 0; i < 4; i++)
        {
            // Destroy is deferred to the end of the frame, so the old card still counts as a child
            // until then.
            if (Users[i].childCount != 0)
                Destroy(Users[i].GetChild(0).gameObject);

            if(i < maxPlayers)
            {
                if(i < users.Count)
                {
                    Transform user = Instantiate(prefab_user, Users[i]).transform;
                    cs_LobbyInfo info = user.GetComponent<cs_LobbyInfo>();
                    // Users without a fetched avatar show the default until LoadAvatar or a
                    // friend's avatar replaces it.
                    if(users[i].avatar == null)
                    {
                        users[i].avatar = AvatarDefault;
                    }

                    // load avatar from friends
                    for (int f = 0; f < friends.Count; f++)
                    {
                        // Friends are matched by nickname; a match whose avatar is already loaded
                        // also marks the user so LoadAvatar skips the download.
                        if (friends[f].Name == users[i].nickName)
                        {
                            if (friends[f].isAvatarLoad)
                            {
                                users[i].avatar = friends[f].Avatar;
                                users[i].isLoadAvatar = true;
                            }
                            break;
                        }
                    }
                    // end load avatar from friends

                    info.Avatar.sprite = users[i].avatar;
                    info.Name.text = users[i].nickName;
                    var carSettings = GetComponent<CarManager>().carSettings;
                    int idCar = users[i].idCar;
                    // Out-of-range car ids leave the prefab's default car image instead of
                    // throwing.
                    if (idCar >= 0 && idCar < carSettings.Count)
                    {
                        info.Car.sprite = carSettings[idCar].sprite;
                    }
                    // The crown shows on the card whose Photon actor id equals the room's master
                    // id.
                    info.Master.gameObject.SetActive(masterClientID == users[i].idLobby);
                }
                else
                {
                    Transform user = Instantiate(prefab_invite, Users[i]).transform;
                    // Each new invite slot toggles the invite window; the listener lives on the
                    // fresh instance, so it is not added twice.
                    user.GetComponent<Button>().onClick.AddListener(() => {
                        GameObject.Find("Sounds").GetComponent<cs_Sound>().sound_click();
                        OpenIviteFriends();
                    });
                }
            }
            else
            {
                Transform user = Instantiate(prefab_none, Users[i]).transform;
            }
        }
        // Hides invite entries for friends now in the room.
        UpdateFriendList();
    }

    /// <summary>
    /// Validates the create form in order: the rate must not exceed the player's money, the name
    /// must be non-empty, and the mode must not be DROPOUT or DRAG. Only then does it show the
    /// loader and ask the manager to create the room.
    /// </summary>
    public void CreateLobby()
    {
        string name = trCreateLobby.Find("name_lobby/layout/InputField").GetComponent<InputField>().text;
        ExitGames.Client.Photon.Hashtable map = new ExitGames.Client.Photon.Hashtable();

        // Option 0 is "none" and maps to rate 0; other options hold numeric text such as "100",
        // which becomes 100.
        if (input_rate.value == 0)
            map["r"] = 0;
        else
            map["r"] = int.Parse(input_rate.options[input_rate.value].text);
        // The check runs even for rate 0, so a negative balance would block creating a free room.
        if ((int)map["r"] <= MoneyTransaction.GetMoney())
        {
            if (name.Length > 0)
            {
                MultiplayerMode mode = (MultiplayerMode)input_modes.value;
                // These two modes are shown in the list but refused here with the "mode closed"
                // popup.
                if(mode == MultiplayerMode.DROPOUT || mode == MultiplayerMode.DRAG)
                {
                    cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("info_mode_close"));
                    return;
                }
                switch (input_time.value)
                {
                    case 0: map["daytime"] = "auto"; break;
                    case 1: map["daytime"] = "day"; break;
                    case 2: map["daytime"] = "night"; break;
                    default: map["daytime"] = "auto"; break;
                }
                // "p" starts empty; once the creator joins, SetPlayersRoomCustomProperties fills
                // it as master.
                map["p"] = string.Empty;
                LobbyCreateLoading.SetActive(true);
                managerLobby.CreateNewRoom(name, mode, map);
            }
            else
            {
                cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_lobbynameisnull"));
            }
        }else
        {
            cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_fewmoneyforrate"));
        }
    }

    /// <summary>
    /// Photon callback after any join or create. It records the local actor id in slot 0 and
    /// appends the other players. FREE rooms load the game scene directly, and other modes open the
    /// lobby screen and fill it from the room properties.
    /// </summary>
    void OnJoinedRoom()
    {
        menu.inLobby = true;
        // The local avatar is treated as already loaded so LoadAvatar never fetches it.
        PhotonManagerLobby.usersList[0].isLoadAvatar = true;
        PhotonManagerLobby.usersList[0].idLobby = PhotonNetwork.player.ID;
        string name = PhotonNetwork.room.Name;
        ExitGames.Client.Photon.Hashtable cp = PhotonNetwork.room.CustomProperties;

        // Must run before UpdateUsers so the slots include players already in the room.
        LoadInfoPlayers();

        if(PhotonManagerLobby.GetMode(cp["m"].ToString()) == MultiplayerMode.FREE)
        {
            managerLobby.LoadScene("scene_Game");
        }
        else
        {
            menu.ui_openUI("UI_Lobby");
            LobbyCreateLoading.SetActive(false);
            mp_list_load.SetActive(false);
            FindObjectOfType<cs_notices>().Loading.SetActive(false);
            GameObject.Find("Lobby_Info_name/Title/Text").GetComponent<Text>().text = name;
            GameObject.Find("Lobby_Info_mode/Title/Text").GetComponent<Text>().text = Lang.Get("mp_mode_" + cp["m"]).Split('/')[0];
            byte maxPlayers = managerLobby.GetMaxPlayersForMode(PhotonManagerLobby.GetMode((string)cp["m"]));
            // int plus string concatenates: a mode for 8 players shows "2 - 8", and a 2-player
            // mode shows just "2".
            GameObject.Find("Lobby_Info_players/Title/Text").GetComponent<Text>().text = 2 + (maxPlayers != 2 ? " - " + maxPlayers : string.Empty);
            GameObject.Find("Lobby_Info_daytime/Title/Text").GetComponent<Text>().text = Lang.Get("mp_daytime_" + cp["daytime"]);
            // Reads "r" as a boxed int, which holds for rooms whose "r" was stored as an int.
            GameObject.Find("Lobby_Info_rates/Title/Text").GetComponent<Text>().text = string.Empty + ((int)cp["r"] == 0 ? Lang.Get("mp_rate_none") : string.Empty + (int)cp["r"]);

            // Clears invite entries from any previous lobby before rebuilding them from the
            // friends list.
            for (int i = 0; i < InviteItems.childCount; i++)
            {
                Destroy(InviteItems.GetChild(i).gameObject);
            }

            List<cs_friends.Friend> friends = GetComponent<cs_friends>().friends;
            foreach (cs_friends.Friend fr in friends)
            {
                Transform item = Instantiate<Transform>(prefab_friend, InviteItems);
                cs_invite_item option = item.GetComponent<cs_invite_item>();
                option.Nickname.text = fr.Name;
                option.Avatar.sprite = fr.Avatar;
                // A friend counts as online when the Second value is under 300; SendInviteTo only
                // sends to entries marked online.
                option.Online.enabled = fr.Second < 300;
                option.ID = int.Parse(fr.ID);
                item.GetComponent<Button>().onClick.AddListener(() => {
                    // The room name is read when the button is clicked, not when the entry is
                    // built.
                    SendInviteTo(item.GetComponent<Button>(), fr.ID, PhotonNetwork.room.Name, option.Online, fr.Name);
                    GameObject.Find("Sounds").GetComponent<cs_Sound>().sound_click();
                });
            }

            UpdateUsers();
            SetPlayersRoomCustomProperties();
            StartCoroutine(LoadAvatar());
        }
    }

    /// <summary>
    /// Shows every invite entry, then hides those whose nickname matches a user in the room. Index
    /// 0, the local player, is skipped.
    /// </summary>
    void UpdateFriendList()
    {
        List<DataUser> users = PhotonManagerLobby.usersList;
        foreach (Transform fr in InviteItems)
        {
            fr.gameObject.SetActive(true);
            for (int c = 1; c < users.Count; c++)
            {
                if (fr.GetComponent<cs_invite_item>().Nickname.text == users[c].nickName)
                {
                    fr.gameObject.SetActive(false);
                    break;
                }
            }
        }
    }


    /// <summary>
    /// Builds a DataUser for each other player from their Photon custom properties. "idCar" is
    /// expected as a numeric string, and the actor id becomes idLobby for later matching.
    /// </summary>
    void LoadInfoPlayers()
    {
        for (int i = 0; i < PhotonNetwork.otherPlayers.Length; i++)
        {
            PhotonManagerLobby.usersList.Add(new DataUser(
                 (string)PhotonNetwork.otherPlayers[i].CustomProperties["idBase"],
                int.Parse((string)PhotonNetwork.otherPlayers[i].CustomProperties["idCar"]),
                PhotonNetwork.otherPlayers[i].NickName,
                PhotonNetwork.otherPlayers[i].ID
            ));
        }
    }

    /// <summary>
    /// Mode dropdown handler. It writes the mode's number part, part 1 of the localized
    /// "name/number" string, into the given label and refreshes the mode info text. It unlocks the
    /// rate for every mode except FREE, where the rate is reset to none.
    /// </summary>
    public void DropChangeNumber(Text number)
    {
        number.text = Lang.Get("mp_mode_" + PhotonManagerLobby.GetStringMode((MultiplayerMode)input_modes.value)).Split('/')[1];
        createLobbyText.text = Lang.Get("info_mode_" + (MultiplayerMode)input_modes.value, "<color=#ff0000>[" + Lang.Get("info_mode_close") + "] </color>");
        input_rate.interactable = true;
        switch ((MultiplayerMode)input_modes.value)
        {
            case MultiplayerMode.FREE:
                input_rate.value = 0;
                input_rate.interactable = false;
                break;
        }
    }

    /// <summary>
    /// Seconds since the last periodic friend refresh; it accumulates every frame and resets only
    /// when a refresh fires.
    /// </summary>
    float timer = 0;

    void Update()
    {
        timer += Time.deltaTime;
        if(menu.WindowUI == "UI_GameModes")
        {
            // Shows the Photon loading overlay on the mode screen while the manager is
            // disconnected.
            mp_photon_load.SetActive(!managerLobby.isConnected);
        }
        // Re-polls friends' online state every 60 seconds, but only while the invite window is
        // open in the lobby.
        if (menu.WindowUI == "UI_Lobby" && InviteWindow.activeSelf && timer > 60)
        {
            timer = 0;
            StartCoroutine(LoadOnlineFriend());
        }
    }

    /// <summary>
    /// Photon callback: removes the first user with the leaving actor's id, then redraws the slots
    /// and lets the master republish "p".
    /// </summary>
    void OnPhotonPlayerDisconnected(PhotonPlayer other)
    {
        List<DataUser> users = PhotonManagerLobby.usersList;
        for (int i = 0; i < users.Count; i++)
        {
            if (users[i].idLobby == other.ID)
            {
                users.RemoveAt(i);
                break;
            }
        }
        UpdateUsers();
        SetPlayersRoomCustomProperties();
    }

    /// <summary>
    /// Keeps only usersList[0], the local player, so the next join rebuilds the others from
    /// scratch, then leaves the room and returns to car selection.
    /// </summary>
    public void DisconnectFromLobby()
    {
        PhotonManagerLobby.usersList.RemoveRange(1, PhotonManagerLobby.usersList.Count- 1);
        managerLobby.DisconnectRoom();
        menu.inLobby = false;
        menu.ui_openUI("null");
        menu.ui_changeposition("pivot_SelectCar");
    }


    /// <summary>
    /// Fetches avatars one at a time for users not yet loaded, polling each request every 0.2
    /// seconds until it is done. Failures only log, and the user stays unloaded, so a later call
    /// retries.
    /// </summary>
    IEnumerator LoadAvatar()
    {
        List<DataUser> users = PhotonManagerLobby.usersList;
        for (int i = 0; i < users.Count; i++)
        {
            int id = users[i].idLobby;
            if (!users[i].isLoadAvatar)
            {
                bool isload = false;
                WWW www_loadavatar = new WWW(cs_main.url_server + "RTDO_getAvatar.php?playerid=" + users[i].idBase);
                while (!isload)
                {
                    if (www_loadavatar.isDone)
                    {
                        if (www_loadavatar.error == null)
                        {
                            try
                            {
                                // While the request was pending, users may have joined or left.
                                // The user is re-found by actor id, and its slot is re-found by
                                // the nickname on each card.
                                int userIndex = -1;
                                int userSlot = -1;
                                for (int x = 0; x < users.Count; x++)
                                {
                                    if (users[x].idLobby == id)
                                    {
                                        userIndex = x;
                                    }
                                    if (users[i].nickName == Users[x].GetChild(0).GetComponent<cs_LobbyInfo>().Name.text)
                                    {
                                        userSlot = x;
                                    }
                                }
                                if (userIndex != -1 && userSlot != -1)
                                {
                                    Texture2D avatar = TextureScale.Base64ToTexture2D(www_loadavatar.text);
                                    // Cuts a 128x128 sprite from the decoded texture, so the
                                    // server image is expected to be at least that size.
                                    Sprite _loadavatar = Sprite.Create(avatar, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
                                    PhotonManagerLobby.usersList[i].avatar = _loadavatar;
                                    Users[userSlot].GetChild(0).GetComponent<cs_LobbyInfo>().Avatar.sprite = _loadavatar;
                                    users[i].isLoadAvatar = true;
                                }
                            }
                            catch
                            {
                                Debug.Log("Avatar is null");
                            }

                            yield return null;
                        }
                        else
                        {
                            Debug.Log("Avatar load error");
                            yield return null;
                        }
                        isload = true;
                    }
                    yield return new WaitForSeconds(0.2f);
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Selected list tab: 1 is the friends view, 2 the create-room form, and any other value the
    /// plain room list.
    /// </summary>
    int listTab = 0;
    /// <summary>
    /// Opens the create form on tab 2, prefilled with a localized name plus a number from network
    /// time modulo 1000. Any other tab opens the room list.
    /// </summary>
    public void OpenListOrCreateLobby()
    {
        if (listTab != 2)
        {
            menu.ui_openUI("UI_LobbyList");
            OpenListLobby();
        }
        else
        {
            menu.ui_openUI("UI_CreateLobby");
            string name = Lang.Get("mpmode_lobby") + " #" + (int)PhotonNetwork.time % 1000;
            trCreateLobby.Find("name_lobby/layout/InputField").GetComponent<InputField>().text = name;
        }
    }

    /// <summary>
    /// Ignores clicks on the already selected tab, so the create form name is not regenerated by
    /// re-clicking.
    /// </summary>
    public void TabSwitch(int itab)
    {
        if (listTab != itab)
        {
            listTab = itab;
            OpenListOrCreateLobby();
        }
    }

    public void OpenListLobby()
    {
        // Tab children are tinted by index, so their order under ListTabs must match the listTab
        // values.
        Color select = cs_main.hexToColor("2BC996");
        Color normal = cs_main.hexToColor("8F8F8F");
        Transform tabs = GameObject.Find("ListTabs").transform;
        for (int i = 0; i < tabs.childCount; i++)
        {
            tabs.GetChild(i).GetChild(0).GetComponent<Image>().color = (i == listTab ? select : normal);
        }
        UpdateLobbys();
    }
    

    /// <summary>
    /// Photon callback whenever the room list changes; it does nothing unless the list window is
    /// open.
    /// </summary>
    void OnReceivedRoomListUpdate()
    {
        UpdateLobbys();
    }

    /// <summary>
    /// Destroys and rebuilds the list. With filter 0, all rooms are listed; otherwise only rooms of
    /// mode filter - 1. In the friends tab, a room appears once for each friend whose id is in the
    /// room's "p". Otherwise each room appears under its own name.
    /// </summary>
    public void UpdateLobbys()
    {
        if (menu.WindowUI == "UI_LobbyList")
        {
            int modejoin = input_lobby_mode.value;
            bool joinFriend = listTab == 1;
            if (joinFriend)
            {
                NameLobbyNick.text = Lang.Get("friend_name");
            }
            else
            {
                NameLobbyNick.text = Lang.Get("mp_namelobby");
            }

            cs_Sound sound = GameObject.Find("Sounds").GetComponent<cs_Sound>();
            for (int i = 0; i < lobbysParent.childCount; i++)
            {
                Destroy(lobbysParent.GetChild(i).gameObject);
            }

            RoomInfo[] rooms;
            if (modejoin == 0)
            {
                input_lobby_mode.transform.parent.GetComponent<Text>().text = Lang.Get("mp_lobby_topic_mode", Lang.Get("mp_mode_ALL").Split('/')[0]);
                rooms = managerLobby.roomsList;
            }else
            {
                input_lobby_mode.transform.parent.GetComponent<Text>().text = Lang.Get("mp_lobby_topic_mode", Lang.Get("mp_mode_" + PhotonManagerLobby.GetStringMode((MultiplayerMode)(modejoin - 1))).Split('/')[0]);
                rooms = managerLobby.GetRoomsMode((MultiplayerMode)(modejoin - 1));
            }

            List<cs_friends.Friend> friends = GetComponent<cs_friends>().friends;
            // For "all" or the first mode filter, the shared "RTD Online" room is always offered;
            // if it does not exist yet, a placeholder entry creates it on click.
            if (modejoin == 0 || modejoin == 1)
            {
                if (!joinFriend)
                {
                    bool isCreateffRoom = true;
                    string nameff = "RTD Online";
                    foreach (RoomInfo room in rooms)
                    {
                        if (room.Name == nameff)
                        {
                            isCreateffRoom = false;
                            break;
                        }
                    }
                    if (isCreateffRoom)
                        CreateFakeItemLobby(nameff);
                }
            }
            foreach (RoomInfo room in rooms)
            {
                if (joinFriend)
                {
                    // With no friends the method returns, so the friends tab stays empty.
                    if (friends.Count == 0)
                        return;
                    string[] frs = room.CustomProperties["p"].ToString().Split(';');
                    for (int i = 0; i < frs.Length; i++)
                    {
                        foreach (cs_friends.Friend fr in friends)
                        {
                            if (fr.ID == frs[i])
                            {
                                CreateItemLobby(room, true, fr.Name, fr.Avatar);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    CreateItemLobby(room, false, room.Name);
                }
            }

        }
    }

    /// <summary>
    /// Builds a list entry for a room that may not exist yet, showing 0 players. Clicking it runs
    /// JoinOrCreateRoom with unrated, auto-daytime properties, guarded by the same money check.
    /// </summary>
    void CreateFakeItemLobby(string name, MultiplayerMode mode = MultiplayerMode.FREE, int maxplayer = 8, int rate = 0)
    {
        cs_LobbyInfo item = Instantiate(prefab_lobby_item, lobbysParent).GetComponent<cs_LobbyInfo>();
        item.Name.text = name;
        item.Mode.text = Lang.Get("mp_mode_" + mode).Split('/')[0];
        item.Rate.text = rate == 0 ? Lang.Get("mp_rate_none") : string.Empty + rate;
        item.Players.text = "0 / " + maxplayer;
        ExitGames.Client.Photon.Hashtable cp = new ExitGames.Client.Photon.Hashtable();
        cp["r"] = 0;
        cp["p"] = PhotonManagerLobby.usersList[0].idBase;
        cp["daytime"] = "auto";
        item.Connect.onClick.AddListener(() =>
        {
            FindObjectOfType<cs_Sound>().sound_click();
            if (rate <= MoneyTransaction.GetMoney())
            {
                mp_list_load.SetActive(true);
                managerLobby.JoinOrCreateRoom(name, mode, cp);
            }
            else
            {
                cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_fewmoneyforrate"));
            }
        });
    }

    /// <summary>
    /// Builds a list entry from a live room. The avatar only shows in the friends view, and the
    /// rate is checked against the player's money when clicked, not when listed.
    /// </summary>
    void CreateItemLobby(RoomInfo room, bool isFriends = false, string name = "", Sprite avatar = null)
    {
        cs_LobbyInfo item = Instantiate(prefab_lobby_item, lobbysParent).GetComponent<cs_LobbyInfo>();
        item.Avatar.enabled = isFriends;
        string rate = room.CustomProperties["r"].ToString();
        if (avatar != null) 
        {
            item.Avatar.sprite = avatar;
        }
        item.Name.text = name;
        item.Mode.text = Lang.Get("mp_mode_" + room.CustomProperties["m"]).Split('/')[0];
        item.Rate.text = rate == "0" ? Lang.Get("mp_rate_none") : rate;
        item.Players.text = room.PlayerCount + " / " + room.MaxPlayers;
        item.Connect.onClick.AddListener(() => {
            FindObjectOfType<cs_Sound>().sound_click();
            // Parses the "r" text at click time; rate "0" always passes unless money is negative.
            if (int.Parse(rate) <= MoneyTransaction.GetMoney())
            {
                mp_list_load.SetActive(true);
                managerLobby.JoinRoom(room.Name);
            }
            else
            {
                cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_fewmoneyforrate"));
            }
        });
    }

    /// <summary>
    /// Static error sink: shows a localized popup for the error code and hides every loading
    /// overlay this class controls, so a failed join or create never leaves a spinner up.
    /// </summary>
    public static void GetError(short code)
    {
        cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("error_" + code));
        cs_Lobby loby = FindObjectOfType<cs_Lobby>();
        loby.LobbyCreateLoading.SetActive(false);
        loby.mp_list_load.SetActive(false);
        loby.mp_photon_load.SetActive(false);
        FindObjectOfType<cs_notices>().Loading.SetActive(false);
        if (GameObject.Find("LoadingWindow") != null)
        {
            GameObject.Find("LoadingWindow").SetActive(false);
        }
    }

    public GameObject InviteWindow;
    public Transform InviteItems;
    public Transform prefab_friend;
    public Button butStart;
    /// <summary>
    /// Toggles the invite window; online state is fetched only when it opens.
    /// </summary>
    public void OpenIviteFriends()
    {
        InviteWindow.SetActive(!InviteWindow.activeSelf);
        if (InviteWindow.activeSelf)
        {
            StartCoroutine(LoadOnlineFriend());
        }
    }
    /// <summary>
    /// Parses the friends response. Text up to the first "!" is dropped, each non-empty line is a
    /// set of key→value pairs joined by "↔", and parsing stops at the first empty line. The entry
    /// with a matching "Id" gets its online mark from "Second" &lt; 300.
    /// </summary>
    void UpdateFriendList(string str)
    {
        List<cs_friends.Friend> friends = GetComponent<cs_friends>().friends;
        str = str.Substring(str.IndexOf("!") + 1);
        string[] lines = str.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            ExitGames.Client.Photon.Hashtable line = new ExitGames.Client.Photon.Hashtable();
            if (lines[i] == string.Empty) break;
            string[] items = lines[i].Split('↔');
            for (int j = 0; j < items.Length; j++)
            {
                string[] sub = items[j].Split('→');
                // A duplicate key in one line makes Hashtable.Add throw.
                line.Add(sub[0], sub[1]);
            }
            foreach (Transform invite in InviteItems)
            {
                cs_invite_item option = invite.GetComponent<cs_invite_item>();
                if (string.Empty+option.ID == (string)line["Id"])
                {
                    // The assignment sets the online mark and the test reads it back; offline
                    // friends are moved to the end of the list.
                    if (!(option.Online.enabled = int.Parse((string)line["Second"]) < 300))
                    {
                        invite.SetAsLastSibling();
                    }
                    break;
                }
            }
        }
    }


    /// <summary>
    /// Polls the friends request every 0.2 seconds until done; on error the list keeps its previous
    /// online marks.
    /// </summary>
    IEnumerator LoadOnlineFriend()
    {
        WWW www_getfriends = new WWW(cs_main.url_server + "RTDO_getfriends.php?deviceid=" + cs_main.Identifier);
        bool isload = false;
        while (!isload)
        {
            if (www_getfriends.isDone)
            {
                if (www_getfriends.error == null)
                {
                    UpdateFriendList(www_getfriends.text);
                    yield return null;
                }
                isload = true;
            }
            yield return new WaitForSeconds(0.2f);
        }
        yield return null;
    }

    /// <summary>
    /// Offline friends get a popup instead. For online ones the button is disabled, so each entry
    /// sends at most one invite per lobby, and the request is fired without reading its response.
    /// </summary>
    public void SendInviteTo(Button but, string ID, string namelobby, Image online, string nameplayer)
    {
        if (online.enabled)
        {
            but.interactable = false;
            print("Invite to player with ID: " + ID + ". In room with name:" + namelobby);
            // The lobby name is URL-escaped because players type it freely.
            WWW sendInvite = new WWW(cs_main.url_server + "RTDO_friend.php?deviceid=" + cs_main.Identifier + "&friendid=" + ID + "&event=3&namelobby=" + WWW.EscapeURL(namelobby));
        }
        else{
            cs_PopUp.Show(Lang.Get("popup_error"), Lang.Get("popup_playeroffline",nameplayer));
        }
    }

    /// <summary>
    /// On regaining focus after losing the Photon connection, a player in a lobby is sent back to
    /// car selection with a notice, and then a reconnect starts either way.
    /// </summary>
    public void OnApplicationFocus(bool isFocus)
    {
        if (isFocus && !managerLobby.isConnected)
        {
            if (menu.inLobby)
            {
                managerLobby.DisconnectRoom();
                cs_PopUp.Show(Lang.Get("server_not_connect_title"),Lang.Get("server_leave_from_lobby"));
                menu.inLobby = false;
                menu.ui_openUI("null");
                menu.ui_changeposition("pivot_SelectCar");
            }
            managerLobby.Connect();
        }
    }

    /// <summary>
    /// The race starts only with at least two players in the room; the button is already limited to
    /// the master by SetPlayersRoomCustomProperties.
    /// </summary>
    public void StartGame()
    {
        if(PhotonNetwork.room.PlayerCount >= 2)
        {
            managerLobby.StartRace();
        }else{
            cs_PopUp.Show(Lang.Get("popup_error"),Lang.Get("error_fewplayers"));
        }
    }
}
