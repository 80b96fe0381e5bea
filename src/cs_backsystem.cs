/*
 * Calls cs_main.SendOnline at start and then every 180 seconds, for as long as this object stays
 * active.
 */
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class cs_backsystem : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Started by name, so it can also be stopped by name.
        StartCoroutine("ESendOnline");
    }

    IEnumerator ESendOnline()
    {
        bool run = true;
        while (run)
        {
            cs_main.SendOnline();
            yield return new WaitForSeconds(180);
        }
        yield return null;
    }

}
