/*
 * Shows a preview of a picture file and lets the user name it before adding it to the lesson. The
 * Zenject factory passes the file path into Inject, which loads the image into a texture, fills
 * the name from the file name and validates it. AddPicture hands the name and path to the edit
 * service and destroys the popup, and OnDestroy then frees the preview.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Obletro.Creator.SelectContent
{
    public class AddPicturePopup : MonoBehaviour
    {
        [SerializeField] private Image image;
        [SerializeField] private TMP_InputField nameInput;
        [SerializeField] private Button addButton;

        private EditLessonService editLessonService;
        private Texture2D texture;
        private string pictureFile;

        [Inject]
        public void Inject(string pictureFile, Canvas canvas, EditLessonService editLessonService)
        {
            this.editLessonService = editLessonService;
            this.pictureFile = pictureFile;
            transform.SetParent(canvas.transform, false);
            byte[] fileData = File.ReadAllBytes(pictureFile);
            // The 1x1 size is a placeholder, because LoadImage resizes the texture to the decoded
            // image.
            texture = new Texture2D(1, 1);
            texture.LoadImage(fileData);
            image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            nameInput.text = Path.GetFileNameWithoutExtension(pictureFile);
            // The change listener is attached only in OnEnable, so the default name is checked here.
            OnNameChanged(nameInput.text);
        }

        public void AddPicture()
        {
            editLessonService.AddPicture(nameInput.text, pictureFile);
            Close();
        }

        public void Close()
        {
            Destroy(gameObject);
        }

        private void OnEnable()
        {
            nameInput.onValueChanged.AddListener(OnNameChanged);
        }
        
        private void OnDisable()
        {
            nameInput.onValueChanged.RemoveListener(OnNameChanged);
        }

        private void OnDestroy()
        {
            // This popup created the texture and its sprite, so it frees both here.
            Destroy(image.sprite);
            Destroy(texture);
        }

        private void OnNameChanged(string name)
        {
            // Adding needs more than three characters: "cats" enables the button, "cat" does not.
            addButton.interactable = name.Length > 3;
        }

        /// <summary>
        /// Create(path) supplies the string argument of Inject, and the canvas and service come
        /// from the container.
        /// </summary>
        public class Factory : PlaceholderFactory<string, AddPicturePopup>
        { }
    }
}
