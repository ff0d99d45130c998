/*
 * One lesson slide: a name, a Guid id, its 360 background media and a hotspot list that starts
 * empty.
 */
using System;
using System.Collections.Generic;
using Obletro.Lessons.Hotspots;

namespace Obletro.Lessons.Slides
{
    public class Slide
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public Media360 Background { get; set; }
        public List<Hotspot> Hotspots { get; set; } = new List<Hotspot>();
    }
}
