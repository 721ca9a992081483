/*
 * Reacts to store and shop events in the in-app purchase flow. On start it waits for the save
 * manager, then makes sure a default color product is selected. While enabled it subscribes to
 * purchase, inventory and item-selection events. Successful purchases mark non-consumable shop
 * items as owned and grant currency or potions by product id. Failures show a localized message,
 * and selection changes are only logged. Shared state lives in the database, the cloud variables
 * and the shop and IAP manager singletons it calls.
 */
using System;
using System.Collections.Generic;
using CloudOnce;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

namespace SIS
{
    public class IAPListener : MonoBehaviour 
    {
        public bool debug;

        private static Dictionary<string, int> m_iapToLevels;
        /// <summary>
        /// Product that is selected when its group has no selection.
        /// </summary>
        private const string defaultColorProduct = "AdaGreen";

        void Start() 
        {
            // Runs setup once the save manager is initialized, or at once if it already is.
            SingletonPersistent<SaveManager>.Instance.InvokeNowOrOnInitialize(StartAfterCloud);
        }

        void StartAfterCloud()
        {
            
            var dict = DBManager.GetAllSelected();
            var groupName = IAPManager.GetIAPObjectGroupName(defaultColorProduct);
            // Selects the default product only when its group has no entry or an empty selection
            // list, so an existing choice is kept.
            if (!dict.ContainsKey(groupName) || (dict.ContainsKey(groupName) && dict[groupName].Count == 0))
            {
                DBManager.SetToSelected(defaultColorProduct, true);
            }
        }

        void OnEnable()
        {
            // Each subscription is paired with a removal in OnDisable, so a disabled listener gets
            // no events and re-enabling does not add the handlers twice.
            IAPManager.inventoryRequestFailedEvent += HandleFailedInventory;
            IAPManager.purchaseSucceededEvent += HandleSuccessfulPurchase;
            IAPManager.purchaseFailedEvent += HandleFailedPurchase;
            ShopManager.itemSelectedEvent += HandleSelectedItem;
            ShopManager.itemDeselectedEvent += HandleDeselectedItem;
        }

        void OnDisable()
        {
            IAPManager.inventoryRequestFailedEvent -= HandleFailedInventory;
            IAPManager.purchaseSucceededEvent -= HandleSuccessfulPurchase;
            IAPManager.purchaseFailedEvent -= HandleFailedPurchase;
            ShopManager.itemSelectedEvent -= HandleSelectedItem;
            ShopManager.itemDeselectedEvent -= HandleDeselectedItem;
        }

