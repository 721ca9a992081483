/*
 * A revive menu panel that wires shared callbacks into its three potion buttons and opens or hides
 * itself with an animation. Hiding plays the animation in reverse, and the object is deactivated
 * once that ends. The No button hides the menu and then raises OnClose.
 */
using UnityEngine;

public class UIReviveMenu : MonoBehaviourBase {

	public GameObject buttonNo;

	public PotionButton buttonWeakRevive;
	public PotionButton buttonStrongRevive;
	public PotionButton buttonNoTimer;

	public event System.Action OnClose;

	void Start() {


	}

	public void SetPotionClickCallback(PotionButton.OnValidClickDelegate onValidClick) {
		// Each call adds the handler again, so after two calls every valid click runs it twice.
		buttonWeakRevive.OnValidClick += onValidClick;
		buttonStrongRevive.OnValidClick += onValidClick;
        buttonNoTimer.OnValidClick += onValidClick;
    }

	public void SetPurchaseOpenCallback(PotionButton.OnPurchaseDelegate onPurchaseOpen) {
		buttonWeakRevive.OnPurchaseDialog += onPurchaseOpen;
		buttonStrongRevive.OnPurchaseDialog += onPurchaseOpen;
        buttonNoTimer.OnPurchaseDialog += onPurchaseOpen;
    }

	public void OnButtonNo() {
		SetActive(false);
		if (OnClose != null) {
			OnClose();
		}
	}

	public void SetActive(bool active) {
		if (active) {
			// Sets the help menu's start page to the strong revive potion before the menu appears.
			Singleton<HelpMenuManager>.Instance.SetStartPage("ReviveStrongPotion");

			NGUITools.SetActive(gameObject, true);
			ActiveAnimation.Play(GetComponent<Animation>(), "ReviveMenuAnim", AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		}
		else {
			// No clip name is passed here. DisableAfterReverse deactivates the object when the
			// reverse play ends.
			ActiveAnimation.Play(GetComponent<Animation>(), null, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.DoNothing, AnimationOrTween.DisableCondition.DisableAfterReverse);
		}
	}
}
