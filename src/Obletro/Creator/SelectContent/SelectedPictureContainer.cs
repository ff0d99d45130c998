/*
 * Shows the pictures chosen for the lesson as rows and rebuilds them whenever the edit service
 * reports a change to the picture list. UpdateList runs synchronously: it destroys the old rows
 * and sprites, then creates one row and one sprite per selected picture and keeps both in parallel
 * lists. Each row's delete button asks for confirmation and then removes the picture by id.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Obletro.Creator.SelectContent
{
    using Library;
    using UI.Popup;

    public class SelectedPictureContainer : MonoBehaviour
    {
        [Inject] private EditLessonService editLessonService;
        [Inject] private ConfirmPopup.Factory confirmPopupFactory;
        [SerializeField] private AddedContentUI contentUIPrefab;

        private readonly List<AddedContentUI> addedContentUIs = new List<AddedContentUI>();
        private readonly List<Sprite> sprites = new List<Sprite>();

        private void OnEnable()
        {
            // Fills the list once on enable, then subscribes for later changes.
            UpdateList();
            editLessonService.PictureListChanged += UpdateList;
        }

        private void OnDisable()
        {
            editLessonService.PictureListChanged -= UpdateList;
        }

        private void UpdateList()
        {
            foreach(var addedContentUI in addedContentUIs)
            {
                DestroyImmediate(addedContentUI.gameObject);
            }
            addedContentUIs.Clear();
            foreach(var sprite in sprites)
            {
                // Only the sprites are destroyed, and the textures stay with the selected
                // pictures.
                Destroy(sprite);
            }
            sprites.Clear();

            foreach(var selectedPicture in editLessonService.SelectedPictures)
            {
                var contentUI = Instantiate(contentUIPrefab, transform);
                // Each rebuild makes a fresh sprite over the picture's texture and destroys the
                // previous ones. The texture itself is not copied.
                var sprite = Sprite.Create(
                    selectedPicture.Texture, 
                    new Rect(0, 0, selectedPicture.Texture.width, selectedPicture.Texture.height), 
                    Vector2.zero);
                // The second line shows the size, for example "1920X1080" for a texture 1920 wide
                // and 1080 high.
                contentUI.Fill("Afbeelding", selectedPicture.Name, $"{selectedPicture.Texture.width}X{selectedPicture.Texture.height}", sprite, () =>
                {
                    confirmPopupFactory.Create(
                        "Let op!",
                        "Weet je zeker dat je deze afbeelding wilt verwijderen uit deze les??",
                        () =>
                        {
                            // Each row's callback holds its own picture, so it removes that
                            // picture's id.
                            editLessonService.RemovePicture(selectedPicture.Id);
                        });
                });
                addedContentUIs.Add(contentUI);
                sprites.Add(sprite);
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
    }
}
