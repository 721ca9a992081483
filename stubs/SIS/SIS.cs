// Stand-in for Simple IAP System. DBManager keeps the player's funds, purchases, selections and data
// for real, as JSON in PlayerPrefs ("data"). IAPManager holds the products set in its inspector and
// answers unpaid: a virtual purchase is paid from the funds, a real-money purchase ends in
// purchaseFailedEvent; only a test's own call to CompletePurchase makes one succeed. ShopManager
// holds the shop's item buttons and prints its messages.
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Purchasing;

namespace SIS
{
	[Serializable]
	public class IAPCurrency
	{
		public string name;
		public int amount;
	}

	[Serializable]
	public class IAPObject
	{
		public string id;
		public string group;
		public ProductType type = ProductType.Consumable;
		public bool isVirtual;
		public List<IAPCurrency> virtualPrice = new List<IAPCurrency>();
		/// <summary>The store's price text for a real-money product.</summary>
		public string realPrice = "";
	}

	public class DBManager : MonoBehaviour
	{
		const string prefsKey = "data";
		static DBManager instance;
		static JSONNode data;

		/// <summary>The currencies and their starting amounts.</summary>
		public List<IAPCurrency> currencies = new List<IAPCurrency>();
		/// <summary>The key of the selection groups in the data.</summary>
		public string selected = "Selected";
		const string content = "Content", currency = "Currency", player = "Player";

		static DBManager()
		{
			Engine.Resetting += () => { data = null; instance = null; };
		}

		public static DBManager GetInstance()
		{
			if (instance == null) instance = (DBManager)FindObjectOfType(typeof(DBManager));
			return instance;
		}

		void Awake()
		{
			instance = this;
			Init();
		}

		public JSONNode GameData { get { return Data; } }

		static JSONNode Data
		{
			get
			{
				if (data == null) Load();
				return data;
			}
		}

		static void Load()
		{
			string saved = PlayerPrefs.GetString(prefsKey, "");
			data = saved.Length > 0 ? JSON.Parse(saved) : new JSONClass();
			foreach (string section in new[] { content, currency, player, "Selected" })
				if (data[section] == null) data[section] = new JSONClass();
		}

		static void Save() { PlayerPrefs.SetString(prefsKey, data.ToString()); }

		/// <summary>Loads the saved data and adds the currencies it lacks at their starting amounts.</summary>
		public void Init()
		{
			Load();
			foreach (IAPCurrency c in currencies)
				if (data[currency][c.name] == null) data[currency][c.name] = new JSONData(c.amount);
			Save();
		}

		public static void ClearAll()
		{
			PlayerPrefs.DeleteKey(prefsKey);
			data = null;
			if (GetInstance() != null) instance.Init();
		}

		public static int GetFunds(string currency_) { return Data[currency][currency_].AsInt; }

		public static void SetFunds(string currency_, int value)
		{
			Data[currency][currency_] = new JSONData(value);
			Save();
		}

		public static void IncreaseFunds(string currency_, int value) { SetFunds(currency_, GetFunds(currency_) + value); }

		public static bool isPurchased(string id) { return Data[content][id] != null && Data[content][id].AsInt > 0; }

		public static void SetToPurchased(string id)
		{
			Data[content][id] = new JSONData(1);
			Save();
		}

		static string SelectedKey { get { return GetInstance() != null ? instance.selected : "Selected"; } }

		public static bool isSelected(string id)
		{
			foreach (List<string> ids in GetAllSelected().Values)
				if (ids.Contains(id)) return true;
			return false;
		}

		/// <summary>Selects the item in its group; single drops what the group held before.</summary>
		public static bool SetToSelected(string id, bool single)
		{
			string group = IAPManager.GetIAPObjectGroupName(id);
			JSONNode groups = Data[SelectedKey];
			JSONArray ids = groups[group] as JSONArray;
			if (ids == null || single)
			{
				ids = new JSONArray();
				groups[group] = ids;
			}
			foreach (JSONNode n in ids.Children)
				if (n.Value == id) return false;
			ids.Add(new JSONData(id));
			Save();
			return true;
		}

		public static Dictionary<string, List<string>> GetAllSelected()
		{
			Dictionary<string, List<string>> all = new Dictionary<string, List<string>>();
			JSONClass groups = Data[SelectedKey] as JSONClass;
			if (groups == null) return all;
			foreach (string group in groups.Keys)
			{
				List<string> ids = new List<string>();
				JSONArray arr = groups[group] as JSONArray;
				if (arr != null)
					foreach (JSONNode n in arr.Children) ids.Add(n.Value);
				all[group] = ids;
			}
			return all;
		}

		public static int IncrementPlayerData(string id, int value)
		{
			int next = Data[player][id].AsInt + value;
			Data[player][id] = new JSONData(next);
			Save();
			return next;
		}

		public static void SetPlayerData(string id, JSONData data_)
		{
			Data[player][id] = data_;
			Save();
		}
	}

