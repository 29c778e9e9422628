using UnityEngine;

/// <summary>
/// Стаканчик-SOS
/// </summary>
public class CupSOS : Cup
{
    /// <summary>
    /// Empty Start and Update overrides keep the base Cup versions from running.
    /// </summary>
    protected override void Start() { }
    protected override void Update() { }
}
