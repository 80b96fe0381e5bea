/*
 * Builds the career mission map. Completed mission IDs are kept in the "_mcom" preference as "id;"
 * entries. Start places up to three buttons on random free points for the lowest uncompleted IDs.
 * Select toggles one and fills in its title and description, and StartMission hands the chosen
 * mission to DataTransfer and loads the game scene. MissionComplete appends to the same preference
 * that Start reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// cs_mission.
/// </summary>
public class cs_missions_system : MonoBehaviour {

	/// <summary>
	/// All of missions.
	/// </summary>
	public List<Mission> missions;
	/// <summary>
	/// The parent missions.
	/// </summary>
	public Transform parentMissions;
	/// <summary>
	/// The prefab misson point.
	/// </summary>
	public GameObject prefabMissonPoint;
	/// <summary>
	/// The animator.
	/// </summary>
	public Animator anim;
	/// <summary>
	/// Sprites for state missions
	/// </summary>
	public Sprite[] buttonImages;
	/// <summary>
	/// The career record text.
	/// </summary>
	public Text CareerRecord;

	private cs_menuui menu;
	/// <summary>
	/// The mtitle.
	/// </summary>
	public Text mtitle;
	/// <summary>
	/// The minfo.
	/// </summary>
	public Text minfo;
	/// <summary>
	/// The butt missions.
	/// </summary>
	public ButMisson[] ButtonMissions;

	private int missionSelect = -1;
	public int misscount =3;
	// Use this for initialization
	void Start () {
		menu = FindObjectOfType<cs_menuui> ();
		ButtonMissions = new ButMisson[3];
		string currentMissions = PlayerPrefs.GetString ("_mcom");
		var completed = currentMissions.Split (';');
		int missionId = 0;

		// Split leaves a trailing empty entry, so Length - 1 is the completed count; with "0;2;"
		// and 10 missions, (3 - 1) * 100 / 10 = 20%.
		CareerRecord.text = Lang.Get("gamemode_progress") + "\n" + (((completed.Length - 1) * 100 / missions.Count)).ToString () + "%";

		// When fewer than three missions remain, only the remaining ones are shown: 10 missions
		// with 8 completed gives Length 9, so misscount = 10 - 9 + 1 = 2.
		if (missions.Count - completed.Length < 3) {
			misscount = missions.Count - completed.Length + 1;
		}

		for (int i = 0; i < misscount; i++) {
			Transform point;
			// Draws random points until it finds one with no child, so each new button lands on a
			// point that does not already hold one.
			while (true) {
				point = parentMissions.GetChild (UnityEngine.Random.Range (0, parentMissions.childCount));
				if (point.childCount < 1) {
					break;
				}
			}
			GameObject bpoint = Instantiate (prefabMissonPoint, point);
			ButtonMissions [i].button = bpoint.GetComponent<Button> ();

			if (currentMissions != null) {
				// Advances missionId past every completed ID, restarting the scan (q = -1) after
				// each hit, so the result is the lowest uncompleted ID not below the current
				// value; with "0;1;3;" the buttons get 2, 4 and 5.
				for (int q = 0; q < completed.Length; q++) {
					if (completed [q] != string.Empty) {
						if (completed [q] == string.Empty + missionId) {
							missionId++;
							q = -1;
						}
					}
				}
			}
			ButtonMissions [i].missionID = missionId;
			missionId++;
			// Copied on each iteration so each listener keeps its own button index rather than the
			// final value of i.
			int butId = i;
			// Each mission type owns two adjacent sprites: type * 2 is the idle image and type * 2
			// + 1 the selected one, so type 2 uses sprites 4 and 5.
			ButtonMissions [i].button.GetComponent<Image> ().sprite = buttonImages [(int)missions [ButtonMissions [i].missionID].type * 2];
			ButtonMissions [i].button.onClick.AddListener (()=>{
				FindObjectOfType<cs_Sound>().sound_click();
				Select (butId);
			});
		}
	}

	/// <summary>
	/// Select the specified misson.
	/// </summary>
	/// <param name="butid">Button index.</param>
	public void Select(int butid){

		// Clicking the already selected mission clears the selection to -1; any other click
		// selects that mission, and every button's sprite is then redrawn.
		if (ButtonMissions [butid].missionID == missionSelect) {
			missionSelect = -1;
		} else {
			missionSelect = ButtonMissions [butid].missionID;
		}

		for (int i = 0; i < misscount; i++) {
			ButtonMissions [i].button.GetComponent<Image> ().sprite = buttonImages [(int)missions [ButtonMissions [i].missionID].type * 2 + 
				(ButtonMissions[i].missionID == missionSelect ? 1 : 0)];
		}

		anim.SetBool ("isSelected", missionSelect == -1 ? false : true);

		if (missionSelect != -1) {
			string color = "<color=#FFD700><size=50><i>{0}</i></size></color>";
			string text = string.Empty;
			CareerMissionType mType = missions [missionSelect].type;
			string mTitle = Lang.Get ("career_title_" + mType.ToString());

			switch (mType) {
			case CareerMissionType.NoDamage:
				text = Lang.Get ("career_NoDamage", string.Format (color, missions[missionSelect].values[0]), "\n\n", 
					string.Format (color, missions[missionSelect].values[1]), string.Empty);
				break;
			case CareerMissionType.OnTime:
				// OnTime shows values[1] and values[0] multiplied by 4, while values[2] is shown
				// as stored.
				text = Lang.Get("career_OnTime" , string.Format(color, missions [missionSelect].values [1] * 4), "\n\n",  
					string.Format(color, missions[missionSelect].values[2]), string.Format(color, missions[missionSelect].values[0] * 4));
				break;
			case CareerMissionType.Overtake:
				text = Lang.Get("career_Overtake", string.Format (color, missions [missionSelect].values [1]), "\n\n", 
					string.Format (color, missions [missionSelect].values [2]), string.Format (color, missions [missionSelect].values [0]));
				break;
			case CareerMissionType.ToDialScore:
				text = Lang.Get("career_ToDialScore" , string.Format (color, missions [missionSelect].values [0]), "\n\n", 
						string.Format (color, missions [missionSelect].values [1]), string.Empty);
				break;
			}

			minfo.text = text;
			mtitle.text = mTitle;
		}
	}

	/// <summary>
	/// Starts the mission.
	/// </summary>
	public void StartMission(){

		// Expects a selection to have been made, since missionSelect is used directly as an index
		// into missions.
		DataTransfer.Inst.modeType = ModeType.CAREER;
		DataTransfer.Inst.careerType = missions [missionSelect].type;
		DataTransfer.Inst.careerMissionId = missionSelect;
		DataTransfer.Inst.careerValues = missions [missionSelect].values;
		// Increments the selected car's "countenter" counter in PrefsJSON before activating that
		// car and storing it as the current car.
		PrefsJSON.Set ("cars", string.Empty + menu.IndexCar, "countenter", string.Empty + (PrefsJSON.GetInt ("cars", string.Empty + menu.IndexCar, "countenter") + 1));
		menu.Manager.carSettings [menu.IndexCar].Activate ();
		PrefsJSON.Set ("player", "currentcarid", string.Empty + menu.IndexCar);
		cs_main.LoadLevel ("scene_Game",false);
	}

	/// <summary>
	/// Missions the complete.
	/// </summary>
	/// <param name="missionID">ID Mission.</param>
	public static void MissionComplete(int missionID){
		// Appends "id;", the same format that Start splits on ';'.
		PlayerPrefs.SetString ("_mcom", PlayerPrefs.GetString ("_mcom") + missionID + ";");
	}

	[System.Serializable]
	public class Mission{
		public CareerMissionType type;
		public bool isComplete;
		/// <summary>
		/// Three numbers per mission whose meaning depends on type, as read in Select.
		/// </summary>
		public float[] values = new float[3];
	}

	[System.Serializable]
	/// <summary>
	/// Butt misson.
	/// </summary>
	public struct ButMisson{
		public Button button;
		public int missionID;
	}
}
