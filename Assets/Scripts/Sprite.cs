/*
 * Keeps a quad's own material copies with one colour per material in clrs. Each frame it applies
 * rotation, sprite-sheet frame animations and queued colour fades. Init builds everything lazily
 * on first use, from Awake or from any accessor that needs it, and copies the renderer's shared
 * materials so later edits change only the copies. Frame animations step mainTextureOffset through
 * the grid implied by mainTextureScale. Colour animations queue per material index, only the first
 * entry for an index runs, and each finished animation fires OnEnded. Materials held in slots are
 * destroyed when replaced, trimmed or cleared and in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Textured quad with its own materials, frame animations and colour animations</summary>
public class Sprite : MonoBehaviour
{
	#region nested types

	public enum AnimModes
	{
		Single,
		Cicle,
		JumpToFrame
	}

	/// <summary>Frame animation: steps mainTextureOffset of one material over its sheet</summary>
	public class Anim
	{
		/// <summary>Elapsed time</summary>
		public float Time;
		/// <summary>Duration (for Cicle: one loop)</summary>
		public float Value;

		public event Action<Anim> OnEnded;

		internal int MatIndex;
		internal AnimModes Mode;
		internal int Cols;
		internal int Rows;
		internal int First;
		internal int Count;

		internal void End()
		{
			if (OnEnded != null)
				OnEnded(this);
		}
	}

	/// <summary>Colour animation of one material; the ones on the same material run one after another</summary>
	public class AnimColor
	{
		public event Action<AnimColor> OnEnded;

		internal int Index;
		internal Color From;
		internal Color To;
		internal bool HasFrom;
		internal bool Begun;
		internal float Time;
		internal float Value;

		internal void End()
		{
			if (OnEnded != null)
				OnEnded(this);
		}
	}

	#endregion

	#region private fields

	const string DefaultShader = "Unlit/UnlitAlphaColored";

	private GameObject _go;
	private Transform _trn;
	private Renderer _rndr;
	private bool _inited;
	/// <summary>
	/// Parallel to clrs: slot i of each belongs to the same material, and the two are resized
	/// together.
	/// </summary>
	private Material[] _mats = new Material[0];
	[SerializeField] private Vector2 _size = Vector2.one;
	private Vector3 _scl = Vector3.one;
	private float _rotationSpeed;
	private List<Anim> _anims = new List<Anim>();
	private List<AnimColor> _animColors = new List<AnimColor>();

	#endregion

	#region public fields and properties

	/// <summary>One colour per material, pushed by MatColorUpdate</summary>
	public Color[] clrs = new Color[0];

	public GameObject Go
	{
		get { Init(); return _go; }
	}

	public Transform Trn
	{
		get { Init(); return _trn; }
	}

	public Renderer Rndr
	{
		get { Init(); return _rndr; }
	}

	public Material[] Mats
	{
		get { Init(); return _mats; }
	}

	/// <summary>Extent of the quad in local units</summary>
	public Vector2 Size
	{
		get { return _size; }
		set { _size = value; }
	}

	public Vector3 Scl
	{
		get { Init(); return _scl; }
		set { Init(); _scl = value; }
	}

	/// <summary>Degrees per second about z</summary>
	public float RotationSpeed
	{
		get { return _rotationSpeed; }
		set { _rotationSpeed = value; }
	}

	public List<Anim> Anims
	{
		get { Init(); return _anims; }
	}

	#endregion

	#region materials

	public void MatCreate(string shaderName, int index = 0)
	{
		MatPut(index, new Material(Shader.Find(shaderName)), false);
	}

	public void MatInstantiate(Material m, int index = 0)
	{
		MatPut(index, new Material(m), true);
	}

	public void MatSetAmount(int n)
	{
		Init();
		// Trimming destroys the material copies that fall past n before the array shrinks.
		for (int i = n; i < _mats.Length; i++)
			if (_mats[i] != null)
				Destroy(_mats[i]);

		int old = _mats.Length;
		Array.Resize(ref _mats, n);
		Array.Resize(ref clrs, n);

		for (int i = 0; i < n; i++)
		{
			// Array.Resize fills new colours with transparent black, so new slots are set to white
			// first. Going from 1 to 3 keeps slot 0 and adds two white default-shader materials.
			if (i >= old)
				clrs[i] = Color.white;
			if (_mats[i] == null)
			{
				_mats[i] = new Material(Shader.Find(DefaultShader));
				_mats[i].color = clrs[i];
			}
		}
		// Assigning the whole array is what makes the renderer pick up added, removed or replaced
		// slots.
		_rndr.sharedMaterials = _mats;
	}

	public void MatClearAll()
	{
		Init();
		foreach (Material m in _mats)
			if (m != null)
				Destroy(m);

		_mats = new Material[0];
		clrs = new Color[0];
		_rndr.sharedMaterials = _mats;
	}

	public void MatColorUpdate(int index)
	{
		if (index < _mats.Length && index < clrs.Length && _mats[index] != null)
			_mats[index].color = clrs[index];
	}

	public void MatColorUpdate()
	{
		for (int i = 0; i < _mats.Length; i++)
			MatColorUpdate(i);
	}

	/// <summary>
	/// Grows the slots to index+1 when needed and destroys the material it replaces. An
	/// instantiated material keeps its own colour and writes it into clrs; a created one takes the
	/// slot's current colour instead.
	/// </summary>
	void MatPut(int index, Material mat, bool takeColor)
	{
		Init();
		if (index >= _mats.Length)
			MatSetAmount(index + 1);

		if (_mats[index] != null)
			Destroy(_mats[index]);
		_mats[index] = mat;

		if (takeColor)
			clrs[index] = mat.color;
		else
			mat.color = clrs[index];

		_rndr.sharedMaterials = _mats;
	}

	#endregion

	#region animations

	/// <summary>Frame animation of material matIndex. JumpToFrame: rowOrFrame = frame. Single: time = duration.
	/// Cicle: time = frames per second. From row rowOrFrame (&lt; 0: the whole sheet), column startCol, frameCount frames (0: to the end)</summary>
	public Anim AnimAdd(int matIndex, AnimModes mode, float time, int rowOrFrame = -1, int startCol = 0, int frameCount = 0)
	{
		Init();
		Anim anim = new Anim();
		anim.MatIndex = matIndex;
		anim.Mode = mode;

		// The sheet grid comes from the material's texture scale, so a scale of 0.25 means 4
		// columns. With no material in the slot, the grid is 1×1.
		Vector2 sheet = matIndex < _mats.Length && _mats[matIndex] != null ? _mats[matIndex].mainTextureScale : Vector2.one;
		anim.Cols = Cells(sheet.x);
		anim.Rows = Cells(sheet.y);

		if (mode == AnimModes.JumpToFrame)
		{
			anim.First = Mathf.Max(0, rowOrFrame);
			anim.Count = 1;
		}
		else
		{
			if (rowOrFrame < 0)
			{
				rowOrFrame = 0;
				startCol = 0;
			}
			// Cells count row by row: on a 4×4 sheet, row 1 at column 2 is cell 6, and with
			// frameCount 0 the animation runs the remaining 16−6 = 10 frames.
			anim.First = rowOrFrame * anim.Cols + startCol;
			anim.Count = frameCount > 0 ? frameCount : Mathf.Max(1, anim.Cols * anim.Rows - anim.First);
		}

		if (mode == AnimModes.Single)
			anim.Value = time;
		else if (mode == AnimModes.Cicle)
			anim.Value = time > 0 ? anim.Count / time : 0;

		ShowFrame(anim, 0);
		_anims.Add(anim);
		return anim;
	}

	public AnimColor AnimColorAdd(int i, Color target, float time, bool clear = false)
	{
		return ColorAdd(i, target, time, false, target, clear);
	}

	public AnimColor AnimColorAdd(int i, Color target, float time, Color start, bool clear = false)
	{
		return ColorAdd(i, target, time, true, start, clear);
	}

	AnimColor ColorAdd(int i, Color target, float time, bool hasFrom, Color from, bool clear)
	{
		Init();
		if (clear)
			_animColors.RemoveAll(a => a.Index == i);

		AnimColor anim = new AnimColor();
		anim.Index = i;
		anim.To = target;
		anim.Value = time;
		anim.HasFrom = hasFrom;
		anim.From = from;

		_animColors.Add(anim);
		// Starts immediately only when nothing else is queued for this material; otherwise it
		// waits its turn in UpdateAnimColors.
		if (HeadOf(i) == anim)
			Begin(anim);
		return anim;
	}

	AnimColor HeadOf(int i)
	{
		return _animColors.Find(a => a.Index == i);
	}

	void Begin(AnimColor anim)
	{
		anim.Begun = true;
		if (anim.HasFrom)
			SetColor(anim.Index, anim.From);
		else
			anim.From = anim.Index < clrs.Length ? clrs[anim.Index] : Color.white;
	}

	void SetColor(int i, Color clr)
	{
		if (i >= clrs.Length)
			return;
		clrs[i] = clr;
		MatColorUpdate(i);
	}

	static int Cells(float scale)
	{
		// Uses the absolute scale because a negative scale only flips the sheet. A zero scale is
		// treated as one cell.
		return scale == 0 ? 1 : Mathf.Max(1, Mathf.RoundToInt(1 / Mathf.Abs(scale)));
	}

	static int FrameAt(Anim anim)
	{
		// Maps elapsed time onto frames and caps at the last frame: Value 1 s, 4 frames and 0.6 s
		// elapsed gives frame 2.
		return anim.Value > 0 ? Mathf.Min(anim.Count - 1, (int)(anim.Time / anim.Value * anim.Count)) : 0;
	}

	void ShowFrame(Anim anim, int frame)
	{
		if (anim.MatIndex >= _mats.Length || _mats[anim.MatIndex] == null)
			return;

		Material mat = _mats[anim.MatIndex];
		Vector2 scale = mat.mainTextureScale;
		int cell = anim.First + frame;
		int col = cell % anim.Cols;
		// The modulo wraps cells past the last row back onto the sheet.
		int row = (cell / anim.Cols) % anim.Rows;
		float w = 1f / anim.Cols;
		float h = 1f / anim.Rows;

		// Rows count from the top of the texture, and a flipped axis is shifted by one cell. On a
		// 4×4 sheet, cell 6 (column 2, row 1) gives offset (0.5, 0.5).
		mat.mainTextureOffset = new Vector2((col + (scale.x < 0 ? 1 : 0)) * w, 1 - (row + (scale.y < 0 ? 0 : 1)) * h);
	}

	void UpdateAnims(float dt)
	{
		// Iterates a snapshot because OnEnded handlers may add or remove animations. The Contains
		// check skips any removed during this pass.
		foreach (Anim anim in _anims.ToArray())
		{
			if (!_anims.Contains(anim))
				continue;

			anim.Time += dt;
			if (anim.Mode == AnimModes.Cicle)
			{
				// Repeat wraps time within one loop, so a Cicle animation never ends or fires
				// OnEnded.
				if (anim.Value > 0)
					anim.Time = Mathf.Repeat(anim.Time, anim.Value);
				ShowFrame(anim, FrameAt(anim));
			}
			else if (anim.Time >= anim.Value)
			{
				ShowFrame(anim, anim.Count - 1);
				// Removed before End so a handler can add a new animation without it being
				// dropped.
				_anims.Remove(anim);
				anim.End();
			}
			else
			{
				ShowFrame(anim, FrameAt(anim));
			}
		}
	}

	void UpdateAnimColors(float dt)
	{
		foreach (AnimColor anim in _animColors.ToArray())
		{
			// Only the first animation per material advances; later entries for the same index
			// wait until it is removed.
			if (HeadOf(anim.Index) != anim)
				continue;

			if (!anim.Begun)
			{
				// Beginning takes its own frame, capturing the start colour, and time starts
				// counting on the next frame.
				Begin(anim);
				continue;
			}

			anim.Time += dt;
			if (anim.Time < anim.Value)
			{
				SetColor(anim.Index, Color.Lerp(anim.From, anim.To, anim.Time / anim.Value));
				continue;
			}

			// Removed before the final colour and End, so a handler sees the next queued animation
			// as the head.
			_animColors.Remove(anim);
			SetColor(anim.Index, anim.To);
			anim.End();
		}
	}

	#endregion

	#region unity messages

	void Awake()
	{
		Init();
	}

	/// <summary>Builds the sprite once: in Awake, or earlier when used before its Awake</summary>
	void Init()
	{
		if (_inited)
			return;
		// Set before any work because MatSetAmount below calls Init again, and the recursive call
		// must return at once.
		_inited = true;

		_go = gameObject;
		_trn = transform;
		_scl = _trn.localScale;
		_anims = new List<Anim>();
		_animColors = new List<AnimColor>();

		// Adds the mesh components when missing, so a Sprite can be added to an empty GameObject
		// as FadeInOut does.
		if (GetComponent<MeshFilter>() == null)
			_go.AddComponent<MeshFilter>();
		_rndr = GetComponent<MeshRenderer>();
		if (_rndr == null)
			_rndr = _go.AddComponent<MeshRenderer>();

		// own copies of what the renderer carries; a renderer without materials gets one blank slot
		Material[] shared = _rndr.sharedMaterials;
		_mats = new Material[shared.Length];
		clrs = new Color[shared.Length];
		for (int i = 0; i < shared.Length; i++)
		{
			clrs[i] = Color.white;
			if (shared[i] != null)
			{
				_mats[i] = new Material(shared[i]);
				clrs[i] = _mats[i].color;
			}
		}
		MatSetAmount(Mathf.Max(1, shared.Length));
	}

	protected virtual void Update()
	{
		float dt = Time.deltaTime;

		// Rotation is scaled by the frame time, so RotationSpeed 90 turns a quarter-circle per
		// second.
		if (_rotationSpeed != 0)
			_trn.Rotate(new Vector3(0, 0, _rotationSpeed * dt));

		UpdateAnims(dt);
		UpdateAnimColors(dt);
	}

	void OnDestroy()
	{
		// Destroys the material copies this sprite made, since they are not freed with the
		// GameObject.
		foreach (Material m in _mats)
			if (m != null)
				Destroy(m);
	}

	#endregion

	/// <summary>Destroys the materials and the object</summary>
	public void Dispose()
	{
		Init();
		// Clears materials before destroying the object so the copies go at once rather than
		// waiting for OnDestroy.
		MatClearAll();
		Destroy(_go);
	}
}
