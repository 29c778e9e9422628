/*
 * Keeps a hippo cup character parented at this object's origin. Awake spawns one, and every later
 * re-enable destroys it and spawns a fresh one. With ChangeOnPress and a Button present, pressing
 * calls CupChar.ReplaceHippo with the current character. Static cup events keep Character filled
 * or cleared, and OnDestroy undoes the subscriptions made in Awake.
 */
using UnityEngine;

public class CharPlacement : MonoBehaviour
{
	private bool _firstStart = true;
	private Transform _tr;
	public CupChar Character;
	public bool ChangeOnPress;

	private Button _btn;

	bool Press(Button btn)
	{
		if (Character != null)
		{
			CupChar.ReplaceHippo(Character);
			return true;
		}

		return false;
	}

	void Awake()
	{
		_tr = transform;

		_btn = GetComponent<Button>();
		if(_btn != null && ChangeOnPress)
			_btn.OnPress += Press;

		CupChar.CupCharChanged += OnCharChange;
		Cup.CupDelete += OnCupDelete;

		var cup = Cup.CreateCup(Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Hippo, false), 0);
		var trCup = cup.transform;
		trCup.parent = _tr;
		trCup.localPosition = Vector3.zero;
		Character = trCup.GetComponent<CupChar>();
	}

	void OnCharChange(CupChar cupChar)
	{
		// A new character is adopted only when the slot is empty.
		if(Character == null)
			Character = cupChar;
	}

	void OnCupDelete(Cup cup)
	{
		// Clearing the reference stops OnEnable from destroying a cup that is already gone.
		if (cup == Character)
			Character = null;
	}

	void Start()
	{
		_firstStart = false;
		
	}

    void OnEnable()
    {
        // The first OnEnable runs before Start, right after Awake has spawned a cup, so it is
        // skipped to avoid a duplicate.
        if (_firstStart)
            return;

        if (Character != null)
        {
            Destroy(Character.gameObject);
        }

        var cup = Cup.CreateCup(Levels.CupOption.ReturnCupOptionByCupType(CupTypes.Hippo, false), 0);
        var trCup = cup.transform;
        trCup.parent = _tr;
        trCup.localPosition = Vector3.zero;
        Character = trCup.GetComponent<CupChar>();

		
	}

	void OnDestroy()
	{
		if (_btn != null && ChangeOnPress)
			_btn.OnPress -= Press;

		CupChar.CupCharChanged -= OnCharChange;
		Cup.CupDelete -= OnCupDelete;
	}
}
