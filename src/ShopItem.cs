/*
 * Fills one shop entry from the store catalogue and turns taps on it into purchase requests. Set
 * looks up the SKU in ShopWindow.Products and copies its title, description and price into the
 * labels. It hides the price and buy button when SaveShop flags show that the item, or a bundle
 * that covers it, is already owned. For the two bundle SKUs it also shows the summed price of the
 * items the bundle replaces and a discount percentage. The SKU is kept as the GameObject's name,
 * which Pressed later hands to the ShopWindow found in Start.
 */
using UnityEngine; using System.Collections; using System.Collections.Generic; using System.Diagnostics; using System; using System.Text; using System.Security.Cryptography; using System.IO; using System.Linq; using System.Xml; using System.Xml.Serialization; using Object = UnityEngine.Object; using UI = UnityEngine.UI; using Text = UnityEngine.UI.Text; using Image = UnityEngine.UI.Image; using RectTransform = UnityEngine.RectTransform; using System.Collections.ObjectModel;
using Prime31;

public class ShopItem : MonoBehaviour {

    /// <summary>
    /// Labels filled by Set; percentText and fullPrice only get text for the proversion and
    /// custombundle SKUs.
    /// </summary>
    public UnityEngine.UI.Text title;
    public UnityEngine.UI.Text text;
    public UnityEngine.UI.Text priceText;
    public UnityEngine.UI.Text codeText;
    public UnityEngine.UI.Text percentText;
    public UnityEngine.UI.Text fullPrice;

    public UnityEngine.UI.Image buyButtonBG;

    /// <summary>
    /// Hidden for every SKU except proversion, which is the only branch in Set that leaves it
    /// active.
    /// </summary>
    public GameObject most;
    /// <summary>
    /// Shown by DisablePrice in place of the price and buy button.
    /// </summary>
    public GameObject purchased;


    /// <summary>
    /// Fetched once in Start; if it is still null when the press delay ends, the press is dropped
    /// silently.
    /// </summary>
    ShopWindow sw;
    void Start () {
        sw = SingletonBehaviour<GUIStarterAndLoader>.Instance.shopScript;
    }
    /// <summary>
    /// Presses are ignored after DisablePrice has marked the item as owned.
    /// </summary>
    public void Pressed () {
        if (!isPurchased)
            StartCoroutine (PressedCoroutine ());
    }
    /// <summary>
    /// Waits AppConstants.PressDelay, then clears restorePressed before forwarding the press. The
    /// SKU reaches ShopWindow.ButtonPressed through transform.name, so Set must have run first.
    /// </summary>
    IEnumerator PressedCoroutine () {
        yield return new WaitForSeconds (AppConstants.PressDelay);
        if (sw != null) {
            sw.restorePressed = false;
            sw.ButtonPressed (transform.name);
        }
    }

    /// <summary>
    /// Only DisablePrice sets this, and nothing shown here clears it, so an entry stays locked once
    /// it is marked owned.
    /// </summary>
    bool isPurchased;


    public void Set (string sku) {
        // The name is the only place the SKU is stored, and PressedCoroutine reads it back from
        // there.
        transform.name = sku;
        GoogleSkuInfo product = null;
        // Linear search by productId; if no match is found, everything after the name assignment
        // is skipped and the labels keep their previous contents.
        for (int i = 0; i < ShopWindow.Products.Count; i++) {
            if (ShopWindow.Products [i].productId == sku) {
                product = ShopWindow.Products [i];
                break;
            }
        }
        if (product != null) {
            // Cuts the title at the first "(", so "Violin (Tuner)" becomes "Violin " with its
            // trailing space kept. A "(" at index 0 gives IndexOf 0, which fails the > 0 test, so
            // that title is shown whole.
            if (product.title.IndexOf ("(") > 0)
                title.text = product.title.Substring (0, product.title.IndexOf ("("));
            else
                title.text = product.title;
            text.text = product.description;
            priceText.text = product.price;
            codeText.text = " ";

            // Runs before the bundle maths, so an owned bundle still gets fullPrice and
            // percentText written, but inside a parent that DisablePrice has hidden.
            DisablePriceAllPlatformsAndAddDescriptionsForWP8 (sku);

            // The pro version is compared against the sum of every product whose id lacks
            // "chords", plus chordsall. It excludes itself, custombundle, guitar7, guitar12,
            // mandolin, banjo and balalaika.
            if (sku == "com.drasaren.guitartuna.proversion") {

                float fp = 0;
                for (int i = 0; i < ShopWindow.Products.Count; i++) {
                    if (!ShopWindow.Products [i].productId.Contains ("chords") || ShopWindow.Products [i].productId == "com.drasaren.guitartuna.chordsall")
                        if (ShopWindow.Products [i].productId != "com.drasaren.guitartuna.proversion" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.custombundle" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.guitar7" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.guitar12" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.mandolin" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.banjo" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.balalaika") {
                            float ff = 0;
                            // Each store price string is turned into a number by
                            // PriceConverter.Convert before it is summed.
                            ff = PriceConverter.Convert (ShopWindow.Products [i].price);
                            fp += ff;
                        }

                }
                // The bundle's own price is read back from the label set above, which holds the
                // same string as product.price.
                float ft = PriceConverter.Convert (priceText.text);
                fullPrice.text = string.Empty + fp.ToString ("0.00") + " " + product.priceCurrencyCode;
                // For example, a 10.00 bundle against a sum of 30.00 gives 1 - 10/30 = 0.667,
                // which becomes 66.7 and then "-66%", because the int cast truncates.
                percentText.text = "-" + ( int ) ((1 - ft / (fp * 1)) * 100) + "%";
            } else if (sku == "com.drasaren.guitartuna.custombundle") {
                float fp = 0;
                for (int i = 0; i < ShopWindow.Products.Count; i++) {
                    if (!ShopWindow.Products [i].productId.Contains ("chords") && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.proversion" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.custombundle" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.guitar7" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.guitar12" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.mandolin" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.banjo" && ShopWindow.Products [i].productId != "com.drasaren.guitartuna.balalaika") {
                        float ff = 0;
                        ff = PriceConverter.Convert (ShopWindow.Products [i].price);
                        fp += ff;
                    }

                }
                float ft = PriceConverter.Convert (priceText.text);
                fullPrice.text = string.Empty + fp.ToString ("0.00") + " " + product.priceCurrencyCode;
                percentText.text = "-" + ( int ) ((1 - ft / (fp * 1)) * 100) + "%";
                buyButtonBG.color = Color.grey;
                most.SetActive (false);
            } else {
                buyButtonBG.color = Color.grey;
                fullPrice.gameObject.SetActive (false);
                most.SetActive (false);
            }
        }
    }

