/*
 * Base component for a timed effect attached to a Cup. It reparents itself under the cup, stacks
 * along z by the cup's current influence count, and removes itself from the cup's list when
 * destroyed. Init marks it active and plays the start sound only for effects with no parent;
 * Deinit plays the end sound and destroys the object. Subclasses drive TimerCurr in Update and
 * override Press.
 */
using UnityEngine;




public class Influence : MonoBehaviour
{
	public Influence ParentInfluence = null;
	public Cup CupInfluenced = null;

	public float TimerCurr = 0;
	public float TimerInit = 0;

	public AudioClip AudioInit;
	public AudioClip AudioDeinit;
	public AudioClip AudioAction;

	public bool IsInheritable = false;




	GameObject _go = null;
	public GameObject Go {get{ return _go; }}
	
	Transform _tr = null;
	public Transform Tr {get{ return _tr; }}

	protected bool Inited = false;




	protected void PlayAudioInit() 
	{
		if (AudioInit != null)
			Main.SoundPlay(AudioInit, true);
	}
	protected void PlayAudioDeinit() 
	{
		if (AudioDeinit != null)
			Main.SoundPlay(AudioDeinit, true);
	}
	protected void PlayAudioAction() 
	{
		if (AudioAction != null)
			Main.SoundPlay(AudioAction);
	}




	/// <summary>
	/// Inited stays false when no cup is set, so subclass Update methods that check it do nothing.
	/// </summary>
	public virtual void Init()
	{
		if (CupInfluenced == null)
		{
			Debug.LogWarning("Influence.Start : Cup == null");
			return;
		}

		Inited = true;

		if (ParentInfluence == null) 
			PlayAudioInit();
	}

	public virtual void Deinit()
	{
		Inited = false;

		PlayAudioDeinit();

		Destroy(Go);
	}

	protected virtual void Awake() 
	{
		_go = gameObject;
		_tr = transform;
	}

	protected virtual void Start() 
	{
		if (CupInfluenced == null)
		{
			Debug.LogWarning("Influence.Start : Cup == null");
			return;
		}

		_tr.parent = CupInfluenced.Tr;
		// Depth grows with the number of influences on the cup at Start, so stacked effects don't
		// share one z.
		_tr.localPosition = new Vector3(0, 0, Cup.ZINFLUENCES * CupInfluenced.Influences.Count);
		_tr.localScale = CupInfluenced.Tr.localScale;
	}

	protected virtual void Update() 
	{
	}

	protected virtual void OnDestroy() 
	{
		if (CupInfluenced != null) 
			CupInfluenced.InfluenceRemove(this);
	}

	public virtual bool Press() {return false;}
}
