/*
 * Animates the hippo on a cup. A looping idle plays on the Hippo sprite. Each reaction swaps the
 * sprite's material, plays one single-run animation whose OnEnded handler calls Idle, and plays a
 * clip on the AudioSource. _animNum tags the running animation, with 0 for idle. Enjoy and Puzzed
 * start only from idle, Fear always interrupts, and Win only refuses to restart the same win.
 * Start relies on the parts Awake found.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))]
public class CupHippo: Cup
{
	
	private const float		Fps		= 16;
	
	public Material			MatBase;
	public Material			MatAnims001;
	public Material			MatAnims002;
	public Material			MatAnims003;
	public Material			MatAnims004;
	public Material			MatAnims005;
	

	public AudioClip[]		AudioClipWin				= new AudioClip[3];
	public AudioClip[]		AudioClipEnjoy				= new AudioClip[3];
	public AudioClip[]		AudioClipIdle				= new AudioClip[3];
	public AudioClip[]		AudioClipFear				= new AudioClip[3];
	public AudioClip[]		AudioClipPuzzed				= new AudioClip[3];
	
	private AudioSource		_audio;
	
	//	SprHippo
	private Sprite			_sprHippo;
	public Sprite SprHippo {
		get {
			return _sprHippo;
		}
	}

	//	Plate
	private Plate			_plate;
	public Plate Plate {
		get {
			return _plate;
		}
	}

	public int				IdleMode				= 0;
	
	private Transform		_model;
	/// <summary>
	/// Stays -1 until the first Idle, so that call applies its material; 0 is idle, and other
	/// values tag a reaction.
	/// </summary>
	private int				_animNum				= -1;
	

	protected override void BuildByCupOption() {
	}
	
	protected override void Awake ()
	{
		base.Awake();
	
		// When both the Hippo sprite and a Model child are present, the sprite is hidden; without
		// Model it stays shown.
		_sprHippo = Tr.FindChild("Hippo").GetComponent<Sprite>();
		_model = Tr.FindChild("Model");
		if (_sprHippo != null && _model != null) _sprHippo.gameObject.SetActive(false);

		Sprite sprPlate = Tr.FindChild("Plate").GetComponent<Sprite>();
		_plate =  sprPlate.GetComponent<Plate>();

		_audio = audio;
		_audio.volume = Config.AudioSoundVelocity;
	}

	protected override void Start () {
		base.Start();
		
		_plate.I = Config.GamePlateCurrent;
		_plate.Reinit();
		Idle();
	}

	void OnDestroy () {

	}
		
	public void Idle ()
	{
		// IdleMode 1 loops MatAnims002 and any other value loops MatAnims001. Both branches skip
		// when _animNum is already 0, so a new IdleMode shows only after a reaction ends.
		switch (IdleMode) {
		default: {
			if (MatAnims001 != null && _animNum != 0) {
				_animNum = 0;
				_sprHippo.MatInstantiate(MatAnims001);
				_sprHippo.Anims.Clear();
				_sprHippo.AnimAdd(0, Sprite.AnimModes.Cicle, Fps,  0, 0, 32);
			}	
			break;
		}
		case 1: {
			if (MatAnims002 != null && _animNum != 0) {
				_animNum = 0;
				_sprHippo.MatInstantiate(MatAnims002);
				_sprHippo.Anims.Clear();
				_sprHippo.AnimAdd(0, Sprite.AnimModes.Cicle, Fps,  4, 0, 32);
			}	
			break;
		}
			
		}
	}
	
	public void Enjoy (int mode = 0)
	{
		// Starts only from idle, so no running reaction is cut off; the OnEnded handler calls
		// Idle, which sets _animNum back to 0 and reopens this gate.
		if (MatAnims001 != null && _sprHippo.Rndr != null && _animNum == 0) {
			switch (mode) {
			case 0: {
				_animNum = 1;
				_sprHippo.MatInstantiate(MatAnims001);
				_sprHippo.Anims.Clear();						
				_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1,  4, 0, 16).OnEnded += delegate(Sprite.Anim a) {
					Idle();
				};	
				break;
			}
			case 1: {
				_animNum = 2;
				_sprHippo.MatInstantiate(MatAnims001);
				_sprHippo.Anims.Clear();						
				_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1,  6, 0, 16).OnEnded += delegate(Sprite.Anim a) {
					Idle();
				};	
				break;
			}
			}
			if (AudioClipEnjoy[mode] != null) _audio.PlayOneShot(AudioClipEnjoy[mode]);
		}
	}

	public void Puzzed (bool force = false)
	{
		if (MatAnims002 != null && _animNum == 0) {
			// Random.value lies in 0 to 1, so an unforced call starts about one time in ten.
			if (force || 0.1f > Random.value) {
				_animNum = 5;
				_sprHippo.MatInstantiate(MatAnims002);
				_sprHippo.Anims.Clear();
				_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 0.5f, 3, 0, 8).OnEnded += delegate(Sprite.Anim a) {
					Idle();
				};
				// The int overload excludes 3, so clip 0, 1 or 2 is picked.
				_audio.PlayOneShot(AudioClipPuzzed[Random.Range(0, 3)]);
			}
		}
	}
	
	public void Fear (int mode = 0)
	{
		// There is no idle check, so fear replaces whatever is playing; mode 1 tags 7, mode 2 tags
		// 3, and any other value takes the default tagged 6.
		switch (mode) {
		default: {
			_animNum = 6;
			_sprHippo.MatInstantiate(MatAnims002);
			_sprHippo.Anims.Clear();						
			_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1,  0, 0, 16).OnEnded += delegate(Sprite.Anim a) {
				Idle();
			};	
			break;
		}
		case 1: {
			_animNum = 7;
			_sprHippo.MatInstantiate(MatAnims002);
			_sprHippo.Anims.Clear();						
			_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1,  2, 0, 16).OnEnded += delegate(Sprite.Anim a) {
				Idle();
			};	
			break;
		}
		case 2: {
			_animNum = 3;
			_sprHippo.MatInstantiate(MatAnims002);
			_sprHippo.Anims.Clear();						
			_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1,  4, 0, 16).OnEnded += delegate(Sprite.Anim a) {
				Idle();
			};	
			break;
		}
		}
		_audio.PlayOneShot(AudioClipFear[mode]);
	}
	
	public void Win (int mode = 0)
	{
		// Modes 2 and 3 use MatAnims003 with clips 1 and 2; every other mode, 1 included, plays
		// the MatAnims001 win with clip 0.
		switch (mode) {
		default: {
			if (MatAnims001 != null && _animNum != 10) {
				_animNum = 10;
				_sprHippo.MatInstantiate(MatAnims001);
				_sprHippo.Anims.Clear();						
				_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 1,  6, 0, 16).OnEnded += delegate(Sprite.Anim a) {
					Idle();
				};
				
				if (AudioClipWin[0] != null) _audio.PlayOneShot(AudioClipWin[0]);
			}
			break;
		}
		case 2: {
			if (MatAnims003 != null && _animNum != 11) {
				_animNum = 11;
				_sprHippo.MatInstantiate(MatAnims003);
				_sprHippo.Anims.Clear();						
				_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 2,  4, 0, 32).OnEnded += delegate(Sprite.Anim a) {
					Idle();
				};
				
				if (AudioClipWin[1] != null) _audio.PlayOneShot(AudioClipWin[1]);
			}
			break;
		}
		case 3: {
			if (MatAnims003 != null && _animNum != 12) {
				_animNum = 12;
				_sprHippo.MatInstantiate(MatAnims003);
				_sprHippo.Anims.Clear();						
				_sprHippo.AnimAdd(0, Sprite.AnimModes.Single, 2,  0, 0, 32).OnEnded += delegate(Sprite.Anim a) {
					Idle();
				};
				
				if (AudioClipWin[2] != null) _audio.PlayOneShot(AudioClipWin[2]);
			}				
			break;
		}
		}
	}
		
	/// <summary>
	/// Empty override, so the base Cup fixed-step code does not run for this cup.
	/// </summary>
	protected override void FixedUpdate()
	{
	}
		
}
