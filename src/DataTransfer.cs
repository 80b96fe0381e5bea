/*
 * Holds one static instance carrying the chosen car, its computed stats, the game mode, and
 * multiplayer and career mission data. CarSetting.Activate writes it and any code can read it.
 */
using UnityEngine;
using UnityEngine.UI;

class DataTransfer
{
	public static DataTransfer Inst = new DataTransfer();
	
	public string name;
	public Sprite sprite;
	public GameObject prefabGame;
	public float control;
	public float acceleration;
	public float maxSpeed;
	ModeType _modeType;
	/// <summary>
	/// Setting the mode also logs its name.
	/// </summary>
	public ModeType modeType {get{return _modeType;} set{ _modeType = value; Debug.Log(value.ToString());}}
	public int countGears;
	public int adsCount = 1;
	public bool isBonus;
	public Room room;
	public int idCar;
	public bool isFinish;
	public MultiplayerMode multiplayerMode;
	public float winRate;

	public CareerMissionType careerType;
	public int careerMissionId;
	public float[] careerValues = new float[3];
}

public enum ModeType { FREE_RIDE, TO_FINISH, PURSUIT, ONLINE, CAREER, ON_TIME }

public enum CareerMissionType { OnTime, Overtake, NoDamage, ToDialScore }
