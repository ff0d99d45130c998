// Stand-in for RenderHeads.Media.AVProVideo.UpdateStereoMaterial (AVPro Video plug-in): holds the
// material whose stereo eye it would set each frame.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class UpdateStereoMaterial : MonoBehaviour
    {
        public Material _material;
    }
}
