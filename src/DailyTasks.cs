/*
 * Holds an inspector-set array of tasks and advances each task's timer every frame. A task starts
 * running with Begin, counts time while running, and once the time passes targetTime it stops and
 * its timer resets to zero. Separately, AddValue adds progress and marks the task done when value
 * reaches targetValue, logging its reward.
 */
using UnityEngine;

public class DailyTasks : MonoBehaviour
{
    public Task[] tasks;

    void Start()
    {
    }

    void Update()
    {
        // Task is a struct, so each one is advanced in place through its index.
        for (int i = 0; i < tasks.Length; i++)
            tasks[i].Update();
    }

    public void Add(int index, float value) => tasks[index].AddValue(value); 

    public void Done(int index, float value) => tasks[index].Done();

    public void TestButton() => Add(0,1);

    [System.Serializable]
    public struct Task
    {
        public string name;
        public float targetValue;
        float value;
        public float targetTime;
        float timer;
        public float reward;
        public bool isDone, isGo;

        public void AddValue(float val)
        {
            if (!isDone)
            {
                // A targetValue of zero completes the task on the first call. Otherwise progress
                // counts only while timer has not passed targetTime; for example, targetValue 3
                // needs three AddValue(1) calls.
                if (targetValue == 0)
                {
                    Done();
                    return;
                }

                if (timer <= targetTime)
                {
                    value += val;

                    if (value >= targetValue)
                        Done();
                }
            }
        }

        public void Done()
        {
            isDone = true;

            Debug.Log($"выполнено = {reward}");
        }

        public void Begin() => isGo = true;

        public void End()
        {
            isGo = false;
            timer = 0;
        }

        public void Update()
        {
            if (!isDone && isGo)
            {
                timer += Time.deltaTime;

                if (timer > targetTime)
                    End();
            }
        }
    }
}
