/*
 * Bomb influence whose gauge fills over TimerInit seconds. When the timer runs out, or when the
 * bomb is pressed, it clears a span of cups in its column around itself. CheckBombChain widens the
 * span by following other bombs within reach in each direction, so chained bombs clear together.
 * Deinit explodes only if the bomb was active; the base class then destroys the object.
 */
using UnityEngine;




public class InfluenceBomb : Influence
{
	Gauge _gauge = null;




	public override void Init()
	{
		base.Init();
	}
	
	public override void Deinit()
	{
		// The Inited check keeps an effect that never started from exploding.
		if (Inited) CheckBomb(InfluenceApplyfier.RADIUSTIMER);

		base.Deinit();
	}

	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start() 
	{
		base.Start();

		if (CupInfluenced != null)
			_gauge = CupInfluenced.GetComponentInChildren<Gauge>();

		if (_gauge != null) 
			_gauge.Value = TimerCurr / TimerInit;
	}

	protected override void Update() 
	{
		if (!Inited) return;

		//---

		TimerCurr += Time.deltaTime;

		if (_gauge != null) 
			_gauge.Value = TimerCurr / TimerInit;
		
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
			CheckBomb(InfluenceApplyfier.RADIUSPRESS);

			return true;
		}

		return base.Press();
	}



	/// <summary>
	/// Walks from index i in the direction of r's sign, looking at most |r| cups away (clipped to
	/// the column), farthest cup first. At the first special cup found, a bomb restarts the search
	/// from that cup, and any other special cup moves the end r further. The blast radius is later
	/// added to the returned index. Example: radius 2 at index 5, a bomb at 7 and nothing special
	/// at 8 or 9: the call returns 7, and CheckBomb's upper end is 7 + 2 = 9.
	/// </summary>
	int CheckBombChain(int i, int r)
	{
		int radiuscurr;

		if (r > 0)
		{
			radiuscurr = r;
			if (radiuscurr > CupInfluenced.Col.CupsInCollumn.Count - 1 - i) radiuscurr = CupInfluenced.Col.Count - 1 - i;
			for (int ii = radiuscurr; ii > 0; ii--)
			{
				bool isSpecial = (i + ii > 0 && i + ii < CupInfluenced.Col.CupsInCollumn.Count) ? CupInfluenced.Col.CupsInCollumn[i + ii].CupOpt.IsSpecial : false;

				if (isSpecial)
				{
					if (CupInfluenced.Col.CupsInCollumn[i + ii].CupOpt.CupType == CupTypes.Bomb)
						i = CheckBombChain(i + ii, r); 
					else 
						i += r;

					return i;
				}	
			}
		}
		else
		{
			radiuscurr = r;
			if (radiuscurr < 1 - i) radiuscurr = 1 - i;	
			for (int ii = radiuscurr; ii < 0; ii++)
			{
				bool isSpecial = (i + ii > 0 && i + ii < CupInfluenced.Col.CupsInCollumn.Count) ? CupInfluenced.Col.CupsInCollumn[i + ii].CupOpt.IsSpecial : false;

				if (isSpecial)
				{
					if (CupInfluenced.Col.CupsInCollumn[i + ii].CupOpt.CupType == CupTypes.Bomb)
						i = CheckBombChain(i + ii, r);
					else 
						i += r;

					return i;
				}	
			}
		}

		//---

		return i;
	}

	/// <summary>
	/// Index 0 is never seen as special and never cleared, because indMin is raised to 1. Every cup
	/// in the span gets DoWork, then all of them are removed in one RemoveCups call tagged Press or
	/// Timer by radius.
	/// </summary>
	void CheckBomb(int radius)
	{
		int ind = CupInfluenced.Col.CupsInCollumn.IndexOf(CupInfluenced);

		int indMin = CheckBombChain(ind, -radius) - radius;
		int indMax = CheckBombChain(ind, +radius) + radius;
	
		if (indMin <= 0) indMin = 1;
		if (indMax >= CupInfluenced.Col.CupsInCollumn.Count) indMax = CupInfluenced.Col.CupsInCollumn.Count - 1;

		for (int i = indMin; i <= indMax; i++)
		{
			CupInfluenced.Col.CupsInCollumn[i].DoWork();
		}
		
		CupInfluenced.Col.RemoveCups(indMin, indMax, 0, radius == InfluenceApplyfier.RADIUSPRESS ? Collumn.ColumnRebuildReasons.Press : Collumn.ColumnRebuildReasons.Timer);
	}
}
