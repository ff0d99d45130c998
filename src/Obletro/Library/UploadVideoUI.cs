/*
 * Popup for uploading a local 360 video. Inject resets the form, parents the popup under the
 * canvas and opens a file picker; cancelling the picker destroys the popup, while a chosen file
 * prefills the title from the file name and previews the video. The projection and stereo-packing
 * dropdowns refresh the preview. Upload sends the file with the title plus a suffix from
 * VideoNameHelper that encodes those choices, and shows progress as a percentage until the popup
 * closes.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Obletro.HotspotVisualization;
using Obletro.Lessons.Slides;
using Obletro.UI;
using Obletro.Utilities;
using Obletro.VideoPlayer;

namespace Obletro.Library
{
    public class UploadVideoUI : MonoBehaviour
    {
        [SerializeField] private TMP_InputField titleInput;
        [SerializeField] private GameObject editingContainer;
        [SerializeField] private GameObject loadingContainer;
        [SerializeField] private TMP_Dropdown projectionDrowdown;
        [SerializeField] private TMP_Dropdown stereoPackingDropdown;
        [SerializeField] private VideoPlayerUI videoPlayerUI;
        [SerializeField] private SlideToggle publicToggle;
        [SerializeField] private TMP_Text progressText;

        [Inject]
        private HotspotViewContainer hotspotViewContainer;

        private LibraryController libraryController;
        /// <summary>
        /// Path of the picked file; empty until the picker returns one.
        /// </summary>
        string selectedFile;
        /// <summary>
        /// Both start at their enum defaults until a dropdown changes them; the preview and the
        /// upload both read these fields.
        /// </summary>
        Projection selectedProjection;
        StereoPacking stereoPacking;
        bool isPublic;

        [Inject]
        public void Inject(Canvas canvas, LibraryController libraryController)
        {
            this.libraryController = libraryController;

            loadingContainer.SetActive(false);
            editingContainer.SetActive(true);
            titleInput.text = string.Empty;

            selectedFile = string.Empty;
            projectionDrowdown.SetValueWithoutNotify(0);

            transform.SetParent(canvas.transform, false);

            if (FileBrowserHelper.SelectVideo(out var filePath))
            {
                selectedFile = filePath;
                var filename = Path.GetFileNameWithoutExtension(filePath);
                // The title is cut to the input's character limit: a 40-character file name with a
                // limit of 32 keeps its first 32 characters.
                titleInput.text = filename.Substring(0, Mathf.Min(filename.Length, titleInput.characterLimit));
                videoPlayerUI.SetVideo(filePath, selectedProjection, stereoPacking);
                hotspotViewContainer.ClearHotspots();
            }
            else
            {
                ClosePopup();
            }
        }

        public async void Upload()
        {
            // Swaps the form for the loading view, then awaits the whole upload before destroying
            // the popup.
            loadingContainer.SetActive(true);
            editingContainer.SetActive(false);

            await libraryController.AddNewVideoAsync(fileInfo: new FileInfo(selectedFile)
                , title: VideoNameHelper.AddSuffix(titleInput.text, selectedProjection, stereoPacking), isPublic: isPublic, progressUpdateAction: (p) =>
                {
                    // p is a fraction; scaling by 1000, rounding and dividing by 10 keeps one
                    // decimal, so 0.12345 becomes 123 and then 12.3%.
                    progressText.text = $"{Mathf.RoundToInt(p * 1000f) / 10f}%";
                });

            ClosePopup();
        }

        public void ClosePopup()
        {
            Destroy(gameObject);
        }

        void OnEnable()
        {
            // Listeners are added on enable and removed on disable, so an enabled popup holds one
            // of each.
            projectionDrowdown.onValueChanged.AddListener(OnProjectionChanged);
            stereoPackingDropdown.onValueChanged.AddListener(OnStereoPackingChanged);
            publicToggle.ValueChanged.AddListener(OnPublicChanged);
        }

        void OnDisable()
        {
            projectionDrowdown.onValueChanged.RemoveListener(OnProjectionChanged);
            stereoPackingDropdown.onValueChanged.RemoveListener(OnStereoPackingChanged);
            publicToggle.ValueChanged.RemoveListener(OnPublicChanged);
        }

        void OnPublicChanged(bool isPublic)
        {
            this.isPublic = isPublic;
        }

        /// <summary>
        /// Maps dropdown index 0 or 1 to a projection and reloads the preview; any other index logs
        /// an error and keeps the previous projection without reloading.
        /// </summary>
        void OnProjectionChanged(int index)
        {
            switch (index)
            {
                case 0:
                    selectedProjection = Projection.Equirectangular;
                    break;
                case 1:
                    selectedProjection = Projection.Equiangular;
                    break;
                default:
                    Debug.LogError($"Missing {index} projection");
                    return;
            }
            videoPlayerUI.SetVideo(selectedFile, selectedProjection, stereoPacking);
        }
        /// <summary>
        /// Index 0, 1 or 2 selects monoscopic, top-bottom or left stereo packing and reloads the
        /// preview; any other index logs an error and leaves both the setting and the preview
        /// unchanged.
        /// </summary>
        void OnStereoPackingChanged(int index)
        {
            switch (index)
            {
                case 0:
                    stereoPacking = StereoPacking.Monoscopic;
                    break;
                case 1:
                    stereoPacking = StereoPacking.StereoTopBottom;
                    break;
                case 2:
                    stereoPacking = StereoPacking.StereoLeft;
                    break;
                default:
                    Debug.LogError($"Missing {index} projection");
                    return;
            }
            videoPlayerUI.SetVideo(selectedFile, selectedProjection, stereoPacking);
        }

        public class Factory : PlaceholderFactory<UploadVideoUI> { }
    }
}
