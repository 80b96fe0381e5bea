using System.Collections.Generic;
using UnityEngine;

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

    public void LoadList()
    {
    }
}
