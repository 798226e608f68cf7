/*
 * Lists the diamond packs in an additively loaded store scene and starts a purchase when a pack's
 * Buy button is pressed. updateList rebuilds every row from the template each time it runs: on
 * Start, when the purchase listener reports the products ready, and after a successful purchase.
 * While the store is enabled it follows PurchaseListener's static events, and a failure only shows
 * a localized message.
 */
using Lean.Localization;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MusicTwist.UI
{
	/// <summary>
	/// The diamond store (additive scene): one row per diamond pack with its Buy button.
	/// </summary>
	public class DiamondStore : MonoBehaviour
	{
		public const string SCENE = "TwistTheBall-PlatformJumper/Scene/DiamondStore";

		/// <summary>Parent of the rows.</summary>
		public Transform listParent;
		/// <summary>Inactive row template with Text "Diamonds", Text "Price" and Button "Buy".</summary>
		public GameObject itemTemplate;
		public Text messageText;

		/// <summary>
		/// Subscribing here and removing the handlers in OnDisable keeps the static events from
		/// calling a disabled or destroyed store.
		/// </summary>
		void OnEnable()
		{
			PurchaseListener.onProductInited += updateList;
			PurchaseListener.onPurchaseSuccess += onPurchaseSuccess;
			PurchaseListener.onPurchaseFailure += onPurchaseFailure;
		}

		void OnDisable()
		{
			PurchaseListener.onProductInited -= updateList;
			PurchaseListener.onPurchaseSuccess -= onPurchaseSuccess;
			PurchaseListener.onPurchaseFailure -= onPurchaseFailure;
		}

		void Start()
		{
			updateList();
		}

		void updateList()
		{
			// itemTemplate must not be a child of listParent, or this loop would destroy it as
			// well.
			foreach (Transform row in listParent) {
				Destroy(row.gameObject);
			}
			ListIAPDiamondData data = IAPManager.getListItemDiamondData();
			// A missing or empty list from the store falls back to the local pack data.
			if (data == null || data.products == null || data.products.Count == 0) {
				data = IAPManager.getLocalDiamondData();
			}
			if (data.products == null) {
				return;
			}
			foreach (ItemDiamondData item in data.products) {
				GameObject row = Instantiate(itemTemplate, listParent);
				row.name = "Pack" + item.diamond;
				row.SetActive(true);
				row.transform.Find("Diamonds").GetComponent<Text>().text = item.diamond.ToString();
				row.transform.Find("Price").GetComponent<Text>().text = item.priceString;
				Button buy = row.transform.Find("Buy").GetComponent<Button>();
				buy.gameObject.name = "Buy" + item.diamond;
				// Each Buy listener captures its own pack's product id.
				string productId = item.productId;
				buy.onClick.AddListener(() => {
					SoundManager.playSoundOnClick();
					messageText.text = string.Empty;
					IAPManager.getInstance().OnPurchaseClicked(productId);
				});
			}
		}

		void onPurchaseSuccess(string productId)
		{
			messageText.text = string.Empty;
			updateList();
		}

		void onPurchaseFailure(Product product, PurchaseFailureReason reason)
		{
			messageText.text = LeanLocalization.GetTranslationText("purchase_failed");
		}

		public void close()
		{
			SoundManager.playSoundOnClick();
			SceneManager.UnloadSceneAsync(SCENE);
		}
	}
}
