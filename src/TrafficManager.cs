/*
 * Keeps traffic positions in step across a Photon room, and removes itself outside online mode.
 * The master client sends the distance of every registered car every 15 seconds. Receivers match
 * values to their own list by position, so the i-th value goes to the i-th car added through
 * AddTraffic.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrafficManager : Photon.MonoBehaviour
{
    public cs_roadsystem roadSystem;

    float timer;

    List<mCarTraffic> traffics = new List<mCarTraffic>();

    void Start()
    {
        if (DataTransfer.Inst.modeType == ModeType.ONLINE)
        {
        }
        else Destroy(this);
    }

    void Update()
    {
        if(PhotonNetwork.isMasterClient)
        {
            timer += Time.deltaTime;
            if(timer > 15)
            {
                // Subtracting keeps the leftover time, so the period does not drift.
                timer -= 15;
                SendTraffics();
            }
        }
    }

    public void AddTraffic(mCarTraffic newTraffic)
    {
        traffics.Add(newTraffic);
    }

    public void SendTraffics(PhotonPlayer player = null)
    {
        string distanceText = string.Empty;
        for (int i = 0; i < traffics.Count; i++)
            distanceText += traffics[i].distance.ToString(System.Globalization.CultureInfo.InvariantCulture) + (i < traffics.Count - 1 ? ";" : string.Empty);

        // With no player the list goes to all other clients; otherwise it goes only to that
        // player.
        if(player == null)
            photonView.RPC("SetTraffics", PhotonTargets.Others, distanceText, PhotonNetwork.time);
        else photonView.RPC("SetTraffics", player, distanceText, PhotonNetwork.time);
    }


    [PunRPC]
    void SetTraffics(string distanceText, double time)
    {
        // Seconds since sending, measured on the shared Photon clock, passed to each car along
        // with its distance.
        float lag = (float)(PhotonNetwork.time - time);
        string[] distances = distanceText.Split(';');
        // Values beyond the local list are ignored.
        for (int i = 0; i < distances.Length; i++)
            if (i < traffics.Count)
                traffics[i].SetDistance(float.Parse(distances[i], System.Globalization.CultureInfo.InvariantCulture),lag);
    }

    public void CreateTraffic()
    {
        int trafficCount = 30;
        // 30 gives 15 per half, and (int)(15*0.4) is 6. That makes 6 pairs of calls with second
        // argument 1, then 9 pairs with 0, each spread over distanceCycle with an offset of 40-60%
        // of the spacing.
        int arrayCount = (int)((trafficCount / 2) * 0.4f);
        float distance = PhotonManagerGame.distanceCycle / arrayCount;

        for (int i = 0; i < arrayCount; i++)
        {
            float randomOffset = Random.Range(distance * 0.4f, distance * 0.6f);
            roadSystem.CreateTrafficMP(0, 1, distance * i + randomOffset);
            roadSystem.CreateTrafficMP(1, 1, distance * i + randomOffset);
        }

        arrayCount = (trafficCount / 2) - arrayCount;
        distance = PhotonManagerGame.distanceCycle / arrayCount;

        for (int i = 0; i < arrayCount; i++)
        {
            float randomOffset = Random.Range(distance * 0.4f, distance * 0.6f);
            roadSystem.CreateTrafficMP(0, 0, distance * i + randomOffset);
            roadSystem.CreateTrafficMP(1, 0, distance * i + randomOffset);
        }
    }
}
