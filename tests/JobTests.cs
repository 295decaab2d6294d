/*
 * Drives the game end to end through the host's Main scene. Each xUnit test feeds command strings
 * such as "hold d", "wait 1" or "click PlayButton" to Do, then checks scene objects, HUD texts,
 * one-shot sounds and the manager, meter and wind state. Small helpers read the player position,
 * the last sound, the warning banner and UI alphas. ClearPickups and AwaitCalm move the random
 * pickups and the wind's sounds out of a check's way. Most tests begin with StartRound, and their
 * time windows follow the round clock, so the waits must stay in the order shown.
 * FirstStartJobTests runs the same scene with prologueSeen false to cover the prologue and the
 * pref it writes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// One test per job of the game, each through the host's Main scene and its commands.
public class JobTests : SceneTest
{
    /// <summary>
    /// The player position as a 2D point. Tests compare it before and after timed key holds; for
    /// example, one second of "right" should add about 5 to x.
    /// </summary>
    private static Vector2 At => Object("Player").transform.position;
    /// <summary>
    /// Name of the clip last played as a one-shot. Any later sound replaces it, which is why
    /// AwaitCalm keeps the wind's warning and gust sounds away from these checks.
    /// </summary>
    private static string LastSound => Effects.LastOneShot.name;
    /// <summary>
    /// Empty while HUD/WindWarning is inactive. Contains checks therefore fail and DoesNotContain
    /// checks pass whenever the banner is hidden, whatever text it still holds.
    /// </summary>
    private static string Warning => Shown("HUD/WindWarning") ? Get<Text>("WindWarning/Text").text : "";

    private static string Label(string name) => Get<Text>(name).text;

    /// <summary>
    /// activeInHierarchy is false if the object or any of its parents is inactive, so a child of a
    /// hidden panel counts as not shown.
    /// </summary>
    private static bool Shown(string name) => Object(name).activeInHierarchy;

    private static float Alpha(string name) => Get<Graphic>(name).color.a;

    // The fuel pickups are placed at random each round; they are moved off the field where they could be touched.
    private static void ClearPickups()
    {
        // Moves the six pickups to (43,40), (46,40) … (58,40): 3 units apart and outside the ±7.2
        // by ±3.6 area their random placement keeps to.
        for (int i = 1; i <= 6; i++)
        {
            Teleport("FuelPickup" + i, 40f + 3f * i, 40f);
        }
    }

    // Waits, where needed, until the wind keeps quiet for the next seconds, so that its sounds cover no other.
    private static void AwaitCalm(float seconds)
    {
        // _timeRemaining is private and is read by reflection. If a warning or gust is under way,
        // or the next one is due within the given seconds, the test waits for the next gust to
        // start (up to 25 s) and then to end (up to 3.2 s). That leaves a fresh quiet spell.
        if (Wind.IsWarning || Wind.IsWindActive || Field<float>(Wind, "_timeRemaining") < seconds)
        {
            WaitUntil(() => Wind.IsWindActive, 25f);
            WaitUntil(() => !Wind.IsWindActive, 3.2f);
        }
    }

    /// <summary>
    /// Searches only the root objects of the active scene. The result is false once the living
    /// sparks group has been removed.
    /// </summary>
    private static bool RootExists(string name) =>
        SceneManager.GetActiveScene().GetRootGameObjects().Any(root => root.name == name);

    [Fact]
    public void MainMenuShowsItsButtonsAnimatesTheFireAndOpensSettings()
    {
        // Show returns a text dump of the hierarchy, one entry per object as "path: components",
        // with alpha written as a=0.00. At this point the main menu is up and the HUD content is
        // absent.
        string screen = Show();
        Assert.Contains("Panel/PlayButton: Image a=0.90, Button", screen);
        Assert.Contains("Panel/SettingsButton", screen);
        Assert.Contains("Panel/ExitButton", screen);
        Assert.DoesNotContain("HUD/Content", screen);
        Assert.Equal("03:00", Label("Timer"));
        string[] fire = { "FloatingLight1", "RisingSpark1", "BrightEmber2", "HearthGlow" };
        // Snapshot of each fire element's anchored position, scale and alpha. After 0.5 s every
        // element must differ from its snapshot in at least one of the three; Item1 is now and
        // Item2 is before.
        Func<string, (Vector2, Vector3, float)> look = name => (Get<RectTransform>(name).anchoredPosition, Get<RectTransform>(name).localScale, Alpha(name));
        var before = fire.Select(look).ToArray();
        Do("wait 0.5");
        Assert.All(fire.Select((name, i) => (look(name), before[i])), pair => Assert.NotEqual(pair.Item2, pair.Item1));
        Do("click SettingsButton");
        Assert.True(Shown("MainMenu/Settings") && !Shown("MainMenu/Panel"));
        Do("click SettingsBackButton");
        Assert.True(!Shown("MainMenu/Settings") && Shown("MainMenu/Panel"));
        // 0.1 s after the click the Play button has risen above y 80.5 and shows its glow, its
        // flash and at least one of its three sparks.
        Do("click PlayButton", "wait 0.1");
        Assert.True(Get<RectTransform>("PlayButton").anchoredPosition.y > 80.5f);
        Assert.True(Alpha("PlayButton/Glow") > 0.1f && Alpha("PlayButton/Flash") > 0.1f);
        Assert.Contains(new[] { 1, 2, 3 }, i => Alpha("PlayButton/Spark" + i) > 0.1f);
        // A button with a glow and no flash image: once the click's flash is over and the pointer has left, the glow fades.
        typeof(MenuButtonFireAnimation).GetField("flashImage", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Get<MenuButtonFireAnimation>("PlayButton"), null);
        Do("click", "wait 0.45");
        Assert.True(Alpha("PlayButton/Glow") < 0.2f);
    }

    [Fact]
    public void PlayConfirmsFlashesAndStartsATimedRoundWithPickupsSpread()
    {
        // Authored positions are read before Play, so the spread applied at round start can be
        // told apart from them.
        Vector2[] authored = Enumerable.Range(1, 6).Select(i => (Vector2)Object("FuelPickup" + i).transform.position).ToArray();
        Do("click PlayButton");
        // The confirm sound plays at once, but the state stays MainMenu while the transition flash
        // runs. By 0.9 s after the click the round is Playing.
        Assert.Equal("SFX_UI_Confirm", LastSound);
        Do("wait 0.3");
        Assert.True(Get<Image>("TransitionFlash").enabled && Alpha("TransitionFlash") > 0.05f);
        Assert.Equal(GameManager.GameState.MainMenu, Manager.State);
        Do("wait 0.6");
        Assert.Equal(GameManager.GameState.Playing, Manager.State);
        Assert.True(Shown("HUD/Content") && !Shown("MainMenu/Panel"));
        Assert.Equal("03:00", Label("Timer"));
        Do("wait 2");
        // Two seconds of play take the timer from 03:00 to 02:58.
        Assert.Equal("02:58", Label("Timer"));
        Assert.True(Meter.Current < 100f);
        Assert.Contains("ВЫБЕРИ МАРШРУТ", Warning);
        Vector2[] placed = Enumerable.Range(1, 6).Select(i => (Vector2)Object("FuelPickup" + i).transform.position).ToArray();
        Assert.NotEqual(authored, placed);
        // Each placed pickup must be at least 2.4 from the player's start (-5.5, 0) and lie inside
        // |x| ≤ 7.2 and |y| ≤ 3.6.
        Assert.All(placed, p => Assert.True(Vector2.Distance(p, new Vector2(-5.5f, 0f)) >= 2.4f && Mathf.Abs(p.x) <= 7.2f && Mathf.Abs(p.y) <= 3.6f));
        // SelectMany with Skip(i + 1) yields each unordered pair once, which gives 15 gaps for 6
        // pickups. Every gap must be at least 2.1.
        Assert.All(placed.SelectMany((p, i) => placed.Skip(i + 1), Vector2.Distance), gap => Assert.True(gap >= 2.1f));
    }

    [Fact]
    public void KeysMoveThePlayerAtFullSpeedAndSpaceProtectsAtReducedSpeed()
    {
        StartRound();
        Vector2 start = At;
        Do("hold right", "wait 1", "release");
        // One second at full speed raises x by about 5. The range 4.95–5.25 allows for frame
        // timing.
        Assert.InRange(At.x - start.x, 4.95f, 5.25f);
        start = At;
        Do("hold w a", "wait 1", "release");
        Assert.InRange(Vector2.Distance(start, At), 4.95f, 5.25f);
        // Up and left together still cover about 5, while y gains about 3.6. Diagonal input is
        // therefore normalised: 5 / √2 ≈ 3.54.
        Assert.InRange(At.y - start.y, 3.5f, 3.7f);
        Do("hold space", "wait 0.05");
        // Within 0.05 s of holding space, the protection visual shows, the player counts as
        // wind-sheltered and the protection-on sound plays.
        Assert.True(Shown("ProtectionVisual") && Player.IsWindSheltered);
        Assert.Equal("SFX_Protection_On", LastSound);
        start = At;
        Do("hold d", "wait 1", "release d");
        // While protecting, one second of moving right gains only 2.2–2.36, under half of full
        // speed.
        Assert.InRange(At.x - start.x, 2.2f, 2.36f);
        Do("release space", "wait 0.05");
        Assert.False(Shown("ProtectionVisual") || Player.IsProtecting);
        Assert.Equal("SFX_Protection_Off", LastSound);
    }

    [Fact]
    public void FlameBurnsDownOnTheHudAndFasterInAnUnshelteredGust()
    {
        StartRound();
        Color full = Get<Image>("FlameSlider/Fill").color;
        Do("wait 10");
        // Calm burning of 0.45 a second leaves 100 − 4.5 = 95.5 after 10 s, a slider value of
        // 0.955, inside 0.94–0.97.
        Assert.InRange(Get<Slider>("FlameSlider").value, 0.94f, 0.97f);
        // The HUD shows fuel rounded up; for example, 95.5 reads "96 / 100".
        Assert.Equal(Mathf.CeilToInt(Meter.Current) + " / 100", Label("FlameValue"));
        // The fill colour loses green as fuel falls.
        Assert.True(Get<Image>("FlameSlider/Fill").color.g < full.g);
        WaitUntil(() => Wind.IsWindActive, 15f);
        float before = Meter.Current;
        Do("wait 0.25");
        // Calm burning takes 0.45 a second; a gust adds 1.6 times its strength (at least 1.15).
        Assert.True(before - Meter.Current > 0.45f * 0.25f * 3f);
        // The slider tracks Current / Maximum to three decimal places.
        Assert.Equal(Meter.Current / 100f, Get<Slider>("FlameSlider").value, 3);
    }

    [Fact]
    public void GreyWindWarnsThenGustsAndPushesTheUnshelteredPlayer()
    {
        StartRound();
        WaitUntil(() => Wind.IsWarning, 19.5f);
        // The first warning comes between 10.9 and 19.1 s into the round, and the banner carries
        // the wind's direction arrow.
        Assert.InRange(Manager.ElapsedTime, 10.9f, 19.1f);
        Assert.Contains("ВЕТЕР ПОДНИМАЕТСЯ " + Wind.DirectionArrow, Warning);
        Assert.Equal("SFX_Grey_Wind_Warning", LastSound);
        WaitUntil(() => Wind.IsWindActive, 2.3f);
        Assert.Contains("ПОРЫВ", Warning);
        Assert.Equal("SFX_Grey_Wind_Gust", LastSound);
        float gustStart = Manager.ElapsedTime;
        Vector2 start = At;
        Do("wait 0.25");
        Vector2 push = At - start;
        // The displacement projected onto WindDirection must exceed 0.5 within 0.25 s, so an
        // unsheltered player is pushed downwind.
        Assert.True(push.x * Wind.WindDirection.x + push.y * Wind.WindDirection.y > 0.5f);
        WaitUntil(() => !Wind.IsWindActive, 3.2f);
        // A gust lasts between 1.7 and 3.1 s.
        Assert.InRange(Manager.ElapsedTime - gustStart, 1.7f, 3.1f);
        Assert.DoesNotContain("ПОРЫВ", Warning);
        Do("wait 5.8");
        // 5.8 s after the gust ends, neither a new warning nor a new gust has begun.
        Assert.False(Wind.IsWarning || Wind.IsWindActive);
    }

    [Fact]
    public void CoverZoneStopsTheGustPushAndItsBurning()
    {
        StartRound();
        // Half a second up and then half a second right bring the player from the start into a
        // cover zone.
        Do("hold w", "wait 0.5", "release", "hold d", "wait 0.5", "release");
        Assert.True(Player.IsInCover);
        WaitUntil(() => Wind.IsWindActive, 22f);
        Vector2 start = At;
        float before = Meter.Current;
        Do("wait 0.5");
        Assert.True(Vector2.Distance(start, At) < 0.01f);
        // In cover, the gust moves the player less than 0.01. Half a second burns 0.2–0.25, which
        // matches the calm 0.45 × 0.5 = 0.225 with no gust share.
        Assert.InRange(before - Meter.Current, 0.2f, 0.25f);
    }

    [Fact]
    public void BeaconLightsOnceARoundGivesFuelAndShelters()
    {
        StartRound();
        ClearPickups();
        Do("hold w d", "wait 0.85", "release", "hold d");
        // Holding right after the diagonal walk reaches Beacon1, which shows its Lit child within
        // a second.
        WaitUntil(() => Shown("Beacon1/Lit"), 1f);
        Do("release");
        Assert.True(Player.IsInBeaconSafeZone && Player.IsWindSheltered);
        Assert.Equal("SFX_Beacon_Lit", LastSound);
        // Without the beacon's 18 the flame would be near 99.3 by now; with it, it is full.
        Assert.InRange(Meter.Current, Meter.Maximum - 0.1f, Meter.Maximum);
        int sounds = Effects.OneShotCount;
        float lit = Meter.Current;
        // Walking away for a second and back leaves and re-enters the safe zone. The one-shot
        // count is unchanged, so the beacon does not light a second time.
        Do("hold s", "wait 1", "release");
        Assert.False(Player.IsInBeaconSafeZone);
        Do("hold w", "wait 1", "release");
        Assert.True(Player.IsInBeaconSafeZone);
        Assert.Equal(sounds, Effects.OneShotCount);
        // The flame ends more than 0.5 below its level at lighting, so re-entering gives no second
        // fuel share.
        Assert.True(Meter.Current < lit - 0.5f);
    }

    [Fact]
    public void FuelPickupAddsFuelFlashesAndHidesUntilItReturns()
    {
        StartRound();
        // Pickups lie at random; each is brought to the player.
        Teleport("FuelPickup3", At.x, At.y);
        Do("wait 0.1");
        // This early in the round little fuel has burned, so the pickup fills the meter to its
        // maximum.
        Assert.InRange(Meter.Current, Meter.Maximum - 0.1f, Meter.Maximum);
        Assert.Equal("SFX_Fuel_Pickup", LastSound);
        // The flame flares on pickup: its light goes above 1.1 and it shows at least 9 particles.
        Assert.True(Get<Light2D>("Player/Flame").intensity > 1.1f);
        Assert.True(Get<ParticleSystem>("Player/Flame").particleCount >= 9);
        // A collected pickup no longer appears in Show's dump.
        Assert.DoesNotContain("FuelPickup3:", Show());
        ClearPickups();
        // Forty sheltered seconds leave room below the maximum, so the next pickup's full 14 can
        // be measured.
        Do("hold space", "wait 40");
        float before = Meter.Current;
        Teleport("FuelPickup2", At.x, At.y);
        Do("wait 0.1");
        Assert.InRange(Meter.Current - before, 13.9f, 14f);
        Assert.DoesNotContain("FuelPickup2:", Show());
        // The player walks off first so the pickup is not taken again the moment it returns. It is
        // still hidden 31.6 s after being taken and back 0.5 s later.
        Do("hold d", "wait 1", "release d", "wait 30.5");
        Assert.DoesNotContain("FuelPickup2:", Show());
        Do("wait 0.5");
        Assert.Contains("FuelPickup2:", Show());
    }

    [Fact]
    public void LivingSparksAreAnnouncedAppearNearThePlayerGiveFuelOrFadeAway()
    {
        StartRound();
        Do("hold space");
        // Space is held so the flame lasts. The sparks are announced between 22.9 and 33.1 s into
        // the round, and the group appears at the scene root within 2.1 s of the announcement.
        WaitUntil(() => Warning.Contains("ВПЕРЕДИ: ЖИВЫЕ ИСКРЫ"), 35f);
        Assert.InRange(Manager.ElapsedTime, 22.9f, 33.1f);
        WaitUntil(() => RootExists("LivingSparks_Group"), 2.1f);
        float spawned = Manager.ElapsedTime;
        Vector2 group = Object("LivingSparks_Group").transform.position;
        Assert.Equal(5, Object("LivingSparks_Group").transform.childCount);
        // The group spawns 1.55–2.8 from the player and stays inside |x| ≤ 6.07 and |y| ≤ 2.76.
        Assert.InRange(Vector2.Distance(group, At), 1.55f, 2.8f);
        Assert.True(Mathf.Abs(group.x) <= 6.07f && Mathf.Abs(group.y) <= 2.76f);
        Assert.Contains("ЖИВЫЕ ИСКРЫ ПОЯВИЛИСЬ", Warning);
        // The last-sound check below must see the sparks' own sound, so no warning or gust may
        // fall within the next second.
        AwaitCalm(1f);
        float before = Meter.Current;
        // Walks 0.4 s toward the group along x only. "release d a" lifts both keys while space
        // stays held.
        Do(group.x > At.x ? "hold d" : "hold a", "wait 0.4", "release d a");
        // Taking the sparks adds 10 fuel.
        Assert.InRange(Meter.Current - before, 9.7f, 10f);
        Assert.Contains("+10 ТОПЛИВА", Warning);
        Assert.Equal("SFX_Living_Sparks_Collected", LastSound);
        Assert.False(RootExists("LivingSparks_Group"));
        WaitUntil(() => RootExists("LivingSparks_Group"), 46f);
        // The next group appears 34.9–45.1 s after the first.
        Assert.InRange(Manager.ElapsedTime - spawned, 34.9f, 45.1f);
        Do("wait 11.8");
        Assert.True(RootExists("LivingSparks_Group"));
        // An untouched group lasts about 12 s: it is still present after 11.8 s and gone 0.3 s
        // later.
        Do("wait 0.3");
        Assert.False(RootExists("LivingSparks_Group"));
    }

    [Theory]
    [InlineData("w", 6.7f, 14)]
    [InlineData("s", 7.85f, 8)]
    public void RouteChoiceAtTheForkLeadsToALaneWhoseExitGivesFuel(string key, float exitX, int reward)
    {
        StartRound();
        ClearPickups();
        // The walk starts after the first living sparks are gone (35 + 12 s at most) and before the next (60 s).
        Do("hold space", "wait 47.5", "hold d");
        // At x 1.5 the player reaches the fork, where the banner asks for a route.
        WaitUntil(() => At.x >= 1.5f, 6f);
        Assert.Contains("РАЗВИЛКА", Warning);
        Assert.Contains("Выберите маршрут", Warning);
        Do("release d", "hold " + key);
        // Moving 1.5 off the middle in y enters a lane, and the banner names it.
        WaitUntil(() => Mathf.Abs(At.y) >= 1.5f, 1f);
        Assert.Contains(key == "w" ? "КОРОТКИЙ ПУТЬ" : "БЕЗОПАСНЫЙ ПУТЬ", Warning);
        Do("release " + key, "hold d");
        WaitUntil(() => At.x >= exitX, 4f);
        float before = Meter.Current;
        Do("release d", "hold " + key);
        WaitUntil(() => Warning.Contains("МАРШРУТ ПРОЙДЕН"), 1f);
        Do("release");
        Assert.Contains("+" + reward + " ОГНЯ", Warning);
        // The reward lands within 0.5 of its amount, which allows for the burn during the wait.
        Assert.InRange(Meter.Current - before, reward - 0.5f, reward);
        Do("wait 3.8");
        Assert.Contains("МАРШРУТ ПРОЙДЕН", Warning);
        Do("wait 0.3");
        // The completion message lasts about 4 s: it is still shown after 3.8 s and gone 0.3 s
        // later.
        Assert.DoesNotContain("МАРШРУТ ПРОЙДЕН", Warning);
    }

    [Fact]
    public void PulseHazardCyclesItsColoursInARoundAndBurnsTheFlameWhenActive()
    {
        // These are read before the round starts; the same components are sampled throughout.
        var hazard = Get<PulseHazard>("PulseHazard1");
        var sprite = Get<SpriteRenderer>("PulseHazard1");
        StartRound();
        ClearPickups();
        var colours = new System.Collections.Generic.HashSet<Color>();
        // Thirty-six samples over 3.6 s must find exactly three distinct sprite colours.
        for (int i = 0; i < 36; i++)
        {
            Do("wait 0.1");
            colours.Add(sprite.color);
        }

        Assert.Equal(3, colours.Count);
        // Pickups lie at random on the way; the player is set right below the hazard, touching it.
        Teleport("Player", 4.2f, 1.8f);
        WaitUntil(() => hazard.IsActive, 3.7f);
        float before = Meter.Current;
        Do("wait 1");
        // One active second burns 13.5–15.5 fuel.
        Assert.InRange(before - Meter.Current, 13.5f, 15.5f);
        WaitUntil(() => !hazard.IsActive, 0.5f);
        before = Meter.Current;
        Do("wait 1");
        // One inactive second burns under 0.5, close to the calm 0.45 alone.
        Assert.True(before - Meter.Current < 0.5f);
    }

    [Fact]
    public void MemoryFragmentsShowAToastCountInTheJournalAndStayFound()
    {
        StartRound();
        ClearPickups();
        // This path from the start reaches the memory fragment. Within 0.4 s the toast is fully
        // visible, the dim sits at 0.17–0.19, the count reads 1/3 and the fragment's marker is
        // hidden.
        Do("hold s", "wait 0.6", "release", "hold a", "wait 0.2", "release", "wait 0.4");
        Assert.Equal(1f, Get<CanvasGroup>("Memory/Toast").alpha);
        Assert.Equal(("✧", "Голос маяка"), (Label("Toast/Symbol"), Label("Toast/Title")));
        Assert.StartsWith("Свет маяка", Label("Toast/Body"));
        Assert.InRange(Alpha("Memory/Dim"), 0.17f, 0.19f);
        Assert.Equal("✦ ПАМЯТЬ  1/3", Label("MemoryProgress"));
        Assert.False(Shown("MemoryFragment/Marker"));
        Do("wait 2.6");
        // 2.6 s later both the toast and the dim are back at 0.
        Assert.Equal(0f, Get<CanvasGroup>("Memory/Toast").alpha);
        Assert.Equal(0f, Alpha("Memory/Dim"));
        // Taking FuelPickup1 also records a memory. The journal lists "Первый костёр", and after
        // the restart the count is 2/3 while that pickup's marker stays hidden.
        Teleport("FuelPickup1", At.x, At.y);
        Do("wait 0.1", "click JournalButton");
        Assert.True(Shown("Memory/Journal"));
        string journal = Label("Journal/Content");
        Assert.Contains("Первый костёр", journal);
        Assert.Contains("Голос маяка", journal);
        // The memory not yet found is listed as ???.
        Assert.Contains("???", journal);
        Do("click JournalCloseButton");
        Assert.False(Shown("Memory/Journal"));
        // Found memories outlast Restart. Walking the same path again finds the fragment without a
        // toast.
        Restart();
        StartRound();
        Do("hold s", "wait 0.6", "release", "hold a", "wait 0.2", "release", "wait 0.4");
        Assert.Equal("✦ ПАМЯТЬ  2/3", Label("MemoryProgress"));
        Assert.Equal(0f, Get<CanvasGroup>("Memory/Toast").alpha);
        Assert.False(Shown("FuelPickup1/Marker") || Shown("MemoryFragment/Marker"));
    }

    [Fact]
    public void EscapePausesTheRoundAndThePauseMenuResumesRestartsOrLeaves()
    {
        StartRound();
        Do("hold d", "wait 1", "release", "press escape");
        // Pausing sets the time scale to 0. The timer text is kept so the test can check it stands
        // still.
        Assert.Equal((GameManager.GameState.Paused, 0f), (Manager.State, Time.timeScale));
        Assert.True(Shown("PausePanel"));
        string timer = Label("Timer");
        Sprite ember = Get<Image>("PausePanel/Ember").sprite;
        Do("wait 0.1");
        // The ember sprite and fireflies keep animating while paused, even at time scale 0; only
        // the timer stays unchanged.
        Assert.NotEqual(ember, Get<Image>("PausePanel/Ember").sprite);
        Vector2 firefly = Get<RectTransform>("Firefly1").anchoredPosition;
        Do("wait 1");
        Assert.Equal(timer, Label("Timer"));
        Assert.NotEqual(firefly, Get<RectTransform>("Firefly1").anchoredPosition);
        Do("press escape");
        Assert.Equal(GameManager.GameState.Playing, Manager.State);
        Assert.False(Shown("PausePanel"));
        Do("press escape", "click PauseSettingsButton");
        Assert.True(Shown("PauseSettings") && !Shown("PausePanel"));
        // Escape from the pause settings returns to the pause panel rather than resuming.
        Do("press escape");
        Assert.True(Shown("PausePanel") && !Shown("PauseSettings"));
        Do("click PauseSettingsButton", "click PauseSettingsBackButton");
        Assert.True(Shown("PausePanel"));
        Do("click ResumeButton");
        Assert.Equal(GameManager.GameState.Playing, Manager.State);
        Do("press escape", "click RestartButton");
        Assert.Equal((GameManager.GameState.Playing, 1f, "03:00"), (Manager.State, Time.timeScale, Label("Timer")));
        // After a restart the round is Playing, the time scale is 1, the timer is full and the
        // player is back at (-5.5, 0).
        Assert.True(Vector2.Distance(new Vector2(-5.5f, 0f), At) < 0.01f);
        Do("press escape", "click PauseMenuButton");
        Assert.Equal(GameManager.GameState.MainMenu, Manager.State);
        Assert.True(Shown("MainMenu/Panel") && !Shown("PausePanel"));
    }

    [Fact]
    public void SavedVolumesAreInForceFromTheStartAndSlidersKeepNewOnes()
    {
        // Each appended prefs line has the form type|key|value, with f marking a float: master
        // 0.4, SFX 0.5, music 0.3. Restart reloads the scene so these values apply from the start.
        File.AppendAllText(PrefsPath, "f|LastFlame.MasterVolume|0.4\nf|LastFlame.SFXVolume|0.5\nf|LastFlame.MusicVolume|0.3\n");
        Restart();
        AudioSource music = Get<AudioSource>("AudioManager");
        AudioSource chime = Get<AudioSource>("Memory");
        // Master volume drives AudioListener.volume, music drives the AudioManager source and SFX
        // drives the Memory chime source. The tuple is ordered master, music, SFX, while the
        // labels below are ordered master, SFX, music.
        Assert.Equal((0.4f, 0.3f, 0.5f), (AudioListener.volume, music.volume, chime.volume));
        Do("click SettingsButton");
        // Sliders show the value as a percentage, so 0.4 reads "40%".
        Assert.Equal(("40%", "50%", "30%"), (Label("MasterValue"), Label("SfxValue"), Label("MusicValue")));
        Assert.Equal(0.4f, Get<Slider>("MasterSlider").value);
        Do("slide MasterSlider 0.7", "slide SfxSlider 0.9", "slide MusicSlider 0.2");
        Assert.Equal((0.7f, 0.2f, 0.9f), (AudioListener.volume, music.volume, chime.volume));
        Assert.Equal(("70%", "90%", "20%"), (Label("MasterValue"), Label("SfxValue"), Label("MusicValue")));
        Do("quit");
        // The slid values survive a quit and restart.
        Restart();
        Assert.Equal((0.7f, 0.2f, 0.9f), (AudioListener.volume, Get<AudioSource>("AudioManager").volume, Get<AudioSource>("Memory").volume));
        Do("click SettingsButton");
        Assert.Equal("70%", Label("MasterValue"));
    }

    [Fact]
    public void MusicLoopPlaysFromTheStartAndEffectsAreSynthesized()
    {
        AudioSource music = Get<AudioSource>("AudioManager");
        Assert.True(music.isPlaying && music.loop && !music.mute);
        // Clip length is samples / frequency, 32 s to two decimals; for example, 1,411,200 /
        // 44,100.
        Assert.Equal(32f, music.clip.samples / (float)music.clip.frequency, 2);
        Func<AudioClip, bool> audible = clip =>
        {
            var samples = new float[clip.samples];
            clip.GetData(samples, 0);
            // A clip counts as audible if its peak absolute sample exceeds 0.02.
            return samples.Max(Math.Abs) > 0.02f;
        };
        Assert.True(audible(music.clip));
        var heard = new System.Collections.Generic.List<AudioClip>();
        // Records the last one-shot after each trigger, so the order of sounds can be checked.
        Action listen = () => heard.Add(Effects.LastOneShot);
        Do("click PlayButton");
        listen();
        Do("wait 1", "hold space", "wait 0.1");
        listen();
        Do("release", "wait 0.1");
        listen();
        WaitUntil(() => Wind.IsWarning, 19.5f);
        listen();
        WaitUntil(() => Wind.IsWindActive, 2.3f);
        listen();
        Assert.Equal(new[] { "SFX_UI_Confirm", "SFX_Protection_On", "SFX_Protection_Off", "SFX_Grey_Wind_Warning", "SFX_Grey_Wind_Gust" },
            heard.Select(clip => clip.name));
        Assert.All(heard, clip => Assert.True(audible(clip), clip.name));
        // Exactly five one-shots play over this stretch, with no extra sound.
        Assert.Equal(5, Effects.OneShotCount);
        Assert.True(Effects.volume > 0.5f && !Effects.mute && music.isPlaying);
    }

    [Fact]
    public void ShelteredFlameSurvivingTheTimerWinsAndPlaysTheChosenEnding()
    {
        StartRound();
        Do("hold space", "wait 179");
        Assert.Equal(GameManager.GameState.Playing, Manager.State);
        // After 179 sheltered seconds the round is still Playing. The win comes within the next
        // second, as the 180 s timer runs out.
        WaitUntil(() => Manager.State == GameManager.GameState.Won, 1f);
        Do("release");
        // The ending sequence replaces the HUD.
        Assert.True(Shown("Endings/Sequence") && !Shown("HUD/Content"));
        Do("press space", "wait 1");
        Assert.True(Get<RectTransform>("Sequence/Atmosphere/Ember").anchoredPosition.y > -150f);
        Do("wait 8");
        Assert.Equal("НАДЕЖДА ВЕРНУЛАСЬ", Label("Copy/Title"));
        Assert.True(Alpha("DistantBeacon1") > 0.5f && Shown("Endings/Sequence"));
        Do("press space");
        Assert.True(Shown("Endings/Choice") && !Shown("Endings/Sequence"));
        // The choice text begins with the survived time, the full 03:00.
        Assert.StartsWith("Ты выдержал 03:00", Label("Choice/Description"));
        Do("click RekindleButton", "wait 15");
        Assert.Equal("Разжечь мир", Label("Copy/Title"));
        Assert.StartsWith("Одна искра", Label("Copy/Body"));
        // The ending screen counts this choice and all choices made, one each after this first
        // ending.
        Assert.Contains("Разжечь мир: 1", Label("Copy/Statistics"));
        Assert.Contains("Всего завершений: 1", Label("Copy/Statistics"));
        Do("click EndingMenuButton");
        Assert.Equal(GameManager.GameState.MainMenu, Manager.State);
        Assert.True(Shown("MainMenu/Panel") && !Shown("Endings/Sequence"));
        Restart();
        // After Restart the statistics still hold one rekindle choice out of one, and that choice
        // is the last one.
        Assert.Equal((1, 1, EndingStatistics.Choice.RekindleWorld),
            (EndingStatistics.RekindleWorldCount, EndingStatistics.TotalChoices, EndingStatistics.LastChoice));
    }

    // Pickups lie at random on the way; the player is set between the two hazards, touching both, and shelters.
    private static void BurnOutOnTheHazards()
    {
        ClearPickups();
        Teleport("Player", 4.8f, 2.8f);
        Do("hold space");
        // Holding space does not save the flame here; the round is lost within 15 s.
        WaitUntil(() => Manager.State == GameManager.GameState.Lost, 15f);
        Do("release");
    }

    [Fact]
    public void EmptyFlameLosesWithAPreludeThenTheResultRetryAndMenu()
    {
        StartRound();
        BurnOutOnTheHazards();
        // On a loss the ending prelude plays first, and the result panel waits until after the
        // prelude's title has shown.
        Assert.True(Shown("Endings/Sequence") && !Shown("HUD/Result"));
        WaitUntil(() => Label("Copy/Title") == "ИСКРА ПОД ПЕПЛОМ", 5f);
        WaitUntil(() => Shown("HUD/Result"), 5f);
        int survived = Mathf.CeilToInt(Manager.ElapsedTime);
        Assert.Equal("ПОРАЖЕНИЕ", Label("Result/Title"));
        // Survived seconds are rounded up and shown as mm:ss; for example, 37.2 s becomes 38,
        // which reads "00:38".
        Assert.Equal($"Время выживания: {survived / 60:00}:{survived % 60:00}", Label("Result/Time"));
        Assert.False(Shown("Endings/Sequence"));
        Do("click RetryButton");
        // Retry starts a new round with a full flame and the result panel hidden.
        Assert.Equal((GameManager.GameState.Playing, "100 / 100"), (Manager.State, Label("FlameValue")));
        Assert.False(Shown("HUD/Result"));
        BurnOutOnTheHazards();
        WaitUntil(() => Shown("HUD/Result"), 10f);
        Do("click ResultMenuButton");
        Assert.Equal(GameManager.GameState.MainMenu, Manager.State);
        Assert.True(Shown("MainMenu/Panel") && !Shown("HUD/Result"));
    }

    [Fact]
    public void FlameLightHoldsAndTheFlameLooksFollowFuelAndGrowth()
    {
        Transform flame = Object("Player/Flame").transform;
        var sprite = Get<SpriteRenderer>("Player/Flame");
        var light = Get<Light2D>("Player/Flame");
        StartRound();
        Do("hold space");
        WaitUntil(() => Wind.IsWarning, 19.5f);
        // The flame light stays above 0.5 during the wind warning, and the wind's screen streaks
        // are emitting.
        Assert.True(light.intensity > 0.5f, "light " + light.intensity);
        Assert.True(Get<ParticleSystem>("Grey Wind - Visible Screen Streaks").emission.rateOverTime.constant > 0f);
        WaitUntil(() => Get<ParticleSystem>("Player/Flame").particleCount > 0, 1f);
        float fullHeight = flame.localScale.y;
        Color full = sprite.color;
        // At full fuel the flame is 0.9–0.99 tall.
        Assert.InRange(fullHeight, 0.9f, 0.99f);
        WaitUntil(() => Meter.NormalizedValue < 0.6f, 90f);
        Do("wait 1");
        // A second after fuel drops below 60%, the flame is 0.7–0.77 tall and has lost more than
        // 0.2 of green.
        Assert.InRange(flame.localScale.y, 0.7f, 0.77f);
        Assert.True(sprite.color.g < full.g - 0.2f && light.intensity > 0.5f);
        ClearPickups();
        // Pickups 2 to 4 are brought to the player one at a time, each given 0.1 s to be taken.
        for (int i = 2; i <= 4; i++)
        {
            // Pickups lie at random; each is brought to the player in turn.
            Teleport("FuelPickup" + i, At.x, At.y);
            Do("wait 0.1");
        }

        Do("wait 1");
        Assert.Equal(FlameMeter.GrowthStage.SteadySpark, Meter.CurrentGrowthStage);
        // After the three pickups the meter is at the SteadySpark stage, the flame is 0.99–1.09
        // tall and its blue is more than 0.08 below the full-fuel colour.
        Assert.InRange(flame.localScale.y, 0.99f, 1.09f);
        Assert.True(sprite.color.b < full.b - 0.08f && light.intensity > 0.5f);
    }

    [Fact]
    public void ExitButtonEndsTheProgram()
    {
        Do("click ExitButton");
        // The Exit button asks the engine to quit.
        Assert.True(UnityEngine.Engine.QuitRequested);
    }
}

// The first start of a new player: no saved prefs.
public class FirstStartJobTests : SceneTest
{
    public FirstStartJobTests()
        : base(prologueSeen: false)
    {
    }

    [Fact]
    public void ProloguePlaysItsBeatsAndTheLastSavesItAndStartsTheRound()
    {
        string screen = Show();
        // On a first start the prologue is fully visible and the Play button is absent.
        Assert.Contains("MainMenu/Prologue: CanvasGroup a=1.00", screen);
        Assert.DoesNotContain("PlayButton", screen);
        Vector2 ash = Get<RectTransform>("Prologue/Ash1").anchoredPosition;
        // After 5 s the title beat is fully shown and the ash has drifted.
        Do("wait 5");
        Assert.Equal(1f, Get<CanvasGroup>("Prologue/Title").alpha);
        Assert.Equal("Когда погас последний свет", Get<Text>("Title/Text").text);
        Assert.StartsWith("Когда-то", Get<Text>("Story/Text").text);
        Assert.NotEqual(ash, Get<RectTransform>("Prologue/Ash1").anchoredPosition);
        // Two space presses advance to the story beat that begins with "Последний Смотритель".
        Do("press space", "press space");
        Assert.StartsWith("Последний Смотритель", Get<Text>("Story/Text").text);
        // A third press and one second show the final beat and the beacon, while the game is still
        // in the main menu.
        Do("press space", "wait 1");
        Assert.Equal(1f, Get<CanvasGroup>("Prologue/Final").alpha);
        Assert.Equal(1f, Get<CanvasGroup>("Prologue/Beacon").alpha);
        Assert.StartsWith("Пока горит", Get<Text>("Final/Text").text);
        Assert.Equal(GameManager.GameState.MainMenu, Get<GameManager>("GameManager").State);
        Do("click");
        // The click saves an int pref marking the prologue as viewed and starts the round
        // directly, skipping the menu.
        Assert.Contains("i|LastEmber.PrologueViewed.v1|1", File.ReadAllText(PrefsPath));
        Assert.Equal(GameManager.GameState.Playing, Get<GameManager>("GameManager").State);
        Assert.Equal(0f, Get<CanvasGroup>("MainMenu/Prologue").alpha);
        // After a restart the prologue stays hidden and the main menu with Play is shown.
        Restart();
        Assert.Contains("Panel/PlayButton", Show());
        Assert.Equal(0f, Get<CanvasGroup>("MainMenu/Prologue").alpha);
    }
}
