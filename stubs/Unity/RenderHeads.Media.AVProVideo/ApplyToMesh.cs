// Stand-in for RenderHeads.Media.AVProVideo.ApplyToMesh (AVPro Video plug-in): holds the renderer it
// is pointed at; ForceUpdate counts the re-applies (there is no video texture to put on it).
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public class ApplyToMesh : MonoBehaviour
    {
        [SerializeField] private Renderer _mesh;

        public Renderer MeshRenderer { get => _mesh; set => _mesh = value; }
        public int ForceUpdateCount { get; private set; }

        public void ForceUpdate() => ForceUpdateCount++;
    }
}
