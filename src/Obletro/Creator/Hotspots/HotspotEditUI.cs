/*
 * Drives the hotspot editor. A dropdown picks a slide of editLessonService.EditingLesson, and that
 * slide's background video is loaded from libraryController into the player. A list of hotspot
 * items is then rebuilt from the slide. The selection is kept as an Id so it survives each
 * rebuild, and it is pushed to both the simple and advanced detail panels, with a toggle deciding
 * which panel is visible. Clicking the video adds a hotspot at that point and time, and change
 * events from the service and both panels rebuild the list while the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obletro.HotspotVisualization;
using Obletro.Lessons.Hotspots;
using Obletro.Lessons.Slides;
using Obletro.Library;
using Obletro.UI;
using Obletro.VideoPlayer;
using TMPro;
using UnityEngine;
using Zenject;

namespace Obletro.Creator.Hotspots
{
    public class HotspotEditUI : MonoBehaviour
    {
        [Inject] private EditLessonService editLessonService;
        [Inject] private LibraryController libraryController;
        [Inject] private HotspotViewContainer hotspotViewContainer;

        [SerializeField] private GameObject editingContainer;
        [SerializeField] private RectTransform container;

        [Header("Video and slide selection")]
        [SerializeField] private TMP_Dropdown slideDropdown;
        [SerializeField] private VideoPlayerUI videoPlayerUI;
        [SerializeField] private GameObject noVideoError;

        [Header("Hotspot list")]
        [SerializeField] private HotspotListItem hotspotItemPrefab;
        [SerializeField] private RectTransform hotspotContainer;

        [Header("Details editor")]
        [SerializeField] private SlideToggle slideToggle;
        [SerializeField] private SimpleHotspotDetails simpleHotspotDetails;
        [SerializeField] private AdvancedHotspotDetails AdvancedHotspotDetails;

        [SerializeField] private float heightWhenSimple;
        [SerializeField] private float heightWhenAdvanded;

        /// <summary>
        /// Holds the Id of the selected hotspot, or Guid.Empty when nothing is selected. Rebuilding
        /// the list restores the selection by this Id.
        /// </summary>
        private Guid selectedHotspot;
        private readonly List<HotspotListItem> createdItems = new List<HotspotListItem>();

        /// <summary>
        /// This is null when the dropdown index is past the last slide, for example in a lesson
        /// with no slides (index 0, count 0).
        /// </summary>
        private Slide EditingSlide => slideDropdown.value < editLessonService.EditingLesson.Slides.Count ? editLessonService.EditingLesson.Slides[slideDropdown.value] : null;

        public void UpdateSlides()
        {
            slideDropdown.options = editLessonService.EditingLesson.Slides.Select((s) => new TMP_Dropdown.OptionData(s.Name)).ToList();
            // The first slide is picked without notify and SlideSelectChanged is called directly
            // with 0. Setting the options does not fire onValueChanged, and the current index may
            // already be 0.
            slideDropdown.SetValueWithoutNotify(0);
            SlideSelectChanged(0);
            // The list is rebuilt here as well because SlideSelectChanged only rebuilds it when a
            // video file is found.
            UpdateHotspots();
        }

        public void DisableVideoPlayer()
        {
            videoPlayerUI.StopVideo();
        }

        private void OnEnable()
        {
            editLessonService.SlidesChanged += UpdateSlides;
            editLessonService.HotspotChanged += UpdateHotspots;
            simpleHotspotDetails.HotspotChanged += UpdateHotspots;
            AdvancedHotspotDetails.HotspotChanged += UpdateHotspots;

            slideDropdown.onValueChanged.AddListener(SlideSelectChanged);
            videoPlayerUI.OnClick.AddListener(OnClickWorld);
            slideToggle.ValueChanged.AddListener(OnAdvancedChanged);

            // The dropdown and list are refilled on every enable, so changes made while disabled
            // are picked up.
            UpdateSlides();
        }

        private void OnDisable()
        {
            editLessonService.SlidesChanged -= UpdateSlides;
            editLessonService.HotspotChanged -= UpdateHotspots;
            simpleHotspotDetails.HotspotChanged -= UpdateHotspots;
            AdvancedHotspotDetails.HotspotChanged -= UpdateHotspots;

            slideDropdown.onValueChanged.RemoveListener(SlideSelectChanged);
            videoPlayerUI.OnClick.RemoveListener(OnClickWorld);
            slideToggle.ValueChanged.RemoveListener(OnAdvancedChanged);
        }

        private void Update()
        {
            // Each frame, the hotspot views get the current video time so they follow playback.
            hotspotViewContainer.UpdateHotspots(videoPlayerUI.CurrentTime);
        }

        private void OnAdvancedChanged(bool newState)
        {
            AdvancedHotspotDetails.gameObject.SetActive(newState);
            simpleHotspotDetails.gameObject.SetActive(!newState);
            container.sizeDelta = new Vector2(container.sizeDelta.x, newState ? heightWhenAdvanded : heightWhenSimple);

            // The current selection is sent again so that the panel just shown is filled with it.
            OnClickHotspotItem(EditingSlide.Hotspots.FirstOrDefault(h => h.Id == selectedHotspot));
        }

        private void SlideSelectChanged(int index)
        {
            // The index argument is not read; EditingSlide reads the dropdown's value. -1 is
            // passed as the video Id when the slide or its background is missing.
            if (libraryController.TryGetVideoFile(EditingSlide?.Background?.VideoId ?? -1, out var videoFile))
            {
                videoPlayerUI.SetVideo(videoFile, EditingSlide.Background.Projection, EditingSlide.Background.StereoPacking);
                hotspotViewContainer.Setup(EditingSlide);
                UpdateHotspots();

                editingContainer.SetActive(true);
                noVideoError.SetActive(false);
            }
            else
            {
                editingContainer.SetActive(false);
                // The no-video message appears only when a slide exists. With no slide, both the
                // message and the editor are hidden.
                noVideoError.SetActive(EditingSlide != null);
            }
        }

        private void OnClickWorld(Vector2 coords)
        {
            // The new hotspot is selected right away, so later rebuilds keep it highlighted by its
            // Id.
            var newHotspot = editLessonService.AddHotspot(EditingSlide.Id, coords, videoPlayerUI.CurrentTime);
            OnClickHotspotItem(newHotspot);
        }

        /// <summary>
        /// Every list item is destroyed and rebuilt, sorted by start time and then name. Clearing
        /// happens before the null-slide check, so an empty lesson leaves an empty list and view.
        /// </summary>
        private void UpdateHotspots()
        {
            hotspotViewContainer.ClearHotspots();
            foreach (var item in createdItems)
            {
                Destroy(item.gameObject);
            }
            createdItems.Clear();

            if (EditingSlide == null)
            {
                return;
            }

            var hotspots = EditingSlide.Hotspots.OrderBy((h) => h.TimeStart).ThenBy(h => h.Name);

            foreach (var hotspot in hotspots)
            {
                var item = Instantiate(hotspotItemPrefab, hotspotContainer);
                item.Fill(hotspot);
                // Each foreach iteration has its own hotspot variable, so every item's handlers
                // refer to their own hotspot.
                item.Selected += () => OnClickHotspotItem(hotspot);
                item.Remove += () => OnClickRemoveHotspot(hotspot);
                createdItems.Add(item);
            }

            // The previous selection is restored here. If that hotspot is gone, FirstOrDefault
            // gives null and both panels are cleared.
            OnClickHotspotItem(hotspots.FirstOrDefault(h => h.Id == selectedHotspot));
        }

        private void OnClickHotspotItem(Hotspot hotspot)
        {
            // A null hotspot clears the selection, because no item's Id matches and both panels
            // receive null. Both panels are updated whichever one is visible, so switching with
            // the toggle shows current values.
            selectedHotspot = hotspot?.Id ?? Guid.Empty;
            foreach (var existing in createdItems)
            {
                existing.SetSelectionState(existing.Hotspot.Id == hotspot?.Id);
            }
            simpleHotspotDetails.SetHotspot(EditingSlide.Id, hotspot);
            AdvancedHotspotDetails.SetHotspot(EditingSlide.Id, hotspot);
        }

        private void OnClickRemoveHotspot(Hotspot hotspot)
        {
            // Nothing here rebuilds the list. That happens only when one of the events subscribed
            // in OnEnable fires.
            editLessonService.RemoveHotspot(EditingSlide.Id, hotspot.Id);
        }
    }
}
