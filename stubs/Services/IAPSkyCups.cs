// Stand-in for the game's in-app billing wrapper: every purchase ends unpaid; only a test's own call completes one.
using System;
using UnityEngine;

public static class IAPSkyCups
{
	public class IAPSkyCupsPurchase
	{
		public string ProductId;
	}

	/// <summary>Product names the game uses and their store product ids.</summary>
	static readonly string[,] Products =
	{
		{ "fullVersion", "com.skycups.fullversion" }
	};

	/// <summary>Raised when a purchase ends: the purchase, or null when it failed or was cancelled.</summary>
	public static event Action<IAPSkyCupsPurchase> PurchaseCompletionAction;

	/// <summary>Logs the request; on the next frame the purchase ends unpaid (PurchaseCompletionAction with null), as a store does after its dialog.</summary>
	public static void TryBuy(string productName, bool isConsumable)
	{
		Debug.Log("IAP: purchase of '" + productName + "' (" + GetProductIdByName(productName) + ") requested; there is no store, it ends unpaid");
		new GameObject("IAPSkyCups store").AddComponent<StoreDialog>();
	}

	/// <summary>The name of a store product id ("com.skycups.fullversion" gives "fullVersion"); null for an unknown id.</summary>
	public static string GetNameByProductId(string productId)
	{
		for (int i = 0; i < Products.GetLength(0); i++)
		{
			if (Products[i, 1] == productId)
			{
				return Products[i, 0];
			}
		}
		return null;
	}

	static string GetProductIdByName(string productName)
	{
		for (int i = 0; i < Products.GetLength(0); i++)
		{
			if (Products[i, 0] == productName)
			{
				return Products[i, 1];
			}
		}
		return null;
	}

	/// <summary>TEST ONLY: completes a paid purchase of the named product at once. Nothing in the game or the host calls it.</summary>
	public static void CompletePurchaseForTest(string productName)
	{
		string productId = GetProductIdByName(productName);
		if (productId == null)
		{
			throw new ArgumentException("unknown product: " + productName);
		}
		Debug.Log("IAP: test completes the purchase of '" + productName + "'");
		Raise(new IAPSkyCupsPurchase { ProductId = productId });
	}

	static void Raise(IAPSkyCupsPurchase purchase)
	{
		if (PurchaseCompletionAction != null)
		{
			PurchaseCompletionAction(purchase);
		}
	}

	/// <summary>The store's dialog: answers "not paid" on its first frame, then goes away.</summary>
	class StoreDialog : MonoBehaviour
	{
		void Update()
		{
			Destroy(gameObject);
			Debug.Log("IAP: the purchase ended unpaid");
			Raise(null);
		}
	}
}
