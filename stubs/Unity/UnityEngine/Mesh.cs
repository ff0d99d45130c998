// Stand-in for UnityEngine.Mesh and UnityEngine.MeshFilter (Unity engine): vertex data and
// sub-mesh triangle lists (getters return copies, as in Unity); MeshFilter.mesh makes a per-object
// copy of the shared mesh on first use, or a new empty mesh when there is none.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector2[] m_Uv = new Vector2[0];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh() { }

        internal Mesh Copy() => new Mesh
        {
            name = name + " Instance",
            m_Vertices = (Vector3[])m_Vertices.Clone(),
            m_Normals = (Vector3[])m_Normals.Clone(),
            m_Uv = (Vector2[])m_Uv.Clone(),
            subMeshes = subMeshes.Select(t => (int[])t.Clone()).ToList(),
        };

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public int vertexCount => m_Vertices.Length;

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                if (value >= 0 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        // All sub-meshes together; setting it leaves one sub-mesh.
        public int[] triangles
        {
            get => subMeshes.SelectMany(t => t).ToArray();
            // Neither this setter nor SetTriangles checks indices against vertexCount, so indices
            // past the vertex array are stored as given. Unity refuses triangles that refer to
            // vertices that do not exist.
            set { subMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; }
        }

        public int[] GetTriangles(int submesh)
        {
            CheckSubMesh(submesh);
            return (int[])subMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            CheckSubMesh(submesh);
            if (triangles == null || triangles.Length % 3 != 0) throw new ArgumentException("Mesh.SetTriangles: the index count must be a multiple of 3");
            subMeshes[submesh] = (int[])triangles.Clone();
        }

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles?.ToArray(), submesh);

        private void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count) throw new IndexOutOfRangeException("Mesh: sub-mesh index " + submesh + " out of range");
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        [NonSerialized] private Mesh instance;

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; instance = null; } }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null || (object)instance != m_Mesh)
                {
                    instance = m_Mesh == null ? new Mesh() : m_Mesh.Copy();
                    m_Mesh = instance;
                }
                return instance;
            }
            set { m_Mesh = value; instance = value; }
        }
    }
}
