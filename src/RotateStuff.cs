using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotateStuff : MonoBehaviour
{

    public Vector3 rotationVector;

    void OnEnable()
    {
        StartCoroutine(RotateMe());
    }

    private IEnumerator RotateMe()
    {
        while (true)
        {
            // The rotation is applied per frame, so the spin speed depends on frame rate.
            transform.Rotate(rotationVector);
            yield return null;
        }
    }
}
