// Stands in for the Mobage SDK (sign-in and billing): the signed-in user is the BRIDAFEN_MOBAGE_USER setting, the device's own guest or the Facebook user's; bank data comes from the game server stand-in; purchases answer cancelled.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mobage
{
	public enum ServerEnvironment
	{
		Sandbox,
		Production,
	}

	public enum SimpleAPIStatus
	{
		SimpleAPIStatusSuccess,
		SimpleAPIStatusError,
		Success = SimpleAPIStatusSuccess,
		SUCCESS = SimpleAPIStatusSuccess,
	}

	public enum CancelableAPIStatus
	{
		CancelableAPIStatusSuccess,
		CancelableAPIStatusCancel,
		CancelableAPIStatusError,
		Success = CancelableAPIStatusSuccess,
		SUCCESS = CancelableAPIStatusSuccess,
	}

	public class Error
	{
		public int code;
		public string description;
		public string localizedDescription;

		public Error(int code, string description)
		{
			this.code = code;
			this.description = description;
			localizedDescription = description;
		}

		public override string ToString()
		{
			return "Mobage error " + code + ": " + description;
		}
	}

	public class User
	{
		public string uid;
		public string nickname;
		public string displayName = string.Empty;
		public string aboutMe = string.Empty;
		public string thumbnailUrl;
		public int grade;
	}

	public class ItemData
	{
		public string itemId;
		public string name;
		public int price;
		public string longDescription = string.Empty;
		public string imageUrl = string.Empty;
		public string originPrice = string.Empty;
		public string originPriceLabel = string.Empty;
		public string originCurrencyLabel = string.Empty;
		public string currency = string.Empty;
		public bool itemForCash;

		// {"id","name","price","longDescription","imageUrl","originPrice","originPriceLabel","originCurrencyLabel","currency","itemForCash"}
		internal static ItemData FromJson(Hashtable h)
		{
			ItemData item = new ItemData();
			item.itemId = Bank.Text(h, "id");
			item.name = Bank.Text(h, "name");
			item.price = Convert.ToInt32(h["price"] ?? 0);
			item.longDescription = Bank.Text(h, "longDescription");
			item.imageUrl = Bank.Text(h, "imageUrl");
			item.originPrice = Bank.Text(h, "originPrice");
			item.originPriceLabel = Bank.Text(h, "originPriceLabel");
			item.originCurrencyLabel = Bank.Text(h, "originCurrencyLabel");
			item.currency = Bank.Text(h, "currency");
			item.itemForCash = h["itemForCash"] is bool && (bool)h["itemForCash"];
			return item;
		}
	}

	public class ItemQuantity
	{
		public ItemData item;
		public int quantity;
	}

	public class Transaction
	{
		public string uid;
		public string state;
		public string comment = string.Empty;
		public List<ItemQuantity> items = new List<ItemQuantity>();

		// {"id","state","comment","items":[{"item":{...ItemData},"quantity":n}]}
		internal static Transaction FromJson(Hashtable h)
		{
			Transaction t = new Transaction();
			t.uid = Bank.Text(h, "id");
			t.state = Bank.Text(h, "state");
			t.comment = Bank.Text(h, "comment");
			foreach (object o in (h["items"] as ArrayList) ?? new ArrayList())
			{
				Hashtable entry = (Hashtable)o;
				ItemQuantity iq = new ItemQuantity();
				iq.item = ItemData.FromJson((Hashtable)entry["item"]);
				iq.quantity = Convert.ToInt32(entry["quantity"] ?? 1);
				t.items.Add(iq);
			}
			return t;
		}
	}

	public class Mobage
	{
		public class MobageUIVisibleNotification
		{
			public bool visible;
		}

		public delegate void MobageUIVisibleHandler(MobageUIVisibleNotification note);

		// Raised when Mobage's own screens show or hide; this stand-in has none.
		public static event MobageUIVisibleHandler MobageUIVisible;

		public static void initializeMobageWithStandardParameters(ServerEnvironment environment, string appId, object version, string consumerKey, string consumerSecret)
		{
			// The Mobage SDK sets itself up for the chosen server with the app id, consumer key
			// and consumer secret. This stub only logs the environment, app id and version,
			// ignores consumerKey and consumerSecret, and sets nothing up.
			Debug.Log("Mobage initialised: " + environment + " app " + appId + " version " + version);
		}
	}

	public class SocialService
	{
		public class BalanceUpdateNotification
		{
		}

		public delegate void BalanceUpdateHandler(BalanceUpdateNotification note);
		public delegate void executeLoginWithParams_onCompleteCallback(CancelableAPIStatus status, Error error);
		public delegate void executeLogout_onCompleteCallback(SimpleAPIStatus status, Error error);
		public delegate void getCurrentBalance_onCompleteCallback(SimpleAPIStatus status, Error error, string currencyName, string currencyIcon, int balance);
		public delegate void getFacebookId_onCompleteCallback(SimpleAPIStatus status, Error error, string id, string fbid);
		public delegate void getASCItems_onCompleteCallback(SimpleAPIStatus status, Error error, List<ItemData> items);
		public delegate void purchaseASCItem_onCompleteCallback(CancelableAPIStatus status, Error error);
		public delegate void syncSocialAccountWithParams_onCompleteCallback(SimpleAPIStatus status, Error error, List<string> keys, List<string> values);
		public delegate void giftASC_onCompleteCallback(SimpleAPIStatus status, Error error, Int32 amount);

		public static event BalanceUpdateHandler BalanceUpdate;

		internal static User s_user;

		// LOGIN_TYPE "guest" signs in this device's guest (grade 1, its id kept in PlayerPrefs); "facebook" the Mobage
		// user of the Facebook user of the setting BRIDAFEN_FB_USER ("fb" and his id); others the user of the setting
		// BRIDAFEN_MOBAGE_USER (grade 2); cancelled when the setting is empty. After a logout, "establish_session"
		// (the start's silent sign-in) is cancelled until the player signs in again.
		public static void executeLoginWithParams(List<string> keys, List<string> values, executeLoginWithParams_onCompleteCallback callback)
		{
			int i = keys.IndexOf("LOGIN_TYPE");
			bool guest = i >= 0 && i < values.Count && values[i] == "guest";
			bool silent = i >= 0 && i < values.Count && values[i] == "establish_session";
			string fbUser = (Environment.GetEnvironmentVariable("BRIDAFEN_FB_USER") ?? string.Empty).Trim();
			string id = guest ? PlayerPrefs.GetString("MobageGuestId") : (Environment.GetEnvironmentVariable("BRIDAFEN_MOBAGE_USER") ?? string.Empty).Trim();
			if (i >= 0 && i < values.Count && values[i] == "facebook")
			{
				id = fbUser.Length > 0 ? "fb" + fbUser : string.Empty;
			}
			if (silent && PlayerPrefs.GetInt("MobageLoggedOut") == 1)
			{
				id = string.Empty;
			}
			else if (!silent)
			{
				PlayerPrefs.SetInt("MobageLoggedOut", 0);
			}
			if (guest && id.Length == 0)
			{
				id = "guest" + Guid.NewGuid().ToString("N").Substring(0, 12);
				PlayerPrefs.SetString("MobageGuestId", id);
				PlayerPrefs.Save();
			}
			if (id.Length == 0)
			{
				SdkRunner.Later(() => callback(CancelableAPIStatus.CancelableAPIStatusCancel, null));
				return;
			}
			s_user = new User();
			s_user.uid = id;
			s_user.nickname = id;
			s_user.thumbnailUrl = "https://images.example/mobage/" + id + ".png";
			s_user.grade = guest ? 1 : 2;
			SdkRunner.Later(() => callback(CancelableAPIStatus.CancelableAPIStatusSuccess, null));
		}

		public static void executeLogout(executeLogout_onCompleteCallback callback)
		{
			s_user = null;
			PlayerPrefs.SetInt("MobageLoggedOut", 1);
			PlayerPrefs.Save();
			SdkRunner.Later(() => callback(SimpleAPIStatus.SimpleAPIStatusSuccess, null));
		}

		public static void getCurrentBalance(getCurrentBalance_onCompleteCallback callback)
		{
			Bank.Get("MobageBalance.php", "", "balance", (error, h) =>
			{
				if (error != null)
				{
					callback(SimpleAPIStatus.SimpleAPIStatusError, error, null, null, 0);
					return;
				}
				callback(SimpleAPIStatus.SimpleAPIStatusSuccess, null, Bank.Text(h, "currencyName"), Bank.Text(h, "currencyIcon"), Convert.ToInt32(h["balance"]));
			});
		}

		public static void getFacebookId(getFacebookId_onCompleteCallback callback)
		{
			Error error = Bank.SignedIn();
			SdkRunner.Later(() => callback(error == null ? SimpleAPIStatus.SimpleAPIStatusSuccess : SimpleAPIStatus.SimpleAPIStatusError, error, error == null ? s_user.uid : null, FB.UserId));
		}

		// Links the Facebook account of this device (BRIDAFEN_FB_USER); without one the player cancels.
		public static void syncSocialAccountWithParams(List<string> keys, List<string> values, syncSocialAccountWithParams_onCompleteCallback callback)
		{
			Error error = Bank.SignedIn();
			if (error == null && string.IsNullOrEmpty((Environment.GetEnvironmentVariable("BRIDAFEN_FB_USER") ?? string.Empty).Trim()))
			{
				error = new Error(2, "The user cancelled");
			}
			SdkRunner.Later(() => callback(error == null ? SimpleAPIStatus.SimpleAPIStatusSuccess : SimpleAPIStatus.SimpleAPIStatusError, error, keys, values));
		}

		// The premium currency on sale for money (ASC).
		public static void getASCItems(getASCItems_onCompleteCallback callback)
		{
			Bank.GetItems(string.Empty, callback.Invoke);
		}

		// Billing: answers cancelled (unpaid).
		public static void purchaseASCItem(ItemData item, purchaseASCItem_onCompleteCallback callback)
		{
			Error error = Bank.SignedIn();
			// The Mobage SDK opens its purchase screen for this item. This stub ignores the item
			// and charges nothing: a signed-in user always gets cancelled, and only a missing
			// sign-in gives an error.
			SdkRunner.Later(() => callback(error != null ? CancelableAPIStatus.CancelableAPIStatusError : CancelableAPIStatus.CancelableAPIStatusCancel, error));
		}

		public static void giftASC(string giftCode, giftASC_onCompleteCallback callback)
		{
			Bank.Get("MobageGift.php", "code=" + Uri.EscapeDataString(giftCode), "amount", (error, h) =>
			{
				if (error != null)
				{
					callback(SimpleAPIStatus.SimpleAPIStatusError, error, 0);
					return;
				}
				callback(SimpleAPIStatus.SimpleAPIStatusSuccess, null, Convert.ToInt32(h["amount"]));
				RaiseBalanceUpdate();
			});
		}

		// Mobage's web pages (terms, privacy, store review): the address is printed.
		public static void openCustomerRelationPage(string page)
		{
			Application.OpenURL("https://mobage.example/customer/" + page);
		}

		static void RaiseBalanceUpdate()
		{
			if (BalanceUpdate != null)
			{
				BalanceUpdate(new BalanceUpdateNotification());
			}
		}
	}

	public class People
	{
		public delegate void getCurrentUser_onCompleteCallback(SimpleAPIStatus status, Error error, User user);

		public static void getCurrentUser(getCurrentUser_onCompleteCallback callback)
		{
			Error error = Bank.SignedIn();
			User user = SocialService.s_user;
			SdkRunner.Later(() => callback(error == null ? SimpleAPIStatus.SimpleAPIStatusSuccess : SimpleAPIStatus.SimpleAPIStatusError, error, user));
		}
	}

	public class Auth
	{
		public delegate void authorizeToken_onCompleteCallback(SimpleAPIStatus status, Error error, string verifier);

		// The verifier the game server checks is "v" + token.
		public static void authorizeToken(string token, authorizeToken_onCompleteCallback callback)
		{
			Error error = Bank.SignedIn();
			if (error == null && string.IsNullOrEmpty(token))
			{
				error = new Error(3, "No token to authorize");
			}
			// The Mobage SDK asks the Mobage server to authorize the token. This stub sends no
			// request and makes the verifier locally.
			SdkRunner.Later(() => callback(error == null ? SimpleAPIStatus.SimpleAPIStatusSuccess : SimpleAPIStatus.SimpleAPIStatusError, error, error == null ? "v" + token : null));
		}
	}

	public class BankInventory
	{
		public delegate void getItemsForIds_onCompleteCallback(SimpleAPIStatus status, Error error, List<ItemData> items);
		public delegate void getItemForId_onCompleteCallback(SimpleAPIStatus status, Error error, ItemData item);

		public static void getItemsForIds(List<string> ids, getItemsForIds_onCompleteCallback callback)
		{
			Bank.GetItems(string.Join(",", ids), callback.Invoke);
		}

		public static void getItemForId(string id, getItemForId_onCompleteCallback callback)
		{
			Bank.GetItems(id, (status, error, items) =>
			{
				if (status == SimpleAPIStatus.SimpleAPIStatusSuccess && items.Count == 0)
				{
					callback(SimpleAPIStatus.SimpleAPIStatusError, new Error(404, "No item " + id), null);
					return;
				}
				callback(status, error, status == SimpleAPIStatus.SimpleAPIStatusSuccess ? items[0] : null);
			});
		}
	}

	public class BankDebit
	{
		public delegate void getTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);
		public delegate void authorizeTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);
		public delegate void cancelTransaction_onCompleteCallback(SimpleAPIStatus status, Error error, Transaction transaction);
		public delegate void createTransaction_onCompleteCallback(CancelableAPIStatus status, Error error, Transaction transaction);

		// A transaction the game server opened (NewTransaction.php).
		public static void getTransaction(string id, getTransaction_onCompleteCallback callback)
		{
			Bank.GetTransaction(id, null, callback.Invoke);
		}

		// The player confirms spending premium currency on the game server's transaction.
		public static void authorizeTransaction(Transaction transaction, authorizeTransaction_onCompleteCallback callback)
		{
			Bank.GetTransaction(transaction.uid, "authorized", callback.Invoke);
		}

		public static void cancelTransaction(Transaction transaction, cancelTransaction_onCompleteCallback callback)
		{
			Bank.GetTransaction(transaction.uid, "canceled", callback.Invoke);
		}

		// Billing: answers cancelled (unpaid).
		public static void createTransactionForItem(ItemData item, int quantity, string comment, createTransaction_onCompleteCallback callback)
		{
			Error error = Bank.SignedIn();
			// The Mobage SDK opens a transaction for the item and the player's confirmation. This
			// stub ignores the item, quantity and comment, creates no transaction, and always
			// passes null as the transaction.
			SdkRunner.Later(() => callback(error != null ? CancelableAPIStatus.CancelableAPIStatusError : CancelableAPIStatus.CancelableAPIStatusCancel, error, null));
		}
	}

	// The Mobage bank, kept by the game server stand-in: GET https://mobage.example/bank/<name>.php?mid=<user>&...
	// answering a JSON object, or {"error":"..."}.
	internal static class Bank
	{
		const string c_bank = "https://mobage.example/bank/";

		internal static Error SignedIn()
		{
			return SocialService.s_user == null ? new Error(401, "Not authorized: no Mobage user is signed in") : null;
		}

		internal static string Text(Hashtable h, string key)
		{
			return h[key] == null ? string.Empty : h[key].ToString();
		}

		// answer gets the JSON object when it holds the key, else an Error.
		internal static void Get(string php, string query, string key, Action<Error, Hashtable> answer)
		{
			Error error = SignedIn();
			if (error != null)
			{
				SdkRunner.Later(() => answer(error, null));
				return;
			}
			string url = c_bank + php + "?mid=" + Uri.EscapeDataString(SocialService.s_user.uid) + (query.Length > 0 ? "&" + query : string.Empty);
			SdkRunner.Get(url, (wwwError, text) =>
			{
				Hashtable h = MiniJSON.jsonDecode(text) as Hashtable;
				if (h != null && h["error"] != null)
				{
					answer(new Error(400, h["error"].ToString()), null);
				}
				else if (wwwError != null || h == null || !h.ContainsKey(key))
				{
					answer(new Error(500, wwwError ?? "Unreadable answer from the Mobage bank: " + text), null);
				}
				else
				{
					answer(null, h);
				}
			});
		}

		// ids: comma-separated item ids; empty for the ASC items. Answer {"items":[ItemData...]}.
		internal static void GetItems(string ids, Action<SimpleAPIStatus, Error, List<ItemData>> answer)
		{
			Get("MobageItems.php", "ids=" + Uri.EscapeDataString(ids), "items", (error, h) =>
			{
				if (error != null)
				{
					answer(SimpleAPIStatus.SimpleAPIStatusError, error, null);
					return;
				}
				List<ItemData> items = new List<ItemData>();
				foreach (object o in (h["items"] as ArrayList) ?? new ArrayList())
				{
					items.Add(ItemData.FromJson((Hashtable)o));
				}
				answer(SimpleAPIStatus.SimpleAPIStatusSuccess, null, items);
			});
		}

		// state: null to read, "authorized" or "canceled" to move it on. Answer: the Transaction.
		internal static void GetTransaction(string id, string state, Action<SimpleAPIStatus, Error, Transaction> answer)
		{
			string query = "id=" + Uri.EscapeDataString(id ?? string.Empty) + (state != null ? "&state=" + state : string.Empty);
			Get("MobageTransaction.php", query, "id", (error, h) =>
			{
				if (error != null)
				{
					answer(SimpleAPIStatus.SimpleAPIStatusError, error, null);
					return;
				}
				answer(SimpleAPIStatus.SimpleAPIStatusSuccess, null, Transaction.FromJson(h));
			});
		}
	}
}
