/*
 * Connects the game to Unity IAP and exposes itself as a singleton set in Awake. Init registers
 * five consumable currency packs and one subscription, and UnityPurchasing then calls
 * OnInitialized. That method sets VIP status from whether the subscription has a receipt and
 * passes it to Appodeal as a custom rule. InitForBtn fills ProductGS and SubscriptionGS buttons,
 * or remembers their parent until the store is ready. ProcessPurchase credits currency packs and
 * turns ads off, or marks VIP, and isShowAds tells AppodealManager whether interstitials may show.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseManagerGS : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Assigned in Awake, and read by the product buttons and AppodealManager.
	/// </summary>
	public static PurchaseManagerGS Instance;

	private IStoreController m_StoreController;
	private IExtensionProvider m_StoreExtensionProvider;

	private string MONEY_1 = "money_1";
	private string MONEY_2 = "money_2";
	private string MONEY_3 = "money_3";
	private string MONEY_4 = "money_4";
	private string MONEY_5 = "money_5";

	private string VIP = "vip";
	public bool isVip;

	bool isInitBtn;
	Transform parentBtn;

	/// <summary>
	/// Starts true. It is cleared by the VIP subscription or a currency purchase, and read through
	/// isShowAds.
	/// </summary>
	bool isAdvertising = true;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		if (m_StoreController == null)
		{
			Init();
		}
	}

	public bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public void BuyProductID(string productId)
	{
		if (IsInitialized())
		{
			Product product = m_StoreController.products.WithID(productId);

			if (product != null && product.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
				m_StoreController.InitiatePurchase(product);
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		else
		{
			Debug.Log("BuyProductID FAIL. Not initialized.");
		}
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		Debug.Log("OnInitialized: PASS");
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;
		// VIP status comes from the subscription receipt each time the store initializes. When it
		// is active, "_premium" is also written to PlayerPrefs.
		isVip = m_StoreController.products.WithID(VIP).hasReceipt;

		if (isVip)
		{
			AppodealManager.Inst.SetFilterBool("subPrem", true);
			PlayerPrefs.SetString("_premium", "activate");
			isAdvertising = false;
		}
		else
		{
			AppodealManager.Inst.SetFilterBool("subPrem", false);
		}
		// Completes an InitForBtn request made before the store was ready.
		if (isInitBtn && parentBtn)
		{
			InitForBtn(parentBtn);
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
	}

	/// <summary>
	/// For money_1 to money_5, the amount credited is the first space-separated word of the
	/// localized title read as an integer. A title of "500 coins" credits 500 and then sends the
	/// server request.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		if (string.Equals(args.purchasedProduct.definition.id, MONEY_1, System.StringComparison.Ordinal))
		{
			print("# " + args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			int price = System.Convert.ToInt32(args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			print("$");
			MoneyTransaction.AddMoney(price);

			SendPurchaseOnServer(price);

		}
		else if (string.Equals(args.purchasedProduct.definition.id, MONEY_2, System.StringComparison.Ordinal))
		{
			print("# " + args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			int price = System.Convert.ToInt32(args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			print("$");
			MoneyTransaction.AddMoney(price);

			SendPurchaseOnServer(price);

		}
		else if (string.Equals(args.purchasedProduct.definition.id, MONEY_3, System.StringComparison.Ordinal))
		{
			print("# " + args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			int price = System.Convert.ToInt32(args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			print("$");
			MoneyTransaction.AddMoney(price);

			SendPurchaseOnServer(price);

		}
		else if (string.Equals(args.purchasedProduct.definition.id, MONEY_4, System.StringComparison.Ordinal))
		{
			print("# " + args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			int price = System.Convert.ToInt32(args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			print("$");
			MoneyTransaction.AddMoney(price);

			SendPurchaseOnServer(price);

		}
		else if (string.Equals(args.purchasedProduct.definition.id, MONEY_5, System.StringComparison.Ordinal))
		{
			print("# " + args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			int price = System.Convert.ToInt32(args.purchasedProduct.metadata.localizedTitle.ToString().Split(' ')[0]);
			print("$");
			MoneyTransaction.AddMoney(price);

			SendPurchaseOnServer(price);

		}
		else if (string.Equals(args.purchasedProduct.definition.id, VIP, System.StringComparison.Ordinal))
		{
			isVip = true;
			isAdvertising = false;
			AppodealManager.Inst.SetFilterBool("subPrem", true);
		}
		else
		{

		}

		// Every product ID, unknown ones included, is reported to Unity IAP as Complete.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
	}

	private void Init()
	{
		if (IsInitialized())
		{
			return;
		}

		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		builder.AddProduct(MONEY_1, ProductType.Consumable);
		builder.AddProduct(MONEY_2, ProductType.Consumable);
		builder.AddProduct(MONEY_3, ProductType.Consumable);
		builder.AddProduct(MONEY_4, ProductType.Consumable);
		builder.AddProduct(MONEY_5, ProductType.Consumable);
		// The subscription is mapped to the Google Play store under the same ID, "vip".
		builder.AddProduct(VIP, ProductType.Subscription, new IDs
		{
			{VIP, "GooglePlay"}
		});

		// Initialization is asynchronous; the result arrives in OnInitialized or
		// OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}

	public void InitForBtn(Transform parentButtons)
	{
		if (IsInitialized())
		{
			var buttonsPurchase = parentButtons.GetComponentsInChildren<ProductGS>();
			var buttonsSubscription = parentButtons.GetComponentsInChildren<SubscriptionGS>();

			foreach (var item in buttonsPurchase)
			{
				// The button title shows only the first word of the localized title, the same
				// number that ProcessPurchase credits.
				var t = m_StoreController.products.WithID(item.key).metadata.localizedTitle;
				item.Init(m_StoreController.products.WithID(item.key).metadata.localizedPriceString,
					t.Split(' ')[0]);
			}
			foreach (var item in buttonsSubscription)
			{
				item.Init(m_StoreController.products.WithID(item.key).metadata.localizedPriceString);
			}
		}
		else
		{
			// Only the latest parent is kept for the deferred fill, so a later call replaces an
			// earlier one.
			isInitBtn = true;
			parentBtn = parentButtons;
		}
	}

	private void SendPurchaseOnServer(float price)
	{
		// Sends a request carrying the device identifier to cs_main.url_server, then turns ads off
		// locally for this session.
		string url = cs_main.url_server + "RTDO_changeads.php?deviceid=" + cs_main.Identifier;

		WWW www = new WWW(url);
		SetAdvertising(false);
	}

	public void SetAdvertising(bool value)
	{
		isAdvertising = value;
	}


	/// <summary>
	/// AppodealManager.ShowFullScreen reads this before showing an interstitial.
	/// </summary>
	public bool isShowAds
	{
		get
		{
			return isAdvertising;
		}
	}
}
