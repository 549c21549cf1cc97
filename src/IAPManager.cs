/*
 * Connects the game to Unity IAP. FireInitializePurchasing turns the ProductInfo list into product
 * definitions and starts the store with this object as its listener. The store then answers
 * through OnInitialized, OnInitializeFailed, ProcessPurchase or OnPurchaseFailed, and each answer
 * is re-raised as the matching event with this object as sender. BuyProductId can only start a
 * purchase after OnInitialized has stored the controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class ProductInfo
{
    public string productId;

    public ProductType productType;
}

/// <summary>
/// The store's listener: starts the store with the game's products and raises its answers.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Null until OnInitialized runs; BuyProductId checks it.
    /// </summary>
    private IStoreController storeController;

    public event Action<object, IStoreController> OnInitializedIAP;

    public event Action<object, InitializationFailureReason> OnInitializeFailedIAP;

    public event Action<object, PurchaseEventArgs> OnProcessPurchaseIAP;

    public event Action<object, Product, PurchaseFailureReason> OnPurchaseFailedIAP;

    public void FireInitializePurchasing(List<ProductInfo> productsInfo)
    {
        var definitions = productsInfo.ConvertAll(p => new ProductDefinition { id = p.productId, type = p.productType });
        UnityPurchasing.Initialize(this, definitions);
    }

    public void BuyProductId(string productId)
    {
        // Before the store is initialized, a purchase fails at once through OnPurchaseFailedIAP
        // with a null Product and PurchasingUnavailable, so handlers must accept a null product.
        if (this.storeController == null)
        {
            this.OnPurchaseFailedIAP?.Invoke(this, null, PurchaseFailureReason.PurchasingUnavailable);
        }
        else
        {
            this.storeController.InitiatePurchase(productId);
        }
    }

    public void OnInitialized(IStoreController controller)
    {
        this.storeController = controller;
        this.OnInitializedIAP?.Invoke(this, controller);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        this.OnInitializeFailedIAP?.Invoke(this, error);
    }

    public void ProcessPurchase(PurchaseEventArgs e)
    {
        this.OnProcessPurchaseIAP?.Invoke(this, e);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        this.OnPurchaseFailedIAP?.Invoke(this, product, reason);
    }
}
