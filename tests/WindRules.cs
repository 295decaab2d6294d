using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WindRules : RulesScene
{
    [Fact]
    public void CycleRaisesEachPhaseChangeOnceAndWarnsFor2Point2Seconds()
    {
        StartRound();
        Do("hold space");
        var events = new List<string>();
        Wind.WarningStateChanged += on => events.Add("warning " + on);
        Wind.WindActiveStateChanged += on => events.Add("gust " + on);
        Assert.InRange(WaitUntil(() => Wind.IsWarning, 20f), 10.2f, 18.3f);
        float warning = WaitUntil(() => !Wind.IsWarning, 3f);
        Assert.True(Wind.IsWindActive);
        WaitUntil(() => !Wind.IsWindActive, 3.1f);
        Assert.Equal(new[] { "warning True", "warning False", "gust True", "gust False" }, events);
        Assert.InRange(warning, 2.18f, 2.22f);
        Assert.Equal(0f, Wind.CurrentGustStrength);
    }

    [Fact]
    public void RepeatedStartKeepsTheCycleAndStoppingSilencesIt()
    {
        StartRound();
        Do("hold space");
        WaitUntil(() => Wind.IsWarning, 20f);
        Wind.SetRunning(true);
        Assert.True(Wind.IsWarning);
        WaitUntil(() => Wind.IsWindActive, 2.3f);
        Meter.ApplyHazardDamage(150f);
        Assert.False(Wind.IsWindActive || Wind.IsWarning);
        Assert.Equal(0f, Wind.CurrentGustStrength);
        int sounds = Effects.OneShotCount;
        Do("wait 25");
        Assert.False(Wind.IsWarning || Wind.IsWindActive);
        Assert.Equal(sounds, Effects.OneShotCount);
    }

    [Fact]
    public void StatusMessageNamesPhaseStrengthAndArrow()
    {
        StartRound();
        Do("hold space");
        Assert.Equal("", Wind.StatusMessage);
        WaitUntil(() => Wind.IsWarning, 20f);
        SetDirection(0f, 1f);
        string strong = Wind.IsStrongGust ? "СИЛЬНЫЙ " : "";
        Assert.Equal(strong + "ВЕТЕР ПОДНИМАЕТСЯ ↑ · УКРОЙТЕСЬ ИЛИ ДЕРЖИТЕ SPACE", Wind.StatusMessage);
        WaitUntil(() => Wind.IsWindActive, 2.3f);
        string gust = Wind.IsStrongGust ? "СИЛЬНЫЙ ПОРЫВ" : "ПОРЫВ СЕРОГО ВЕТРА";
        Assert.Equal(gust + " ↑ · УКРОЙТЕСЬ ИЛИ УДЕРЖИВАЙТЕ ПРОБЕЛ", Wind.StatusMessage);
        Assert.Contains(Wind.StatusMessage, Get<Text>("WindWarning/Text").text);
    }

    [Theory]
    [InlineData(1f, 0f, "→")]
    [InlineData(0.99f, -0.1f, "→")]
    [InlineData(-0.7f, 0.7f, "↖")]
    [InlineData(-1f, -0.01f, "←")]
    [InlineData(0f, -1f, "↓")]
    public void DirectionArrowRoundsToTheNearestOctant(float x, float y, string arrow)
    {
        SetDirection(x, y);
        Assert.Equal(arrow, Wind.DirectionArrow);
    }

    // The gust's direction is drawn at random, with no way in but its private field.
    private static void SetDirection(float x, float y)
    {
        typeof(WindController).GetField("_currentWindDirection", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(Wind, new Vector2(x, y));
    }
}
