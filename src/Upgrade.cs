using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A shop card that buys levels of one upgrade type with coins. The level is saved per type; the
/// effect grows by a fixed step per level and the price by a factor per level.
/// </summary>
public class Upgrade : MonoBehaviour
{
    public UpgradeType Type;

    public float StartEffect;
    public float EffectIncreasePerLevel;

    public int StartPrice;
    public float PriceIncreasePerLevel;

    public Text EffectText;
    public string EffectLabelTemplate = "{0}";
    public Text LevelText;

    public Text PriceText;
    public int PriceLetterSize;
    public int PriceSpaceSize;
    public int DecimalPlaces;

    protected int currentLevel = 1;

    /// <summary>
    /// The last card of each type to come to life, for GetEffect. A destroyed one compares false.
    /// </summary>
    static readonly Dictionary<UpgradeType, Upgrade> cards = new Dictionary<UpgradeType, Upgrade>();

    /// <summary>
    /// StartEffect at level 1, plus EffectIncreasePerLevel for each level above. For example, 1 and
    /// 1 give 3 at level 3.
    /// </summary>
    float Effect
    {
        get { return StartEffect + EffectIncreasePerLevel * (currentLevel - 1); }
    }

    /// <summary>
    /// StartPrice × (1 + PriceIncreasePerLevel)^(level - 1) in whole coins, rounded up, so the label
    /// and the charge agree. For example, 100 and 0.5 give 225 at level 3, and 50 and 0.5 give 113
    /// at level 3.
    /// </summary>
    double Price
    {
        get { return System.Math.Ceiling(StartPrice * Mathf.Pow(1 + PriceIncreasePerLevel, currentLevel - 1)); }
    }

    string LevelKey
    {
        get { return "Upgrade" + Type; }
    }

    /// <summary>
    /// The effect of the card of that type, or 0 when the scene has none.
    /// </summary>
    public static float GetEffect(UpgradeType type)
    {
        Upgrade card;
        if (cards.TryGetValue(type, out card) && card)
        {
            return card.Effect;
        }
        return 0;
    }

    void Awake()
    {
        cards[Type] = this;
    }

    void Start()
    {
        // Read in Start, after LevelsManager.Awake may have wiped PlayerPrefs.
        currentLevel = PlayerPrefs.GetInt(LevelKey, 1);
        UpdateUI();
    }

    /// <summary>
    /// Buy button handler: with coins enough, spends the price and raises the level by one.
    /// </summary>
    public void Buy()
    {
        double price = Price;
        if (Singleton<CoinsManager>.I.Coins >= price)
        {
            // Spending is a negative amount, which the coin multiplier leaves alone.
            Singleton<CoinsManager>.I.AddCoins(-price);
            currentLevel++;
            PlayerPrefs.SetInt(LevelKey, currentLevel);
            UpdateUI();
        }
    }

    protected virtual void UpdateUI()
    {
        EffectText.text = string.Format(EffectLabelTemplate, Effect);
        LevelText.text = currentLevel.ToString();
        PriceText.text = NumberLabelConverter.Convert(Price, DecimalPlaces, PriceLetterSize, PriceSpaceSize, false);
    }
}
