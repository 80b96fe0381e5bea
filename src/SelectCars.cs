/*
 * Drives a vertical drum carousel for choosing a car: one card per car setting is spawned around a
 * pivot and tilted about the X axis by the float position mainSlider. Swipes and taps feed a
 * velocity that moves mainSlider, and once it falls below minSpeed the drum snaps to the nearest
 * whole index. A changed index is reported once to the menu through ChangeCar. The static index
 * and indexCurrentCar hold the rounded position and the last reported car. Each frame hides every
 * card and shows only countActive of them around index.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectCars : MonoBehaviour
{
    #region variables

    public float speed = 0.01f;
    public float minSpeed = 0.4f;

    public float mainSlider;
    int lenghtMainSlider;

    public static int index;
    public static int indexCurrentCar;

    public int countActive = 3;
    public float radius = 100f;
    /// <summary>
    /// One drum card: center is the rotating pivot, and its first child is pushed radius units back
    /// so that rotating center swings the card along an arc.
    /// </summary>
    struct DrumElement
    {
        Transform center;
        Transform obj;
        GameObject go_Lock;

        public DrumElement(Transform _center, float radius, GameObject _go_Lock)
        {
            go_Lock = _go_Lock;
            center = _center;
            obj = center.GetChild(0);
            obj.localPosition = Vector3.back * radius;
        }

        public void Lock(bool isLock)
        {
            go_Lock.SetActive(isLock);
        }

        public void Hide()
        {
            center.localPosition = Vector3.left * 1000;
        }

        public void Show(float time)
        {
            center.localPosition = new Vector3();
            // A time of 0 gives -78 degrees, 0.5 gives 0 (facing front) and 1 gives 78.
            center.localEulerAngles = Vector3.right * (time * 156 - 78);
        }
    }
    DrumElement[] drumElements;
    DrumElement dr;

    float acceleration;
    float velocitySwipe;
    float lastVelocitySwipe;
    float lastPositionSwipe;
    bool isUseSwipe;

    bool isClick;
    bool isClickBtn;
    int nextIndexForClick;

    #endregion

    public cs_menuui scr_mainmenu;
    public CarManager carManager;
    public GameObject carSelect;

    void Awake()
    {
        scr_mainmenu.InitCarManager();

        transform.LookAt(GameObject.Find("pivot_SelectCar").transform);
        // Looks at the pivot, then turns half a circle so the rig faces away from it.
        transform.Rotate(Vector3.up * 180);
    }

    void Start()
    {
        InitDrumElemtns();
        lenghtMainSlider = drumElements.Length;
    }

    void InitDrumElemtns()
    {
        drumElements = new DrumElement[carManager.carSettings.Count];

        for (int i = 0; i < drumElements.Length; i++)
        {
            Transform center = Instantiate(carSelect, transform.GetChild(0)).transform;
            center.GetChild(0).GetChild(0).GetComponent<Image>().sprite = carManager.carSettings[i].sprite;
            // Cards are stored by the sibling index of each car's menu object, so drum order
            // follows the menu hierarchy, not the order of carSettings.
            drumElements[carManager.carSettings[i].menu_obj.transform.GetSiblingIndex()] = new DrumElement(center, radius, center.GetChild(0).GetChild(1).gameObject);
            drumElements[carManager.carSettings[i].menu_obj.transform.GetSiblingIndex()].Lock(!carManager.carSettings[i].isBuy);
        }

        // Starts the drum on the slot of the saved current car.
        mainSlider = carManager.carSettings[PrefsJSON.GetInt("player", "currentcarid")].menu_obj.transform.GetSiblingIndex();
    }

    public void UnLockCar(int index)
    {
        drumElements[carManager.carSettings[index].menu_obj.transform.GetSiblingIndex()].Lock(false);
    }

    void Update()
    {
        if (isUseSwipe)
        {
            // Per-frame vertical drag distance, scaled by speed and normalised by screen height.
            velocitySwipe = (Input.mousePosition.y - lastPositionSwipe) * speed / Screen.height;
            lastPositionSwipe = Input.mousePosition.y;
            acceleration = (velocitySwipe - lastVelocitySwipe) / Time.deltaTime;
            lastVelocitySwipe = velocitySwipe;
            cs_menuui.isSladerMove = true;
        }
        else velocitySwipe = Mathf.Lerp(velocitySwipe, 0, Time.deltaTime * 2);

        if (velocitySwipe > minSpeed || velocitySwipe < -minSpeed)
        {
            cs_menuui.isSladerMove = true;
            mainSlider += velocitySwipe * Time.deltaTime;
        }
        else
        {
            if(!isUseSwipe)
            cs_menuui.isSladerMove = false;

            // index can equal lenghtMainSlider when the slider sits at its upper wrap point, and
            // that slot counts as car 0. Resetting nextIndexForClick makes a tap stop at the car
            // it reaches: once the slider passes index+0.5 the rounded index changes, this block
            // runs, and the target becomes the new index.
            if ((indexCurrentCar != index && index != lenghtMainSlider) || (index == lenghtMainSlider && indexCurrentCar != 0))
            {
                if (index != lenghtMainSlider)
                    indexCurrentCar = index;
                else indexCurrentCar = 0;

                scr_mainmenu.ChangeCar();
                nextIndexForClick = 0;
            }

            if (!isUseSwipe)
            {
                if (!isClick)
                    mainSlider = Mathf.MoveTowards(mainSlider, index, Time.deltaTime * minSpeed);
                else
                {
                    // Taps move ten times faster, toward one card above or below.
                    mainSlider = Mathf.MoveTowards(mainSlider, index + nextIndexForClick, Time.deltaTime * minSpeed * 10);

                    if (mainSlider == index + nextIndexForClick)
                        isClick = false;

                    cs_menuui.isSladerMove = true;
                }
            }
        }

        // Wraps at both ends; mainSlider may equal lenghtMainSlider, which the modulo below maps
        // to slot 0.
        if (mainSlider > lenghtMainSlider)
            mainSlider = 0;

        if (mainSlider < 0)
            mainSlider = lenghtMainSlider;

        index = Mathf.RoundToInt(mainSlider);

        try
        {

            // Every card is parked off to the side each frame, and the loop below brings back only
            // the visible ones. The catch logs whether the array is null or what its length is.
            foreach (DrumElement d in drumElements)
                d.Hide();

        }
        catch
        {
            if(drumElements == null)
            Debug.LogError("Alarm! drum elements is NULL");
            else Debug.LogError("Alarm! drum elements count is " + drumElements.Length);
        }

        // With countActive 3 this covers index-1 to index+1. With 10 cars, i=-1 gives -1 % 10 =
        // -1, which wraps to 9.
        for (int i = index - countActive / 2; i < index + countActive / 2 + 1; i++)
        {
            int n = i % lenghtMainSlider;
            if (n < 0)
                n = lenghtMainSlider + n;

            // For countActive 3 and mainSlider 5: i=5 gives 0.5 (front), i=4 gives 0.83 and i=6
            // gives 0.17, so fractional slider values tilt the cards smoothly.
            float time = (i - mainSlider - (countActive / 2f)) / -countActive;
            drumElements[n].Show(time);
        }
    }

    public void BeginDrag()
    {
        // A drag cancels the pending tap, so releasing does not also step the drum.
        isClickBtn = false;
        isUseSwipe = true;
        lastPositionSwipe = Input.mousePosition.y;
    }

    public void DownTouch()
    {
        isClickBtn = true;
    }

    public void ExitTouch()
    {
        isUseSwipe = false;
    }

    public void UpTouch()
    {
        if (isClickBtn)
        {
            isClick = true;
            // Mouse y counts from the bottom, so a tap in the upper half steps to the previous
            // card and a tap in the lower half to the next.
            if (Input.mousePosition.y > Screen.height / 2)
                nextIndexForClick = -1;
            else nextIndexForClick = 1;
        }
        isUseSwipe = false;
    }
}
