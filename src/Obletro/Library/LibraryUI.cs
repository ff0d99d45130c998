/*
 * Library screen that lists paged lessons and videos from the library controller as LibraryContent
 * items and wires up the check, edit, delete and share buttons of each item. Each enable
 * subscribes to the controller's library and preload events and starts a load. A load rebuilds
 * both lists and both paginations, then restores the preload toggles from
 * PlayerPrefsPreloadSelector before asking the controller to synchronize its cache. A separate
 * subscription to the cache manager shows a download popup, which can be cancelled, while caching
 * runs.
 */
using Obletro.Api;
using Obletro.Creator;
using Obletro.Data.Api.Model;
using Obletro.Thumbnails;
using Obletro.UI;
using Obletro.UI.Popup;
using Obletro.Utilities;
using Obletro.VideoPlayer;
using UnityEngine;
using Zenject;
using Factory = Obletro.UI.Popup.ErrorPopup.Factory;

namespace Obletro.Library
{
    public class LibraryUI : MonoBehaviour
    {
        [SerializeField] private LibraryContent contentPrefab;
        [SerializeField] private RectTransform contentParent;
        [SerializeField] private RectTransform videoContentParent;
        [SerializeField] private GameObject spinnerContainer;
        [SerializeField] private Pagination lessonPagination;
        [SerializeField] private Pagination videoPagination;

        [Inject] private UploadVideoUI.Factory uploadVideoUIFactory;
        [Inject] private AddShareCodePopup.Factory addShareCodePopupFactory;
        [Inject] private LibraryController libraryController;
        [Inject] private ConfirmPopup.Factory confirmPopupFactory;
        [Inject] private Factory errorPopupFactory;
        [Inject] private SaveLoadLessonService saveLoadLessonService;
        [Inject] private FullScreenLoadingPopup.Factory fullScreenLoadingPopupFactory;
        [Inject] private EditVideoPopup.Factory editVideoPopupFactory;
        [Inject] private SharePopup.Factory sharePopupFactory;
        [Inject] private TalviRen.Caching.CacheManager cacheManager;
        [Inject] private Navigation navigation;
        [Inject] private ThumbnailsRepository thumbnailsRepository;

        /// <summary>
        /// Download popup shown while caching is active; null when none is open.
        /// </summary>
        private FullScreenLoadingPopup cachingPopupInstance;
        /// <summary>
        /// Items created for the current lesson page; they are destroyed and cleared before each
        /// rebuild.
        /// </summary>
        private readonly System.Collections.Generic.List<LibraryContent> lessonInstances = new System.Collections.Generic.List<LibraryContent>();
        /// <summary>
        /// Items created for the current video page, handled the same way as the lesson items.
        /// </summary>
        private readonly System.Collections.Generic.List<LibraryContent> mediaInstances = new System.Collections.Generic.List<LibraryContent>();
        
        /// <summary>
        /// One-based page numbers sent to the controller; the pagination callbacks update them and
        /// reload.
        /// </summary>
        private int currentLessonPage = 1;
        private int currentVideoPage = 1;
        /// <summary>
        /// Set while a load runs; a call during that time logs an error and returns without queuing
        /// another load.
        /// </summary>
        bool isLoadingContentFromAPI = false;

        public void OpenUploadPopup()
        {
            uploadVideoUIFactory.Create();
        }

        public void OpenAddShareCodePopup()
        {
            addShareCodePopupFactory.Create();
        }

