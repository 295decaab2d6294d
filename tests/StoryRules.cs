/*
 * Checks memory fragment collection and ending-choice statistics, reading the prefs file to see
 * what was saved.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Choice = EndingStatistics.Choice;

public class StoryRules : RulesScene
{
    [Fact]
    public void OnlyCatalogFragmentsAreKeptAndEachOnlyOnce()
    {
        var memory = Get<StoryMemoryManager>("Memory");
        // memory_9 is refused and never saved; memory_2 is accepted the first time and refused the
        // second.
        Assert.False(memory.TryCollect("memory_9"));
        Assert.True(memory.TryCollect("memory_2"));
        Assert.False(memory.TryCollect("memory_2"));
        // Only the accepted collect plays a sound.
        Assert.Equal(1, Get<AudioSource>("Memory").OneShotCount);
        string saved = File.ReadAllText(PrefsPath);
        Assert.Contains("|" + StoryMemoryManager.PlayerPrefsKey + "|memory_2", saved);
        Assert.DoesNotContain("memory_9", saved);
    }

    [Fact]
    public void AnEndingChoiceIsRecordedOnceAndNoneNever()
    {
        Win();
        Do("wait 0.4", "press space", "click RekindleButton");
        Get<Button>("KeepEmberButton").onClick.Invoke();
        EndingStatistics.RecordChoice(Choice.None);
        // The counts show one rekindle choice: the keep click after it and None add nothing.
        Assert.Equal((1, 0, 1, Choice.RekindleWorld), (EndingStatistics.RekindleWorldCount,
            EndingStatistics.KeepEmberCount, EndingStatistics.TotalChoices, EndingStatistics.LastChoice));
        Assert.Contains("i|LastEmber.Endings.LastChoice|1", File.ReadAllText(PrefsPath));
    }

    private static void Win()
    {
        StartRound();
        // Sheltered in a cover zone, so that the flame outlasts the round.
        Teleport("Player", -3f, 2.5f);
        // Waits frame by frame, up to 181 s, for the won state.
        WaitUntil(() => Manager.State == GameManager.GameState.Won, 181f);
    }
}
