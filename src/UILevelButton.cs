/*
 * Level-select button that stores a level's name, star count, lock state and optional boss data.
 * UpdateButton then lays out its named child objects to match. Locked boss levels show progress
 * toward the unlock cost, boss levels get the boss background tint and a gem icon lit at three
 * stars, and transparent buttons hide their content and halve the background alpha. Clicks go to
 * the level menu manager.
 */
using UnityEngine;

public class UILevelButton : MonoBehaviourBase {
    // Public settings
    public bool locked;

	// Boss info 
    bool isBoss;
    int bossUnlockCost;
	int bossUnlockEarned;
	Color bossColor;

    // Public settings
    public Color gemUnearnedColor = new Color(0.2f, 0.2f, 0.2f);
    public bool isTransparent;

    // Local data
    private string levelName;
    private int stars;
    private bool doHighlight;

    // Public info
    public int levelIndex;

    // Public properties
    public string LevelName
    {
        get { return levelName; }
        set { levelName = value; }
    }
    public int Stars
    {
        get { return stars; }
        set { stars = value; }
    }
    public bool DoHighlight
    {
        set { doHighlight = value; }
    }

    // Public functions
    public void SetBoss(int unlockCost, int unlockEarned, Color color) {
        isBoss = true;
        bossUnlockCost = unlockCost;
        bossUnlockEarned = unlockEarned;
        bossColor = color;
    }

    public void UpdateButton() {
        Transform levelLabelTrans = FindTransform(transform, "LevelLabel");
        Transform lockedSpriteTrans = FindTransform(transform, "LockedSprite");
        Transform starsTrans  = FindTransform(transform, "Stars");
        UISprite background = FindTransform(transform, "Background").GetComponent<UISprite>();
        Transform backgroundHighlight = FindTransform(transform, "BgHighlight");
        UISprite gemIconSprite = FindTransform(transform, "GemIcon").GetComponent<UISprite>();
        UISprite[] stars = new UISprite[] {
            FindTransform(starsTrans, "Star0").GetComponent<UISprite>(),
            FindTransform(starsTrans, "Star1").GetComponent<UISprite>(),
            FindTransform(starsTrans, "Star2").GetComponent<UISprite>()
        };

        UILabel unlockCostLabel = FindTransform(starsTrans, "CostLabel").GetComponent<UILabel>();

        // Transparent buttons hide the lock, label and stars. The lock sprite appears only on
        // locked bosses, and stars show on unlocked levels or any boss.
        lockedSpriteTrans.gameObject.SetActive(locked && isBoss && !isTransparent);
        levelLabelTrans.gameObject.SetActive(!locked && !isTransparent);
        starsTrans.gameObject.SetActive((!locked || isBoss) && !isTransparent);
        backgroundHighlight.gameObject.SetActive(doHighlight);

        if(isBoss && locked) {
            // While the boss is not yet affordable, one star serves as an icon beside the
            // earned/cost text, e.g. 4/10. Once earned reaches the cost, the whole star group is
            // hidden.
            if (bossUnlockEarned < bossUnlockCost)
            {
                stars[0].spriteName = "Star";
                stars[1].gameObject.SetActive(false);
                stars[2].gameObject.SetActive(false);

                unlockCostLabel.text = string.Format("{0}/{1}", bossUnlockEarned, bossUnlockCost);
            }
            else
            {
                starsTrans.gameObject.SetActive(false);
            }
        }
        else {
            unlockCostLabel.gameObject.SetActive(false);
        }

        if(isBoss) {
            background.spriteName = "BossBlastBg";
            background.color = bossColor;

            if(isTransparent) {
                gemIconSprite.gameObject.SetActive(false);
            }
            else {
                gemIconSprite.gameObject.SetActive(true);
                // The gem is white only with all three stars; with fewer it takes
                // gemUnearnedColor.
                gemIconSprite.color = this.stars >= 3 ? Color.white : gemUnearnedColor;
            }

        }
        else {
            gemIconSprite.gameObject.SetActive(false);
        }
        
        if(!locked) {
            UILabel label = levelLabelTrans.GetComponent<UILabel>();
            label.text = levelName;
        
            // Set the star sprites
            for(int i = 0; i < stars.Length; i++) {
                if(i < this.stars) {
                    stars[i].spriteName = "Star";
                }
                else {
                    stars[i].spriteName = "NoStar";
                }
            }
        }
        if(isTransparent) {
            SetTransparent(background);
        }
    }

    /// <summary>
    /// Halves the sprite's opacity by setting alpha to 0.5 and keeps its colour.
    /// </summary>
    public void SetTransparent(UISprite sprite) {
        Color color = sprite.color;
        color.a = 0.5f;
        sprite.color = color;
    }

    public void OnClick() {
        if (enabled)
        {
            // Only enabled buttons report the click, passing themselves to LevelMenuManager.
            Singleton<LevelMenuManager>.Instance.LevelButtonPressed(this);
        }
    }
}
