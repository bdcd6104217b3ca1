/*
 * Shows floating "+" or "-" random numbers over a layer-9 collider every ticTime seconds while it
 * stays in the trigger.
 */
using UnityEngine;

public class OnTrigger : MonoBehaviour
{
    [SerializeField] int value;
    [SerializeField] bool heal;
    [SerializeField] bool damage;

    [SerializeField] float ticTime = 0.25f;
    float timer;

    const int playerLayer = 9;

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.layer == playerLayer)
        {
            Transform player = other.transform;

            // Adds up frame time; the tick fires on the first frame after timer reaches ticTime.
            if (timer < ticTime)
            {
                timer += Time.deltaTime;
            }
            else
            {
                // Integer Range leaves out the maximum, so value 5 gives 0 to 4.
                int random_heal = Random.Range(0, value);  // Выберите случайное количество исцеления

                if (heal == true)
                {
                    FloatingText.instance.InitializeScriptableText(player.position, "+" + random_heal.ToString());
                }

                // Checked apart from heal, so with both flags set both texts appear.
                if (damage == true)
                {
                    FloatingText.instance.InitializeScriptableText(player.position, "-" + random_heal.ToString());
                };

                timer = 0;
            }
        }
    }


}
