/*
 * Draws a vertical background from a bottom tile, a middle strip three tiles high and an optional
 * top tile, all sized to the main camera's view height. Start builds the tiles as sprites under
 * this object. FixedUpdate then snaps the middle strip to the camera's height in whole-tile steps
 * and makes an optional first child follow the camera vertically. Shade animates all the tiles
 * darker or back to white.
 */
using UnityEngine;

public class Background: MonoBehaviour
{
    #region public fields

    /// <summary>Текстура для нижнего тайла</summary>
    public Texture TexTileDown;
    /// <summary>Текстура для среднего тайла</summary>
    public Texture TexTileMidd;
    /// <summary>Текстура для верхнеготайла</summary>
    public Texture TexTileUppe;

    /// <summary>Высота фоновой грани</summary>
    public int Height;

    #endregion

    #region private fields

    Sprite sprTileDown, sprTileMidd, sprTileUppe;
    Transform trTileDown, trTileMidd, trTileUppe;

    /// <summary>
    /// Middle strip position: z stays at 0.1 while y is snapped each physics step.
    /// </summary>
    private Vector3 _midPos = new Vector3(0, 0, 0.1f);
    private Vector3 _attachedPos = Vector3.zero;

    /// <summary>
    /// The child found at Awake is taken as the camera holder. Tiles created later in Start are not
    /// picked up.
    /// </summary>
    private Transform _trAttachedCamera; /// <summary>Объект, к которому прикреплятеся основная камера</summary>
    private Transform _tr;
    private Transform _cam;

    private float _tileSize;

    #endregion

    #region application flow methods

    void Awake()
    {
        _tr = transform;

        if (_tr.childCount > 0)
        {
            _trAttachedCamera = _tr.GetChild(0);
        }
    }

    void Start()
    {
        _cam = Camera.main.transform;
        // An orthographic size is half the view height, so one tile equals exactly one screen
        // height.
        _tileSize = Camera.main.orthographicSize * 2;

        trTileDown = new GameObject("bgTileDown").transform;
        trTileDown.parent = _tr;
        trTileDown.localPosition = Vector3.zero;
        sprTileDown = trTileDown.gameObject.AddComponent<Sprite>();
        sprTileDown.Size = new Vector2(_tileSize, _tileSize);
        sprTileDown.MatCreate("Unlit/UnlitBackgroundColored");
        if (TexTileDown != null) sprTileDown.Mats[0].mainTexture = TexTileDown;


        trTileMidd = new GameObject("bgTileMidd").transform;
        trTileMidd.parent = _tr;
        sprTileMidd = trTileMidd.gameObject.AddComponent<Sprite>();
        sprTileMidd.Size = new Vector2(_tileSize, _tileSize * 3);
        sprTileMidd.MatCreate("Unlit/UnlitBackgroundColored");
        if (TexTileMidd != null)
        {
            sprTileMidd.Mats[0].mainTexture = TexTileMidd;
            // The texture repeats three times to match the strip's three-tile height.
            sprTileMidd.Mats[0].mainTextureScale = new Vector2(1, 3);
        }


        // The top tile exists only when its texture is set, which is why Shade checks it for null.
        if (TexTileUppe != null)
        {
            trTileUppe = new GameObject("bgTileUppe").transform;
            trTileUppe.parent = _tr;
            sprTileUppe = trTileUppe.gameObject.AddComponent<Sprite>();
            sprTileUppe.Size = new Vector2(_tileSize, _tileSize);
            sprTileUppe.MatCreate("Unlit/UnlitBackgroundColored");
            if (TexTileUppe != null) sprTileUppe.Mats[0].mainTexture = TexTileUppe;

        }
    }

    void Update()
    {
    }

    void FixedUpdate()
    {
        // Rounds camera y to the nearest tile multiple. With tile size 10 and camera y 23 this
        // gives 20, so the strip jumps one tile at a time.
        _midPos.y = (Mathf.RoundToInt(_cam.position.y / _tileSize)) * _tileSize;
        trTileMidd.localPosition = _midPos;

        if (_trAttachedCamera != null)
        {
            _attachedPos.y = _cam.position.y;
            _trAttachedCamera.localPosition = _attachedPos;
        }
    }
    #endregion

    #region public methods

    /// <summary>
    /// Needs Start to have run, because it uses the tile sprites created there. Passing true fades
    /// the tiles to mid grey, and false fades them back to white.
    /// </summary>
    public void Shade(bool shaded = true)
    {
        Color additive = shaded ? new Color(0.5f, 0.5f, 0.5f) : Color.white;

        sprTileDown.AnimColorAdd(0, additive, 1.5f);
        sprTileMidd.AnimColorAdd(0, additive, 1.5f);
        if (sprTileUppe != null) sprTileUppe.AnimColorAdd(0, additive, 1.5f);
    }

    #endregion
}
