/*
 * Holds the lesson being edited, its id (-1 when unset), and the chosen pictures and video ids,
 * and lets editors announce changes through LessonChanged. A new instance starts with a fresh,
 * default-named lesson.
 */
using System;
using Obletro.Lessons;
using System.Collections.Generic;
using System.IO;

namespace Obletro.Creator
{
    public class EditLessonRepository
    {
        private const string imageContainer = "images";

        public event Action LessonChanged;
        public Lesson EditingLesson { get; set; }
        public long EditingLessonId { get; set; } = -1;
        public List<AddedPicture> SelectedPictures { get; } = new List<AddedPicture>();
        public List<long> SelectedVideos { get; } = new List<long>();

        public EditLessonRepository()
        {
            EditingLesson = new Lesson()
            {
                Name = "Nieuwe les"
            };
        }

        public static string GetPictureDirectory()
        {
            var path = Path.Combine(UnityEngine.Application.temporaryCachePath, imageContainer);
            // CreateDirectory does nothing when the folder already exists, so every call returns a
            // path that exists.
            Directory.CreateDirectory(path);
            return path;
        }

        public void TriggerLessonChanged()
        {
            LessonChanged?.Invoke();
        }
    }
}
