// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI): colour of a UI element. Nothing is drawn;
// CrossFadeColor sets the tint at once (Unity tweens it on the CanvasRenderer) and keeps it in crossFadeColor.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        private Color m_CanvasRendererColor = Color.white;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        // Stand-in only: the tint the last CrossFadeColor reached (Unity: canvasRenderer.GetColor()).
        public Color crossFadeColor => m_CanvasRendererColor;

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
            => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            var current = m_CanvasRendererColor;
            m_CanvasRendererColor = useRGB && useAlpha ? targetColor
                : useRGB ? new Color(targetColor.r, targetColor.g, targetColor.b, current.a)
                : new Color(current.r, current.g, current.b, targetColor.a);
        }
    }

    public abstract class MaskableGraphic : Graphic { }
}
