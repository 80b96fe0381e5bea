using UnityEngine;

[System.Serializable]
public class Transmission11
{
	// Data Set
	private int countGear;
	public int currentGear;
	private float maxSpeed;
	private float minSpeed;
	public float step;
	public float stepDef;
	private float timer = 0;
	public bool isChangeGear = false;
	private float[] percentGear;

	// Audio
	private AudioController audioController;


	// BEGIN/GET/SET---------------------------------
	public int Count { get { return countGear; } }
	// END----------------------------------------------


	/// <summary> Для придачи максимального разгона на передачи </summary>
	/// <param name="_maxSpeed"> Текущая максимальная скорость машины</param>
	public void Init(float _maxSpeed, float _minSpeed)
	{
		countGear = DataTransfer.Inst.countGears;
		currentGear = 0;
		maxSpeed = _maxSpeed;
		minSpeed = _minSpeed;
		// Example: maxSpeed 200 with 5 gears gives stepDef 40 and step 44, so each upshift point
		// sits 10% above an even split.
		stepDef = maxSpeed / Count;
		step = maxSpeed / Count * 1.1f;

		//Градации по передачам в процентах скорости
		float sum = 0;
		percentGear = new float[Count];
		for (int i = 0; i < percentGear.Length; i++) {
			// Weights fall with gear index. With 3 gears they are 18, 14 and 8, which normalise to
			// 0.45, 0.35 and 0.2 and always sum to 1.
			percentGear[i] = (percentGear.Length - i) * (i + 1) + (percentGear.Length - i) * 5;
			sum += percentGear[i];
		}
		for (int i = 0; i < percentGear.Length; i++) {
			percentGear[i] /= sum;
		}
	}

	/// <summary> Для уменьшения передачи - подгон </summary>
	/// <param name="velocity">Скорость машины</param>
	public void CheckGear(float velocity) {
		// The downshift point sits 0.3 step below the gear's start, and this gap stops gears
		// flapping. With step 44 in gear 2 it is 74.8. Only one gear drops per call.
		if (velocity < step * currentGear - step * 0.3f) Back(velocity);
	}

	/// <summary> Получаем еккущую передачу </summary>
	/// <param name="velocity">Текущая скорость</param>
	/// <returns>Возвращаем текущую передачу</returns>
	public int GetCurrentGear(float velocity) {

		// After an upshift, shifting is locked until 0.2 s of game time has passed. The timer only
		// runs while the lock is on.
		if (isChangeGear) {
			if (velocity > step * (currentGear + 1)) Next(velocity);
			if (velocity < step * currentGear - step * 0.3f) Back(velocity);
		}
		else {
			timer += Time.deltaTime;
			if (timer > 0.2f) {
				isChangeGear = true;
				timer = 0;
			}
		}
		return currentGear;
	}

	/// <summary> Переключаемся на следующую </summary>
	private void Next(float velocity) {
		// Top gear is Count - 1. Only upshifts play the sound and start the lock; downshifts do
		// neither.
		if (currentGear < Count - 1) {
			AudioGear();
			currentGear++;
			isChangeGear = false;
		}
	}

	/// <summary> Перключаееся на предыдущую </summary>
	private void Back(float velocity) {
		if (currentGear > 0) {
			currentGear--;
		}
	}

	/// <summary>Звук первключения передачи</summary>
	private void AudioGear() {
		// SetAudioController must be called before the first upshift.
		audioController.Gear();
	}

	/// <summary> Принимаем ссылку на аудио-сервер </summary>
	/// <param name="AC">Аудио-сервер</param>
	public void SetAudioController(AudioController AC) {
		audioController = AC;
	}
}
