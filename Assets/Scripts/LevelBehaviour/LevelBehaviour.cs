/*
 * Runs the session of one level. Create replaces any earlier instance with a new component of the
 * level's behaviour type, and Unity's Awake then calls OnStart. OnStart resets the counters and
 * subscribes to the pause button and to the static Cup and Coin events. It rebuilds the world
 * background and world GUI only when the world has changed, and loads the optional tutorial and
 * comic prefabs by path. While in Play, FixedUpdate cycles the wave timer and advances the level
 * clock. OnWin and OnLost show feedback, then after TIMEBEFORELEVELEND call Clear and raise a
 * static event; Clear undoes the subscriptions only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

public class LevelBehaviour : MonoBehaviour
{
	/// <summary>
	/// Clear sets Destroy, which turns any later Clear call into a no-op.
	/// </summary>
	public enum GameStates
	{
		Play,
		ToWin,
		Win,
		ToLost,
		Lost,
		Pause,
		Destroy
	}

	public delegate void LevelBehaviourEventHandler(LevelBehaviour lvlBehaviour);
	/// <summary>
	/// These events are static, so their subscribers outlive any single instance; each is raised
	/// only after Clear has run, with the finished instance as argument.
	/// </summary>
	public static event LevelBehaviourEventHandler WinEvent, LostEvent, ExitEvent;



	/// <summary>
	/// The delay before OnWin or OnLost clears the level. It is also used as the hold and fade time
	/// of the new-wave label.
	/// </summary>
	private const float TIMEBEFORELEVELEND = 1.5f;

	protected GameObject tutorialSprites;								// Спрайты туториала

	/// <summary>
	/// This field is static and shared across instances. While it is non-null, BtnPause_OnClick
	/// refuses to pause, and Clear destroys it and sets it to null.
	/// </summary>
	protected static Comics Comics;										// Комиксы

	protected GameObject _goIngameWord = null;							// Спрайт надписи по ходу игры

	/// <summary>
	/// This field is static, so the world GUI survives between levels of one world and OnStart
	/// rebuilds it only when Levels.WorldCurrent changes.
	/// </summary>
	protected static Transform trGUIIngameAdd;							// ГУИ в игре
	protected static Transform _goGUILevelTyped;							// Трансфомр для сообщения об избранных уровнях
	protected static Background BgTiled;								// Фоновая замощёная поверхность
	protected Slider gaugeTotalCups;									// Индикатор общего таймера

	protected bool isGameStarted = false;								// Игра началась
	
	/// <summary>
	/// Above zero, this counts down to a wave start; once at or below zero it keeps falling through
	/// the wave until it passes _timeWaveEnd, then resets to Config.CurrentTimerWave. At exactly 0
	/// neither FixedUpdate branch changes it, so it must be set positive for waves to begin.
	/// </summary>
	protected float _timeWave = 0;										// Фактическое оставшееся время до создания новой волны
	/// <summary>
	/// This is drawn between -50 and -30 when a wave starts, so waves last 30 to 50 seconds. For
	/// example, a draw of -40 means the wave runs until _timeWave falls below -40.
	/// </summary>
	private float _timeWaveEnd;											// Время волны, после которого она заканчивается (отрицательное)
	public int CoinCount = 0;

	/// <summary>
	/// Filled by OnCoinCreate and emptied by OnCoinDelete and Clear; Pause hides these coins and
	/// UnPause shows them again.
	/// </summary>
	protected readonly List<Coin> Coins = new List<Coin>();				// Объекты монеток

	/// <summary>
	/// The z depths below place the tutorial, world GUI and comics at fixed layers in front of the
	/// scene.
	/// </summary>
	protected Vector3 POSTUTORIAL = new Vector3(0, 0, -3.5f);
	protected Vector3 PosGuiAdd = new Vector3 (0f, 0f, -4f);
	protected Vector3 POSCOMICS = new Vector3(0, 0, -4.5f);


	/////////////////////// Статические компоненты движка
	private static Transform trGUIPause;								// Пауза

	protected bool IsTutorial = false;
	
	public GameStates GameState;										// Состояния игры
	
	/////////////////////// Прочее
	
	// Экземпляр
	public static LevelBehaviour Instance;
	
	void Awake()
	{
		OnStart();
	}
	
	void Start()
	{
	}

	/// <summary>
	/// Создание и назначение экземпляра
	/// </summary>
	public static void Create(Levels.Level lvl)
	{
		// Destroy takes effect at the end of the frame, while Instance is reassigned below right
		// away.
		if (Instance != null)
			Destroy(Instance.gameObject);
		// This must be set before AddComponent, because AddComponent runs Awake, and so OnStart,
		// immediately, and OnStart reads Levels.LevelCurrent.
		Levels.LevelCurrent = lvl;
		GameObject go = new GameObject("LevelBehaviour");
		Instance = (LevelBehaviour)go.AddComponent (Levels.LevelCurrent.BehaviorType);
	}
	
	/// <summary>
	/// Первоначальные установки
	/// </summary>
	protected virtual void OnStart()
	{
		Levels.LevelCurrent.Update();
		Config.Update();

		CoinCount = 0;
		isGameStarted = false;

		Config.ScoresCurrent = 0;
		Main._scoreCounter.Reset(0);

		Main.trGUIingame.gameObject.SetActive(true);
		
		Main.CamTargetLerpPos = Vector3.back * 5f;
		Main.CamTransform.position = Main.CamTargetLerpPos;

		// Every subscription here is undone in Clear. The events are static, so an instance that
		// is never cleared keeps receiving them.
		Main.BtnPause.OnClick += BtnPause_OnClick;

		Cup.GetOption += OnCupGetOption;
		Cup.UpdateCupLogic += OnCupUpdate;
		Cup.InitiateCup += OnCupInit;
		Cup.PressCup += OnCupPress;
		Cup.WorkCup += OnCupWork;

		Coin.CreateEvent += OnCoinCreate;
		Coin.DeleteEvent += OnCoinDelete;
		Coin.PressEvent += OnCoinPress;

		ResourceManager.UpdateResources();

		// Background and world GUI are rebuilt only on a world change; within the same world the
		// existing background is reactivated and unshaded.
		if (Levels.WorldCurrentLast != Levels.WorldCurrent)
		{
			if (BgTiled != null)
				Destroy(BgTiled.gameObject);
			BgTiled = ((GameObject)Instantiate(ResourceManager.PrefabBG)).GetComponent<Background>();

			if (trGUIIngameAdd != null)
			{
				// The old GUI is removed within this frame rather than at frame end, before its
				// replacement is instantiated from the world's path.
				DestroyImmediate(trGUIIngameAdd.gameObject);
				trGUIIngameAdd = null;
			}
			trGUIIngameAdd = ((GameObject)Instantiate(Resources.Load<GameObject>(Levels.WorldCurrent.Path + "GUI"))).transform;
			trGUIIngameAdd.parent = Main.trGUIingame;
			trGUIIngameAdd.position = PosGuiAdd;

			Main._scoreCounter.renderer.material.mainTexture = ResourceManager.LoadResource<Texture2D>("fontScores");

			Levels.WorldCurrentLast = Levels.WorldCurrent;
		}
		else if (BgTiled != null)
		{
			BgTiled.gameObject.SetActive(true);
			BgTiled.Shade(false);
		}

		// Надпись о победе
		Main.trGUIingame.FindChild("win").gameObject.SetActive(false);

		// Названия для уровней
		Main.trGUIingame.FindChild("txtTitle").GetComponent<TextMesh>().text = Levels.LevelCurrent.Name;
		Main.trGUIingame.FindChild("txtTitleSub").GetComponent<TextMesh>().text = Levels.LevelCurrent.Text;
		Main.trGUIingame.FindChild("txtTitle").gameObject.SetActive(true);
		Main.trGUIingame.FindChild("txtTitleSub").gameObject.SetActive(true);

		// Если квест имеет цупс (и тело есть квест), то создаём индикаторы

		Transform goTimer = trGUIIngameAdd.FindChild("GaugeCupsTotal");

        if (goTimer != null)
		{
			gaugeTotalCups = goTimer.GetComponent<Slider>();
			// Pins the gauge 0.2 units inside the left edge of the camera view.
			goTimer.localPosition = new Vector3 (-Main.CamSizeOnScene.x + 0.2f, 0.5f, 0f);
			gaugeTotalCups.Value = 0;
		}
		else
			gaugeTotalCups = null;
		
		if (gaugeTotalCups != null)
		{
			// The gauge is shown only when the level has a bronze time.
			gaugeTotalCups.gameObject.SetActive(Levels.LevelCurrent.TimeBronze > 0);
			if (Levels.LevelCurrent.TimeBronze > 0)
			{
				// Marks are fractions of the bronze time. For bronze 120, silver 90 and gold 60,
				// mark 3 sits at (120-60)/120 = 0.5, mark 2 at 0.25 and mark 1 at 0.
				gaugeTotalCups.SetMark(3, (float)(Levels.LevelCurrent.TimeBronze - Levels.LevelCurrent.TimeGold) / (float)Levels.LevelCurrent.TimeBronze);
				gaugeTotalCups.SetMark(2, (float)(Levels.LevelCurrent.TimeBronze - Levels.LevelCurrent.TimeSilver) / (float)Levels.LevelCurrent.TimeBronze);
				gaugeTotalCups.SetMark(1, 0);
			}
		}
		
		// Указываем музыку
		Main.TryStartMusic(ResourceManager.AudioOST);

		// Если в этом мире есть туториал, то создаём его
		GameObject goTut = Resources.Load<GameObject>(Levels.WorldCurrent.Path + "tut" + Levels.LevelCurrent.N);
		// The tutorial prefab path is the world path plus "tut" plus the level number; a failed
		// load means the level has no tutorial.
		if (goTut != null)
		{
			tutorialSprites = (GameObject)Instantiate(goTut, POSTUTORIAL, Quaternion.identity);
			IsTutorial = true;
		}
		
		// Если для мира есть комикс, то его нужно создать
		GameObject goComic = Resources.Load<GameObject>(Levels.WorldCurrent.Path + "comics" + Levels.LevelCurrent.N);
		if (goComic != null)
		{
			Comics = ((GameObject)Instantiate(goComic, POSCOMICS, Quaternion.identity)).GetComponent<Comics>();
			// The comic is parented to the camera so it stays in view.
			Comics.Tr.parent = Main.CamTransform;
			Comics.Tr.localPosition = new Vector3(0, 0, 0.5f);
		}

		SwipeDrag.Reset();

		// Флурри
		if (Config.IsInternetReachable)
		{
			// The analytics event is timed and ended in Clear, when the internet is reachable.
			Dictionary<string, string> fParams = new Dictionary<string, string>();
			fParams.Add("world", Levels.WorldCurrent.Name);
			fParams.Add("level", Levels.LevelCurrent.NameInDB);
			fParams.Add("isQuick", Levels.LevelCurrent.IsQuick.ToString());
			FlurryUIManagerSkyCups.LogEventWithParams("StartedLevel", fParams, true);
		}
	}

	/// <summary>
	/// Returns true only when it actually paused; pausing is refused outside Play or while a comic
	/// is shown.
	/// </summary>
	bool BtnPause_OnClick(Button sender)
	{
		if (GameState == GameStates.Play && Comics == null)
		{
			Pause();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Событие при паузе
	/// </summary>
	public virtual void Pause()
	{
		GameState = GameStates.Pause;

		Main.trGUIingame.gameObject.SetActive(false);
		Main.trGUIingame.FindChild("txtTitle").gameObject.SetActive(false);
		Main.trGUIingame.FindChild("txtTitleSub").gameObject.SetActive(false);

		foreach (Coin c in Coins)
			c.Go.SetActive(false);

		GameObject goGUIpause = Resources.Load<GameObject>("Prefabs/GUIPause");
		// A new overlay is instantiated on each pause; the static trGUIPause refers to the latest
		// one, which UnPause and the button handlers destroy.
		trGUIPause = ((GameObject)Instantiate(goGUIpause)).transform;
		trGUIPause.parent = Main.CamTransform;
		trGUIPause.localPosition = Vector3.zero;
		
		trGUIPause.FindChild("coin").GetComponent<TextCounter>().Value = CoinCount;

		// Время
		int timeOnLevel = Mathf.FloorToInt(Config.TimeOnLevel);
		Debug.Log("Paused at time " + timeOnLevel);
		// The clock is split into minutes and seconds, for example 135 seconds shows as 2 and 15.
		trGUIPause.FindChild("TimeMinutes").GetComponent<TextMesh>().text = (timeOnLevel / 60).ToString(CultureInfo.InvariantCulture);
		trGUIPause.FindChild("TimeSeconds").GetComponent<TextMesh>().text = (timeOnLevel % 60).ToString(CultureInfo.InvariantCulture);

		// Название квеста
		trGUIPause.FindChild("txtName").GetComponent<TextMesh>().text = Levels.LevelCurrent.Name;

		// Событие при нажатии на кнопку начать
		trGUIPause.FindChild("btnAgain").GetComponent<Button>().OnClick += delegate(Button a)
		{
			Debug.Log ("btnAgain pressed");
			
			// Clear runs before the level is re-initiated, so the old subscriptions are removed
			// first; quick levels restart as a new random level instead of the same one.
			Clear();
			Destroy(trGUIPause.gameObject);
			Resources.UnloadUnusedAssets();
			
			if (Levels.LevelCurrent.IsQuick)
				Main.InitiateLevelRandom();
			else
				Main.Instance.InitiateLevel(Levels.LevelCurrent);

			return true;
		};

		// Событие при переходе в меню
		trGUIPause.FindChild("btnMenu").GetComponent<Button>().OnClick += delegate(Button a)
		{
			Debug.Log ("btnMenu pressed");
			
			Destroy(trGUIPause.gameObject);
			Resources.UnloadUnusedAssets();
			
			OnExit();
			
			return true;
		};
		
		// Событие при снятии с паузы
		trGUIPause.FindChild("btnResume").GetComponent<Button>().OnClick += delegate(Button a)
		{
			Debug.Log ("btnResume pressed");
			
			UnPause();
			
			return true;
		};
	}
	
	/// <summary>
	/// Событие при снятии с паузы
	/// </summary>
	public virtual void UnPause()
	{
		// This assumes a pause overlay exists. Update and OnWin/OnLost call UnPause only in the
		// Pause state.
		Destroy(trGUIPause.gameObject);
		Resources.UnloadUnusedAssets();
		
		GameState = GameStates.Play;
		
		Main.trGUIingame.gameObject.SetActive(true);
		// The score display was hidden during pause, so it is reset to the stored score.
		Main._scoreCounter.Reset(Config.ScoresCurrent);
		if (Levels.LevelCurrent.TimeBronze == 0 && gaugeTotalCups != null)
			gaugeTotalCups.gameObject.SetActive(false);

		foreach (Coin c in Coins)
			c.Go.SetActive(true);
	}
	
	/// <summary>
	/// Обновление в апдейте
	/// </summary>
	protected virtual void Update()
	{
		// Пауза по нажатию назад
		if (Input.GetKeyDown (KeyCode.Escape))
		{
			// In Play, Escape goes through the pause button rather than calling Pause directly; in
			// Pause it resumes.
			if (GameState == GameStates.Play)
				Main.BtnPause.TryClick();
			else if (GameState == GameStates.Pause)
				UnPause();
		}
	}

	/// <summary>
	/// Обновление в физиксапдейте
	/// </summary>
	protected virtual void FixedUpdate()
	{
		// Wave and clock logic run only in Play, so pause, win and loss freeze them.
		if (GameState == GameStates.Play)
		{
			// Создание новой волны
			if (Config.CurrentTimerWave > 0 && Config.CurrentTimerNewCup > 0)
			{
				if (_timeWave > 0)
				{
					_timeWave -= Time.deltaTime;
					if (_timeWave <= 0)
					{
						_timeWaveEnd = UnityEngine.Random.Range(-50f, -30f);
						// Shading the background marks the wave as running until the negative
						// phase ends.
						BgTiled.Shade(true);

						if (_goIngameWord != null)
							Destroy (_goIngameWord);
						_goIngameWord = new GameObject("Word - NewWave");
						SpriteScaled spr = _goIngameWord.AddComponent<SpriteScaled>();
						spr.Size = new Vector2(0.4f, 0.05f);
						spr.SizeMax = new Vector2(5, 0.625f);
						spr.Timer = 0.5f;
						
						_goIngameWord.transform.parent = Main.CamTransform;
						_goIngameWord.transform.localPosition = new Vector3(0, 0, 0.5f);
						_goIngameWord.AddComponent<SpriteMover>().EndPos = new Vector3(0, 1f, 0.5f);
						_goIngameWord.GetComponent<SpriteMover>().TimeEnd = 2f;

						spr.MatCreate("Unlit/UnlitAlphaColored");
						spr.Mats[0].mainTexture = Resources.Load<Texture>("Textures/words/newwave");
						// The label chain is a 0.5 s first colour step, then the sound, then a
						// hold for TIMEBEFORELEVELEND, then a fade over the same time, then
						// destruction.
						spr.AnimColorAdd(0, Color.white, 0.5f, HelpMethods.WhiteTrans).OnEnded += delegate (Sprite.AnimColor a)
						{
							Main.SoundPlay(Resources.Load<AudioClip>("Sounds/gui/new_wave"));
							
							spr.AnimColorAdd(0, Color.white, TIMEBEFORELEVELEND).OnEnded += delegate (Sprite.AnimColor c)
							{
								spr.AnimColorAdd(0, HelpMethods.WhiteTrans, TIMEBEFORELEVELEND).OnEnded += delegate(Sprite.AnimColor b)
								{
									// The handler reads the field when it runs, so it destroys
									// whatever _goIngameWord refers to at that moment.
									Destroy(_goIngameWord);
								};
							};
						};
					}
				}
				else if (_timeWave < 0)
				{
					_timeWave -= Time.deltaTime;
					if (_timeWave < _timeWaveEnd)
					{
						_timeWave = Config.CurrentTimerWave;
						BgTiled.Shade(false);
					}
				}
			}
			
			// Если первая кружка была поставлена, то начинаем вести отсчёт по таймерам
			if (isGameStarted)
				Config.TimeOnLevel += Time.deltaTime;

			// Если есть время цупса, обновляем индикатор
			if (Levels.LevelCurrent.TimeBronze != 0 && gaugeTotalCups != null)
			{
				// For bronze 120 at 30 seconds elapsed, the gauge value is (120-30)/120 = 0.75,
				// and it falls toward 0 as time passes.
				float cupTimer = (Levels.LevelCurrent.TimeBronze - Config.TimeOnLevel) / Levels.LevelCurrent.TimeBronze;
				gaugeTotalCups.Value = cupTimer;
			}
		}
	}
	
	/// <summary>
	/// Проверка выполнения задания
	/// </summary>
	protected virtual void CheckWin()
	{
	}
	
	/// <summary>
	/// Событие при победе
	/// </summary>
	protected virtual void OnWin()
	{
		// Unpausing first destroys the overlay and restores the in-game GUI before the win banner
		// is shown.
		if (GameState == GameStates.Pause)
			UnPause();

		if (_goIngameWord != null)
		{
			Destroy(_goIngameWord);
			_goIngameWord = null;
		}
		if (BgTiled != null)
			BgTiled.Shade(false);

		// Отображение победы
		if (Levels.LevelCurrent.Name != string.Empty)
		{
			Transform trWin = Main.trGUIingame.FindChild("win");
			trWin.gameObject.SetActive(true);
			trWin.animation.Play("win");
			trWin.GetComponent<TextMesh>().text = Levels.LevelCurrent.Name + "\ncompleted!";
		}
		
		Main.TryStartMusic();
		Main.SoundPlay(Resources.Load<AudioClip>("Sounds/gui/mission_end"));
		
		// Leaving Play stops FixedUpdate's timers and blocks pausing; the coroutine clears the
		// level after the delay.
		GameState = GameStates.Win;
		StartCoroutine(DoWin());
	}

	IEnumerator DoWin()
	{
		yield return new WaitForSeconds(TIMEBEFORELEVELEND);
		// Clear runs before WinEvent, so listeners see a level that is already torn down.
		Clear();

		if (WinEvent != null)
			WinEvent(this);
	}
	
	/// <summary>
	/// Проверка на поражение
	/// </summary>
	protected virtual void CheckLost()
	{
	}
	
	/// <summary>
	/// Событие при поражении
	/// </summary>
	protected virtual void OnLost()
	{
		if (GameState == GameStates.Pause)
			UnPause();

		if (_goIngameWord != null)
		{
			Destroy(_goIngameWord);
			_goIngameWord = null;
		}
		if (BgTiled != null)
			BgTiled.Shade(false);
		// The loss label runs three 0.5 s colour steps and then destroys itself.
		_goIngameWord = new GameObject("Word");
		SpriteScaled spr = _goIngameWord.AddComponent<SpriteScaled>();
		spr.Size = new Vector2(0.4f, 0.1f);
		spr.SizeMax = new Vector2(4, 1);
		spr.Timer = TIMEBEFORELEVELEND;
		
		_goIngameWord.transform.parent = Main.CamTransform;
		_goIngameWord.transform.localPosition = new Vector3(0, 0, 4f);
		spr.MatCreate("Unlit/UnlitAlphaColored");
		spr.Mats[0].mainTexture = Resources.Load<Texture>("Textures/words/youlose");
		spr.AnimColorAdd(0, Color.white, 0.5f, HelpMethods.WhiteTrans).OnEnded += delegate (Sprite.AnimColor a)
		{
			spr.AnimColorAdd(0, Color.white, 0.5f).OnEnded += delegate (Sprite.AnimColor c)
			{
				spr.AnimColorAdd(0, HelpMethods.WhiteTrans, 0.5f).OnEnded += delegate (Sprite.AnimColor b)
				{
					Destroy(_goIngameWord);
					_goIngameWord = null;
				};
			};
		};
		
		Main.TryStartMusic();
		Main.SoundPlay(Resources.Load<AudioClip>("Sounds/gui/lose"));
		
		GameState = GameStates.Lost;
		StartCoroutine(DoLost());
	}

	IEnumerator DoLost()
	{
		yield return new WaitForSeconds(TIMEBEFORELEVELEND);
		Clear();

		if (LostEvent != null)
			LostEvent(this);
	}

	public virtual void OnExit()
	{
		// Exit shares the same teardown as win and loss before raising ExitEvent.
		Clear();
		if (ExitEvent != null)
			ExitEvent(this);
	}

	/// <summary>
	/// Событие при сбросе уровня
	/// </summary>
	public virtual void Clear()
	{
		// This guard makes Clear safe to call again, for example from DoWin after btnAgain has
		// already cleared.
		if (GameState == GameStates.Destroy)
			return;
		GameState = GameStates.Destroy;

		SwipeDrag.Reset();
		Main.BtnPause.OnClick -= BtnPause_OnClick;
		
		Cup.GetOption -= OnCupGetOption;
		Cup.UpdateCupLogic -= OnCupUpdate;
		Cup.InitiateCup -= OnCupInit;
		Cup.PressCup -= OnCupPress;
		Cup.WorkCup -= OnCupWork;

		Coin.CreateEvent -= OnCoinCreate;
		Coin.DeleteEvent -= OnCoinDelete;
		Coin.PressEvent -= OnCoinPress;


		Main.CamTargetLerpPos = Vector3.back * 5f;
		Main.CamTransform.position = Main.CamTargetLerpPos;
		
		// The coin handlers were removed above, so these deletions do not reach this instance's
		// OnCoinDelete while the list is being enumerated; the list is emptied afterwards.
		foreach (Coin c in Coins)
			c.Delete();
		Coins.Clear();
		
		Main.AudioThrowPlayer.Reset();
		
		Main.trGUIingame.gameObject.SetActive(false);
		if (_goIngameWord != null)
		{
			Destroy(_goIngameWord);
			_goIngameWord = null;
		}
		if (tutorialSprites != null)
		{
			Destroy(tutorialSprites);
			tutorialSprites = null;
		}
		if (Comics != null)
		{
			Destroy(Comics.gameObject);
			Comics = null;
		}
		if (_goGUILevelTyped != null)
			Destroy(_goGUILevelTyped.gameObject);

		if (Config.IsInternetReachable)
			FlurryUIManagerSkyCups.EndTimedEvent("StartedLevel");
	}
	
	#region Кружки

	/// <summary>
	/// Инициализация кружки
	/// </summary>
	protected virtual void OnCupInit(Cup cup, bool fastInit = false)
	{
		// Only reactor cups get extra setup: a button at the screen side tied to the cup. Pressing
		// it sets both timers to -1, makes the cup work at once and detaches the button.
		switch (cup.CupOpt.CupType)
		{
			case CupTypes.Reactor:
				// Создание бомбы в углу, если это реактор
				OnScreenSideGameObject goAtomBomb = OnScreenSideGameObject.Create(cup, "AtomBomb", trGUIIngameAdd);
				goAtomBomb.Bt.OnPress += delegate(Button a)
				{
					cup.TimerCurr = -1;
					cup.TimerInit = -1;
					cup.DoWork();
					cup.OnScreenSideGameGui.DetachObject(cup);
					return true;
				};
                break;
		}
	}
	
	/// <summary>
	/// Событие при нажатии на кружку
	/// </summary>
	protected virtual bool OnCupPress(Cup cup)
	{
		if (cup.Col != null)
		{
			// Если спецкружка
			switch (cup.CupOpt.CupType)
			{
				// Монеткокружка
				case CupTypes.Pig:
					// A pig cup pays 25 points when the whole-second part of its timer is not a
					// multiple of 5. At 7.3 it pays (7 % 5 = 2); at 5.9 or 0 it does not, and
					// false is returned.
					if (Mathf.FloorToInt(cup.TimerCurr) % 5 > 0)
					{
						Config.ScoresCurrent += 25;
						Main._scoreCounter.Value = Config.ScoresCurrent;
						Vector3 pos = cup.Tr.position;
						pos.z = -2.5f;
						((GameObject)Instantiate(Main.Instance.ScoreBoard, pos, Quaternion.Euler(0, 0, UnityEngine.Random.value * 60 - 30))).GetComponent<ScoreBoard>().Value = "25";
						return true;
					}
					break;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Событие при заполнении кружки
	/// </summary>
	protected virtual void OnCupWork(Cup cup)
	{
		// The first cup that does work starts the level clock.
		isGameStarted = true;

        if (cup.Col != null)
			cup.Col.NeedCheckCollumnAfterChanges = true;
		else
			Debug.LogWarning("Cup "+cup+" made some work not in collumn");
	}
	
	/// <summary>
	/// Событие при обновлении кружки
	/// </summary>
	protected virtual void OnCupUpdate(Cup cup)
	{
		switch (cup.CupOpt.CupType)
		{
			// Кружка-некроманд
			case CupTypes.Necromancer:
				// A necromancer cup cycles through random countdowns of 1 to 4 seconds.
				cup.TimerCurr -= Time.deltaTime;
				if (cup.TimerCurr <= 0)
				{
					cup.TimerInit = UnityEngine.Random.Range(1f, 4f);
					cup.TimerCurr = cup.TimerInit;
				}
				break;
			
			// Кружка-проценки
			case CupTypes.Pig:
				cup.TimerCurr -= Time.deltaTime;
				// The blend fraction shows the remaining time, for example 4 of 10 seconds gives
				// 0.4. When the timer runs out, it is held at 0 and the cup works.
				cup.SprBase.Mats[1].SetFloat("_Blend", Mathf.Clamp01(cup.TimerCurr / cup.TimerInit));
				if (cup.TimerCurr <= 0)
				{
					cup.TimerCurr = 0;
					cup.DoWork();
				}
				break;
		}
	}

	protected virtual Levels.CupOption OnCupGetOption(int mode)
	{
		// The base class provides no cup options; subclasses supply them by mode.
		return null;
	}

	#endregion

	#region Coins
	
	protected virtual void OnCoinCreate(Coin coin)
	{
		Coins.Add(coin);
	}
	
	protected virtual void OnCoinDelete(Coin coin)
	{
		Coins.Remove(coin);
	}
	
	protected virtual void OnCoinPress(Coin coin)
	{
		// Pressing a coin shows a tilted "+1" and increments CoinCount; removing the coin is left
		// to its delete event.
		GameObject go = (GameObject)Instantiate(Main.Instance.ScoreBoard, coin.Tr.position, Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.value * 60 - 30)));
		ScoreBoard sb = go.GetComponent<ScoreBoard>();
		sb.Value = "+1";
		
		CoinCount++;
	}

	#endregion
}
