// Stand-in for UnityEngine.ParticleEmitter and GUITexture (Unity 4 legacy): emit nothing.
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		public bool emit { get; set; }

		public void Emit()
		{
		}

		public void ClearParticles()
		{
		}
	}

	public sealed class GUITexture : Behaviour
	{
	}
}
