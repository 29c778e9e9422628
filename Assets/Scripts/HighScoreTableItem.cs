/*
 * One high-score row keeps a name, score and avatar in fields. It pushes them to the child
 * TextMeshes "leftSide" and "rightSide" and the optional "icon" Sprite. Setters update the display
 * immediately once Awake has found the children. Start reapplies the stored values so that values
 * set earlier still appear.
 */
using UnityEngine;

public class HighScoreTableItem : MonoBehaviour
{
	string _userName = "";
	private string _score;

	private Transform _tr;
	TextMesh _labelUserName;
	TextMesh _labelScore;

	Sprite _sprAvatar;
	Texture _texAvatar;

	public string UserName
	{
		get { return _userName; }
		set
		{
			_userName = value;
			
			if (_labelUserName != null)
				_labelUserName.text = value;
		}
	}
	
	public string Score
	{
		get { return _score; }
		set
		{
			_score = value;
			
			if (_labelScore != null)
				_labelScore.text = value;
		}
	}

	public Texture Avatar
	{
		get { return _texAvatar; }
		set
		{
			_texAvatar = value;
			
			if (_sprAvatar != null)
			{
				// Each assignment creates the material again before the texture is set.
				_sprAvatar.MatCreate("Unlit/UnlitAlpha", 0);
				_sprAvatar.Mats[0].mainTexture = _texAvatar;
			}
		}
	}

	void Awake()
	{
		_tr = transform;

		// The children leftSide and rightSide must exist; only icon is treated as optional.
		_labelUserName = _tr.FindChild("leftSide").GetComponent<TextMesh>();
		_labelScore = _tr.FindChild("rightSide").GetComponent<TextMesh>();

		Transform tr = _tr.FindChild("icon");

		if (tr != null)
			_sprAvatar = tr.GetComponent<Sprite>();
	
		
	}

	void Start()
	{
		if (_labelUserName != null)
			_labelUserName.text = _userName;
		
		if (_labelScore != null)
			_labelScore.text = _score;

		// A material is created only if none exists, so an avatar already applied through the
		// setter is kept.
		if (_sprAvatar != null && _sprAvatar.Mats.Length == 0)
		{
			_sprAvatar.MatCreate("Unlit/UnlitAlpha", 0);
			_sprAvatar.Mats[0].mainTexture = _texAvatar;
		}

	}
	
	void Update()
	{
	}
}
