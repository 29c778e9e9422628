/*
 * A collectible coin that flies out from a spawn point along a curve, fades over the level's key
 * lifetime and is collected by tapping. CreateCoin spawns it. Awake adds the sprite and button and
 * raises CreateEvent, Start builds the curve in camera space, and Update drives the flight, the
 * occasional shimmer, the fade and expiry. A press plays an explosion animation that shrinks the
 * coin and then calls Delete, which raises DeleteEvent and destroys the object.
 */
using System;
using UnityEngine;

/// <summary>Объект, реализующий логику монетки</summary>
public class Coin : MonoBehaviour
{

    #region public events

    /// <summary>
    /// These events are static, so they fire for every coin, with the coin itself passed as sender.
    /// </summary>
    public delegate void CoinEventHandler(Coin sender);
    public static event CoinEventHandler CreateEvent;
    public static event CoinEventHandler PressEvent;
    public static event CoinEventHandler DeleteEvent;

    #endregion

    #region private fields

    private Sprite _spr;
    private GameObject _go;
    private Transform _tr;
    private QuadBez _spl;
    private Button _btn;
    private float _time;
    private bool _pressed;
    private Vector3 _initPos = Vector3.zero;

    #endregion

    #region public properties

    public Transform Tr
    {
        get { return _tr; }
    }

    public GameObject Go
    {
        get { return _go; }
    }

    #endregion

    #region public methods

    public static void CreateCoin(Vector3 initialPosition)
    {
        GameObject go = new GameObject("Coin");
        Coin coin = go.AddComponent<Coin>();
        // AddComponent runs Awake at once but Start only later, so _initPos is set in time for
        // Start to read it.
        coin._initPos = initialPosition;
    }

    public void Delete()
    {
        Tutorial.CupDel(_tr, "Coin");
        if (DeleteEvent != null) DeleteEvent(this);
        Destroy(_go);
    }

    internal void InitiateFx()
    {
        // Keeps the current colour, including its fading alpha, across the material swap. The base
        // material is restored the same way when the 0.5 animation ends.
        Color oldClr = _spr.clrs[0];
        _spr.MatClearAll();
        _spr.MatInstantiate(ResourceManager.MatCoinFxOL);
        _spr.clrs[0] = oldClr;
        _spr.MatColorUpdate();
        _spr.AnimAdd(0, Sprite.AnimModes.Single, 0.5f).OnEnded += (anim) =>
            {
                oldClr = _spr.clrs[0];
                _spr.MatClearAll();
                _spr.MatInstantiate(ResourceManager.MatCoinBase);
                _spr.clrs[0] = oldClr;
                _spr.MatColorUpdate();
            };
    }

    #endregion

    #region private methods

    void Awake()
    {
        _go = gameObject;
        _tr = _go.transform;

        _btn = _go.AddComponent<Button>();
        _btn.ExtentMul = new Vector2(2, 2);
        _btn.OnPress += (a) =>
            {
                // Only the first press counts; any later press returns false.
                if (_pressed)
                    return false;

                _pressed = true;
                _spr.MatClearAll();
                _spr.MatInstantiate(ResourceManager.MatCoinExpl);
                // Clearing the animations leaves the explosion as the only one, which Update uses
                // to shrink the coin.
                _spr.Anims.Clear();
                _spr.AnimAdd(0, Sprite.AnimModes.Single, 0.5f).OnEnded += (anim) => Delete();

                Main.SoundPlay(Main.Instance.audioCoinPick);
                Tutorial.CupTap(_tr, "Coin");

                if (PressEvent != null) PressEvent(this);
                return true;
            };

        _spr = _go.AddComponent<Sprite>();
        _spr.Size = new Vector2(1.25f, 1.25f);
        _spr.MatInstantiate(ResourceManager.MatCoinBase);

        Tutorial.NewCup(_tr, "Coin");
        if (CreateEvent != null) CreateEvent(this);
    }

    protected void Start()
    {
        // About 30% of coins curve to the left and the rest to the right.
        float sign = UnityEngine.Random.value < 0.3f ? -0.7f : 0.7f;

        // Curve points are in camera space. The curve starts at the spawn point relative to the
        // camera, bends through a point 0.7 camera widths to the side at height 1 to 2, and ends
        // half that far out at height 2.
        Vector3 p1 = new Vector3(_initPos.x - Main.CamTransform.position.x, _initPos.y - Main.CamTransform.position.y, 0.5f);
        Vector3 p2 = new Vector3(0 + Main.CamSizeOnScene.x * sign, UnityEngine.Random.Range(1f, 2f), 0.5f);
        Vector3 p3 = new Vector3(0 + Main.CamSizeOnScene.x * 0.5f * sign, 2, 0.5f);

        _tr.parent = Main.CamTransform;
        _tr.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-45f, 45f));
        _tr.localPosition = p1;
        _spl = new QuadBez(p1, p2, p3);
    }

    void Update()
    {
        if (_pressed)
        {
            if (_spr.Anims.Count == 1)
            {
                // Shrinks linearly: at time 0.25 of a 0.5 animation the scale is half the sprite
                // size.
                _tr.localScale  = _spr.Size * (1 - _spr.Anims[0].Time / _spr.Anims[0].Value);
            }
        }
        else
        {
            _time += Time.deltaTime;

            // After the first second, and while no animation runs, each frame has roughly a 3%
            // chance to start the shimmer.
            if (_time > 1 && _spr.Anims.Count == 0 && UnityEngine.Random.Range(1f, 100f) < 4f)
            {
                InitiateFx();
            }

            // Alpha falls linearly from 1 to 0 over KeyTtl; with KeyTtl 10, it is 0.5 at 5
            // seconds.
            _spr.clrs[0].a = (Levels.LevelCurrent.KeyTtl - _time) / Levels.LevelCurrent.KeyTtl;
            _spr.MatColorUpdate();

            // The coin follows the curve only during its first second and then stays where it
            // stopped.
            if (_time <= 1)
            {
                _tr.localPosition = _spl.Interp(_time);
            }

            if (LevelBehaviour.Instance.GameState == LevelBehaviour.GameStates.Win)
            {
                // On a won level, remaining coins are collected automatically once 10% of KeyTtl
                // has passed.
                if (_time > Levels.LevelCurrent.KeyTtl * 0.1f)
                    _btn.TryPress();
            }

            // An unpressed coin deletes itself once its lifetime runs out.
            if (_time > Levels.LevelCurrent.KeyTtl)
            {
                Delete();
            }
        }
    }

    void OnDrawGizmos()
    {
        _spl.GizmoDraw(_time);
    }

    #endregion

}
