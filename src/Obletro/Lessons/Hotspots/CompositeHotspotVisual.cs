/*
 * Hotspot visual tagged Composite that groups other visuals in a list, and those may be composites
 * themselves.
 */
using System.Collections.Generic;

namespace Obletro.Lessons.Hotspots
{
    public class CompositeHotspotVisual : IHotspotVisual
    {
        public HotspotVisualType VisualType => HotspotVisualType.Composite;
        public List<IHotspotVisual> HotspotVisuals { get; set; }
    }
}
