/*
 * Upgrade button for one magic colour of the current wand. Start caches the wand data once, and
 * UpdateButton runs it first if needed. UpdateButton writes the level text, fills the upgrade
 * display and wand gem with level over maxLevel, shows the coin cost unless coins is negative,
 * fills in the next-level description and hides the button when locked. Clicks on unlocked buttons
 * go to the upgrade menu manager and hide the buy button.
 */
using System;

using UnityEngine;

public class UIMagicUpgradeButton : MonoBehaviourBase
{
    public MagicColor magicColor;
    public int level;
	public int maxLevel;
    public int coins;
    public float highlightScale = 1.1f;
    public int highlightWidth = 6;
    public float highlightDuration = 0.5f;

    public UISprite wandGemSprite;
    public SpellCircleActiveNode wandGemActiveNode;

    public UILabel levelLabel;
    public UpgradeMagic upgradeMagic;
    bool locked;
	
	public UILabel costLabel;
	public UILabel descriptionLabel;
	public Transform highlightSprite;
	public GameObject buyButton;
    private Holoville.HOTween.Tweener highlightTweener;

    bool isStarted;
    UpgradeFileData.Wand wandData;

    #region Accessors
    public bool Locked
    {
        get { return locked; }
    }

    public bool HasUpgrade
    {
        // A negative coins value means no upgrade is offered, and UpdateButton then hides the cost
        // label.
        get { return coins >= 0; }
    }
    #endregion

    #region Public Functions
    void Start()
    {
        if (isStarted)
        {
            return;
        }

        string wandName = StageData.Instance.CurrentWand;
        wandData = UpgradeData.Instance.GetWandByName(wandName);
        isStarted = true;
    }

    public void LockUpgrade(int level, int minLevel)
    {
        // Marks the button locked, so UpdateButton hides it and leaves the cost label as it was.
        locked = true;
    }
    #endregion

    #region Private Functions
    public void UpdateButton()
    {
        if (!isStarted)
        {
            Start();
        }
        string levelString = Localization.Get("level");
        levelString = levelString.Replace("NNN", level.ToString());
        levelString = levelString.Replace("MMM", maxLevel.ToString());
        levelLabel.text = levelString;

        // Float division gives the fill share, e.g. level 2 of 5 gives 0.4.
        float fill = (float)level / maxLevel;
        upgradeMagic.level = fill;
        bool max = coins < 0;

        if(wandGemSprite != null) {
            wandGemSprite.fillAmount = fill;
        }

        highlightSprite.gameObject.SetActive(false);

        if (!locked)
        {
            costLabel.gameObject.SetActive(!max);
            costLabel.text = coins.ToString();
        }

        int upgradeLevel = level + 1;
        // The next level is clamped into 1..maxLevel, e.g. level 5 of 5 still describes level 5,
        // and level 0 describes level 1.
        upgradeLevel = Mathf.Clamp(upgradeLevel, 1, maxLevel);

        if (upgradeLevel <= maxLevel)
        {
            var magic = UpgradeData.Instance.GetWandMagic(wandData, magicColor);

            string description;
            float improvedAmount;
            // Blue and green show their level's time directly, yellow shows its inverse and red
            // shows it times 100. For example, 0.25 shows 25.0 for red and 4.0 for yellow. Any
            // other colour returns before the button is shown or hidden.
            switch (magicColor)
            {
                case MagicColor.Blue: description = "upgrade info ice"; improvedAmount = magic.levels[upgradeLevel].time; break;
                case MagicColor.Green: description = "upgrade info life"; improvedAmount = magic.levels[upgradeLevel].time; break;
                case MagicColor.Yellow: description = "upgrade info electricity"; improvedAmount = 1.0f / magic.levels[upgradeLevel].time; break;
                case MagicColor.Red: description = "upgrade info fire"; improvedAmount = magic.levels[upgradeLevel].time*100.0f; break;
                default: return;
            }

            string descriptionString = Localization.Get(description);
            descriptionString = descriptionString.Replace("LLL", upgradeLevel.ToString());
            // The figure is formatted with one decimal; LLL is replaced with the level and CCC
            // with the coin cost.
            descriptionString = descriptionString.Replace("NNN", improvedAmount.ToString("n1"));
            descriptionString = descriptionString.Replace("CCC", coins.ToString());
            descriptionLabel.text = descriptionString;
        }
        else
        {
            descriptionLabel.text = Localization.Get("maximum upgrade");
        }

        gameObject.SetActive(!locked);
    }

    public void Boost()
    {
        upgradeMagic.Boost();
        if (wandGemActiveNode != null)
        {
            wandGemActiveNode.Color = SingletonPersistent<Constants>.Instance.GetMagicColor(magicColor);
            wandGemActiveNode.Activate();
            wandGemActiveNode.GlowBoost();
        }
    }

    public void Highlight(bool isActive) {
		highlightSprite.gameObject.SetActive(isActive);

        // The pulse tween is created only once and keeps running after the sprite is hidden. It
        // grows width and height by highlightWidth and back, forever.
        if(isActive && highlightTweener == null) {
            UISprite sprite = highlightSprite.GetComponent<UISprite>();
            highlightTweener = Holoville.HOTween.HOTween.To(sprite, highlightDuration, new Holoville.HOTween.TweenParms()
                                                            .Prop("width", highlightWidth, true)
                                                                .Prop("height", highlightWidth, true)
                                                                .Loops(-1, Holoville.HOTween.LoopType.Yoyo)
                                                                .Ease(Holoville.HOTween.EaseType.EaseInOutQuad));
        }
    }

    public void OnClick()
    {
        if (enabled && !locked)
        {
            Singleton<UpgradeMenuManager>.Instance.MagicUpgradeButtonPressed(this);
			buyButton.SetActive(false);
        }
    }
    #endregion
}
