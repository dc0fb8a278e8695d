/*
 * Runs the in-app store on Google Play billing through the Prime31 GoogleIAB plugin. At start it
 * initializes billing. Once billing is reported as supported, it queries inventory for a fixed
 * product list, checks each owned purchase's signature and package name, and turns ownership into
 * unlock flags on the SaveShop singleton. It also writes device-bound encoded copies of those
 * flags to PlayerPrefs. Shop UI code calls ShowShopWindow, ButtonPressed and RestorePressed, and
 * results come back through GoogleIABManager events subscribed in OnEnable. A cached ShopWindowUI
 * (swui) and its shadow overlay, toggled by Block, keep the shop covered while a purchase or
 * restore is pending.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using Prime31;
using GameAnalyticsSDK;

public class ShopWindow : MonoBehaviour {
	public delegate void ShopWindow_Callback ();
	/// <summary>
	/// Raised by SuccessDestroyTuningList at the start of every ShowShopWindow call; the null check
	/// there covers the case where nothing is subscribed.
	/// </summary>
	public static event ShopWindow_Callback OnDestroyTuningList;
	
	/// <summary>
	/// Product ids sent to GoogleIAB.queryInventory and to the UI's Set method. The same literals
	/// reappear as switch cases in PurchaseTuning, PurchaseChords and CheckPurchasedProducts, so
	/// adding or renaming a product means changing every one of those places.
	/// </summary>
	private string[] productIdentifiers = new string[]{"com.drasaren.guitartuna.custombundle", 
													   "com.drasaren.guitartuna.heavybundle",
													   "com.drasaren.guitartuna.openbundle",
													   "com.drasaren.guitartuna.ukulele",
													   "com.drasaren.guitartuna.bass",
													   "com.drasaren.guitartuna.proversion",
													   "com.drasaren.guitartuna.guitars",
													   "com.drasaren.guitartuna.otherinstruments",
													   "com.drasaren.guitartuna.banjo",
													   "com.drasaren.guitartuna.balalaika",
													   "com.drasaren.guitartuna.mandolin",
													   "com.drasaren.guitartuna.guitar7",
													   "com.drasaren.guitartuna.guitar12",
													   "com.drasaren.guitartuna.violin",
													   "com.drasaren.guitartuna.chordsall",
													   "com.drasaren.guitartuna.chordsopen",
													   "com.drasaren.guitartuna.chordspower",
													   "com.drasaren.guitartuna.chordsseventh",
													   "com.drasaren.guitartuna.chordsashape",
													   "com.drasaren.guitartuna.chordseshape"};


	/// <summary>
	/// Only billingSupportedE sets this true. It is cleared when billing is not supported, when the
	/// inventory query fails, or when there is no connectivity at InAppCheckFunction. Restore is
	/// refused while it is false.
	/// </summary>
	private bool canMakePayments = false;
    [HideInInspector]
    public static string shopText = string.Empty;
    /// <summary>
    /// SKU list from the most recent successful inventory query. It is null until that query
    /// returns, and SetItems keeps polling until it is non-empty.
    /// </summary>
    private static List<GoogleSkuInfo> _allProducts;
    public static List<GoogleSkuInfo> Products { get { return _allProducts; } }

    /// <summary>
    /// Owned purchases from the same inventory query. RestoreCompletedTransactions replays this
    /// cached list rather than querying again.
    /// </summary>
    private static List<GooglePurchase> _allPurchasedProducts;
    public static List<GooglePurchase> PurchasedProducts { get { return _allPurchasedProducts; } }

	/// <summary>
	/// Cleared at the start of queryInventorySucceededE and set at the end of
	/// CheckPurchasedProducts. SetItems therefore fills the UI only after the unlock flags reflect
	/// the latest inventory.
	/// </summary>
	private bool androidInAppChecked = false;

	/// <summary>
	/// Cached shop UI, found by object name or by type. It may be null whenever no shop UI is open,
	/// so every use is null-checked.
	/// </summary>
	private ShopWindowUI swui;
	
	[HideInInspector]
    public bool wasPurchase = false;
    [HideInInspector]
	public bool restorePressed = false;

	/// <summary>
	/// Builds the public key passed to GoogleIAB.init and used for every signature check. It is
	/// created in InAppStart, so purchase and restore paths that need it fail with an error popup
	/// if billing init never ran.
	/// </summary>
	private KeyBuilder androidPK;
	/// <summary>
	/// Created lazily in PurchaseProduct. The value of its A(16) call goes out with the purchase,
	/// and purchaseSucceededE compares the returned payload with its A() call.
	/// </summary>
	private DeveloperPayloadGenerator androidKey;
	/// <summary>
	/// Created lazily wherever it is first needed. Verify is called with a purchase's originalJson,
	/// its signature and the built public key.
	/// </summary>
	private SignatureVerifier androidDecrypt;

	/// <summary>
	/// Holds the overlay state requested while no shop UI could be found; Wait applies it on a
	/// later retry.
	/// </summary>
	private bool prevBlock = false;

	/// <summary>
	/// Renames the object and keeps it across scene loads. Because the object is never destroyed on
	/// a scene change, the billing event subscriptions from OnEnable and the cached static lists
	/// stay alive between scenes.
	/// </summary>
	void Awake () {
		gameObject.name = "GoogleIABEventListener";
		DontDestroyOnLoad (gameObject);
	}
	
	// Use this for initialization
	void Start () {
		// Without connectivity at start, billing is never initialized, canMakePayments stays false
		// and the product list stays null.
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			// Device models matched by these substrings get an error message in shopText and never
			// connect to billing.
			if(SystemInfo.deviceModel.Contains("Nokia") || SystemInfo.deviceModel.Contains("RIM")) shopText = "Device Error - Shop not supported";
			else StartCoroutine(ConnectToMarket());
		}
	}
	
	void OnDestroy () {
		// Stops any pending SetItems polling loops and Wait retries, which would otherwise keep
		// touching destroyed UI.
		StopAllCoroutines ();
	}

	/// <summary>
	/// Opens the shop on a tab. It raises OnDestroyTuningList, locates the UI by its clone name,
	/// shows loading text while no products are known, then starts SetItems to fill the UI once
	/// data is ready.
	/// </summary>
	public void ShowShopWindow(int tab)
	{
		SuccessDestroyTuningList();
		GameObject shopMain = GameObject.Find("ShopMain(Clone)");
		if(shopMain != null)
		{
			swui = shopMain.GetComponent<ShopWindowUI>();
			if(swui != null)
			{
				if(!(_allProducts != null && _allProducts.Count > 0)) swui.LoadingText(true);
				else swui.LoadingText(false);
			}
		}
        StartCoroutine(SetItems(tab));
    }
	
    /// <summary>
    /// Polling loop. After a one-second wait it fills the UI if products exist and the inventory
    /// check has finished; otherwise it starts a fresh copy of itself. It therefore repeats about
    /// once a second until the data arrives or OnDestroy stops it, and each ShowShopWindow call
    /// starts its own loop.
    /// </summary>
    private IEnumerator SetItems(int tab)
    {
        yield return new WaitForSeconds(1.0f);
		if(_allProducts != null && _allProducts.Count > 0 && androidInAppChecked)
		{
			if(swui != null) 
			{
				swui.LoadingText(false);
				swui.Set(productIdentifiers, tab);
			}
			else 
			{
				// Used when the UI was not found by name in ShowShopWindow; the first ShopWindowUI
				// in the scene becomes the cache.
				swui = FindObjectOfType<ShopWindowUI>();
				if(swui != null) 
				{
					swui.LoadingText(false);
					swui.Set(productIdentifiers, tab);
				}
			}
		}
		else
		{
			// Keeps the loading text visible on each retry in case the UI was rebuilt in the
			// meantime.
			if(swui != null) swui.LoadingText(true);
			StartCoroutine(SetItems(tab));
		}
    }

	/// <summary>
	/// Entry point for shop buttons; the name is a product id. A null or empty name is ignored.
	/// </summary>
	public void ButtonPressed(string name)
	{
		if (!string.IsNullOrEmpty(name)) PurchaseProduct(name);
	}
	
	/// <summary>
	/// Shows or hides the shadow overlay that covers the shop during a pending operation. If no UI
	/// with a shadow can be found, the requested state goes into prevBlock and Wait retries every
	/// half second. StartCoroutine needs an active GameObject, hence the activeSelf check. Example:
	/// Block(true) before the shop exists stores true and retries until an object named
	/// "Shop(Clone)" with a shadow appears.
	/// </summary>
	void Block(bool b)
	{
		if(swui != null && swui.shadow != null)
		{
			swui.shadow.SetActive(b);
		}
		else
		{
			// This lookup uses the name "Shop(Clone)" and replaces the cached swui when found.
			GameObject shopMain = GameObject.Find("Shop(Clone)");
			if(shopMain != null)
			{
				swui = shopMain.GetComponent<ShopWindowUI>();
				if(swui != null && swui.shadow != null)
				{
					swui.shadow.SetActive(b);
				}
				else 
				{
					prevBlock = b;
					if(gameObject.activeSelf) StartCoroutine(Wait());
				}
			}
			else 
			{
				prevBlock = b;
				if(gameObject.activeSelf) StartCoroutine(Wait());
			}
		}
	}

	/// <summary>
	/// Reapplies whatever prevBlock holds when the delay ends, not the value at scheduling time. If
	/// Block(true) and then Block(false) are both deferred, both retries apply false.
	/// </summary>
	IEnumerator Wait()
	{
		yield return new WaitForSeconds(0.5f);
		Block(prevBlock);
	}

    /// <summary>
    /// Sets restorePressed first, so restored items unlock without purchase popups or analytics.
    /// Online but with payments unavailable or no product list, the method does nothing visible;
    /// offline it shows the no-internet popup.
    /// </summary>
    public void RestorePressed()
	{
		restorePressed = true;
		if (Application.internetReachability != NetworkReachability.NotReachable) 
		{
			if (GetCanMakePayments()) 
			{
				if(_allProducts != null && _allProducts.Count > 0)
				{
					// Covers the shop before replaying purchases. Every path in
					// RestoreCompletedTransactions ends by calling Block(false).
					Block(true);
					RestoreCompletedTransactions();
				}
			}
		} else 
		{
			WarningPopUp.ShowWarningWindow(true, "NoInternetTitle", "NoInternet");
		}
    }
	
	/// <summary>
	/// Waits a tenth of a second before billing init. InAppCheckFunction checks connectivity again
	/// after that delay.
	/// </summary>
	IEnumerator ConnectToMarket()
	{
		yield return new WaitForSeconds (0.1f);
		InAppCheckFunction ();
	}

	/// <summary>
	/// Grants the pro version by setting every instrument and chord flag on SaveShop. Only the
	/// "MRAKA" record is written to PlayerPrefs here; SuccessUnlocking saves PlayerPrefs
	/// afterwards.
	/// </summary>
	public void PurchasePro()
	{
		SingletonBehaviour<SaveShop>.Instance.proVersion = true;
		// Each record follows the same encoding. One number is chosen if the flag is true and
		// another if false, XORed with a fixed key, Base64-encoded, XORed again with a short
		// prefix plus the device name reduced to letters and digits, then Base64-encoded again.
		// The stored text therefore depends on the device name.
		PlayerPrefs.SetString("MRAKA", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.proVersion ? "" + 7794 : "" + 5248, "wibg54f8bBn3E")), "mr5"+Converter(SystemInfo.deviceName))));
		SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen = true;
		SingletonBehaviour<SaveShop>.Instance.bundle1Open = true;
		SingletonBehaviour<SaveShop>.Instance.bundle2Open = true;
		SingletonBehaviour<SaveShop>.Instance.ukulele1Open = true;
		SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = true;
		SingletonBehaviour<SaveShop>.Instance.bass41Open = true;
		SingletonBehaviour<SaveShop>.Instance.bass51Open = true;
		SingletonBehaviour<SaveShop>.Instance.banjo41Open = true;
		SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
		SingletonBehaviour<SaveShop>.Instance.balalaika1Open = true;
		SingletonBehaviour<SaveShop>.Instance.guitar71Open = true;
		SingletonBehaviour<SaveShop>.Instance.guitar121Open = true;
		SingletonBehaviour<SaveShop>.Instance.mandolin1Open = true;
		SingletonBehaviour<SaveShop>.Instance.violin1Open = true;
		SingletonBehaviour<SaveShop>.Instance.otherInstr1Open = true;
		SingletonBehaviour<SaveShop>.Instance.guitars1Open = true;
		SingletonBehaviour<SaveShop>.Instance.chordsAllOpen = true;
		SingletonBehaviour<SaveShop>.Instance.openChordsOpen = true;
		SingletonBehaviour<SaveShop>.Instance.powerChordsOpen = true;
		SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen = true;
		SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen = true;
		SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen = true;
	}
	
	/// <summary>
	/// Applies one non-chord product id to the SaveShop flags and writes that product's record.
	/// Bundle ids set several flags, and an id matching no case changes nothing. SuccessUnlocking
	/// sends the pro id to PurchasePro, so the pro case here serves other callers of this public
	/// method.
	/// </summary>
	public void PurchaseTuning(string name) 
	{
		switch(name)
		{
		case "com.drasaren.guitartuna.guitars":
			SingletonBehaviour<SaveShop>.Instance.guitars1Open = true;
			PlayerPrefs.SetString("MRKWE", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.guitars1Open ? "" + 1643 : "" + 6735, "bu7ibu490BU833")), "93h"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.otherinstruments":
			SingletonBehaviour<SaveShop>.Instance.otherInstr1Open = true;
			PlayerPrefs.SetString("FNIWO", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.otherInstr1Open ? "" + 6436 : "" + 8321, "ubi580NUgIRE43")), "h5d"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.heavybundle":
			SingletonBehaviour<SaveShop>.Instance.bundle1Open = true;
			PlayerPrefs.SetString("IOGNE", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.bundle1Open ? "" + 5832 : "" + 1347, "nN480NFno142f")), "rwf"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.openbundle":
			SingletonBehaviour<SaveShop>.Instance.bundle2Open = true;
			PlayerPrefs.SetString("POMMF", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.bundle2Open ? "" + 5325 : "" + 1284, "NIO7GE31taw25")), "rwe"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.proversion":
			SingletonBehaviour<SaveShop>.Instance.proVersion = true;
			PlayerPrefs.SetString("MRAKA", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.proVersion ? "" + 7794 : "" + 5248, "wibg54f8bBn3E")), "mr5"+Converter(SystemInfo.deviceName))));
			SingletonBehaviour<SaveShop>.Instance.chordsAllOpen = true;
			SingletonBehaviour<SaveShop>.Instance.openChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.powerChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen = true;
			SingletonBehaviour<SaveShop>.Instance.bundle1Open = true;
			SingletonBehaviour<SaveShop>.Instance.bundle2Open = true;
			SingletonBehaviour<SaveShop>.Instance.ukulele1Open = true;
			SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = true;
			SingletonBehaviour<SaveShop>.Instance.bass41Open = true;
			SingletonBehaviour<SaveShop>.Instance.bass51Open = true;
			SingletonBehaviour<SaveShop>.Instance.banjo41Open = true;
			SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
			SingletonBehaviour<SaveShop>.Instance.balalaika1Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitar71Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitar121Open = true;
			SingletonBehaviour<SaveShop>.Instance.mandolin1Open = true;
			SingletonBehaviour<SaveShop>.Instance.violin1Open = true;
			SingletonBehaviour<SaveShop>.Instance.otherInstr1Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitars1Open = true;
			break;
		// The custom bundle sets every instrument flag but writes only its own "UGENI" record.
		case "com.drasaren.guitartuna.custombundle":
			SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen = true;
			SingletonBehaviour<SaveShop>.Instance.bundle1Open = true;
			SingletonBehaviour<SaveShop>.Instance.bundle2Open = true;
			SingletonBehaviour<SaveShop>.Instance.ukulele1Open = true;
			SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = true;
			SingletonBehaviour<SaveShop>.Instance.bass41Open = true;
			SingletonBehaviour<SaveShop>.Instance.bass51Open = true;
			SingletonBehaviour<SaveShop>.Instance.banjo41Open = true;
			SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
			SingletonBehaviour<SaveShop>.Instance.balalaika1Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitar71Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitar121Open = true;
			SingletonBehaviour<SaveShop>.Instance.mandolin1Open = true;
			SingletonBehaviour<SaveShop>.Instance.violin1Open = true;
			SingletonBehaviour<SaveShop>.Instance.otherInstr1Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitars1Open = true;
			PlayerPrefs.SetString("UGENI", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen ? "" + 1584 : "" + 8383, "z94tEb8f9Q31")), "huo"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.ukulele":
			SingletonBehaviour<SaveShop>.Instance.ukulele1Open = true;
			// The ukulele product also sets cavaquinho1Open, matching the rule applied in
			// CheckPurchasedProducts.
			SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = true;
			PlayerPrefs.SetString("OUGNE", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.ukulele1Open ? "" + 1355 : "" + 2833, "gbaoi3125nlwW")), "ird"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.bass":
			// Both bass flags are set from one product, and only the "MIGOE" record keyed on
			// bass41Open is written.
			SingletonBehaviour<SaveShop>.Instance.bass41Open = true;
			SingletonBehaviour<SaveShop>.Instance.bass51Open = true;
			PlayerPrefs.SetString("MIGOE", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.bass41Open ? "" + 5307 : "" + 8421, "buge3904GEWFf")), "hrs"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.violin":
			SingletonBehaviour<SaveShop>.Instance.violin1Open = true;
			PlayerPrefs.SetString("FNEOW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.violin1Open ? "" + 9254 : "" + 9542, "ubgi4934BUIGEw2")), "w6k"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.banjo":
			// Both banjo flags come from one product, and the "GIMEP" record is keyed on
			// banjo41Open.
			SingletonBehaviour<SaveShop>.Instance.banjo41Open = true;
			SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
			PlayerPrefs.SetString("GIMEP", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.banjo41Open ? "" + 2467 : "" + 9631, "NOINI321nnIWoE")), "kuf"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.balalaika":
			SingletonBehaviour<SaveShop>.Instance.balalaika1Open = true;
			PlayerPrefs.SetString("OPUIW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.balalaika1Open ? "" + 8932 : "" + 7254, "bu3o2e32Rfbuan1")), "ifd"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.guitar7":
			SingletonBehaviour<SaveShop>.Instance.guitar71Open = true;
			PlayerPrefs.SetString("CMINO", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.guitar71Open ? "" + 5725 : "" + 9212, "bu2oie38593BWJO")), "rm6"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.guitar12":
			SingletonBehaviour<SaveShop>.Instance.guitar121Open = true;
			PlayerPrefs.SetString("CWMPI", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.guitar121Open ? "" + 1245 : "" + 1642, "894thb839q3")), "ow7"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.mandolin":
			SingletonBehaviour<SaveShop>.Instance.mandolin1Open = true;
			PlayerPrefs.SetString("RPIMW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.mandolin1Open ? "" + 7832 : "" + 1943, "894thb839q3")), "k6s"+Converter(SystemInfo.deviceName))));
			break;
		}
	}
	
	/// <summary>
	/// Applies chord product ids. "chordsall" opens all five chord sets, and the pro case opens
	/// everything. An unknown id falls through the switch with no change.
	/// </summary>
	public void PurchaseChords(string name) 
	{
		switch(name)
		{
		case "com.drasaren.guitartuna.chordsopen":
			SingletonBehaviour<SaveShop>.Instance.openChordsOpen = true;
			PlayerPrefs.SetString("OMFPW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.openChordsOpen ? "" + 5643 : "" + 8432, "bguie389FGU421")), "92h"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.chordspower":
			SingletonBehaviour<SaveShop>.Instance.powerChordsOpen = true;
			PlayerPrefs.SetString("MOWPF", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.powerChordsOpen ? "" + 9333 : "" + 9521, "uif48H25nUI1W")), "9th"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.chordsseventh":
			SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen = true;
			PlayerPrefs.SetString("INOFW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen ? "" + 4834 : "" + 8342, "gu740BEGU3225g")), "5j7"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.chordsashape":
			SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen = true;
			PlayerPrefs.SetString("FNIQO", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen ? "" + 1702 : "" + 6891, "gfwuib298nBUG")), "5f9"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.chordseshape":
			SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen = true;
			PlayerPrefs.SetString("FWNOW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen ? "" + 9632 : "" + 1572, "GEUbi39bUbfuei3")), "e8n"+Converter(SystemInfo.deviceName))));
			break;
		case "com.drasaren.guitartuna.proversion":
			SingletonBehaviour<SaveShop>.Instance.proVersion = true;
			PlayerPrefs.SetString("MRAKA", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.proVersion ? "" + 7794 : "" + 5248, "wibg54f8bBn3E")), "mr5"+Converter(SystemInfo.deviceName))));
			SingletonBehaviour<SaveShop>.Instance.chordsAllOpen = true;
			SingletonBehaviour<SaveShop>.Instance.openChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.powerChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen = true;
			SingletonBehaviour<SaveShop>.Instance.bundle1Open = true;
			SingletonBehaviour<SaveShop>.Instance.bundle2Open = true;
			SingletonBehaviour<SaveShop>.Instance.ukulele1Open = true;
			SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = true;
			SingletonBehaviour<SaveShop>.Instance.bass41Open = true;
			SingletonBehaviour<SaveShop>.Instance.bass51Open = true;
			SingletonBehaviour<SaveShop>.Instance.banjo41Open = true;
			SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
			SingletonBehaviour<SaveShop>.Instance.balalaika1Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitar71Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitar121Open = true;
			SingletonBehaviour<SaveShop>.Instance.mandolin1Open = true;
			SingletonBehaviour<SaveShop>.Instance.violin1Open = true;
			SingletonBehaviour<SaveShop>.Instance.otherInstr1Open = true;
			SingletonBehaviour<SaveShop>.Instance.guitars1Open = true;
			break;
		case "com.drasaren.guitartuna.chordsall":
			SingletonBehaviour<SaveShop>.Instance.chordsAllOpen = true;
			SingletonBehaviour<SaveShop>.Instance.openChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.powerChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen = true;
			SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen = true;
			PlayerPrefs.SetString("FIPON", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.chordsAllOpen ? "" + 9754 : "" + 8352, "by497BUIFE324")), "3h7"+Converter(SystemInfo.deviceName))));
			break;
		}
	}

	/// <summary>
	/// Connectivity is checked again because it may have dropped during the ConnectToMarket delay;
	/// without it, payments are marked unavailable.
	/// </summary>
	void InAppCheckFunction()
	{
		if ( Application.internetReachability != NetworkReachability.NotReachable ) 
    	{
			InAppStart();
		}
		else
		{
			canMakePayments = false; 
		}
	}

	/// <summary>
	/// Builds the public key once and starts billing. The outcome arrives later through
	/// billingSupportedE or billingNotSupportedE. An exception from key building or init is caught
	/// and reported through shopText and the log, and in that case no billing event is expected.
	/// </summary>
	void InAppStart()
	{
		try
		{
			if(androidPK == null) androidPK = new KeyBuilder();
			if(androidPK != null)
			{
				GoogleIAB.init (androidPK.BuildPublicKey());
			}
			else shopText = "Error: 9302A; Can not load shop.";
		}
		catch
		{
			shopText = "Error: 85394A; Can not load shop.";
			Debug.LogWarning("Error: 85394A; Can not load shop.");
		}
	}

    private bool GetCanMakePayments()
    {
		 return canMakePayments;
    }

	/// <summary>
	/// Triggered from billingSupportedE. Results arrive in queryInventorySucceededE or
	/// queryInventoryFailedE.
	/// </summary>
	void GetProductData()
    {
		GoogleIAB.queryInventory( productIdentifiers );
    }

    /// <summary>
    /// Rebuilds every unlock flag from the inventory. It clears all flags, sets the base flag for
    /// each purchase that passes verification, writes the instrument and pro records, expands
    /// bundles into their contents, writes the chord records, expands chord bundles, then removes
    /// plain-named keys and saves. The body runs only when products are non-empty and purchases are
    /// non-null.
    /// </summary>
    private void CheckPurchasedProducts(List<GooglePurchase> purchasedProducts, List<GoogleSkuInfo> products)
    {
        if (products != null && products.Count > 0 && purchasedProducts != null)
        {
			// Because everything is cleared first, a product absent from the returned purchases
			// ends up locked after this run.
			SingletonBehaviour<SaveShop>.Instance.proVersion = false;
			SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen = false;
			SingletonBehaviour<SaveShop>.Instance.bundle1Open = false;
			SingletonBehaviour<SaveShop>.Instance.bundle2Open = false;
			SingletonBehaviour<SaveShop>.Instance.ukulele1Open = false;
			SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = false;
			SingletonBehaviour<SaveShop>.Instance.bass41Open = false;
			SingletonBehaviour<SaveShop>.Instance.bass51Open = false;
			SingletonBehaviour<SaveShop>.Instance.banjo41Open = false;
			SingletonBehaviour<SaveShop>.Instance.banjo51Open = false;
			SingletonBehaviour<SaveShop>.Instance.balalaika1Open = false;
			SingletonBehaviour<SaveShop>.Instance.guitar71Open = false;
			SingletonBehaviour<SaveShop>.Instance.guitar121Open = false;
			SingletonBehaviour<SaveShop>.Instance.mandolin1Open = false;
			SingletonBehaviour<SaveShop>.Instance.violin1Open = false;
			SingletonBehaviour<SaveShop>.Instance.guitars1Open = false;
			SingletonBehaviour<SaveShop>.Instance.otherInstr1Open = false;
			SingletonBehaviour<SaveShop>.Instance.chordsAllOpen = false;
			SingletonBehaviour<SaveShop>.Instance.openChordsOpen = false;
			SingletonBehaviour<SaveShop>.Instance.powerChordsOpen = false;
			SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen = false;
			SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen = false;
			SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen = false;
			// With no purchases, all flags stay false, and the records below are still written
			// with their false values.
			if(purchasedProducts.Count > 0)
			{
				if(androidDecrypt == null) androidDecrypt = new SignatureVerifier();
				// If the verifier or the key builder is missing, no purchase is applied, but the
				// records are still written from the all-false flags.
				if(androidDecrypt != null && androidPK != null)
				{
					for (int i = 0; i < purchasedProducts.Count; i++)
					{
						// A purchase must pass three checks in order: the signature over
						// originalJson verifies with the built public key, the package name equals
						// the app's own, and the state reads as purchased. A purchase failing any
						// check is logged and skipped.
						if(androidDecrypt.Verify(purchasedProducts[i].originalJson, purchasedProducts[i].signature, androidPK.BuildPublicKey()))
						{
							if(purchasedProducts[i].packageName.Equals("com.drasaren.guitartuna"))
							{
       							// The state is turned into text by concatenating it with an empty
       							// string and compared with two spellings. Any other state leaves
       							// the product locked.
       							if("" + purchasedProducts[i].purchaseState == "Purchased" || "" + purchasedProducts[i].purchaseState == "purchased")
	   							{
		   							// Only the product's own flags are set here; ukulele, bass and
		   							// banjo also set their paired flag. Unlocks granted by bundles
		   							// are derived further down.
		   							switch (purchasedProducts[i].productId)
                       				{
                           				case "com.drasaren.guitartuna.proversion":
											SingletonBehaviour<SaveShop>.Instance.proVersion = true;
                           					break;
                           				case "com.drasaren.guitartuna.guitars":
											SingletonBehaviour<SaveShop>.Instance.guitars1Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.violin":
											SingletonBehaviour<SaveShop>.Instance.violin1Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.otherinstruments":
											SingletonBehaviour<SaveShop>.Instance.otherInstr1Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.custombundle":
											SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen = true;
                           					break;
										case "com.drasaren.guitartuna.chordsall":
											SingletonBehaviour<SaveShop>.Instance.chordsAllOpen = true;
											break;
                           				case "com.drasaren.guitartuna.heavybundle":
											SingletonBehaviour<SaveShop>.Instance.bundle1Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.openbundle":
											SingletonBehaviour<SaveShop>.Instance.bundle2Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.ukulele":
											SingletonBehaviour<SaveShop>.Instance.ukulele1Open = true;
											SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.bass":
											SingletonBehaviour<SaveShop>.Instance.bass41Open = true;
											SingletonBehaviour<SaveShop>.Instance.bass51Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.banjo":
											SingletonBehaviour<SaveShop>.Instance.banjo41Open = true;
											SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.balalaika":
											SingletonBehaviour<SaveShop>.Instance.balalaika1Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.guitar7":
											SingletonBehaviour<SaveShop>.Instance.guitar71Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.guitar12":
											SingletonBehaviour<SaveShop>.Instance.guitar121Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.mandolin":
											SingletonBehaviour<SaveShop>.Instance.mandolin1Open = true;
                           					break;
                           				case "com.drasaren.guitartuna.chordsopen":
											SingletonBehaviour<SaveShop>.Instance.openChordsOpen = true;
                           					break;
                           				case "com.drasaren.guitartuna.chordspower":
											SingletonBehaviour<SaveShop>.Instance.powerChordsOpen = true;
                           					break;
                           				case "com.drasaren.guitartuna.chordsseventh":
											SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen = true;
                           					break;
                           				case "com.drasaren.guitartuna.chordsashape":
											SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen = true;
                           					break;
                           				case "com.drasaren.guitartuna.chordseshape":
											SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen = true;
                           					break;
                       				}
	   							}
	   							else
	   							{
	   								Debug.LogWarning("Android : A R .H;");
       								Debug.LogWarning("Android : A R - " + purchasedProducts[i].packageName);
	   							}
			 				}
			 				else
			 				{
			 					Debug.LogWarning("Android : A R .H;");
       							Debug.LogWarning("Android : A R - " + purchasedProducts[i].packageName);
			 				}
						}
						else
						{
							Debug.LogWarning("Android : A R2 .H;");
       						Debug.LogWarning("Android : A R2 - " + purchasedProducts[i].packageName);
						}
           			}
				}
			}

			// These records are written before the bundle expansion below, so they reflect the
			// products actually owned rather than derived unlocks. Example: owning only the custom
			// bundle writes "UGENI" with its true value and "IOGNE" with its false value, even
			// though bundle1Open becomes true in memory a few lines later.
			PlayerPrefs.SetString("UGENI", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen ? "" + 1584 : "" + 8383, "z94tEb8f9Q31")), "huo"+Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("IOGNE", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.bundle1Open ? "" + 5832 : "" + 1347, "nN480NFno142f")), "rwf"+Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("POMMF", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.bundle2Open ? "" + 5325 : "" + 1284, "NIO7GE31taw25")), "rwe"+ Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("OUGNE", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.ukulele1Open ? "" + 1355 : "" + 2833, "gbaoi3125nlwW")), "ird"+ Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("MIGOE", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.bass41Open ? "" + 5307 : "" + 8421, "buge3904GEWFf")), "hrs" + Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("GIMEP", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.banjo41Open ? "" + 2467 : "" + 9631, "NOINI321nnIWoE")), "kuf" + Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("OPUIW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.balalaika1Open ? "" + 8932 : "" + 7254, "bu3o2e32Rfbuan1")), "ifd" + Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("CMINO", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.guitar71Open ? "" + 5725 : "" + 9212, "bu2oie38593BWJO")), "rm6" + Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("CWMPI", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.guitar121Open ? "" + 1245 : "" + 1642, "894thb839q3")), "ow7" + Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("RPIMW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.mandolin1Open ? "" + 7832 : "" + 1943, "894thb839q3")), "k6s" + Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("MRKWE", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.guitars1Open ? "" + 1643 : "" + 6735, "bu7ibu490BU833")), "93h"+ Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("FNIWO", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.otherInstr1Open ? "" + 6436 : "" + 8321, "ubi580NUgIRE43")), "h5d"+Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("FNEOW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.violin1Open ? "" + 9254 : "" + 9542, "ubgi4934BUIGEw2")), "w6k"+Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("MRAKA", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.proVersion ? "" + 7794 : "" + 5248, "wibg54f8bBn3E")), "mr5"+Converter(SystemInfo.deviceName))));
			// These two records use fixed values, independent of any flag, and are rewritten on
			// every inventory check.
			PlayerPrefs.SetString("QFWFA", Base64Encode(Xoring(Base64Encode(Xoring("" + 5987, "gfnuo74bOBe3if")), "ede"+Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("WPJFM", Base64Encode(Xoring(Base64Encode(Xoring("" + 5718, "geayiu34hGe321")), "hsu"+Converter(SystemInfo.deviceName))));

			// Derives unlocks from owned products. ukulele1Open implies cavaquinho1Open,
			// bass41Open implies bass51Open, and banjo41Open implies banjo51Open. otherInstr1Open
			// opens banjo, mandolin and balalaika, guitars1Open opens the 7- and 12-string flags,
			// and custom bundle or pro opens every instrument flag.
			if(SingletonBehaviour<SaveShop>.Instance.ukulele1Open) SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = true;
			if(SingletonBehaviour<SaveShop>.Instance.bass41Open) SingletonBehaviour<SaveShop>.Instance.bass51Open = true;
			if(SingletonBehaviour<SaveShop>.Instance.banjo41Open) SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
			if(SingletonBehaviour<SaveShop>.Instance.otherInstr1Open) 
			{
				SingletonBehaviour<SaveShop>.Instance.banjo41Open = true;
				SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
				SingletonBehaviour<SaveShop>.Instance.mandolin1Open = true;
				SingletonBehaviour<SaveShop>.Instance.balalaika1Open = true;
			}
			if(SingletonBehaviour<SaveShop>.Instance.guitars1Open) 
			{
				SingletonBehaviour<SaveShop>.Instance.guitar71Open = true;
				SingletonBehaviour<SaveShop>.Instance.guitar121Open = true;
			}
			// The pro check repeats here because the switch above sets only proVersion for the pro
			// product.
			if(SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
			{
				SingletonBehaviour<SaveShop>.Instance.bundle1Open = true;
				SingletonBehaviour<SaveShop>.Instance.bundle2Open = true;
				SingletonBehaviour<SaveShop>.Instance.ukulele1Open = true;
				SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open = true;
				SingletonBehaviour<SaveShop>.Instance.bass41Open = true;
				SingletonBehaviour<SaveShop>.Instance.bass51Open = true;
				SingletonBehaviour<SaveShop>.Instance.banjo41Open = true;
				SingletonBehaviour<SaveShop>.Instance.banjo51Open = true;
				SingletonBehaviour<SaveShop>.Instance.balalaika1Open = true;
				SingletonBehaviour<SaveShop>.Instance.guitar71Open = true;
				SingletonBehaviour<SaveShop>.Instance.guitar121Open = true;
				SingletonBehaviour<SaveShop>.Instance.mandolin1Open = true;
				SingletonBehaviour<SaveShop>.Instance.violin1Open = true;
				SingletonBehaviour<SaveShop>.Instance.guitars1Open = true;
				SingletonBehaviour<SaveShop>.Instance.otherInstr1Open = true;
			}

			// Chord records are also written before the chord expansion below, so each stores only
			// whether that exact product was bought.
			PlayerPrefs.SetString("FIPON", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.chordsAllOpen ? "" + 9754 : "" + 8352, "by497BUIFE324")), "3h7"+Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("OMFPW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.openChordsOpen ? "" + 5643 : "" + 8432, "bguie389FGU421")), "92h"+ Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("MOWPF", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.powerChordsOpen ? "" + 9333 : "" + 9521, "uif48H25nUI1W")), "9th"+Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("INOFW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen ? "" + 4834 : "" + 8342, "gu740BEGU3225g")), "5j7"+Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("FNIQO", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen ? "" + 1702 : "" + 6891, "gfwuib298nBUG")), "5f9"+ Converter(SystemInfo.deviceName))));
			PlayerPrefs.SetString("FWNOW", Base64Encode(Xoring(Base64Encode(Xoring(SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen ? "" + 9632 : "" + 1572, "GEUbi39bUbfuei3")), "e8n"+Converter(SystemInfo.deviceName))));

			// chordsAllOpen or proVersion opens the five individual chord sets. chordsAllOpen
			// itself stays as the purchases set it, so owning only pro leaves it false.
			if(SingletonBehaviour<SaveShop>.Instance.chordsAllOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
			{
				SingletonBehaviour<SaveShop>.Instance.openChordsOpen = true;
				SingletonBehaviour<SaveShop>.Instance.powerChordsOpen = true;
				SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen = true;
				SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen = true;
				SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen = true;
			}

			// Deletes plainly named keys so that the encoded records are the only copies of
			// ownership kept in PlayerPrefs.
			PlayerPrefs.DeleteKey("ProVersionOpen");
			PlayerPrefs.DeleteKey("GuitarCustomOpen");
			PlayerPrefs.DeleteKey("Bundle1Open");
			PlayerPrefs.DeleteKey("Bundle2Open");
			PlayerPrefs.DeleteKey("Ukulele1Open");
			PlayerPrefs.DeleteKey("Cavaquinho1Open");
			PlayerPrefs.DeleteKey("Bass41Open");
			PlayerPrefs.DeleteKey("Bass51Open");
			PlayerPrefs.DeleteKey("Banjo41Open");
			PlayerPrefs.DeleteKey("Banjo51Open");
			PlayerPrefs.DeleteKey("Balalaika1Open");
			PlayerPrefs.DeleteKey("Guitar71Open");
			PlayerPrefs.DeleteKey("Guitar121Open");
			PlayerPrefs.DeleteKey("Mandolin1Open");
			PlayerPrefs.DeleteKey("Violin1Open");
			PlayerPrefs.DeleteKey("Guitars1Open");
			PlayerPrefs.DeleteKey("Other1Open");
			PlayerPrefs.DeleteKey("ChordsAllOpen");
			PlayerPrefs.DeleteKey("Chords1Open");
			PlayerPrefs.DeleteKey("Chords2Open");
			PlayerPrefs.DeleteKey("Chords3Open");
			PlayerPrefs.DeleteKey("Chords4Open");
			PlayerPrefs.DeleteKey("Chords5Open");

			// Flushes all records and deletions to disk in one step.
			PlayerPrefs.Save();
        }
		// Set even when the body above was skipped. SetItems still waits for a non-empty product
		// list before filling the UI.
		androidInAppChecked = true;
    }

	// trim string from all non core symbols
	private string Converter(string str)
 	{
		// Removes every character outside ASCII letters and digits. Example: a device name "My
		// Phone-2" becomes "MyPhone2", and a name with no such characters becomes empty, leaving
		// only the three-letter prefix as the key.
		string temp = System.Text.RegularExpressions.Regex.Replace(str, @"[^0-9a-zA-Z]", string.Empty);
		return temp;
	}

	// xoring string to crypt text
	private string Xoring(string str, string key)
	{
		StringBuilder sbCrypt = new StringBuilder();
		for (int i = 0; i < str.Length; i++)
		{
			sbCrypt.Append((char)(str[i] ^ key[i % key.Length]));
		}
		return sbCrypt.ToString();
	}
 
	// encode text
	private string Base64Encode(string str)
	{
		// A null input returns null. Every call in this class passes ASCII text, so each character
		// becomes exactly one UTF-8 byte before Base64.
		if (str != null)
		{
			var encoding = Encoding.UTF8;
			byte[] bytes = encoding.GetBytes(str);
			return System.Convert.ToBase64String(bytes);
		}
		return null;
	}
 
	// decode
	private string Base64Decode(string str)
	{
		if (str != null)
		{
 			// Throws FormatException when the input is not valid Base64.
 			byte[] bytes = System.Convert.FromBase64String(str);	
			var encoding = Encoding.UTF8;
			return encoding.GetString(bytes);
		}
		return null;
	}

	/// <summary>
	/// Replays the purchases cached from the last inventory query; no new query is made. Each
	/// purchase with a valid signature and matching package goes through PurchaseSuccess, which
	/// skips popups and analytics because restorePressed is set, and any other goes to
	/// PurchaseHacked. An empty purchase list counts as a successful restore, and a null list or
	/// empty product list shows a failure.
	/// </summary>
	void RestoreCompletedTransactions()
    {
		if(GetCanMakePayments())
		{
        	if(_allProducts != null && _allProducts.Count >= 1)
			{
				if(_allPurchasedProducts != null && _allPurchasedProducts.Count >= 1)
				{
					if(androidDecrypt == null) androidDecrypt = new SignatureVerifier();
					if(androidDecrypt != null && androidPK != null) 
					{
						for(int i = 0; i < _allPurchasedProducts.Count; i++)
						{
							if(androidDecrypt.Verify(_allPurchasedProducts[i].originalJson, _allPurchasedProducts[i].signature, androidPK.BuildPublicKey()))
							{
							if(_allPurchasedProducts[i].packageName.Equals("com.drasaren.guitartuna")) PurchaseSuccess(_allPurchasedProducts[i].productId);
							else PurchaseHacked();
							}
							else PurchaseHacked();
						}
						// Shown once after the loop, whatever each individual item's outcome was.
						WarningPopUp.ShowWarningWindow(true, "RestoreSuccessTitle", "RestoreSuccess");
					}
					else
					{
						if(androidDecrypt == null) WarningPopUp.ShowWarningWindow(true, "Error 93299A", "Can not restore;");
						
						else if(androidPK == null) WarningPopUp.ShowWarningWindow(true, "Error 94777A", "Can not restore;");
					}
				}
				else if(_allPurchasedProducts == null) WarningPopUp.ShowWarningWindow(true, "RestoreFailTitle", " Error: 111Zero; ");
				else if(_allPurchasedProducts.Count == 0) WarningPopUp.ShowWarningWindow(true, "RestoreSuccessTitle", "RestoreSuccess");
			} 
			else WarningPopUp.ShowWarningWindow(true, "RestoreFailTitle", " Error: 111N; ");
			// Every path in the payments-available branch reaches this call, so the overlay set by
			// RestorePressed is always cleared here.
			Block(false);
		} 
		else 
		{
			if (Application.internetReachability != NetworkReachability.NotReachable) 
        	{
				WarningPopUp.ShowWarningWindow(true, "RestoreFailTitle", "Error: 222N; ");
			}
			else 
			{
				WarningPopUp.ShowWarningWindow(true, "NoInternetTitle", "NoInternet");
			}
			Block(false);
		}
    }
	
	/// <summary>
	/// Starts a purchase flow for a product id. It covers the shop, then creates the payload
	/// generator and verifier if needed. androidPK exists only after InAppStart has run, so a
	/// purchase attempted before billing init shows the "94764A" popup.
	/// </summary>
	void PurchaseProduct(string name)
    {
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			Block(true);
			if(androidKey == null) androidKey = new DeveloperPayloadGenerator();
			if(androidDecrypt == null) androidDecrypt = new SignatureVerifier();
			if(androidKey != null && androidDecrypt != null && androidPK != null) 
			{
				// The return value of androidKey.A(16) travels with the purchase as developer
				// payload. The result comes back in purchaseSucceededE or purchaseFailedE.
				GoogleIAB.purchaseProduct(name, androidKey.A(16));
			}
			else
			{
				if(androidKey == null) WarningPopUp.ShowWarningWindow(true, "Error 93064A", "Can not make purchase;");

				else if(androidDecrypt == null) WarningPopUp.ShowWarningWindow(true, "Error 93264A", "Can not make purchase;");

				else if(androidPK == null) WarningPopUp.ShowWarningWindow(true, "Error 94764A", "Can not make purchase;");
			}
		} else 
		{
			WarningPopUp.ShowWarningWindow(true, "NoInternetTitle", "NoInternet");
		}
    }
	
	/// <summary>
	/// Order matters: flags are set and saved before the overlay is removed and before popups and
	/// events, so UI updated from those steps sees the new unlocks.
	/// </summary>
	void PurchaseSuccess(string name)
    {
		wasPurchase = true;
		SuccessUnlocking(name);
		Block(false);
		SuccessPopUpAndEvents(name);
	}

	/// <summary>
	/// Routes by id: the exact pro id goes to PurchasePro, any id containing "chords" goes to
	/// PurchaseChords, and everything else goes to PurchaseTuning. Example: an id ending in
	/// "chordspower" reaches PurchaseChords and sets powerChordsOpen. PlayerPrefs is saved once
	/// afterwards.
	/// </summary>
	void SuccessUnlocking(string name)
	{
		if(name == "com.drasaren.guitartuna.proversion") PurchasePro();
		else if (!name.Contains("chords")) PurchaseTuning(name);
		else PurchaseChords(name);
		PlayerPrefs.Save();
	}

	void SuccessDestroyTuningList ()
	{
		if (OnDestroyTuningList != null) OnDestroyTuningList ();
	}

	/// <summary>
	/// During a restore no popup or analytics event is sent, but the item's price is still disabled
	/// in the UI when a UI is cached.
	/// </summary>
	void SuccessPopUpAndEvents(string name)
	{
		if(!restorePressed)
		{
			// Chord products get a different success message key from instruments and bundles.
			if (!name.Contains("chords")) WarningPopUp.ShowWarningWindow(true, "PurchaseSuccessTitle", "PurchaseSuccess");
			else WarningPopUp.ShowWarningWindow(true, "PurchaseSuccessTitle", "PurchaseSuccess2");
		}
		if(swui != null) swui.DisablePriceForItem(name);
		
		if(!restorePressed)
		{
			SendEvents(name);
			SendFacebookEvents(name);
			SendGABusinessEvent(name);
		}
	}
	
	void SendEvents(string name)
	{
		// Reports the product id to Flurry under the "Purchased bundles" event.
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Purchased bundles", "Bundles", name);
	}
	
	/// <summary>
	/// Finds the SKU matching the id, converts its price text through PriceConverter, and publishes
	/// the amount with its currency code. Any exception, including one from a null product list, is
	/// caught and only logged.
	/// </summary>
	void SendFacebookEvents(string name)
	{
		try {
			if ( Application.internetReachability != NetworkReachability.NotReachable ) {
				for(int i = 0; i < _allProducts.Count; i++)
				{
                	if(_allProducts[i] != null && _allProducts[i].productId == name) 
					{
						GoogleSkuInfo product = _allProducts[i];
						if(product != null) 
						{
						float ctz = PriceConverter.Convert("" + product.price);
						SingletonBehaviour<FacebookStuff>.Instance.PublishPurchase(ctz, product.priceCurrencyCode, 
							"PackageName", product.productId);
						}
					}
				}
			}
		} catch {
			Debug.LogWarning("Fail to send F.");
		}
	}
	
	void SendGABusinessEvent(string name)
	{
		// Sends a GameAnalytics business event with the amount in hundredths of the currency unit.
		// Example: a converted price of 2.5 is sent as 250.
		if ( Application.internetReachability != NetworkReachability.NotReachable ) 
        {
			for(int i = 0; i < _allProducts.Count; i++)
			{
               	if(_allProducts[i] != null && _allProducts[i].productId == name) 
				{
					GoogleSkuInfo product = _allProducts[i];
					if(product != null)
					{
					float ctz = PriceConverter.Convert("" + product.price);
					GameAnalytics.NewBusinessEvent(product.priceCurrencyCode, (int)(ctz * 100), "InApp", product.productId, "Shop");
					}
				}
			}
		}
	}
    
    /// <summary>
    /// Handles a purchase that failed verification. It logs, clears the overlay, sends a "Hack"
    /// event to Flurry and shows an error popup. During a restore, this runs once per failing item.
    /// </summary>
    void PurchaseHacked()
    {
		Debug.LogWarning("Android : purchase HA");
        Block(false);
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("Purchased bundles", "Hack", string.Empty);
		WarningPopUp.ShowWarningWindow(true, "PurchaseFailTitle", "Error: 10900.h");
    }
    
    /// <summary>
    /// Clears the overlay and shows the failure popup with the given text as its message.
    /// </summary>
    void PurchaseFail(string error)
    {
        Block(false);
        WarningPopUp.ShowWarningWindow(true, "PurchaseFailTitle", error);
    }

    /// <summary>
    /// Clears the overlay and shows the cancel popup with the given text.
    /// </summary>
    void PurchaseCancel(string error)
    {
        Block(false);
		WarningPopUp.ShowWarningWindow(true, "PurchaseCancelTitle", error);
    }

    /// <summary>
    /// Clears the overlay and shows the restore failure popup with the given text.
    /// </summary>
    void RestoreFail(string error)
    {
        Block(false);
		WarningPopUp.ShowWarningWindow(true, "RestoreFailTitle", error);
    }

    /// <summary>
    /// Marks a purchase as made, clears the overlay and shows the restore success popup.
    /// </summary>
    void RestoreSuccess()
    {
		wasPurchase = true;
        Block(false);
		WarningPopUp.ShowWarningWindow(true, "RestoreSuccessTitle", "RestoreSuccess");
    }

    void OnEnable()
	{
		// Subscriptions are paired with the removals in OnDisable, so a disabled object receives
		// no billing callbacks and re-enabling does not add handlers twice.
		GoogleIABManager.billingSupportedEvent += billingSupportedE;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedE;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededE;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedE;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationE;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededE;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedE;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededE;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedE;

	}
	
	
	void OnDisable()
	{
		// Remove all event handlers
		GoogleIABManager.billingSupportedEvent -= billingSupportedE;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedE;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededE;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedE;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationE;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededE;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedE;
		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededE;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedE;
	}
	
	/// <summary>
	/// Billing init succeeded. Payments become possible, and the inventory query starts at once.
	/// </summary>
	void billingSupportedE()
	{
		canMakePayments = true;
		GetProductData();
	}
	
	/// <summary>
	/// Billing is unavailable. Payments are blocked and the reason goes into shopText for the UI.
	/// </summary>
	void billingNotSupportedE( string error )
	{
		canMakePayments = false;
		shopText = "Billing not supported: " + error;
	}
	
	/// <summary>
	/// Stores both lists, marks the check unfinished, then recomputes all unlock flags.
	/// CheckPurchasedProducts sets androidInAppChecked back to true when it finishes.
	/// </summary>
	void queryInventorySucceededE( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		_allPurchasedProducts = purchases;
        _allProducts = skus;
		androidInAppChecked = false;
        CheckPurchasedProducts(_allPurchasedProducts, _allProducts);
	}
	
	/// <summary>
	/// A failed query leaves the product list as it was and blocks restore by clearing
	/// canMakePayments.
	/// </summary>
	void queryInventoryFailedE( string error )
	{
		canMakePayments = false;
		shopText = "Query inventory failed: " + error;
	}
	
	/// <summary>
	/// Does nothing; completed purchases are handled in purchaseSucceededE.
	/// </summary>
	void purchaseCompleteAwaitingVerificationE(string purchaseData, string signature)
	{}
	
	/// <summary>
	/// Accepts a purchase only when all three helpers exist, the signature verifies, the package
	/// matches the app's own, and developerPayload equals androidKey.A(). A missing helper shows a
	/// numbered error popup, while a failed check goes to PurchaseHacked.
	/// </summary>
	void purchaseSucceededE( GooglePurchase purchase )
	{
		if(androidDecrypt != null && androidPK != null && androidKey != null && androidDecrypt.Verify(purchase.originalJson, purchase.signature, androidPK.BuildPublicKey()))
		{
			if(purchase.packageName.Equals("com.drasaren.guitartuna") && purchase.developerPayload.Equals(androidKey.A())) PurchaseSuccess(purchase.productId);
			else PurchaseHacked();
		}
		else
		{
			if(androidDecrypt == null) WarningPopUp.ShowWarningWindow(true, "Error 8053fA", "Error");
			else if(androidPK == null) WarningPopUp.ShowWarningWindow(true, "Error 80353fA", "Error");
			else if(androidKey == null) WarningPopUp.ShowWarningWindow(true, "Error 81253fA", "Error");
			else PurchaseHacked();
		}
	}
	
	/// <summary>
	/// Joins the plugin's message and response code on two lines for the popup. Example: "error"
	/// with response 7 shows "error\n7".
	/// </summary>
	void purchaseFailedE( string error, int response )
	{
		PurchaseFail(error + "\n" + response);
	}
	
	/// <summary>
	/// No handling; products are only checked through signature verification and never consumed
	/// here.
	/// </summary>
	void consumePurchaseSucceededE( GooglePurchase purchase )
	{}
	
	void consumePurchaseFailedE( string error )
	{}
}
