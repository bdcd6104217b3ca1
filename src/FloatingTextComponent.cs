/*
 * Animates one floating text with an optional icon. Initialize copies a ScriptableText's settings
 * into fields, activates the object and starts a coroutine. Each frame, the coroutine evaluates
 * the stored curves and gradient at the elapsed time to set font size, color, icon alpha and icon
 * offset. When the timer passes the later curve end, it hides the text, recenters the icon and
 * deactivates the object, so the component can be initialized again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FloatingTextComponent : MonoBehaviour
{
    [SerializeField] private Text text;
    [SerializeField] private Image icon;
    RectTransform rectTransform;
    private float amount;
    private float fontSize;

    private Vector3 startPosition;

    private AnimationCurve animCurveX;
    private AnimationCurve animCurveY;
    private AnimationCurve fontSizeAnimCurve;
    private float animDuration;

    private Gradient colorGradient;

    private Outline outline;

    private Camera cam;

    private Vector2 animationDirection;

    private bool onScreen;

    void OnEnable()
    {
        if (text == null)
        {
            text = GetComponentInChildren<Text>();
        }

        if (icon == null)
        {
            icon = GetComponentInChildren<Image>();
        }

        if(outline == null)
        {
            outline = GetComponentInChildren<Outline>();
        }

        if (rectTransform == null)
        {
            rectTransform = gameObject.GetComponent<RectTransform>();
        }
    }

    public void Initialize(ScriptableText sct, Vector3 pos, string sctText, Camera targetCam)
    {
        if (sct.useOutline)
        {
            outline.enabled = sct.useOutline;
            outline.effectColor = sct.outlineColor;
            outline.effectDistance = sct.outlineEffectDistance;
        }
        else
        {
            outline.enabled = sct.useOutline;
        }

        cam = targetCam;
        text.font = sct._font;

        if (sct._useIcon == true)
        {
            icon.enabled = true;

            RectTransform iconTransform = icon.rectTransform;
            iconTransform.localPosition = sct._iconPosition;
            iconTransform.sizeDelta = sct._iconSize;
            icon.sprite = sct._Icon;
        }
        else
        {
            icon.enabled = false;
        }

        fontSize = sct._fontSize;
        // This is the target size for the font curve: base plus increase. With 30 and 10, a curve
        // value of 0.5 gives size 35.
        amount = sct._increaseAmount + sct._fontSize;
        text.fontSize = sct._fontSize;
        colorGradient = sct._colorGradient;
        fontSizeAnimCurve = sct._fontSizeAnimation;
        animCurveX = sct._animCurveX;
        animCurveY = sct._animCurveY;
        // The duration is the later of the two curves' last key times, so X ending at 1.2 and Y at
        // 0.8 gives 1.2. Both curves need at least one key.
        animDuration = (sct._animCurveX.keys[sct._animCurveX.length-1].time >= sct._animCurveY.keys[sct._animCurveY.length-1].time ? sct._animCurveX.keys[sct._animCurveX.length - 1].time : sct._animCurveY.keys[sct._animCurveY.length - 1].time);
        onScreen = sct._onScreen;

        // A world position unless onScreen is set, in which case the configured screen position is
        // used as is.
        startPosition = (onScreen == false ? pos : sct._screenPosition);
        animationDirection = sct._animationDirection;
        text.text = sctText;
        // Activation must come first, because a coroutine cannot be started on an inactive object.
        gameObject.SetActive(true);
        StartCoroutine(AnimateTextComponent());
    }

    private IEnumerator AnimateTextComponent()
    {
        float timer = 0f;
        float curveTimerX = 0f;
        float curveTimerY = 0f;
        float fontSizeCurveAnim = 0f;
        float animationTime = animDuration;
        // The icon keeps its own RGB; only the alpha follows the text color.
        Color tempColor = icon.color;

        while (timer < animationTime)
        {
            curveTimerX = animCurveX.Evaluate(timer);
            curveTimerY = animCurveY.Evaluate(timer);

            if (amount != 0f)
            {
                fontSizeCurveAnim = fontSizeAnimCurve.Evaluate(timer);
                // The int cast truncates, so 35.7 becomes 35.
                text.fontSize = (int)Mathf.Lerp(fontSize, amount, fontSizeCurveAnim);
            }

            // Gradient time runs from 0 to 1, so animations longer than one second hold the final
            // color.
            text.color = colorGradient.Evaluate(timer);
            tempColor.a = text.color.a;
            icon.color = tempColor;

            // This uses last frame's projected position, where negative z means the point is
            // behind the camera. The text and icon are hidden then, not the object, so this
            // coroutine runs on to its end and reset.
            bool isBehindCamera = rectTransform.position.z < 0;

            if (isBehindCamera) icon.color = Color.clear;

            // Reprojecting the world start each frame keeps the text pinned to that point as the
            // camera moves.
            transform.position = (onScreen == false ? cam.WorldToScreenPoint(startPosition) : startPosition);

            // Curve values act as fractions of animationDirection. With direction (0, 100), a
            // value of 0.5 gives y = 50. Only the icon is offset.
            var x = Mathf.Lerp(0f, animationDirection.x, curveTimerX);
            var y = Mathf.Lerp(0f, animationDirection.y, curveTimerY);

            icon.rectTransform.localPosition = new Vector3(x, y ,0);

            text.enabled = !isBehindCamera;
            timer += Time.deltaTime;
            yield return null;
        }
        
        text.enabled = false;
        icon.transform.localPosition = Vector3.zero;
        gameObject.SetActive(false);
    }
}
