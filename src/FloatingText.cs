using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows floating texts such as "+5" and "-5". Each text is a FloatingTextComponent spawned
/// under this object from the prefab; a finished one hides itself and is reused.
/// </summary>
public class FloatingText : MonoBehaviour
{
    public static FloatingText instance;

    public FloatingTextComponent TextPrefab;
    public ScriptableTextTypeList TextTypes;
    /// <summary>
    /// Index in TextTypes of the style every text uses.
    /// </summary>
    public int TextType;

    List<FloatingTextComponent> texts = new List<FloatingTextComponent>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Shows text at the world point pos, animated with the TextType style.
    /// </summary>
    public void InitializeScriptableText(Vector3 pos, string text)
    {
        FloatingTextComponent textComponent = texts.Find(t => !t.gameObject.activeSelf);

        if (textComponent == null)
        {
            textComponent = Instantiate(TextPrefab, transform);
            texts.Add(textComponent);
        }

        // Activated first, because Initialize needs the references gathered in OnEnable.
        textComponent.gameObject.SetActive(true);
        textComponent.Initialize(TextTypes.scriptableText[TextType], pos, text, Camera.main);
    }
}
