/*
 * Runs the shop where the player browses, buys and equips plates for the character. Start lays out
 * every plate description as a tappable button in 2x2 pages inside the scroller. UpdateShop tints
 * the plates by affordability and ownership, puts check marks on owned ones and refreshes the cash
 * label. Tapping a plate calls UpdatePlate, which moves the highlight, fills the texts and then
 * either equips an owned plate or offers the buy button and price. The buy handler marks the plate
 * owned, pays for it, equips it and reruns UpdateShop so everything reflects the new balance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>Объект, описывающий страницу для выбора игрового объекта</summary>
public class PlateShop : GUIScreenPage
{
    #region constants

    /// <summary>Количество объектов на одной странице</summary>
    const int _objectsPerPage = 4;

    #endregion

    #region private fields

    /// <summary>Объект-скрипт, управляющий специальной текст-панелью, создаёт эффект плавности скроллинга</summary>
    Scroller _scroller;

    /// <summary>Место размещения персонажа</summary>
    CharPlacement _hippo;

    /// <summary>Кнопка покупки</summary>
    Button _btnBuy;

    /// <summary>Плашка, на которую последний раз кликнул пользователь</summary>
    Plate _plateSelected;

    /// <summary>Кнопка, дающая халявные деньги</summary>
    Button _btnGimmie;

    /// <summary>Платы</summary>
    readonly List<Button> _platesBtns = new List<Button>();

    /// <summary>Плотность расположения кнопок</summary>
    readonly Vector3 _platesDensity = new Vector3(1.5f, 0.8f, 0);

    /// <summary>Плашек в линии</summary>
    int _objectsPerLine;

    /// <summary>
    /// Text meshes for the selected plate's name, info and feature line, the coin balance and the
    /// price.
    /// </summary>
    TextMesh _txtCapt;
    TextMesh _txtDesc;
    TextMesh _txtFeat;
    TextMesh _tmCash;
    TextMesh _tmPrice;

    /// <summary>
    /// Check-mark prefab plus the instances made from it, keyed by plate index so that UpdateShop
    /// can destroy them all on the next redraw.
    /// </summary>
    GameObject _sprCheck;
    readonly Dictionary<int, Sprite> _checks = new Dictionary<int, Sprite>();

    /// <summary>
    /// Highlight that UpdatePlate moves under the selected plate; it is found in Start under the
    /// scroller's slider.
    /// </summary>
    Transform _selection;

    #endregion

    #region public methods

    protected override void Awake()
    {
        base.Awake();

        _scroller = GetComponent<Scroller>();

        // Children are looked up by name, so the page must contain objects with exactly these
        // names.
        _tmCash = Tr.FindChild("cash").GetComponent<TextMesh>();
        _hippo = Tr.FindChild("_hippoPlacement").GetComponent<CharPlacement>();

        _btnBuy = Tr.FindChild("BtnBuy").GetComponent<Button>();
        _btnBuy.OnClick += (a) =>
            {
                // The handler doesn't check the balance itself. UpdatePlate shows the buy button
                // only when the price fits the coin count, and that is what limits purchases to
                // affordable plates. The handler returns true only when a purchase happens.
                if (_plateSelected != null)
                {
                    Plates.PlateDescription plate = Plates.PlateDescriptions[_plateSelected.I];

                    if (!plate.Reached)
                    {
                        plate.Reached = true;

                        Config.GameCoinCount -= plate.Price;
                        // Buying also equips the plate on the displayed character straight away.
                        Config.GamePlateCurrent = plate.N;
                        _hippo.Character.Plate.I = Config.GamePlateCurrent;
                        _hippo.Character.Plate.Reinit();

                        // UpdateShop ends in UpdatePlate. That call now sees the plate as reached,
                        // hides the price and the buy button, and the redraw adds the plate's
                        // check mark.
                        UpdateShop();
                        _hippo.Character.Win(3);

                        if (Config.IsInternetReachable)
                        {
                            Dictionary<string, string> par = new Dictionary<string, string>();
                            par.Add("plate", plate.StrName);

                            FlurryUIManagerSkyCups.LogEventWithParams("BuyedPlate", par, false);
                        }

                        return true;
                    }

                    return false;
                }

                return false;
            };

        _txtCapt = Tr.FindChild("txtCapt").GetComponent<TextMesh>();
        _txtDesc = Tr.FindChild("txtDesc").GetComponent<TextMesh>();
        _txtFeat = Tr.FindChild("txtFeat").GetComponent<TextMesh>();
        _tmPrice = Tr.FindChild("price").GetComponent<TextMesh>();

        _btnGimmie = Tr.FindChild("btnGimmie").GetComponent<Button>();
        _btnGimmie.OnClick += (a) =>
            {
                // Adds 10 to 99 coins, since the integer Range excludes 100, and only while the
                // balance is below 1000. Update also triggers this when the C key is released.
                if (Config.GameCoinCount < 1000) Config.GameCoinCount += UnityEngine.Random.Range(10, 100);
                UpdateShop();
                _hippo.Character.Win(3);
                return true;
            };

        _sprCheck = Resources.Load<GameObject>(@"Prefabs/PlateShopHaken");
    }

    protected override void Start()
    {
        base.Start();

        _selection = _scroller.TrSlider.FindChild("Selection");

        // The page count rounds up. With 10 plates at 4 per page this gives 3 pages with 2 plates
        // on the last, and the inner break stops once every plate is placed.
        int count = Mathf.CeilToInt(Plates.PlateDescriptions.Count / (float)_objectsPerPage);
        byte plateIndex = 0;
        // The square root of 4 gives 2 plates per line, so each page is a 2x2 grid.
        _objectsPerLine = (int)Mathf.Sqrt(_objectsPerPage);

        for (int i = 0; i < count; i++)
        {
            Transform tr = new GameObject(i.ToString(CultureInfo.InvariantCulture)).transform;
            _scroller.AddObject(tr);

            for (int j = 0; j < _objectsPerPage; j++)
            {
                if (plateIndex >= Plates.PlateDescriptions.Count) break;
                Transform ins = new GameObject("plate").transform;
                ins.parent = tr;
                // Centres the grid on its page with spacing 1.5 by 0.8. Slot 0 goes to (-0.75,
                // 0.4) and slot 3 to (0.75, -0.4).
                ins.localPosition = new Vector3((j % _objectsPerLine - 0.5f) * _platesDensity.x, ((j / _objectsPerLine) - 0.5f) * (-_platesDensity.y), 0);

                Plate cur = ins.gameObject.AddComponent<Plate>();
                cur.I = plateIndex;
                Sprite spr = ins.gameObject.AddComponent<Sprite>();
                spr.Size = new Vector2(1.4f, 0.7f);

                // The click area matches the sprite size. UserData carries the Plate for
                // btnPlate_OnClick and UpdateShop.
                Button btn = ins.gameObject.AddComponent<Button>();
                btn.ExtentMul = spr.Size;
                btn.AllowBlink = false;
                btn.UserData = cur;
                btn.OnClick += btnPlate_OnClick;

                // Buttons are added in plate-index order, so a list position equals a plate index;
                // the lookup after the loop relies on this.
                _platesBtns.Add(btn);
                SpriteFloater fl = ins.gameObject.AddComponent<SpriteFloater>();
                fl.Radius = 0.1f;
                fl.QuatRadius = 0.05f;
                // The floater starts off, and UpdatePlate enables it only on the selected plate.
                fl.enabled = false;

                cur.Reinit();

                plateIndex++;
            }
        }

        _scroller.Reset();


        // Selection must be set before UpdateShop, because UpdatePlate first disables the previous
        // selection's floater. Config.GamePlateCurrent has to be a valid index into the list.
        _plateSelected = (Plate)_platesBtns[Config.GamePlateCurrent].UserData;
        UpdateShop();

        if (Config.IsInternetReachable)
        {
            // This timed event is ended in OnDestroy.
            FlurryUIManagerSkyCups.LogEvent("OpenedPlateShop", true);
        }
    }

    private bool btnPlate_OnClick(Button sender)
    {
        Plate plate = (Plate)sender.UserData;

        // Taps made while the pages are still scrolling, or on the plate already selected, are
        // ignored and return false.
        if (_scroller.IsNotMoving() && _plateSelected != plate)
        {
            UpdatePlate(plate);
            return true;
        }

        return false;
    }

    void UpdateShop()
    {
        // Check marks are rebuilt from scratch on every call, so ownership changes show up without
        // tracking which marks already exist.
        foreach (var item in _checks)
        {
            Destroy(item.Value.Go);
        }
        _checks.Clear();

        foreach (Button btn in _platesBtns)
        {
            Plate plate = (Plate)btn.UserData;
            Plates.PlateDescription desc = Plates.PlateDescriptions[plate.I];
            Sprite spr = plate.GetComponent<Sprite>(); 

            // Owned or affordable plates are drawn white; the others get a dark tint with 0.8
            // alpha.
            if (desc.Price <= Config.GameCoinCount || desc.Reached) spr.clrs[0] = Color.white;
            else spr.clrs[0] = new Color(0.1f, 0.1f, 0.1f, 0.8f);
            spr.MatColorUpdate();

            if (desc.Reached)
            {
                Sprite sprCheck = ((GameObject)Instantiate(_sprCheck)).GetComponent<Sprite>();
                sprCheck.Trn.parent = plate.transform;
                sprCheck.Trn.localPosition = new Vector3(0.5f, 0.2f, -0.1f);

                _checks.Add(plate.I, sprCheck);
            }
        }

        _tmCash.text = Config.GameCoinCount.ToString(CultureInfo.InvariantCulture);

        if (_plateSelected != null)
        {
            UpdatePlate(_plateSelected);
        }
    }

    void UpdatePlate(Plate plate)
    {
        // Moves the float effect from the previous plate to the new one; when the same plate is
        // passed in, it ends up enabled.
        _plateSelected.GetComponent<SpriteFloater>().enabled = false;

        _plateSelected = plate;
        _plateSelected.GetComponent<SpriteFloater>().enabled = true;

        Plates.PlateDescription desc = Plates.PlateDescriptions[plate.I];
        _txtCapt.text = desc.StrName;
        _txtDesc.text = desc.StrInfo;
        _txtFeat.text = desc.StrFeat;

        // Selecting an owned plate equips it at once, with no buy step.
        if (desc.Reached)
        {
            _tmPrice.gameObject.SetActive(false);
            _btnBuy.gameObject.SetActive(false);

            Config.GamePlateCurrent = plate.I;
            _hippo.Character.Plate.I = Config.GamePlateCurrent;
            _hippo.Character.Plate.Reinit();

            _hippo.Character.Enjoy();
        }
        else
        {
            // The buy button appears only when the price fits the current balance.
            if (desc.Price <= Config.GameCoinCount)
            {
                _btnBuy.gameObject.SetActive(true);
            }
            else
            {
                _btnBuy.gameObject.SetActive(false);
            }

            // A free plate, with price 0, shows no price label.
            if (desc.Price > 0)
            {
                _tmPrice.gameObject.SetActive(true);
                _tmPrice.text = desc.Price.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                _tmPrice.gameObject.SetActive(false);
            }
        }

        // Adds the page's local position to the plate's own offset within the page to place the
        // highlight, with z fixed at 0.4.
        Vector3 pos = plate.transform.localPosition + plate.transform.parent.localPosition;
        pos.z = 0.4f;
        _selection.localPosition = pos;
    }

    protected override void Update()
    {
        base.Update();

        // Pressing C works the same as tapping the free-coins button.
        if (Input.GetKeyUp(KeyCode.C))
        {
            _btnGimmie.TryClick();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Ends the timed event that Start opens.
        FlurryUIManagerSkyCups.EndTimedEvent("OpenedPlateShop");
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Registers this page as the active menu each time it is shown.
        Main.MenuMode = Main.MenuModes.MenuPlateShop;
    }

    #endregion
}
