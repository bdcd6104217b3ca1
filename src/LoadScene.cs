/*
 * Loads the scene named in Scene as soon as this object wakes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
    public string Scene;
    
    void Awake()
    {
        SceneManager.LoadScene(Scene);
    }
}
