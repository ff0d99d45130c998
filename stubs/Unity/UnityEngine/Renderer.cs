// Stand-in for UnityEngine.Renderer and UnityEngine.MeshRenderer (Unity engine): hold their
// materials; `material` makes a per-renderer copy of the shared material on first use, as in Unity.
// Nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_SharedMaterial;
        [System.NonSerialized] private Material instance;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_SharedMaterial;
            set { m_SharedMaterial = value; instance = null; }
        }

        public Material material
        {
            get
            {
                if (m_SharedMaterial == null) return null;
                if ((object)instance != m_SharedMaterial)
                {
                    instance = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
                    m_SharedMaterial = instance;
                }
                return instance;
            }
            set { m_SharedMaterial = value; instance = value; }
        }

        // World-space box around the MeshFilter's vertices (a point at the position without a mesh).
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                var verts = mesh != null ? mesh.vertices : new Vector3[0];
                if (verts.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(verts[0]), Vector3.zero);
                for (int i = 1; i < verts.Length; i++) b.Encapsulate(transform.TransformPoint(verts[i]));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }
}
