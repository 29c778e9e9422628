/*
 * Resolves assets for a world with a fallback. LoadResource tries the world's Path plus the name,
 * and if nothing loads or no world is given, it tries the same name under worlds/_generic/.
 * UpdateResources fills the static background, sound and material fields from the current world at
 * call time. Those fields keep their assets until UpdateResources is called again after the
 * current world changes.
 */
using UnityEngine;

/// <summary>
/// Ресурсы текущего мира: сначала из папки мира, потом из worlds/_generic/
/// </summary>
public static class ResourceManager
{
    public const string GENERICPATH = "worlds/_generic/";

    public static GameObject PrefabBG;

    public static AudioClip AudioOST;
    public static AudioClip AudioMenu;
    public static AudioClip AudioCupBrk;
    public static AudioClip AudioCupFly;
    public static AudioClip AudioCupHit;

    public static Material MatCoinBase;
    public static Material MatCoinExpl;
    public static Material MatCoinFxOL;

    /// <summary>
    /// Indexed by the integer value of a CupTypes member. Count is 30, so each array has slots 0 to
    /// 29, including values that no member names.
    /// </summary>
    public static Material[] MatCupsBase = new Material[(int)CupTypes.Count];
    public static Material[] MatCupsExpl = new Material[(int)CupTypes.Count];
    public static Material[] MatCupsFxOL = new Material[(int)CupTypes.Count];
    public static Material[] MatCupsHand = new Material[(int)CupTypes.Count];

    public static T LoadResource<T>(string name) where T : Object
    {
        return LoadResource<T>(name, Levels.WorldCurrent);
    }

    public static T LoadResource<T>(string name, Levels.World world) where T : Object
    {
        // A world-specific asset wins; the generic path is only tried when the world's lookup
        // returns null.
        T res = world != null ? Resources.Load<T>(world.Path + name) : null;
        if (res == null)
            res = Resources.Load<T>(GENERICPATH + name);
        return res;
    }

    public static void UpdateResources()
    {
        PrefabBG = LoadResource<GameObject>("Background");

        AudioOST = LoadResource<AudioClip>("Sounds/ost");
        AudioMenu = LoadResource<AudioClip>("Sounds/menu");
        AudioCupBrk = LoadResource<AudioClip>("Sounds/cupBreak");
        AudioCupFly = LoadResource<AudioClip>("Sounds/cupFly");
        AudioCupHit = LoadResource<AudioClip>("Sounds/cupHit");

        MatCoinBase = LoadResource<Material>("Materials/coinBase");
        MatCoinExpl = LoadResource<Material>("Materials/coinExpl");
        MatCoinFxOL = LoadResource<Material>("Materials/coinFxOL");

        for (int i = 0; i < (int)CupTypes.Count; i++)
        {
            // Names use the integer value as a suffix, so Bomb (8) loads Materials/cupBase8 and
            // Pig (17) loads Materials/cupBase17. Slots with no world or generic asset stay null.
            MatCupsBase[i] = LoadResource<Material>("Materials/cupBase" + i);
            MatCupsExpl[i] = LoadResource<Material>("Materials/cupExpl" + i);
            MatCupsFxOL[i] = LoadResource<Material>("Materials/cupFxOL" + i);
            MatCupsHand[i] = LoadResource<Material>("Materials/cupHand" + i);
        }
    }
}
