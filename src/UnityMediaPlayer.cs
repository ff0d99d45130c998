/*
 * Plays videos and shows images on sphere or flat renderers chosen from the content's name suffix.
 * SetContent picks the renderer, then prepares a video by URL or downloads an image. For video,
 * prepareCompleted sizes the render texture and seeks to zero, and the seek completion binds the
 * texture and reports finished loading, which calls callback. Giving the last path again skips
 * reloading. Content with separate TBE audio mutes the VideoPlayer's own track and delays Play
 * until that file is loaded, and loop and headset behaviour are read from PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using TalviRen.VideoPlayer;
using System.Threading.Tasks;

public class UnityMediaPlayer : MediaPlayer, IFadeCallback
{
    /// <summary>
    /// When set, SetContent(null) plays prebuildVideo; otherwise a null content leaves everything
    /// unchanged.
    /// </summary>
    [SerializeField] private bool UsePrebuildVideo;
    [SerializeField] private VideoClip prebuildVideo;
    private VideoContent prebuildVideoContent;

    /// <summary>
    /// Read by Play, renderer selection and Set2DScreenSizes, so SetContent must run before Play.
    /// </summary>
    private IVideoContent content;

    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private AudioSource audioSource;
    /// <summary>
    /// Renderer chosen by sphereController for the current content; textures are set on it.
    /// </summary>
    private Renderer activeRenderer;

    private bool headsetIsMounted = true;

    /// <summary>
    /// Path last given to SetContent, used to skip preparing or downloading the same path again.
    /// </summary>
    private string loadedContentUrl = string.Empty;

    /// <summary>
    /// Reset by SetContent for non-null content; OnFinishedLoading logs the time elapsed since
    /// then.
    /// </summary>
    private DateTime loadStartTime = DateTime.UtcNow;
    /// <summary>
    /// Set while a video loads, so only the seek that ends the load reports loading done.
    /// </summary>
    private bool videoLoading;

    public bool VideoSeekActive { get; private set; }
    /// <summary>
    /// Target of the most recent seek, shared by every pending wait.
    /// </summary>
    private float seekingTime = 0.0f;
    /// <summary>
    /// Replaced on each SeekTime, so older pending seeks can tell they were superseded.
    /// </summary>
    private Guid currentSeekId = Guid.NewGuid();

    private void Awake()
    {
        // Initialize is called only when the player is found here; an inspector-assigned
        // TbeAudioPlayer is not initialized by this method.
        if (TbeAudioPlayer == null)
        {
            TbeAudioPlayer = GetComponentInChildren<TBEAudioPlayer>();
            TbeAudioPlayer.Initialize(this);
        }

        if(sphereController == null)
        {
            sphereController = GetComponentInChildren<MediaSphereController>();
        }
        // Throws if audioSource is not assigned.
        SetAudioSource(VideoAudioOutputMode.AudioSource);
    }

    private void OnEnable()
    {
        // Handlers are added on enable and removed on disable, so a disabled player gets no
        // VideoPlayer events.
        videoPlayer.prepareCompleted += OnVideoPrepared;
        videoPlayer.loopPointReached += OnVideoEndReached;
        videoPlayer.seekCompleted += OnSeekCompleted;
    }

    private void OnDisable()
    {
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.loopPointReached -= OnVideoEndReached;
        videoPlayer.seekCompleted -= OnSeekCompleted;
    }


    /// <summary>
    /// Any mode other than AudioSource, or a null audioSource, throws after the mode has already
    /// been set on the player.
    /// </summary>
    private void SetAudioSource(VideoAudioOutputMode outputMode)
    {
        videoPlayer.audioOutputMode = outputMode;

        if (outputMode == VideoAudioOutputMode.AudioSource && audioSource != null)
        {
            videoPlayer.SetTargetAudioSource(0, audioSource);
        }
        else
        {
            throw new Exception("UnityMediaPlayer:SetAudioSource    audiosource not set");
        }
    }

    public override void SetContent(IVideoContent content)
    {
        if(content == null)
        {
            // The prebuilt clip gets an empty-named VideoContent, so every suffix check fails and
            // SetVideoActiveRenderer picks the mono sphere.
            if(UsePrebuildVideo)
            {
                videoPlayer.clip = prebuildVideo;
                videoPlayer.Prepare();

                prebuildVideoContent = new VideoContent();
                prebuildVideoContent.Name = "";
                this.content = prebuildVideoContent;
                SetVideoActiveRenderer();
                // The player now holds the clip, so the next path is prepared again.
                loadedContentUrl = string.Empty;
                videoLoading = true;
            }

            return;
        }
        this.content = content;

        // Any content type other than Video is handled as an image.
        bool isVideo = content.Type == ContentType.Video;

        loadStartTime = DateTime.UtcNow;
        Renderer previousRenderer = activeRenderer;



        if (isVideo)
        {
            // With separate audio, the video's own track is muted and the TBE player loads the
            // file; Play then waits for it.
            if (!string.IsNullOrEmpty(content.TBE_AudioPath))
            {
                videoPlayer.GetTargetAudioSource(0).mute = true;
                TbeAudioPlayer.Enable(content.TBE_AudioPath);
            }
            else
            {
                videoPlayer.GetTargetAudioSource(0).mute = false;
            }

            SetVideoActiveRenderer();
            headsetIsMounted = true;
            videoLoading = true;
            // The same path as the last load seeks to 0 on the prepared clip instead of preparing
            // again. Otherwise the new URL is prepared, and OnVideoPrepared follows.
            if (content.Path.Equals(loadedContentUrl))
            {
                videoPlayer.time = 0;
                Debug.Log("UnityMediaPlayer:SetContent     Loading content from memory: " + content.Path);
            }
            else
            {
                videoPlayer.url = content.Path;
                videoPlayer.Prepare();
                Debug.Log("UnityMediaPlayer:SetContent     Preparing content: " + content.Path);
            }

        }
        else
        {
            SetImageActiveRenderer();
            
            // The same image path reports finished loading at once, without downloading.
            if(content.Path.Equals(loadedContentUrl))
            {
                OnFinishedLoading(null);
            }
            else
            {
                // previousRenderer was captured before SetImageActiveRenderer replaced
                // activeRenderer, so the old image's texture is destroyed before a new one is
                // fetched.
                if (previousRenderer?.sharedMaterial.mainTexture != null)
                {
                    Destroy(previousRenderer.sharedMaterial.mainTexture);
                }

                SingletonBehaviour<ImageDownloader>.Instance.GetImage(content.Path, OnImageLoaded, true);
            }
        }

        // Stored for both video and image, so the next call with the same path skips loading.
        loadedContentUrl = content.Path;
    }

    private void OnImageLoaded(Texture2D tex)
    {
        // Sizes the flat screen to the image before the material update and the texture
        // assignment.
        Set2DScreenSizes(tex.width, tex.height);

        // Passed by ref, so UpdateStereoMaterial can replace the activeRenderer field itself.
        sphereController.UpdateStereoMaterial(ref activeRenderer);

        activeRenderer.sharedMaterial.SetTexture("_MainTex", tex);

        OnFinishedLoading(null);
    }

    private void OnVideoPrepared(VideoPlayer source)
    {
        // Fits the render texture to the decoded video size, then for 2D content scales the flat
        // screen to it.
        SetVideoTexture(source.texture.width, source.texture.height);

        if (content[VideoType.regular_2d])
        {
            Set2DScreenSizes(videoPlayer.targetTexture.width, videoPlayer.targetTexture.height);
        }

        // This seek to zero leads to OnSeekCompleted, which binds the texture and ends the load.
        videoPlayer.time = 0;
    }

    private void OnSeekCompleted(VideoPlayer source)
    {
        // renderer.material gives this renderer its own material instance, unlike the
        // sharedMaterial used for images.
        activeRenderer.material.SetTexture("_MainTex", videoPlayer.targetTexture);
        // The flag is cleared before reporting, so later user seeks do not report loading again.
        if (videoLoading) { videoLoading = false; OnFinishedLoading(null); }
    }

    private void OnVideoEndReached(VideoPlayer source)
    {
        // Loop is on only when the key holds 1. Looping calls SetContent with the same content,
        // whose path matches loadedContentUrl, so it seeks to 0 rather than preparing again, and
        // TBE audio is enabled again.
        if (PlayerPrefs.HasKey(PlaybackOptions.Loop.Value) && PlayerPrefs.GetInt(PlaybackOptions.Loop.Value) == 1)
        {
            SetContent(content);
        }
        else
        {
            Pause();
        }
    }

    protected override void OnFinishedLoading(EventArgs e)
    {
        // Measured from loadStartTime. The "#.00" format turns 1.5 s into "1.50", but 0.25 s into
        // ".25".
        TimeSpan loadTime = DateTime.UtcNow - loadStartTime;
        Debug.Log("Content loaded (" + loadTime.TotalSeconds.ToString("#.00") + "s)");

        // callback runs before the base class raises its own finished-loading handling.
        callback?.Invoke();

        base.OnFinishedLoading(e);
    }

    /// <summary>
    /// Applies to 2D content only. It caps the longer side at 1920 while keeping the aspect ratio,
    /// keeps smaller sizes, and divides by 100 for the scale. For example, 3840x2160 has a ratio of
    /// 0.5625 and becomes 1920x1080, giving scale (19.2, 1, 10.8). A 1080x2400 image becomes
    /// 864x1920, and 1000x800 stays the same, giving scale (10, 1, 8).
    /// </summary>
    private void Set2DScreenSizes(float width, float height)
    {
        if (content[VideoType.regular_2d])
        {
            Vector2 maxSize = new Vector2(1920, 1920);
            float ratioSwap = height / width;

            if (width > maxSize.x && width >= height)
            {
                maxSize.y = maxSize.x * ratioSwap;
            }
            else if (height > maxSize.y)
            {
                maxSize.x = maxSize.y / ratioSwap;
            }
            else
            {
                maxSize = new Vector2(width, height);
            }

            activeRenderer.gameObject.transform.localScale = new Vector3(maxSize.x / 100, 1, maxSize.y / 100);
        }
    }

    private void SetVideoTexture(int width, int height)
    {
        // The first prepare creates the RenderTexture at the video's size; later ones release the
        // existing texture before resizing it, since a created RenderTexture cannot change size.
        if (videoPlayer.targetTexture == null)
        {
            var targetTexture = new RenderTexture(width, height, 0);

            targetTexture.Create();

            videoPlayer.targetTexture = targetTexture;
        }
        else
        {
            videoPlayer.targetTexture.Release();
            videoPlayer.targetTexture.width = width;
            videoPlayer.targetTexture.height = height;
        }
    }

    #region Callbacks

    /// <summary>
    /// Acts only while VRVideoPlayer reports a video, with the mode read from HeadsetMount (default
    /// 0). Mode 0 pauses on removal and plays on mounting. Mode 1 does the same but rewinds to the
    /// start on removal. Mode 2 only pauses on removal and stays paused when mounted again. Any
    /// other value just records the state.
    /// </summary>
    private void OnHeadsetMounted(bool mounted)
    {
        if (!VRVideoPlayer.Instance.IsInVideo)
        {
            return;
        }

        Debug.Log(string.Format("mounted: {0}", mounted));

        int mountMode = PlayerPrefs.GetInt(PlaybackOptions.HeadsetMount.Value, 0);

        headsetIsMounted = mounted;

        switch (mountMode)
        {
            case 0:
                {
                    if (headsetIsMounted)
                    {
                        Play();
                    }
                    else
                    {
                        Pause();
                    }
                    break;
                }
            case 1:
                {
                    if (headsetIsMounted)
                    {
                        Play();
                    }
                    else
                    {
                        videoPlayer.time = 0;
                        Pause();
                    }
                    break;
                }
            case 2:
                {
                    if (!headsetIsMounted)
                    {
                        Pause();
                    }
                    break;
                }
        }
    }

    #endregion

    #region Methods
    public override void ReleaseContent()
    {
        sphereController.DisableAllSpheres();
    }

    public override void Pause()
    {
        // OnPaused is raised before the player actually pauses.
        OnPaused(null);
        videoPlayer.Pause();
    }

    public override void Play()
    {
        Debug.Log("<color=green>PLAYING</color>");
        // With separate audio, Play waits in a coroutine until the TBE file is loaded, then raises
        // OnStarted and plays; otherwise both happen at once.
        if (!string.IsNullOrEmpty(content.TBE_AudioPath))
        {
            StartCoroutine(WaitToPlay());
        }
        else
        {
            OnStarted(null);
            videoPlayer.Play();
        }
    }

    IEnumerator WaitToPlay()
    {
        // There is no timeout, and each Play call starts its own waiting coroutine.
        yield return new WaitUntil(() => TbeAudioPlayer.FileIsLoaded);

        OnStarted(null);
        videoPlayer.Play();
    }

    public override void Stop()
    {
        // The player is stopped before OnEnded is raised.
        videoPlayer.Stop();

        OnEnded(null);
    }

    private void SetVideoActiveRenderer()
    {
        // Suffixes are checked in the order eac, eac_stereo, stereo_lr, stereo_tb, regular_2d,
        // because "_eac_lr" also ends with "_lr" and must reach stereo EAC first. Any other name
        // gets the mono sphere.
        if (content[VideoType.eac])
        {
            activeRenderer = sphereController.SetEAC_MonoVideo();
            Debug.Log("VideoPlayer set to Mono EAC for Video content");
        }
        else if (content[VideoType.eac_stereo])
        {
            activeRenderer = sphereController.SetEAC_StereoVideo();
            Debug.Log("VideoPlayer set to LeftRight stereo EAC for Video content");
        }
        else if (content[VideoType.stereo_lr])
        {
            activeRenderer = sphereController.SetRegularVideoSphere(VideoType.stereo_lr);
            Debug.Log("VideoPlayer set to LeftRight stereo for Video content");
        }
        else if (content[VideoType.stereo_tb])
        {
            activeRenderer = sphereController.SetRegularVideoSphere(VideoType.stereo_tb);
            Debug.Log("VideoPlayer set to TopBottom stereo for Video content");
        }
        else if (content[VideoType.regular_2d])
        {
            activeRenderer = sphereController.Set2D();
            Debug.Log("VideoPlayer set to 2D for Video content");
        }
        else
        {
            activeRenderer = sphereController.SetRegularVideoSphere(VideoType.mono);
            Debug.Log("VideoPlayer set to mono for Video content");
        }
    }

    private void SetImageActiveRenderer()
    {
        // Images have no EAC layouts, so a name ending "_eac_lr" lands on left-right stereo here.
        if (content[VideoType.stereo_lr])
        {
            activeRenderer = sphereController.SetRegularImageSphere(VideoType.stereo_lr);
            Debug.Log("VideoPlayer set to LeftRight stereo for Image content");
        }
        else if (content[VideoType.stereo_tb])
        {
            activeRenderer = sphereController.SetRegularImageSphere(VideoType.stereo_tb);
            Debug.Log("VideoPlayer set to TopBottom stereo for Image content");
        }
        else if (content[VideoType.regular_2d])
        {
            activeRenderer = sphereController.Set2D();
            Debug.Log("VideoPlayer set to 2D for Image content");
        }
        else
        {
            activeRenderer = sphereController.SetRegularImageSphere(VideoType.mono);
            Debug.Log("VideoPlayer set to mono for Image content");
        }
    }

    public void SeekTime(float time)
    {
        // A new id makes any earlier pending SeekTimeAsync finish without touching playback.
        currentSeekId = Guid.NewGuid();
        SeekTimeAsync(time, currentSeekId).WrapErrors();
    }

    private async Task SeekTimeAsync(float time, Guid seekId)
    {
        // The play state is captured before seeking and restored once the newest seek lands.
        bool playing = IsPlaying;
        seekingTime = time;

        videoPlayer.time = time;
        VideoSeekActive = true;
        // Waits while the player is more than 1 s from the target and this is still the newest
        // seek. For example, seeking to 30 keeps waiting at 10 (difference 20) and stops at 29.5.
        await Awaiters.While(() => Mathf.Abs((float)videoPlayer.time - seekingTime) > 1 && currentSeekId == seekId);

        // A superseded seek leaves VideoSeekActive and the play state to the newest one.
        if (seekId == currentSeekId)
        {
            if (playing)
                videoPlayer.Play();
            else
                videoPlayer.Pause();

            VideoSeekActive = false;
        }
    }

    public void SetAudioEnabled(bool enable)
    {
        // Switches only the AudioSource on track 0; the TBE audio player is not touched.
        videoPlayer.GetTargetAudioSource(0).enabled = enable;
    }
    #endregion



    #region Getters

    public override bool IsPlaying
    {
        get { return videoPlayer.isPlaying; }
    }

    public bool AudioEnabled
    {
        get { return videoPlayer.GetTargetAudioSource(0).enabled; }
    }

    public float ClipLength
    {
        get
        {
            // frameCount is 0 before preparation, so the length is reported as 0. For example,
            // 1800 frames at 30 fps gives 60 s.
            if (videoPlayer.frameCount <= 0)
            {
                return 0;
            }
            return (float)videoPlayer.frameCount / videoPlayer.frameRate;
        }
    }

    public override float ProgressInMs
    {
        // Seconds times 1000, rounded, so 12.3456 s gives 12346.
        get { return (float)Math.Round(videoPlayer.time * 1000); }
    }

    /// <summary>
    /// Invoked from OnFinishedLoading after each completed load when set.
    /// </summary>
    public Action callback { get; set; }

    #endregion

}
