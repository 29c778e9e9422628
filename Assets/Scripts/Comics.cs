/*
 * Fades a Sprite component from black to white over 1 s, shows it for 5 s or until a click, then
 * fades it to transparent white and destroys the object. Update acts only in the Show state, which
 * the first fade's end sets.
 */
using UnityEngine;

public class Comics : MonoBehaviour
{
    public Transform Tr;

    private Sprite _spr;

    private float _timer = 5f;

    private States State;

    private void Awake()
    {
        Tr = transform;
    }

    private void Start()
    {
        _spr = GetComponent<Sprite>();
        _spr.clrs[0] = Color.black;
        _spr.MatColorUpdate(0);
        _spr.AnimColorAdd(0, Color.white, 1f, true).OnEnded += delegate
        {
            State = States.Show;
        };
    }

    private void Update()
    {
        switch (State)
        {
            case States.Show:
                _timer -= Time.deltaTime;
                // A click sets the timer to 0 so the fade-out starts this same frame.
                if (Input.GetMouseButtonDown(0))
                {
                    _timer = 0f;
                }
                if (_timer <= 0f)
                {
                    State = States.Hide;
                    _spr.AnimColorAdd(0, HelpMethods.WhiteTrans, 1f, true).OnEnded += delegate
                    {
                        Destroy(gameObject);
                    };
                    return;
                }
                break;
            default:
                return;
        }
    }

    private enum States
    {
        Start,
        Show,
        Hide,
        None
    }
}
