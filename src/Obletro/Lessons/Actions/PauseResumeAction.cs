/*
 * Hotspot action tagged PauseResume, holding one Pause flag alongside its type.
 */
using Obletro.Lessons.Hotspots;

namespace Obletro.Lessons.Actions
{
    public class PauseResumeAction : IHotspotAction
    {
        public bool Pause { get; set; }
        public HotspotActionType Type => HotspotActionType.PauseResume;
    }
}
