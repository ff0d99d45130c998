/*
 * Plays a spatial audio file alongside a MediaPlayer, using the video's progress as the audio
 * clock. Initialize must run first: it finds the SpatDecoderFile among the children, sets it to
 * external sync without looping, and subscribes to the player's Started, Ended and Paused events
 * and the decoder's events. OnDestroy removes those subscriptions. After Enable opens a file, the
 * decoder's DECODER_INIT event rewinds it and sets FileIsLoaded, and Update then pushes
 * ProgressInMs to the decoder every frame. Video end or END_OF_STREAM stops the decoder, and
 * Disable closes the file and clears FileIsLoaded.
 */
using System.Diagnostics;
using TBE;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

namespace TalviRen.VideoPlayer
{
    public class TBEAudioPlayer : MonoBehaviour
    {
        private SpatDecoderFile spatDecoderFile;
        private MediaPlayer videoPlayer;
        /// <summary>
        /// Both thresholds, in milliseconds, are handed to the decoder only in Initialize, so later
        /// changes have no effect until it runs again.
        /// </summary>
        [SerializeField] private float freewheelTimeInMS = 1000;
        [SerializeField] private float resyncTresholdInMS = 1000;

        public void Initialize(MediaPlayer videoPlayer)
        {
            this.videoPlayer = videoPlayer;

            spatDecoderFile = GetComponentInChildren<SpatDecoderFile>();
            spatDecoderFile.syncMode = SyncMode.EXTERNAL;
            spatDecoderFile.loop = false;
            spatDecoderFile.setFreewheelTimeInMs(freewheelTimeInMS);
            spatDecoderFile.setResyncThresholdMs(resyncTresholdInMS);

            //Register the events to Video player
            videoPlayer.Started += VideoPlayer_Started;
            videoPlayer.Ended += VideoPlayer_Ended;
            videoPlayer.Paused += VideoPlayer_Paused;

            spatDecoderFile.events.newEvent += OnSpatialAudioNewEvent;
        }

        private void OnDestroy()
        {
            //Remove the events from Video player
            videoPlayer.Started -= VideoPlayer_Started;
            videoPlayer.Ended -= VideoPlayer_Ended;
            videoPlayer.Paused -= VideoPlayer_Paused;

            spatDecoderFile.events.newEvent -= OnSpatialAudioNewEvent;
        }

        //Init Spatial audio from file
        public void Enable(string fileName)
        {
            // FileIsLoaded stays false until DECODER_INIT arrives, so Update sends no clock until
            // the decoder is ready.
            spatDecoderFile.file = fileName; 
            spatDecoderFile.open(fileName, ChannelMap.UNKNOWN);
            spatDecoderFile.volume = 1.0f;
        }

        public void Disable()
        {
            FileIsLoaded = false;
            spatDecoderFile.file = string.Empty;
            spatDecoderFile.close();
            Debug.Log("TBE audio player has stopped");
        }

        private bool IsPlaying
        {
            get { return spatDecoderFile.getPlayState() == PlayState.PLAYING; }
        }

        public bool FileIsLoaded { get; private set; }

        private void Update()
        {
            if (FileIsLoaded)
            {
                SyncAudio();
            }
        }

        private void SyncAudio()
        {
            spatDecoderFile.setExternalClockInMs(videoPlayer.ProgressInMs);
        }

        private void VideoPlayer_Paused(object sender, System.EventArgs e)
        {
            spatDecoderFile.pause();
        }

        private void VideoPlayer_Ended(object sender, System.EventArgs e)
        {
            // The decoder is rewound and stopped before Disable closes the file; Enable must run
            // again before the audio can play.
            spatDecoderFile.seekToMs(0);
            spatDecoderFile.stop();
            Disable();
        }

        private void VideoPlayer_Started(object sender, System.EventArgs e)
        {
            spatDecoderFile.play();
        }

        void OnSpatialAudioNewEvent(TBE.Event e)
        {
            Debug.Log("Spatial Audio Event: " + e.ToString());
            switch (e)
            {
                // The decoder is ready, so it is rewound to the start and clock syncing in Update
                // begins.
                case TBE.Event.DECODER_INIT:
                    {
                        spatDecoderFile.seekToMs(0);
                        FileIsLoaded = true;
                        break;
                    }
                case TBE.Event.END_OF_STREAM:
                    {
                        spatDecoderFile.stop();
                        Disable();
                        break;
                    }
                // Queue starvation and any other event are only logged above.
                case TBE.Event.ERROR_QUEUE_STARVATION:
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }
}
