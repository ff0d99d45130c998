/*
 * A Unity panel that shows one OverviewSlideUI tile per lesson slide and rebuilds them while
 * enabled whenever slides or the video list change. Each rebuild destroys the old tiles, fetches
 * details and thumbnails for the selected videos, and then instantiates the tiles. The tiles'
 * callbacks route edits back into EditLessonService. Its events in turn trigger the next rebuild.
 * A counter lets a rebuild that was overtaken during its awaits return without building.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obletro.Api;
using Obletro.Creator.SlideOverview;
using Obletro.Data.Api.Model;
using Obletro.Library;
using Obletro.Thumbnails;
using UnityEngine;
using Zenject;

namespace Obletro.Creator
{
    public class OverviewSlidesUI : MonoBehaviour
    {
        [Inject] private EditLessonService editLessonService;
        [Inject] private EditLessonRepository editLessonRepository;
        [Inject] private LibraryRepository libraryRepository;
        [Inject] private ThumbnailsRepository thumbnailsRepository;
        [Inject] private ConfirmPopup.Factory confirmDeleteFactory;
        
        [SerializeField] private OverviewSlideUI slidePrefab = null;
        [SerializeField] private RectTransform addSlideButton = null;
        
        /// <summary>
        /// Tiles from the most recent completed rebuild; they are destroyed at the start of the
        /// next one.
        /// </summary>
        readonly List<OverviewSlideUI> createdSlides = new List<OverviewSlideUI>();
        /// <summary>
        /// Incremented by every UpdateSlides call and compared after the awaits.
        /// </summary>
        int updateCount;
        
        public void AddSlide()
        {
            editLessonService.AddSlide();
        }

        /// <summary>
        /// Async void because it is an event handler. Of overlapping calls only the latest builds
        /// tiles; an earlier one stops after its awaits.
        /// </summary>
        public async void UpdateSlides()
        {
            // For example, the first call takes 1 and a second call during its awaits takes 2.
            // When the first call resumes, 1 != 2, so it returns.
            int update = ++updateCount;
            foreach (OverviewSlideUI createdSlide in createdSlides)
            {
                // Old tiles are removed before the awaits, so the panel holds only the add button
                // while details load.
                Destroy(createdSlide.gameObject);
            }

            createdSlides.Clear();
            
            // Each helper requests details for every selected video separately, so one rebuild
            // fetches each video's details twice.
            IEnumerable<OverviewSlideUI.VideoOption> videos = await GetVideoOptions();
            Dictionary<long, Sprite> thumbnails = await GetVideoThumbnail();
            if (update != updateCount)
            {
                return;
            }

            int index = 0;
            foreach (Lessons.Slides.Slide slide in editLessonRepository.EditingLesson.Slides)
            {
                OverviewSlideUI createdSlide = Instantiate(slidePrefab, transform);
                // A slide with no background is passed as -1.
                long videoId = slide.Background?.VideoId ?? -1;
                // index == 0 marks the tile of the lesson's first slide.
                createdSlide.Fill(slide, videoId, videos, thumbnails, index == 0);
                // Each lambda captures its own slide, because the foreach variable is fresh per
                // iteration. The callbacks therefore act on that slide's id.
                createdSlide.RemoveAction = () =>
                {
                    confirmDeleteFactory.Create("Let op!", "Weet je zeker dat je deze slide wilt verwijderen?",
                        () =>
                        {
                            // Runs only after the user confirms. RemoveSlide then raises
                            // SlidesChanged, which rebuilds the panel.
                            editLessonService.RemoveSlide(slide.Id);
                        });
                };
                createdSlide.SelectVideoAction = (mediaId) =>
                {
                    // Not awaited. The background is assigned once the details arrive, and no
                    // event is raised for it.
                    _ = editLessonService.SetSlideMediaAsync(mediaId, slide.Id).WrapErrors();
                };
                createdSlide.NameChangedAction = (newName) =>
                {
                    editLessonService.RenameSlide(slide.Id, newName);
                };
                createdSlide.SetAsFirstSlideAction = () =>
                {
                    editLessonService.SetAsFirstSlide(slide.Id);
                };

                createdSlides.Add(createdSlide);
                index++;
            }
            
            // Always put the add button at the bottom
            addSlideButton.SetAsLastSibling();
        }

        private void OnEnable()
        {
            // Subscribing in OnEnable/OnDisable stops a hidden panel from rebuilding, so it
            // rebuilds each time it is shown.
            editLessonService.SlidesChanged += UpdateSlides;
            editLessonService.VideoListChanged += UpdateSlides;
            UpdateSlides();
        }

        private void OnDisable()
        {
            editLessonService.SlidesChanged -= UpdateSlides;
            editLessonService.VideoListChanged -= UpdateSlides;
        }

        private async Task<IEnumerable<OverviewSlideUI.VideoOption>> GetVideoOptions()
        {
            List<OverviewSlideUI.VideoOption> videos = new List<OverviewSlideUI.VideoOption>();
            // ToArray takes a snapshot, so the selection can change during the awaits without
            // breaking the loop.
            foreach (long videoId in editLessonRepository.SelectedVideos.ToArray())
            {
                try
                {
                    VideoFileDetailsBody details = await libraryRepository.GetVideoDetailsFileAsync(videoId);
                    videos.Add(new OverviewSlideUI.VideoOption()
                    {
                        Title = Utilities.VideoNameHelper.RemoveSuffix(details.Title),
                        Id = details.Id
                    });
                }
                catch (NotFoundException e)
                {
                    // Only NotFoundException is caught; that video is left out of the options.
                    Debug.LogError(e);
                }
            }

            return videos;
        }

        private async Task<Dictionary<long, Sprite>> GetVideoThumbnail()
        {
            Dictionary<long, Sprite> thumbnails = new Dictionary<long, Sprite>();
            foreach (long videoId in editLessonRepository.SelectedVideos.ToArray())
            {
                try
                {
                    VideoFileDetailsBody details = await libraryRepository.GetVideoDetailsFileAsync(videoId);
                    Sprite thumbnail = await thumbnailsRepository.TryGetThumbnail(details.Thumbnail);

                    // A missing thumbnail leaves no entry for that video id.
                    if (thumbnail != null)
                    {
                        thumbnails.Add(videoId, thumbnail);
                    }
                }
                catch (NotFoundException e)
                {
                    Debug.LogError(e);
                }
            }

            return thumbnails;
        }
    }
}
