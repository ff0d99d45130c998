using System;
using Obletro.Lessons.Hotspots;
using TMPro;
using UnityEngine;

namespace Obletro.Creator.Hotspots
{
    /// <summary>
    /// One row in the hotspot list: the hotspot's name and start time, a select and a remove
    /// button. The owning list reacts to Selected and Remove.
    /// </summary>
    public class HotspotListItem : MonoBehaviour
    {
        public event Action Selected;
        public event Action Remove;

        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text startTimeText;
        [SerializeField] private GameObject selectionIndicator;

        public Hotspot Hotspot { get; private set; }

        public void Fill(Hotspot hotspot)
        {
            Hotspot = hotspot;
            nameText.text = hotspot.Name;
            // Minutes and seconds, e.g. 125.4 shows as "02:05".
            var seconds = Mathf.FloorToInt(Mathf.Max(0, hotspot.TimeStart));
            startTimeText.text = (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
        }

        public void SetSelectionState(bool selected)
        {
            selectionIndicator.SetActive(selected);
        }

        public void OnClickSelect()
        {
            Selected?.Invoke();
        }

        public void OnClickRemove()
        {
            Remove?.Invoke();
        }
    }
}
