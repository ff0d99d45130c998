/*
 * Forces an immediate layout pass for the vertical and horizontal layout groups and content size
 * fitters under a root object, instead of waiting for the canvas's own rebuild. It updates
 * canvases, runs each group's input calculation and set-layout calls, then applies the fitters.
 * The whole sequence then runs a second time, so sizes that depend on fitted content are picked
 * up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.UI
{
    public static class LayoutRebuilder
    {
        public static void Rebuild(GameObject root)
        {
            // Components are gathered once, before either pass. The root itself is included, and
            // inactive children are not, because includeInactive is left at its default.
            var verticalLayouts = root.GetComponentsInChildren<VerticalLayoutGroup>();
            var horizontalLayouts = root.GetComponentsInChildren<HorizontalLayoutGroup>();
            var contentSizeFitters = root.GetComponentsInChildren<ContentSizeFitter>();

            // Twice is needed to be able to update width when a container uses fit content size
            Canvas.ForceUpdateCanvases();
            // Input calculation comes before the SetLayout calls because the set step places
            // children from the preferred sizes just computed.
            foreach (var layout in verticalLayouts)
            {
                layout.CalculateLayoutInputHorizontal();
                layout.CalculateLayoutInputVertical();
                layout.SetLayoutVertical();
                layout.SetLayoutHorizontal();
            }

            foreach (var layout in horizontalLayouts)
            {
                layout.CalculateLayoutInputHorizontal();
                layout.CalculateLayoutInputVertical();
                layout.SetLayoutVertical();
                layout.SetLayoutHorizontal();
            }

            // Fitters run after the groups so they size themselves from the groups' freshly
            // computed preferred sizes.
            foreach (var layout in contentSizeFitters)
            {
                layout.SetLayoutVertical();
                layout.SetLayoutHorizontal();
            }

            // Second pass: the groups now see the sizes the fitters set in the first pass.
            foreach (var layout in verticalLayouts)
            {
                layout.CalculateLayoutInputHorizontal();
                layout.CalculateLayoutInputVertical();
                layout.SetLayoutVertical();
                layout.SetLayoutHorizontal();
            }

            foreach (var layout in horizontalLayouts)
            {
                layout.CalculateLayoutInputHorizontal();
                layout.CalculateLayoutInputVertical();
                layout.SetLayoutVertical();
                layout.SetLayoutHorizontal();
            }

            foreach (var layout in contentSizeFitters)
            {
                layout.SetLayoutVertical();
                layout.SetLayoutHorizontal();
            }
        }
    }
}
