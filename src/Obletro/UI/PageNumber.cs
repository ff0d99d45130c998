/*
 * Clickable page label that shows a number, highlights it when active and passes its number to a
 * callback on click. Setup or SetupAction must run before OnClick, since the callback is unset
 * until then.
 */
using System;
using TMPro;
using UnityEngine;

namespace Obletro.UI
{
    public class PageNumber : MonoBehaviour
    {
        [SerializeField] private Color activeColor;
        [SerializeField] private TMP_Text pageNumber;

        private Action<int> clicked;
        private int number;

        public void Setup(int number, bool active, Action<int> clicked)
        {
            pageNumber.text = number.ToString();

            this.clicked = clicked;
            this.number = number;

            // Inactive labels keep whatever text color they already have.
            if (active)
                pageNumber.color = activeColor;
        }

        /// <summary>
        /// Replaces only the callback; number keeps the value Setup gave it, so callers that ignore
        /// the argument can use this alone.
        /// </summary>
        public void SetupAction(Action<int> clicked)
        {
            this.clicked = clicked;
        }

        public void OnClick()
        {
            clicked.Invoke(number);
        }
    }
}