        /// <summary>
        /// Receives the product id from the purchase-succeeded event. It marks non-consumable shop
        /// items purchased, grants the reward for known ids and shows a localized message. Unknown
        /// ids only reach the analytics step.
        /// </summary>
        public void HandleSuccessfulPurchase(string id)
        {
            if(IAPManager.isDebug)
            {
                Debug.Log("HandleSuccessfulPurchase: " + id);
            }
            IAPObject obj = IAPManager.GetIAPObject(id);
            IAPItem item = null;
            if (ShopManager.GetInstance())
            {
                item = ShopManager.GetIAPItem(id);
            }
            // Consumables are never marked purchased. The item lookup is skipped when no shop
            // manager exists, which leaves item null.
            if (item != null && obj != null && obj.type != ProductType.Consumable)
            {
                item.Purchased(true);
            }

            int iScore;
            string text;

            // Set only in the coin and gem cases. Every other id, including unknown ones, falls
            // through to the analytics event below.
            bool customEventSent = false;
            switch(id)
            {
                case "com.rennoro.shazap.CoinPack1":
                    iScore = 40;
                    DBManager.IncreaseFunds("coins", iScore);
                    customEventSent = true;

                    // The localized template holds the placeholder NNN, which is replaced by the
                    // amount; for this pack the message shows 40.
                    text = Localization.Get("NNN coins added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;

                case "com.rennoro.shazap.CoinPack2":
                    iScore = 100;
                    DBManager.IncreaseFunds("coins", iScore);
                    customEventSent = true;

                    text = Localization.Get("NNN coins added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;

                case "com.rennoro.shazap.CoinPack3":
                    iScore = 250;
                    DBManager.IncreaseFunds("coins", iScore);
                    customEventSent = true;

                    text = Localization.Get("NNN coins added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;

                case "com.rennoro.shazap.GemPack1":
                    iScore = 8;
                    DBManager.IncreaseFunds("gems", iScore);
                    customEventSent = true;

                    text = Localization.Get("NNN gems added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;

                case "com.rennoro.shazap.GemPack2":
                    iScore = 20;
                    DBManager.IncreaseFunds("gems", iScore);
                    customEventSent = true;

                    text = Localization.Get("NNN gems added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;

                case "com.rennoro.shazap.GemPack3":
                    iScore = 40;
                    DBManager.IncreaseFunds("gems", iScore);
                    customEventSent = true;

                    text = Localization.Get("NNN gems added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;

                case "VisionPotion":
                    iScore = 4;
                    // Potions are counted in cloud variables rather than the database, so each
                    // potion case saves right after changing the count.
                    CloudVariables.visionPotionCount += iScore;
                    SingletonPersistent<SaveManager>.Instance.Save();
                    text = Localization.Get("NNN vision potions added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;

                case "HeartPotion":
                    iScore = 2;
                    CloudVariables.heartPotionCount += iScore;
                    SingletonPersistent<SaveManager>.Instance.Save();
                    text = Localization.Get("NNN heart potions added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;

                case "ReviveStrongPotion":
                    iScore = 2;
                    CloudVariables.reviveStrongPotionCount += iScore;
                    SingletonPersistent<SaveManager>.Instance.Save();
                    text = Localization.Get("NNN revive potions added").Replace("NNN", iScore.ToString());
                    ShowMessage(text);
                    break;
                    
                case "NoTimerPotion":
                    // Grants exactly one, and the message carries no count.
                    CloudVariables.noTimerPotionCount += 1;
                    SingletonPersistent<SaveManager>.Instance.Save();
                    text = Localization.Get("infinity potion added");
                    ShowMessage(text);
                    break;

                case "com.rennoro.shazap.UnlockAllStages":
                    text = Localization.Get("buy levels purchased");
                    if(IAPManager.isDebug)
                    {
                        Debug.Log(text);
                    }
                    // Besides its message, this purchase grants a fixed bonus of 8 gems and 80
                    // coins through the database.
                    DBManager.IncreaseFunds("gems", 8);
                    DBManager.IncreaseFunds("coins", 80);
                    ShowMessage(text);
                    break;

                case "restore":
                    // A restore only shows a message and grants nothing here.
                    text = Localization.Get("purchases restored");
                    ShowMessage(text);

                    break;
            }

            // Sent only when the save manager reports analytics enabled and the id was not a coin
            // or gem pack.
            if(!customEventSent && SingletonPersistent<SaveManager>.Instance.IsAnalyticsEnabled)
            {
                Analytics.CustomEvent("Purchase", new Dictionary<string, object>
                {
                    { "item", id }
                });
            }
        }

        /// <summary>
        /// The message is dropped when no shop manager instance exists.
        /// </summary>
        void ShowMessage(string text)
        {
            if(ShopManager.GetInstance())
            {
                ShopManager.ShowMessage(text);
            }
        }

        /// <summary>
        /// The raw error text is shown without a localization lookup, unlike failed purchases.
        /// </summary>
        void HandleFailedInventory(string error)
        {
            if(ShopManager.GetInstance())
            {
                ShopManager.ShowMessage(error);
            }
        }

        void HandleFailedPurchase(string error)
        {
            if(IAPManager.isDebug)
            {
                Debug.LogWarning("Failed purchase: " + error);
            }

            // A user cancellation ends silently, with no message and at most the debug warning.
            if (error == "Transaction cancelled")
            {
                return;
            }

            string message = error;
            // The error text doubles as a localization key; without a matching entry the raw text
            // is shown.
            if (Localization.Exists(error))
            {
                message = Localization.Get(error);
            }
            
            if (ShopManager.GetInstance())
            {
                ShopManager.ShowMessage(message);
            }
        }

        void HandleSelectedItem(string id)
        {
            // Selection changes are only logged, and only in debug mode.
            if(IAPManager.isDebug)
            {
                Debug.Log("Selected: " + id);
            }
        }

        void HandleDeselectedItem(string id)
        {
            if(IAPManager.isDebug)
            {
                Debug.Log("Deselected: " + id);
            }
        }
    }
}
