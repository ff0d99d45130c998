namespace Obletro.Lessons.Hotspots
{
    /// <summary>
    /// What a hotspot shows; VisualType tells the concrete class when a lesson is loaded.
    /// </summary>
    public interface IHotspotVisual
    {
        HotspotVisualType VisualType { get; }
    }
}
