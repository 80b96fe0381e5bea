/*
 * Sets the slice flag read by cs_scoresytem when a collider tagged Traffic enters this trigger.
 */
using UnityEngine;

public class cs_slicetraffic : MonoBehaviour {
    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Traffic")
        {
            cs_scoresytem.SliceAdd = true;
        }
    }
}
