/*
 * Builds a two-board leaderboard from a server reply. OpenTop clears the rows and starts
 * GetTopList, which polls the request and passes its text to Parse. Parse adds one row per record
 * line and reads the last line as a footer holding the remaining time and the player's own place,
 * then starts LoadingAvatars to fetch each row's picture in turn. isTab picks the board (true asks
 * for "free", false for "race") and also picks which score field each row shows. Update ticks the
 * remaining time down in 20-second steps and reloads the board when it runs out.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class cs_TopList : MonoBehaviour
{
    public Transform parentItems;
    public Transform prefabItem;
    public Transform prefabItem_separator;

    public GameObject loading;

    public Button tab0;
    public Button tab1;

    public Text timeText;
    /// <summary>
    /// Seconds gathered toward the next 20-second countdown step.
    /// </summary>
    float timer;
    /// <summary>
    /// The player's own id, compared with each record's id to find the player in the list.
    /// </summary>
    string youidbase;
    /// <summary>
    /// Set when the player's row appears among the records, so Parse does not append a second
    /// own-place row.
    /// </summary>
    bool youintop;

    public bool isTab = true;
    /// <summary>
    /// Seconds left on the board; -9999999 means no countdown is running, which Update checks and
    /// GetTime sets when the time runs out.
    /// </summary>
    public int time = -9999999;

    public void OpenTop()
    {
        // Stops avatar fetching for the old rows before they are destroyed, so requests for the
        // replaced list stop.
        StopCoroutine("LoadingAvatars");
        youidbase = PrefsJSON.GetString("player", "asset");
        youintop = false;
        if (parentItems.childCount>0)
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same during the
            // loop and every child is reached.
            for (int i = 0; i < parentItems.childCount; i++)
            {
                Destroy(parentItems.GetChild(i).gameObject);
            }
        }

        GetComponent<cs_player>().UserProfile.SetActive(false);

        StartCoroutine("GetTopList");
    }

    public void ChangeTab()
    {
        var player = GetComponent<cs_player>();
        player.UserProfile.SetActive(false);
        // The disabled button marks the open board: with isTab true, tab0 is greyed out and the
        // free board is requested.
        isTab = !isTab;
        tab0.interactable = !isTab;
        tab1.interactable = isTab;
        OpenTop();
    }

    void Update()
    {
        if (time != -9999999)
        {
            // Time moves in 20-second jumps: 600 becomes 580 after 20 s and the label is redrawn;
            // at 20 it becomes 0, which reloads the board, shows the restart text through GetTime
            // and stops the countdown.
            timer += Time.deltaTime;
            if (timer > 20)
            {
                timer = 0;
                time -= 20;
                // At zero the countdown reloads the board; a time the server gives is only shown.
                if (time < 1)
                    OpenTop();
                GetTime(time);
            }
        }
    }

    void Parse(string text)
    {
        var sound = GameObject.Find("Sounds").GetComponent<cs_Sound>();
        // Records are separated by newlines, fields by ↔, and key from value by →. An empty line
        // ends parsing.
        var splitlines = text.Split("\n"[0]);
        for (int i = 0; i < splitlines.Length; i++)
        {
            // A new Hashtable per line, so each row's click handler captures its own record.
            Hashtable hs = new Hashtable();
            if (splitlines[i]==String.Empty)
            {
                break;
            }
            var lineSplit = splitlines[i].Split("↔"[0]);
            for (int j = 0; j < lineSplit.Length; j++)
            {
                var pair = lineSplit[j].Split("→"[0]);
                // A field without → throws on pair[1], and a repeated key throws from
                // Hashtable.Add.
                hs.Add(pair[0], pair[1]);
            }
            // Every line but the last is a ranked record with nick, id and both board scores; its
            // place is its 1-based line position.
            if (i < splitlines.Length-1)
            {
                var _item = Instantiate(prefabItem, parentItems);
                var item = _item.GetComponent<cs_topitem>();
                item.nick = hs["nick"].ToString();
                item.place = "" + (i + 1);
                item.score = hs[(isTab) ? "free" : "race"].ToString();
                item.idbase = hs["id"].ToString();
                // The player's own row is not clickable and takes the profile avatar at once;
                // isAvatarLoad true keeps LoadingAvatars from waiting on it.
                if (youidbase == hs["id"].ToString())
                {

                    _item.GetComponent<Button>().interactable = false;
                    youintop = true;
                    item.isAvatarLoad = true;
                    item.avatar = GetComponent<cs_player>().ProfileAvatar.sprite;
                }
                _item.GetComponent<Button>().onClick.AddListener(() => { ClickOnButton(hs["id"].ToString(), hs["nick"].ToString()); sound.sound_click(); });

            }
            else
            {
                // The last line is a footer: time holds the seconds left, and place and score hold
                // the player's own standing.
                time = int.Parse(hs["time"].ToString());
                GetTime(time);

                // When the player was not among the records, a separator and a non-clickable own
                // row are appended; a place of "0" is shown as ∞.
                if (!youintop)
                {
                    Instantiate(prefabItem_separator, parentItems);
                    var _item = Instantiate(prefabItem, parentItems);
                    var item = _item.GetComponent<cs_topitem>();
                    item.nick = PrefsJSON.GetString("player", "name");
                    item.place = hs["place"].ToString() == "0" ? "∞" : hs["place"].ToString();
                    item.score = hs["score"].ToString();
                    _item.GetComponent<Button>().interactable = false;
                    item.isAvatarLoad = true;
                    item.avatar = GetComponent<cs_player>().ProfileAvatar.sprite;
                }
            }
        }
        StartCoroutine("LoadingAvatars");
    }

    /// <summary>
    /// Splits seconds into hours and minutes and drops leftover seconds: 7500 gives 2 h 5 min
    /// through top_hm, 1800 gives 30 min through top_m, and 45 gives 0 min. It writes the label and
    /// returns the formatted part.
    /// </summary>
    string GetTime(int time)
    {
        string timeString = String.Empty;


        // At zero the countdown is turned off.
        if (time < 1)
        {
            this.time = -9999999;
            timeString = Lang.Get("top_createleaders");
            timeText.text = "<color=#ff0000>" + timeString + "</color>";
        }
        else
        {
            int hours = time / 3600;
            int minutes = (time % 3600) / 60;
            if (hours != 0)
            {
                timeString = Lang.Get("top_hm", "" + hours, "" + minutes);
            }
            else
            {
                timeString = Lang.Get("top_m", "" + minutes);
            }
            timeText.text = Lang.Get("top_finish") + Environment.NewLine + "<color=#ff0000>" + timeString + "</color>";
        }
        return timeString;
    }

    IEnumerator GetTopList()
    {
        // The device id identifies the player to the server, and top names the board.
        string query = cs_main.url_server + "RTDO_gettop.php?deviceid=" + cs_main.Identifier + "&top=" + ((isTab) ? "free" : "race");
        WWW www_gettoplist = new WWW(query);
        loading.SetActive(true);
        bool isload = false;
        // Polls every 0.1 s. On a request error, only the loading indicator is hidden and no rows
        // are made.
        while (!isload)
        {
            if (www_gettoplist.isDone)
            {
                loading.SetActive(false);
                if (www_gettoplist.error == null)
                {
                    Parse(www_gettoplist.text);
                    yield return null;
                }
                isload = true;
            }

            yield return new WaitForSeconds(0.1f);
        }
        loading.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Requests avatars one row at a time in child order, skipping children without cs_topitem,
    /// such as the separator.
    /// </summary>
    IEnumerator LoadingAvatars()
    {
        for (int i = 0; i < parentItems.childCount; i++)
        {
            var item = parentItems.GetChild(i);
            var info = item.GetComponent<cs_topitem>();
            if (info == null)
            {
                continue;
            }
            WWW query = new WWW(cs_main.url_server + "RTDO_getAvatar.php?playerid=" + info.idbase);
            // Waits per item until it is loaded. A failed request or a bad Base64 body leaves the
            // default avatar but still marks the item loaded.
            while (!info.isAvatarLoad)
            {
                if (query.isDone)
                {
                    if (query.error == null)
                    {
                        try
                        {
                            Texture2D texture = TextureScale.Base64ToTexture2D(query.text);
                            // Assumes the decoded texture is at least 128 by 128.
                            info.avatar = Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));

                        }
                        catch { }
                    }
                    info.isAvatarLoad = true;
                }

                yield return new WaitForSeconds(0.01f);
            }
        }

        yield return null;
    }

    public void ClickOnButton(string id, string name)
    {
        // Opens the clicked player's profile panel, which OpenTop and ChangeTab hide again.
        GetComponent<cs_player>().OpenProfile(id, name);
    }
}
