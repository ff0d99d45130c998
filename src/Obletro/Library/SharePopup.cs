/*
 * Popup for managing the share code of one lesson. Inject parents it under the canvas, stores the
 * lesson id and starts loading the lesson details, whose sharing code decides which container
 * shows. Generating or removing a code goes through the library controller, then UpdateUI writes
 * the code into the input field and switches between the no-code and code containers.
 * CopySharecode puts the current code on the system clipboard.
 */
using System.Threading.Tasks;
using Obletro.Api;
using TMPro;
using UnityEngine;
using Zenject;
using static UnityEngine.GUIUtility;

namespace Obletro.Library
{
    public class SharePopup : MonoBehaviour
    {
        [Header("Containers")]
        [SerializeField] private GameObject loadingContainer;
        [SerializeField] private GameObject noSharecodeContainer;
        [SerializeField] private GameObject sharecodeContainer;
        
        [SerializeField] private TMP_InputField shareCodeText;

        LibraryController libraryController;
        ApiService apiService;
        long lessonId;
        string shareCode;

        [Inject]
        public void Inject(long id, Canvas canvas, LibraryController libraryController, ApiService apiService)
        {
            transform.SetParent(canvas.transform, false);
            this.libraryController = libraryController;
            this.apiService = apiService;
            lessonId = id;

            // Not awaited, so Inject returns at once while the details load; errors from the load
            // go to WrapErrors.
            LoadData().WrapErrors();
        }

        public async void GenerateSharecode()
        {
            loadingContainer.SetActive(true);
            var response = await libraryController.ShareLesson(lessonId);
            // A null response leaves shareCode null, which UpdateUI treats the same as having no
            // code.
            shareCode = response?.sharing_code;
            UpdateUI();
        }

        public async void RemoveSharecode()
        {
            loadingContainer.SetActive(true);
            await libraryController.DeleteSharecode(lessonId);
            // An empty code makes UpdateUI show the no-code container.
            shareCode = string.Empty;
            UpdateUI();
        }

        public void OnClickClose()
        {
            Destroy(gameObject);
        }

        public void CopySharecode()
        {
            // systemCopyBuffer is the clipboard property of GUIUtility, brought in by the static
            // using.
            systemCopyBuffer = shareCode;
        }

        async Task LoadData()
        {
            loadingContainer.SetActive(true);
            var detailResponse = await apiService.GetLessonDetailsAsync(lessonId);
            shareCode = detailResponse.sharing_code;
             UpdateUI();
        }

        void UpdateUI()
        {
            shareCodeText.text = shareCode;

            // The loading overlay is hidden on every update, which ends the wait started by
            // whichever method called this.
            loadingContainer.SetActive(false);
            if (string.IsNullOrEmpty(shareCode))
            {
                noSharecodeContainer.SetActive(true);
                sharecodeContainer.SetActive(false);
            }
            else
            {
                noSharecodeContainer.SetActive(false);
                sharecodeContainer.SetActive(true);
            }
        }

        public class Factory : PlaceholderFactory<long, SharePopup>
        {
        }
    }
}
