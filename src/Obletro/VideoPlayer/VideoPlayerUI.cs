/*
 * Drives the video player's on-screen controls and turns pointer input on the video area into
 * camera turns or clicks. While the pointer is held, each move turns the view by half the pointer
 * delta. A press released within 0.2 seconds counts as a click and is reported through OnClick as
 * the yaw and pitch of the clicked point in the video. Each frame, Update syncs the time slider,
 * time text and icons with the controller, except while a seek is active.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Obletro.Library;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Obletro.VideoPlayer
{
    public class VideoPlayerUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Slider slider;
        [SerializeField] private TMP_Text timeText;
        [SerializeField] private Button audioButton;
        [SerializeField] private Image audioButtonImage;
        [SerializeField] private Button playButton;
        [SerializeField] private Image playButtonImage;

        [SerializeField] private GameObject loadingContainer;

        [SerializeField] private RectTransform videoRectTransform;

        [Header("Sprites")]
        [SerializeField] private Sprite playIcon;
        [SerializeField] private Sprite pauseIcon;
        [SerializeField] private Sprite audoEnabledIcon;
        [SerializeField] private Sprite audioDisableIcon;

        [Header("Events")]
        public UnityEvent<Vector2> OnClick;
        
        /// <summary>
        /// This is the same VideoPlayerController the installer binds from the scene, and every
        /// control here acts through it.
        /// </summary>
        [Inject] private VideoPlayerController videoPlayerController;

        private bool mouseDown;
        private Vector2 lastPosition;

        private float startMouseDown;

        // The time stamp after which a press it is considered a drag instead of a click
        private const float maxDownTime = 0.2f;

        public float CurrentTime => videoPlayerController.CurrentTime;

        public void SetVideo(string videoFile, Lessons.Slides.Projection projection, Lessons.Slides.StereoPacking stereoPacking)
        {
            videoPlayerController.SetVideo(videoFile, projection, stereoPacking);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            mouseDown = true;
            lastPosition = eventData.position;
            startMouseDown = Time.realtimeSinceStartup;
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            // Each delta is taken from the previous move event, not from the press point, so each
            // call turns the view only by the latest step.
            if (mouseDown)
            {
                Vector2 difference = (eventData.position - lastPosition);
                lastPosition = eventData.position;
                videoPlayerController.Move(difference * 0.5f);
            }
        }
        
        public void OnPointerUp(PointerEventData eventData)
        {
            mouseDown = false;

            // Only the timing decides: a quick press that also moved still counts as a click.
            if (Time.realtimeSinceStartup - startMouseDown < maxDownTime)
            {
                Vector3[] worldCorners = new Vector3[4];
                // The pointer is taken relative to the rect's lowest corner and expressed as
                // fractions of the rect's size, so a click in the exact centre gives 0.5, 0.5.
                videoRectTransform.GetWorldCorners(worldCorners);

                float x = eventData.position.x - worldCorners.Min(p => p.x);
                float y = eventData.position.y - worldCorners.Min(p => p.y);

                var w = worldCorners.Max(p => p.x) - worldCorners.Min(p => p.x);
                var h = worldCorners.Max(p => p.y) - worldCorners.Min(p => p.y);

                var xPct = x / w;
                var yPct = y / h;

                // The fractions are scaled to the camera's pixel size, so the ray passes through
                // the matching point of the rendered view even when the rect and the camera differ
                // in size.
                var xPx = xPct * videoPlayerController.Camera.pixelWidth;
                var yPx = yPct * videoPlayerController.Camera.pixelHeight;

                Ray ray = videoPlayerController.Camera.ScreenPointToRay(new Vector3(xPx, yPx));

                // The result is yaw (euler Y) then pitch (euler X), each in 0 to 360 degrees; a
                // centre click gives the camera's own facing angles.
                var rotation = Quaternion.LookRotation(ray.direction);

                Vector2 result = new Vector2(
                    rotation.eulerAngles.y,
                    rotation.eulerAngles.x
                );

                OnClick?.Invoke(result);
            }
        }

        public void StopVideo()
        {
            videoPlayerController.Pause();
        }

        private void OnEnable()
        {
            slider.onValueChanged.AddListener(OnSliderChanged);
            playButton.onClick.AddListener(TogglePlay);
            audioButton.onClick.AddListener(ToggleAudio);
        }
        
        private void OnDisable()
        {
            slider.onValueChanged.RemoveListener(OnSliderChanged);
            playButton.onClick.RemoveListener(TogglePlay);
            audioButton.onClick.RemoveListener(ToggleAudio);
            // Pausing here stops the video from playing on while the controls are disabled.
            videoPlayerController.Pause();
        }

        private void Update()
        {
            loadingContainer.SetActive(videoPlayerController.VideoSeekActive);

            // While a seek is active, the slider is not overwritten, so it stays where the user
            // left it and the text shows that target time.
            if (videoPlayerController.VideoSeekActive)
            {
                var minutes = Mathf.FloorToInt(slider.value / 60f);
                var seconds = Mathf.FloorToInt(slider.value % 60);

                timeText.text = $"{minutes:00}:{seconds:00}";
            }
            else
            {
                slider.minValue = 0f;
                slider.maxValue = videoPlayerController.TotalTime;
                // SetValueWithoutNotify keeps this sync from firing OnSliderChanged, which would
                // otherwise seek to the current time every frame.
                slider.SetValueWithoutNotify(videoPlayerController.CurrentTime);

                // For example, 125.7 seconds gives 2 minutes and 5 seconds, shown as "02:05".
                var minutes = Mathf.FloorToInt(videoPlayerController.CurrentTime / 60f);
                var seconds = Mathf.FloorToInt(videoPlayerController.CurrentTime % 60);

                timeText.text = $"{minutes:00}:{seconds:00}";

                audioButtonImage.sprite = videoPlayerController.AudioEnabled ? audoEnabledIcon : audioDisableIcon;

                // The button shows the action it will take: the pause icon while playing and the
                // play icon while paused.
                playButtonImage.sprite = videoPlayerController.IsPlaying ? pauseIcon : playIcon;
            }
        }

        private void TogglePlay()
        {
            if(videoPlayerController.IsPlaying)
            {
                videoPlayerController.Pause();
            }
            else
            {
                videoPlayerController.Resume();
            }
        }

        private void ToggleAudio()
        {
            videoPlayerController.SetAudioEnabled(!videoPlayerController.AudioEnabled);
        }

        private void OnSliderChanged(float newValue)
        {
            videoPlayerController.SeekTime(newValue);
        }
    }
}
