/*
 * Sets up a traffic car in online play only. Offline, Awake removes its PhotonView and this
 * component. Online, Start reads the instantiation data into the cs_trafficset and registers the
 * car with TrafficManager.
 */
using UnityEngine;

public class mCarTraffic : Photon.MonoBehaviour
{
    private Transform tr;
    private cs_trafficset cs_ts;

    public float distance
    {
        get { return cs_ts.distance; }
        set { cs_ts.distance = value; }
    }

    void Awake()
    {
        tr = transform; //cache "this.transform"
        cs_ts = GetComponent<cs_trafficset>();
        
        if (DataTransfer.Inst.modeType != ModeType.ONLINE)
        {
            Destroy(GetComponent<PhotonView>());
            Destroy(this);
        }
    }

    void Start()
    {
        if (DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
            Init();
        }
    }
    
    private void Init()
    {
        // The instantiation data order is distance, speed, parent object name, then forward flag;
        // the sender must use the same order and types.
        distance = (float)photonView.instantiationData[0];

        cs_ts.Speed = (float)photonView.instantiationData[1];
        cs_ts.NormSpeed = cs_ts.Speed;
        tr.SetParent(GameObject.Find((string)photonView.instantiationData[2]).transform);
        cs_ts.pos_Forward = (bool)photonView.instantiationData[3];
        GetComponent<ColliderGS>().SetCenterZ();

        cs_ts.csRoadSystem.trafficcount++;

        FindObjectOfType<TrafficManager>().AddTraffic(this);
    }
    
    public void SetDistance(float dist, float time)
    {
        // Moves the car forward by the elapsed time times its speed; 100 + 0.5 × 20 gives 110.
        distance = dist + time * cs_ts.GetVelocity();
    }
}
