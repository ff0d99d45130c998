/*
 * Drives the lesson editor's top-level actions: choosing media, adding a picture from disk,
 * starting a new lesson after confirmation, renaming, and saving behind a progress popup. The name
 * field and the edit service stay in sync both ways: end-of-edit input goes to the service, and
 * the service's ProjectNameChanged event writes back into the field. Failed saves are turned into
 * error popups.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Zenject;

namespace Obletro.Creator
{
    using Library;
    using UI.Popup;
    using Utilities;

    public class CreatorUI : MonoBehaviour
    {
        [SerializeField] private TMP_InputField nameInputField;
        [Inject] private SelectContent.SelectMediaPopup.Factory selectMediaPopup;
        [Inject] private SelectContent.AddPicturePopup.Factory addPicturePopup;
        [Inject] private ErrorPopup.Factory errorPopupFactory;
        [Inject] private UploadProgressPopup.Factory uploadProgressPopupFactory;
        [Inject] private EditLessonService editLessonService;
        [Inject] private SaveLoadLessonService saveLoadLessonService;
        [Inject] private ConfirmPopup.Factory confirmPopupFactory;

        private UploadProgressPopup uploadProgressPopup;

        public void OpenMediaSelect()
        {
            selectMediaPopup.Create();
        }

        /// <summary>
        /// Nothing happens if the file dialog is cancelled, and a chosen file that fails validation
        /// shows the validator's error instead of the popup.
        /// </summary>
        public void OpenAddPicture()
        {
            if (FileBrowserHelper.SelectPicture(out var picturePath))
            {
                if (FileHelper.IsValidImage(picturePath, out string error))
                {
                    addPicturePopup.Create(picturePath);
                }
                else
                {
                    errorPopupFactory.Create(error);
                }
            }
        }

        public void Save()
        {
            // SaveAsync is not awaited here; its task is handed to WrapErrors.
            SaveAsync().WrapErrors();
        }

        public void CreateNewLesson()
        {
            // Starting over runs only if the user confirms the warning that unsaved work will be
            // lost.
            confirmPopupFactory.Create("Nieuwe Les", "Weet je zeker dat je een nieuwe les wilt beginnen? Alles wat niet is opgeslagen gaat verloren", () =>
            {
                saveLoadLessonService.StartNewEdit();
            });
        }

        private void OnEnable()
        {
            nameInputField.onEndEdit.AddListener(OnNameChanged);
            editLessonService.ProjectNameChanged += OnNameChanged;
            nameInputField.text = editLessonService.EditingLesson.Name;
        }

        private void OnDisable()
        {
            nameInputField.onEndEdit.RemoveListener(OnNameChanged);
            editLessonService.ProjectNameChanged -= OnNameChanged;
        }

        private async Task SaveAsync()
        {
            // The popup is kept in a field so the progress callback below can update it.
            uploadProgressPopup = uploadProgressPopupFactory.Create();

            // Waits half a second after the popup appears before the save begins.
            await Awaiters.Seconds(0.5f);

            UploadLessonResult result = await saveLoadLessonService.TrySave(progress =>
            {
                uploadProgressPopup.SetProgress(progress);
            });

            uploadProgressPopup.Close();

            // Error kinds not listed in the switch show no popup, and the last four show the
            // message carried in the result.
            if (!result.Success)
            {
                switch (result.LessonError)
                {
                    case LessonError.NoSlides:
                        errorPopupFactory.Create("Een les heeft minimaal 1 slide nodig");
                        break;
                    case LessonError.UnauthorizedAccess:
                        errorPopupFactory.Create("De applicatie heeft geen toegang tot het bestandensysteem.");
                        break;
                    case LessonError.DirectoryNotFound:
                        errorPopupFactory.Create("De temp map kon niet worden gevonden. Of de Applicatie heeft geen toegang.");
                        break;
                    case LessonError.Network:
                    case LessonError.File:
                    case LessonError.Action:
                    case LessonError.Media:
                        errorPopupFactory.Create(result.Message);
                        break;
                }
            }
        }

        private void OnNameChanged(string newName)
        {
            // An empty or null name is refused and the field reverts to the lesson's current name.
            // Any other value, whether from the field or the service event, is passed to
            // ChangeName.
            if(string.IsNullOrEmpty(newName))
            {
                nameInputField.text = editLessonService.EditingLesson.Name;
                return;
            }

            editLessonService.ChangeName(newName);
            nameInputField.text = newName;
        }
    }
}
