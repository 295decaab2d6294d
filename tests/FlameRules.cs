/*
 * Plays the scene to check flame-meter rules: refuels at a full meter, the growth stages after
 * each refuel and their reset on restart, and whether meter depletion ends a round when paused or
 * running.
 */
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
        // Only pickups 2 and 3 are watched, since they are the ones that find the meter full.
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

        // Across six refuels, the stage changes after the third and after the sixth.
        Assert.Equal(new[] { Stage.Ember, Stage.Ember, Stage.SteadySpark, Stage.SteadySpark, Stage.SteadySpark, Stage.LastFlame }, stages);
        // A restart from the pause menu must bring back 100 fuel and the first stage.
        Do("press escape", "click PauseMenuButton");
        Assert.Equal(Stage.Ember, Meter.CurrentGrowthStage);
        Assert.Equal(100f, Meter.Current);
    }

    [Fact]
    public void APausedRoundIgnoresADepletionAndARunningOneIsLostOnIt()
    {
        StartRound();
        Do("press escape");
        Meter.ApplyHazardDamage(150f);
        Assert.Equal(GameManager.GameState.Paused, Manager.State);
        // The same 150 damage that was ignored while paused must lose the round once it runs
        // again.
        Do("click RestartButton");
        Meter.ApplyHazardDamage(150f);
        Assert.Equal(GameManager.GameState.Lost, Manager.State);
    }
}
