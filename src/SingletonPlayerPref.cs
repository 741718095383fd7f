/*
 * Gives one lazily created instance whose properties read and write PlayerPrefs on every access,
 * so nothing is cached in the object itself. Writes go to PlayerPrefs at once but reach storage
 * only when Save or PlayerPrefs flushes them.
 */
using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's saved values, kept in PlayerPrefs, so they survive a restart once saved.
/// </summary>
public class SingletonPlayerPref
{
    private static SingletonPlayerPref instance;

    public static SingletonPlayerPref Instance
    {
        get
        {
            // The instance is created on first access, and nothing here ever resets it.
            if (instance == null)
            {
                instance = new SingletonPlayerPref();
            }
            return instance;
        }
    }

    // DateTime ticks of the last full download; PlayerPrefs holds no long, so it is kept as text.
    public long TimeCrossPromotion
    {
        // A missing key reads as 0, and stored text that is not a whole number throws
        // FormatException. The invariant culture makes the written text and the parsed text agree
        // under any locale.
        get { return long.Parse(PlayerPrefs.GetString("TimeCrossPromotion", "0"), CultureInfo.InvariantCulture); }
        set { PlayerPrefs.SetString("TimeCrossPromotion", value.ToString(CultureInfo.InvariantCulture)); }
    }

    // hours between downloads
    public float CheckTimeCrossPromotion
    {
        // A missing key reads as 0, the PlayerPrefs default for floats.
        get { return PlayerPrefs.GetFloat("CheckTimeCrossPromotion"); }
        set { PlayerPrefs.SetFloat("CheckTimeCrossPromotion", value); }
    }

    public string UrlIconTopCrossPromotion
    {
        // The Url and Name properties return the PlayerPrefs default string for a key that has
        // never been set.
        get { return PlayerPrefs.GetString("UrlIconTopCrossPromotion"); }
        set { PlayerPrefs.SetString("UrlIconTopCrossPromotion", value); }
    }

    public string UrlIconMidCrossPromotion
    {
        get { return PlayerPrefs.GetString("UrlIconMidCrossPromotion"); }
        set { PlayerPrefs.SetString("UrlIconMidCrossPromotion", value); }
    }

    public string UrlIconBotCrossPromotion
    {
        get { return PlayerPrefs.GetString("UrlIconBotCrossPromotion"); }
        set { PlayerPrefs.SetString("UrlIconBotCrossPromotion", value); }
    }

    public string NameIconTopCrossPromotion
    {
        get { return PlayerPrefs.GetString("NameIconTopCrossPromotion"); }
        set { PlayerPrefs.SetString("NameIconTopCrossPromotion", value); }
    }

    public string NameIconMidCrossPromotion
    {
        get { return PlayerPrefs.GetString("NameIconMidCrossPromotion"); }
        set { PlayerPrefs.SetString("NameIconMidCrossPromotion", value); }
    }

    public string NameIconBotCrossPromotion
    {
        get { return PlayerPrefs.GetString("NameIconBotCrossPromotion"); }
        set { PlayerPrefs.SetString("NameIconBotCrossPromotion", value); }
    }

    public void Save()
    {
        // Flushes every key set through the properties to storage at once.
        PlayerPrefs.Save();
    }
}
