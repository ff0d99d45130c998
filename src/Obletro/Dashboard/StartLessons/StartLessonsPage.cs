/*
 * Runs the lesson-start dashboard, switching between three views: a group overview, one group's
 * student table, and one student's lesson. Repository, library and group events mark the page, and
 * `Update` calls `Rebuild`. `Rebuild` fetches library content, keeps only the preloaded lessons,
 * and builds one `StartLessonsPageGroup` card per group. A card's current-lesson click opens the
 * group table. A row click opens the lesson view, which extracts the lesson file to the temporary
 * cache, loads it and plays the video of the student's current slide.
 */
using System;
using Obletro.Creator;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Obletro.Dashboard.CreateGroups;
using Obletro.Lessons.Slides;
using Obletro.VideoPlayer;
using UnityEngine;
using Obletro.Data.Api.Model;
using Obletro.Library;
using Obletro.StudentDeviceManagement;
using Obletro.UI;
using Obletro.Utilities;
using TMPro;
using Zenject;
using Application = UnityEngine.Application;

namespace Obletro.Dashboard.StartLessons
{
    public class StartLessonsPage : MonoBehaviour
    {
        [SerializeField] private Transform groupParent;
        [SerializeField] private StartLessonsPageGroup groupPrefab;
        [SerializeField] private GameObject spinnerContainer;
        [SerializeField] private GameObject groupOverview;

        [SerializeField] private GameObject groupView;

        [SerializeField] private GameObject lessonView;
        [SerializeField] private GroupViewStudentListTable groupViewTable;
        [SerializeField] private VideoPlayerUI videoPlayerUI;
        [SerializeField] private TMP_Text lessonViewStudentName;
        [Inject] private StudentDevicesRepository studentDevicesRepository;
        [Inject] private LibraryController libraryController;
        [Inject] private GroupsRepository groupsRepository;
        [Inject] private DiContainer diContainer;

        /// <summary>
        /// Cards from the last `Fill`; destroyed on each rebuild.
        /// </summary>
        private List<StartLessonsPageGroup> groupInstances;
        /// <summary>
        /// Starts true so the cards are built on the first `Update`.
        /// </summary>
        private bool needsToBeUpdated = true;
        
        /// <summary>
        /// Lesson loaded by the last `TryOpenLesson`; null when loading failed.
        /// </summary>
        private Obletro.Lessons.Lesson viewingLesson;
        /// <summary>
        /// Shows only the overview and schedules a rebuild so the cards reflect any changes made
        /// meanwhile.
        /// </summary>
        public void BackToOverviewClicked()
        {
            groupOverview.SetActive(true);
            groupView.SetActive(false);
            lessonView.SetActive(false);
            MarkForUpdate();
        }
        
        /// <summary>
        /// Shows only the group table again and schedules a page rebuild.
        /// </summary>
        public void BackToGroupClicked()
        {
            groupOverview.SetActive(false);
            groupView.SetActive(true);
            lessonView.SetActive(false);
            MarkForUpdate();
        }

        /// <summary>
        /// Wires every source of change to `MarkForUpdate`, connects row clicks to the lesson view
        /// and opens on the overview.
        /// </summary>
        private void Start()
        {
            studentDevicesRepository.DeviceListChanged += MarkForUpdate;
            studentDevicesRepository.StudentsAndDeviceListChanged += MarkForUpdate;
            studentDevicesRepository.StudentsListChanged += MarkForUpdate;
            libraryController.PreloadChanged += MarkForUpdate;
            libraryController.LibraryChanged += MarkForUpdate;
            groupViewTable.OnRowClicked += OpenLessonView;
            groupsRepository.ListChanged += MarkForUpdate;
            groupOverview.SetActive(true);
            groupView.SetActive(false);
            lessonView.SetActive(false);
        }

        private void MarkForUpdate() => needsToBeUpdated = true;

        /// <summary>
        /// `Rebuild` is async void, so the flag clears as soon as it starts; events during its
        /// await mark the page for another rebuild.
        /// </summary>
        private void Update()
        {
            if (needsToBeUpdated)
            {
                Rebuild();
                needsToBeUpdated = false;
            }
        }

        private void OnDestroy()
        {
            if (studentDevicesRepository != null)
            {
                studentDevicesRepository.DeviceListChanged -= MarkForUpdate;
                studentDevicesRepository.StudentsAndDeviceListChanged -= MarkForUpdate;
                studentDevicesRepository.StudentsListChanged -= MarkForUpdate;
            }

            if (libraryController != null)
            {
                libraryController.PreloadChanged -= MarkForUpdate;
                libraryController.LibraryChanged -= MarkForUpdate;
            }

            if (groupsRepository != null)
                groupsRepository.ListChanged -= MarkForUpdate;
        }

