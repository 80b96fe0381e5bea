/*
 * Draws a strip of markers for the cars in an online match. AddNewPlayer creates a colored marker
 * and nickname label for each car, and each frame the marker is moved horizontally by that car's
 * distance. In FREE mode positions wrap around the PhotonManagerGame.distanceCycle loop relative
 * to the local car and are scaled to the canvas reference width. In RACE mode the ToFinish bar
 * supplies the positions. Color indices double as slots: GetIndexColorForNewPlayer reserves one,
 * AddNewPlayer fills it and RemovePlayer frees it by photon view ID.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapLine : MonoBehaviour
{
    public GameObject prefabMapLine;
    public Transform parentMapLine;
    [SerializeField]
    GameModes.ToFinish toFinish;

    public GameObject prefabNickName;
    public Transform parentNickName;

    public Color[] colors;
    /// <summary>
    /// Parallel to colors; true marks a color index in use by a player.
    /// </summary>
    bool[] isBusy;

    bool isActive;
    bool isToFinish;

    /// <summary>
    /// Indexed by color index, with null meaning an empty slot. A color index must stay below both
    /// colors.Length and 8.
    /// </summary>
    CarLine[] carsLine = new CarLine[8];
    float ScreenWidth;

    void Awake()
    {
        if (DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
            switch (DataTransfer.Inst.multiplayerMode)
            {
                case MultiplayerMode.FREE:
                    isActive = true;
                    parentMapLine.gameObject.SetActive(true);
                    isBusy = new bool[colors.Length];
                    ScreenWidth = FindObjectOfType<CanvasScaler>().referenceResolution.x;
                    break;

                case MultiplayerMode.RACE:
                    isToFinish = true;
                    isActive = true;
                    // In RACE the markers are placed under the parent of the local car icon in the
                    // ToFinish bar, and that bar's parent is enabled too.
                    parentMapLine = toFinish.myCarIco.parent;
                    parentMapLine.gameObject.SetActive(true);
                    parentMapLine.parent.gameObject.SetActive(true);
                    isBusy = new bool[colors.Length];
                    ScreenWidth = toFinish.GetWidthLine();
                    break;
            }
        }
        else
        {
            // Outside online play the component removes itself, so none of the methods below run
            // there.
            Destroy(this);
        }
    }

    private void Update()
    {
        if (isActive)
        {
            if (isToFinish == false)
            {
                for (int i = 0; i < carsLine.Length; i++)
                {
                    if (carsLine[i] != null)
                        carsLine[i].Update();
                }
            }
            else
            {
                for (int i = 0; i < carsLine.Length; i++)
                {
                    if (carsLine[i] != null)
                    {
                        // In RACE every marker, the local car's included, takes the x that the
                        // ToFinish bar computes from the car's distance.
                        carsLine[i].carLine.localPosition = Vector3.right * toFinish.GetPositionCarLine(carsLine[i].mCarDistance);
                    }
                }
            }
        }
    }

    /// <summary>
    /// colorIndex should come from GetIndexColorForNewPlayer. photonCarID must resolve to a
    /// PhotonView, whose owner's nickname labels the marker.
    /// </summary>
    public void AddNewPlayer(int colorIndex, int photonCarID)
    {
        Transform carLineObject = Instantiate(prefabMapLine, parentMapLine).transform;
        carLineObject.GetComponent<Image>().color = colors[colorIndex];

        GameObject nickNameObject = Instantiate(prefabNickName, parentNickName);
        nickNameObject.GetComponent<Image>().color = colors[colorIndex];
        nickNameObject.transform.GetChild(0).GetComponent<Text>().text = PhotonView.Find(photonCarID).owner.NickName;

        isBusy[colorIndex] = true;
        carsLine[colorIndex] = new CarLine(carLineObject, photonCarID, ScreenWidth, nickNameObject, toFinish.distanceToFinish);
    }

    public void RemovePlayer(int _photonCarID)
    {
        for (int i = 0; i < carsLine.Length; i++)
        {
            // Only the first matching slot is cleared. Its marker and label are destroyed and its
            // color becomes free again.
            if (carsLine[i] != null && carsLine[i].photonCarID == _photonCarID)
            {
                isBusy[i] = false;
                carsLine[i].Remove();
                carsLine[i] = null;
                break;
            }
        }
    }

    /// <summary>
    /// Returns the lowest free index and marks it busy. If every color is busy it returns 0 and
    /// reserves nothing new.
    /// </summary>
    public int GetIndexColorForNewPlayer()
    {
        int index = 0;
        for (int i = 0; i < isBusy.Length; i++)
        {
            if (!isBusy[i])
            {
                index = i;
                isBusy[i] = true;
                break;
            }
        }
        return index;
    }

    class CarLine
    {
        public Transform carLine;
        GameObject nickName;
        mCarController2 mCar;
        public int photonCarID;
        float ScreenWidth;

        public CarLine(Transform carLineObject, int _photonCarID, float _ScreenWidth, GameObject nickNameObject, float _distanceToFinish)
        {
            carLine = carLineObject;
            nickName = nickNameObject;
            photonCarID = _photonCarID;
            ScreenWidth = _ScreenWidth;
            mCar = PhotonView.Find(_photonCarID).GetComponent<mCarController2>();
        }

        public void Update()
        {
            // The local car's marker is not moved here, because this FREE-mode layout is relative
            // to the local car.
            if (mCar.isMe)
            {
                return;
            }

            float distanceForCenter = Main.car.distForCenter;
            float distanceCar = mCar.newDistance;

            // The offset is folded into one cycle around the local car. With a cycle of 3000,
            // local at 100 and other at 2900: 2800 is over 1500, so it becomes -200. With a width
            // of 1080 that gives x = -72.
            float distance = distanceCar - distanceForCenter;

            if (distance < PhotonManagerGame.distanceCycle * 0.5f)
                distance += PhotonManagerGame.distanceCycle;
            if (distance > PhotonManagerGame.distanceCycle * 0.5f)
                distance -= PhotonManagerGame.distanceCycle;

            distance = (distance / PhotonManagerGame.distanceCycle) * ScreenWidth;
            // The y offset is fixed at -8, so only x changes.
            carLine.localPosition = new Vector3(distance, -8, 0);
        }

        public void Remove()
        {
            if (carLine)
                Destroy(carLine.gameObject);

            if (nickName)
                Destroy(nickName);
        }

        public float mCarDistance
        {
            get
            {
                // The local car reports Main.car.distForCenter, while remote cars report their
                // networked newDistance.
                return (mCar.isMe) ? Main.car.distForCenter : mCar.newDistance;
            }
        }
    }
}
