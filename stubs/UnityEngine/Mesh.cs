// Stand-in for UnityEngine.Mesh, MeshFilter and CombineInstance (Unity 4): no geometry.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Mesh()
		{
		}

		public void CombineMeshes(CombineInstance[] combine)
		{
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh _mesh;

		/// <summary>
		/// This returns the same object as sharedMesh, whereas Unity's mesh getter gives a
		/// per-instance duplicate of the shared mesh.
		/// </summary>
		public Mesh mesh
		{
			get { return _mesh; }
			set { _mesh = value; }
		}

		public Mesh sharedMesh
		{
			get { return _mesh; }
			set { _mesh = value; }
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}
}