        /// <summary>
        /// async void so it can serve directly as an event handler; an exception from the awaits
        /// still escapes after the finally block runs.
        /// </summary>
        public async void LoadContentFromAPI()
        {
            if (isLoadingContentFromAPI)
            {
                Debug.LogError("Already loading content from API...");
                return;
            }

            isLoadingContentFromAPI = true;
            var loading = fullScreenLoadingPopupFactory.Create("Bibliotheek laden...", null);

            try
            {
                // Both pages are fetched before any old item is destroyed, so a failed fetch
                // leaves the current lists on screen.
                var allContent = await libraryController.GetContent(currentLessonPage);
                var allVideos = await libraryController.GetVideos(currentVideoPage);

                DeleteAllContentInstances();

                await FillLessons(allContent.Results);
                await FillMedia(allVideos.Results);

                // Each callback stores the chosen page and reloads; if a load is still running,
                // the guard drops that reload, although the new page number stays stored.
                void NavigateLessonPage(int p)
                {
                    currentLessonPage = p;
                    LoadContentFromAPI();
                }

                void NavigateVideoPage(int p)
                {
                    currentVideoPage = p;
                    LoadContentFromAPI();
                }

                lessonPagination.CreatePagination(currentLessonPage, (int) allContent.PageCount, NavigateLessonPage);
                videoPagination.CreatePagination(currentVideoPage, (int) allVideos.PageCount, NavigateVideoPage);

                // Runs after the new items exist, because it walks lessonInstances and
                // mediaInstances.
                RefreshPreloadStatus();
            }
            finally
            {
                // Also after a failed load, so later reloads are not dropped.
                loading.Close();
                isLoadingContentFromAPI = false;
            }
        }

        /// <summary>
        /// Creates one item per lesson under contentParent and skips lessons whose Visibility is
        /// not Personal, Public or Shared. Thumbnails are awaited one at a time, so items are
        /// created in list order.
        /// </summary>
        public async System.Threading.Tasks.Task FillLessons(System.Collections.Generic.List<Video360ListResponse> contents)
        {
            for (var i = 0; i < contents.Count; i++)
            {
                if (contents[i].Visibility != Video360ListResponse.VisibilityEnum.Personal
                    && contents[i].Visibility != Video360ListResponse.VisibilityEnum.Public
                    && contents[i].Visibility != Video360ListResponse.VisibilityEnum.Shared)
                {
                    continue;
                }

                var thumbnail = await thumbnailsRepository.TryGetThumbnail(contents[i].Thumbnail);
                // Copied into a local so that each closure captures the id of its own lesson
                // rather than the loop index.
                var id = contents[i].Id;
                var element = Instantiate(contentPrefab, contentParent);
                element.Fill(title: contents[i].Title, toggled: false, id: id, showShareButton: true, thumbnail);

                element.SetButtonStates(canBeRemove: contents[i].can_delete,
                    canBeEdited: contents[i].can_edit);

                // Checking or unchecking the item marks the lesson for preload in the controller
                // or undoes that mark.
                element.OnCheck = () => libraryController.PreloadLesson(id);
                element.OnUncheck = () => libraryController.UndoPreloadLesson(id);
                // Deletion goes through a confirm popup; the removal task is not awaited but is
                // passed to WrapErrors.
                element.OnDeleteClicked = () =>
                {
                    confirmPopupFactory.Create(
                        "Let op!",
                        "Weet je zeker dat je deze les wilt verwijderen?",
                        () => { libraryController.RemoveLessonAsync(id).WrapErrors(); });
                };
                element.OnEditClicked = () =>
                {
                    // Editing needs saveLoadLessonService to open the lesson; on success
                    // navigation switches to tab index 2, otherwise an error popup is shown.
                    if (saveLoadLessonService.TryOpenLesson(id))
                    {
                        navigation.GoToTab(2);
                    }
                    else
                    {
                        errorPopupFactory.Create("Deze les is nog niet gedownload. Klik hem eerst aan voordat je hem gaat bewerken.");
                    }
                };
                element.OnShareClicked = () => sharePopupFactory.Create(id);

                lessonInstances.Add(element);
            }
        }

        /// <summary>
        /// Works like FillLessons but for videos under videoContentParent, with no visibility
        /// filter and no share button. Titles pass through VideoNameHelper.RemoveSuffix, which
        /// strips the suffix that UploadVideoUI adds through AddSuffix.
        /// </summary>
        public async System.Threading.Tasks.Task FillMedia(System.Collections.Generic.List<VideoFileListResponse> contents)
        {
            for (var i = 0; i < contents.Count; i++)
            {
                var thumbnail = await thumbnailsRepository.TryGetThumbnail(contents[i].Thumbnail);
                var id = contents[i].Id;
                var element = Instantiate(contentPrefab, videoContentParent);
                element.Fill(title: VideoNameHelper.RemoveSuffix(contents[i].Title), toggled: false, 
                    id: id, showShareButton: false, thumbnail);

                element.SetButtonStates(canBeRemove: contents[i].can_delete,
                    canBeEdited: contents[i].can_edit);

                element.OnCheck = () => libraryController.PreloadVideo(id);
                element.OnUncheck = () => libraryController.UndoPreloadVideo(id);
                // A video opens its edit popup directly, with no download check.
                element.OnEditClicked = () => editVideoPopupFactory.Create(id);
                element.OnDeleteClicked += () =>
                {
                    confirmPopupFactory.Create(
                        "Let op!",
                        "Weet je zeker dat je deze video wilt verwijderen?",
                        () => { libraryController.RemoveVideoAsync(id).WrapErrors(); });
                };

                mediaInstances.Add(element);
            }
        }

