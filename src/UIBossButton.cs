/*
 * Sets up a boss level button that shows the earned/cost unlock count, a tinted background and a
 * locked look. For an unlocked boss it runs a coroutine that hides the stars and shows the level
 * label. StartButton always begins in the locked state, and Unlock switches to the unlocked one.
 * When animating, Unlock first waits revealTime seconds, then spawns a reveal effect and plays a
 * sound.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class UIBossButton : MonoBehaviourBase
{
    // Public interface
    public Transform starsTransform;
    public UILabel buttonLabel;
    public UILabel levelLabel;
    public Transform lockedTransform;
    public UISprite bgSprite;
	
    // Public settings
    public GameObject StarRevealPrefab;
    public float revealTime = 2.0f;
	
    // Private
    Color bgColor;
    #region Public functions

    // Public functions
    public void StartButton(string levelName, Color color, bool locked, int bossUnlockEarned, int bossUnlockCost, bool doAnimate) {
			// Every call starts from the locked look; only the Unlock coroutine turns it into the
			// unlocked one.
			levelLabel.gameObject.SetActive(false);
			lockedTransform.gameObject.SetActive(true);
			
			levelLabel.text = levelName;
			bgSprite.color = color;
			bgColor = color;
			
			UILabel unlockCost = FindTransform(starsTransform, "CostLabel").GetComponent<UILabel>();
			unlockCost.text = string.Format("{0}/{1}", bossUnlockEarned, bossUnlockCost);
		
			if(!locked) {
				StartCoroutine(Unlock(doAnimate));
				buttonLabel.text = Localization.Get("boss unlocked");
			} else {
				buttonLabel.text = Localization.Get("unlock boss");
			}
		}
		#endregion
		
		#region Private functions
		
		// reveals the unlocked boss, optionally after a wait of revealTime seconds
		private IEnumerator Unlock(bool doAnimate) {
            if (doAnimate)
            {
                yield return new WaitForSeconds(revealTime);
            }
			starsTransform.gameObject.SetActive(false);

            if (doAnimate)
            {
                // The reveal effect spawns 2 units toward the camera along z and is tinted with
                // the background colour stored in StartButton.
                GameObject starReveal = Singleton<GameManager>.Instance.InstantiateDynamic(StarRevealPrefab, transform.position + new Vector3(0f, 0f, -2f), Quaternion.identity);
                GemReveal reveal = starReveal.GetComponent<GemReveal>();
                reveal.DoReveal(bgColor);
                AudioController.Play("PopEcho1Athena");
            }
			levelLabel.gameObject.SetActive(true);
			lockedTransform.gameObject.SetActive(false);
        }
		#endregion
	}
