/*
 * One row in the library list. Fill shows the title, thumbnail and preload toggle state and stores
 * the item id. The button and toggle handlers forward to Action properties that the owner assigns.
 * The owner also sets which buttons are interactable, and it can change the preload toggle without
 * firing its change event, so programmatic updates do not re-enter OnCheck or OnUncheck.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.Library {
    public class LibraryContent : MonoBehaviour {
        [SerializeField] UnityEngine.UI.Toggle toggle;
        [SerializeField] TMPro.TMP_Text title;
        [SerializeField] Image thumbnail;
        [SerializeField] Button editButton;
        [SerializeField] Button shareButton;
        [SerializeField] Button removeButton;

        [Header("Toggle")]
        [SerializeField] Graphic[] toggleGraphics;
        [SerializeField] private Color interactableColor;
        [SerializeField] private Color notInteractableColor;

        public Action OnEditClicked { get; set; }
        public Action OnShareClicked { get; set; }
        public Action OnDeleteClicked { get; set; }
        public Action OnCheck { get; set; }
        public Action OnUncheck { get; set; }

        public long ID { get; private set; }
        /// <summary>
        /// Reads the toggle itself, so it reflects the last click or Fill rather than any stored
        /// preload selection.
        /// </summary>
        public bool PreloadChecked => toggle.isOn;
        
        public void Fill(string title, bool toggled, long id, bool showShareButton, Sprite thumbnail) {
            this.title.text = title;
            // Setting isOn notifies the toggle's listeners, unlike SetPreloadToggleWithoutNotify.
            // If the toggle's event calls PreloadToggleChanged, Fill can therefore trigger OnCheck
            // or OnUncheck.
            toggle.isOn = toggled;
            ID = id;

            if(thumbnail != null) {
                this.thumbnail.sprite = thumbnail;
            }

            // Naming the object after the id, for example "42", makes each row findable in the
            // hierarchy.
            gameObject.name = id.ToString();

            // The share button is optional on the prefab; Unity's null check skips it when it is not
            // assigned.
            if (shareButton != null) {
                shareButton.gameObject.SetActive(showShareButton);
            }
        }

        public void SetButtonStates(bool canBeRemove, bool canBeEdited) {
            editButton.interactable = canBeEdited;
            removeButton.interactable = canBeRemove;
        }

        public void SetPreloadToggleWithoutNotify(bool preload) {
            toggle.SetIsOnWithoutNotify(preload);
        }

        public void SetPreloadToggleEnabled(bool enabled) {
            Debug.Log($"SetPreloadToggleEnabled({enabled})");
            toggle.interactable = enabled;

            // Every graphic in toggleGraphics is recoloured. An empty array changes only
            // interactable.
            foreach (var g in toggleGraphics) {
                g.color = enabled ? interactableColor : notInteractableColor;
            }
        }

        public void EditClicked() {
            OnEditClicked?.Invoke();
        }

        public void ShareClicked() {
            OnShareClicked?.Invoke();
        }

        public void DeleteClicked() {
            OnDeleteClicked?.Invoke();
        }

        public void PreloadToggleChanged(bool preload) {
            if (preload) {
                OnCheck?.Invoke();
            } else {
                OnUncheck?.Invoke();
            }
        }
    }
}
