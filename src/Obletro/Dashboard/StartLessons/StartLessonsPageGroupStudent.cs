/*
 * Writes a student's name into one entry of a group card's student list.
 */
using Obletro.StudentDeviceManagement;
using TMPro;
using UnityEngine;

namespace Obletro.Dashboard.StartLessons
{
    public class StartLessonsPageGroupStudent : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameText;

        public void Fill(Student student)
        {
            nameText.text = student.Name;
        }
    }
}
