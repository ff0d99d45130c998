/*
 * Relays pointer down, move and up events on this UI area to UnityEvents wired in the inspector,
 * passing the PointerEventData on unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Obletro.VideoPlayer
{
    public class VideoAreaEvents : MonoBehaviour, IPointerDownHandler, IPointerMoveHandler, IDragHandler, IPointerUpHandler
    {
        [UnityEngine.SerializeField] private UnityEvent<PointerEventData> pointerDown;
        [UnityEngine.SerializeField] private UnityEvent<PointerEventData> pointerMove;
        [UnityEngine.SerializeField] private UnityEvent<PointerEventData> pointerUp;

        /// <summary>
        /// This method has no body, but implementing IDragHandler still makes this object the
        /// target of drag events, so they are not passed up to a parent that handles drags.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            pointerDown?.Invoke(eventData);
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            pointerMove?.Invoke(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            pointerUp?.Invoke(eventData);
        }
    }
}
