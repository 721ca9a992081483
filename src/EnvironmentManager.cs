/*
 * Switches the scene between fight and draw modes and drives the visual and music changes for
 * each. TransitionGame is the entry point: it toggles the two level managers and slides music
 * speed and volume. For fight, it shows a background sprite that is loaded once. For draw, it
 * grows a colored circle over the screen; after a short delay, BlackCircleFullSize hides the fight
 * background, fades the circle out and shows a gradient ramp. SetDrawBgColor and IsBoss supply
 * state that is read when those sprites are first created, so they must be set beforehand.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class EnvironmentManager : Singleton<EnvironmentManager>
{
	public Camera fightCam, drawCam;
	
	public GameObject blackCirclePrefab;
	private Transform blackCircle;
	public Vector3 blackCircleCenter;
	private Material blackCircleMaterial;

	private Color drawBgColorA;
	private Color drawBgColorB;

	private AudioObject musicAudioObject;

	public enum GameMode
	{
		Draw,
		Fight
	}
	public GameMode _gameMode = GameMode.Fight;
	private bool isFirstGameMode = true;
	
	//To be set from outside this class :
	private bool isBoss; // This must set before TransitionGame.
	
	public string fightBackgroundTextureName;
	public string bossBackgroundTextureName; //Specified in inspector for boss level.
	
	public GameObject backgroundSpritePrefab;
	private BackgroundSprite backgroundSprite;
	
	public GameObject gradBgSpritePrefab;
	private BackgroundSprite gradBgSprite;
	private GradBackground gradBg;
	
	public float transitionDuration = 4f;
	
	public EaseType easeType = EaseType.EaseInOutQuint;
	
	/*remember blackSize depends on screenSize.
	to calculate (screen should be 4:3):
		blackCircle.position.Distance(screenCenterPosition) + 1;
	 */
	public float blackCircleSize = 500f;
	public float blackCircleFadeStartTime = 0.2f;
	public float blackCircleFadeDuration = 0.2f;

	public float musicNormalBPM = 78f;
	public float drawModePitch = 0.5f;
	public float drawModeVolume = 0.5f;
	public float gradFgColorMult = 0.75f;
	public float gradBgColorMult = 0.15f;
	
	public float pitchTransitionTime = 0.5f;
	
	public float MusicBPM
	{
		get
		{
			// Draw mode plays music at a lower pitch, so the beat rate scales with it: with 78 BPM
			// and drawModePitch 0.5, this gives 78 in fight and 39 in draw.
			float pitch = (_gameMode == GameMode.Fight) ? 1f : drawModePitch;

			return musicNormalBPM * pitch;
		}
	}
	
	public bool IsBoss
	{
		set
		{
			isBoss = value;
		}
	}
	
	void Start()
	{
	}

	IEnumerator TestTransition()
	{
		TransitionGame(GameMode.Draw);
		
		yield return new WaitForSeconds(transitionDuration + 1f);
			
		TransitionGame(GameMode.Fight);
		
		yield return new WaitForSeconds(transitionDuration + 1f);
		
		TransitionGame(GameMode.Draw);
	}
	
	public void SetDrawBgColor(Color colorA, Color colorB)
	{
		drawBgColorA = colorA;
		drawBgColorB = colorB;
	}
	
	public void TransitionGame(GameMode toMode)
	{
		// A repeat request for the current mode is ignored, except on the very first call. Since
		// _gameMode starts as Fight, an initial TransitionGame(Fight) still loads the background,
		// while the inner checks skip toggling the managers.
		if(! isFirstGameMode && _gameMode == toMode)
			return;
		
		if(toMode == GameMode.Fight)
		{
			if(_gameMode != toMode)
			{
				// Switch to Fight
				
				MagicFightManager.Instance.SetActive(true);
				DrawLevelManager.Instance.SetActive(false);
			}

			MusicManager.Instance.SlideSpeedAndVolume(1f, 1f, pitchTransitionTime);

			LoadBackground();
			
			backgroundSprite.Sprite.gameObject.SetActive(true);
			backgroundSprite.Sprite.color = Color.white;
			
			if(gradBgSprite != null)
				gradBgSprite.gameObject.SetActive(false);
		}
		else
		{
			if(_gameMode != toMode)
			{
				// Switch to Draw
				
				MagicFightManager.Instance.SetActive(false);
				DrawLevelManager.Instance.SetActive(true);
			}

			MusicManager.Instance.SlideSpeedAndVolume(drawModePitch, drawModeVolume, pitchTransitionTime);

			AudioController.Play("Slowdown");

			// Transition Fight to Draw mode : Black Circle Fade
			
			if(blackCircle == null)
			{
				blackCircle = Singleton<GameManager>.Instance.InstantiateDynamic(blackCirclePrefab,
					blackCircleCenter, Quaternion.identity).transform;
				blackCircleMaterial = blackCircle.GetComponent<Renderer>().material;
			}

			// Recomputed on every draw transition from the same arguments LoadRamp uses for the
			// gradient's second color.
			blackCircleMaterial.color = MultiplyColor(gradBgColorMult, drawBgColorB);
		
			blackCircle.gameObject.SetActive(true);
			blackCircle.localScale = Vector3.one;
	
			HOTween.To(blackCircle, transitionDuration, new TweenParms().Prop("localScale",
				new Vector3(blackCircleSize,blackCircleSize,1f)));
			
			// Fires while the circle is still growing from scale 1 toward blackCircleSize: with
			// the defaults, it runs 0.2 s into the 4 s scale tween.
			Invoke(BlackCircleFullSize, blackCircleFadeStartTime);
		
		}

		_gameMode = toMode;
		isFirstGameMode = false;
	}
	
	void BlackCircleFullSize()
	{
		backgroundSprite.Sprite.gameObject.SetActive(false);
		
		// Fading to transparent black over blackCircleFadeDuration reveals the ramp underneath;
		// BlackCircleComplete then deactivates the circle, which the next draw transition
		// reactivates and rescales.
		HOTween.To(blackCircleMaterial,blackCircleFadeDuration, new TweenParms().
			Prop("color",new Color(0f,0f,0f,0f)).OnComplete(BlackCircleComplete));

		LoadRamp();

		gradBgSprite.gameObject.SetActive(true);
	}
	
	void BlackCircleComplete()
	{
		blackCircle.gameObject.SetActive(false);
	}

	/// <summary>
	/// Creates the gradient sprite only once, taking its colors from drawBgColorA and drawBgColorB
	/// at that moment, so later SetDrawBgColor calls do not recolor an existing ramp.
	/// </summary>
	void LoadRamp()
	{
		if(gradBgSprite == null)
		{
			GameObject go = Singleton<GameManager>.Instance.InstantiateDynamic(gradBgSpritePrefab);
			
			gradBgSprite = go.GetComponent<BackgroundSprite>();
			
			gradBgSprite.transform.parent = transform;
			gradBgSprite.transform.localScale = Vector3.one;
			
			gradBgSprite.CreateSprite();
			
			gradBg = go.GetComponent<GradBackground>();
			gradBg.SetColors(MultiplyColor(gradFgColorMult, drawBgColorA), MultiplyColor(gradBgColorMult, drawBgColorB));
		}
	}
	
	public void ShowError(bool errorActive)
	{
		if (gradBg != null)
		{
			if (errorActive)
				gradBg.ReportError();
			else
				gradBg.ClearError();
		} else
			Debug.LogError("gradBackground object not yet created. Call LoadRamp() first.");
	}
	
	void LoadBackground()
	{
		if(backgroundSprite == null)
		{
			GameObject go = Singleton<GameManager>.Instance.InstantiateDynamic(backgroundSpritePrefab);
			
			backgroundSprite = go.GetComponent<BackgroundSprite>();
			
			backgroundSprite.transform.parent = transform;
			backgroundSprite.transform.localScale = Vector3.one;
			
			//kind of extended memory of previous objects.
			string textureName;
			
			// isBoss is read only here, when the background is first created, so setting IsBoss
			// after the first fight transition changes nothing on screen.
			if(isBoss)
				textureName = bossBackgroundTextureName;
			else
				textureName = fightBackgroundTextureName;
			
			Texture2D texture = Resources.Load("Backgrounds/" + textureName) as Texture2D;
			
			// The instance can come from the pool still holding a texture from earlier use; that
			// texture is released unless it is the same asset just loaded.
			if(backgroundSprite.texture != null && !object.ReferenceEquals(backgroundSprite.texture,texture))
			{
				Resources.UnloadAsset(backgroundSprite.texture);
			}
			
			backgroundSprite.texture = texture;
			backgroundSprite.CreateSprite();
		}
	}
}
