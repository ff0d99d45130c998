using Obletro.Lessons.Hotspots;

namespace Obletro.Lessons.Actions
{
    /// <summary>
    /// What a hotspot does when triggered; Type tells the concrete class when a lesson is loaded.
    /// </summary>
    public interface IHotspotAction
    {
        HotspotActionType Type { get; }
    }
}
