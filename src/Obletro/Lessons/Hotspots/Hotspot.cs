/*
 * Data for one interactive hotspot: a visual, a time window from TimeStart to TimeEnd, a position,
 * rotation and scale, and a list of actions. Scale defaults to 1, and the Action list starts empty
 * rather than null.
 */
using System;
using System.Collections.Generic;
using Obletro.Lessons.Actions;

namespace Obletro.Lessons.Hotspots
{
    public class Hotspot
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public IHotspotVisual Visual { get; set; }
        public float TimeStart { get; set; }
        public float TimeEnd { get; set; }
        public bool TriggerAutomatic { get; set; }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public float Rotation { get; set; }
        public float Scale { get; set; } = 1;
        public List<IHotspotAction> Action { get; set; } = new List<IHotspotAction>();
    }
}
