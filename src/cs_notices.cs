/*
 * Shows server notices in a list and handles their accept and decline buttons. Start picks a
 * language code and starts a coroutine that requests the notice list every 30 seconds. ParseMsg
 * turns the reply into Notice objects, skipping IDs stored in the "_hidenotices" preference, and
 * CreateNoticeList rebuilds the UI and the count badge on knob. Notice_action performs the server
 * request or popup for a notice, adds its ID to the hidden list and rebuilds the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Notice class.
/// </summary>
public class cs_notices : MonoBehaviour {

	[System.Serializable]
	public class Notice{
		public NoticeType type;
		public string id;
		public string title;
		public string param0;
		public string fulltext;
		public string hash;

		public string senderid;
		public string receiverid;

		public GameObject notice_go;

		public string argument;
		/// <summary>
		/// Filled by ParseMsg from named keys: message becomes title, sender_nickname becomes
		/// param0, key becomes fulltext and bonus becomes hash.
		/// </summary>
		public Notice(string _id, string _senderid, string _receiverid, NoticeType _type, string _title = "", string _param0 = "", string _fulltext = "", string _hash = "", string _argument = ""){
			id = _id;
			type = _type;
			title = _title;
			param0 = _param0;
			fulltext = _fulltext;
			hash = _hash;
			senderid = _senderid;
			receiverid = _receiverid;
			argument = _argument;
		}
	}
	/// <summary>
	/// The type of the notice.
	/// </summary>
	public enum NoticeType {FRIENDSHIP, NOTICE, IMPORTANT, BONUS, INVITE};
	[HideInInspector]
	/// <summary>
	/// The notices.
	/// </summary>
	public List<Notice> notices = new List<Notice>();

	/// <summary>
	/// The notices list.
	/// </summary>
	public Transform NoticesList;
	/// <summary>
	/// The notice prefabs.
	/// </summary>
	public GameObject NoticePrefabs;
	public GameObject PrefabError;
	/// <summary>
	/// The notice prefab_null.
	/// </summary>
	public GameObject NoticePrefab_null;
	/// <summary>
	/// The notice icons.
	/// </summary>
	public Sprite[] NoticeIcons;
	/// <summary>
	/// The knob.
	/// </summary>
	public GameObject knob;
	/// <summary>
	/// The loading.
	/// </summary>
	public GameObject Loading;
	public PhotonManagerLobby manager;

	private string query_notice;
	private WWW www_notice;
	private WWW www_delete;

	private static string notice_json;

	// Use this for initialization
	void Start () {
		
		// Defaults to "en" unless the stored language name matches an entry in cs_langsetting, in
		// which case that entry's short name is used.
		string lang = "en";

		string langname = PrefsJSON.GetString ("settings", "language");

		cs_langsetting la = GetComponent<cs_langsetting> ();

		foreach (var l in la.Languages) {
			if (langname == l.name)
				lang = l.shortname;
		}
		// Shows the empty-list placeholder until the first reply arrives.
		GameObject prefab = Instantiate (NoticePrefab_null, NoticesList);

		query_notice = cs_main.url_server + "RTDO_getnotices.php?deviceid=" + cs_main.Identifier + "&lang=" + lang;

		StartCoroutine (UpdateNotices ()); // start process notices
	}
	/// <summary>
	/// Updates the notices.
	/// </summary>
	/// <returns>The notices.</returns>
	IEnumerator UpdateNotices(){
		bool run = true;
		while (true) {
			run = true;
			www_notice = new WWW (query_notice);
			// Checks once per frame until the request finishes, then waits 30 s after that reply
			// before sending the next request.
			while (run) {
				if (www_notice.isDone) {
					if (www_notice.error == null) {
						// Drops everything up to and including the first '!'; if there is none,
						// IndexOf returns -1 and the whole text is kept.
						notice_json = www_notice.text.Substring(www_notice.text.IndexOf("!") + 1);
						// Replies of five characters or fewer are treated as having no notices.
						if (notice_json.Length > 5) {
							ParseMsg (notice_json);
						} else {
							ClearNoticeList ();
							GameObject prefab = Instantiate (NoticePrefab_null, NoticesList);
						}
					} else {
						ClearNoticeList ();
						GameObject prefab = Instantiate (PrefabError, NoticesList);
					}
					run = false;
				}
				yield return null;
			}
			yield return new WaitForSeconds (30);
		}
	}
	/// <summary>
	/// Parse the message.
	/// </summary>
	/// <param name="msg">Message.</param>
	public void ParseMsg(string msg){
		string[] savehide = PlayerPrefs.GetString ("_hidenotices", string.Empty).Split (';');
		notices.Clear ();
		// Each line is one notice, and parsing stops at the first empty line; fields are split by
		// '↔' and each field into key and value by '→', as in id→7↔type→bonus. A field without '→'
		// or a key repeated within one line throws.
		string[] nots = msg.Split ('\n');
		for (int i = 0; i < nots.Length; i++) {
			Hashtable param = new Hashtable ();
			if (nots [i] == string.Empty)
				break;
			var par = nots [i].Split ('↔');
			for (int w = 0; w < par.Length; w++) {
				var pa = par [w].Split ('→');
				param.Add (pa [0], pa [1]);
			}
			bool isList = true;
			// Notices the player has already answered stay hidden; unless their receiverid is "1",
			// a delete request for that ID is sent again.
			foreach (string h in savehide) {
				if (h == (string)param ["id"]) {
					isList = false;
					if ((string)param ["receiverid"] != "1") {
						www_delete = new WWW (cs_main.url_server + "RTDO_deletenotice.php?deviceid=" + cs_main.Identifier + "&noticeid=" + h);
					}
				}
			}
			// The type text is upper-cased before Enum.Parse, so "bonus" maps to BONUS; text that
			// matches no NoticeType throws.
			if (isList)
				notices.Add (new Notice ((string)param ["id"], (string)param ["senderid"], (string)param ["receiverid"], (NoticeType)Enum.Parse (typeof(NoticeType), param ["type"].ToString ().ToUpper ()), (string)param ["message"], (string)param ["sender_nickname"], (string)param ["key"], (string)param ["bonus"], (string)param["argument"]));
		}
		CreateNoticeList ();
	}
	/// <summary>
	/// Clears the notice list.
	/// </summary>
	private void ClearNoticeList(){
		knob.SetActive (false);
		if (NoticesList.childCount != 0) {
			// Destroy takes effect at the end of the frame, so childCount stays the same during
			// the loop and every child is removed.
			for (int i = 0; i < NoticesList.childCount; i++)
				Destroy (NoticesList.GetChild (i).gameObject);
		}
	}
	/// <summary>
	/// Creates the notice list.
	/// </summary>
	public void CreateNoticeList(){
		ClearNoticeList ();
		foreach (Notice n in notices) {
			GameObject prefab = Instantiate (NoticePrefabs, NoticesList);

			n.notice_go = prefab;

			// The icon is chosen by the enum's position, so NoticeIcons must follow the NoticeType
			// order.
			prefab.transform.Find ("background/Icon").GetComponent<Image> ().sprite = NoticeIcons [(int)n.type];

			// настраиваем кнопки "Да" и "Нет"
			prefab.transform.Find ("background/Accept").GetComponent<Button> ().onClick.AddListener (() => {
				Notice_action (int.Parse (n.id), true);
				GameObject.Find ("Sounds").GetComponent<cs_Sound> ().sound_click ();
			});
			prefab.transform.Find ("background/Cancel").GetComponent<Button> ().onClick.AddListener (() => {
				Notice_action (int.Parse (n.id), false);
				GameObject.Find ("Sounds").GetComponent<cs_Sound> ().sound_click ();
			});

			switch (n.type) {
			case NoticeType.FRIENDSHIP:
				// The title is used as a format string, with param0, the sender nickname, inserted
				// into it.
				prefab.transform.Find ("background/Title").GetComponent<Text> ().text = string.Format (n.title, n.param0);
				prefab.transform.Find ("background/Accept/Text").GetComponent<Text> ().text = Lang.Get ("notifications_accept", n.param0);
				break;
			case NoticeType.INVITE:
				prefab.transform.Find ("background/Title").GetComponent<Text> ().text = string.Format (n.title, n.param0);
				prefab.transform.Find ("background/Accept/Text").GetComponent<Text> ().text = Lang.Get ("notifications_accept", n.param0);
				break;
			case NoticeType.BONUS:
				prefab.transform.Find ("background/Title").GetComponent<Text> ().text = string.Format (n.title, n.param0);
				prefab.transform.Find ("background/Accept/Text").GetComponent<Text> ().text = Lang.Get ("notifications_getbonus", n.param0);
				// Bonus notices have a single button, so Cancel is hidden and Accept is widened.
				prefab.transform.Find ("background/Cancel").gameObject.SetActive (false);
				prefab.transform.Find ("background/Accept").GetComponent<RectTransform>().sizeDelta = new Vector2(570.5f , 80.7f);
				break;
			case NoticeType.NOTICE:
			case NoticeType.IMPORTANT:
				// NOTICE and IMPORTANT titles hold a heading and a body separated by '&'; the list
				// shows the heading, and Notice_action shows the body in a popup.
				prefab.transform.Find ("background/Title").GetComponent<Text> ().text = n.title.Split ('&')[0];
				break;
			default:
				prefab.transform.Find ("background/Title").GetComponent<Text> ().text = n.title;
				break;
			}
		}
		// The badge shows the count; when the list is empty, the badge is hidden and the
		// placeholder is shown instead.
		knob.transform.GetChild (0).GetComponent<Text> ().text = string.Empty + notices.Count;
		if (notices.Count > 0) {
			knob.SetActive (true);
		} else {
			knob.SetActive (false);
			GameObject prefab = Instantiate (NoticePrefab_null, NoticesList);
		}
	}
	/// <summary>
	/// Notices the action.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="isYes">Is yes.</param>
	public void Notice_action(int id , bool isYes){
		int i = -1;
		// Looks up the notice by its numeric ID; an ID that is not in the list does nothing.
		for (int q = 0; q < notices.Count; q++) {
			if (int.Parse (notices [q].id) == id) {
				i = q;
				break;
			}
		}
		if (i != -1) {
			// Unless receiverid is "1", the notice is also deleted on the server.
			if (notices [i].receiverid != "1") {
				// Удалено
				www_delete = new WWW (cs_main.url_server + "RTDO_deletenotice.php?deviceid=" + cs_main.Identifier + "&noticeid=" + id);
			}
			if (isYes) {
				switch (notices [i].type) {
				case NoticeType.FRIENDSHIP:
					new WWW (cs_main.url_server + "RTDO_friend.php?deviceid=" + cs_main.Identifier + "&friendid=" + notices [i].senderid + "&event=1");
					break;
				case NoticeType.BONUS:
					// The local bonus uses hash, parsed from the reply's bonus key, while the
					// server is sent fulltext, parsed from its key key.
					cs_bonus.Get (notices [i].hash);
					new WWW (cs_main.url_server + "RTDO_usebonus.php?key=" + notices [i].fulltext);
					break;
				case NoticeType.NOTICE:
					cs_PopUp.Show (Lang.Get ("notifications_message") , notices[i].title.Split('&')[1]);
					break;
				case NoticeType.IMPORTANT:
					cs_PopUp.Show (Lang.Get ("notifications_warning") , notices[i].title.Split('&')[1]);
					break;
				case NoticeType.INVITE:
					// Joins the room named by the notice's argument only when the lobby manager
					// reports a connection; otherwise a popup says the server is not connected.
					if (manager.isConnected) {
						GetComponent<PhotonManagerLobby> ().Connect ();
						Loading.SetActive (true);
						manager.JoinRoom (notices [i].argument);
					} else {
						cs_PopUp.Show (Lang.Get ("server_not_connect_title") , Lang.Get ("server_not_connect_text"));
						Loading.SetActive (false);
					}
					break;
				}
			} else {
				switch (notices [i].type) {
				case NoticeType.FRIENDSHIP:
					new WWW (cs_main.url_server + "RTDO_friend.php?deviceid=" + cs_main.Identifier + "&friendid=" + notices [i].senderid + "&event=2");
					break;
				}
			}
			// The ID is added to the hidden list whatever the answer, so later polls skip it.
			PlayerPrefs.SetString ("_hidenotices", PlayerPrefs.GetString ("_hidenotices", string.Empty) + id + ";");

			// The list is then rebuilt from the remaining notices.
			Destroy (notices [i].notice_go);
			notices.RemoveAt (i);
			knob.transform.GetChild (0).GetComponent<Text> ().text = string.Empty + notices.Count;
			CreateNoticeList ();
		}
	}
}
