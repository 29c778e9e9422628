/*
 * Plate sprite whose texture comes from a shared atlas chosen by its index I. Reinit creates a
 * grayscale-alpha material and asks Plates.GetAtlas for the atlas, passing the index by ref; the
 * possibly updated value is then used as the frame number for the animation jump.
 */
using UnityEngine;




public class Plate : MonoBehaviour 
{
	public byte I;

	Sprite _spr = null;

	Transform _tr = null;
	public Transform Tr {get{ return _tr; }}





	void Awake() 
	{ 
		_tr = transform;
		_spr = GetComponent<Sprite>();
	}
	
	void Start() 
	{ 
	}

	void Update() 
	{ 
		
	}



	
	public void Reinit()
	{
		if (_spr == null) _spr = GetComponent<Sprite>();
		if (_spr != null)
		{
			int i = I;
			
			_spr.MatCreate("Unlit/GrayscaleAlphaColor", 0);
			_spr.Mats[0].mainTexture = Plates.GetAtlas(ref i);
			_spr.Mats[0].mainTextureScale = new Vector2(1.0f / Plates.SizePerAtlasX, 1.0f / Plates.SizePerAtlasY);
			// Offset 1 - 1/SizePerAtlasY puts the first cell in the top row; with 4 rows, that is
			// v 0.75.
			_spr.Mats[0].mainTextureOffset = new Vector2(0, 1.0f - 1.0f / Plates.SizePerAtlasY);
			
			_spr.AnimAdd(0, Sprite.AnimModes.JumpToFrame, 0, i);
		}
	}
}
