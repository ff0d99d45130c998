/*
 * Generic confirmation dialog that its factory builds with a title, a body text and a callback.
 * Confirming runs the callback and then destroys the popup, while closing destroys it without
 * running the callback.
 */
using System;
using TMPro;
using UnityEngine;
using Zenject;

namespace Obletro.Library
{
    public class ConfirmPopup : MonoBehaviour
    {
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text bodyText;

        Action confirmAction;

        [Inject]
        public void Inject(string title, string text, Action confirmAction, Canvas canvas)
        {
            titleText.text = title;
            bodyText.text = text;
            this.confirmAction = confirmAction;
            gameObject.SetActive(true);
            transform.SetParent(canvas.transform, false);
        }

        public void OnClose()
        {
            Destroy(gameObject);
        }

        public void OnConfirm()
        {
            // A null callback is skipped, so the popup still closes.
            confirmAction?.Invoke();
            OnClose();
        }

        public class Factory : PlaceholderFactory<string, string, Action, ConfirmPopup>
        {
        }
    }
}
