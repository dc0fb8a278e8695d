/*
 * Builds the shop screen once from a list of product ids. The proversion item goes first into
 * grid1, chordsall and custombundle follow it there, and the other ids that are not excluded go to
 * grid2. Each created ShopItem is kept for later price updates. Two tabs switch which grid's page
 * is shown after a press delay, and a loading label reflects connectivity and the shared shop
 * text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ShopWindowUI : MonoBehaviour
{
    public GameObject grid1, grid2, item;
    public Text  loadingText;
    public GameObject shadow;
    List<ShopItem> shopItemList = new List<ShopItem>();
    public Text tab1L;
    public Text tab2L;
    public GameObject tab1Line;
    public GameObject tab2Line;
    bool shopInited = false;

    private void OnEnable()
    {
        // On re-enable the shadow overlay is hidden only if grid1 already holds items from an
        // earlier build.
        if (grid1 != null && grid1.transform != null && grid1.transform.childCount > 0 && shadow != null)
        {
            shadow.SetActive(false);
        }
    }

    /// <summary>
    /// SetParent keeps the world position by default, so the template's anchored position and
    /// offsets are copied back afterwards and the scale is reset to one.
    /// </summary>
    GameObject Instantiator(Transform parent)
    {
        GameObject instance = Instantiate(item);
         instance.transform.SetParent(parent);
        RectTransform rect = (RectTransform)instance.transform;
        RectTransform template = (RectTransform)item.transform;
        rect.anchoredPosition3D = template.anchoredPosition3D;
        rect.offsetMax = template.offsetMax;
        rect.offsetMin = template.offsetMin;
        rect.localScale = Vector3.one;

        return instance;
    }

    public void Set(string[] productIds, int tabIndex)
    {
        // shopInited becomes true only after the second loop creates an item; a list where every
        // id is skipped leaves it false, and the next call builds again.
        if (!shopInited)
        {
			GameObject pro = null;
			ShopItem pShop = null;
			// The first proversion id is instantiated before all others, so it sits at the top of
			// grid1; the break stops after one.
			for (int i =0; i < productIds.Length; i++)
			{

				if (productIds[i] == "com.drasaren.guitartuna.proversion")
				{
					pro = Instantiator(grid1.transform);
					if (pro != null)
					{
                        pShop = pro.GetComponent<ShopItem>();
						if (pShop != null)
						{
							pShop.Set(productIds[i]);
				            shopItemList.Add(pShop);

                            break; 
						}

					}
				}
			}
            // This pass skips chordsopen and chordspower and puts chordsall and custombundle in
            // grid1. Every other id goes to grid2, except ids containing chords, proversion, and
            // the balalaika, banjo, mandolin, guitar7 and guitar12 ids.
            for (int i = 0; i < productIds.Length; i++)
            {
                GameObject go = null;

                if (productIds[i] == "com.drasaren.guitartuna.chordsopen" || productIds[i] == "com.drasaren.guitartuna.chordspower")
                {
                    continue;
                }
                if (productIds[i] == "com.drasaren.guitartuna.chordsall" || productIds[i] == "com.drasaren.guitartuna.custombundle")
                {
                    go = Instantiator(grid1.transform);
                }
                else
                {
                    if (productIds[i].Contains("chords") || productIds[i] == "com.drasaren.guitartuna.proversion" || productIds[i] == "com.drasaren.guitartuna.balalaika" || productIds[i] == "com.drasaren.guitartuna.banjo" || productIds[i] == "com.drasaren.guitartuna.mandolin" || productIds[i] == "com.drasaren.guitartuna.guitar7" || productIds[i] == "com.drasaren.guitartuna.guitar12")
                    {
                        continue;
                    }
                    go = Instantiator(grid2.transform);
                }
                ShopItem sh = go.GetComponent<ShopItem>();
                if (sh != null)
                {
                    sh.Set(productIds[i]);
                    shopItemList.Add(sh);
                }
                shopInited = true;
            }
            // StartCoroutine needs an active object, so the shadow is hidden 0.25 s later only
            // when this object is itself active.
            if (gameObject.activeSelf)
            {
                StartCoroutine(EnableCollider());
            }
            
        }
        if (tabIndex == 0)
        {
            Tab1Pressed();
        }
        else if (tabIndex == 1)
        {
            Tab2Pressed();
        }
    }
    private IEnumerator EnableCollider()
    {
        yield return new WaitForSeconds(0.25f);
        shadow.SetActive(false);
    }

    public void DisablePriceForItem(string productId)
    {
        // Items are matched by transform name. Buying proversion clears every price, chordsall
        // clears names containing chords, and custombundle clears names without it. The proversion
        // name is excluded from both bundle cases, and any other id clears only the exact match.
        for (int i = 0; i < shopItemList.Count; i++)
        {
            if (productId == "com.drasaren.guitartuna.proversion")
            {
                shopItemList[i].DisablePrice();
            }
            else if (productId == "com.drasaren.guitartuna.chordsall")
            {
                if (shopItemList[i].transform.name.Contains("chords")  && shopItemList[i].transform.name != "com.drasaren.guitartuna.proversion")
                {
                    shopItemList[i].DisablePrice();
                }
            }
            else if (productId == "com.drasaren.guitartuna.custombundle")
            {
                if (!shopItemList[i].transform.name.Contains("chords")  && shopItemList[i].transform.name != "com.drasaren.guitartuna.proversion")
                {
                    shopItemList[i].DisablePrice();
                }
            }
            else if (shopItemList[i].transform.name == productId)
            {
                shopItemList[i].DisablePrice();
            }
        }
    }

    public void LoadingText(bool show)
    {
        if (show)
        {
            // Without connectivity the no-internet title is shown; otherwise ShopWindow.shopText
            // is shown if set, else the generic loading text.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (string.IsNullOrEmpty(ShopWindow.shopText))
                {
                    loadingText.text = Localization.Get("loadingText");
                }
                else
                {
                    loadingText.text = ShopWindow.shopText;
                }
            }
            else
            {
                loadingText.text = Localization.Get("NoInternetTitle");
            }
        }
        else
        {
            loadingText.text = string.Empty;
        }
    }

    public void Tab1Pressed()
    {
        StartCoroutine(Tab1PressedCoroutine());
    }

    private IEnumerator Tab1PressedCoroutine()
    {
        // Tab changes wait AppConstants.PressDelay, so the tab switch at the end of Set also
        // applies after that delay.
        yield return new WaitForSeconds(AppConstants.PressDelay);
        tab1L.color = Color.white;
        tab2L.color = Color.grey;
        tab1Line.SetActive(true);
        tab2Line.SetActive(false);
        // The object three levels above each grid is toggled, so the whole page holding the grid
        // shows or hides.
        grid1.transform.parent.parent.parent.gameObject.SetActive(true);
        grid2.transform.parent.parent.parent.gameObject.SetActive(false);
    }

    public void Tab2Pressed()
    {
        StartCoroutine(Tab2PressedCoroutine());
    }

    private IEnumerator Tab2PressedCoroutine()
    {
        yield return new WaitForSeconds(AppConstants.PressDelay);
        tab1L.color = Color.grey;
        tab2L.color = Color.white;
        tab1Line.SetActive(false);
        tab2Line.SetActive(true);
        grid1.transform.parent.parent.parent.gameObject.SetActive(false);
        grid2.transform.parent.parent.parent.gameObject.SetActive(true);
    }

    public void RestoreButtonPressed()
    {
        SingletonBehaviour<GUIStarterAndLoader>.Instance.shopScript.RestorePressed();
    }

    public void BackButtonPressed()
    {
    }
}
