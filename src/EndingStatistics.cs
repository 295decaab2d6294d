/*
 * Keeps local, cross-session tallies of which ending the player chose, stored in PlayerPrefs under
 * fixed keys. RecordChoice increments the matching per-ending count and the overall total, stores
 * the last choice and flushes to disk. The read-only properties return 0 (or None) when nothing
 * has been recorded. FormatSummary reads those same properties to build a multi-line summary for
 * display.
 */
using UnityEngine;

/// <summary>
/// Сохраняет результаты завершений в PlayerPrefs (локальные данные между сеансами).
/// </summary>
public static class EndingStatistics
{
    /// <summary>
    /// The enum's integer values are what gets stored under LastChoiceKey, so reordering the
    /// members would change how previously saved choices read back.
    /// </summary>
    public enum Choice { None, RekindleWorld, KeepEmber }
    private const string RekindleCountKey = "LastEmber.Endings.RekindleWorld";
    private const string KeepEmberCountKey = "LastEmber.Endings.KeepEmber";
    private const string LastChoiceKey = "LastEmber.Endings.LastChoice";
    private const string TotalChoicesKey = "LastEmber.Endings.TotalChoices";

    public static int RekindleWorldCount => PlayerPrefs.GetInt(RekindleCountKey, 0);
    public static int KeepEmberCount => PlayerPrefs.GetInt(KeepEmberCountKey, 0);
    public static int TotalChoices => PlayerPrefs.GetInt(TotalChoicesKey, 0);
    public static Choice LastChoice => (Choice)PlayerPrefs.GetInt(LastChoiceKey, (int)Choice.None);

    public static void RecordChoice(Choice choice)
    {
        // None is ignored, so it never touches any counter or the last-choice value.
        if (choice == Choice.None)
        {
            return;
        }

        // Any choice other than RekindleWorld is counted under the KeepEmber key.
        string countKey = choice == Choice.RekindleWorld ? RekindleCountKey : KeepEmberCountKey;
        PlayerPrefs.SetInt(countKey, PlayerPrefs.GetInt(countKey, 0) + 1);
        PlayerPrefs.SetInt(TotalChoicesKey, TotalChoices + 1);
        PlayerPrefs.SetInt(LastChoiceKey, (int)choice);
        // Save writes the preferences to disk right away rather than waiting for a normal
        // application exit.
        PlayerPrefs.Save();
    }

    public static string FormatSummary()
    {
        // A last choice of None, as on a fresh install, falls through to the "not yet chosen"
        // label.
        string last = LastChoice == Choice.RekindleWorld
            ? "Разжечь мир"
            : LastChoice == Choice.KeepEmber ? "Сохранить искру" : "ещё не выбран";
        return $"СТАТИСТИКА ПУТЕШЕСТВИЯ\nРазжечь мир: {RekindleWorldCount}\nСохранить искру: {KeepEmberCount}\nВсего завершений: {TotalChoices}\nПоследний выбор: {last}";
    }
}
