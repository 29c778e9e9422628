/*
 * A world-selection button dims its planet sprite when the world is locked, or open but not yet
 * viewed. While active and not pressed, the planet gently squashes and stretches. After a press it
 * plays a half-second pulse and then asks Main to initiate the world. SetActive re-arms that pulse
 * timer.
 */
using UnityEngine;

public class ButtonWorldSprite : ButtonWorld
{
	private Sprite _sprPlanet;
	private float _timePress;

	readonly Color _clrNotActive = new Color(0.1f,0.1f,0.1f,0.8f);

	protected override void Awake()
	{
		base.Awake();

		_sprPlanet = trPlanet.GetComponent<Sprite>();
	}

	protected override void Start()
	{
		// Returning before base.Start means a button with no World skips the base setup as well as
		// the colouring.
		if (World == null)
			return;

		base.Start();

		if (World.OpenedCurr)
		{
		    if (!World.WasViewed)
		    {
                _sprPlanet.clrs[0] = _clrNotActive;
                _sprPlanet.MatColorUpdate(0);
		    }
		}
		else
		{
            _sprPlanet.clrs[0] = _clrNotActive;
            _sprPlanet.MatColorUpdate(0);
        }

		if (sprTitle != null)
		{
			sprTitle.MatCreate("Unlit/UnlitAlphaColored", 0);
			sprTitle.Mats[0].mainTexture = ResourceManager.LoadResource<Texture>("title", World);
		}
	}

	protected override void Update()
	{
		base.Update();

		if (_active)
		{
			if (Pressed)
			{
				if (_timePress > 0)
				{
					// _timePress counts down from 0.5, so the angle runs from 0 to π and the pulse
					// rises and falls. For example, at 0.25 s left sin is 1 and the scale is 1.2.
					float sin = Mathf.Sin(Mathf.PI*((0.5f - _timePress)/0.5f));

					trPlanet.localScale = Vector3.one*(1 + 0.2f*sin);

					_timePress -= Time.deltaTime;
					if (_timePress <= 0)
					{
						trPlanet.localScale = Vector3.one;
						Main.Instance.InitiateWorld(World);

					}
				}
			}
			else
			{
				// Here sin stays within 0 to 0.1, so x and y scales always sum to 2.1, trading
				// width for height.
				float sin = Mathf.Sin(Time.time*2)*0.05f + 0.05f;
				trPlanet.localScale = new Vector3(1 + sin, 1 + (0.1f - sin), 1);
			}
		}
	}

	public override void SetActive(bool active = true)
	{
		base.SetActive(active);
		_timePress = 0.5f;

		if (_active && World.OpenedCurr)
		{
			_sprPlanet.AnimColorAdd(0, Color.white, 1, true);
		}
	}
}
