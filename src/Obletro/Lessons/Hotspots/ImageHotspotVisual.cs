/*
 * Hotspot visual tagged Image, holding the image reference as a string.
 */
namespace Obletro.Lessons.Hotspots
{
    public class ImageHotspotVisual : IHotspotVisual
    {
        public HotspotVisualType VisualType => HotspotVisualType.Image;
        public string Image { get; set; }
    }
}
