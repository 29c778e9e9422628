/*
 * A store page that skips the base Start and destroys its own object when hidden.
 */
using UnityEngine;

public class Store : GUIScreenPage
{
    protected override void Start()
    {
    }

    protected override void OnHide()
    {
        base.OnHide();
        Destroy(Go);
    }
}
