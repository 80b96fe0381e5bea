/*
 * Runs an endless road: road blocks 120 units apart slide toward negative z at Speed_road, and a
 * block passing Z_destroy is destroyed and replaced by a new one ahead of the last. Each MainRoad
 * is an ambient with a weighted pick table built once by CalculateRoadsRandom, chained NextBlock
 * pieces that force the following block, and transition prefabs used after ambientLenght blocks.
 * Local traffic spawns on a timer after a raycast check; networked traffic spawns through Photon
 * on the master client. Speed_road averages all speeds written in a frame, and LateUpdate folds
 * them into one value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;

public class cs_roadsystem : MonoBehaviour
{
    /// <summary>
    /// Number of samples in speed_road: 1 for the carried-over average plus one per write this
    /// frame.
    /// </summary>
    private static int speedCount = 1;
    private Random rand;
    public UnityEngine.Object[] traffics;
    public MainRoad[] MainRoads;

    [Serializable]
    public class RoadSetting
    {
        public GameObject Prefab;
        public int Percent;
        public GameObject NextBlock;
        public bool enable = true;
    }

    [Serializable]
    public struct MainRoad
    {
        public string name;
        public List<RoadSetting> RoadsSet;
        public List<bool> InTo;
        public List<GameObject> Prefabs;
        public int[] Random;
    }

    [HideInInspector]
    public static float speed_road_fixedUpdate;
    static float speed_road;

    /// <summary>
    /// After LateUpdate, speed_road holds last frame's average A and speedCount is 1. Each write
    /// adds to the sum, so with A 90 and writes of 100 and 120 the getter returns 310 / 3, about
    /// 103.3; with no writes it returns A.
    /// </summary>
    public static float Speed_road
    {
        get
        {
            return speed_road / speedCount;
        }
        set
        {
            speed_road_fixedUpdate = value;
            speed_road += value;
            speedCount++;
        }
    }
    public Transform parent_road;
    public Transform parent_traffic;
    public List<GameObject> roads = new List<GameObject>();
    public static float maxz;
    public float Z_destroy = -350.0f;
    private float timer;
    private float timerSphere;
    /// <summary>
    /// Cars spawned so far; Update stops local spawning at 22.
    /// </summary>
    public int trafficcount;
    [Range(0, 100)]
    public int TrafficDensity = 20;

    private double lastInterval;
    private int frames = 0;
    private float fps;

    public float updateInterval = 0.5f;

    Vector2 RandomSphere;
    public GameObject BackGround;
    public Material BGmat;
    public static bool isChangeBG;

    float curveStrengthY;
    float curveStrengthX;
    int m_CurveStrengthY;
    int m_CurveStrengthX;

    int roadBlockCount;
    public float BGoffsetY = 0.5f;
    public int ambientLenght = 80;
    /// <summary>
    /// A block forced to come next by the last pick; being static, it is shared by every instance
    /// of this class.
    /// </summary>
    static GameObject nextRoadBlock = null;

    public int Ambient;
    public int road_maxcount = 5;
    private Transform[] trafficDirection;
    private Transform[] trafficPositionBack;
    private Transform[] trafficPositionForward;
    List<mCarController2> players = new List<mCarController2>();

    bool isPause;

    void Awake()
    {
        // Runs before CalculateRoadsRandom, which zeroes this set's Percent, so it never enters
        // the pick table in online games.
        if (DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
            MainRoads[1].RoadsSet[1].enable = false;
        }

        // Starting ambient is 0, 1 or 2, because the int Range excludes its upper bound.
        Ambient = UnityEngine.Random.Range(0, 3);
        BackGround = GameObject.Find("BackGround");
        BGmat = BackGround.transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial;
        rand = new Random();
        parent_road = transform.Find("Roads");
        trafficcount = 0;
        traffics = Resources.LoadAll("Traffic");
        parent_traffic = transform.Find("Traffic");
        // Index 0 is the Back parent and 1 the Forward parent, matching the direction number the
        // spawn methods use.
        trafficDirection = new Transform[2] { parent_traffic.Find("Back"), parent_traffic.Find("Forward") };
       
        trafficPositionBack = new Transform[GameObject.Find("PointLeft").transform.childCount];
        trafficPositionForward = new Transform[GameObject.Find("PointRight").transform.childCount];
        for (int i = 0; i < trafficPositionBack.Length; i++)
        {
            trafficPositionBack[i] = GameObject.Find("PointLeft").transform.GetChild(i);
        }
        for (int i = 0; i < trafficPositionForward.Length; i++)
        {
            trafficPositionForward[i] = GameObject.Find("PointRight").transform.GetChild(i);
        }
        // Pick tables must exist before any block is chosen. With road_maxcount 5, RoadAddBack
        // puts a block at z -80 and the loop adds blocks at 40, 160, 280, 400 and 520.
        CalculateRoadsRandom();
        RoadAddBack();
        for (int i = 0; i < road_maxcount; i++)
        {
            RoadAdd();
        }
        // maxz is the second-to-last block, 400 in that case, and the traffic parent sits 60
        // behind it at 340.
        maxz = roads[roads.Count - 2].transform.position.z;
        parent_traffic.localPosition = new Vector3(0, 0.4f, maxz - 60);

        // Makes Update apply the background row for the starting ambient on its first frame.
        isChangeBG = true;
    }

    void Start()
    {
        lastInterval = Time.realtimeSinceStartup;
        frames = 0;

        m_CurveStrengthY = Shader.PropertyToID("_CurveStrength");
        m_CurveStrengthX = Shader.PropertyToID("_CurveStrength2");

        // Picks a random bend target inside the unit circle and starts the current bend there, so
        // the road is bent from the first frame.
        SetRandomSphere(out RandomSphere);
        curveStrengthX = RandomSphere.x;
        curveStrengthY = RandomSphere.y;

        // Pause is ignored in online mode, so the road and traffic keep moving there.
        Main.OnPause += Pause;
        Main.OnResume += Resume;
    }

    public void Pause()
    {
        if (DataTransfer.Inst.modeType != ModeType.ONLINE)
        {
            isPause = true;
        }
    }

    public void Resume()
    {
        isPause = false;
    }

    void Update()
    {
        if (!isPause)
        {
            float dTime = Time.deltaTime;
            // The spawn timer runs at TrafficDensity / 20 speed: density 20 spawns a car every 2
            // s, 40 every 1 s and 0 never, up to 22 cars.
            timer += dTime * TrafficDensity / 20;
            // Counts distance travelled; every 1000 units a new bend target is drawn.
            timerSphere += dTime * Speed_road;

            if (DataTransfer.Inst.modeType != ModeType.ONLINE)
            {
                if (trafficcount < 22 && timer > 2)
                {
                    timer = 0;
                    TrafficAdd();
                }
            }

            if (timerSphere > 1000)
            {
                SetRandomSphere(out RandomSphere);
                timerSphere = 0;
            }
            // Closes about a tenth of the remaining gap per second, so the bend drifts toward its
            // target instead of jumping.
            curveStrengthY = Mathf.Lerp(curveStrengthY, RandomSphere.y, dTime / 10);
            curveStrengthX = Mathf.Lerp(curveStrengthX, RandomSphere.x, dTime / 10);

            // Global floats read by the world shaders, scaled down to small bend strengths.
            Shader.SetGlobalFloat(m_CurveStrengthY, curveStrengthY * 0.00035f);
            Shader.SetGlobalFloat(m_CurveStrengthX, curveStrengthX * 0.03f);

            foreach (GameObject r in roads)
            {
                r.transform.Translate(-Vector3.forward * dTime * Speed_road);
                if (r.transform.localPosition.z < Z_destroy)
                {
                    RoadDel(r);
                    // RoadDel changes roads, so the foreach must stop here or its enumerator
                    // throws; at most one block is replaced per frame.
                    break;
                }
            }
            // The background scrolls with speed, by 0.1 per second at Speed_road 160, while
            // BGoffsetY picks the ambient's row.
            BGmat.SetTextureOffset("_MainTex", new Vector2(BGmat.GetTextureOffset("_MainTex").x + Speed_road * dTime / -1600, BGoffsetY));

            // Starts the background change animation on the last block before the transition,
            // which RoadAdd places once the count passes ambientLenght.
            if (roadBlockCount == ambientLenght)
            {
                if (!BackGround.GetComponent<Animation>().isPlaying)
                {
                    BackGround.GetComponent<Animation>().Play("Anim_BackGround_change");
                }
            }

            // isChangeBG is static, so other code can ask for the row to be set again; ambient 1
            // uses offset 0 and every other ambient 0.5.
            if (isChangeBG == true)
            {
                isChangeBG = false;
                if (Ambient == 1)
                {
                    BGoffsetY = 0.0f;
                }
                else
                {
                    BGoffsetY = 0.5f;
                }
            }
        }
    }

    void LateUpdate()
    {
        // Folds this frame's average into a single sample, so next frame's writes are averaged
        // against it.
        speed_road = Speed_road;
        speedCount = 1;
    }

    void SetRandomSphere(out Vector2 vect)
    {
        vect = UnityEngine.Random.insideUnitCircle;
    }

    /// <summary>
    /// Rerolls until the value differs from inout; min to max-1 must hold another value or the loop
    /// never ends.
    /// </summary>
    private int RandomRangeInt(int min, int max, int inout)
    {
        int rand;
        do
        {
            rand = UnityEngine.Random.Range(min, max);
        }
        while (rand == inout);
        return rand;
    }

    /// <summary>
    /// Places one block 120 units past the last block, or at 40 when the list is empty. A pending
    /// chained block goes first; otherwise roadBlockCount chooses between a weighted pick and an
    /// ambient transition.
    /// </summary>
    void RoadAdd()
    {
        float p_z = -80;
        if (roads.Count != 0)
        {
            p_z = roads[roads.Count - 1].transform.localPosition.z;
        }

        if (nextRoadBlock == null)
        {
            roadBlockCount++;
            // With ambientLenght 80, calls 1 to 80 add normal blocks, and call 81 resets the count
            // to 0 and adds the transition block.
            if (roadBlockCount > ambientLenght)
            {
                int prevAmbient = Ambient;
                roadBlockCount = 0;

                List<int> avaibleAmbient = new List<int>();
                // Candidates are the ambients this one can lead into, so InTo needs at least one
                // true entry.
                for (int i = 0; i < MainRoads[Ambient].InTo.Count; i++)
                {
                    if (MainRoads[Ambient].InTo[i] == true)
                    {
                        avaibleAmbient.Add(i);
                    }
                }
                if (avaibleAmbient.Count == 1)
                {
                    Ambient = avaibleAmbient[0];
                }
                else
                {
                    Ambient = avaibleAmbient[UnityEngine.Random.Range(0, avaibleAmbient.Count)];
                }

                // The transition block comes from the old ambient's Prefabs at the new ambient's
                // index.
                GameObject _b = Instantiate(MainRoads[prevAmbient].Prefabs[Ambient], parent_road);
                _b.transform.localPosition = Vector3.forward * (p_z + 120);
                roads.Add(_b);
            }
            else
            {
                int _r;
                int k = MainRoads[Ambient].Random.Length;
                do
                {
                    // A uniform pick of a table slot gives the weighted choice; slots hold 1-based
                    // indices, and disabled sets are rerolled.
                    _r = MainRoads[Ambient].Random[rand.Next(0, k)] - 1;
                }
                while (MainRoads[Ambient].RoadsSet[_r].enable == false);


                if (MainRoads[Ambient].RoadsSet[_r].NextBlock != null)
                {
                    nextRoadBlock = MainRoads[Ambient].RoadsSet[_r].NextBlock;
                }
                GameObject _a = Instantiate(MainRoads[Ambient].RoadsSet[_r].Prefab, parent_road);

                _a.transform.localPosition = Vector3.forward * (p_z + 120);
                roads.Add(_a);
            }
        }
        else
        {
            // A chained block leaves roadBlockCount alone, so it does not count toward the ambient
            // length.
            GameObject _a = Instantiate(nextRoadBlock, parent_road);
            _a.transform.localPosition = Vector3.forward * (p_z + 120);
            roads.Add(_a);
            nextRoadBlock = null;
        }
    }

    void RoadDel(GameObject go)
    {
        roads.Remove(go);
        Destroy(go);
        // Adding right after removing keeps the number of blocks constant.
        RoadAdd();
    }

    /// <summary>
    /// Spawns one local traffic car at a random lane point. Direction 0 is a Back car turned 180
    /// degrees and 1 a Forward car with no turn; lane numbers are 1-based.
    /// </summary>
    void TrafficAdd(int attempt = 0)
    {
        if (!isPause)
        {
            int _t = rand.Next(0, traffics.Length);
            int _dir = rand.Next(0, 2);
            Transform dirParent = trafficDirection[_dir];
            Vector3 positionCar;
            Quaternion rotationCar = Quaternion.Euler(0, 180 * (1 - _dir), 0);
            int _p;
            // The point is then tested with a ray starting 1.77 up and 32 ahead in z and cast 26
            // units against the parent's forward; a hit means the space is taken.
            if (_dir == 0)
            {
                _p = rand.Next(1, trafficPositionBack.Length + 1);
                positionCar = trafficPositionBack[_p - 1].position;
            }
            else
            {
                _p = rand.Next(1, trafficPositionForward.Length + 1);
                positionCar = trafficPositionForward[_p - 1].position;
            }
            //Проверяем безопасность спавна
            if (Physics.Raycast(positionCar + new Vector3(0, 1.77f, 32), -dirParent.forward, 26))
            {
                // Another point is tried, at most once per spawn point; if all stay blocked, the next tick tries again.
                if (attempt < trafficPositionBack.Length + trafficPositionForward.Length) TrafficAdd(attempt + 1);
            }
            else
            {
                //Спавним трафик
                GameObject _obj = (GameObject)Instantiate(traffics[_t], positionCar, rotationCar, dirParent);
                cs_trafficset _traffic = _obj.GetComponent<cs_trafficset>();
                trafficcount++;
                //Даем все параметры
                _traffic.pos_Forward = (_dir == 0) ? false : true;
                // The car keeps its direction, its 1-based lane number and, in prefabId, the index
                // of the Traffic resource it came from.
                _traffic.pos_number = _p;
                _traffic.prefabId = _t;
            }
        }
    }



    /// <summary>
    /// Networked form of TrafficAdd; it does anything only on the master client in a multiplayer
    /// mode. The test ray starts at GetPosZ, and the car gets a random whole speed from 18 to 27.
    /// </summary>
    public void TrafficAddMp(int attempt = 0)
    {
        if (PhotonNetwork.isMasterClient)
        {
            int _t = rand.Next(0, traffics.Length);
            int _dir = rand.Next(0, 2);
            Transform dirParent = trafficDirection[_dir];
            Vector3 positionCar;
            Quaternion rotationCar = Quaternion.Euler(0, 180 * (1 - _dir), 0);
            int _p;
            if (_dir == 0)
            {
                _p = rand.Next(1, trafficPositionBack.Length + 1);
                positionCar = trafficPositionBack[_p - 1].position;

            }
            else
            {
                _p = rand.Next(1, trafficPositionForward.Length + 1);
                positionCar = trafficPositionForward[_p - 1].position;

            }
            //Проверяем безопасность спавна
            if (DataTransfer.Inst.multiplayerMode != MultiplayerMode.NONE)
            {
                if (Physics.Raycast(new Vector3(positionCar.x, positionCar.y + 1.77f, GetPosZ()), -dirParent.forward, 26))
                {
                    if (attempt < trafficPositionBack.Length + trafficPositionForward.Length) TrafficAddMp(attempt + 1);
                }
                else
                {
                    //Спавним трафик
                    CreateTrafficCar(GetPosZ() + positionCar.z, _t, UnityEngine.Random.Range(18, 28), _dir, positionCar, parent: "" + dirParent.parent.name + "/" + dirParent.name);
                }
            }
        }
    }

    /// <summary>
    /// Spawns a room-owned car from the Traffic resources by prefab name. Distance, speed, the
    /// parent path (parent name, slash, direction name) and the forward flag go as positional
    /// instantiation data in that order.
    /// </summary>
    public void CreateTrafficCar(float dist, int indexCar, float speed, int RandDirection, Vector3 carPosition, string parent)
    {
        bool dirForw = (RandDirection == 0) ? false : true;
        PhotonNetwork.InstantiateSceneObject("Traffic/" + traffics[indexCar].name, carPosition, Quaternion.Euler(0, 180 * (1 - RandDirection), 0), 0, new object[] { dist, speed, parent, dirForw });
        trafficcount++;
    }

    public void SetPlayers()
    {
        // Until this is called, players is empty and GetPosZ returns the stored end distance plus
        // 250.
        players = new List<mCarController2>(FindObjectsOfType<mCarController2>());
    }

    /// <summary>
    /// Raises endDistancePlayers to the furthest distance seen, sets beginDistancePlayers to the
    /// current nearest, and returns end + 250. Players at 300 and 420, with a stored end of 0, give
    /// begin 300, end 420 and a result of 670.
    /// </summary>
    float GetPosZ()
    {
        if (DataTransfer.Inst.multiplayerMode != MultiplayerMode.NONE && players.Count != 0)
        {
            float minDist = 9999999f;
            for (int i = 0; i < players.Count; i++)
            {
                if (PhotonManagerGame.endDistancePlayers < players[i].newDistance)
                {
                    PhotonManagerGame.endDistancePlayers = players[i].newDistance;
                }
                if (players[i].newDistance < minDist)
                {
                    minDist = players[i].newDistance;
                }
            }

            PhotonManagerGame.beginDistancePlayers = minDist;
        }

        return PhotonManagerGame.endDistancePlayers + 250;
    }

    /// <summary>
    /// Builds each ambient's pick table. Its length is the sum of Percent, and set i fills Percent
    /// random empty slots with i + 1, so 0 marks an empty slot. Percents 3 and 1 give four slots,
    /// three holding 1 and one holding 2, so a uniform pick chooses set 0 three times in four. Each
    /// ambient needs a positive total.
    /// </summary>
    void CalculateRoadsRandom()
    {
        for (int a = 0; a < MainRoads.Length; ++a)
        {
            int _p = 0;
            for (int i = 0; i < MainRoads[a].RoadsSet.Count; i++)
            {
                if (!MainRoads[a].RoadsSet[i].enable)
                {
                    // Writes into the RoadSetting objects themselves, so the zero stays for later
                    // reads.
                    MainRoads[a].RoadsSet[i].Percent = 0;
                }
                _p += MainRoads[a].RoadsSet[i].Percent;
            }
            MainRoads[a].Random = new int[_p];

            for (int i = 0; i < MainRoads[a].RoadsSet.Count; i++)
            {
                int _n = 0;
                while (_n != MainRoads[a].RoadsSet[i].Percent)
                {
                    int _r = UnityEngine.Random.Range(0, MainRoads[a].Random.Length);
                    if (MainRoads[a].Random[_r] == 0)
                    {
                        MainRoads[a].Random[_r] = i + 1;
                        ++_n;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns a networked car at a 0-based lane point, unlike the 1-based numbers in TrafficAdd. In
    /// multiplayer, a Back car (direction 0) gets distanceCycle added to its distance and a Forward
    /// car keeps it; speed is a random float from 27 to 29.
    /// </summary>
    public void CreateTrafficMP(int direction, int position, float distance)
    {
        if (DataTransfer.Inst.multiplayerMode != MultiplayerMode.NONE)
        {
            if (direction != 0)
                distance += PhotonManagerGame.distanceCycle * 0;
            else
                distance += PhotonManagerGame.distanceCycle;
        }


        PhotonNetwork.InstantiateSceneObject("Traffic/" + traffics[UnityEngine.Random.Range(0, traffics.Length)].name, direction == 0 ? trafficPositionBack[position].position : trafficPositionForward[position].position, Quaternion.Euler(0, 180 * (1 - direction), 0), 0, new object[] { distance, UnityEngine.Random.Range(27f, 29f), "" + trafficDirection[direction].parent.name + "/" + trafficDirection[direction].name, !(direction == 0) });
    }

    /// <summary>
    /// Places the first block at z -80 with the same weighted pick as RoadAdd; it leaves
    /// roadBlockCount alone but can still set the chained next block.
    /// </summary>
    void RoadAddBack()
    {
        float p_z = -200;

            int k = MainRoads[Ambient].Random.Length;

            int _r;
            do
            {
                _r = MainRoads[Ambient].Random[rand.Next(0, k)] - 1;
            }
            while (MainRoads[Ambient].RoadsSet[_r].enable == false);

            if (MainRoads[Ambient].RoadsSet[_r].NextBlock != null)
            {
                nextRoadBlock = MainRoads[Ambient].RoadsSet[_r].NextBlock;
            }
            GameObject _a = Instantiate(MainRoads[Ambient].RoadsSet[_r].Prefab, parent_road);
            _a.transform.localPosition = Vector3.forward * (p_z + 120);
            roads.Add(_a);
    }
}
