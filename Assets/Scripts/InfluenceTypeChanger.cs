/*
 * On press, swaps the influenced cup for a new type chosen by Cup.GetNewCupType, excluding
 * IgnoreTypes and the cup's current type. The action sound plays only if the swap happened.
 */
using UnityEngine;
using System.Collections.Generic;




public class InfluenceTypeChanger : Influence
{
	public List<CupTypes> IgnoreTypes = new List<CupTypes>();
	



	protected override void Awake() 
	{
		base.Awake();
	}
	
	protected override void Start() 
	{
		base.Start();
	}
	
	protected override void Update() 
	{
        base.Update();
	}
	
	public override bool Press()
	{
        bool wasReplaced = false;

        if (CupInfluenced != null)
        {
		    List<CupTypes> ignoretypes = new List<CupTypes>();

		    ignoretypes.AddRange(IgnoreTypes);
		    ignoretypes.Add(CupInfluenced.CupOpt.CupType);

			Levels.CupOption typenew = Cup.GetNewCupType(0, ignoretypes);

			// CupInfluenced is passed by ref, so ChangeCup can point it at the replacement cup.
			wasReplaced = Cup.ChangeCup(ref CupInfluenced, typenew);
        }

        if (wasReplaced)
        {
            PlayAudioAction();

            return true;
        }
		
        return base.Press();
	}
}
