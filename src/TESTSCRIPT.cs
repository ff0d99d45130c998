/*
 * Drives the shared VRVideoPlayer from inspector checkboxes. Each frame, every flag that is set is
 * cleared and its matching player call is made once, so ticking a box acts a single time. Flags
 * set in the same frame run in the order start, play, pause, stop, hide.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TalviRen.VideoPlayer;

public class TESTSCRIPT : MonoBehaviour
{
    public bool start;
    public bool play;
    public bool pause;
    public bool stop;
    public bool hide;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The repository is fetched every frame, before any flag is checked.
        VideoContentRepository videoContentRepository = VRVideoPlayer.Instance.videoContentRepository;
        if (start)
        {
            start = false;
            IEnumerable<VideoContent> videos;
            // Starts the first video of the "Test" group. An unregistered group does nothing, and
            // a registered but empty group makes First throw.
            if (videoContentRepository.TryGet("Test", out videos))
            {
                VRVideoPlayer.Instance.StartVideo(videos.First());
            }
        }


        if (play)
        {
            play = false;
            VRVideoPlayer.Instance.Resume();
        }

        if (pause)
        {
            pause = false;
            VRVideoPlayer.Instance.Pause();
        }

        if (stop)
        {
            stop = false;
            VRVideoPlayer.Instance.Stop();
        }

        if (hide)
        {
            hide = false;
            VRVideoPlayer.Instance.HideScreens();
        }

    }
}
