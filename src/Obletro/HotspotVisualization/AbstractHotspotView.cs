/*
 * Places a hotspot view on a sphere around its parent from two angles, scales it and turns it to
 * face the parent with its own roll.
 */
using UnityEngine;

namespace Obletro.HotspotVisualization
{
    public abstract class AbstractHotspotView : MonoBehaviour
    {
        private const float distance = 20;
        [SerializeField] private float x;
        [SerializeField] private float y;
        [SerializeField] private float defaultScale = 1;
        private float rotation;
        private float scale = 1;

        public void SetTransform(Vector2 position, float rotation, float scale)
        {
            x = position.x;
            y = position.y;
            this.rotation = rotation;
            this.scale = scale;

            UpdateTransform();
        }

        public virtual void SetAction(bool hasAction)
        {
        }

        private void UpdateTransform()
        {
            // y tilts about the X axis and x turns about the Y axis, both in degrees, at a fixed
            // radius of 20. Example: x 90, y 0 gives local position (20, 0, 0).
            Vector3 finalPosition = Quaternion.Euler(y, x, 0) * Vector3.forward * distance;

            transform.localPosition = finalPosition;
            transform.localScale = Vector3.one * scale * defaultScale;
            transform.LookAt(transform.parent.position);
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, rotation);
        }
    }
}
