/*
 * Builds a two-column statistics table out of TextMesh objects and fills it with lifetime game
 * counters each time the page is shown. Awake creates one caption mesh and one value mesh for each
 * entry of _strsCapt, so that array fixes the row count. Rebuild writes values into _strsVals in
 * the same row order and copies them into the value meshes. OnShow refreshes the values, switches
 * the menu mode and opens a timed analytics event that OnHide closes.
 */
using System.Globalization;
using UnityEngine;

/// <summary>Объект, описывающий страницу для просмотра статистики</summary>
public class StatisticShow: GUIScreenPage
{
    #region public fields

    /// <summary>Шрифты, используемые для отображения текста</summary>
    public Font FontLine, FontTitle;
    /// <summary>Материалы, используемые для отображения текста</summary>
    public Material MatLine, MatTitle;
    /// <summary>Размер шрифта для основных заголовков</summary>
    public float CharSizeTitle = 0.2f;
    /// <summary>Размер шрифта для строк</summary>
    public float CharSizeLine = 0.15f;
    /// <summary>Плотность отображения строк</summary>
    public float LineDensity = 0.25f;
    /// <summary>Смещение самого центра таблицы</summary>
    public Vector3 CenterOffset = Vector3.zero;

    #endregion

    #region private fields

    /// <summary>Кол-во отображаемых статистических объектов</summary>
    int _count;

    /// <summary>Строки, соответствующие заголовкам строк</summary>
    readonly string[] _strsCapt = new string[]
    {
        ";Overall Statistics:",
        "Cups destroyed:",
        "Cups throwed left:",
        "Cups throwed right:",
        "Total time:",
        "Played rounds:",
        "Plated quick games:",
        "Collected coins:",
        "Levels done:",
        "Top highscore:",
        "Longest playtime:",
        string.Empty,

        ";How rounds were finished:",
        "Standard cups:",
        "Bomb cups:",
        "Special cups:",
        "Lost levels:"
    };

    /// <summary>Объекты, реализующие надписи титров</summary>
    TextMesh[] _txtsCapt;
    /// <summary>Объекты, реализующие надписи значений</summary>
    TextMesh[] _txtsVals;
    /// <summary>Строки, соответствующие значениям, что видны игроку</summary>
    string[] _strsVals;

    #endregion

    #region public methods

    protected override void Awake()
    {
        base.Awake();
        // The caption array decides how many rows exist. An entry starting with ';' becomes a
        // centred section title, and an empty entry is a spacer row whose caption mesh keeps
        // default styling.
        _count = _strsCapt.Length;
        _txtsCapt = new TextMesh[_count];
        _txtsVals = new TextMesh[_count];
        _strsVals = new string[_count];

        // Row i sits at y = -(i * LineDensity) before CenterOffset is added; with the default
        // 0.25, row 4 lands at y = -1.0.
        for (int i = 0; i < _count; i++)
        {
            GameObject goCapt = new GameObject("StatLineCapt " + i);
            _txtsCapt[i] = goCapt.AddComponent<TextMesh>();
            goCapt.transform.parent = Tr;
            _txtsCapt[i].text = _strsCapt[i];

            if (_strsCapt[i].Length > 0)
            {
                // The leading ';' only marks a title and is cut from the displayed text below.
                if (_strsCapt[i][0] == ';')
                {
                    _txtsCapt[i].anchor = TextAnchor.MiddleCenter;
                    _txtsCapt[i].font = FontTitle;
                    _txtsCapt[i].text = _txtsCapt[i].text.Remove(0, 1);
                    // Falls back to the title font's own material when MatTitle is null.
                    _txtsCapt[i].renderer.material = MatTitle ?? FontTitle.material;
                    _txtsCapt[i].characterSize = CharSizeTitle;
                    // Subtracting CenterOffset.x and then adding CenterOffset cancels the x shift,
                    // so titles stay centred at x = 0 while y and z still take the offset.
                    goCapt.transform.localPosition = new Vector3(-CenterOffset.x, -(i * LineDensity), 0.6f) + CenterOffset;
                }
                else
                {
                    // Captions are right-anchored at x = -0.1 and values left-anchored at x = 0.1,
                    // which leaves a 0.2 gap down the middle of the table.
                    _txtsCapt[i].anchor = TextAnchor.MiddleRight;
                    _txtsCapt[i].font = FontLine;
                    _txtsCapt[i].renderer.material = MatLine ?? FontLine.material;
                    _txtsCapt[i].characterSize = CharSizeLine;
                    goCapt.transform.localPosition = new Vector3(-0.1f, -(i * LineDensity), 0.6f) + CenterOffset;
                }
            }


            // A value mesh is made for every row, including titles and spacers, so _txtsVals lines
            // up index for index with _strsCapt.
            GameObject goVal = new GameObject("StatLineVal " + i);
            _txtsVals[i] = goVal.AddComponent<TextMesh>();
            goVal.transform.parent = Tr;
            goVal.transform.localPosition = new Vector3(0.1f, -(i * LineDensity), 0.7f) + CenterOffset;
            _txtsVals[i].anchor = TextAnchor.MiddleLeft;
            _txtsVals[i].font = FontLine;
            _txtsVals[i].renderer.material = MatLine ?? FontLine.material;
            _txtsVals[i].characterSize = CharSizeLine;
        }
    }

