// Stand-in for TBE.SpatDecoderFile and its enums/events (Two Big Ears / Facebook 360 spatial audio
// plug-in): no audio output. open() takes an existing file and raises DECODER_INIT on the next frame;
// play/pause/stop/seek track the play state; the position follows the external clock in EXTERNAL
// sync mode and Time.deltaTime while playing in INTERNAL mode.
using System.IO;
using UnityEngine;

namespace TBE
{
    public enum Event { DECODER_INIT, END_OF_STREAM, ERROR_QUEUE_STARVATION, ERROR_BUFFER_UNDERRUN }
    public enum PlayState { INVALID, PLAYING, PAUSED, STOPPED }
    public enum SyncMode { INTERNAL, EXTERNAL }
    public enum ChannelMap { TBE_8_2, TBE_8, TBE_6_2, TBE_6, TBE_4_2, TBE_4, TBE_8_PAIR0, TBE_8_PAIR1, TBE_8_PAIR2, TBE_8_PAIR3, TBE_CHANNEL0, TBE_CHANNEL1, TBE_CHANNEL2, TBE_CHANNEL3, STEREO, UNKNOWN }

    public delegate void EventDelegate(Event e);

    public class DecoderEvents
    {
        public event EventDelegate newEvent;
        internal void Raise(Event e) => newEvent?.Invoke(e);
    }

    public class SpatDecoderFile : MonoBehaviour
    {
        public string file = "";
        public SyncMode syncMode = SyncMode.INTERNAL;
        public bool loop;
        [field: System.NonSerialized] public DecoderEvents events { get; } = new DecoderEvents();

        [System.NonSerialized] private PlayState state = PlayState.INVALID;
        [System.NonSerialized] private int generation;
        [System.NonSerialized] private float positionMs;
        private float freewheelMs, resyncThresholdMs;

        public float volume { get; set; } = 1f;

        public void open(string fileName, ChannelMap channelMap)
        {
            close();
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                Debug.LogError("SpatDecoderFile: cannot open " + fileName);
                return;
            }
            file = fileName;
            int gen = generation;
            EngineLoop.PostNextFrame(() =>
            {
                if (this == null || gen != generation) return;
                state = PlayState.STOPPED;
                events.Raise(Event.DECODER_INIT);
            });
        }

        public void close()
        {
            generation++;
            state = PlayState.INVALID;
            positionMs = 0;
        }

        public void play() { if (state != PlayState.INVALID) state = PlayState.PLAYING; }
        public void pause() { if (state != PlayState.INVALID) state = PlayState.PAUSED; }
        public void stop() { if (state != PlayState.INVALID) { state = PlayState.STOPPED; positionMs = 0; } }
        public void seekToMs(float ms) { if (state != PlayState.INVALID) positionMs = Mathf.Max(0, ms); }

        public PlayState getPlayState() => state;
        public float getElapsedTimeInMs() => positionMs;

        public void setExternalClockInMs(double ms)
        {
            if (syncMode == SyncMode.EXTERNAL && state != PlayState.INVALID) positionMs = (float)ms;
        }

        /// <summary>
        /// These two setters only store their values, and nothing in this stub reads them, so in
        /// EXTERNAL mode the position jumps straight to each clock value. The plug-in uses them to
        /// keep playing for a while when the external clock stops updating, and to resync only once
        /// the drift passes the threshold.
        /// </summary>
        public void setFreewheelTimeInMs(float ms) => freewheelMs = ms;
        public void setResyncThresholdMs(float ms) => resyncThresholdMs = ms;

        private void Update()
        {
            if (state == PlayState.PLAYING && syncMode == SyncMode.INTERNAL) positionMs += Time.deltaTime * 1000f;
        }
    }
}
