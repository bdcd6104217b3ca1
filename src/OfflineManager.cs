using System;
using System.Globalization;
using UnityEngine;

public class OfflineManager : Singleton<OfflineManager>
{
    public OfflineProfitPopUp OfflineProfitPopUp;

    public float OfflineMultiplier = 0.5f;
    public float MaxOfflineMultiplier = 10;
    public float MinOfflineSeconds = 60f;//1 min

    private double offlineProfit;

    /// <summary>
    /// Focus and pause callbacks can arrive before Start. Until then they are ignored, because
    /// LevelsManager and the popup may not be ready.
    /// </summary>
    bool initDone = false;

    // Start is called before the first frame update
    void Start()
    {
        initDone = true;
        OnFocusChange(true);
    }

    void OnFocusChange(bool focus)
    {
        if (!initDone) return;

        if (focus)
        {
            // The key holds the UTC time the app was left, as an OLE Automation date string written
            // with the invariant culture. Empty means no absence is pending.
            string lastPlayedDateStr = PlayerPrefs.GetString("OfflineTime", string.Empty);
            if (lastPlayedDateStr != string.Empty)
            {
                if (double.TryParse(lastPlayedDateStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double lastPlayedDateOA))
                {
                    DateTime lastPlayedDate = DateTime.FromOADate(lastPlayedDateOA);
                    TimeSpan dif = DateTime.UtcNow - lastPlayedDate;
                    float difInSeconds = (float)dif.TotalSeconds;

                    // Counts whole MinOfflineSeconds periods. With the defaults, 30 minutes away
                    // gives 30 × 0.5 = 15, which is capped to 10. At level index 4 that pays 10 ×
                    // 5 = 50.
                    int minutes = (int)(difInSeconds / MinOfflineSeconds);
                    float profitMultiplier = minutes * OfflineMultiplier;

                    if (profitMultiplier > MaxOfflineMultiplier)
                    {
                        profitMultiplier = MaxOfflineMultiplier;
                    }

                    // Level index 0 still counts as 1.
                    double profit = profitMultiplier * Mathf.Clamp(LevelsManager.I.CurrentLevel + 1, 1, int.MaxValue);

                    // No popup for absences up to MinOfflineSeconds, even though the stored time
                    // is cleared below. The profit to collect changes only with a popup, so a short
                    // pause, such as the x3 collect's video, keeps the one shown.
                    if (profit > 0 && difInSeconds > MinOfflineSeconds)
                    {
                        offlineProfit = profit;
                        OfflineProfitPopUp.Show(offlineProfit);
                    }
                }
                // Each resume clears the time, even if parsing failed. Because pause and focus can
                // both report a resume, the second call finds the key empty and shows nothing.
                PlayerPrefs.SetString("OfflineTime", string.Empty);
            }     
        }
        else
        {
            PlayerPrefs.SetString("OfflineTime", DateTime.UtcNow.ToOADate().ToString(CultureInfo.InvariantCulture));
        }
    }

    public void CollectProfit(int multiplier)
    {
        // AddCoins applies the DoubleCoins upgrade on top of this multiplier.
        CoinsManager.I.AddCoins(offlineProfit * multiplier);
        PlayerPrefs.SetString("OfflineTime", string.Empty);
    }

    private void OnApplicationPause(bool pause)
    {
        OnFocusChange(!pause);
    }

    private void OnApplicationFocus(bool focus)
    {
        OnFocusChange(focus);
    }
}
