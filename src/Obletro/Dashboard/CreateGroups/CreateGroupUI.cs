/*
 * One panel per group: it lists every student with a toggle for membership in this group and sends
 * every change through GroupsRepository, which moves students between groups. The panel rebuilds
 * whenever the student list or this group's members change. The group with Index 1 acts as the
 * default pool, so its toggles and remove button are turned off.
 */
using Obletro.Dashboard.SelectStudent;
using Obletro.StudentDeviceManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Zenject;

namespace Obletro.Dashboard.CreateGroups
{
    public class CreateGroupUI : MonoBehaviour
    {
        /// <summary>
        /// The Group given to Create reaches the Inject method below.
        /// </summary>
        public class Factory : PlaceholderFactory<Group, CreateGroupUI>
        {

        }

        [Inject]
        GroupsRepository groupsRepository;
        [Inject]
        Obletro.Library.ConfirmPopup.Factory confirmPopupFactory;
        [SerializeField]
        private StudentOption studentOption;
        [SerializeField]
        private TMP_Text groupTitle;
        [SerializeField]
        private TMP_Text selectAllText;
        [SerializeField]
        private UnityEngine.UI.Button removeButton;

        private StudentDevicesRepository studentDevicesManager;
        private Group group;

        private readonly List<StudentOption> createdStudentOptions = new List<StudentOption>();

        private bool selectAll;

        /// <summary>
        /// OnEnable uses both fields, so they must be set before the panel is enabled.
        /// </summary>
        [Inject]
        public void Inject(Group group, StudentDevicesRepository studentDevicesManager)
        {
            this.studentDevicesManager = studentDevicesManager;
            this.group = group;
            groupTitle.text = $"Groep {group.Index}";
        }

        /// <summary>
        /// The direction comes from the selectAll flag set in UpdateStudentList. Adding pulls every
        /// student out of the other groups. Removing sends this group's students back to group 1,
        /// and ToArray copies the live member list before it is changed.
        /// </summary>
        public void SelectAll()
        {
            if(selectAll)
            {
                groupsRepository.AddStudents(group.Id, studentDevicesManager.AllStudents.Select(s => s.Id));
            }
            else
            {
                groupsRepository.RemoveStudent(group.Id, group.Students.ToArray());
            }
        }

        public void RemoveGroup()
        {
            // Nothing is removed until the user confirms. The repository refuses group 1 and moves
            // the removed group's students into group 1.
            confirmPopupFactory.Create($"Groep {group.Index} verwijderen", "Weet je zeker dat je deze groep wilt verwijderen?", () =>
            {
                groupsRepository.TryRemoveGroup(group.Id);
            });
        }

        private void OnEnable()
        {
            studentDevicesManager.StudentsListChanged += UpdateStudentList;
            group.StudentListChanged += UpdateStudentList;
            UpdateStudentList();
        }

        private void OnDisable()
        {
            studentDevicesManager.StudentsListChanged -= UpdateStudentList;
            group.StudentListChanged -= UpdateStudentList;
        }

        private void UpdateStudentList()
        {
            foreach(var o in createdStudentOptions)
            {
                Destroy(o.gameObject);
            }
            createdStudentOptions.Clear();

            // Options are rebuilt alphabetically each time, and their callbacks capture each
            // student's id.
            foreach (var student in studentDevicesManager.AllStudents.OrderBy(s => s.Name))
            {
                var added = group.Contains(student.Id);
                var option = Instantiate(studentOption, transform);
                // Group 1 cannot be toggled; students only arrive there by leaving other groups.
                option.Fill(student.Name, added, group.Index != 1, (newState) =>
                {
                    if(newState)
                    {
                        groupsRepository.AddStudents(group.Id, new[] {student.Id});
                    }
                    else
                    {
                        groupsRepository.RemoveStudent(group.Id, new[] { student.Id });
                    }
                });
                createdStudentOptions.Add(option);
            }

            var count = group.Students.Count();
            // With 10 students and 4 in this group, 4 < 5 gives "select all"; with 5 or more it
            // shows "deselect all". An empty group always shows "select all".
            selectAll = count < 1 || count < studentDevicesManager.AllStudents.Count() * 0.5f;
            selectAllText.text = selectAll ? "Selecteer alles" : "Deselecteer alles";
            removeButton.interactable = group.Index != 1;
        }
    }
}
