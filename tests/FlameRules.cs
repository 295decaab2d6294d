using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Stage = FlameMeter.GrowthStage;

public class FlameRules : RulesScene
{
    [Fact]
    public void RefuelOnAFullMeterIsSpentWithoutGrowthOrCollectedEvent()
    {
        StartRound();
        ParkPickups();
        int collected = 0;
        Get<FuelPickup>("FuelPickup2").FuelCollected += () => collected++;
        Get<FuelPickup>("FuelPickup3").FuelCollected += () => collected++;
        // Touched in one physics step: the first fills the meter, the other two find it full.
        Teleport("FuelPickup1", -5.5f, 0f);
        Teleport("FuelPickup2", -5.5f, 0f);
        Teleport("FuelPickup3", -5.5f, 0f);
        Do("wait 0.1");
        Assert.Equal(0, collected);
        Assert.False(Get<FuelPickup>("FuelPickup3").IsAvailable);
        Assert.Equal(Stage.Ember, Meter.CurrentGrowthStage);
    }

    [Fact]
    public void GrowthFollowsSuccessfulRefuelsAndResetsWithTheMeter()
    {
        StartRound();
        ParkPickups();
        var stages = new List<Stage>();
        for (int i = 1; i <= 6; i++)
        {
            Teleport("FuelPickup" + i, -5.5f, 0f);
            Do("wait 0.1");
            stages.Add(Meter.CurrentGrowthStage);
        }

        Assert.Equal(new[] { Stage.Ember, Stage.Ember, Stage.SteadySpark, Stage.SteadySpark, Stage.SteadySpark, Stage.LastFlame }, stages);
        Do("press escape", "click PauseMenuButton");
        Assert.Equal(Stage.Ember, Meter.CurrentGrowthStage);
        Assert.Equal(100f, Meter.Current);
    }

    [Fact]
    public void DepletionIsRaisedOnceARoundAndEndsOnlyARunningOne()
    {
        int depleted = 0;
        Meter.FlameDepleted += () => depleted++;
        Meter.ApplyHazardDamage(150f);
        Assert.Equal(0, depleted);
        StartRound();
        Do("press escape");
        Meter.ApplyHazardDamage(150f);
        Meter.AddFuel(5f);
        Meter.ApplyHazardDamage(10f);
        Assert.Equal(1, depleted);
        Assert.Equal(GameManager.GameState.Paused, Manager.State);
        Do("click RestartButton");
        Meter.ApplyHazardDamage(150f);
        Assert.Equal(2, depleted);
        Assert.Equal(GameManager.GameState.Lost, Manager.State);
    }

    [Fact]
    public void GustBurnsFasterOnlyOnAnUnshelteredPlayer()
    {
        StartRound();
        ParkPickups();
        WaitUntil(() => Wind.IsWindActive, 22f);
        float open = Burn(0.2f);
        Do("hold space");
        float protecting = Burn(0.3f);
        Do("release");
        Teleport("Player", -3f, -2.5f);
        float covered = Burn(0.3f);
        Teleport("Player", -1f, 3.2f);
        float beacon = Burn(0.3f);
        Assert.True(Wind.IsWindActive);
        Assert.True(open > 0.2f * (0.45f + 1.6f * 1.15f) - 0.01f, "open " + open);
        Assert.All(new[] { protecting, covered, beacon }, burnt => Assert.InRange(burnt, 0.13f, 0.14f));
    }

    // Fuel burnt in the given seconds, after a short settling (a lit beacon's reward lands in it).
    private static float Burn(float seconds)
    {
        Do("wait 0.05");
        float before = Meter.Current;
        Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
        return before - Meter.Current;
    }
}
