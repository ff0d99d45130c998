/*
 * Lists the library's preloaded videos as checkable rows so the user can pick which ones the
 * lesson uses. Inject parents the popup under the canvas and starts LoadPage, which clears old
 * rows, fetches the video list and then each thumbnail in turn, adding one row per video. Checking
 * or unchecking a row adds or removes that video id in the edit service.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Zenject;

namespace Obletro.Creator.SelectContent
{
    using Data.Api.Model;
    using Library;

    public class SelectMediaPopup : MonoBehaviour
    {
        [SerializeField] private LibraryContent contentPrefab;
        [SerializeField] private RectTransform videoContainer;
        [SerializeField] private GameObject loadingContainer;
        private LibraryController libraryController;
        private EditLessonService editLessonService;
        private Thumbnails.ThumbnailsRepository thumbnailsRepository;

        [Inject]
        public void Inject(Canvas canvas, EditLessonService editLessonService, LibraryController libraryController, Thumbnails.ThumbnailsRepository thumbnailsRepository)
        {
            this.libraryController = libraryController;
            this.editLessonService = editLessonService;
            this.thumbnailsRepository = thumbnailsRepository;
            transform.SetParent(canvas.transform, false);
            LoadPage();
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        private async void LoadPage()
        {
            loadingContainer.SetActive(true);

            // Clears rows from any earlier load before fetching.
            foreach (var child in videoContainer.GetComponentsInChildren<LibraryContent>().ToArray())
            {
                Destroy(child.gameObject);
            }

            var preloadedVideos = await libraryController.GetPreloadedVideos();
            // The popup may have been closed while it waited.
            if (this == null)
            {
                return;
            }

            foreach(var video in preloadedVideos)
            {
                // Thumbnails are awaited one after another, so rows appear one by one, and the
                // destroyed-check is repeated after each wait.
                var sprite = await thumbnailsRepository.TryGetThumbnail(video.Thumbnail);
                if (this == null)
                {
                    return;
                }
                var content = Instantiate(contentPrefab, videoContainer);
                // A row starts checked when its id is already among the lesson's selected videos.
                content.Fill(Utilities.VideoNameHelper.RemoveSuffix(video.Title), editLessonService.SelectedVideos.Contains(video.Id), video.Id, false, sprite);
                content.OnCheck = () => editLessonService.AddVideo(video.Id);
                content.OnUncheck = () => editLessonService.RemoveVideo(video.Id);
            }

            // The loading indicator stays visible until every row has been added.
            loadingContainer.SetActive(false);
        }

        public class Factory : PlaceholderFactory<SelectMediaPopup>
        { }
    }
}
