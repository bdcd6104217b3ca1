/*
 * Holds an editable list of ScriptableText assets. listSize gives the count, and GetName returns
 * an entry's textTypeName by index.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu (menuName = "ScriptableText / new List")]
public class ScriptableTextTypeList : ScriptableObject {

    public List<ScriptableText> scriptableText = new List<ScriptableText>();

    public int listSize { get { return scriptableText.Count; } }

    public string GetName(int index)
    {
        return scriptableText[index].textTypeName;
    }
}