	public class IAPManager : MonoBehaviour
	{
		static IAPManager instance;

		public static bool isDebug;
		public static event Action<string> purchaseSucceededEvent;
		public static event Action<string> purchaseFailedEvent;
		public static event Action<string> inventoryRequestFailedEvent;

		/// <summary>The products, as set in the inspector.</summary>
		public List<IAPObject> products = new List<IAPObject>();

		static IAPManager()
		{
			Engine.Resetting += () => { purchaseSucceededEvent = null; purchaseFailedEvent = null; inventoryRequestFailedEvent = null; instance = null; };
		}

		/// <summary>Kept across scene loads, with the DBManager beside it.</summary>
		void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		public static IAPManager GetInstance()
		{
			if (instance == null) instance = (IAPManager)FindObjectOfType(typeof(IAPManager));
			return instance;
		}

		static List<IAPObject> Products { get { return GetInstance() != null ? instance.products : new List<IAPObject>(); } }

		public static string[] GetIAPKeys() { return Products.ConvertAll(p => p.id).ToArray(); }
		public static IAPObject GetIAPObject(string id) { return Products.Find(p => p.id == id); }

		public static string GetIAPObjectGroupName(string id)
		{
			IAPObject o = GetIAPObject(id);
			return o != null ? o.group : "";
		}

		public static string GetLocalizedPriceString(string id)
		{
			IAPObject o = GetIAPObject(id);
			return o != null ? o.realPrice : "";
		}

		/// <summary>A virtual product is paid from the funds; the real-money store is not available here.</summary>
		public static void PurchaseProduct(string productId)
		{
			IAPObject o = GetIAPObject(productId);
			if (o == null)
			{
				Fail(productId, "Product not found");
				return;
			}
			if (!o.isVirtual)
			{
				Fail(productId, "Billing is not available");
				return;
			}
			foreach (IAPCurrency price in o.virtualPrice)
				if (DBManager.GetFunds(price.name) < price.amount)
				{
					Fail(productId, "Insufficient funds");
					return;
				}
			foreach (IAPCurrency price in o.virtualPrice) DBManager.IncreaseFunds(price.name, -price.amount);
			CompletePurchase(productId);
		}

		/// <summary>The store's purchases are kept here already; the restore ends as the store's does, with "restore".</summary>
		public static void RestoreTransactions()
		{
			Debug.output("Purchase: restore");
			purchaseSucceededEvent?.Invoke("restore");
		}

		static void Fail(string productId, string error)
		{
			Debug.output("Purchase: " + productId + " failed: " + error);
			purchaseFailedEvent?.Invoke(error);
		}

		/// <summary>Records the product as bought and raises purchaseSucceededEvent: what a paid store answer does.</summary>
		public static void CompletePurchase(string productId)
		{
			IAPObject o = GetIAPObject(productId);
			if (o != null && o.type != ProductType.Consumable) DBManager.SetToPurchased(productId);
			Debug.output("Purchase: " + productId + " succeeded");
			purchaseSucceededEvent?.Invoke(productId);
		}
	}

	/// <summary>A shop item's button: a click buys the product, or selects it once bought.</summary>
	public class IAPItem : MonoBehaviour
	{
		public string productId;
		public bool isPurchased;

		public void Purchased(bool state) { isPurchased = state; }

		void OnClick()
		{
			if (DBManager.isPurchased(productId)) ShopManager.SelectItem(productId, true);
			else IAPManager.PurchaseProduct(productId);
		}
	}

	public class ShopManager : MonoBehaviour
	{
		static ShopManager instance;

		public static event Action<string> itemSelectedEvent;
		public static event Action<string> itemDeselectedEvent;

		static ShopManager()
		{
			Engine.Resetting += () => { itemSelectedEvent = null; itemDeselectedEvent = null; instance = null; };
		}

		void Awake() { instance = this; }

		public static ShopManager GetInstance()
		{
			if (instance == null) instance = (ShopManager)FindObjectOfType(typeof(ShopManager));
			return instance;
		}

		public static IAPItem GetIAPItem(string id)
		{
			foreach (GameObject go in Engine.ActiveObjects())
			{
				IAPItem item = go.GetComponent<IAPItem>();
				if (item != null && item.productId == id) return item;
			}
			return null;
		}

		public static void ShowMessage(string text) { Debug.output("Shop message: " + text); }

		/// <summary>Marks each shop item whose product is bought.</summary>
		public static void UnlockItems()
		{
			foreach (GameObject go in Engine.ActiveObjects())
			{
				IAPItem item = go.GetComponent<IAPItem>();
				if (item != null && DBManager.isPurchased(item.productId)) item.Purchased(true);
			}
		}

		/// <summary>The player selects or deselects an item in the shop.</summary>
		public static void SelectItem(string id, bool select)
		{
			if (select)
			{
				DBManager.SetToSelected(id, true);
				itemSelectedEvent?.Invoke(id);
			}
			else itemDeselectedEvent?.Invoke(id);
		}
	}
}
