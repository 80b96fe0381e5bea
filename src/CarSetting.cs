/*
 * Defines serializable tuning ranges and per-car data. Activate turns the chosen car's upgrade
 * levels into concrete stats and writes them, with the car's name, sprite and prefab, into the
 * shared DataTransfer instance.
 */
using UnityEngine;

// структура, описывающая одно настраиваемое свойство
[System.Serializable]
public struct Tuning{
	public float minControl;
	public float maxControl;
	public int levelControl;
	/// <summary>
	/// The default of each stat is its minimum, the value at upgrade level zero.
	/// </summary>
	public float defaultControl{ get{ return minControl; } }
	
	public float minAcceleration;
	public float maxAcceleration;
	public int levelAcceleration;
	public float defaultAcceleration{ get{ return minAcceleration; } }

	public float minMaxSpeed;
	public float maxMaxSpeed;
	public int levelMaxSpeed;
	public float defaultMaxSpeed{ get{ return minMaxSpeed; } }

	/// <summary>
	/// These current properties are aliases that read and write the matching level fields.
	/// </summary>
	public int currentControl{ get{ return levelControl; } set{levelControl = value;} }
	public int currentMaxSpeed{ get{ return levelMaxSpeed; } set{levelMaxSpeed = value;} }
	public int currentAcceleration{ get{ return levelAcceleration; } set{levelAcceleration = value;} }	
}

// Тюнинг определённой машины
[System.Serializable]
public class CarSetting
{
	public string name;
	public int cost;
	public GameObject menu_obj;
	public Sprite sprite;
	public bool isEnable;
	public bool isBuy;
	
	public bool isLocked;
	
	public GameObject prefabGame;
	public GameObject prefabInterior;
	
	public Color Color;
	public float ColorMetalic;
	public Tuning tuning;
	public int countGears;
	
	public void Activate() {
		DataTransfer.Inst.name = name;
		DataTransfer.Inst.sprite = sprite;
		DataTransfer.Inst.prefabGame = prefabGame;
		DataTransfer.Inst.control = 1;
		// Each stat rises linearly from min in steps of (max - min) / cs_menuui.TuningCountMax per
		// level; e.g. min 10, max 30, a step count of 4 and level 2 give 2 * 5 + 10 = 20.
		DataTransfer.Inst.acceleration = tuning.levelAcceleration * ((tuning.maxAcceleration - tuning.minAcceleration) / cs_menuui.TuningCountMax) + tuning.minAcceleration;

		DataTransfer.Inst.maxSpeed = tuning.levelMaxSpeed * ((tuning.maxMaxSpeed - tuning.minMaxSpeed) / cs_menuui.TuningCountMax) + tuning.minMaxSpeed;
		DataTransfer.Inst.countGears = countGears;
	}
	
	public string GetString() {
		return string.Empty;
	}
}
