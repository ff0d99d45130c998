/*
 * Styles a collapsible section header for its open or closed state and raises an event only when
 * that state actually changes. SetOpen may be called every frame, because the wasClose flag
 * remembers the last state so containerOpened and containerClosed each fire once per transition.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obletro.Creator
{
    public class CollapseHeader : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField]
        private Color openTextColor;
        [SerializeField]
        private Color closeTextColor;

        [Header("References")]
        [SerializeField]
        private Image borderImage;
        [SerializeField]
        private Image underlineImage;
        [SerializeField]
        private Image arrowImage;
        [SerializeField]
        private TMP_Text headerText;

        [Header("Events")]
        [SerializeField]
        private UnityEvent containerOpened;
        [SerializeField]
        private UnityEvent containerClosed;

        public RectTransform RectTransform => transform as RectTransform;

        public void SetOpen(bool isOpen)
        {
            borderImage.enabled = !isOpen;
            underlineImage.enabled = isOpen;
            headerText.color = isOpen ? openTextColor : closeTextColor;
            headerText.fontStyle = isOpen ? FontStyles.Normal : FontStyles.Underline;

            // A y scale of -1 mirrors the arrow vertically, so it points the other way while the
            // section is open.
            arrowImage.transform.localScale = isOpen ? new Vector3(1, -1, 1) : new Vector3(1, 1, 1);

            if (isOpen && wasClose)
            {
                wasClose = false;
                containerOpened?.Invoke();
            }

            if (!isOpen && !wasClose)
            {
                wasClose = true;
                containerClosed?.Invoke();
            }
        }

        /// <summary>
        /// Starts as closed, so an initial SetOpen(false) raises nothing and the first
        /// SetOpen(true) raises containerOpened.
        /// </summary>
        bool wasClose = true;
    }
}
