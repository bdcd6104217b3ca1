using UnityEngine;

/// <summary>
/// The fury shield of a gun, spawned as a child of the gun's object.
/// </summary>
public class ForceField : MonoBehaviour
{
    public GameObject ForceFieldPrefab;
    GameObject forceField;

    /// <summary>
    /// Does nothing while a shield is already shown, so fury turned on twice makes one shield.
    /// </summary>
    public void CreateForceField()
    {
        if (forceField == null)
        {
            forceField = Instantiate(ForceFieldPrefab, transform);
        }
    }

    public void DestroyForceField()
    {
        if (forceField != null)
        {
            Destroy(forceField);
        }
    }
}
