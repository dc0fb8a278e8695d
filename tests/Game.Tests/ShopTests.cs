/*
 * Drives the shop screen through the engine loop and the GoogleIAB billing class. Each test starts
 * the game, opens the shop from the bottom menu, then presses a product or the restore button. It
 * checks the saved pro flag, the warning popup text and the billing calls GoogleIAB records.
 * Catalogue entries and the next purchase are set on GoogleIAB before the press, so the shop sees
 * them when it queries the store.
 */
using System;
using Prime31;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class ShopTests
{
    const string Shop = "Canvas/Fullscreen/ShopMain(Clone)";
    const string Pro = "com.drasaren.guitartuna.proversion";

    static void OpenShop()
    {
        // Lets start-up run for six seconds before pressing the menu button, then gives the shop
        // 2.5 seconds to open and fill its product grid.
        EngineLoop.RunSeconds(6f);
        Engine.Run("call Canvas/BottomMenuCanvas/Android_BottomMainMenu/BottomMainMenu_Android(Clone)/Shop Pressed");
        EngineLoop.RunSeconds(2.5f);
    }

    static string Warning()
    {
        // Purchase and restore outcomes are reported as text in this warning popup.
        return GameObject.Find("Canvas/Popup/Warning(Clone)/Text").GetComponent<Text>().text;
    }

    [Fact]
    public void TheShopListsTheStoresProductsWithTheirPrices()
    {
        Engine.StartGame();
        // The bundle is added before the shop opens so its card is built from this entry; the
        // title check expects the part in parentheses to be dropped.
        GoogleIAB.Catalogue["com.drasaren.guitartuna.custombundle"] = ("Custom tunings (Guitar Tuna)", "$2.99", "USD");
        OpenShop();

        var card = Shop + "/Tab1/Scroll/Viewport/Grid/com.drasaren.guitartuna.custombundle";
        Assert.Equal("Custom tunings ", GameObject.Find(card + "/title").GetComponent<Text>().text);
        Assert.Equal("$2.99", GameObject.Find(card + "/Price/priceText").GetComponent<Text>().text);
        // The pro version's full price adds the listed products, each $0.99 but the bundle.
        Assert.Equal("7.92 USD", GameObject.Find(Shop + "/Tab1/Scroll/Viewport/Grid/" + Pro + "/FullPrice/fullPrice").GetComponent<Text>().text);
        // A queryInventory entry among the recorded calls shows the shop asked the store for its
        // product data.
        Assert.Contains("queryInventory", string.Join(" ", GoogleIAB.Calls));
    }

    [Fact]
    public void ABuyTheStoreCancelsUnlocksNothing()
    {
        Engine.StartGame();
        OpenShop();

        Engine.Run("call " + Shop + "/Tab1/Scroll/Viewport/Grid/" + Pro + " Pressed");
        EngineLoop.RunSeconds(1f);

        Assert.Contains("purchaseProduct " + Pro, GoogleIAB.Calls);
        Assert.False(SaveShop.Instance.proVersion);
        Assert.StartsWith("User canceled.", Warning());
    }

    [Fact]
    public void APurchaseWhoseSignatureDoesNotVerifyIsRefused()
    {
        Engine.StartGame();
        OpenShop();
        // The queued purchase carries a signature of 256 zero bytes; pressing the product must
        // refuse it, keeping the pro flag off and the purchased badge hidden.
        GoogleIAB.NextPurchaseForTest = new GooglePurchase
        {
            productId = Pro, packageName = "com.drasaren.guitartuna", purchaseState = GooglePurchaseState.Purchased,
            originalJson = "{\"productId\":\"" + Pro + "\"}", signature = Convert.ToBase64String(new byte[256])
        };

        Engine.Run("call " + Shop + "/Tab1/Scroll/Viewport/Grid/" + Pro + " Pressed");
        EngineLoop.RunSeconds(1f);

        Assert.False(SaveShop.Instance.proVersion);
        Assert.Equal("Error: 10900.h", Warning());
        Assert.False(GameObject.Find(Shop + "/Tab1/Scroll/Viewport/Grid/" + Pro + "/purchased").activeSelf);
    }

    [Fact]
    public void RestoringWithNothingBoughtUnlocksNothingAndSaysSo()
    {
        Engine.StartGame();
        OpenShop();

        // Restore is called directly on the shop window, and with nothing bought it still reports
        // completion.
        Engine.Run("call ShopWindowUI RestoreButtonPressed");

        Assert.False(SaveShop.Instance.proVersion);
        Assert.Equal("Restore completed.", Warning());
    }
}
