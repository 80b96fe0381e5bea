/*
 * Shows a fading overlay countdown that pauses Main and resumes it at GO.
 */
using UnityEngine;
using UnityEngine.UI;


public class Countdown : MonoBehaviour
{
	public Main main;
	public Image background;
	public Text countText;

	float speed = 1;

	float timer = 3;
	float target = 3;

	float alphaBackground = 0.5f;

	bool isFirstStart = true;

	void Start()
	{
		main.Pause();
		// OnEnable runs before Start, so the first run is cut from 4 seconds to 1 and shows only
		// GO; later enables count 4 seconds with digits.
		timer = target = 1;
		countText.text = string.Empty;
		background.gameObject.SetActive(true);
		background.color = new Color(background.color.r, background.color.g, background.color.b, alphaBackground);
		Main.car.PauseClose();
	}

	void OnEnable()
	{
		timer = target = 4;
		countText.fontSize = 200;
	}

	void Update()
	{
		timer -= Time.deltaTime * speed;

		if (timer <= 0.1f)
		{
			background.color = new Color(background.color.r, background.color.g, background.color.b, alphaBackground);
			gameObject.SetActive(false);
			isFirstStart = false;
			countText.text = string.Empty;
			background.gameObject.SetActive(false);
		}
		else
		{
			if (timer <= 1)
			{
				countText.text = "GO";
				// GO shrinks from font size 100 to about 10, and Resume is called on every frame
				// of this last second.
				countText.fontSize = (int)(100 * timer);
				main.Resume();
			}
			else if (!isFirstStart)
			{
				countText.text = string.Empty + (int)timer;
			}
			background.color = new Color(background.color.r, background.color.g, background.color.b, (timer / target) * alphaBackground);
		}
	}
}
