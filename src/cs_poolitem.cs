/*
 * Holds the owning pool and this object's index in that pool's array.
 */
using UnityEngine;

public class cs_poolitem : MonoBehaviour
{
    public cs_PoolSystem Pool;

    public int index;
}
