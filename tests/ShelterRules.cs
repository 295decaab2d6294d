/*
 * Checks cover and beacon zones by teleporting the player and reading its zone flags, the beacon's
 * Lit child and the flame meter.
 */
using UnityEngine;
using Xunit;

public class ShelterRules : RulesScene
{
    [Fact]
    public void CoverSheltersOnlyWhileThePlayerIsInside()
    {
        StartRound();
        ParkPickups();
        Teleport("Player", -3f, -2.5f);
        Do("wait 0.1");
        Assert.True(Player.IsInCover && Player.IsWindSheltered);
        Teleport("Player", -5.5f, 0f);
        Do("wait 0.1");
        Assert.False(Player.IsInCover || Player.IsWindSheltered);
    }

    [Fact]
    public void BeaconStaysDarkOutsideARoundAndGoesOutForTheNext()
    {
        GameObject lit = Object("Beacon1/Lit");
        Teleport("Player", -1f, 3.2f);
        Do("wait 0.2");
        // Before any round the beacon neither lights nor counts as a safe zone.
        Assert.False(lit.activeSelf || Player.IsInBeaconSafeZone);
        StartRound();
        ParkPickups();
        Teleport("Player", -1f, 3.2f);
        Do("wait 0.1");
        Assert.True(lit.activeSelf && Player.IsInBeaconSafeZone);
        Do("press escape", "click RestartButton");
        // Restarting from the pause menu darkens it again and clears the zone flag.
        Assert.False(lit.activeSelf || Player.IsInBeaconSafeZone);
        ParkPickups();
        Meter.ApplyHazardDamage(40f);
        float before = Meter.Current;
        Teleport("Player", -1f, 3.2f);
        Do("wait 0.1");
        Assert.True(lit.activeSelf);
        // Entering relights it in the new round and adds about 18 to the meter after 40 damage.
        Assert.InRange(Meter.Current - before, 17.9f, 18f);
    }
}
