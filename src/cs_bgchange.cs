/*
 * Raises the static cs_roadsystem.isChangeBG flag when ChangeBG is called.
 */
using UnityEngine;

public class cs_bgchange : MonoBehaviour {

	public void ChangeBG () {
        cs_roadsystem.isChangeBG = true;
	}
}
