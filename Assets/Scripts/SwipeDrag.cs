/*
 * Tracks one press of mouse button 0 as a touch in world coordinates and reports it through static
 * events: TouchBeginEvent on press, MoveEvent while the button is held and the point moves,
 * TouchEndEvent on release. Every SwipeDrag component shares the single static _touch. Reset ends
 * a touch early with ResetEvent instead of TouchEndEvent. Each new press calls Reset first, so an
 * unfinished touch never carries into the next one.
 */
using UnityEngine;

/// <summary>
/// Касания (мышь) в мировых координатах: начало, движение, конец
/// </summary>
public class SwipeDrag : MonoBehaviour
{
    public class TouchInfo
    {
        public Vector3 PosStart { get; set; }
        public Vector3 PosEnd { get; set; }
        public bool IsSwiped { get; set; }
    }

    public delegate void TouchEventHandler(TouchInfo touchInfo);
    public static event TouchEventHandler TouchBeginEvent, MoveEvent, TouchEndEvent, ResetEvent;

    private static TouchInfo _touch;

    /// <summary>
    /// Завершить текущее касание
    /// </summary>
    public static void Reset()
    {
        TouchInfo touch = _touch;
        _touch = null;

        if (touch != null && ResetEvent != null)
            ResetEvent(touch);
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Reset();

            Vector3 pos = PosOnScene();
            _touch = new TouchInfo { PosStart = pos, PosEnd = pos };
            if (TouchBeginEvent != null)
                TouchBeginEvent(_touch);
        }
        else if (_touch != null && Input.GetMouseButton(0))
        {
            Vector3 pos = PosOnScene();
            // MoveEvent fires only when the point has changed, so a button held still sends no
            // events.
            if (pos != _touch.PosEnd)
            {
                _touch.PosEnd = pos;
                if (MoveEvent != null)
                    MoveEvent(_touch);
            }
        }
        else if (_touch != null)
        {
            TouchInfo touch = _touch;
            _touch = null;

            if (TouchEndEvent != null)
                TouchEndEvent(touch);
        }
    }

    static Vector3 PosOnScene()
    {
        Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        pos.z = 0;
        return pos;
    }
}
