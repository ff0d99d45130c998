/*
 * Abstract base for playback components. Subclasses implement the controls, content loading and
 * progress, and raise lifecycle events through the protected On* methods. Each On* method copies
 * the event delegate to a local before invoking it, so a handler removed in between does not cause
 * a null call. TBEAudioPlayer listens to Started, Ended and Paused and reads ProgressInMs.
 */
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace TalviRen.VideoPlayer
{
    public abstract class MediaPlayer : MonoBehaviour
    {
        protected TBEAudioPlayer TbeAudioPlayer;

        protected MediaSphereController sphereController;

        public abstract bool IsPlaying { get; }
        /// <summary>
        /// TBEAudioPlayer reads this in milliseconds every frame as the clock for the audio
        /// decoder.
        /// </summary>
        public abstract float ProgressInMs { get; }

        // ---------------
        // Player Controls
        // ---------------

        public abstract void Play();
        public abstract void Stop();
        public abstract void Pause();

        // --------------------
        // MediaPlayer specific
        // --------------------
        public abstract void SetContent(IVideoContent content);
        /// <summary>
        /// Counterpart to SetContent, for letting go of whatever SetContent loaded.
        /// </summary>
        public abstract void ReleaseContent();

        // ------
        // Events
        // ------
        public event EventHandler Ended;
        public event EventHandler Started;
        public event EventHandler Stopped;
        public event EventHandler Paused;
        public event EventHandler FinishedLoading;

        /// <summary>
        /// Overrides should still raise the event, or subscribers such as TBEAudioPlayer miss it.
        /// </summary>
        protected virtual void OnEnded(EventArgs e)
        {
            EventHandler handler = Ended;
            handler?.Invoke(this, e);
        }

        protected virtual void OnStarted(EventArgs e)
        {
            EventHandler handler = Started;
            handler?.Invoke(this, e);
        }

        protected virtual void OnStopped(EventArgs e)
        {
            EventHandler handler = Stopped;
            handler?.Invoke(this, e);
        }

        protected virtual void OnPaused(EventArgs e)
        {
            EventHandler handler = Paused;
            handler?.Invoke(this, e);
        }

        protected virtual void OnFinishedLoading(EventArgs e)
        {
            EventHandler handler = FinishedLoading;
            handler?.Invoke(this, e);
        }
    }
}
