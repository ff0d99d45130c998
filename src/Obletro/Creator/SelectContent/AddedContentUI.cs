/*
 * Displays one row for an item added to the lesson, with a type, a name, a second line of detail
 * and an image. The row's delete button is forwarded to a callback chosen by its owner.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.Creator.SelectContent
{
    public class AddedContentUI : MonoBehaviour
    {
        [SerializeField] private TMP_Text typeText;
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text secondRowText;
        [SerializeField] private Image image;

        private Action deleteAction;

        public void Fill(string type, string name, string secondRow, Sprite sprite, Action deleteAction)
        {
            typeText.text = type;
            nameText.text = name;
            secondRowText.text = secondRow;
            this.deleteAction = deleteAction;

            // A missing sprite leaves the image's current sprite in place.
            if(sprite)
            {
                image.sprite = sprite;
            }
        }

        public void OnClickDelete()
        {
            deleteAction?.Invoke();
        }
    }
}
