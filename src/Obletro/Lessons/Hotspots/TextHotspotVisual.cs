/*
 * Hotspot visual tagged Text, holding the text to show.
 */
namespace Obletro.Lessons.Hotspots
{
    public class TextHotspotVisual : IHotspotVisual
    {
        public HotspotVisualType VisualType => HotspotVisualType.Text;
        public string Text { get; set; }
    }
}
