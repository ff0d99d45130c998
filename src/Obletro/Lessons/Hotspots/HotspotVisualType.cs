namespace Obletro.Lessons.Hotspots
{
    /// <summary>
    /// Kind of a hotspot visual; saved as its number in the visual's "VisualType" field.
    /// </summary>
    public enum HotspotVisualType
    {
        Image,
        Text,
        Composite
    }
}
