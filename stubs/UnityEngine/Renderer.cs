// Stand-in for UnityEngine.Renderer and MeshRenderer (Unity 4): hold materials and draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		internal Material[] Mats = new Material[0];

		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return Mats.Length > 0 ? Mats[0] : null; }
			set
			{
				if (Mats.Length == 0) Mats = new Material[1];
				Mats[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])Mats.Clone(); }
			set { Mats = value is null ? new Material[0] : (Material[])value.Clone(); }
		}

		// Instantiates the material for this renderer on first use, as Unity does.
		public Material material
		{
			get { return Mats.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < Mats.Length; i++) Own(i);
				return (Material[])Mats.Clone();
			}
			set { sharedMaterials = value; }
		}

		// World bounds of a unit quad on the transform, scaled by its lossy scale.
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0f));
			}
		}

		Material Own(int i)
		{
			Material m = Mats[i];
			if (m is null || ReferenceEquals(m.Owner, this)) return m;
			Mats[i] = new Material(m) { Name = m.Name + " (Instance)", Owner = this };
			return Mats[i];
		}

		internal override void Blank()
		{
			if (Mats.Length == 0) Mats = new Material[] { new Material(Shader.Find("Diffuse")) { Name = "Default-Material", IsAsset = true } };
		}
	}

	public class MeshRenderer : Renderer
	{
	}
}
