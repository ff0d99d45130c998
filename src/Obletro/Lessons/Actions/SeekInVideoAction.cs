/*
 * Hotspot action whose type is always SeekInVideo, holding a settable Time.
 */
namespace Obletro.Lessons.Actions
{
    public class SeekInVideoAction : IHotspotAction
    {
        public Hotspots.HotspotActionType Type => Hotspots.HotspotActionType.SeekInVideo;

        public float Time { get; set; }
    }
}
