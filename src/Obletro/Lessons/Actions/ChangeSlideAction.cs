/*
 * Hotspot action data tagged ChangeSlide, holding a target slide Guid and a Time value.
 */
using System;
using Obletro.Lessons.Hotspots;

namespace Obletro.Lessons.Actions
{
    public class ChangeSlideAction : IHotspotAction
    {
        public HotspotActionType Type => HotspotActionType.ChangeSlide;
        public Guid SlideId { get; set; }
        public float Time { get; set; }
    }
}
