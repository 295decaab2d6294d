using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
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
        // The 0.72 s start flash ends and starts the wind 43 frames into StartRound's 60, so 17 frames
        // of its 11–19 s wait (15 ± 4) are spent. The warning comes on the frame that crosses the
        // wait's end, up to a frame late, and a frame's slack either side covers the float sums.
        float spent = 17 * Engine.FrameSeconds;
        Assert.InRange(WaitUntil(() => Wind.IsWarning, 20f), 11f - spent - Engine.FrameSeconds, 19f - spent + 2 * Engine.FrameSeconds);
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
        // Just below the x axis the angle is 354°, which rounds to the ninth octant and wraps to "→".
        SetDirection(0.99f, -0.1f);
        Assert.Equal("→", Wind.DirectionArrow);
        Assert.Equal(Wind.IsStrongGust, Wind.StatusMessage.StartsWith("СИЛЬНЫЙ ВЕТЕР"));
        WaitUntil(() => Wind.IsWindActive, 2.3f);
        Assert.Equal(Wind.IsStrongGust, Wind.StatusMessage.StartsWith("СИЛЬНЫЙ ПОРЫВ"));
    }

    // The gust's direction is drawn at random, with no way in but its private field.
    private static void SetDirection(float x, float y)
    {
        typeof(WindController).GetField("_currentWindDirection", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(Wind, new Vector2(x, y));
    }
}
