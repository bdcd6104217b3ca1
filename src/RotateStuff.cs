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

    /// <summary>
    /// Disabling stops the spin; OnEnable starts it again, so only one runs.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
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
