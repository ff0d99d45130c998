/*
 * Popup for entering a share code that adds shared content to the library. The Zenject factory
 * creates it, and Inject parents it under the canvas and disables the add button until the input
 * holds exactly eight characters. AddContent shows the loading overlay, awaits the library
 * controller and then destroys the popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Obletro.Library
{
    public class AddShareCodePopup : MonoBehaviour
    {
        private const int shareCodeLength = 8;

        [SerializeField] private TMP_InputField shareCodeText;
        [SerializeField] private Button addButton;
        [SerializeField] private GameObject loadingContainer;

        private LibraryController libraryController;

        [Inject]
        public void Inject(Canvas canvas, LibraryController libraryController)
        {
            this.libraryController = libraryController;
            transform.SetParent(canvas.transform, false);
            addButton.interactable = false;
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        public async void AddContent()
        {
            loadingContainer.SetActive(true);
            await libraryController.AddSharedContent(shareCode: shareCodeText.text);
            Close();
        }

        void OnEnable()
        {
            shareCodeText.onValueChanged.AddListener(OnShareCodeChanged);
        }

        void OnDisable()
        {
            shareCodeText.onValueChanged.RemoveListener(OnShareCodeChanged);
        }

        void OnShareCodeChanged(string newText)
        {
            // Only the length is checked, so a 7- or 9-character entry keeps the button off, and
            // any eight characters enable it.
            addButton.interactable = newText.Length == shareCodeLength;
        }

        public class Factory : PlaceholderFactory<AddShareCodePopup> { }
    }
}
