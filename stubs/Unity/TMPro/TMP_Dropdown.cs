// Stand-in for TMPro.TMP_Dropdown (TextMesh Pro): keeps its options and the chosen index; setting value to a
// new index (clamped to the options, ignored while there are none) fires onValueChanged,
// SetValueWithoutNotify does not. There is no pop-up list: whoever plays the user sets value.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData() { }
            public OptionData(string text) => m_Text = text;

            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }

        public int value { get => m_Value; set => SetValue(value); }

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        private void SetValue(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Math.Clamp(value, 0, options.Count - 1);
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);

        public void AddOptions(List<string> options)
        {
            foreach (var option in options) this.options.Add(new OptionData(option));
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }
    }
}
