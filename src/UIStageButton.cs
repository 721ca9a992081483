/*
 * A stage select button that shows either the stars earned on its stage or a lock with the stars
 * needed to open it. UpdateButton loads this button's stage file into the shared StageData, reads
 * the unlock cost and star count from it, and switches between the lock and star groups. OnClick
 * either opens the stage or shows the unlock message.
 */
using System;
using UnityEngine;

public class UIStageButton : MonoBehaviourBase {

	public TextAsset stageFile;
	public bool forceUnlock = false;

	private bool locked = false;
	private bool doHighlight;
	/// <summary>
	/// All three stay at -1 until they are set: lockStarsEarned through LockStarsEarned, and the
	/// other two by UpdateButton.
	/// </summary>
	private int starUnlockCost = -1;
	private int lockStarsEarned = -1;
	private int starsEarned = -1;

	public int LockStarsEarned {
		set { 
			lockStarsEarned = value;			
		}
	}

	public int StarsEarned {
		get { 
			return starsEarned;			
		}
	}

	public bool DoHighlight {
		set {
			doHighlight = value;
		}
	}

	public void UpdateButton() {
		Transform lockGroup = FindTransform(transform, "Lock");
		Transform lockStarLabel = FindTransform(lockGroup, "LockStar");
		Transform starGroup = FindTransform(transform, "Stars");
        Transform bgHighlightGO = FindTransform(transform, "BgHighlight");

		UILabel starsLabel = FindTransform(starGroup, "StarLabel").GetComponent<UILabel>();
		UILabel lockLabel = FindTransform(lockStarLabel, "LockStarLabel").GetComponent<UILabel>();

        // StageData is shared, so the cost and star count must be read right after this load,
        // before another button loads its own file.
        SingletonPersistent<StageData>.Instance.LoadStageFile(stageFile);
		starUnlockCost = SingletonPersistent<StageData>.Instance.starUnlockCost;

		// If 12 stars have been earned against a cost of 15, the stage stays locked and the lock
		// label reads 12/15 in red.
		bool doUnlock = (lockStarsEarned >= starUnlockCost);
        bgHighlightGO.gameObject.SetActive(doHighlight);

        if (forceUnlock) locked = false;
		else locked = !(doUnlock);

		int maxStars;
		starsEarned = SingletonPersistent<StageData>.Instance.GetStarCount(out maxStars);
		
		lockGroup.gameObject.SetActive(locked);
		starGroup.gameObject.SetActive(!locked);

		if (!locked) {
			starsLabel.text = string.Empty + starsEarned + "/" + maxStars;
		}
		else{
			lockLabel.text = string.Empty + lockStarsEarned + "/" + starUnlockCost;
			lockLabel.color = lockStarsEarned >= starUnlockCost ? SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Green) : SingletonPersistent<Constants>.Instance.GetMagicColor(MagicColor.Red);
		}
	}

	private void OnClick() {
		// Before UpdateButton has run, locked is false, so a click goes to the stage menu.
		if (enabled && !locked) {
			Singleton<StageMenuManager>.Instance.StageButtonPressed(this);
		}
		if (enabled && locked) {
			string msg = Localization.Get("unlock stage");
			// NNN in the localised text is replaced with the unlock cost.
			msg = msg.Replace("NNN", starUnlockCost.ToString());
			Singleton<UIMessageBox>.Instance.Show(msg, true, false, null);
		}
	}
}
