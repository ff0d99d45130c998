/*
 * Lets the user search accounts through the API and mark which of them are in the student
 * repository. Text typed into the search field is debounced for one second before `SearchUsers`
 * runs. A search result replaces `usersInList`, and `UpdateList` rebuilds one option row per user
 * from it. Each row's toggle adds or removes that user in `StudentDevicesRepository` directly.
 * `SelectAll` applies the same add or remove to every listed user, depending on the `selectAll`
 * flag that the last `UpdateList` computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obletro.Api;
using Obletro.Data.Api.Model;
using Obletro.StudentDeviceManagement;
using UnityEngine;
using TMPro;
using Zenject;

namespace Obletro.Dashboard.SelectStudent
{
    public class SelectStudentsPopup : MonoBehaviour
    {
        [SerializeField] private TMP_InputField textField;
        [Inject] private ApiService apiService;
        [Inject] private StudentDevicesRepository studentDevicesManager;
        [SerializeField] private StudentOption studentOption;
        [SerializeField] private RectTransform container;
        [SerializeField] private GameObject foundNoStudents;
        [SerializeField] private GameObject loadingContainer;
        [SerializeField] private TMP_Text selectAllText;
        [SerializeField] private TMP_Text resultText;
        /// <summary>
        /// Puts the popup under the injected canvas without keeping world position, so it keeps its
        /// prefab layout, and hides both status indicators until a search shows them.
        /// </summary>
        [Inject]
        public void Inject(Canvas canvas)
        {
            transform.SetParent(canvas.transform, false);
            foundNoStudents.SetActive(false);
            loadingContainer.SetActive(false);
        }
        
        /// <summary>
        /// Destroying the object also disables it, so `OnDisable` removes the search-field
        /// listener.
        /// </summary>
        public void Close()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Rows built by the last `UpdateList`; each rebuild destroys them and starts over.
        /// </summary>
        private readonly List<StudentOption> createdStudentOptions = new List<StudentOption>();
        /// <summary>
        /// True when the bulk button should add users, false when it should remove them;
        /// `UpdateList` recomputes it.
        /// </summary>
        private bool selectAll = true;

        /// <summary>
        /// Results of the most recent search that still matched the search field when it returned.
        /// </summary>
        private List<UserListResponse> usersInList = new List<UserListResponse>();

        /// <summary>
        /// Zenject factory, so a created popup gets its `[Inject]` members and `Inject` method
        /// called.
        /// </summary>
        public class Factory : PlaceholderFactory<SelectStudentsPopup> { }

        /// <summary>
        /// Compares against a snapshot of the repository ids taken before the loop, adding listed
        /// users who are missing or removing those present, then rebuilds so the checkboxes and the
        /// button label match.
        /// </summary>
        public void SelectAll()
        {
            HashSet<long> students = new HashSet<long>(studentDevicesManager.AllStudents.Select(s => s.Id));
            foreach (UserListResponse userRow in usersInList)
            {
                if (selectAll)
                {
                    if (!students.Contains(userRow.Id))
                    {
                        studentDevicesManager.AddStudent(new Student
                        {
                            Name = userRow.FirstName + " " + userRow.LastName,
                            Id = userRow.Id
                        });
                    }
                }
                else
                {
                    if (students.Contains(userRow.Id))
                    {
                        studentDevicesManager.RemoveStudent(userRow.Id);
                    }
                }
            }
            UpdateList();
        }
        
        /// <summary>
        /// Starts with an unfiltered search; its result is only applied if the field is still empty
        /// when the request returns.
        /// </summary>
        private void OnEnable()
        {
            textField.onValueChanged.AddListener(OnValueChanged);
            SearchUsers(string.Empty).WrapErrors();
        }

        private void OnDisable()
        {
            textField.onValueChanged.RemoveListener(OnValueChanged);
        }

        /// <summary>
        /// Debounce: the spinner shows at once, and only the callback whose text is still current
        /// after one second searches. For example, typing "an" and then "ann" within a second makes
        /// the "an" callback find "ann" in the field and do nothing.
        /// </summary>
        private async void OnValueChanged(string newString)
        {
            loadingContainer.SetActive(true);
            await Awaiters.Seconds(1);
            if (textField.text == newString)
            {
                SearchUsers(newString).WrapErrors();
            }
        }

        /// <summary>
        /// Drops a response whose term no longer matches the field, so older, slower requests
        /// cannot overwrite newer results. The spinner then stays on until the newer search
        /// finishes.
        /// </summary>
        private async Task SearchUsers(string term)
        {
            var users = await apiService.FindUsers(term);

            if (textField.text != term)
            {
                return;
            }
            usersInList = users.Results.ToList();
            UpdateList();
            foundNoStudents.SetActive(!users.Results.Any());
            
            loadingContainer.SetActive(false);
        }

        /// <summary>
        /// Rebuilds every row from `usersInList` and the repository's current ids. Each toggle
        /// callback captures its own `user`, so a click changes only that user.
        /// </summary>
        private void UpdateList()
        {
            foreach (StudentOption option in createdStudentOptions)
            {
                Destroy(option.gameObject);
            }
            createdStudentOptions.Clear();
            
            HashSet<long> students = new HashSet<long>(studentDevicesManager.AllStudents.Select(s => s.Id));
            int numberOfAlreadySelectedStudents = 0;
            foreach (UserListResponse user in usersInList)
            {
                var option = Instantiate(studentOption, container);
                if (students.Contains(user.Id))
                    numberOfAlreadySelectedStudents += 1;
                
                option.Fill(user.FirstName + " " + user.LastName, students.Contains(user.Id), true, selected =>
                {
                    if (selected)
                    {
                        studentDevicesManager.AddStudent(new Student
                        {
                            Name = user.FirstName + " " + user.LastName,
                            Id = user.Id
                        });
                    }
                    else
                    {
                        studentDevicesManager.RemoveStudent(user.Id);
                    }
                });
                createdStudentOptions.Add(option);
            }

            // Show checked all if more than half of the users are selected
            selectAll = numberOfAlreadySelectedStudents == 0 || numberOfAlreadySelectedStudents < Mathf.Floor(usersInList.Count / 2f);
            // Worked threshold: with 10 listed users, Floor(10/2) is 5, so 4 selected keeps
            // "select" and 5 switches to "deselect". With 1 user, Floor is 0, so 0 selected keeps
            // "select" and 1 switches.
            selectAllText.text = selectAll ? "Selecteer alles" : "Deselecteer alles";
            // The header shows either the all-students text or the current search term.
            resultText.text = string.IsNullOrEmpty(textField.text) ? $"Alle studenten" : $"Resultaat van '{textField.text}'";
        }
    }
}
