/// <summary>
/// Сторона ручки стаканчика (Cup.HandleSide: 1 - Right, 2 - Left)
/// </summary>
public enum CupHandleSides
{
    /// <summary>
    /// These numbers are what Cup.HandleSide stores, so keep this order.
    /// </summary>
    none,
    right,
    left
}
