/*
 * Shows one CreateGroupUI panel per group, ordered by Index, and rebuilds them all whenever
 * GroupsRepository raises ListChanged, keeping the add button last.
 */
using Obletro.Dashboard.SelectStudent;
using Obletro.StudentDeviceManagement;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Obletro.Dashboard.CreateGroups
{
    public class CreateGroups : MonoBehaviour
    {
        [Inject]
        GroupsRepository groupsRepository;
        [Inject]
        CreateGroupUI.Factory groupUIFactory;
        [SerializeField]
        private RectTransform addButtonContainer;

        private readonly List<CreateGroupUI> createdGroups = new List<CreateGroupUI>();

        public void AddGroup()
        {
            groupsRepository.AddGroup();
        }

        private void OnEnable()
        {
            // The list is built at once because changes made while disabled were not heard.
            UpdateList();
            groupsRepository.ListChanged += UpdateList;
        }

        private void OnDisable()
        {
            groupsRepository.ListChanged -= UpdateList;
        }

        private void UpdateList()
        {
            foreach(var c in createdGroups)
            {
                Destroy(c.gameObject);
            }
            createdGroups.Clear();

            foreach (var g in groupsRepository.Groups.OrderBy(g => g.Index))
            {
                var groupUI = groupUIFactory.Create(g);
                // Passing false keeps the panel's own layout values instead of its world position.
                groupUI.transform.SetParent(transform, false);
                createdGroups.Add(groupUI);
            }

            // The add button is moved behind the newly created panels.
            addButtonContainer.SetAsLastSibling();
        }
    }
}
