/*
 * Plays landing clips through the attached AudioSource and drops any request that comes within
 * MININTERVAL (0.05 s) of the last clip played.
 */
using UnityEngine;

/// <summary>
/// Звуки приземления стаканчиков, не чаще одного за MININTERVAL
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioThrowPlayer : MonoBehaviour
{
    private const float MININTERVAL = 0.05f;

    private float _timeLast = float.MinValue;

    public void Play(AudioClip clip)
    {
        if (clip == null || Time.time - _timeLast < MININTERVAL)
            return;

        _timeLast = Time.time;
        audio.PlayOneShot(clip);
    }

    public void Reset()
    {
        // float.MinValue lets the very next clip pass the interval check whatever the current
        // time.
        _timeLast = float.MinValue;
    }
}
