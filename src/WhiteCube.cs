using UnityEngine;

/// <summary>
/// The final target the last cube of a row leaves behind. It is the current white cube while it
/// lives; a destroyed one compares equal to null.
/// </summary>
public class WhiteCube : MonoBehaviour
{
    public static WhiteCube CurrentWhiteCube { get; private set; }

    public double StartHP;

    void Awake()
    {
        CurrentWhiteCube = this;
    }
}
