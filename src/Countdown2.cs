/*
 * Runs the pre-race countdown. StartTimer counts locally in real time, while StartTimerRace first
 * waits six seconds of PhotonNetwork.time after the room's start time and then hands over to a
 * five-second StartTimer. At zero, EndTimer resumes Main and calls cs_roadsystem.SetPlayers; GO
 * shrinks for one more second, then the overlay hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class Countdown2 : MonoBehaviour
{
	public Image background;
	public Text countText;

	bool isTimer = false;
	bool isWork = false;

	float remainingTime;

	bool isMultiplayer = false;

	bool isCountForStart = false;

	float alphaBackground = 0.5f;

	void Start()
	{
		Main.car.PauseClose();
		background.gameObject.SetActive(false);
		background.color = new Color(background.color.r, background.color.g, background.color.b, alphaBackground);
	}

	/// <summary>
	/// A double keeps the precision of the network timestamp passed to StartTimerRace.
	/// </summary>
	double startTime = -1;
	float secondsForWait = 1;

	public void StartTimer(float _secondsForWait)
	{
		startTime = Time.realtimeSinceStartup;
		secondsForWait = _secondsForWait;
		countText.transform.parent.gameObject.SetActive(true);
		countText.fontSize = 200;
		countText.text = string.Empty;
		isTimer = true;
		isWork = true;

		if (!isMultiplayer)
		{
			background.gameObject.SetActive(true);
			background.color = new Color(background.color.r, background.color.g, background.color.b, alphaBackground);
		}
		else
		{
			background.gameObject.SetActive(false);
			// Clearing isMultiplayer switches Update from the network wait to the local count.
			isMultiplayer = false;
		}
	}

	void EndTimer()
	{
		GetComponent<Main>().Resume();
		countText.text = "GO";
		background.color = new Color(background.color.r, background.color.g, background.color.b, 0);
		isTimer = false;
		FindObjectOfType<cs_roadsystem>().SetPlayers();
	}

	void Update()
	{
		if (isWork)
		{
			if (!isMultiplayer) UpdateSingle();
			else UpdateMultiplayer();
		}
	}

	void UpdateSingle()
	{
		remainingTime = (float)startTime + secondsForWait - Time.realtimeSinceStartup;
		if (remainingTime <= 0)
		{
			if (remainingTime <= -1)
			{
				isWork = false;
				countText.text = string.Empty;
				background.color = new Color(background.color.r, background.color.g, background.color.b, alphaBackground);
				background.gameObject.SetActive(false);
				countText.transform.parent.gameObject.SetActive(false);
			}//отсчёт закончился
			// isTimer lets EndTimer run only once. Between 0 and -1 seconds, GO shrinks from font
			// size 100 to 0, and then the overlay hides.
			if (isTimer)
			{
				EndTimer();
			}
			countText.fontSize = (int)(100 * (1 + remainingTime));
		}
		else
		{
			// Shows the remaining time rounded up; e.g. 2.3 seconds shows 3.
			countText.text = string.Empty + ((int)remainingTime + 1);
			background.color = new Color(background.color.r, background.color.g, background.color.b, (remainingTime / secondsForWait) * alphaBackground);
		}
	}

	public void StartTimerRace(double startTimeFromRoom)
	{
		// Only the first call on each instance starts the network wait.
		if (!isCountForStart)
		{
			print("начало отсчета мультиплеер" + startTimeFromRoom);
			startTime = startTimeFromRoom;
			secondsForWait = 6;

			background.gameObject.SetActive(true);
			background.color = new Color(background.color.r, background.color.g, background.color.b, alphaBackground);

			isMultiplayer = true;
			isTimer = true;
			isWork = true;
			isCountForStart = true;
		}
	}

	void UpdateMultiplayer()
	{
		remainingTime = (float)(startTime + secondsForWait - PhotonNetwork.time);
		if (remainingTime <= 0)
		{
			StartTimer(5);
		}
		else
		{
			background.color = new Color(background.color.r, background.color.g, background.color.b, (remainingTime / secondsForWait) * alphaBackground);
		}
	}

	public float PassedTime()
	{
		return (float)(PhotonNetwork.time - startTime);
	}

}
