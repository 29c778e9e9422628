/*
 * Shows an integer as a row of digit quads, each picking one glyph from a ten-column texture strip
 * by its UV offset. Digits 0 sizes the row to the value, while any other count fixes the row and
 * pads it with zeros. Setters choose between a full rebuild (DestroyDigits then CreateDigits) and
 * UpdateGliphs, which only recomputes glyphs and UVs. The per-digit arrays are sized to _digits
 * and indexed from the ones digit up.
 */
using UnityEngine;
using System.Globalization;

public class LabelDigital : MonoBehaviour {

	public int					Digits					= 0;
	private int						_digits;
	public enum	AlighHorizontal		{Left, Center, Right};
	public AlighHorizontal			Horizontal				= AlighHorizontal.Center;
	public bool						UsePremadeSprites		= false;					
	/// <summary>
	/// Setting -9999 through Value removes the digits instead of showing a number.
	/// </summary>
	public  int						_value					= 256;
	public Material					MatGliph;
	public Material					MatSign;
	public Vector2					GliphScale				= Vector2.one;			//Масштаб глифа
	private Vector2					GliphScaleCorrected;
	public float					HorizontalDensity		= 0.8f;
	public Vector3					offset					= Vector3.zero;
	public enum	Signs				{None, Plus, Minus};
	public Signs					Sign					= Signs.None;
	protected GameObject[]			digitObjects;
	protected Material[]			materals;
	protected Sprite[]				sprites;
	protected int[]					gliphs;
	private float AspectGliphInTexture = 1f;

	//---------------------------------------------------------------------
	// 		Digits
	public int DigitsNew {
		set {
			if (value != Digits) {
				Digits = value;
				// While the object is inactive the new count is only stored, and the next build
				// uses it.
				if (gameObject.activeInHierarchy) ReBuildSprites();
			}
		}
	}

	//---------------------------------------------------------------------
	// 		GliphScaleLocal
	public Vector2 GliphScaleLocal {
		get {
			return GliphScale;
		}
		set {
			if (GliphScale != value) {
				GliphScale = value;
				if (gameObject.activeInHierarchy) ReBuildSprites();
			}
		}
	}

	//---------------------------------------------------------------------
	// 		MatGlyphCurrent
	public Material MatGlyphCurrent {
		get {
			return MatGliph;
		}
		set {
			if (value != null) {
				MatGliph = value;
				// Each digit gets its own material copy so per-digit UV offsets stay apart; a null
				// value is ignored.
				for (int i = 0; i < _digits; i++) {
					Material mat = materals[i];
					Destroy(mat);
					digitObjects[i].renderer.material = (Material)Instantiate(MatGliph);
					materals[i] = digitObjects[i].renderer.material;
				}
			}
		}
	}

	//---------------------------------------------------------------------
	// 		Value
	public int	Value {
		get {
			return _value;
		}
		set {
			// A repeated non-zero value does nothing. In auto mode, going from 99 to 100 changes
			// the length from 2 to 3 and rebuilds, while 12 to 47 only updates glyphs.
			if ((_digits == 0 || _digits != 0 && (value == 0 || _value != value))) {
				_value = value;
				if (_value != -9999) {
					if (Digits == 0) {
						if (_digits != GetLength() || _value == 0) ReBuildSprites();
						else UpdateGliphs();
					}
					else if (_digits == 0 || _value == 0) ReBuildSprites();
					else UpdateGliphs();
				}
				else DestroyDigits();
			}
		}
	}
	
	//---------------------------------------------------------------------
	// 		SValue
	public string SValue {
		get {
			return _value.ToString();
		}
		set {
			// Writes the field without rebuilding; "+5" stores 5 and sets Sign to Plus, and
			// unparsable text stores 0.
			int.TryParse(value, out _value);
			if (value[0] == '+')
				Sign = Signs.Plus;
			else if (value[0] == '-')
				Sign = Signs.Minus;
			else
				Sign = Signs.None;
		}
	}
	
	
	//Awake
	void Awake () {
	}

	void Start () {
		ReBuildSprites();
	}

