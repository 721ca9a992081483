/*
 * Debug hooks: one wipes all database data and reinitializes it, the other raises the stored level
 * by one and asks the shop to unlock items.
 */
using SIS;
using UnityEngine;

public class DebugCalls : MonoBehaviour
{
    public void Reset()
    {
        if(DBManager.GetInstance())
        {
            DBManager.ClearAll();
            DBManager.GetInstance().Init();
        }
    }

    public void LevelUp()
    {
        if(DBManager.GetInstance())
        {
            int newLevel = DBManager.IncrementPlayerData("level", 1);

            if (ShopManager.GetInstance())
            {
                ShopManager.UnlockItems();
            }

            Debug.Log("Leveled up to level: " + newLevel + "! Shop Manager tried to unlock new items.");
        }
    }
}
