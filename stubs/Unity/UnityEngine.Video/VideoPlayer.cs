// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): no decoder. Prepare opens the local file
// (url or clip) on the next frame and reads its length from the MP4 mvhd box (30 fps); while
// playing, time advances with Time.deltaTime; setting time seeks and raises seekCompleted on the
// next frame; the end raises loopPointReached (and wraps when looping, else playback stops).
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler seekCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        [SerializeField] private VideoSource m_Source = VideoSource.VideoClip;
        [SerializeField] private string m_Url = "";
        [SerializeField] private VideoClip m_Clip;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private bool m_Looping;
        /// <summary>
        /// skipOnDrop and waitForFirstFrame are only stored here; in Unity they drop late frames
        /// and hold playback until the first decoded frame.
        /// </summary>
        [SerializeField] private bool m_SkipOnDrop = true;
        [SerializeField] private bool m_WaitForFirstFrame = true;
        [SerializeField] private float m_PlaybackSpeed = 1f;
        [SerializeField] private VideoRenderMode m_RenderMode = VideoRenderMode.MaterialOverride;
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private VideoAudioOutputMode m_AudioOutputMode = VideoAudioOutputMode.AudioSource;
        /// <summary>
        /// Target audio sources and enabled-track flags are only recorded: no sound is played,
        /// whatever audioOutputMode says.
        /// </summary>
        [SerializeField] private List<AudioSource> m_TargetAudioSources = new List<AudioSource>();
        [SerializeField] private List<bool> m_EnabledAudioTracks = new List<bool>();

        // Playback state (not copied by Instantiate: a copy starts unprepared, as in Unity).
        [NonSerialized] private int generation;   // bumped by Stop/source changes: pending prepares and seeks then lapse
        [NonSerialized] private bool preparing, playWhenPrepared;
        [NonSerialized] private double m_Time, m_Length;
        [NonSerialized] private Texture m_Texture;
        [NonSerialized] private uint m_Width, m_Height;

        public VideoSource source { get => m_Source; set { if (m_Source != value) { m_Source = value; Unload(); } } }
        public string url
        {
            get => m_Url;
            set { value ??= ""; if (m_Url != value || m_Source != VideoSource.Url) { m_Url = value; m_Source = VideoSource.Url; Unload(); } }
        }
        public VideoClip clip
        {
            get => m_Clip;
            set { if ((object)m_Clip != value || m_Source != VideoSource.VideoClip) { m_Clip = value; m_Source = VideoSource.VideoClip; Unload(); } }
        }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool isLooping { get => m_Looping; set => m_Looping = value; }
        public bool skipOnDrop { get => m_SkipOnDrop; set => m_SkipOnDrop = value; }
        public bool waitForFirstFrame { get => m_WaitForFirstFrame; set => m_WaitForFirstFrame = value; }
        public float playbackSpeed { get => m_PlaybackSpeed; set => m_PlaybackSpeed = value; }
        public VideoRenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public VideoAudioOutputMode audioOutputMode { get => m_AudioOutputMode; set => m_AudioOutputMode = value; }

        [field: NonSerialized] public bool isPrepared { get; private set; }
        [field: NonSerialized] public bool isPlaying { get; private set; }
        public bool isPaused => isPrepared && !isPlaying;
        /// <summary>
        /// Always true here; in Unity it can be false for sources that cannot seek.
        /// </summary>
        public bool canSetTime => true;
        public Texture texture => isPrepared ? m_Texture : null;
        public double length => isPrepared ? m_Length : 0;
        public float frameRate => isPrepared ? 30f : 0f;
        public ulong frameCount => isPrepared ? (ulong)Math.Round(m_Length * 30) : 0;
        public long frame => isPrepared ? (long)Math.Floor(m_Time * 30) : -1;
        public uint width => isPrepared ? m_Width : 0;
        public uint height => isPrepared ? m_Height : 0;

        // Seeking: the new time shows at once; seekCompleted follows on the next frame.
        public double time
        {
            get => m_Time;
            set
            {
                if (!isPrepared) { m_Time = Math.Max(0, value); return; }
                m_Time = Math.Clamp(value, 0, m_Length);
                int gen = generation;
                EngineLoop.PostNextFrame(() => { if (this != null && gen == generation && isPrepared) seekCompleted?.Invoke(this); });
            }
        }

        public ushort controlledAudioTrackCount { get; set; } = 1;

        public void SetTargetAudioSource(ushort trackIndex, AudioSource source)
        {
            while (m_TargetAudioSources.Count <= trackIndex) m_TargetAudioSources.Add(null);
            m_TargetAudioSources[trackIndex] = source;
        }

        public AudioSource GetTargetAudioSource(ushort trackIndex) =>
            trackIndex < m_TargetAudioSources.Count ? m_TargetAudioSources[trackIndex] : null;

        public void EnableAudioTrack(ushort trackIndex, bool enabled)
        {
            while (m_EnabledAudioTracks.Count <= trackIndex) m_EnabledAudioTracks.Add(true);
            m_EnabledAudioTracks[trackIndex] = enabled;
        }

        public bool IsAudioTrackEnabled(ushort trackIndex) =>
            trackIndex >= m_EnabledAudioTracks.Count || m_EnabledAudioTracks[trackIndex];

        public void Prepare()
        {
            // Nothing to open: a player without a clip or url stays as it is.
            if (isPrepared || preparing || !HasContent()) return;
            preparing = true;
            int gen = generation;
            EngineLoop.PostNextFrame(() => { if (this != null && gen == generation) FinishPrepare(); });
        }

        public void Play()
        {
            if (!isPrepared) { playWhenPrepared = true; Prepare(); return; }
            StartPlaying();
        }

        public void Pause()
        {
            if (!isPrepared) { playWhenPrepared = false; Prepare(); return; }
            isPlaying = false;
        }

        // Stops, rewinds to 0 and releases the prepared content (Play or Prepare opens it again).
        public void Stop() => Unload();

        private void Awake()
        {
            if (m_PlayOnAwake && HasContent()) Play();
        }

        private void Update()
        {
            // Without looping the player holds the last frame and still counts as playing, as Unity's does.
            if (!isPlaying || (!m_Looping && m_Time >= m_Length)) return;
            m_Time += Time.deltaTime * m_PlaybackSpeed;
            if (m_Time < m_Length) return;
            m_Time = m_Looping ? (m_Length > 0 ? m_Time % m_Length : 0) : m_Length;
            loopPointReached?.Invoke(this);
        }

        private bool HasContent() => m_Source == VideoSource.Url ? !string.IsNullOrEmpty(m_Url) : m_Clip != null;

        private void Unload()
        {
            generation++;
            preparing = playWhenPrepared = false;
            isPrepared = isPlaying = false;
            m_Time = 0;
            m_Texture = null;
        }

        private void FinishPrepare()
        {
            preparing = false;
            string path = m_Source == VideoSource.Url ? LocalPath(m_Url) : m_Clip?.originalPath;
            if (!Mp4Info.TryRead(path, out var info, out var error))
            {
                playWhenPrepared = false;
                string message = "VideoPlayer cannot play " + (m_Source == VideoSource.Url ? "url: " + m_Url : "clip") + " (" + error + ")";
                // The error is always logged here; Unity sends it to the console only when
                // errorReceived has no handlers.
                Debug.LogError(message);
                errorReceived?.Invoke(this, message);
                return;
            }
            m_Length = info.Length;
            m_Width = (uint)info.Width;
            m_Height = (uint)info.Height;
            // This is always a new blank RenderTexture of the video size, whatever renderMode and
            // targetTexture are, and nothing is ever drawn into it.
            m_Texture = new RenderTexture(info.Width, info.Height, 0) { name = "VideoTexture" };
            m_Time = Math.Clamp(m_Time, 0, m_Length);
            isPrepared = true;
            prepareCompleted?.Invoke(this);
            if (playWhenPrepared && isPrepared) StartPlaying();
        }

        private void StartPlaying()
        {
            playWhenPrepared = false;
            if (isPlaying) return;
            if (m_Time >= m_Length) m_Time = 0;
            isPlaying = true;
            started?.Invoke(this);
        }

        /// <summary>
        /// Only local files can be opened. A file: url becomes its path and any other url is tried
        /// as a path, so an http or https address fails and raises errorReceived where Unity would
        /// stream it.
        /// </summary>
        private static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(url, UriKind.Absolute, out var uri)) return uri.LocalPath;
            return url;
        }
    }
}
