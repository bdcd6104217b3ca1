// Stand-in for the native pop-ups plugin's rate-us dialog (MNRateUsPopup). A shown dialog stays
// open until the host answers it with one of its buttons, which calls that button's listeners.
using System;
using System.Collections.Generic;

/// <summary>
/// A native "rate us" dialog with rate, decline and remind buttons (dismiss is closing it otherwise).
/// </summary>
public class MNRateUsPopup
{
    /// <summary>The buttons the host can answer a dialog with.</summary>
    public enum Button { Rate, Decline, Remind, Dismiss }

    private static readonly List<MNRateUsPopup> open = new List<MNRateUsPopup>();

    /// <summary>Dialogs shown and not yet answered, oldest first.</summary>
    public static IReadOnlyList<MNRateUsPopup> Open { get { return open; } }

    public string Title { get; }
    public string Message { get; }
    public string RateText { get; }
    public string DeclineText { get; }
    public string RemindText { get; }
    public string AndroidAppUrl { get; private set; }
    public bool IsOpen { get { return open.Contains(this); } }

    private Action onRate, onDecline, onRemind, onDismiss;

    public MNRateUsPopup(string title, string message, string rate, string decline, string remind)
    {
        Title = title;
        Message = message;
        RateText = rate;
        DeclineText = decline;
        RemindText = remind;
    }

    public void SetAndroidAppUrl(string url) { AndroidAppUrl = url; }

    public void AddRateUsListener(Action listener) { onRate += listener; }
    public void AddDeclineListener(Action listener) { onDecline += listener; }
    public void AddRemindListener(Action listener) { onRemind += listener; }
    public void AddDismissListener(Action listener) { onDismiss += listener; }

    public void Show()
    {
        if (!IsOpen) open.Add(this);
    }

    /// <summary>Host side: the user presses a button. Closes the dialog, then calls that button's listeners.</summary>
    public void Answer(Button button)
    {
        if (!open.Remove(this))
            throw new InvalidOperationException("The rate-us dialog is not open.");
        Action listener = button == Button.Rate ? onRate
            : button == Button.Decline ? onDecline
            : button == Button.Remind ? onRemind
            : onDismiss;
        listener?.Invoke();
    }

    internal static void Reset() { open.Clear(); }
}
