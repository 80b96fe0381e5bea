/*
 * Free ride mode with no goal. It hides the progress bar, sets a gray status, and each frame only
 * feeds time to the score through UpdateGM, ignoring the pause and crash flags.
 */
using UnityEngine;

namespace GameModes
{
    public class FreeRide : GameMode
    {
        void Start()
        {
            StartGM(Pause, Resume);

            parentProgresBar.SetActive(false);
            statusTitle = Lang.Get("score_title_free");
            statusColor = Color.gray;
        }

        void Update()
        {
            UpdateGM();
        }

        public override void Pause() => base.Pause();

        public override void Resume() => base.Resume();
    }
}
