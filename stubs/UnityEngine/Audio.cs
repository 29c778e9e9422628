// Stand-in for UnityEngine.AudioClip and AudioSource (Unity 4): plays nothing, remembers the clip and the last one-shot.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip()
		{
		}
	}

	public sealed class AudioSource : Behaviour
	{
		internal AudioClip LastClip;

		internal bool Playing;

		public float volume { get; set; } = 1f;

		public AudioClip clip { get; set; }

		public void Play()
		{
			Playing = clip != null;
		}

		public void Stop()
		{
			Playing = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
			LastClip = clip;
		}
	}
}
