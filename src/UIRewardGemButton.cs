/*
 * A reward slot that shows either a gem reward or a potion reward, each with a star burst and, for
 * potions, a floating +N label. Start hides every reward visual, and both public methods call it
 * first, so the slot is reset even when they run before Unity calls Start. CreateReward also adds
 * the potions to the saved count, and a later click opens the help page for the last known potion
 * type shown.
 */
using UnityEngine;
using Holoville.HOTween;

public class UIRewardGemButton : MonoBehaviourBase {

	public Transform gemRewardTransform;
	public GameObject StarRevealPrefab;
	public Color revealColor;

	private bool isStarted;

	public GameObject rewardBgGO;
	public GameObject visionGO;
	public GameObject heartGO;
	public GameObject reviveStrongGO;
    public GameObject noTimerGO;

    public GameObject starRevealPrefab;
	public GameObject plusOnePrefab;
	public float plusOneOffsetY = 100f;
	public float plusOneDuration = 3f;

	private string helpPage;

	/// <summary>
	/// The isStarted guard makes Unity's own later Start call do nothing, so it cannot hide a
	/// reward that one of the reward methods has already shown.
	/// </summary>
	public void Start() {
		if (isStarted) return;
		isStarted = true;
		gemRewardTransform.gameObject.SetActive(false);
		rewardBgGO.SetActive(false);
		visionGO.SetActive(false);
		heartGO.SetActive(false);
		reviveStrongGO.SetActive(false);
        noTimerGO.SetActive(false);
    }

	public void ShowGemReward() {
		if (!isStarted) Start();
		gemRewardTransform.gameObject.SetActive(true);
		GameManager g = Singleton<GameManager>.Instance;
		GemReveal r = g.InstantiateDynamic(StarRevealPrefab, gemRewardTransform.position+new Vector3(0,0,-2), Quaternion.identity).GetComponent<GemReveal>();
		r.DoReveal(revealColor);
		// The gem is credited 0.1 s before the reveal's rays finish; for a ray duration of 1 s,
		// that is 0.9 s after the reveal starts.
		Invoke(ShowScoreDelayed, r.rayDuration-0.1f);
	}

	void ShowScoreDelayed() {
		Singleton<ScoreManager>.Instance.AddToGemsWithLabel(1, gemRewardTransform);
	}

	public void CreateReward(PotionType potionType, int potionCount) {
		if (!isStarted) Start();
		rewardBgGO.SetActive(true);
		GameObject go;
		if (potionType == PotionType.Vision) {
			go = visionGO;
			helpPage = "VisionPotion";
		}else if(potionType == PotionType.Heart) {
            go = heartGO;
            helpPage = "HeartPotion";
        } else if (potionType == PotionType.ReviveStrong) {
			go = reviveStrongGO;
			helpPage = "ReviveStrongPotion";
		}else if (potionType == PotionType.NoTimer) {
			go = noTimerGO;
            helpPage = "NoTimerPotion";
        } else {
            // Other potion types fall back to the vision icon and leave helpPage unchanged, so a
            // click opens the previous potion's page, or nothing if there was none.
            go = visionGO;
        }
		
		go.SetActive(true);
		// This reads, adds and writes the saved count: with 2 stored and a potionCount of 3, it
		// writes 5.
		SingletonPersistent<SaveManager>.Instance.SetPotionCount(potionType, SingletonPersistent<SaveManager>.Instance.GetPotionCount(potionType) + potionCount);

		GameObject plusOneGO = NGUITools.AddChild(rewardBgGO.transform.gameObject, plusOnePrefab);
		// Floats the label up to plusOneOffsetY over plusOneDuration seconds. The label object is
		// passed as a tween parameter so that OnPlusOneComplete can destroy it.
		HOTween.To(plusOneGO.transform, plusOneDuration, new TweenParms ()
			.Prop("localPosition", new Vector3(0,plusOneOffsetY,0))
			.Ease(EaseType.EaseOutCubic)
			.OnComplete(OnPlusOneComplete, plusOneGO));
		Transform t = plusOneGO.transform.Find("Label");

		if (t != null) {
			UILabel label = t.GetComponent<UILabel>();
			if(label != null) {
				label.text = "+"+potionCount;
			}
			
		} else {
			// A missing Label child is only logged; the reveal and sound below still run.
			Debug.LogError("Could not find label under plusOne prefab");
		}

		GameManager g = Singleton<GameManager>.Instance;
		GemReveal r = g.InstantiateDynamic(starRevealPrefab, rewardBgGO.transform.position+new Vector3(0,0,-2), Quaternion.identity).GetComponent<GemReveal>();
		r.DoReveal(SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Yellow));

		AudioController.Play("PopEcho1Athena");

	}


	public void OnPlusOneComplete(TweenEvent tweenEvent) {
		Destroy((GameObject)tweenEvent.parms[0]);
	}

	void OnClick() {
		// helpPage stays null until CreateReward shows a known potion, so a slot that only showed
		// gems ignores clicks.
		if (helpPage != null) {
			Singleton<HelpMenuManager>.Instance.ShowHelpPageRestricted(helpPage, 1);
		}
	}
}
