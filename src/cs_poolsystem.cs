/*
 * Keeps a fixed set of child objects as a pool and uses sibling order to track them: hidden
 * objects move to the front and are parked at local y -400, and shown objects move to the back.
 * Awake registers each child with its cs_poolitem and hides it, which leaves PoolItemsCount, the
 * number shown, at 0. ShowObject takes the first child and HideLastObject the last, so objects are
 * hidden newest first; Update maps the Q and E keys to these two.
 */
using System;
using UnityEngine;

public class cs_PoolSystem : MonoBehaviour
{
    [Serializable]
    public struct PoolObject
    {
        public string name;

        public GameObject go;

        public bool isShow;
    }

    public PoolObject[] objects;

    /// <summary>
    /// PoolLenght is the child count; PoolItemsCount counts the shown objects.
    /// </summary>
    public int PoolLenght;

    public int PoolItemsCount;

    private void Awake()
    {
        objects = new PoolObject[transform.childCount];
        // Both start at the child count; each HideObject call in the loop below decrements the
        // count, so it ends at 0.
        PoolLenght = PoolItemsCount = objects.Length;
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].go = transform.GetChild(i).gameObject;
            objects[i].name = "[" + i + "] " + objects[i].go.name;
            cs_poolitem item = objects[i].go.GetComponent<cs_poolitem>();
            item.index = i;
            item.Pool = this;
            HideObject(i);
        }
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Q))
        {
            // Random.Range(0, 500) uses the int overload, so z is a whole number from 0 to 499.
            ShowObject(new Vector3(UnityEngine.Random.Range(-7.45f, 7.45f), 0f, UnityEngine.Random.Range(0, 500)));
        }
        if (Input.GetKeyUp(KeyCode.E))
        {
            HideLastObject();
        }
    }

    public void HideLastObject()
    {
        if (PoolItemsCount != 0)
        {
            // Shown objects sit at the end of the sibling list, so the last child is the most
            // recently shown.
            Transform child = transform.GetChild(transform.childCount - 1);
            int indexobject = child.GetComponent<cs_poolitem>().index;
            HideObject(indexobject);
        }
        else
        {
            Debug.Log("Pool is empty");
        }
    }

    public void HideObject(int index)
    {
        objects[index].go.transform.SetAsFirstSibling();
        objects[index].go.transform.localPosition = new Vector3(0f, -400f, 0f);
        objects[index].isShow = false;
        PoolItemsCount--;
        print("Pool hided - " + objects[index].name);
    }

    public void ShowObject(Vector3 position)
    {
        if (PoolItemsCount != PoolLenght)
        {
            // While not all objects are shown, child 0 is a hidden one, because HideObject moves
            // hidden objects to the front.
            Transform child = transform.GetChild(0);
            int indexobject = child.GetComponent<cs_poolitem>().index;
            objects[indexobject].go.transform.localPosition = position;
            objects[indexobject].go.transform.SetAsLastSibling();
            objects[indexobject].isShow = true;
            PoolItemsCount++;
            print("Pool showed - " + objects[indexobject].name);
        }
        else
        {
            Debug.Log("Pool is full");
        }
    }
}
