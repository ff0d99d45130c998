/*
 * Drives one group card with three parts: the group's students found in the repository,
 * single-select lesson buttons, and play, stop, pause and resume controls. The controls send
 * commands for the group through `ClientCommandManager`. On `Fill`, the buttons and current-lesson
 * text are restored from the manager's last known lesson and pause state for the group's index.
 * After that, each control click switches the visible buttons right after sending, without waiting
 * for devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obletro.Data.Api.Model;
using Obletro.StudentDeviceManagement;
using TMPro;
using UnityEngine;
using Obletro.Library;
using Obletro.UI.Popup;
using Zenject;

namespace Obletro.Dashboard.StartLessons
{
    public class StartLessonsPageGroup : MonoBehaviour
    {
        /// <summary>
        /// Raised when the current-lesson area is clicked; the page opens the group table.
        /// </summary>
        public Action<StartLessonsPageGroup> OnCurrentLessonClicked;
        public Dashboard.CreateGroups.Group Group { get; private set; }

        /// <summary>
        /// Shown in place of a lesson title whenever no lesson is running.
        /// </summary>
        private const string noActiveLessonText = "Geen actieve les";

        [SerializeField] private Transform studentParent;
        [SerializeField] private StartLessonsPageGroupStudent studentPrefab;
        [SerializeField] private Transform lessonsParent;
        [SerializeField] private StartLessonsPageGroupLesson lessonPrefab;
        [SerializeField] private TMP_Text groupNameText;
        [SerializeField] private TMP_Text currentLessonText;
        [SerializeField] private GameObject startButton;
        [SerializeField] private GameObject stopButton;
        [SerializeField] private GameObject pauseButton;
        [SerializeField] private GameObject resumeButton;
        

        [Inject] private ClientCommandManager commandManager;
        [Inject] private StudentDevicesRepository studentDevicesRepository;
        [Inject] private LibraryController libraryController;
        [Inject] private ErrorPopup.Factory errorPopupFactory;
        
        
        private List<StartLessonsPageGroupStudent> studentInstances;
        private StartLessonsPageGroupLesson[] lessonInstances;

        /// <summary>
        /// Student ids not found in the repository are skipped. The first lesson starts selected;
        /// with no lessons nothing is selected, and `PlayClicked` then shows the error popup.
        /// `lessons` is enumerated twice, once by `Count()` and once by the loop.
        /// </summary>
        public void Fill(Dashboard.CreateGroups.Group group, IEnumerable<Video360ListResponse> lessons)
        {
            DestroyAllInstances();
            Group = group;
            groupNameText.text = $"Groep {group.Index}";
            List<Student> students = new List<Student>();
            foreach (long studentId in @group.Students)
            {
                var student = studentDevicesRepository.AllStudents.FirstOrDefault(sd => sd.Id == studentId);
                if (student != null)
                {
                    students.Add(student);
                }
            }

            studentInstances = new List<StartLessonsPageGroupStudent>();
            foreach (var student in students)
            {
                var instance = Instantiate(studentPrefab, studentParent);
                instance.Fill(student);
                studentInstances.Add(instance);
            }

            lessonInstances = new StartLessonsPageGroupLesson[lessons.Count()];
            int i = 0;
            foreach (var lesson in lessons)
            {
                var instance = Instantiate(lessonPrefab, lessonsParent);
                instance.Fill(lesson);
                instance.OnClick += LessonClicked;
                instance.SetSelected(i == 0);
                lessonInstances[i] = instance;

                i++;
            }

            // A known last lesson shows stop and pause, and swaps pause for resume if the group
            // was left paused; otherwise only start is shown.
            if (commandManager.TryGetLastGroupLesson(group.Index, out Video360ListResponse lastLesson))
            {
                currentLessonText.text = lastLesson.Title;
                SetStopButtonActive();
                if (commandManager.TryGetLastGroupPaused(group.Index, out bool paused) && paused)
                {
                    SetResumeButtonActive();
                    return;
                }
            }
            else
            {
                currentLessonText.text = noActiveLessonText;
                SetStartButtonActive();
            }
        }

        /// <summary>
        /// Sends the pause command and swaps to the resume button.
        /// </summary>
        public async void PauseClicked()
        {
            commandManager.SendPauseLessonCommand(Group);
            SetResumeButtonActive();
        }

        /// <summary>
        /// Sends the resume command and swaps back to the pause button.
        /// </summary>
        public async void ResumeClicked()
        {
            commandManager.SendResumeLessonCommand(Group);
            SetPauseButtonActive();
        }

        /// <summary>
        /// Plays the first selected lesson after checking whether it can be played. No selection,
        /// or a failed check, shows an error popup and leaves the buttons unchanged. An id of -1
        /// sends no command and shows the no-active-lesson text; the stop controls are shown either
        /// way.
        /// </summary>
        public async void PlayClicked()
        {
            StartLessonsPageGroupLesson selectedLesson = null;
            foreach (StartLessonsPageGroupLesson lesson in lessonInstances)
            {
                if (lesson.IsSelected)
                {
                    selectedLesson = lesson;
                    break;
                }
            }

            bool selectedLessonExistsOnAllDevices = selectedLesson != null && (await libraryController.LessonCanBePlayed(selectedLesson.Lesson.Id));
            
            if(!selectedLessonExistsOnAllDevices)
            {
                errorPopupFactory.Create("Helaas kon deze les niet worden gestart. Mogelijk bestaat niet alle video's die gebruikt zijn in deze les. Bewerk de les om te kijken wat er mis is.");
                return;
            }
            
            if (selectedLesson.Lesson.Id != -1)
            {
                commandManager.SendPlayLessonCommand(selectedLesson.Lesson, Group);
                currentLessonText.text = selectedLesson.Lesson.Title;
            }
            else
            {
                currentLessonText.text = noActiveLessonText;
            }

            SetStopButtonActive();
        }

        /// <summary>
        /// Sends stop, clears the title and shows only the start button.
        /// </summary>
        public void StopClicked()
        {
            commandManager.SendStopCommand(Group);
            currentLessonText.text = noActiveLessonText;
            SetStartButtonActive();
        }

        /// <summary>
        /// Forwards the click to `OnCurrentLessonClicked`.
        /// </summary>
        public void CurrentLessonClicked()
        {
            OnCurrentLessonClicked?.Invoke(this);
        }
        
        /// <summary>
        /// Selects by id, so every button whose lesson id matches the clicked one is marked and all
        /// others are cleared.
        /// </summary>
        private void LessonClicked(Video360ListResponse lesson)
        {
            foreach (var lessonInstance in lessonInstances)
            {
                lessonInstance.SetSelected(lesson.Id == lessonInstance.Lesson.Id);
            }
        }

        /// <summary>
        /// Hides stop, pause and resume, leaving start as the only control.
        /// </summary>
        private void SetStartButtonActive()
        {
            startButton.SetActive(true);
            stopButton.SetActive(false);
            pauseButton.SetActive(false);
            resumeButton.SetActive(false);
        }

        /// <summary>
        /// Also resets the pause/resume pair to pause.
        /// </summary>
        private void SetStopButtonActive()
        {
            startButton.SetActive(false);
            stopButton.SetActive(true);
            SetPauseButtonActive();
        }

        private void SetPauseButtonActive()
        {
            pauseButton.SetActive(true);
            resumeButton.SetActive(false);
        }
        
        private void SetResumeButtonActive()
        {
            pauseButton.SetActive(false);
            resumeButton.SetActive(true);
        }

        /// <summary>
        /// Destroys the student and lesson objects from the previous `Fill`; the collections are
        /// replaced by the next `Fill`.
        /// </summary>
        private void DestroyAllInstances()
        {
            if (studentInstances != null)
                foreach (var child in studentInstances)
                    Destroy(child.gameObject);

            if (lessonInstances != null)
                foreach (var child in lessonInstances)
                    Destroy(child.gameObject);
        }
    }
}
