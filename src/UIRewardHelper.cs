/*
 * Shows a potion reward by adding its icon prefab as a child, crediting the potions to the save
 * data, floating a +N label, and then playing a star reveal with a sound. Each call creates a new
 * icon under this object instead of toggling existing ones, so repeated calls stack icons.
 */
using UnityEngine;
using Holoville.HOTween;

public class UIRewardHelper : MonoBehaviourBase {

	public GameObject visionPrefab;
	public GameObject reviveWeakPrefab;
	public GameObject reviveStrongPrefab;
	public GameObject noTimerPrefab;

	public GameObject starRevealPrefab;

	public GameObject plusOnePrefab;
	public float plusOneOffsetY = 100f;
	public float plusOneDuration = 3f;

	private string helpPage;
	

	public void CreateReward(PotionType potionType, int potionCount) {
		gameObject.SetActive(true);
		GameObject go;
		if (potionType == PotionType.Vision) {
			go = visionPrefab;
			helpPage = "VisionPotion";
		}else if (potionType == PotionType.ReviveStrong) {
			go = reviveStrongPrefab;
			helpPage = "ReviveStrongPotion";
		}else if (potionType == PotionType.NoTimer) {
			go = noTimerPrefab;
            helpPage = "NoTimerPotion";
        } else {
            // Heart and any other type not listed falls back to the vision icon and leaves
            // helpPage as it was.
            go = visionPrefab;
        }
		NGUITools.AddChild(transform.gameObject, go);
		SingletonPersistent<SaveManager>.Instance.SetPotionCount(potionType, SingletonPersistent<SaveManager>.Instance.GetPotionCount(potionType) + potionCount);

		// The +N label rises by plusOneOffsetY over plusOneDuration seconds, and OnPlusOneComplete
		// destroys it through the tween parameter.
		GameObject plusOneGO = NGUITools.AddChild(transform.gameObject, plusOnePrefab);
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
			Debug.LogError("Could not find label under plusOne prefab");
		}
		// Unlock only plays the reveal and the sound; the potions have already been credited
		// above.
		Unlock();

	}

	public void OnPlusOneComplete(TweenEvent tweenEvent) {
		Destroy((GameObject)tweenEvent.parms[0]);
	}
	
	void Unlock() {
		GameManager g = Singleton<GameManager>.Instance;
		GemReveal r = g.InstantiateDynamic(starRevealPrefab, transform.position+new Vector3(0,0,-2), Quaternion.identity).GetComponent<GemReveal>();
		r.DoReveal(SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Yellow));
		AudioController.Play("PopEcho1Athena");
	}
				
	void OnClick() {
		// helpPage holds whatever the last recognised potion set, and it is null if no such reward
		// has been created yet.
		Singleton<HelpMenuManager>.Instance.ShowHelpPageRestricted(helpPage, 1);
	}
}
