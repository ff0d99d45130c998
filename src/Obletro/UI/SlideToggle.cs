/*
 * On/off switch that shows its state by mirroring the dot container horizontally and reports each
 * change through ValueChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Obletro.UI
{
    public class SlideToggle : MonoBehaviour
    {
        [SerializeField] private Transform dotContainer;
        
        private bool isOn;

        public UnityEvent<bool> ValueChanged;

        public void Toggle()
        {
            isOn = !isOn;
            // Here listeners run before the dot updates; in SetState they run after it.
            ValueChanged?.Invoke(isOn);
            UpdateDot();
        }

        /// <summary>
        /// ValueChanged fires even when the new state equals the old one.
        /// </summary>
        public void SetState(bool isOn)
        {
            this.isOn = isOn;
            UpdateDot();
            ValueChanged?.Invoke(isOn);
        }

        private void OnEnable()
        {
            UpdateDot();
        }

        /// <summary>
        /// An X scale of -1 mirrors the container for on; 1 restores it for off.
        /// </summary>
        private void UpdateDot() => dotContainer.localScale = isOn ? new Vector3(-1, 1, 1) : new Vector3(1, 1, 1);
    }
}
