/*
 * Rotates this object each frame about a local axis, at the set degrees per second whatever the
 * frame rate.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
    [SerializeField] private float spinSpeedDegreesPerSecond;

    [SerializeField] private Vector3 spinAxisLocal;

    private void Update()
    {
        transform.Rotate(
            axis: spinAxisLocal,
            angle: spinSpeedDegreesPerSecond * Time.deltaTime,
            relativeTo: Space.Self
        );
    }
}
