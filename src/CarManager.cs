/*
 * Holds an inspector-editable list of car settings; Start and Update are empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarManager : MonoBehaviour
{	
	public List<CarSetting> carSettings = new List<CarSetting>();

	void Start () {
	
	}

	void Update () {
	
	}
}
