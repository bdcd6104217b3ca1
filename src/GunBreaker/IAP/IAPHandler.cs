/*
 * Records each store purchase once. The transaction IDs already handled are saved in PlayerPrefs
 * as JSON and loaded in Awake. On a new ID, OnProcessPurchase sends a purchase event through
 * AppsFlyer, forwards the product to a matching inactive IAPButton, then adds the ID and saves the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

namespace GunBreaker.IAP
{
    public class IAPHandler : MonoBehaviour
    {
        [Serializable]
        public class IAPHandlerEventTransactions
        {
            public List<string> Transactions = new List<string>();
        }

        private const string transactionKey = "IAPHEvent_transactions";

        public double Money = 10;

        private IAPHandlerEventTransactions _transactions = new IAPHandlerEventTransactions();

        public List<IAPButton> IAPButtons = new List<IAPButton>();

        private void Awake()
        {
            // Without a saved value, the empty list created with the field is kept.
            var playerPref = PlayerPrefs.GetString(transactionKey, string.Empty);
            if (!string.IsNullOrEmpty(playerPref))
            {
                _transactions = JsonUtility.FromJson<IAPHandlerEventTransactions>(playerPref);
            }
        }

        // Start is called before the first frame update
        private void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }

        public void OnProcessPurchase(Product product)
        {
            if (product != null)
            {
                // A purchase with a missing transaction ID is ignored entirely and is never
                // recorded.
                if (!string.IsNullOrEmpty(product.transactionID) &&
                    !_transactions.Transactions.Contains(product.transactionID))
                {
                    var eventData = new Dictionary<string, string>();
                    eventData.Add("gb_product_name", product.metadata.localizedTitle);
                    eventData.Add("af_currency", product.metadata.isoCurrencyCode);
                    eventData.Add("af_revenue", product.metadata.localizedPrice.ToString());
                    AppsFlyer.trackRichEvent("gb_purchase", eventData);

                    // FirstOrDefault gives null when no button has this product ID, and the check
                    // below then skips the call.
                    var iapButton =
                        IAPButtons.Where(iapb => iapb.productId == product.definition.id).FirstOrDefault();
                    // Only a button inactive in the hierarchy gets its completion event invoked
                    // from here.
                    if (iapButton && !iapButton.gameObject.activeInHierarchy)
                    {
                        iapButton.onPurchaseComplete.Invoke(product);
                    }

                    // The whole list is serialized again on every new transaction, so a repeated
                    // ID is filtered out even after a restart.
                    _transactions.Transactions.Add(product.transactionID);
                    PlayerPrefs.SetString(transactionKey, JsonUtility.ToJson(_transactions));
                }
            }
        }
    }
}
