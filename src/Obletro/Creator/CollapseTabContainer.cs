/*
 * Runs an accordion in which at most one container expands to fill the height the headers leave,
 * and the others shrink to zero. EnableContainer only picks the index; every frame Update eases
 * each container toward its target height and sets each header's open state. Headers are indexed
 * in step with containers, so there must be at least as many headers as containers.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Obletro.Creator
{
    public class CollapseTabContainer : MonoBehaviour
    {
        [SerializeField] private RectTransform[] containers;
        [SerializeField] private CollapseHeader[] headers;
        [SerializeField] private float extraPadding = 60;
        [SerializeField] private float collapseSpeed = 10;

        private int currentContainer = 0;

        public void EnableContainer(int index)
        {
            if (currentContainer == index)
            {
                currentContainer = -1;
                return;
            }

            // Picking the open index again closes everything. A negative index clamps to 0, and an
            // index at or above the count clamps to the count, which matches no container.
            currentContainer = Mathf.Clamp(index, 0, containers.Length);
        }

        private void OnEnable()
        {
            UpdateCollapseState(false);
        }

        private void Update()
        {
            UpdateCollapseState();
        }

        private void UpdateCollapseState(bool animated = true)
        {
            // Example: an 800-unit panel with three 60-unit headers and 60 padding gives 800 - 180
            // - 60 = 560 for the open container.
            var containerHeight =
                (transform as RectTransform).rect.height -
                headers.Sum(h => h.RectTransform.rect.height) -
                extraPadding;

            for (int i = 0; i < containers.Length; i++)
            {
                var targetHeight = i == currentContainer ? containerHeight : 0;
                headers[i].SetOpen(i == currentContainer);
                if (animated)
                {
                    containers[i].sizeDelta = Vector2.Lerp(
                        containers[i].sizeDelta,
                        new Vector2(containers[i].sizeDelta.x, targetHeight),
                        Time.deltaTime * collapseSpeed);
                }
                else
                {
                    containers[i].sizeDelta = new Vector2(containers[i].sizeDelta.x, targetHeight);
                }
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
    }
}
