/*
 * Plays interface sounds from assigned sources. A click always restarts its sound, while hat,
 * swipe and buy calls are ignored when that sound is already playing.
 */
using UnityEngine;

public class cs_Sound : MonoBehaviour
{
    public AudioSource as_Click;
    public AudioSource as_Swipe;
    public AudioSource as_Hat;
    public AudioSource as_buy;
    
    public void sound_click()
    {
        as_Click.Play();
    }

    public void sound_hat()
    {     
	    if ( !as_Hat.isPlaying ) {
		    as_Hat.Play();
	    }
    }

    public void sound_swipe()
    {
	    if ( !as_Swipe.isPlaying ) {
		    as_Swipe.Play();
	    }
    }

    public void sound_buy()
    {
        if (!as_buy.isPlaying)
        {
            as_buy.Play();
        }
    }
}