	//---------------------------------------------------------------------
	//		CreateDigits
	public virtual void CreateDigits()	{
		if (_value == -9999 || !gameObject.activeInHierarchy) return;
		int i;
		_digits = (Digits == 0 ? GetLength() : Digits);
		if (_digits > 0) {
			digitObjects = new GameObject[_digits];
			materals = new Material[_digits];
			sprites = new Sprite[_digits];
			gliphs = new int[_digits];
			// Uses integer division: a 400 by 20 texture gives cells 40 wide and a ratio of 2;
			// otherwise the previous ratio is kept.
			if (MatGliph != null && MatGliph.mainTexture != null && MatGliph.mainTexture.width >= MatGliph.mainTexture.height * 10)
				AspectGliphInTexture = (float)(MatGliph.mainTexture.width / 10) / (float)MatGliph.mainTexture.height;
			GliphScaleCorrected = new Vector2(GliphScale.x * AspectGliphInTexture, GliphScale.y);
			for (i = 0; i < _digits; i ++)	{
				if (UsePremadeSprites) {
					// Premade children must be named "0", "1" and so on, one per digit.
					digitObjects[i] = transform.FindChild(i.ToString(CultureInfo.InvariantCulture)).gameObject;
					digitObjects[i].SetActive(true);
					if (MatGliph != null) {
						materals[i] = (Material)Instantiate(MatGliph);
						digitObjects[i].renderer.sharedMaterial = materals[i];
					}
					else materals[i] = digitObjects[i].renderer.sharedMaterial;
				}
				else {
					digitObjects[i] = new GameObject("Sprite" + i);
					digitObjects[i].transform.parent = transform;
					sprites[i] = digitObjects[i].AddComponent<Sprite>();
					sprites[i].Size = GliphScaleCorrected;
					// The ones digit sits rightmost. With 3 digits, density 0.8 and width 1, Left
					// gives x 1.6, 0.8, 0; Center shifts these by -0.8 to 0.8, 0, -0.8; Right
					// gives 0, -0.8, -1.6.
					switch (Horizontal) {
					case AlighHorizontal.Left:
						sprites[i].Trn.localPosition = new Vector3((_digits - i - 1) * HorizontalDensity * GliphScaleCorrected.x, 0, -0.01f) + offset;
						break;
					case AlighHorizontal.Center:
						sprites[i].Trn.localPosition = new Vector3(((_digits - i - 1) * HorizontalDensity - (_digits - 1) * HorizontalDensity * 0.5f) * GliphScaleCorrected.x, 0, -0.01f) + offset;
						break;
					case AlighHorizontal.Right:
						sprites[i].Trn.localPosition = new Vector3(-i * HorizontalDensity * GliphScaleCorrected.x, 0, -0.01f) + offset;
						break;
					}
					// The highest index, the leftmost slot that GetLength counted for the sign,
					// gets the sign material.
					if (Sign != Signs.None && i == _digits - 1) {
						if (MatSign != null) sprites[i].MatInstantiate(MatSign);
					}
					else {
						if (MatGliph != null) sprites[i].MatInstantiate(MatGliph);
					}
					// Null here tells AniSprite to use the sprite's own material.
					materals[i] = null;
				}
			}
			UpdateGliphs();
		}
	}


	//---------------------------------------------------------------------
	//		DestroyDigits
	public void DestroyDigits()
	{
		if (!UsePremadeSprites) {
			if (materals != null) foreach (Material mat in materals) Destroy(mat);
			if (digitObjects != null) foreach (GameObject gm in digitObjects) Destroy(gm);
			if (sprites != null) foreach (Sprite spr in sprites) if (spr != null) spr.Dispose();
			digitObjects = null;
			materals = null;
			sprites = null;
		}
		else {
			// With MatGliph null the premade children keep their shared material, which is not a
			// copy, so it is left alone; the children are hidden, not deleted.
			if (materals != null && MatGliph != null) foreach (Material mat in materals) Destroy(mat);
			if (digitObjects != null) 
				foreach (GameObject gm in digitObjects) 
					if (gm != null) 
						gm.SetActive(false);
		}
			
		_digits = 0;
	}

	protected int	GetLength() {
		return GetLength(_value);
	}
	protected int	GetLength(int value)
	{
		// 256 gives 1 + floor(2.41) = 3, or 4 with a sign; 0 skips the logarithm and gives 1.
		int totalDigits = 1 + (value==0 ? 0 : Mathf.FloorToInt(Mathf.Log10(Mathf.Abs(value)))) + (Sign == Signs.None ? 0 : 1);
		return totalDigits;
	}

	private void ReBuildSprites() {
		DestroyDigits();
		CreateDigits();
	}
	
	void OnDestroy () {
		DestroyDigits();
	}

	void Update () {
	}

	private void UpdateGliphs() {
		int _val = Mathf.Abs(_value);
		// Digits 5 with value 42 fills 2, 4, 0, 0, 0 and shows 00042; a negative value shows the
		// digits of its absolute value.
		gliphs[0] = _val % 10;
		if (_digits>1) {
			_val -= gliphs[0];
			for (int i=1;i<_digits;i++){
				_val /= 10;
				gliphs[i] = _val % 10;
			}
		}
		// Size is (0.1, 1), so digit 7 gets offset (0.7, 0).
		AniSprite(10, 1, 0, 0, 10);
	}

	//	AniSprite
	public void AniSprite(int columnSize, int rowSize, int colFrameStart, int rowFrameStart, int totalFrames) {
		for (int i = 0; i < (Sign == Signs.None ? _digits : _digits - 1); i++) {
			//Columns and Rows of the spritesheet
			int indColumn	= gliphs[i] % columnSize;
			int indRow		= gliphs[i] / columnSize;
			//Size of every frame
			Vector2 size = new Vector2(1.0f / columnSize, 1.0f / rowSize);
			//Find the current frame in UV coordinates
			Vector2 offset = new Vector2((indColumn + colFrameStart) * size.x, 1.0f - size.y - (indRow + rowFrameStart) * size.y);
			//Set the material offset and scale for animating the spritesheet
			if (sprites[i] == null) {
				materals[i].mainTextureOffset = offset;
				materals[i].mainTextureScale = size;
			}
			else {
				sprites[i].Mats[0].mainTextureOffset = offset;
				sprites[i].Mats[0].mainTextureScale = size;
			}
		}
		// The sign texture is split in halves: offset x 0 shows plus and 0.5 shows minus.
		if (Sign != Signs.None) (sprites[_digits - 1] == null ? materals[_digits - 1] : sprites[_digits - 1].Mats[0]).mainTextureOffset = new Vector2(Sign == Signs.Plus ? 0 : 0.5f, 0);
	}

	// 		OnEnable
	void OnEnable() {

	}
	
}
