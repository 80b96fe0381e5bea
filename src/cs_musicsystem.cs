/*
 * Keeps one persistent audio source playing random menu or game tracks. MusicPos 1 means normal
 * play, with a new random clip from the current set picked when one ends. PlayMusic sets MusicPos
 * 2 when the level kind changes, and Update then lowers the pitch to zero before switching sets.
 */
using UnityEngine;

public class cs_musicsystem : MonoBehaviour
{
	public AudioClip[] MenuMusic;
	public AudioClip[] GameMusic;
	public AudioSource AS;
	string CurrentLevel = string.Empty;
	int MusicPos;

	float timer;
	float MusicPitch = 1f;
	void Start ()
	{
		AS = gameObject.GetComponent<AudioSource> ();
		AS.volume = 0.5f;
		AudioListener.volume = PlayerPrefs.GetFloat ("_volume", 1f);
		FindObjectOfType<cs_musicsystem>().AS.mute = PlayerPrefs.GetInt("_music" , 1) == 1 ? false : true;
		DontDestroyOnLoad (this);
		PlayMusic (string.Empty);
	}

	void Update ()
	{
		if (MusicPos == 2) {
			// Pitch falls from 1 to 0 over 1 / 1.6 = 0.625 s; then a clip from the new set starts
			// at full pitch with that set's volume.
			timer += Time.deltaTime * 1.6f;
			AS.pitch = MusicPitch = Mathf.LerpUnclamped (1, 0, timer);
			if (MusicPitch <= 0f) {
				timer = 0;
				AS.Stop ();
				if (CurrentLevel == "menu") {
					AS.clip = MenuMusic [UnityEngine.Random.Range (0, MenuMusic.Length)];
					AS.volume = 0.5f;
				} else {
					AS.clip = GameMusic [UnityEngine.Random.Range (0, GameMusic.Length)];
					AS.volume = 0.35f;
				}
				AS.Play ();
				AS.pitch = MusicPitch = 1f;
				MusicPos = 1;
			}
		}
		if (MusicPos == 1 && !AS.isPlaying) {
			if (CurrentLevel == "menu") {
				AS.clip = MenuMusic [UnityEngine.Random.Range (0, MenuMusic.Length)];
			} else {
				AS.clip = GameMusic [UnityEngine.Random.Range (0, GameMusic.Length)];
			}
			AS.Play ();
		}
	}

	public void PlayMusic (string level)
	{
		if (level == string.Empty) {
			MusicPos = 1;
			AS.clip = MenuMusic [UnityEngine.Random.Range (0, MenuMusic.Length)];
			AS.Play ();
			CurrentLevel = "menu";
		} else {
			// Any level other than "scene_Game" counts as menu, so moving between two menu scenes
			// keeps the current track.
			if (level != "scene_Game")
				level = "menu";
			if (CurrentLevel != level) {
				timer = 0;
				MusicPos = 2;
				CurrentLevel = level;
			}
		}
	}
}
