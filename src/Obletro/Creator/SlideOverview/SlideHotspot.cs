/*
 * Labels one hotspot entry in a slide overview with the hotspot's name.
 */
using TMPro;
using UnityEngine;

namespace Obletro.Creator.SlideOverview
{
    public class SlideHotspot : MonoBehaviour
    {
        [SerializeField] private TMP_Text hotspotType;

        public void Setup(Lessons.Hotspots.Hotspot hotspot)
        {
            hotspotType.text = hotspot.Name;
        }
    }
}
