/*
 * Keeps the views of a slide's hotspots in step with a playback time. UpdateHotspots destroys the
 * views whose time window has ended and creates views for hotspots whose window has begun,
 * tracking them by hotspot id. Setup switches slides and clears all views. Each view is built from
 * the prefab for its visual type and given the hotspot's action state and transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obletro.Lessons.Hotspots;
using Obletro.Lessons.Slides;
using UnityEngine;

namespace Obletro.HotspotVisualization
{
    public class HotspotViewContainer : MonoBehaviour
    {
        /// <summary>
        /// Holds one entry per hotspot inside its time window; keying by id stops the same hotspot
        /// from being created twice.
        /// </summary>
        private readonly Dictionary<Guid, ViewAndHotspot> createdHotspotViews = new Dictionary<Guid, ViewAndHotspot>();
        [SerializeField] private TextHotspotView textHotspotPrefab;
        [SerializeField] private ImageHotspotView ImageHotspotView;
        private Slide slide;

        public void Setup(Slide slide)
        {
            this.slide = slide;
            ClearHotspots();
        }

        public void UpdateHotspots(float time)
        {
            if (slide == null)
            {
                // Nothing is shown until Setup has supplied a slide.
                return;
            }

            // Remove hotspots if time for them is over
            foreach (ViewAndHotspot viewAndHotspot in createdHotspotViews.Values.ToArray())
            {
                if (!HotspotShouldBeVisible(time, viewAndHotspot.Hotspot))
                {
                    // A visual type without a view is kept with a null view, so it is not created again.
                    if (viewAndHotspot.View)
                        Destroy(viewAndHotspot.View.gameObject);
                    createdHotspotViews.Remove(viewAndHotspot.Hotspot.Id);
                }
            }

            // Create hotspots if time matches
            foreach (Hotspot hotspot in slide.Hotspots)
            {
                // A hotspot whose window ends and later begins again, for example after seeking
                // back, gets a fresh view.
                if (HotspotIsVisible(hotspot.Id) == false && HotspotShouldBeVisible(time, hotspot))
                {
                    AbstractHotspotView newView = CreateHotspot(hotspot);
                    createdHotspotViews[hotspot.Id] = new ViewAndHotspot(newView, hotspot);
                }
            }
        }

        public void ClearHotspots()
        {
            foreach (ViewAndHotspot hotspotAndView in createdHotspotViews.Values)
            {
                if (hotspotAndView.View)
                    Destroy(hotspotAndView.View.gameObject);
            }

            createdHotspotViews.Clear();
        }

        /// <summary>
        /// The window is [TimeStart, TimeEnd), and a TimeEnd at or below zero means it never ends.
        /// Example: start 2 and end 5 show at 2 and 4.9 but not at 5; start 2 and end 0 show from 2
        /// onward.
        /// </summary>
        private bool HotspotShouldBeVisible(float time, Hotspot hotspot)
        {
            if (time >= hotspot.TimeStart && (hotspot.TimeEnd <= 0 || time < hotspot.TimeEnd))
            {
                return true;
            }

            return false;
        }

        private bool HotspotIsVisible(Guid id) => createdHotspotViews.ContainsKey(id);

        private AbstractHotspotView CreateHotspot(Hotspot hotspot)
        {
            AbstractHotspotView hotspotView = null;
            // Each visual type needs its own prefab field and a Setup call on its view type.
            switch (hotspot.Visual.VisualType)
            {
                case HotspotVisualType.Text:
                {
                    var hotspotGameObject = Instantiate(textHotspotPrefab, transform);
                    hotspotGameObject.Setup(hotspot.Visual as TextHotspotVisual);
                    hotspotView = hotspotGameObject;
                    break;
                }
                case HotspotVisualType.Image:
                {
                    var hotspotGameObject = Instantiate(ImageHotspotView, transform);
                    hotspotGameObject.Setup(hotspot.Visual as ImageHotspotVisual);
                    hotspotView = hotspotGameObject;
                    break;
                }
                default:
                    Debug.LogError($"HotspotVisualType {hotspot.Visual.VisualType} is missing");
                    return null;
            }

            // Hotspots that fire automatically are styled as non-interactive even when they carry
            // actions.
            bool hasAction = hotspot.Action.Any() && hotspot.TriggerAutomatic == false;
            hotspotView.SetAction(hasAction);
            // The transform is applied after instantiating as a child of this container, since
            // positioning works relative to the parent.
            hotspotView.SetTransform(new Vector2(hotspot.PositionX, hotspot.PositionY), hotspot.Rotation, hotspot.Scale);

            return hotspotView;
        }

        private struct ViewAndHotspot
        {
            public AbstractHotspotView View { get; private set; }
            public Hotspot Hotspot { get; private set; }

            public ViewAndHotspot(AbstractHotspotView view, Hotspot hotspot)
            {
                Hotspot = hotspot;
                View = view;
            }
        }
    }
}
