// Stand-in for UnityEngine.Animation and AnimationClip (Unity 4): legacy animation that plays nothing.
namespace UnityEngine
{
	public sealed class Animation : Behaviour
	{
		public AnimationClip clip { get; set; }

		public AnimationClip GetClip(string name)
		{
			return new AnimationClip { Name = name };
		}

		public bool Play()
		{
			return true;
		}

		public bool Play(string animation)
		{
			return true;
		}

		internal override void Blank()
		{
			if (clip is null) clip = new AnimationClip { Name = "default" };
		}
	}

	public sealed class AnimationClip : Object
	{
	}
}
