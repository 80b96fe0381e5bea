/*
 * Drives the right-hand animator through random idle poses. Update runs two timers: every 10 to 19
 * seconds it picks a new hand position that differs from the last one and opens the hand. Every 5
 * to 14 seconds it sets a random finger pose, and each frame the middle finger layer weight eases
 * toward its target. GoChangePosition, called from an animation event, cross-fades to the chosen
 * pose and then closes the hand. Main's pause events stop both timers.
 */
using System.Collections;
using UnityEngine;

public class HandController : MonoBehaviour
{
    public Animator handRight;
    public Animator handLeft; 
    public float speed;

    int nextPos;
    int lastPos;
    float timerFixedPosition;
    float timerFixedFinger;
    float nextTimePosition;
    float nextTimeFinger;
    float rightFingerWeight = 1;
    bool isPause;
    
    void Start()
    {
        Main.OnPause += Pause;
        Main.OnResume += Resume;

        // nextTimeFinger starts at zero, so the very first Update already changes the finger pose.
        nextTimePosition = Random.Range(10, 20);
    }

    void ChangeFingers(int pos)
    {
        // For finger pose 2 the middle finger layer weight depends on the current hand position;
        // for example, position 1 gives 0.6. Every other pose uses full weight.
        if(pos==2)
            switch (nextPos)
            {
                case 0:
                    rightFingerWeight = 1;
                    break;
                case 1:
                    rightFingerWeight = 0.6f;
                    break;
                case 2:
                    rightFingerWeight = 0.9f;
                    break;
            }
         else
            rightFingerWeight = 1;
        handRight.SetInteger("fingerPos",pos);
    }

    public void GoChangePosition()
    {
        float timeFade = 0;

        // Fade time from lastPos to nextPos: moves to or from position 2 take 0.5 s, and moves
        // between 0 and 1 take 1 s. ChangePosition rerolls until the two positions differ.
        switch (lastPos)
        {
            case 0:
                switch (nextPos)
                {
                    case 1:
                        timeFade = 1;
                        break;
                    case 2:
                        timeFade = 0.5f;
                        break;
                }
                break;
            case 1:
                switch (nextPos)
                {
                    case 0:
                        timeFade = 1;
                        break;
                    case 2:
                        timeFade = 0.5f;
                        break;
                }
                break;
            case 2:
                switch (nextPos)
                {
                    case 0:
                        timeFade = 0.5f;
                        break;
                    case 1:
                        timeFade = 0.5f;
                        break;
                }
                break;
        }

        handRight.CrossFade("hand_right_pos_" + nextPos, timeFade, 0);
        // The hand starts closing 0.5 s before the fade ends. That means right away for a 0.5 s
        // fade and after 0.5 s for a 1 s fade.
        StartCoroutine(CloseHand(timeFade-0.5f));
    }

    IEnumerator CloseHand(float fullTime)
    {
        yield return new WaitForSeconds(fullTime);
        handRight.SetBool("isOpen", false);
        handRight.SetTrigger("Close");
    }

    void ChangeWeightFingerMiddle()
    {
        if(handRight.GetLayerWeight(2)!= rightFingerWeight)
            handRight.SetLayerWeight(2, Mathf.MoveTowards(handRight.GetLayerWeight(2),rightFingerWeight, 0.01f));
    }

    void Update()
    {
        if (isPause)
            return;

        timerFixedPosition += Time.deltaTime;

        if (timerFixedPosition >= nextTimePosition)
        {
            ChangePosition();
            timerFixedPosition = 0;
            nextTimePosition = Random.Range(10, 20);

            if (Random.Range(0, 2) == 1)
                ChangeFinger();
        }

        timerFixedFinger += Time.deltaTime;

        if (timerFixedFinger >= nextTimeFinger)
        {
            ChangeFinger();
            timerFixedFinger = 0;
            nextTimeFinger = Random.Range(5, 15);
        }

        ChangeWeightFingerMiddle();
    }

    void ChangePosition()
    {
        lastPos = nextPos;

        do
        {
            // Integer Random.Range excludes its upper bound, so positions are 0 to 2, and the loop
            // repeats until the result differs from lastPos.
            nextPos = Random.Range(0, 3);
        } while (nextPos == lastPos);

        handRight.SetBool("isOpen", true);
    }

    void ChangeFinger()=> ChangeFingers(Random.Range(0, 3));

    void Pause() => isPause = true;

    void Resume() => isPause = false;

    void OnDestroy()
    {
        Main.OnPause -= Pause;
        Main.OnResume -= Resume;
    }
}
