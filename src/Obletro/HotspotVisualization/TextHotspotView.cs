/*
 * Shows a hotspot's text and colors it by whether it can be interacted with.
 */
using Obletro.Lessons.Hotspots;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.HotspotVisualization
{
    public class TextHotspotView : AbstractHotspotView
    {
        [SerializeField] private TMP_Text hotspotText;
        [SerializeField] private Image background;
        [Header("When interactable")]
        [SerializeField] private Color backgroundColorWhenInteractable;
        [SerializeField] private Color textColorWhenInteractable;
        [Header("When not interactable")]
        [SerializeField] private Color backgroundColor;
        [SerializeField] private Color textColor;

        public void Setup(TextHotspotVisual hotspotVisual)
        {
            hotspotText.text = hotspotVisual.Text;
        }

        /// <summary>
        /// Picks one of the two serialized color pairs for text and background. The container calls
        /// this after Setup, with true when the hotspot has actions and is not triggered
        /// automatically.
        /// </summary>
        public override void SetAction(bool hasAction)
        {
            if (hasAction)
            {
                hotspotText.color = textColorWhenInteractable;
                background.color = backgroundColorWhenInteractable;
            }
            else
            {
                hotspotText.color = textColor;
                background.color = backgroundColor;
            }
        }
    }
}
