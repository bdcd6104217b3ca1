/*
 * Pop-up whose GetReward path only closes it. Close defers deactivation to the end of the current
 * frame through a coroutine, so the object stays active for the rest of that frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GunBreaker.UI
{
    public class GunBreakerIAPPopUp : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            StartCoroutine(this.LateClose());
        }

        public void GetReward()
        {
            PurchaseReward();
        }

        private void PurchaseReward()
        {
            Close();
        }

        IEnumerator LateClose()
        {
            // Waits until rendering of this frame is done before deactivating.
            yield return new WaitForEndOfFrame();
            gameObject.SetActive(false);
        }
    }
}
