// Stand-in for Unity IAP's codeless purchase button (UnityEngine.Purchasing.IAPButton). It holds
// the product id and the completion event; no store is reached, so it never buys anything itself.
using System;
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// A button bound to a catalog product; onPurchaseComplete is raised with the paid Product.
    /// </summary>
    public class IAPButton : MonoBehaviour
    {
        [Serializable]
        public class OnPurchaseCompletedEvent : UnityEvent<Product>
        {
        }

        public string productId;

        public OnPurchaseCompletedEvent onPurchaseComplete = new OnPurchaseCompletedEvent();
    }
}
