/*
 * Adds to the score every frame: distance at Speed_road times elapsed time / 10 (10 points a
 * second at speed 100), plus bonuses driven by static flags that other scripts set. A counter
 * bonus accrues while CounterOn is set, and a speed bonus accrues above 99 and doubles above 179.
 * setting holds the per-bonus rates, and score holds the total and the running bonus amounts.
 */
using UnityEngine;

public class cs_scoresytem : MonoBehaviour
{
    public static bool SliceAdd = false;
    public static bool CounterOn = false;

    [System.Serializable]
    public struct Score
    {
        public double Summa;
        public float BonusCounter;
        public float BonusSpeed;
        public float BonusSlice;
        public int BonusX;
    }
    public Score score;
    public Score setting;
    public float speed;
    public float SliceTimer;

    // Здесь мы считаем все очки;
    void Update () {
        float dTime = Time.deltaTime;
        speed = cs_roadsystem.Speed_road;

        score.Summa += speed * dTime / 10;

        if (SliceAdd)
        {
            SliceAdd = false;

            // With setting.BonusSlice 50, a first slice adds 50 and a second within 5 s adds 100;
            // once the timer runs out, the multiplier resets.
            score.BonusX += 1;
            score.BonusSlice = score.BonusX * setting.BonusSlice;
            score.Summa += score.BonusSlice;
            SliceTimer = 5f;
        }

        if (SliceTimer > 0)
        {
            SliceTimer -= dTime;
        }
        else
        {
            score.BonusX = 0;
            score.BonusSlice = 0f;
        }
        // Считаем счетчич 
        if (CounterOn)
        {
            float counterScore = setting.BonusCounter * dTime;
            score.Summa += counterScore;
            score.BonusCounter += counterScore;
        }
        else
        {
            score.BonusCounter = 0f;       
        }

        // Считаем превысил 100/180 км/ч
        if (speed > 99)
        {
            int x = 1;
            if (speed > 179)
            {
                x = 2;
            }
            float speedBonus = setting.BonusSpeed * x * dTime;
            score.Summa += speedBonus;
            score.BonusSpeed += speedBonus;
        }
        else
        {
            score.BonusSpeed = 0f;
        }
    }
}
