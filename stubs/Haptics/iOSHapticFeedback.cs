// Stand-in for the iOS haptic feedback plugin (iOSHapticFeedback). Nothing vibrates; each
// triggered type is recorded.
using System.Collections.Generic;

/// <summary>
/// Triggers taptic feedback; records the types asked for.
/// </summary>
public class iOSHapticFeedback
{
    /// <summary>The feedback types the game uses.</summary>
    public enum iOSFeedbackType { ImpactLight, ImpactMedium }

    public static iOSHapticFeedback Instance { get; } = new iOSHapticFeedback();

    private readonly List<iOSFeedbackType> triggered = new List<iOSFeedbackType>();

    /// <summary>Every type triggered, in order.</summary>
    public IReadOnlyList<iOSFeedbackType> Triggered { get { return triggered; } }

    public void Trigger(iOSFeedbackType feedbackType)
    {
        triggered.Add(feedbackType);
    }

    internal static void Reset() { Instance.triggered.Clear(); }
}
