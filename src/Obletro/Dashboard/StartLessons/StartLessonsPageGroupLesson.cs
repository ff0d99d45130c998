/*
 * Shows one lesson button on a group card: its title, a click event that carries the lesson, and a
 * selected or deselected background colour.
 */
using System;
using Obletro.Data.Api.Model;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Obletro.Dashboard.StartLessons
{
    public class StartLessonsPageGroupLesson : MonoBehaviour
    {
        public Action<Video360ListResponse> OnClick;
        public Video360ListResponse Lesson { get; private set; }
        public bool IsSelected { get; private set; }

        [SerializeField] private TMP_Text nameText;
        [SerializeField] private Image background;
        [SerializeField] private Color backgroundSelectedColor;
        /// <summary>
        /// Captured from the image at the first `Fill`, so `Fill` must run before `SetSelected`;
        /// `.Value` on the unset nullable throws.
        /// </summary>
        private Color? backgroundDeselectedColor;

        public void Fill(Video360ListResponse lesson)
        {
            if (backgroundDeselectedColor == null)
                backgroundDeselectedColor = background.color;
            nameText.text = lesson.Title;
            Lesson = lesson;
        }

        public void Clicked()
        {
            OnClick?.Invoke(Lesson);
        }

        /// <summary>
        /// Stores the state that `PlayClicked` reads and swaps the background colour.
        /// </summary>
        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            background.color = selected ? backgroundSelectedColor : backgroundDeselectedColor.Value;
        }
    }
}
