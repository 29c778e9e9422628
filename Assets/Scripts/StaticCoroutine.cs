/*
 * Lets code that has no MonoBehaviour run coroutines. The first call creates a GameObject carrying
 * one shared instance, and Perform runs the routine as a nested coroutine, then invokes the
 * optional callback once it finishes.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Запуск корутин из классов, которые не MonoBehaviour
/// </summary>
public class StaticCoroutine : MonoBehaviour
{
    private static StaticCoroutine _instance;

    public static void DoCoroutine(IEnumerator routine)
    {
        DoCoroutine(routine, null);
    }

    public static void DoCoroutine(IEnumerator routine, Action onComplete)
    {
        // A destroyed host compares equal to null, so a new one is created on demand.
        if (_instance == null)
            _instance = new GameObject("StaticCoroutine").AddComponent<StaticCoroutine>();
        _instance.StartCoroutine(_instance.Perform(routine, onComplete));
    }

    IEnumerator Perform(IEnumerator routine, Action onComplete)
    {
        yield return StartCoroutine(routine);
        if (onComplete != null)
            onComplete();
    }
}
