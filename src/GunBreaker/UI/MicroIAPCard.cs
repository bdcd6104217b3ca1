/*
 * Grants a fixed coin amount, Money, for each completed purchase. It keeps the transaction IDs it
 * has already credited in PlayerPrefs as JSON, so a repeated callback with the same ID grants
 * nothing more. The list is reloaded from storage before each check and saved back after each
 * grant.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Purchasing;

namespace GunBreaker.UI
{
    public class MicroIAPCard : MonoBehaviour
    {
        private const string transactionKey = "microiap_transactions";

        public double Money = 10;

        private MicroIAPCardTransactions _transactions = new MicroIAPCardTransactions();

        void LoadTransactions()
        {
            // With no saved record the current in-memory list is kept unchanged.
            string jsonT = PlayerPrefs.GetString(transactionKey, string.Empty);

            if (!string.IsNullOrEmpty(jsonT))
            {
                _transactions = JsonUtility.FromJson<MicroIAPCardTransactions>(jsonT);
            }
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void OnPurchaseComplete(Product product)
        {
            // Read at each purchase, so every card adds to the one saved record.
            LoadTransactions();
            // A null product or an empty transaction ID grants nothing and saves nothing.
            if (product != null && !string.IsNullOrEmpty(product.transactionID) && !_transactions.Transactions.Contains(product.transactionID))
            {
                Singleton<CoinsManager>.I.AddCoins(Money);
                _transactions.Transactions.Add(product.transactionID);
                PlayerPrefs.SetString(transactionKey, JsonUtility.ToJson(_transactions));
            }

        }

        public void GiveMoney()
        {

        }

        [Serializable]
        public class MicroIAPCardTransactions
        {
            public List<string> Transactions = new List<string>();

        }
    }
}
