/*
 * Runs a help dialog that pages through a fixed, ordered list of page names. Each page is found as
 * a child of helpPagesParent, or else loaded from Resources under Help/ and kept there; only one
 * page is active at a time, with a localized caption. Navigation is limited to a
 * startPage..endPage range: OnHelpClick opens the whole list, and ShowHelpPageRestricted opens a
 * slice. Show and Hide tween the dialog out of and back into the help button circle, and
 * onHelpDialogActivated tells listeners when it opens or closes.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class HelpMenuManager : Singleton<HelpMenuManager>
{
	/// <summary>
	/// Order matters: the indices drive paging and restricted ranges. Each name is also the child
	/// name, the Resources path under Help/, and, prefixed with Help, the localization key.
	/// </summary>
	private static string[] helpPageNames = new string[]{
		"DrawShape",
		"DrawShapeMistake",
		"DrawOrientation",
		"Fighting",
		"VisionPotion",
		"HeartPotion",
		"ReviveStrongPotion",
		"NoTimerPotion",
		"ConsumeMagic",
		"ChooseMagic",
		"ChooseIce",
		"IceMagic",
		"LifeMagic",
		"ElectricMagic",
		"FireMagic",
		"UseAllMagic3Star",
		"Upgrades",
		"DrawCompoundShape",
		"DirectionalSegment",
		"HiddenSegment",
		"HiddenSegmentCompound",
		"HiddenSegmentCompound2",
		"HiddenShape",
		"FlipVertical",
		"FlipHorizontal",
		"Rotate45",
		"Rotate90",
		"Swap2Vertices",
		"Swap3Vertices",
		"GoalFinish",
		"GoalFastTime",
		"GoalNoMistakes",
		"GoalUseAllMagic"};

	public Transform helpPagesParent;

	public Transform dialogParent;

	public UISprite dialogBgSprite;
	private Vector3 dialogBgSpritePos;
	private int dialogBgSpriteWidth;
	private int dialogBgSpriteHeight;
	private float dialogBgTweenDuration = 0.15f;
	private int dialogBgStartScale = 120;

	public delegate void OnHelpDialogActivatedDelegate(bool helpOn);
	public event OnHelpDialogActivatedDelegate onHelpDialogActivated;

	public GameObject prevPageButton;
	public GameObject nextPageButton;
	public GameObject helpButtonCircle;

	public UILabel helpLabel;
	
	public Transform edgeSpriteParent;
	public float edgeSpriteDelay = 0.1f;
	
	private GameObject lastHelpPage;

	private bool isStarted;
	private bool isShown;
	/// <summary>
	/// -1 means no page has been chosen yet, in which case OnHelpClick opens page 0.
	/// </summary>
	private int pageIndex = -1;

	private int startPage;
	private int endPage;

	void Start()
	{
		// The guard lets ShowHelpPageRestricted run Start early, before Unity calls it, without
		// repeating setup.
		if(isStarted)
			return;

		Vector3 pos = transform.position;

		// Should not be necessary as singleton spawns.
		if(Singleton<HelpMenuManager>.Instance != this)
		{
			GameManager.Destroy(gameObject);
			return;
		}
		
		MyNGUITools.StartSingleton(transform,SingletonPersistent<Constants>.Instance.UILayerIndex);
		transform.position = pos;

		// Captures the open layout: the targets Show tweens to and the state Hide starts from.
		dialogBgSpritePos = dialogParent.position;
		dialogBgSpriteWidth = dialogBgSprite.width;
		dialogBgSpriteHeight = dialogBgSprite.height;
		
		if(isShown)
		{
			Hide();
		}

		// Kind of neat code, display the game objects active status as they are, if something call gameobject.setactive, it remains the same.
		GameManager gameManager = Singleton<GameManager>.Instance;
		gameManager.gameObject.SetActive(gameManager.gameObject.activeSelf);

		isStarted = true;
	}

	IEnumerator AnimEdgeSprites()
	{
		foreach(Transform edgeSpriteTransform in edgeSpriteParent)
			edgeSpriteTransform.gameObject.SetActive(false);
		
		// Sprites start one after another, edgeSpriteDelay apart, so with 0.1 s, four sprites
		// start at 0, 0.1, 0.2 and 0.3 s; Stop before Play restarts each clip from the beginning.
		foreach(Transform edgeSpriteTransform in edgeSpriteParent)
		{
			edgeSpriteTransform.gameObject.SetActive(true);

			tk2dSpriteAnimator spriteAnimator = edgeSpriteTransform.GetComponent<tk2dSpriteAnimator>();

			Color spriteColor = spriteAnimator.Sprite.color;
			spriteColor.a = 1f;
			spriteAnimator.Sprite.color = spriteColor;

			spriteAnimator.Stop();
			spriteAnimator.Play();
			spriteAnimator.AnimationCompleted = EdgeSpriteComplete;

			yield return new WaitForSeconds(edgeSpriteDelay);
		}
	}

	void EdgeSpriteComplete(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		sprite.gameObject.SetActive(false);
	}

	public static int GetPageIndex(string pageName)
	{
		int pageIndex = -1;
		// Linear search that returns the first match; an unknown name gives -1 and logs an error.
		for(int i=0; i<helpPageNames.Length; i++)
		{
			if(helpPageNames[i] == pageName)
			{
				pageIndex = i;
				break;
			}
		}
		
		if(pageIndex < 0)
			Debug.LogError("Could not find page " + pageName + " in helpPageNames.");

		return pageIndex;
	}

	void ShowPageByIndex(int index)
	{
		if(index < 0 || index >= helpPageNames.Length)
		{
			Debug.LogError("Attempting to show out-of-bounds page index " + index);
			return;
		}

		string pageName = helpPageNames[index];

		if(lastHelpPage != null)
			lastHelpPage.SetActive(false);

		GameObject helpPage;
		// Reuses a page kept from an earlier visit instead of loading it again.
		Transform pageInstance = helpPagesParent.Find(pageName);
		if(pageInstance != null)
		{
			helpPage = pageInstance.gameObject;
		}
		else
		{
			string resourceName = "Help/" + pageName;
			Object objectResource = Resources.Load(resourceName);
			if(objectResource == null)
			{
				Debug.Log("Could not load help page " + resourceName);
				return;
			}
			helpPage = Instantiate(objectResource) as GameObject;
			// Renaming drops the suffix Instantiate adds, so Find locates this instance next time.
			helpPage.name = pageName;
			pageInstance = helpPage.transform;
			pageInstance.parent = helpPagesParent;
			pageInstance.localScale = Vector3.one;
			pageInstance.localPosition = Vector3.zero;
			Debug.Log ("Instantiated Page " + resourceName);
		}

		helpPage.SetActive(true);
		
		lastHelpPage = helpPage;

		pageIndex = index;

		helpLabel.text = Localization.Get("Help" + pageName);

		// With a range of 11 to 13, page 11 hides Previous and page 13 hides Next.
		prevPageButton.SetActive(index > startPage);
		nextPageButton.SetActive(index < endPage);
		isShown = true;
	}

	/// <summary>
	/// Only sets the page that the next unrestricted OnHelpClick opens; nothing is shown here.
	/// </summary>
	public void SetStartPage(string pageName)
	{
		pageIndex = GetPageIndex(pageName);
	}
	
	public string GetCurrentPage()
	{
		return helpPageNames[pageIndex];
	}
	
	public void OnHelpClick()
	{
		if(isShown)
		{
			Hide();
		}
		else
		{
			Show();
			
			startPage = 0;
			endPage = helpPageNames.Length - 1;

			if(pageIndex < 0)
				pageIndex = 0;
			
			ShowPageByIndex(pageIndex);
		}
	}

	public void ShowHelpPageRestricted(string pageName, int pages)
	{
		if(!isStarted)
			Start();

		Show();

		int pageIndex = GetPageIndex(pageName);

		startPage = pageIndex;
		// Clamps the range into the list and to at least one page. IceMagic (11) with pages 3
		// gives 11..13, and with pages 0 gives 11..11; GoalUseAllMagic (32) with pages 3 gives
		// 32..32. The field pageIndex is set afterward by ShowPageByIndex.
		endPage = Mathf.Clamp(pageIndex + pages - 1, pageIndex, helpPageNames.Length - 1);

		if(pageIndex >= 0)
			ShowPageByIndex(pageIndex);
	}

	public static string GetHelpPageName(LevelGoal levelGoal)
	{
		switch(levelGoal)
		{
		case LevelGoal.Finish:
			return "GoalFinish";

		case LevelGoal.FastTime:
			return "GoalFastTime";

		case LevelGoal.NoMistakes:
			return "GoalNoMistakes";

		case LevelGoal.UseAllMagic:
			return "GoalUseAllMagic";

		default:
			Debug.Log ("Undefined Help Page for goal " + levelGoal);
			return string.Empty;
		}
	}

	void Show()
	{
		helpButtonCircle.SetActive (true);
		dialogParent.gameObject.SetActive (true);
		
		dialogParent.position = helpButtonCircle.transform.position;
		
		dialogBgSprite.width = dialogBgStartScale;
		dialogBgSprite.height = dialogBgStartScale;

		// Time-scale independent updates keep the dialog animating while the game's time scale is
		// zero or slowed.
		HOTween.To(dialogParent,dialogBgTweenDuration,new TweenParms().Prop("position",dialogBgSpritePos)
		           .UpdateType(UpdateType.TimeScaleIndependentUpdate));

		HOTween.To(dialogBgSprite,dialogBgTweenDuration,new TweenParms()
		           .Prop("width", dialogBgSpriteWidth).UpdateType(UpdateType.TimeScaleIndependentUpdate));
		
		HOTween.To(dialogBgSprite,dialogBgTweenDuration,new TweenParms()
		           .Prop("height", dialogBgSpriteHeight).UpdateType(UpdateType.TimeScaleIndependentUpdate));

		if(onHelpDialogActivated != null)
			onHelpDialogActivated(true);
	}
	
	public void HideOrNext()
	{
		// Lets one button page forward through the allowed range and close the dialog on its last
		// page.
		if (pageIndex < endPage)
			ShowNextPage ();
		else
			Hide();
	}

	public void Hide()
	{
		isShown = false;

		if(onHelpDialogActivated != null)
			onHelpDialogActivated(false);

		// Snapping to the open layout first makes the closing tween start from full size, even if
		// a Show tween was still running.
		dialogParent.position = dialogBgSpritePos;
		
		dialogBgSprite.width = dialogBgSpriteWidth;
		dialogBgSprite.height = dialogBgSpriteHeight;
		
		HOTween.To(dialogParent,dialogBgTweenDuration,new TweenParms().Prop("position",helpButtonCircle.transform.position)
		           .UpdateType(UpdateType.TimeScaleIndependentUpdate).OnComplete(HideAfterTween));
		
		HOTween.To(dialogBgSprite,dialogBgTweenDuration,new TweenParms()
		           .Prop("width", dialogBgStartScale).UpdateType(UpdateType.TimeScaleIndependentUpdate));
		
		HOTween.To(dialogBgSprite,dialogBgTweenDuration,new TweenParms()
		           .Prop("height", dialogBgStartScale).UpdateType(UpdateType.TimeScaleIndependentUpdate));
	}
	
	public void HideAfterTween()
	{
		helpButtonCircle.SetActive (false);
		dialogParent.gameObject.SetActive (false);
	}
	
	public void ShowNextPage ()
	{
		ShowPageByIndex (pageIndex + 1);
	}

	public void ShowPreviousPage ()
	{
		ShowPageByIndex (pageIndex - 1);
	}
}
