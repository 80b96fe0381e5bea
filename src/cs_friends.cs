using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's friends, loaded from the server, and their list in the UI_Friends window.
/// </summary>
public class cs_friends : MonoBehaviour
{
    public class Friend
    {
        public string Name;
        public string ID;
        public Sprite Avatar;
        public int Second;
        public bool isAvatarLoad;
    }

    public List<Friend> friends = new List<Friend>();

    /// <summary>
    /// The UI_Friends list and its item (a cs_invite_item whose button opens the profile).
    /// </summary>
    public Transform FriendsList;
    public GameObject PrefabFriend;

    public void LoadList()
    {
        StopCoroutine("LoadFriends");
        StartCoroutine("LoadFriends");
    }

    /// <summary>
    /// The reply is "!" and one line per friend of Id→…↔Name→…↔Second→… pairs; Second counts
    /// seconds since the friend was last online, under 300 is online.
    /// </summary>
    IEnumerator LoadFriends()
    {
        WWW www_friends = new WWW(cs_main.url_server + "RTDO_getfriends.php?deviceid=" + cs_main.Identifier);
        while (!www_friends.isDone)
        {
            yield return null;
        }
        if (www_friends.error != null)
        {
            yield break;
        }
        friends.Clear();
        for (int i = 0; i < FriendsList.childCount; i++)
        {
            Destroy(FriendsList.GetChild(i).gameObject);
        }
        string[] lines = www_friends.text.Substring(www_friends.text.IndexOf("!") + 1).Split('\n');
        foreach (string line in lines)
        {
            if (line == string.Empty)
            {
                break;
            }
            Hashtable info = cs_main.LsToHashTable(line);
            Friend fr = new Friend();
            fr.ID = (string)info["Id"];
            fr.Name = (string)info["Name"];
            fr.Second = int.Parse((string)info["Second"]);
            friends.Add(fr);

            cs_invite_item item = Instantiate(PrefabFriend, FriendsList).GetComponent<cs_invite_item>();
            item.ID = int.Parse(fr.ID);
            item.Nickname.text = fr.Name;
            item.Online.enabled = fr.Second < 300;
            item.GetComponent<Button>().onClick.AddListener(() => GetComponent<cs_player>().OpenProfile(fr.ID, fr.Name));

            WWW www_avatar = new WWW(cs_main.url_server + "RTDO_getAvatar.php?playerid=" + fr.ID);
            while (!www_avatar.isDone)
            {
                yield return null;
            }
            if (www_avatar.error == null && www_avatar.text.Length > 0)
            {
                fr.Avatar = item.Avatar.sprite = cs_main.Base64ToSprite(www_avatar.text);
                fr.isAvatarLoad = true;
            }
        }
    }
}
