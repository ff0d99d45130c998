/*
 * Wraps the VRVideoPlayer on the same GameObject, passing playback calls through and turning drag
 * deltas into camera rotation. The player is fetched in Start, so the other members need Start to
 * have run first. If a video path is set in the inspector, Start plays it as Equiangular
 * monoscopic.
 */
using Obletro.Lessons.Slides;
using UnityEngine;
using TalviRen.VideoPlayer;

namespace Obletro.VideoPlayer
{
    [RequireComponent(typeof(VRVideoPlayer))]
    public class VideoPlayerController : MonoBehaviour
    {
        public bool IsPlaying => vrVideoPlayer.IsPlaying;

        public bool AudioEnabled => vrVideoPlayer.AudioEnabled;

        public float CurrentTime => vrVideoPlayer.CurrentTime;

        public float TotalTime => vrVideoPlayer.TotalTime;

        public bool VideoSeekActive => vrVideoPlayer.VideoSeekActive;

        public Camera Camera => camera;
        
        private VRVideoPlayer vrVideoPlayer;

        [SerializeField] private UnityEngine.Transform cameraRoot;

        [UnityEngine.SerializeField] private UnityEngine.Camera camera;

        [UnityEngine.SerializeField] private string videoPath;

        public void Pause()
        {
            vrVideoPlayer.Pause();
        }

        public void Resume()
        {
            vrVideoPlayer.Resume();
        }

        public void SeekTime(float time)
        {
            vrVideoPlayer.SeekTime(time);
        }

        public void SetAudioEnabled(bool enabled)
        {
            vrVideoPlayer.SetAudioEnabled(enabled);
        }

        public void SetVideo(string videoPath, Projection projection, StereoPacking stereoPacking)
        {
            // The Name field carries only the suffix built by VideoNameHelper, e.g. "_eac_lr" for
            // Equiangular left-right stereo, while the path is passed on unchanged.
            vrVideoPlayer.StartVideo(new VideoContent()
            {
                Path = videoPath,
                Name = Obletro.Utilities.VideoNameHelper.GetSuffix(projection, stereoPacking)
            });
        }

        public void Move(Vector2 direction)
        {
            // A horizontal drag turns the root about its Y axis, negated, so a drag of +10 in x
            // lowers the yaw by 10 degrees.
            cameraRoot.eulerAngles = new Vector3(
                    cameraRoot.eulerAngles.x,
                    cameraRoot.eulerAngles.y + direction.x * -1,
                    cameraRoot.eulerAngles.z
            );

            float xAngle = camera.transform.eulerAngles.x + direction.y;
            // Euler X lies between 0 and 360, so pitch is held within 300 to 360 and 0 to 80, with
            // 250 as the point that picks the nearer limit. For example, 75 plus 10 gives 85,
            // which is clamped to 80, and 305 minus 10 gives 295, which is clamped to 300.
            if (xAngle > 80 && xAngle < 250)
            {
                xAngle = 80;
            }

            if (xAngle < 300 && xAngle >= 250)
            {
                xAngle = 300;
            }

            camera.transform.eulerAngles = new Vector3(
                xAngle,
                camera.transform.eulerAngles.y,
                camera.transform.eulerAngles.z
            );
        }

        private void Start()
        {
            vrVideoPlayer = GetComponent<VRVideoPlayer>();

            if (!string.IsNullOrEmpty(videoPath))
            {
                SetVideo(videoPath, Projection.Equiangular, StereoPacking.Monoscopic);
            }
        }
    }
}