    /// <summary>
    /// Checks the SaveShop flags and calls DisablePrice when this SKU is owned or covered by a
    /// larger purchase. proVersion covers every listed SKU, and guitarCustomOpen covers each
    /// instrument SKU. Chord SKUs are covered by chordsAllOpen instead. A SKU that is not listed
    /// here is never disabled by this method.
    /// </summary>
    void DisablePriceAllPlatformsAndAddDescriptionsForWP8 (string sku) {
        switch (sku) {
            // The pro version is disabled only by its own flag.
            case "com.drasaren.guitartuna.proversion":
                if (SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.violin":
                if (SingletonBehaviour<SaveShop>.Instance.violin1Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;

            case "com.drasaren.guitartuna.guitars":
                if (SingletonBehaviour<SaveShop>.Instance.guitars1Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.otherinstruments":
                if (SingletonBehaviour<SaveShop>.Instance.otherInstr1Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.custombundle":
                if (SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.heavybundle":
                if (SingletonBehaviour<SaveShop>.Instance.bundle1Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.openbundle":
                if (SingletonBehaviour<SaveShop>.Instance.bundle2Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            // Ukulele also counts as owned when the cavaquinho flag is set; bass and banjo below
            // each accept either their 4- or 5-string flag.
            case "com.drasaren.guitartuna.ukulele":
                if (SingletonBehaviour<SaveShop>.Instance.ukulele1Open || SingletonBehaviour<SaveShop>.Instance.cavaquinho1Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.bass":
                if (SingletonBehaviour<SaveShop>.Instance.bass41Open || SingletonBehaviour<SaveShop>.Instance.bass51Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.banjo":
                if (SingletonBehaviour<SaveShop>.Instance.banjo41Open || SingletonBehaviour<SaveShop>.Instance.banjo51Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.mandolin":
                if (SingletonBehaviour<SaveShop>.Instance.mandolin1Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.balalaika":
                if (SingletonBehaviour<SaveShop>.Instance.balalaika1Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.guitar7":
                if (SingletonBehaviour<SaveShop>.Instance.guitar71Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.guitar12":
                if (SingletonBehaviour<SaveShop>.Instance.guitar121Open || SingletonBehaviour<SaveShop>.Instance.guitarCustomOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            // chordsall is covered only by its own flag or proVersion; guitarCustomOpen does not
            // unlock chords.
            case "com.drasaren.guitartuna.chordsall":
                if (SingletonBehaviour<SaveShop>.Instance.chordsAllOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.chordsopen":
                if (SingletonBehaviour<SaveShop>.Instance.openChordsOpen || SingletonBehaviour<SaveShop>.Instance.chordsAllOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.chordspower":
                if (SingletonBehaviour<SaveShop>.Instance.powerChordsOpen || SingletonBehaviour<SaveShop>.Instance.chordsAllOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.chordsseventh":
                if (SingletonBehaviour<SaveShop>.Instance.seventhChordsOpen || SingletonBehaviour<SaveShop>.Instance.chordsAllOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.chordsashape":
                if (SingletonBehaviour<SaveShop>.Instance.aShapeChordsOpen || SingletonBehaviour<SaveShop>.Instance.chordsAllOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
            case "com.drasaren.guitartuna.chordseshape":
                if (SingletonBehaviour<SaveShop>.Instance.eShapeChordsOpen || SingletonBehaviour<SaveShop>.Instance.chordsAllOpen || SingletonBehaviour<SaveShop>.Instance.proVersion)
                    DisablePrice ();
                break;
        }
    }
    /// <summary>
    /// Hides the parents of the price, buy button and full-price labels, not just the labels, and
    /// locks out Pressed.
    /// </summary>
    public void DisablePrice () {
        isPurchased = true;
        priceText.transform.parent.gameObject.SetActive (false);
        buyButtonBG.transform.parent.gameObject.SetActive (false);
        purchased.SetActive (true);
        fullPrice.transform.parent.gameObject.SetActive (false);
    }
}
