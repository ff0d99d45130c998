using UnityEngine;
using UnityEngine.UI;

namespace Obletro.UI
{
    /// <summary>
    /// Component that allows for a color change to multiple graphics at the same time for a button
    /// </summary>
    public class MultipleTargetGraphics : MonoBehaviour
    {
        /// <summary>
        /// Graphics tinted together by MultiGraphicButton.
        /// </summary>
        [SerializeField] private Graphic[] targetGraphics = null;

        public Graphic[] GetTargetGraphics => targetGraphics;
    }
}
