/*
 * Declares a plain, non-component class whose Init method has an empty body.
 */
using UnityEngine;

public class WindowsStoreSkyCups
{
  public void Init()
  {
  }
}
