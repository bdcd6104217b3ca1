using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class CoinsManager : Singleton<CoinsManager>
{
    public double Coins { get; private set; }
    public Text CurrentCoinsText, TotalCoinsText;
    public int CurrentCoinsDecimalPlaces;
    bool millionReached;

    public int NumberLetterSize = 45;
    public int NumberSpaceSize = 30;

    private void Start()
    {
        // PlayerPrefs has no double type, so the balance is stored as a string. It is read here
        // and written on quit with the invariant culture, whatever the device's culture.
        Coins = double.Parse(PlayerPrefs.GetString("Coins", "0"), CultureInfo.InvariantCulture);
        millionReached = PlayerPrefs.GetInt("CoinsMillionReached", 0) == 1;
        UpdateUI();
    }

    public void AddCoins(double coins)
    {
        // Only gains are scaled by the upgrade, so spending (a negative amount) is never doubled.
        if (coins > 0)
        {
            //Coins of profit upgrade
            coins *= RewardedVideoUpgrade.GetEffect(RewardedUpgradeType.DoubleCoins);
        }
        
        Coins += coins;
        // The flag only ever turns on. The label keeps its million format even if the balance
        // later drops.
        if (Coins > 999999)
        {
            millionReached = true;
            PlayerPrefs.SetInt("CoinsMillionReached", 1);
        }
        UpdateUI();
    }

    void UpdateUI()
    {
        TotalCoinsText.text = Coins.ToString("N0", CultureInfo.InvariantCulture);
        CurrentCoinsText.text = NumberLabelConverter.Convert(Coins, CurrentCoinsDecimalPlaces, NumberLetterSize, NumberSpaceSize, millionReached);
    }

    /// <summary>
    /// On mobile the app can be suspended or killed without a quit callback, so the balance is also
    /// saved on focus loss and pause.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
            OnApplicationQuit();
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
            OnApplicationQuit();
    }

    private void OnApplicationQuit()
    {
        PlayerPrefs.SetString("Coins", Coins.ToString(CultureInfo.InvariantCulture));
    }
}
