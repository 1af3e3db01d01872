using UnityEngine.Purchasing;
using System;
using System.Collections.Generic;

/// <summary>
/// In-app purchases: asks the store for the game's products once, starts purchases and restores,
/// and collects the finished purchases for Menu and hintAdScreen to apply.
/// </summary>
public static class Products
{
    static readonly string[] productIds = new string[] {
        "com.elretra.thebirdcage2.noads",
        "com.elretra.thebirdcage2.vip",
        "com.elretra.thebirdcage2.bonus1",
        "com.elretra.thebirdcage2.bonus2",
        "com.elretra.thebirdcage2.bonus3",
        "com.elretra.thebirdcage2.gems"
    };

    /// <summary>
    /// Product id to the price text the store gives; products the store gives no price for are absent.
    /// </summary>
    public static Dictionary<string, string> priceConverter = new Dictionary<string, string>();

    static IStoreController controller;
    static IExtensionProvider extensions;
    static bool initializing;
    static bool purchaseInProgress;
    static List<Purchase> finishedPurchases = new List<Purchase>();

    /// <summary>
    /// Called on every scene start; the store is asked once, later calls only read the prices again.
    /// </summary>
    public static void init()
    {
        if (controller != null)
        {
            syncPrices();
            return;
        }

        if (initializing)
        {
            return;
        }

        initializing = true;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (string id in productIds)
        {
            builder.AddProduct(id, ProductType.NonConsumable);
        }

        try
        {
            UnityPurchasing.Initialize(new StoreListener(), builder);
        }
        catch (Exception e)
        {
            initializing = false;
            Services.log("store initialization failed: " + e.Message);
        }
    }

    /// <summary>
    /// Answers whether the purchase started; its end shows up in update().
    /// </summary>
    public static bool purchaseSafe(string productId)
    {
        if (controller == null || purchaseInProgress)
        {
            return false;
        }

        Product product = controller.products.WithID(productId);
        if (product == null || !product.availableToPurchase)
        {
            Services.log("product not available: " + productId);
            return false;
        }

        purchaseInProgress = true;
        try
        {
            controller.InitiatePurchase(product);
        }
        catch (Exception e)
        {
            purchaseInProgress = false;
            Services.log("purchase failed to start: " + e.Message);
            return false;
        }
        return true;
    }

    /// <summary>
    /// The purchases finished since the list was last cleared; callers clear it.
    /// </summary>
    public static List<Purchase> update()
    {
        return finishedPurchases;
    }

    public static void restorePurchases()
    {
        if (extensions == null)
        {
            return;
        }

        IAppleExtensions apple = extensions.GetExtension<IAppleExtensions>();
        if (apple != null)
        {
            apple.RestoreTransactions(delegate (bool result) {
                Services.log("restore finished: " + result);
            });
        }
    }

    static void syncPrices()
    {
        foreach (Product product in controller.products.all)
        {
            string price = product.metadata != null ? product.metadata.localizedPriceString : null;
            if (!string.IsNullOrEmpty(price))
            {
                priceConverter[product.definition.id] = price;
            }
        }
    }

    static void addFinished(string productId, bool successful)
    {
        Purchase purchase = new Purchase();
        purchase.product = productId;
        purchase.successful = successful;
        finishedPurchases.Add(purchase);
    }

    class StoreListener : IStoreListener
    {
        public void OnInitialized(IStoreController storeController, IExtensionProvider extensionProvider)
        {
            controller = storeController;
            extensions = extensionProvider;
            initializing = false;
            syncPrices();
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            initializing = false;
            Services.log("store initialization failed: " + error);
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            purchaseInProgress = false;
            addFinished(e.purchasedProduct.definition.id, true);
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            purchaseInProgress = false;
            addFinished(product.definition.id, false);
            Services.log("purchase failed: " + product.definition.id + " " + reason);
        }
    }
}
