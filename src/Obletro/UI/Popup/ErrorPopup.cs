/*
 * Error popup that shows a message and destroys itself on Close. The Zenject factory supplies the
 * message, and the canvas it parents itself to is injected.
 */
using TMPro;
using UnityEngine;
using Zenject;

namespace Obletro.UI.Popup
{
    public class ErrorPopup : MonoBehaviour
    {
        [SerializeField] private TMP_Text messageText;

        [Inject]
        public void Inject(string message, Canvas canvas)
        {
            messageText.text = message;
            // Passing false keeps the popup's local layout relative to the canvas instead of
            // preserving its world position.
            transform.SetParent(canvas.transform, false);
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        public class Factory : PlaceholderFactory<string, ErrorPopup> { }
    }
}
