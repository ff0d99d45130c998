/*
 * Fronts two child player components and a repository of video content for a scene. Awake builds
 * the repository from the configured format lists and finds both child players. Start fills the
 * repository from the data holder only in ExternalFolder mode. Content is chosen by clip, by
 * content object, or by group key and name, and is handed to the MediaPlayer child. Transport
 * controls such as play, pause, seek, audio, stop and release go to the UnityMediaPlayer child
 * instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace TalviRen.VideoPlayer
{
    public class VRVideoPlayer : MonoBehaviour
    {
        public enum VideoSource
        {
            Internal,
            ExternalFolder,
            StreamingAssets,
            Custom
        }

        /// <summary>
        /// Group key used by the single-argument AddVideoFiles and TryStartVideo overloads, so
        /// files added without a key can be found by name alone.
        /// </summary>
        private const string defaultKey = "default";

        [Tooltip("Tool to make the file structure for the videos and their given keys. \n" +
                 "Create a new VideoDataHolder by right clicking -> Create -> Video Data Holder in the project tab")]
        [SerializeField] private VideoDataHolder videoDataHolder = default;
        [Space(20)]
        [SerializeField] public string[] supportedVideoFormats = default;
        [SerializeField] public string[] supportedImageFormats = default;
        [SerializeField] public string[] supportedAudioFormats = default;

        public bool IsInVideo { get; private set; }

        /// <summary>
        /// True only when both child players report playing at once.
        /// </summary>
        public bool IsPlaying => mediaPlayer.IsPlaying && videoPlayer.IsPlaying;

        /// <summary>
        /// Falls back to true when no UnityMediaPlayer child was found.
        /// </summary>
        public bool AudioEnabled => mediaPlayer?.AudioEnabled ?? true;

        /// <summary>
        /// Progress comes from UnityMediaPlayer while it plays, otherwise from MediaPlayer, and
        /// milliseconds become seconds, so 2500 ms gives 2.5.
        /// </summary>
        public float CurrentTime => mediaPlayer.IsPlaying ? mediaPlayer.ProgressInMs / 1000f : videoPlayer.ProgressInMs / 1000f;

        public float TotalTime => mediaPlayer.ClipLength;

        public bool VideoSeekActive => mediaPlayer.VideoSeekActive;

        public VideoClip[] videoClips = default;

        private UnityMediaPlayer mediaPlayer = default;
        private MediaPlayer videoPlayer = default;

        [HideInInspector] public VideoSource videoSource = VideoSource.Internal;

        [HideInInspector] public VideoContentRepository videoContentRepository { get; private set; }

        private static VRVideoPlayer _instance;

        /// <summary>
        /// Found with FindObjectOfType on first access and then cached; while no instance exists,
        /// every access repeats the search and returns null.
        /// </summary>
        public static VRVideoPlayer Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<VRVideoPlayer>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Child components are searched on this object and its children; a missing one leaves its
        /// field null, and members that use it would then throw.
        /// </summary>
        private void Awake()
        {
            videoContentRepository = new VideoContentRepository(supportedVideoFormats, supportedImageFormats, supportedAudioFormats);

            mediaPlayer = gameObject.GetComponentInChildren<UnityMediaPlayer>();
            videoPlayer = gameObject.GetComponentInChildren<MediaPlayer>();
        }

        /// <summary>
        /// Other source modes leave the repository empty until AddVideoFiles is called.
        /// </summary>
        private void Start()
        {
            if (videoSource == VideoSource.ExternalFolder)
            {
                videoContentRepository.SetData(videoDataHolder);
            }
        }

        /// <summary>
        /// OnEnable runs after Awake, so videoPlayer has already been looked up here; the handler
        /// is detached in OnDestroy.
        /// </summary>
        private void OnEnable()
        {
            videoPlayer.Ended += VideoPlayer_Ended;
        }

        private void OnDestroy()
        {
            videoPlayer.Ended -= VideoPlayer_Ended;
        }

        private void VideoPlayer_Ended(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Content is built from the clip's originalPath by the repository and then shown on
        /// MediaPlayer.
        /// </summary>
        public void StartVideo(VideoClip video)
        {
            var rootedPath = video.originalPath;
            var content = videoContentRepository.CreateVideoContent(rootedPath);
            videoPlayer.SetContent(content);
            IsInVideo = true;
        }

        /// <summary>
        /// Adds video to the repository
        /// </summary>
        /// <param name="groupKey">Clears group before enqueueing new files. Use dialog title for example with "Play a video file"</param>
        /// <param name="videoFiles">Absolute paths to video files</param>
        public void AddVideoFiles(string groupKey , IEnumerable<string> videoFiles)
        {
            videoContentRepository.AddVideoFiles(groupKey ,videoFiles);
        }
        
        /// <summary>
        /// Adds videos to default group used in ExternalFolder mode
        /// </summary>
        /// <param name="videoFiles"></param>
        public void AddVideoFiles(IEnumerable<string> videoFiles)
        {
            videoContentRepository.AddVideoFiles(defaultKey, videoFiles);
        }

        public void StartVideo(VideoContent video)
        {
            videoPlayer.SetContent(video);
            IsInVideo = true;
        }

        /// <summary>
        /// Returns false and leaves IsInVideo unchanged when the repository has no entry for that
        /// group and name.
        /// </summary>
        public bool TryStartVideo(string groupKey, string videoName)
        {
            if (videoContentRepository.TryGet(groupKey, videoName, out VideoContent content))
            {
                StartVideo(content);
                return true;
            }
            return false;
        }

        public bool TryStartVideo(string videoName)
        {
            return TryStartVideo(defaultKey, videoName);
        }

        /// <summary>
        /// Goes to UnityMediaPlayer, not to the MediaPlayer that received the content.
        /// </summary>
        public void Resume()
        {
            mediaPlayer.Play();
        }

        public void Pause()
        {
            mediaPlayer.Pause();
        }

        public void SeekTime(float time)
        {
            mediaPlayer.SeekTime(time);
        }

        public void SetAudioEnabled(bool enabled)
        {
            mediaPlayer.SetAudioEnabled(enabled);
        }

        public void Stop()
        {
            mediaPlayer.Stop();
        }

        /// <summary>
        /// Releases content on UnityMediaPlayer only; neither this nor Stop resets IsInVideo.
        /// </summary>
        public void HideScreens()
        {
            mediaPlayer.ReleaseContent();
        }
    }
}