        /// <summary>
        /// Handler for the cache manager's caching state. Any open download popup is closed first,
        /// and a new one opens only when state is true, with a cancel callback that asks the
        /// controller to cancel the current sync. For example, the sequence true, true leaves one
        /// popup open, and true, false leaves none.
        /// </summary>
        public void SetCacheState(bool state)
        {
            if (cachingPopupInstance != null)
            {
                cachingPopupInstance.Close();
                cachingPopupInstance = null;
            }

            if (state)
            {
                cachingPopupInstance = fullScreenLoadingPopupFactory.Create("Downloaden...", () =>
                {
                    libraryController.CancelCurrentSync().WrapErrors();
                });
            }
        }

        /// <summary>
        /// Subscribed once in Awake and removed in OnDestroy, as the cache manager can outlive this
        /// screen.
        /// </summary>
        private void Awake()
        {
            cacheManager.CachingStateChanged += SetCacheState;
        }

        private void OnDestroy()
        {
            cacheManager.CachingStateChanged -= SetCacheState;
        }

        /// <summary>
        /// Refresh preload status as loaded from PlayerPrefs.
        /// </summary>
        void RefreshPreloadStatus()
        {
            // Each list is read once per refresh; toggles are set without notify, so OnCheck and
            // OnUncheck do not fire here.
            var preloadedLessons = PlayerPrefsPreloadSelector.GetPreloadedLessons();
            var preloadedMedia = PlayerPrefsPreloadSelector.GetPreloadedMedia();
            var forcedPreloadedMedia = PlayerPrefsPreloadSelector.GetForcedPreloadedMedia();

            foreach (var lesson in lessonInstances)
            {
                lesson.SetPreloadToggleWithoutNotify(preloadedLessons.Contains(lesson.ID));

                if (lesson.PreloadChecked)
                {
                    // in order for the pre-load status to persist, the LibraryController needs to know about pre-loaded lesson ids
                    libraryController.PreloadLessonWithoutNotify(lesson.ID);
                }
            }

            foreach (var media in mediaInstances)
            {
                // Media forced into preload get a disabled toggle; GetPreloadedMedia includes the
                // forced ids by default, so these items also show as checked.
                media.SetPreloadToggleEnabled(!forcedPreloadedMedia.Contains(media.ID));
                media.SetPreloadToggleWithoutNotify(preloadedMedia.Contains(media.ID));
            }

            // Runs after the controller has been told about every checked lesson.
            libraryController.SynchronizeCache();
        }

        /// <summary>
        /// Each enable subscribes to both controller events and starts a fresh load; OnDisable
        /// removes the same handlers, so repeated enabling does not stack subscriptions.
        /// </summary>
        void OnEnable()
        {
            libraryController.LibraryChanged += LoadContentFromAPI;
            libraryController.PreloadChanged += RefreshPreloadStatus;
            LoadContentFromAPI();
        }

        void OnDisable()
        {
            // Skips unsubscribing when no controller was injected.
            if (libraryController != null)
            {
                libraryController.LibraryChanged -= LoadContentFromAPI;
                libraryController.PreloadChanged -= RefreshPreloadStatus;
            }
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame, while the lists are cleared at once so the
        /// next fill starts from empty lists.
        /// </summary>
        void DeleteAllContentInstances()
        {
            foreach (var content in lessonInstances)
            {
                Destroy(content.gameObject);
            }

            lessonInstances.Clear();

            foreach (var content in mediaInstances)
            {
                Destroy(content.gameObject);
            }

            mediaInstances.Clear();
        }
    }
}
