/*
 * Holds the inspector-set UI references for one lobby entry, its images, texts and button.
 */
using UnityEngine;
using UnityEngine.UI;

public class cs_LobbyInfo : MonoBehaviour {
	public Image Avatar;
	public Image Master;
	public Image Car;
	public Text Name;
	public Text Mode;
	public Text Rate;
	public Text Players;
	public Button Connect;
}
