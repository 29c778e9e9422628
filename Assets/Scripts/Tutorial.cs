using UnityEngine;

/// <summary>
/// Шаг обучения (на префабе мира tut[N]): показывает подсказку у стаканчика Key
/// и ждёт нажатия на него, его удаления или нужного слайда
/// </summary>
public class Tutorial : MonoBehaviour
{
    public enum SlideDirections
    {
        None,
        Left,
        Right
    }

    public string Key = string.Empty;
    public SlideDirections Slide = SlideDirections.None;

    /// <summary>
    /// The step the static calls act on; the most recently awakened step wins.
    /// </summary>
    private static Tutorial _current;

    void Awake()
    {
        _current = this;
        // Slide steps show at once, while tap steps stay hidden until NewCup sees their Key.
        gameObject.SetActive(Slide != SlideDirections.None);
    }

    void OnDestroy()
    {
        // This clears only if the step is still current, so destroying an older step leaves a
        // newer one in place.
        if (_current == this)
            _current = null;
    }

    void Done()
    {
        // Cleared here because Destroy is deferred and OnDestroy runs later.
        _current = null;
        Destroy(gameObject);
    }

    public static void NewCup(Transform t, string key)
    {
        if (_current != null && _current.Key == key)
        {
            _current.transform.position = t.position + Vector3.back;
            _current.gameObject.SetActive(true);
        }
    }

    public static void CupTap(Transform t, string key)
    {
        if (_current != null && _current.Key == key && _current.Slide == SlideDirections.None)
            _current.Done();
    }

    public static void CupDel(Transform t, string key)
    {
        // Deleting the keyed cup finishes a tap step, just as tapping it does.
        CupTap(t, key);
    }

    /// <summary>
    /// false, если обучение ждёт слайда в другую сторону
    /// </summary>
    public static bool WasSlided(Vector3 pos, SlideDirections direction)
    {
        if (_current == null || _current.Slide == SlideDirections.None)
            return true;
        if (_current.Slide != direction)
            return false;

        _current.Done();
        return true;
    }
}
