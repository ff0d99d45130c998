/*
 * One student toggle row: Fill sets the name, the toggle state, whether it can be clicked and the
 * callback, and user clicks are passed to that callback only while the row is enabled.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.Dashboard.SelectStudent
{
    public class StudentOption : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text name;
        [SerializeField]
        private Toggle toggle;
        
        private Action<bool> toggleChanged;

        public void Fill(string fullName, bool added, bool canToggle, Action<bool> toggleChanged)
        {
            name.text = fullName;
            this.toggleChanged = toggleChanged;

            // Setting the state without notifying keeps Fill from calling back into the repository
            // and starting another rebuild.
            toggle.SetIsOnWithoutNotify(added);
            toggle.interactable = canToggle;
        }

        private void OnEnable()
        {
            toggle.onValueChanged.AddListener(OnToggleChanged);
        }

        private void OnDisable()
        {
            toggle.onValueChanged.RemoveListener(OnToggleChanged);
        }

        private void OnToggleChanged(bool newState)
        {
            toggleChanged?.Invoke(newState);
        }
    }
}
