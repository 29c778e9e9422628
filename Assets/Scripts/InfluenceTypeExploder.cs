/*
 * Timed influence that, on press, removes every other cup in its column whose type is CupType,
 * then removes itself; when its timer expires, it removes only itself. Update fills the gauge from
 * TimerCurr / TimerInit and calls Deinit at the end, which removes the cup only if the effect was
 * active.
 */
using UnityEngine;




public class InfluenceTypeExploder : Influence
{
	public CupTypes CupType;
	Gauge _gauge = null;




	public override void Init()
	{
		base.Init();
	}
	
	public override void Deinit()
	{
		if (Inited) CheckBomb();
		
		base.Deinit();
	}

	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start() 
	{
		base.Start();
		
		
        _gauge = CupInfluenced.GetComponentInChildren<Gauge>();
		if (_gauge != null) _gauge.Value = TimerCurr / TimerInit;
	}

	protected override void Update() 
	{
		if (!Inited) return;
		
		//---
		
		TimerCurr += Time.deltaTime;

		if (_gauge != null) _gauge.Value = TimerCurr / TimerInit;
		
		//---
		
		if (TimerCurr >= TimerInit)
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
		if (CupInfluenced != null &&  CupInfluenced.Col != null)
		{
			CheckBomb(true);
			
			return true;
		}
		
		return base.Press();
	}




	void CheckBomb(bool wasTap = false)
	{
		{
			if (wasTap)
			{
				// Each matching cup is removed by its own RemoveCups call with reason BombTap.
				for (int i = 0; i < CupInfluenced.Col.Count; i++)
				{
					Cup cup = CupInfluenced.Col.CupsInCollumn[i];

					if (cup != CupInfluenced)
						if (cup.CupOpt.CupType == CupType)
							CupInfluenced.Col.RemoveCups(i, i, 0, Collumn.ColumnRebuildReasons.BombTap);
				}
			}
		}


		// This cup's own removal is tagged Press or Timer, depending on what triggered it.
		int cupind = CupInfluenced.Col.CupsInCollumn.IndexOf(CupInfluenced);
		CupInfluenced.Col.RemoveCups(cupind, cupind, 0, wasTap ? Collumn.ColumnRebuildReasons.Press : Collumn.ColumnRebuildReasons.Timer);
	}
}
