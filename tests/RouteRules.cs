/*
 * Checks the route's fork and exit by teleporting the player in the Main scene and reading the
 * shown screen and the flame meter.
 */
using Xunit;

public class RouteRules : RulesScene
{
    [Theory]
    [InlineData(0.5f, "КОРОТКИЙ ПУТЬ ↑")]
    [InlineData(0f, "БЕЗОПАСНЫЙ ПУТЬ ↓")]
    public void PastTheLockLineTheSideOfTheMiddleChoosesTheLane(float y, string lane)
    {
        StartRound();
        ParkPickups();
        Teleport("Player", 2f, y);
        Do("wait 0.1");
        // At x 3.4 the fork is shown but no lane yet; crossing to 3.6 fixes the lane by y, where
        // 0.5 gives the short one and 0 the safe one.
        Teleport("Player", 3.4f, y);
        Do("wait 0.1");
        Assert.Contains("РАЗВИЛКА", Show());
        Teleport("Player", 3.6f, y);
        Do("wait 0.1");
        Assert.Contains(lane, Show());
    }

    [Fact]
    public void ExitNeedsItsLaneAndRewardsOnlyOnce()
    {
        StartRound();
        ParkPickups();
        Teleport("Player", 2f, 2f);
        Do("wait 0.1");
        Teleport("Player", 6.6f, 1.9f);
        Do("wait 0.1");
        Assert.DoesNotContain("МАРШРУТ ПРОЙДЕН", Show());
        Meter.ApplyHazardDamage(30f);
        float before = Meter.Current;
        Teleport("Player", 6.6f, 2.1f);
        Do("wait 0.1");
        // Only the exit at y 2.1 counts: after 30 damage it adds about 14 to the meter, where the
        // exit at y 1.9 completed nothing.
        Assert.InRange(Meter.Current - before, 13.9f, 14f);
        Do("wait 3.8");
        Assert.Contains("МАРШРУТ ПРОЙДЕН!", Show());
        Do("wait 0.3");
        Assert.DoesNotContain("МАРШРУТ", Show());
        before = Meter.Current;
        Teleport("Player", 2f, 2f);
        Do("wait 0.1");
        Teleport("Player", 6.6f, 2.1f);
        Do("wait 0.1");
        // A second run of the route gives no reward: the meter only falls and no route message is
        // shown.
        Assert.True(Meter.Current < before);
        Assert.DoesNotContain("МАРШРУТ", Show());
    }
}
