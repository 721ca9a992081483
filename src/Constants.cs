/*
 * Holds game-wide ids, costs and limits, plus a persistent singleton that builds layer masks and a
 * name-to-color lookup when it wakes. Awake fills the dictionary from the two inspector arrays,
 * namedColors first, then rampColors. GetColor calls Awake itself when setup has not run yet, so
 * the dictionary exists before the lookup. Magic colors are read by using the enum value as an
 * array index.
 */
using System.Collections.Generic;

using UnityEngine;

public class Constants : SingletonPersistent<Constants>
{
    private bool isStarted;

    public const bool forceUnlock = false;

    public const string coinsCurrencyString = "coins";
    public const string gemsCurrencyString = "gems";

    public const string upgradeUncloakedId = "Uncloaked";
    public const string upgradeJewelBeltId = "JewelBelt";
    public const string upgradeFlowerBroochId = "FlowerBrooch";
    public const string upgradeCharmedSashId = "CharmedSash";
    public const string upgradeMysticCuffsId = "MysticCuffs";
    public const string upgradeHeavyTunicId = "HeavyTunic";

    public const string unlockAllStagesProductId = "com.rennoro.shazap.UnlockAllStages";

    public const int refillLifeGemCost = 2;
    public const int maxLifeCount = 4;
    public const int lifeAddWaitMinutes = 15;
    public const int timedGiftWaitMinutes = 120;
    public const int pushNotificationOfferMax = 1;

    public LayerMask SpellCircleLayerMask { get; private set; }
    public LayerMask SpellButtonLayerMask { get; private set; }
    public LayerMask UILayerMask { get; private set; }
    public int UILayerIndex { get; private set; }

    /// <summary>
    /// True only in development builds, because it returns Debug.isDebugBuild.
    /// </summary>
    public static bool enableOptionalUI
    {
        get
        {
            return Debug.isDebugBuild;
        }
    }

    // Colors.
    [System.Serializable]
    public class NamedColor
    {
        public string name;
        public Color color;
    }
    public NamedColor[] namedColors;
    public NamedColor[] rampColors;
    private Dictionary<string, Color> colorDict;

    public float minimumScreenAspectWidth = 8.98f;
    public float minimumScreenAspectHeight = 16f;

    public Color[] magicColors = new Color[]
    {
        new Color(1f, 0.15f, 0f, 1f),
        new Color(0f, 0.5f, 1f, 1f),
        new Color(1f, 0.75f, 0f, 1f),
        new Color(0f, 1f, 0.15f, 1f)
    };

    public Color[] hotMagicColors = new Color[]
    {
        new Color(1f, 0.15f, 0f, 1f), 
        new Color(0f, 0.5f, 1f, 1f),
        new Color(1f, 0.75f, 0f, 1f), 
        new Color(0f, 1f, 0.15f, 1f)
    };

    public Color GetMagicColor(MagicColor c)
    {
        // The enum's numeric value is the array index, so the array needs an entry for every value
        // passed in.
        return magicColors[(int)c];
    }

    public Color GetHotMagicColor(MagicColor c)
    {
        return hotMagicColors[(int)c];
    }

    public bool HasColor(string colorName)
    {
        return colorDict.ContainsKey(colorName);
    }

    public Color GetColor(string colorName)
    {
        // Check for color dict.
        if (!isStarted)
        {
            // Awake is private but called directly here, so the dictionary is built even if
            // GetColor runs first; the isStarted guard keeps setup from running twice.
            Awake();
        }

        if (colorDict.ContainsKey(colorName))
        {
            return colorDict[colorName];
        }

        // An unknown name logs an error and returns black instead of throwing.
        Debug.LogError(string.Format("No color defined for name {0}", colorName));
        return Color.black;
    }

    // String names.
    public string GetMagicNameByColor(MagicColor c)
    {
        switch (c)
        {
            case MagicColor.Red:
                return "Fire";
            case MagicColor.Blue:
                return "Ice";
            case MagicColor.Yellow:
                return "Shock";
            case MagicColor.Green:
                return "Vitality";
            case MagicColor.Gray:
                return "Ash";
        }
        // Any value not matched above yields "Undefined".
        return "Undefined";
    }

    public bool DoEncryptedSaves
    {
        get { return false; }
    }

    public static bool IsInEditor { get { return false; } }

    private void Awake()
    {
        if (isStarted)
        {
            return;
        }

        // A copy that is not the registered instance destroys its own GameObject and skips setup.
        if (Constants.Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Masks.
        SpellCircleLayerMask = 1 << LayerMask.NameToLayer("SpellCircle");
        SpellButtonLayerMask = 1 << LayerMask.NameToLayer("SpellButton");
        UILayerIndex = LayerMask.NameToLayer("NGUI Layer");
        UILayerMask = 1 << UILayerIndex;

        isStarted = true;

        // Colors.
        colorDict = new Dictionary<string, Color>();

        // Names must be unique across both arrays, since Dictionary.Add throws on a duplicate key.
        foreach (NamedColor namedColor in namedColors)
        {
            colorDict.Add(namedColor.name, namedColor.color);
        }

        foreach (NamedColor namedColor in rampColors)
        {
            colorDict.Add(namedColor.name, namedColor.color);
        }
    }
}
