/*
 * Tabbed pager that keeps exactly one tab page active, driven by previous/next buttons or by
 * jumping to an index. Every valid move updates currentTab and calls RefreshTabs. RefreshTabs
 * activates the current tab, deactivates the rest, and enables the previous/next buttons only when
 * a move that way is possible. Out-of-range requests log an error and leave the state unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.UI
{
    public class Navigation : MonoBehaviour
    {
        [SerializeField] private Button previousButton;
        [SerializeField] private Button nextButton;
        [SerializeField] private Tab[] tabs;

        /// <summary>
        /// Zero-based index into tabs, kept within 0 to tabs.Length - 1 by the guards in the three
        /// move methods.
        /// </summary>
        private int currentTab;

        private void Start()
        {
            currentTab = 0;
            RefreshTabs();
        }

        public void GoToPreviousTab()
        {
            // On tab 0 a previous request is rejected rather than wrapping round to the last tab.
            if (currentTab <= 0)
            {
                Debug.LogError("Trying to go to out of range tab.");
                return;
            }

            currentTab--;
            RefreshTabs();
        }

        public void GoToNextTab()
        {
            // With 3 tabs, index 2 is the last one, so a next request from 2 is rejected.
            if (currentTab >= tabs.Length - 1)
            {
                Debug.LogError("Trying to go to out of range tab.");
                return;
            }

            currentTab++;
            RefreshTabs();
        }

        public void GoToTab(int index)
        {
            if (index < 0 || index >= tabs.Length)
            {
                Debug.LogError("Trying to go to out of range tab.");
                return;
            }

            currentTab = index;
            RefreshTabs();
        }

        [Serializable]
        private class Tab
        {
            [SerializeField] private Button tabButton;
            [SerializeField] private GameObject page;
            [SerializeField] private GameObject[] extraGameObjects = {};

            public void SetActive(bool active)
            {
                // The active tab's button is disabled so the current tab can't be chosen again;
                // the other tab buttons stay clickable.
                tabButton.interactable = !active;
                page.SetActive(active);

                foreach (GameObject o in extraGameObjects)
                    o.SetActive(active);
            }
        }

        private void RefreshTabs()
        {
            for (var i = 0; i < tabs.Length; i++)
                tabs[i].SetActive(i == currentTab);

            // Both buttons are optional. With 3 tabs on index 0, previous is disabled and next is
            // enabled.
            if (previousButton != null)
                previousButton.interactable = currentTab > 0;

            if (nextButton != null)
                nextButton.interactable = currentTab < tabs.Length - 1;
        }
    }
}
