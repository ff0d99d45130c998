/*
 * Edits one slide in the lesson overview: its name, the video it plays, whether it is the first
 * slide, and its list of hotspots. Fill builds the dropdown with a placeholder at index 0 followed
 * by the video options in order, so option i sits at dropdown value i + 1. User changes are
 * checked here and then passed to the owner through the public callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.Creator.SlideOverview
{
    using Data.Api.Model;
    using Lessons.Slides;

    public class OverviewSlideUI : MonoBehaviour
    {
        [SerializeField] private TMP_InputField nameInputField;
        [SerializeField] private TMP_Dropdown videoDropdown;
        [SerializeField] private Button setAsFirstButton;
        [SerializeField] private RectTransform hotspotContainer;
        [SerializeField] private SlideHotspot slideHotspot;
        [SerializeField] private Image image;
        [SerializeField] Sprite defaultThumbnail;

        /// <summary>
        /// Kept in the same order as the dropdown entries that follow the placeholder.
        /// </summary>
        private List<VideoOption> videoOptions;
        private Slide slide;
        private Dictionary<long, Sprite> videoThumbnail;
        private int originalVideoValue;

        public Action RemoveAction { get; set; }
        public Action SetAsFirstSlideAction { get; set; }
        public Action<long> SelectVideoAction { get; set; }
        public Action<string> NameChangedAction { get; set; }

        /// <summary>
        /// Pairs a video's display title with its id for one dropdown entry.
        /// </summary>
        public class VideoOption
        {
            public string Title { get; set; }
            public long Id { get; set; }
        }

        public void Fill(Slide slide, long videoId, IEnumerable<VideoOption> videoOptons, Dictionary<long, Sprite> videoThumbnail, bool isFirst)
        {
            nameInputField.text = slide.Name;
            this.videoOptions = videoOptons.ToList();
            this.slide = slide;
            this.videoThumbnail = videoThumbnail;

            // The set-as-first button is hidden on the slide that is already first.
            setAsFirstButton.gameObject.SetActive(!isFirst);

            videoDropdown.ClearOptions();
            videoDropdown.options.Add(new TMP_Dropdown.OptionData("Selecteer video"));
            videoDropdown.AddOptions((
                from o in videoOptons select new TMP_Dropdown.OptionData(o.Title)).ToList());
            // Example: options with ids 5 and 9 and videoId 9 give index 1 and value 2. An id not
            // in the list gives -1, which selects the placeholder.
            videoDropdown.value = videoOptons.ToList().FindIndex(v => v.Id == videoId) + 1;
            // Kept so that choosing the placeholder can be undone. Each later pick updates it.
            originalVideoValue = videoDropdown.value;

            // A video with no loaded thumbnail shows the default thumbnail.
            if (videoThumbnail.TryGetValue(videoId, out Sprite sprite))
            {
                image.sprite = sprite;
            }
            else
            {
                image.sprite = defaultThumbnail;
            }

            foreach (var hotspot in slide.Hotspots)
            {
                Instantiate(slideHotspot, hotspotContainer)
                    .Setup(hotspot);
            }
        }

        public void OnClickRemove()
        {
            RemoveAction?.Invoke();
        }

        public void OnVideoSelected()
        {
            int selectedIndex = videoDropdown.value - 1;

            // Picking the placeholder is refused: the dropdown reverts to the last valid pick and
            // no callback runs.
            if(selectedIndex < 0)
            {
                DelayedResetDropdown().WrapErrors();
                return;
            }

            var option = videoOptions[selectedIndex];
            originalVideoValue = videoDropdown.value;

            if (videoThumbnail.TryGetValue(option.Id, out Sprite sprite))
            {
                image.sprite = sprite;
            }
            else
            {
                image.sprite = defaultThumbnail;
            }

            SelectVideoAction?.Invoke(option.Id);
        }

        public void OnSetAsFirstSlide()
        {
            SetAsFirstSlideAction?.Invoke();
        }

        private void OnEnable()
        {
            nameInputField.onEndEdit.AddListener(OnNameChanged);
        }

        private void OnDisable()
        {
            nameInputField.onEndEdit.RemoveListener(OnNameChanged);
        }

        private void OnNameChanged(string name)
        {
            // Names of 4 to 20 characters are passed on. A name such as "abc", or one of 21
            // characters, reverts the field to the slide's name.
            if(name.Length > 3 && name.Length <= 20)
            {
                NameChangedAction?.Invoke(name);
            }
            else
            {
                nameInputField.text = slide.Name;
            }
        }

        private async Task DelayedResetDropdown()
        {
            // The revert runs a frame later, after the dropdown's own change handling has
            // finished, and SetValueWithoutNotify raises no value-changed event for it.
            await Awaiters.NextFrame;
            videoDropdown.SetValueWithoutNotify(originalVideoValue);
        }
    }
}
