/*
 * Destroys its own GameObject once accumulated frame time reaches deathtimer, which defaults to
 * ten seconds.
 */
using UnityEngine;

public class destroyMe : MonoBehaviour
{
    private float timer;
    public float deathtimer = 10f;

    void Start()
    {
        
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= deathtimer)
        {
            Destroy(gameObject);
        }
    }
}
