/*
 * Runs one timed survival round and drives every gameplay system through its states: menu,
 * playing, paused, won and lost. Start binds the player, flame meter, wind, beacons, route
 * director and HUD to each other, then either begins a round or returns to the menu. While
 * playing, Update counts the timer down and schedules a bonus spark pickup; the round ends as a
 * win when time runs out or as a loss when the flame meter raises its depletion event. All state
 * changes go through ChangeState so StateChanged listeners fire once per real change, and every
 * path that leaves play resets the global time scale to 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class GameManager : MonoBehaviour
{
    public enum GameState
    {
        MainMenu,
        Playing,
        Paused,
        Won,
        Lost
    }

    [Header("Gameplay references")]
    [SerializeField] private PlayerController playerController;
    [SerializeField] private FlameMeter flameMeter;
    [SerializeField] private WindController windController;
    /// <summary>
    /// Null entries are allowed in this and the other arrays; every loop skips them.
    /// </summary>
    [SerializeField] private FuelPickup[] fuelPickups;
    [SerializeField] private CoverZone[] coverZones;
    [SerializeField] private BeaconController[] beacons;
    [SerializeField] private GameplayChallengeController routeDirector;
    [SerializeField] private PulseHazard[] pulseHazards;

    [Header("Match")]
    [SerializeField, Min(1f)] private float matchDuration = 180f;

    [Header("Fuel pickup spawn area")]
    [SerializeField] private Vector2 fuelSpawnMin = new Vector2(-7.2f, -3.6f);
    [SerializeField] private Vector2 fuelSpawnMax = new Vector2(7.2f, 3.6f);
    /// <summary>
    /// Minimum distance between any two randomized fuel pickups, checked only against pickups
    /// already placed this round.
    /// </summary>
    [SerializeField, Min(0f)] private float minimumPickupSpacing = 2.1f;
    /// <summary>
    /// Radius around the player's reset position in which no fuel pickup may be placed.
    /// </summary>
    [SerializeField, Min(0f)] private float playerSpawnClearance = 2.4f;

    [Header("Living sparks visuals")]
    [SerializeField] private Sprite livingSparksGlowSprite;
    [SerializeField] private Sprite livingSparksCoreSprite;
    [SerializeField] private Material livingSparksMaterial;

    [Header("UI references")]
    [SerializeField] private HUDView hudView;
    [SerializeField] private MainMenuController mainMenuController;
    [SerializeField] private PauseMenuController pauseMenuController;
    [SerializeField] private EndingFlowController endingFlowController;

    /// <summary>
    /// Defaults to MainMenu, the enum's first value, so the first ChangeState(MainMenu) raises no
    /// StateChanged event.
    /// </summary>
    private GameState _state;
    /// <summary>
    /// Counts down from matchDuration to 0 and never goes negative; ElapsedTime is derived from it.
    /// </summary>
    private float _remainingTime;
    /// <summary>
    /// The one spawned spark pickup, if any; a new one is only spawned while this is null.
    /// </summary>
    private LivingSparksPickup activeLivingSparks;
    /// <summary>
    /// Seconds until the next spark spawn attempt; values at or below 0 mean a spawn is due.
    /// </summary>
    private float livingSparksSpawnCountdown;
    /// <summary>
    /// Keeps the advance warning to a single notification per countdown.
    /// </summary>
    private bool livingSparksWarningShown;
    private const float LivingSparksFuelReward = 10f;
    private const float LivingSparksLifetime = 12f;

    public event System.Action<GameState> StateChanged;

    public GameState State => _state;
    public float RemainingTime => _remainingTime;
    /// <summary>
    /// Example: with matchDuration 180 and 45 seconds left this gives 135; the clamp keeps it
    /// within 0..matchDuration.
    /// </summary>
    public float ElapsedTime => Mathf.Clamp(matchDuration - _remainingTime, 0f, matchDuration);
    public float MatchDuration => matchDuration;

    private void Awake()
    {
        // Time.timeScale is global and survives scene loads, so it is reset here in case an
        // earlier scene left it paused.
        Time.timeScale = 1f;

        if (flameMeter != null)
        {
            // Subscribed in Awake and removed in OnDestroy, so a flame running out ends the round
            // as a loss.
            flameMeter.FlameDepleted += HandleFlameDepleted;
        }
    }

    private void Start()
    {
        if (mainMenuController == null)
        {
            Debug.LogError(
                "GameManager: MainMenuController is not assigned in Main.unity. " +
                "The game stays in MainMenu and PlayerController input remains inactive. " +
                "Run Game Jam > Setup Player Flame Visual Feedback to wire the menu.",
                this);
        }

        if (playerController == null)
        {
            Debug.LogError(
                "GameManager: PlayerController is not assigned. " +
                "The player cannot be activated for gameplay.",
                this);
        }

        // Binding happens before the round starts so each system already has its references when
        // StartGame enables them.
        if (hudView != null)
        {
            hudView.Bind(this, flameMeter, windController);
        }

        if (endingFlowController != null)
        {
            endingFlowController.Bind(this);
        }

        if (beacons != null)
        {
            for (int index = 0; index < beacons.Length; index++)
            {
                if (beacons[index] != null)
                {
                    beacons[index].Bind(playerController, flameMeter, this);
                }
            }
        }

        if (playerController != null)
        {
            playerController.BindGameplaySystems(windController);
        }

        if (flameMeter != null)
        {
            flameMeter.BindGameplaySystems(playerController, windController);
        }

        if (routeDirector != null)
        {
            routeDirector.Bind(playerController, flameMeter, hudView);
        }

        ValidateChallengeSetup();

        // When this call returns true the round starts immediately; otherwise the manager goes to
        // the menu, which may load another scene.
        if (MainMenuController.ConsumeStartGameplayAfterMainLoads())
        {
            StartGame();
        }
        else
        {
            ReturnToMainMenu();
        }
    }

    private void ValidateChallengeSetup()
    {
        if (windController == null)
        {
            Debug.LogError("GameManager: WindController is not assigned; Grey Wind events cannot run.", this);
        }

        if (routeDirector == null)
        {
            Debug.LogError("GameManager: RouteDirector is not assigned; route choice cannot run.", this);
        }
    }

    private void Update()
    {
        // Nothing advances outside the Playing state, so pausing, menus and ending screens freeze
        // the timer and spark schedule.
        if (_state != GameState.Playing)
        {
            return;
        }

        _remainingTime = Mathf.Max(0f, _remainingTime - Time.deltaTime);

        if (hudView != null)
        {
            hudView.SetTimer(_remainingTime);
        }

        // Surviving until the timer reaches zero is a win; spark scheduling is skipped on that
        // final frame.
        if (_remainingTime <= 0f)
        {
            FinishMatch(true);
        }
        else
        {
            UpdateLivingSparks();
        }
    }

    public void StartGame()
    {
        // Calls while a round is already running are ignored; a call from Paused, Won, Lost or
        // MainMenu restarts the round from scratch.
        if (_state == GameState.Playing)
        {
            return;
        }

        Time.timeScale = 1f;

        if (endingFlowController != null)
        {
            endingFlowController.Hide();
        }

        // ResetGameplayObjects runs first, so the spread is measured from the player's spawn, where
        // the round starts.
        ResetGameplayObjects();
        RandomizeFuelPickupPositions();

        // These must follow ResetGameplayObjects, which zeroes the spark countdown; the first
        // spark is due 25 to 35 seconds in.
        _remainingTime = matchDuration;
        livingSparksSpawnCountdown = Random.Range(25f, 35f);
        livingSparksWarningShown = false;
        // The state becomes Playing before the subsystems are enabled, so listeners see the new
        // state first.
        ChangeState(GameState.Playing);

        if (mainMenuController != null)
        {
            mainMenuController.HideMainMenu();
        }

        if (pauseMenuController != null)
        {
            pauseMenuController.HidePanels();
        }

        if (hudView != null)
        {
            hudView.ShowGameplay();
            hudView.SetTimer(_remainingTime);
        }

        if (playerController != null)
        {
            playerController.SetGameplayActive(true);
        }

        if (flameMeter != null)
        {
            flameMeter.SetRunning(true);
        }

        if (windController != null)
        {
            windController.SetRunning(true);
        }

        SetChallengeSystemsRunning(true);
    }

    /// <summary>
    /// Has the same guard as StartGame, so it only differs in name.
    /// </summary>
    public void Retry()
    {
        if (_state == GameState.Playing)
        {
            return;
        }

        StartGame();
    }

    public void PauseGame()
    {
        if (_state != GameState.Playing)
        {
            return;
        }

        // Freezing time stops time-scaled motion in every system; Update also returns early
        // because the state is no longer Playing.
        Time.timeScale = 0f;
        ChangeState(GameState.Paused);

        if (pauseMenuController != null)
        {
            pauseMenuController.ShowPause();
        }
    }

    public void ResumeGame()
    {
        if (_state != GameState.Paused)
        {
            return;
        }

        Time.timeScale = 1f;
        ChangeState(GameState.Playing);

        if (pauseMenuController != null)
        {
            pauseMenuController.HidePanels();
        }
    }

    /// <summary>
    /// Works from any state: resets all gameplay objects, then prefers loading a separate Menu
    /// scene when the build can load it.
    /// </summary>
    public void ReturnToMainMenu()
    {
        Time.timeScale = 1f;

        if (endingFlowController != null)
        {
            endingFlowController.Hide();
        }

        ResetGameplayObjects();
        _remainingTime = matchDuration;
        ChangeState(GameState.MainMenu);

        if (pauseMenuController != null)
        {
            pauseMenuController.HidePanels();
        }

        if (Application.CanStreamedLevelBeLoaded("Menu"))
        {
            SceneManager.LoadScene("Menu");
            // Returning here skips the in-scene menu, since the loaded scene replaces this one.
            return;
        }

        // Fallback when no Menu scene is available: shows the menu built into this scene.
        if (hudView != null)
        {
            hudView.ShowMainMenu();
        }

        if (mainMenuController != null)
        {
            mainMenuController.ShowMainMenu();
        }
    }

    /// <summary>
    /// Places each fuel pickup at a random point inside the spawn rectangle, drawing up to 40
    /// candidates per pickup. A candidate is rejected if it lies within playerSpawnClearance of the
    /// player or within minimumPickupSpacing of a pickup already placed this call. Example with
    /// defaults: a candidate 2.0 from the player fails the 2.4 clearance and another is drawn. If
    /// all 40 fail, the 40th candidate is used anyway with a warning, so every non-null pickup
    /// still moves.
    /// </summary>
    private void RandomizeFuelPickupPositions()
    {
        if (fuelPickups == null || fuelPickups.Length == 0)
        {
            return;
        }

        // Falls back to the world origin when no player is assigned.
        Vector2 playerPosition = playerController != null
            ? (Vector2)playerController.transform.position
            : Vector2.zero;
        const int maxSpawnAttempts = 40;
        var selectedPositions = new Vector2[fuelPickups.Length];
        var selectedCount = 0;
        for (var index = 0; index < fuelPickups.Length; index++)
        {
            FuelPickup pickup = fuelPickups[index];
            if (pickup == null)
            {
                continue;
            }

            Vector2 candidatePosition = pickup.transform.position;
            var selectedAnyPosition = false;
            for (var attempt = 0; attempt < maxSpawnAttempts; attempt++)
            {
                candidatePosition = new Vector2(
                    Random.Range(fuelSpawnMin.x, fuelSpawnMax.x),
                    Random.Range(fuelSpawnMin.y, fuelSpawnMax.y));
                if (Vector2.Distance(candidatePosition, playerPosition) < playerSpawnClearance)
                {
                    continue;
                }

                var tooClose = false;
                for (var selectedIndex = 0; selectedIndex < selectedCount; selectedIndex++)
                {
                    if (Vector2.Distance(candidatePosition, selectedPositions[selectedIndex]) < minimumPickupSpacing)
                    {
                        tooClose = true;
                        break;
                    }
                }

                if (tooClose)
                {
                    continue;
                }

                selectedAnyPosition = true;
                break;
            }

            if (!selectedAnyPosition)
            {
                Debug.LogWarning(
                    "GameManager: could not find a fully separated fuel pickup spawn; using the last candidate.",
                    pickup);
            }

            // Only x and y change; the pickup keeps its own z.
            pickup.transform.position = new Vector3(
                candidatePosition.x,
                candidatePosition.y,
                pickup.transform.position.z);
            // Null pickups never reach here, so selectedCount counts only placed pickups and the
            // spacing check compares only real positions.
            selectedPositions[selectedCount++] = candidatePosition;
        }
    }

    /// <summary>
    /// Stops each system before resetting it, so nothing runs against half-reset state; the spark
    /// countdown is left at 0 for the caller to set.
    /// </summary>
    private void ResetGameplayObjects()
    {
        ClearLivingSparks();
        livingSparksSpawnCountdown = 0f;
        livingSparksWarningShown = false;
        SetChallengeSystemsRunning(false);

        if (playerController != null)
        {
            playerController.SetGameplayActive(false);
            playerController.ResetPosition();
        }

        if (flameMeter != null)
        {
            flameMeter.SetRunning(false);
            flameMeter.ResetMeter();
        }

        if (windController != null)
        {
            windController.SetRunning(false);
            windController.ResetCycle();
        }

        if (fuelPickups != null)
        {
            for (int index = 0; index < fuelPickups.Length; index++)
            {
                if (fuelPickups[index] != null)
                {
                    fuelPickups[index].ResetPickup();
                }
            }
        }

        if (coverZones != null)
        {
            for (int index = 0; index < coverZones.Length; index++)
            {
                if (coverZones[index] != null)
                {
                    coverZones[index].ResetZone();
                }
            }
        }

        if (beacons != null)
        {
            for (int index = 0; index < beacons.Length; index++)
            {
                if (beacons[index] != null)
                {
                    beacons[index].ResetBeacon();
                }
            }
        }
    }

    /// <summary>
    /// Covers only the route director and pulse hazards; wind and the flame meter are started and
    /// stopped separately by the callers.
    /// </summary>
    private void SetChallengeSystemsRunning(bool isRunning)
    {
        if (routeDirector != null)
        {
            routeDirector.SetRunning(isRunning);
        }

        if (pulseHazards != null)
        {
            for (int index = 0; index < pulseHazards.Length; index++)
            {
                if (pulseHazards[index] != null)
                {
                    pulseHazards[index].SetRunning(isRunning);
                }
            }
        }
    }

    /// <summary>
    /// Counts down to the next spark spawn, showing one warning when two seconds or less remain.
    /// </summary>
    private void UpdateLivingSparks()
    {
        if (livingSparksSpawnCountdown > 0f)
        {
            livingSparksSpawnCountdown -= Time.deltaTime;
            if (!livingSparksWarningShown && livingSparksSpawnCountdown <= 2f)
            {
                livingSparksWarningShown = true;
                if (hudView != null)
                {
                    hudView.ShowPickupNotification("ВПЕРЕДИ: ЖИВЫЕ ИСКРЫ", 2.5f);
                }
            }
        }

        // A spawn waits while a previous spark pickup still exists; Unity's overloaded null check
        // treats a destroyed component as null, so a pickup that has been destroyed no longer
        // blocks.
        if (livingSparksSpawnCountdown > 0f || activeLivingSparks != null)
        {
            return;
        }

        SpawnLivingSparks();
        // The next countdown starts even when SpawnLivingSparks returned early, so a failed spawn
        // means waiting another 35 to 45 seconds.
        livingSparksSpawnCountdown = Random.Range(35f, 45f);
        livingSparksWarningShown = false;
    }

    /// <summary>
    /// Builds the spark pickup at runtime as a new object with a trigger circle collider and the
    /// pickup component, then announces it on the HUD.
    /// </summary>
    private void SpawnLivingSparks()
    {
        if (playerController == null || flameMeter == null)
        {
            return;
        }

        if (livingSparksGlowSprite == null || livingSparksCoreSprite == null || livingSparksMaterial == null)
        {
            Debug.LogError(
                "GameManager: assign the existing Last Ember spark sprites and FlameSparkUnlit material.",
                this);
            return;
        }

        // TryGetVisibleLivingSparksPosition reads playerController without a null check; the check
        // above is its precondition.
        if (!TryGetVisibleLivingSparksPosition(out Vector3 spawnPosition))
        {
            Debug.LogWarning("GameManager: could not find a visible camera position for Living Sparks.", this);
            return;
        }

        var groupObject = new GameObject("LivingSparks_Group");
        groupObject.transform.position = spawnPosition;

        var collider = groupObject.AddComponent<CircleCollider2D>();
        collider.isTrigger = true;
        collider.radius = 1.85f;

        activeLivingSparks = groupObject.AddComponent<LivingSparksPickup>();
        activeLivingSparks.Initialize(
            flameMeter,
            hudView,
            LivingSparksFuelReward,
            LivingSparksLifetime,
            livingSparksGlowSprite,
            livingSparksCoreSprite,
            livingSparksMaterial);

        if (hudView != null)
        {
            hudView.ShowPickupNotification("ЖИВЫЕ ИСКРЫ ПОЯВИЛИСЬ — СОБЕРИ ИХ!", 2.5f);
        }
    }

    /// <summary>
    /// Picks a spot on screen near the player but not on top of them. The viewport is inset to
    /// 10–90% horizontally and 12–88% vertically, projected to the z=0 plane, and shrunk by 1.05 on
    /// each side; an empty area returns false. The point is 2.6 to the right of the player, or to
    /// the left if that leaves the area, then clamped. Example: with x limits -1..1 and the player
    /// at 0, 2.6 exceeds 1, -2.6 clamps to -1, and neither ±1.55 fits, so x stays -1.
    /// </summary>
    private bool TryGetVisibleLivingSparksPosition(out Vector3 position)
    {
        position = Vector3.zero;
        var camera = Camera.main;
        if (camera == null)
        {
            return false;
        }

        // Assumes the play area is the z=0 plane, so the camera's distance to it is the absolute
        // value of its z.
        float distanceToPlayAreaPlane = Mathf.Abs(camera.transform.position.z);
        Vector3 lowerLeft = camera.ViewportToWorldPoint(new Vector3(0.10f, 0.12f, distanceToPlayAreaPlane));
        Vector3 upperRight = camera.ViewportToWorldPoint(new Vector3(0.90f, 0.88f, distanceToPlayAreaPlane));
        const float HalfDiamond = 1.05f;
        float minimumX = lowerLeft.x + HalfDiamond;
        float maximumX = upperRight.x - HalfDiamond;
        float minimumY = lowerLeft.y + HalfDiamond;
        float maximumY = upperRight.y - HalfDiamond;
        if (maximumX <= minimumX || maximumY <= minimumY)
        {
            return false;
        }

        var playerPosition = (Vector2)playerController.transform.position;
        const float SeparationDistance = 2.6f;
        const float MinimumPlayerDistance = 1.55f;
        float candidateX = playerPosition.x + SeparationDistance;
        if (candidateX > maximumX)
        {
            candidateX = playerPosition.x - SeparationDistance;
        }

        candidateX = Mathf.Clamp(candidateX, minimumX, maximumX);
        // Clamping may pull the point back toward the player; this retries at exactly the minimum
        // horizontal distance on whichever side fits.
        if (Mathf.Abs(candidateX - playerPosition.x) < MinimumPlayerDistance)
        {
            if (playerPosition.x + MinimumPlayerDistance <= maximumX)
            {
                candidateX = playerPosition.x + MinimumPlayerDistance;
            }
            else if (playerPosition.x - MinimumPlayerDistance >= minimumX)
            {
                candidateX = playerPosition.x - MinimumPlayerDistance;
            }
        }

        float candidateY = Mathf.Clamp(playerPosition.y + Random.Range(-0.9f, 0.9f), minimumY, maximumY);
        var candidatePosition = new Vector2(candidateX, candidateY);
        // If the point is still too close, it is moved 1.55 straight above or below the player
        // when that stays in bounds; if neither fits, the close point is returned anyway with
        // true.
        if (Vector2.Distance(playerPosition, candidatePosition) < MinimumPlayerDistance)
        {
            float upwardY = playerPosition.y + MinimumPlayerDistance;
            float downwardY = playerPosition.y - MinimumPlayerDistance;
            if (upwardY <= maximumY)
            {
                candidateY = upwardY;
            }
            else if (downwardY >= minimumY)
            {
                candidateY = downwardY;
            }
        }

        position = new Vector3(candidateX, candidateY, 0f);
        return true;
    }

    private void ClearLivingSparks()
    {
        // Destroy is deferred to the end of the frame, so the reference is cleared right away for
        // UpdateLivingSparks and later checks.
        if (activeLivingSparks != null)
        {
            Destroy(activeLivingSparks.gameObject);
        }

        activeLivingSparks = null;
    }

    private void HandleFlameDepleted()
    {
        FinishMatch(false);
    }

    /// <summary>
    /// Shared end path for both the timer and flame depletion; the Playing guard makes sure only
    /// the first of them takes effect.
    /// </summary>
    private void FinishMatch(bool didWin)
    {
        if (_state != GameState.Playing)
        {
            return;
        }

        // Time runs again so that ending sequences play even if the game was paused when this was
        // reached.
        Time.timeScale = 1f;
        ClearLivingSparks();

        if (playerController != null)
        {
            playerController.SetGameplayActive(false);
        }

        if (flameMeter != null)
        {
            flameMeter.SetRunning(false);
        }

        if (windController != null)
        {
            windController.SetRunning(false);
        }

        SetChallengeSystemsRunning(false);

        if (pauseMenuController != null)
        {
            pauseMenuController.HidePanels();
        }

        ChangeState(didWin ? GameState.Won : GameState.Lost);

        // On a win the timer is 0, so this equals matchDuration.
        float survivedSeconds = ElapsedTime;
        if (endingFlowController != null)
        {
            if (hudView != null)
            {
                hudView.HideForEnding();
            }

            if (didWin)
            {
                endingFlowController.ShowVictoryPrelude(survivedSeconds);
            }
            else
            {
                // On defeat the HUD result is shown only when the prelude invokes the callback; on
                // victory no HUD result call is made here.
                endingFlowController.ShowDefeatPrelude(
                    survivedSeconds,
                    () =>
                    {
                        if (hudView != null)
                        {
                            hudView.ShowResult(false, survivedSeconds);
                        }
                    });
            }
        }
        else if (hudView != null)
        {
            hudView.ShowResult(didWin, survivedSeconds);
        }
    }

    private void ChangeState(GameState nextState)
    {
        // Repeated requests for the current state raise no event, so listeners see only real
        // transitions.
        if (_state == nextState)
        {
            return;
        }

        _state = nextState;
        StateChanged?.Invoke(_state);
    }

    private void OnDestroy()
    {
        if (flameMeter != null)
        {
            flameMeter.FlameDepleted -= HandleFlameDepleted;
        }

        ClearLivingSparks();

        // Leaves time running for whatever scene comes next, even if this object is destroyed
        // while paused.
        Time.timeScale = 1f;
    }

    private void OnValidate()
    {
        // Keeps the round at least one second long for any value edited in the inspector.
        matchDuration = Mathf.Max(1f, matchDuration);
    }
}
