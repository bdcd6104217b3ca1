/*
 * Gender values, with Undefined at zero before male and female.
 */
namespace GameAnalyticsSDK
{
    public enum GAGender
    {
        Undefined = 0,
        male,
        female
    }
}
