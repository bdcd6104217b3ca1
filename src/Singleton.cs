using UnityEngine;

/// <summary>
/// Scene singleton. I is set in Awake, so subclasses that declare their own Awake call
/// base.Awake().
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T I { get; private set; }

    protected virtual void Awake()
    {
        I = (T)this;
    }
}
