/*
 * Freeze overlay on a cup. The child sprites "base" and "hand" blend by TimerCurr / TimerInit, and
 * the hand copy mirrors the cup's handle side or is destroyed when the cup has none. The timer
 * counts down only while no ParentInfluence drives it, and the effect ends at zero. Pressing a
 * frozen cup removes it from the column with the Freeze reason.
 */
using UnityEngine;




public class InfluenceFreeze : Influence
{
	Sprite _sprBase = null;
	Sprite _sprHand = null;




	public override void Init()
	{
		base.Init();
	}
	
	public override void Deinit()
	{
		base.Deinit();
	}




	void UpdateSprites()
	{
		// Clamp01 keeps the shader blend in 0 to 1 even when the timer passes its limits.
		float blendCefficient = Mathf.Clamp01(TimerCurr / TimerInit);

		if (_sprBase != null) _sprBase.Mats[0].SetFloat("_Blend", blendCefficient);
		if (_sprHand != null) _sprHand.Mats[0].SetFloat("_Blend", blendCefficient);
	}	




	protected override void Awake() 
	{
		base.Awake();

		_sprBase = Tr.FindChild("base").GetComponent<Sprite>();
		_sprHand = Tr.FindChild("hand").GetComponent<Sprite>();
	}

	protected override void Start() 
	{
		base.Start();
		
		if (CupInfluenced != null)
		{
			if (CupInfluenced.SprHand != null)
			{
				if ((CupHandleSides)CupInfluenced.HandleSide != CupHandleSides.none)
				{
					_sprHand.Trn.localPosition = CupInfluenced.SprHand.Trn.localPosition;
					_sprHand.Trn.localScale = CupInfluenced.SprHand.Trn.localScale;
					
					// Right-handled cups use the texture as is; others flip it horizontally with
					// scale -1 and offset 1, so the UVs stay in 0 to 1.
					Vector2 texScale = new Vector2((CupHandleSides)CupInfluenced.HandleSide == CupHandleSides.right ? 1 : -1, 1); 
					_sprHand.Mats[0].SetTextureScale("_MainTex", texScale);
					Vector2 texOffset = (CupHandleSides)CupInfluenced.HandleSide == CupHandleSides.right ? Vector2.zero : Vector2.right;
					_sprHand.Mats[0].SetTextureOffset("_MainTex", texOffset);
				}
				else
					Object.Destroy(_sprHand.Go);
			}
			else
				Object.Destroy(_sprHand.Go);
		}

		UpdateSprites();
	}

	protected override void Update() 
	{
		if (!Inited) return;
		if (CupInfluenced == null || CupInfluenced.Col == null) return;
		//---

		if (ParentInfluence == null)
		{
			TimerCurr -= Time.deltaTime;
		}

		UpdateSprites();

		//---

		if (TimerCurr <= 0)
		{	
			Deinit();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public override bool Press()
	{
		if (CupInfluenced != null && CupInfluenced.Col != null)
		{
			int ind = CupInfluenced.Col.CupsInCollumn.IndexOf(CupInfluenced);
			CupInfluenced.DoWork();
			CupInfluenced.Col.RemoveCups(ind, ind, 0, Collumn.ColumnRebuildReasons.Freeze);

			return true;
		}

		return base.Press();
	}
}
