/*
 * Holds a Text reference and destroys its own game object when DoOnAnimationEnd is called; Start
 * and Update are empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GunBreaker.Gameplay.FX
{
    public class AnimatedText : MonoBehaviour
    {
        public Text TextComponent;

        void Start()
        {

        }

        void Update()
        {

        }


        public void DoOnAnimationEnd()
        {
            Destroy(gameObject);
        }
    }
}
