/*
 * Moves the race camera. During the intro it keeps the rig at the car's x and, once BeginLookAt
 * runs, turns the child camera toward a point ahead of the car. After EndAnimationBeginRace it
 * trails the car's Follow child and widens the field of view with acceleration. Crash switches it
 * to a forward drift until Main.OnResetPlayer triggers ResetPlayer.
 */
using UnityEngine;

public class ThirdPersonView : MonoBehaviour
{
    Transform follow;
    Transform trCamera;
    CarController11 car;

    public Vector3 cameraPosition;

    Camera cam;
    float carAcceleration;
    public bool isBeginRace = true;
    bool isCrash;
    float velocity;
    bool isLookBegin;

    void Start()
    {
        car = Main.car;

        trCamera = transform.GetChild(0);
        follow = car.transform.Find("Follow");

        cam = transform.GetComponentInChildren<Camera>();

        Main.OnResetPlayer += ResetPlayer;

        transform.position = Vector3.right * Main.car.transform.position.x;
        trCamera.position = new Vector3(transform.position.x, 1, 20);
        cameraPosition = new Vector3(transform.position.x, 1, 20);
    }

    void Update()
    {
        if (!isBeginRace)
        {
            if (!isCrash)
            {
                // Eases toward a point 3.2 above the Follow point at z -9.7, at rate 5 per second.
                cameraPosition = Vector3.Lerp(cameraPosition, new Vector3(follow.position.x,follow.position.y + 3.2f, -9.7f), Time.deltaTime * 5);
                trCamera.position = cameraPosition;
                trCamera.LookAt(new Vector3(cameraPosition.x, 0.7f, 12));

                carAcceleration = car.GetAcceleration() * 35;

                // Braking narrows the view a fifth as much: an acceleration of 0.2 gives a target
                // of 47, and -0.2 gives 38.6.
                if (carAcceleration < 0)
                    carAcceleration /= 5;

                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, 40 + carAcceleration, Time.deltaTime);
            }
            else
            {
                // Drift speed eases from the value passed to Crash toward 1.
                velocity = Mathf.Lerp(velocity, 1, Time.deltaTime * 7);
                trCamera.position += Vector3.forward * Time.deltaTime * velocity;
            }
        }
        else
        {
            if(isLookBegin)
            {
                // Turns 15% of the remaining angle each frame, so turn speed depends on frame
                // rate.
                trCamera.rotation = Quaternion.Lerp(trCamera.rotation, Quaternion.LookRotation(new Vector3(follow.position.x,0.7f,12) - trCamera.position), 0.15f);
                Debug.DrawRay(trCamera.position, new Vector3(follow.position.x, 0.7f, 12) - trCamera.position);
            }
            transform.position = new Vector3(Main.car.transform.position.x, 0, 0);
        }
    }

    public void Crash(float _velocity)
    {
        velocity = _velocity;
        isCrash = true;
    }

    private void ResetPlayer()
    {
        if (follow == null)
            print("follow is null");
        cameraPosition = follow.position;
        isCrash = false;
    }

    void BeginRace()
    {
        GameObject.Find("MAIN").GetComponent<Countdown2>().StartTimer(3);
    }

    public void BeginLookAt()
    {
        isLookBegin = true;
    }

    public void EndAnimationBeginRace()
    {
        GameObject.Find("MAIN").GetComponent<ControlManager>().ChangeCamera();
        // Seeds the smoothed position from where the intro left the camera, so race mode starts
        // without a jump. Disabling the Animator stops it from overriding the transform.
        cameraPosition = trCamera.position;
        GetComponent<Animator>().enabled = false;
        isBeginRace = false;
    }
}
