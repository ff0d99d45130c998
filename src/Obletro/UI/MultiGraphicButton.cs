/*
 * Button variant that tints every graphic listed on a sibling MultipleTargetGraphics component,
 * rather than a single target graphic. On each state transition it finds that component, caching
 * it after the first find. It then maps the selection state to a color from the button's color
 * block and cross-fades all listed graphics to it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.UI
{
    [RequireComponent(typeof(MultipleTargetGraphics))]
    public class MultiGraphicButton : Button
    {
        private Graphic[] graphics = null;
        private MultipleTargetGraphics targetGraphics;

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // With no component or an empty list, the transition does nothing, so no graphic
            // changes color.
            if (!GetGraphics())
                return;

            var color = state switch
            {
                SelectionState.Disabled => colors.disabledColor,
                SelectionState.Highlighted => colors.highlightedColor,
                SelectionState.Selected => colors.selectedColor,
                SelectionState.Pressed => colors.pressedColor,
                SelectionState.Normal => colors.normalColor,
                _ => Color.white
            };

            // Instant transitions use zero duration. The two true flags ignore time scale and fade
            // alpha as well.
            foreach (Graphic graphic in graphics) 
                graphic.CrossFadeColor(color, instant ? 0f : colors.fadeDuration, true, true);
        }

        private bool GetGraphics()
        {
            if (!targetGraphics)
                targetGraphics = GetComponent<MultipleTargetGraphics>();

            // The list is read again on every transition, so edits to it take effect at the next
            // state change.
            graphics = targetGraphics?.GetTargetGraphics;

            return graphics != null && graphics.Length != 0;
        }
    }
}
