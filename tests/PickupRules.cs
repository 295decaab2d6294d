/*
 * Checks two pickup rules on the shared rule scene. A fuel pickup does nothing to a player outside
 * a round, and living sparks stay in place while the meter is full and are then taken once it has
 * room.
 */
using Xunit;

public class PickupRules : RulesScene
{
    [Fact]
    public void FuelPickupIgnoresThePlayerWhileNoRoundMakesItActive()
    {
        var pickup = Get<FuelPickup>("FuelPickup3");
        int collected = 0;
        pickup.FuelCollected += () => collected++;
        // (-5.5, 0) is where the player stands. In the menu the pickup stays available and
        // FuelCollected never fires.
        Teleport("FuelPickup3", -5.5f, 0f);
        Do("wait 0.2");
        Assert.True(pickup.IsAvailable);
        Assert.Equal(0, collected);
    }

    [Fact]
    public void LivingSparksStayAtAFullMeterAndAreTakenOnce()
    {
        StartRound();
        ParkPickups();
        Do("hold space");
        WaitUntil(() => Sparks != null, 36f);
        LivingSparksPickup sparks = Sparks;
        // The two pickups come first in the physics step and fill the meter before the sparks are touched.
        Teleport("FuelPickup1", -5.5f, 0f);
        Teleport("FuelPickup2", -5.5f, 0f);
        Teleport("LivingSparks_Group", -5.5f, 0f);
        Do("wait 0.02");
        // With the meter full, the sparks stay untaken.
        Assert.True(sparks != null);
        Assert.True(Meter.Current > 99.9f);
        Meter.ApplyHazardDamage(30f);
        float before = Meter.Current;
        Do("wait 0.1");
        // Unity's overloaded == reports a destroyed object as null, so this shows the group was
        // taken and removed once damage made room. Taking it adds 10.
        Assert.True(sparks == null);
        Assert.InRange(Meter.Current - before, 9.9f, 10f);
    }
}
