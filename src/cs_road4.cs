/*
 * Holds three inspector fields; its empty Start does no work.
 */
using UnityEngine;

public class cs_road4 : MonoBehaviour
{
    public Object[] cars;

    public GameObject Building;

    public AnimationClip animclip;

    private void Start()
    {
    }
}