    /// <summary>
    /// Reads every counter from Config on each call and needs the meshes that Awake created.
    /// </summary>
    void Rebuild()
    {
        // Only multilevel worlds that hold levels count. A level is done when its best score is
        // above zero and it isn't quick, and the total adds each such world's story level count,
        // giving for example "7 / 20".
        int total = 0; int done = 0;
        foreach (Levels.World w in Levels.Worlds)
        {
            if (w.IsMultilevel && w.LevelsInWorld.Count > 0)
            {
                foreach (Levels.Level l in w.LevelsInWorld)
                {
                    if (l.ScoreBest > 0 &&
                        !l.IsQuick) done++;
                }

                total += w.TotalStoryLevelsInWorld;
            }
        }

        // Values follow the exact order of _strsCapt. Adding, removing or reordering a caption
        // needs the same change here, or values shift rows or the index runs past the array.
        int i = 0;
        // Section title row, which has no value.
        _strsVals[i++] = string.Empty;
        _strsVals[i++] = Config.StatTotalCupsDestroed.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = Config.StatTotalCupsThrowedLeft.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = Config.StatTotalCupsThrowedRight.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = HelpMethods.FormatTimeFromSeconds(Config.StatTotalTime, 2);
        // Played rounds sums normal, bomb and special endings; quick games and losses are not
        // included.
        _strsVals[i++] = (Config.StatTotalEndsNorm + Config.StatTotalEndsBomb + Config.StatTotalEndsSpec).ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = Config.StatTotalEndsQuick.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = Config.GameCoinCount.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = done + " / " + total;
        _strsVals[i++] = Config.StatTopHighscore.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = HelpMethods.FormatTimeFromSeconds(Config.StatTopTimeLevel, 2);
        // The spacer row and the second section title get no value.
        _strsVals[i++] = string.Empty;
        _strsVals[i++] = string.Empty;
        _strsVals[i++] = Config.StatTotalEndsNorm.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = Config.StatTotalEndsBomb.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = Config.StatTotalEndsSpec.ToString(CultureInfo.InvariantCulture);
        _strsVals[i++] = Config.StatTotalEndsLoses.ToString(CultureInfo.InvariantCulture);

        for (int j = 0; j < _count; j++)
        {
            _txtsVals[j].text = _strsVals[j];
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Refreshing on every show picks up counters changed since the last visit.
        Rebuild();

        Main.MenuMode = Main.MenuModes.MenuStatistic;

        // Opens a timed event that OnHide ends, so the logged duration covers the time the page is
        // visible.
        FlurryUIManagerSkyCups.LogEvent("OpenedStatistics", true);
    }

    protected override void OnHide()
    {
        base.OnHide();
        FlurryUIManagerSkyCups.EndTimedEvent("OpenedStatistics");
    }

    #endregion

}
