/*
 * Shows one case prefab at a time under the first child. CreateCase reveals the container and
 * canvas, keeps the previous selection when index is -1, clears old children and spawns the
 * selected case.
 */
using UnityEngine;
using UnityEngine.UI;

public class cs_case_system : MonoBehaviour
{
    public GameObject[] cases = new GameObject[3];
    public Transform caseparent;
    private int selectCase = 0;
    public GameObject canvas;
	// Use this for initialization
	void Start ()
    {
        caseparent = transform.GetChild(0);
        caseparent.gameObject.SetActive(false);
    }

    public void CreateCase(int index = -1)
    {
        if(!caseparent.gameObject.activeSelf)
            caseparent.gameObject.SetActive(true);

        if (!canvas.activeSelf)
            canvas.SetActive(true);

        if (index != -1)
            selectCase = index;

        if (caseparent.childCount > 0)
        {
            // Destroy takes effect at the end of the frame, so old cases remain until then.
            foreach (Transform child in caseparent)
                Destroy(child.gameObject);
        }
        Transform newCase = Instantiate(cases[selectCase], caseparent).transform;
    }
}
