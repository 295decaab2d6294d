/*
 * Checks round rules that keep state changes in order: starting, pausing, restarting and ending
 * take effect only in the right state. RulesScene gives the rule tests a lookup for the living
 * sparks group and a way to park the random fuel pickups out of reach. RoundRules mixes host
 * commands with direct calls to GameManager, FlameMeter and button handlers, so a call made in the
 * wrong state can be shown to change nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Shared by the rule tests: the scene's scripts and a few host-like steps.
public abstract class RulesScene : SceneTest
{
    /// <summary>
    /// Null while no sparks group exists. Unity's == also treats a destroyed group as null.
    /// </summary>
    protected static LivingSparksPickup Sparks => UnityEngine.Object.FindFirstObjectByType<LivingSparksPickup>();

    // Pickups are placed at random each round; parked out of reach so that none is touched by chance.
    protected static void ParkPickups()
    {
        for (int i = 1; i <= 6; i++)
        {
            // Moves the six pickups to (23,20) … (38,20), 3 apart.
            Teleport("FuelPickup" + i, 20f + 3f * i, 20f);
        }
    }
}

public class RoundRules : RulesScene
{
    [Fact]
    public void StartGameIsIgnoredWhileARoundRuns()
    {
        StartRound();
        Do("wait 2");
        Vector3 pickup = Object("FuelPickup4").transform.position;
        float fuel = Meter.Current;
        // StartGame during a round leaves the pickups, fuel and clock alone. Two seconds in, 180 −
        // 2 = 178 s remain, inside 177–178.5.
        Manager.StartGame();
        Assert.Equal(pickup, Object("FuelPickup4").transform.position);
        Assert.Equal(fuel, Meter.Current);
        Assert.InRange(Manager.RemainingTime, 177f, 178.5f);
    }

    [Fact]
    public void ARestartedRoundPlacesThePickupsAwayFromThePlayer()
    {
        StartRound();
        // Eight restarts, each made with the player at (6, 0), give the random placement several
        // chances. Every pickup must still be at least 2.4 from where the player stands after the
        // restart.
        for (int round = 1; round <= 8; round++)
        {
            Teleport("Player", 6f, 0f);
            Do("press escape", "click RestartButton");
            Vector2 player = Object("Player").transform.position;
            for (int i = 1; i <= 6; i++)
            {
                float distance = Vector2.Distance(player, Object("FuelPickup" + i).transform.position);
                Assert.True(distance >= 2.4f, $"round {round}: FuelPickup{i} {distance:0.00} from the player");
            }
        }
    }

    [Fact]
    public void EscapePausesNeitherTheMenuNorAFinishedRound()
    {
        // Escape in the main menu does nothing.
        Do("press escape");
        Assert.Equal(GameManager.GameState.MainMenu, Manager.State);
        StartRound();
        // ResumeGame while not paused leaves the state at Playing.
        Manager.ResumeGame();
        Assert.Equal(GameManager.GameState.Playing, Manager.State);
        // 150 damage exceeds the 100 maximum, so the round is lost. Escape then neither pauses the
        // game, changes the time scale nor activates the panel.
        Meter.ApplyHazardDamage(150f);
        Do("press escape");
        Assert.Equal(GameManager.GameState.Lost, Manager.State);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Object("PausePanel").activeSelf);
    }

    [Fact]
    public void RetryAfterDefeatResetsTimerFuelPickupsAndSparks()
    {
        StartRound();
        ParkPickups();
        Do("hold space");
        WaitUntil(() => Sparks != null, 36f);
        Teleport("FuelPickup2", -5.5f, 0f);
        Do("wait 0.1");
        Assert.False(Get<FuelPickup>("FuelPickup2").IsAvailable);
        Meter.ApplyHazardDamage(150f);
        Do("wait 0.1");
        // The sparks group is removed together with the lost round.
        Assert.True(Sparks == null);
        Do("release", "wait 0.3", "press space", "click RetryButton");
        Assert.Equal(GameManager.GameState.Playing, Manager.State);
        Assert.Equal("03:00", Get<Text>("Timer").text);
        // Retry restores the full timer, fuel of 100 to one decimal place, and the taken pickup.
        Assert.Equal(100f, Meter.Current, 1);
        Assert.True(Get<FuelPickup>("FuelPickup2").IsAvailable);
    }

    [Fact]
    public void AWonRoundIgnoresALaterDepletion()
    {
        // ElapsedTime is 0 before any round.
        Assert.Equal(0f, Manager.ElapsedTime);
        StartRound();
        // Sheltered in a cover zone, so that the flame outlasts the round.
        Teleport("Player", -3f, 2.5f);
        // Waits up to 181 s for the 180 s round to end.
        WaitUntil(() => Manager.State != GameManager.GameState.Playing, 181f);
        Meter.ApplyHazardDamage(150f);
        Do("wait 0.5");
        Assert.Equal(GameManager.GameState.Won, Manager.State);
        // After the win, the clock stops at exactly 180 and later depletion does not change the
        // state.
        Assert.Equal(180f, Manager.ElapsedTime);
    }

    [Fact]
    public void PauseRestartAndMenuButtonsActOnlyWhilePaused()
    {
        StartRound();
        Do("wait 2");
        // Invoking onClick directly skips the pause menu. While the round is Playing, both
        // handlers leave the state and the clock unchanged.
        Get<Button>("RestartButton").onClick.Invoke();
        Get<Button>("PauseMenuButton").onClick.Invoke();
        Assert.Equal(GameManager.GameState.Playing, Manager.State);
        Assert.InRange(Manager.RemainingTime, 177f, 178.5f);
    }
}
