/*
 * Infection overlay that fades its "base" sprite by TimerCurr / TimerInit, counts down only while
 * no ParentInfluence drives it, and deinits at zero. Press always returns true, so a press on an
 * infected cup is reported as handled and nothing happens here.
 */
using UnityEngine;




public class InfluenceInfected : Influence
{
	Sprite _sprBase = null;




	public InfluenceInfected() : base() {}




	void UpdateSprites()
	{
		float blendCefficient = Mathf.Clamp01(TimerCurr / TimerInit);
		
		if (_sprBase != null) _sprBase.Mats[0].SetFloat("_Blend", blendCefficient);
	}	




	public override void Init()
	{
		base.Init();
	}
	
	public override void Deinit()
	{
		base.Deinit();
	}

	public override bool Press()
	{
		return true;
	}




	protected override void Awake() 
	{
		base.Awake();
		
		_sprBase = Tr.FindChild("base").GetComponent<Sprite>();
	}
	
	protected override void Start() 
	{
		base.Start();
		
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
			
			return;
		}
	}
}