        /// <summary>
        /// Shows the spinner while the library content loads. The list is then built by walking the
        /// preloaded ids in order and taking the first result with that id, so preload order is
        /// kept and ids missing from the results are dropped. Example: preloaded [7, 3] with
        /// results 3, 5, 7 gives lessons 7 then 3.
        /// </summary>
        private async void Rebuild()
        {
            spinnerContainer.gameObject.SetActive(true);
            var videos = await libraryController.GetContent(1);
            spinnerContainer.gameObject.SetActive(false);

            var preloadedLessons = PlayerPrefsPreloadSelector.GetPreloadedLessons();
            var finalLessonList = new List<Video360ListResponse>(preloadedLessons.Count);
            foreach (long preloadedLesson in preloadedLessons)
            {
                foreach (var lesson in videos.Results)
                {
                    if (lesson.Id == preloadedLesson)
                    {
                        finalLessonList.Add(lesson);
                        break;
                    }
                }
            }
            Fill(finalLessonList);
        }

        /// <summary>
        /// Destroys the old cards and creates one per group. Creating them through the
        /// `DiContainer` fills their `[Inject]` fields. Every card gets the same lesson list to
        /// enumerate.
        /// </summary>
        private void Fill(IEnumerable<Video360ListResponse> lessons)
        {
            DestroyAllGroupInstances();
            groupInstances = new List<StartLessonsPageGroup>();
            foreach (var group in groupsRepository.Groups)
            {
                var instance = diContainer.InstantiatePrefab(groupPrefab, groupParent).GetComponent<StartLessonsPageGroup>();
                instance.OnCurrentLessonClicked += OpenGroupView;
                instance.Fill(group, lessons);
                groupInstances.Add(instance);
            }

            LayoutRebuilder.Rebuild(groupParent.gameObject);
        }

        /// <summary>
        /// Switches to the group table and hands it the card's group; the table rebuilds on its
        /// next `Update`.
        /// </summary>
        private void OpenGroupView(StartLessonsPageGroup groupPage)
        {
            groupOverview.SetActive(false);
            groupView.SetActive(true);
            lessonView.SetActive(false);
            groupViewTable.SetGroup(groupPage.Group);
        }

        /// <summary>
        /// Does nothing for rows with no discovered device, or with a negative lesson id from the
        /// device. Otherwise it shows the lesson view and the student's name even if the lesson
        /// then fails to load.
        /// </summary>
        private void OpenLessonView(GroupViewStudentListTableRow row)
        {
            if (row.DiscoveredDevice == null || row.DiscoveredDevice.CurrentLessonID < 0)
                return;
            
            groupOverview.SetActive(false);
            groupView.SetActive(false);
            lessonView.SetActive(true);
            lessonViewStudentName.text = row.Student.Name;

            if (TryOpenLesson(row.DiscoveredDevice.CurrentLessonID, out viewingLesson))
            {
                // Find returns null if the device's slide id is not in the lesson (e.g. no slide
                // reported yet); no video is set then.
                Slide currentSlide = viewingLesson.Slides.Find(s => s.Id == row.DiscoveredDevice.CurrentSlideID);
                // A video is set only when the slide exists and its background video is available
                // locally.
                if (currentSlide != null && libraryController.TryGetVideoFile(currentSlide.Background.VideoId, out var path))
                {
                    videoPlayerUI.SetVideo(path, currentSlide.Background.Projection, currentSlide.Background.StereoPacking);
                }
            }
        }

        /// <summary>
        /// Returns false when there is no local lesson file, or when extracting or parsing throws
        /// (logged). It first deletes `EditLessonRepository`'s picture directory and the cached
        /// media folder, which both live in the shared temporary cache, so files from a previously
        /// opened lesson do not remain. Extraction overwrites existing files, including
        /// `lesson.json`.
        /// </summary>
        private bool TryOpenLesson(long lessonId, out Obletro.Lessons.Lesson lesson)
        {
            lesson = null;
            if (libraryController.TryGetLessonFile(lessonId, out var path))
            {
                try
                {
                    // DELETE OLD
                    string mediaFolder = Path.Combine(Application.temporaryCachePath, "media");
                    string lessonJsonPath = Path.Combine(Application.temporaryCachePath, "lesson.json");
                    if (Directory.Exists(EditLessonRepository.GetPictureDirectory()))
                        Directory.Delete(EditLessonRepository.GetPictureDirectory(), true);
                    if (Directory.Exists(mediaFolder))
                        Directory.Delete(mediaFolder, true);

                    // EXTRACT NEW
                    ZipFile.ExtractToDirectory(path, Application.temporaryCachePath, true);

                    lesson = FileHelper.LoadLesson(lessonJsonPath);

                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Destroys the card objects only; `Fill` replaces the list right after.
        /// </summary>
        private void DestroyAllGroupInstances()
        {
            if (groupInstances != null)
                foreach (var child in groupInstances)
                    Destroy(child.gameObject);
        }
    }
}
