// Stand-in for TMPro.TMP_InputField (TextMesh Pro): setting text to a new value (cut to characterLimit when
// it is above 0) fires onValueChanged, SetTextWithoutNotify does not. There is no keyboard: whoever plays the
// user sets text and then invokes onEndEdit, as typing and pressing Enter would.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public string text { get => m_Text; set => SetText(value); }

        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Math.Max(0, value); }

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual void SetTextWithoutNotify(string input) => SetText(input, false);

        protected void SetText(string value, bool sendCallback = true)
        {
            if (text == value) return;
            value = (value ?? string.Empty).Replace("\0", string.Empty);
            m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            if (sendCallback) m_OnValueChanged?.Invoke(m_Text);
        }
    }
}
