/*
 * Timed influence that spreads another named influence (InfluenceToApply) to nearby cups in the
 * same column. With ApplyContinously, Update re-applies the effect each frame to cups within
 * RADIUSTIMER, grows their timers, and tracks them in _influencedCups; it drops itself as their
 * ParentInfluence when they leave range or when it ends. When the timer reaches TimerInit, or on
 * Press if ApplyByPress is set, CheckRadius applies the effect once and may remove this cup from
 * the column.
 */
using UnityEngine;
using System.Collections.Generic;




public class InfluenceApplyfier : Influence
{
	public const int RADIUSPRESS = 3;
	public const int RADIUSTIMER = 2;

	public string InfluenceToApply = string.Empty;
	public float InfluenceAppliedTimer = 0;
	
	public bool ApplyByPress = false;
	public bool ApplyAtTimerFinish = true;
	public bool ApplyContinously = false;
	public bool SelfDestroyAtTimerFinish = true;
	public bool SelfApply = true;

	
	Gauge _gauge = null;
	List<Influence> _influencedCups = null; 
	float _continualTimerPeriodToApply = 0;




	public override void Init()
	{
		base.Init();

		// Scales the child's timer growth to this effect's duration: InfluenceAppliedTimer 3 and
		// TimerInit 6 give 0.5, so the child gains 3 seconds over these 6 seconds.
		_continualTimerPeriodToApply = InfluenceAppliedTimer / TimerInit;
	}

	/// <summary>
	/// Clears the parent link only on children that still point at this applier, leaving links to
	/// other appliers intact.
	/// </summary>
	public override void Deinit()
	{
		if (_influencedCups != null)
		{
			foreach (Influence _influence in _influencedCups)
			{
				if (_influence != null)
					_influence.ParentInfluence = _influence.ParentInfluence == this ? null : _influence.ParentInfluence;
			}
		}
		_influencedCups = null;

		base.Deinit();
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

		if (ApplyContinously)
		{
			if (CupInfluenced != null && CupInfluenced.Col != null)
			{
				List<Influence> _influencdCupsCurr = new List<Influence>();

				int ind = CupInfluenced.Col.CupsInCollumn.IndexOf(CupInfluenced);

				int RADIUS = RADIUSTIMER;

				// The window is clamped to the column: with ind 1, radius 2 and 5 cups, it covers
				// indices 0 to 3.
				int indMin = Mathf.Clamp(ind - RADIUS, 0, CupInfluenced.Col.Count - 1);
				int indMax = Mathf.Clamp(ind + RADIUS, 0, CupInfluenced.Col.Count - 1);

				for (int i = indMin; i <= indMax; i++)
				{
					if (i == ind && SelfApply == false) continue;

					_influencdCupsCurr.Add(ApplyInfluenceContinual(CupInfluenced.Col.CupsInCollumn[i], 1));
				}

				// Cups that were in range last frame but not now stop being driven by this
				// applier.
				if (_influencedCups != null)
				{
					foreach (Influence _influence in _influencedCups)
					{
						if (_influence != null)
							if (!_influencdCupsCurr.Contains(_influence))
								if (_influence.ParentInfluence == this)
									_influence.ParentInfluence = null;
					}
				}
				_influencedCups = _influencdCupsCurr;
			}
		}

		//---

		if (TimerCurr >= TimerInit)
		{
			// On finishing, the effect reaches neighbours within RADIUSTIMER when
			// ApplyAtTimerFinish is set; otherwise only this cup (radius 0) is affected, and it is
			// still skipped if SelfApply is false.
			if (ApplyAtTimerFinish)
				CheckRadius(RADIUSTIMER);
			else
				CheckRadius(0);

			Deinit();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (_influencedCups != null)
		{
			foreach (Influence _influence in _influencedCups)
			{
				if (_influence != null)
					_influence.ParentInfluence = _influence.ParentInfluence == this ? null : _influence.ParentInfluence;
			}
		}
	}

	/// <summary>
	/// Returns true when the press was handled; without ApplyByPress or a column it falls back to
	/// the base result, false.
	/// </summary>
	public override bool Press()
	{
		if (ApplyByPress)
		{
			if (CupInfluenced != null && CupInfluenced.Col != null)
			{
				CheckRadius(RADIUSPRESS);

				return true;
			}
		}

		return base.Press();
	}




	/// <summary>
	/// Applies InfluenceToApply once to each cup in the clamped window. Then, when
	/// SelfDestroyAtTimerFinish is set, it does the cup's work and removes it, reporting Press for
	/// RADIUSPRESS and Timer for any other radius.
	/// </summary>
	void CheckRadius(int radius)
	{
		int ind = CupInfluenced.Col.CupsInCollumn.IndexOf(CupInfluenced);

		int indMin = Mathf.Clamp(ind - radius, 0, CupInfluenced.Col.Count - 1);
		int indMax = Mathf.Clamp(ind + radius, 0, CupInfluenced.Col.Count - 1);

		for (int i = indMin; i <= indMax; i++)
		{
			if (i == ind && SelfApply == false) continue;

			ApplyInfluence(CupInfluenced.Col.CupsInCollumn[i]);
		}

		if (SelfDestroyAtTimerFinish)
		{
			CupInfluenced.DoWork();

			CupInfluenced.Col.RemoveCups(ind, ind, 0, radius == RADIUSPRESS ? Collumn.ColumnRebuildReasons.Press : Collumn.ColumnRebuildReasons.Timer);
		}
	}

	void ApplyInfluence(Cup cup)
	{
		// The one-shot apply passes the full duration. Any parent link to this applier is then
		// cleared, so the child runs its own timer.
		Influence _influence = cup.InfluenceEffect(InfluenceToApply, this, InfluenceAppliedTimer);

		if (_influence != null)
			_influence.ParentInfluence = _influence.ParentInfluence == this ? null : _influence.ParentInfluence;
	}
	Influence ApplyInfluenceContinual(Cup cup, float k = 1)
	{
		Influence _influence = cup.InfluenceEffect(InfluenceToApply, this);

		if (_influence != null)
		{
			// Adds deltaTime × _continualTimerPeriodToApply, so the child reaches
			// InfluenceAppliedTimer when this applier reaches TimerInit.
			_influence.TimerCurr += 1f * Time.deltaTime * _continualTimerPeriodToApply;

			// Once full, or when this applier finishes, the child's timer is capped at its full
			// value and the child is released.
			if (_influence.TimerCurr >= InfluenceAppliedTimer || TimerCurr >= TimerInit)
			{
				_influence.TimerCurr = InfluenceAppliedTimer;

				_influence.ParentInfluence = _influence.ParentInfluence == this ? null : _influence.ParentInfluence;
			}
		}

		return _influence;
	}
}
