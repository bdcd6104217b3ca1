using System;
using System.Globalization;

/// <summary>
/// Formats large numbers for rich-text labels.
/// </summary>
public static class NumberLabelConverter
{
    static readonly string[] letters = { "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc" };

    /// <summary>
    /// Below a million the whole number with thousands separators (1,234). From a million on, or
    /// whenever millionReached is set, the value in millions, billions and so on with
    /// decimalPlaces decimals, then a space sized spaceSize and the letter sized letterSize:
    /// 1234567 with 2 decimals reads "1.23 M", and 500000 reads "0.50 M" once millionReached.
    /// </summary>
    public static string Convert(double value, int decimalPlaces, int letterSize, int spaceSize, bool millionReached)
    {
        if (value < 1000000 && !millionReached)
        {
            return value.ToString("N0", CultureInfo.InvariantCulture);
        }

        double scaled = value / 1000000;
        int letter = 0;

        // Rounded first, so 999,999,999 with 2 decimals reads 1.00 B rather than 1000.00 M.
        while (Math.Round(scaled, decimalPlaces) >= 1000 && letter < letters.Length - 1)
        {
            scaled /= 1000;
            letter++;
        }

        return scaled.ToString("F" + decimalPlaces, CultureInfo.InvariantCulture)
            + "<size=" + spaceSize + "> </size>"
            + "<size=" + letterSize + ">" + letters[letter] + "</size>";
    }
}
