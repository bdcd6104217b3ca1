using UnityEngine;

/// <summary>
/// A floating-text style: outline, font and icon, animation curves and placement, read by
/// FloatingTextComponent.Initialize. ScriptableTextTypeList holds the styles.
/// </summary>
[CreateAssetMenu (menuName = "ScriptableText / new Text")]
public class ScriptableText : ScriptableObject
{
    public string textTypeName;

    [Header("Outline")]
    public bool useOutline;
    public Color outlineColor;
    public Vector2 outlineEffectDistance;

    [Header("Font and icon")]
    public Font _font;
    public int _fontSize;
    /// <summary>
    /// Added to _fontSize to give the size the text grows toward along _fontSizeAnimation.
    /// </summary>
    public int _increaseAmount;
    public bool _useIcon;
    public Sprite _Icon;
    public Vector3 _iconPosition;
    public Vector2 _iconSize;

    [Header("Animation")]
    public Gradient _colorGradient;
    public AnimationCurve _fontSizeAnimation = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// Each curve needs at least one key: the later of the last keys of _animCurveX and
    /// _animCurveY is the animation's length in seconds.
    /// </summary>
    public AnimationCurve _animCurveX = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve _animCurveY = AnimationCurve.EaseInOut(0, 0, 1, 1);

    /// <summary>
    /// On-screen texts stay at _screenPosition; the others follow their world point.
    /// </summary>
    [Header("Placement")]
    public bool _onScreen;
    public Vector3 _screenPosition;
    public Vector2 _animationDirection;
}
