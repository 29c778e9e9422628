/*
 * Adds a camera-parented quad at twice the camera's half-extents, which covers the whole view. It
 * starts black and fades to transparent over TIMEFADE seconds, then destroys its own object.
 */
using UnityEngine;

/// <summary>
/// Затемнение экрана перед уровнем
/// </summary>
public static class FadeInOut
{
    public const float TIMEFADE = 0.5f;

    public static void FadeOutMain()
    {
        GameObject go = new GameObject("FadeInOut");
        go.transform.parent = Main.CamTransform;
        go.transform.localPosition = new Vector3(0, 0, 0.3f);

        Sprite spr = go.AddComponent<Sprite>();
        spr.Size = Main.CamSizeOnScene * 2;
        spr.MatCreate("Unlit/UnlitAlphaColored");
        spr.AnimColorAdd(0, new Color(0, 0, 0, 0), TIMEFADE, Color.black).OnEnded += a => Object.Destroy(go);
    }
}
