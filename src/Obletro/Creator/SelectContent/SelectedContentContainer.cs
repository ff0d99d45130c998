/*
 * Rebuilds the list of videos chosen for the lesson whenever the edit service reports a change to
 * it. Each rebuild removes the old rows, then fetches each video's details and thumbnail and adds
 * a row whose delete button asks for confirmation before removing that video. Videos the library
 * cannot find are skipped and reported together in one error popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Obletro.Creator.SelectContent
{
    using Library;
    using Thumbnails;
    using UI.Popup;
    using Utilities;

    public class SelectedContentContainer : MonoBehaviour
    {
        [Inject] private EditLessonService editLessonService;
        [Inject] private LibraryRepository libraryRepository;
        [Inject] private ConfirmPopup.Factory confirmPopupFactory;
        [Inject] private ThumbnailsRepository thumbnailsRepository;
        [Inject] private ErrorPopup.Factory errorPopupFactory;
        [SerializeField] private AddedContentUI contentUIPrefab;


        private readonly List<AddedContentUI> addedContentUIs = new List<AddedContentUI>();
        /// <summary>
        /// Counts UpdateContainer calls, and each call keeps its own number to tell whether it is
        /// still the latest.
        /// </summary>
        private int updateCount;

        public async void UpdateContainer()
        {
            // A later call overtakes this one: it then stops after its awaits and adds no rows.
            int update = ++updateCount;
            foreach (var addedContentUI in addedContentUIs)
            {
                // DestroyImmediate removes the rows at once, so the layout rebuild at the end no
                // longer counts them.
                DestroyImmediate(addedContentUI.gameObject);
            }
            addedContentUIs.Clear();

            bool couldNotFoundAllVideos = false;

            // Iterates a copy, because the selected list can change while this method waits.
            foreach (var videoId in new List<long>(editLessonService.SelectedVideos))
            {
                try
                {
                    var details = await libraryRepository.GetVideoDetailsFileAsync(videoId);

                    var thumbnail = await thumbnailsRepository.TryGetThumbnail(details.Thumbnail);
                    // Example: call 1 waits here, the list changes and call 2 starts; call 1 then
                    // resumes, sees 1 != 2 and stops.
                    if (update != updateCount)
                    {
                        return;
                    }

                    var contentUI = Instantiate(contentUIPrefab, transform);
                    contentUI.Fill("360 Video", VideoNameHelper.RemoveSuffix(details.Title), string.Empty, thumbnail, () =>
                    {
                        confirmPopupFactory.Create(
                            "Let op!",
                            "Weet je zeker dat je deze video wilt verwijderen uit deze les?",
                            () =>
                            {
                                editLessonService.RemoveVideo(videoId);
                            });
                    });
                    addedContentUIs.Add(contentUI);
                }
                catch (Api.NotFoundException)
                {
                    // The missing video gets no row, and the loop goes on with the rest.
                    couldNotFoundAllVideos = true;
                }

            }
            if (couldNotFoundAllVideos && update == updateCount)
            {
                errorPopupFactory.Create("Niet alle video's konden worden gevonden.");
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }

        private void OnEnable()
        {
            editLessonService.VideoListChanged += UpdateContainer;
            UpdateContainer();
        }

        private void OnDisable()
        {
            editLessonService.VideoListChanged -= UpdateContainer;
        }
    }
}
