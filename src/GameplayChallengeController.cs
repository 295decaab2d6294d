/*
 * Runs a route-choice challenge driven by the player's position. The player walks right to a
 * junction, takes the upper short lane or the lower safe lane, and earns fuel on reaching that
 * lane's exit. Bind must supply the player, meter and HUD. SetRunning starts or stops the
 * challenge and always resets it to Waiting. Each Update moves a state machine from Waiting
 * through Choosing and a route state to Completed, where a timed result message shows. It then
 * reaches Finished, which does nothing until the next reset.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class GameplayChallengeController : MonoBehaviour
{
    /// <summary>
    /// Waiting lasts until x passes decisionStartX. Choosing lasts until a lane is picked.
    /// Completed lasts while the result message counts down. Finished stays until ResetRoute.
    /// </summary>
    private enum RouteState
    {
        Waiting,
        Choosing,
        ShortDangerous,
        LongSafe,
        Completed,
        Finished
    }

    [Header("Route junction")]
    [SerializeField, Min(0f)] private float decisionStartX = 1.0f;
    [SerializeField, Min(0f)] private float decisionLockX = 3.5f;
    /// <summary>
    /// While choosing, y at or above this picks the short route, and y at or below
    /// safeLaneThreshold picks the safe one.
    /// </summary>
    [SerializeField] private float shortLaneThreshold = 1.35f;
    [SerializeField] private float safeLaneThreshold = -1.35f;

    [Header("Route exits")]
    [SerializeField] private float shortFinishX = 6.55f;
    [SerializeField] private float shortFinishY = 3.05f;
    [SerializeField] private float safeFinishX = 7.75f;
    [SerializeField] private float safeFinishY = -3.05f;
    [SerializeField, Min(0.1f)] private float finishLaneTolerance = 1.05f;

    [Header("Route rewards")]
    [SerializeField, Min(0f)] private float shortRouteFuelReward = 14f;
    [SerializeField, Min(0f)] private float safeRouteFuelReward = 8f;
    [SerializeField, Min(0f)] private float resultMessageDuration = 4f;

    private PlayerController player;
    private FlameMeter flameMeter;
    private HUDView hudView;

    private RouteState routeState = RouteState.Waiting;
    private bool isRunning;
    private float resultMessageTime;

    public void Bind(PlayerController playerController, FlameMeter meter, HUDView hud)
    {
        player = playerController;
        flameMeter = meter;
        hudView = hud;
    }

    public void SetRunning(bool running)
    {
        isRunning = running;
        ResetRoute();
    }

    private void Update()
    {
        if (!isRunning)
        {
            return;
        }

        UpdateRoute();
    }

    private void UpdateRoute()
    {
        // While the player is not in gameplay, both the state and the result timer are frozen.
        if (player == null || !player.IsGameplayActive)
        {
            return;
        }

        if (routeState == RouteState.Completed)
        {
            resultMessageTime -= Time.deltaTime;
            if (resultMessageTime <= 0f)
            {
                routeState = RouteState.Finished;
                if (hudView != null)
                {
                    hudView.HideChallengeMessage();
                }
            }

            return;
        }

        if (routeState == RouteState.Finished)
        {
            return;
        }

        Vector2 playerPosition = player.transform.position;

        // These are separate ifs, not an else-if chain. One frame can enter Choosing, select a
        // route and, if the player is already past the exit, complete it.
        if (routeState == RouteState.Waiting && playerPosition.x >= decisionStartX)
        {
            routeState = RouteState.Choosing;
            ShowMessage("РАЗВИЛКА: ВВЕРХ — КОРОТКО И РИСКОВАННО (+14); ВНИЗ — ДОЛЬШЕ И БЕЗОПАСНЕЕ (+8)");
        }

        if (routeState == RouteState.Choosing)
        {
            if (playerPosition.y >= shortLaneThreshold)
            {
                SelectRoute(tookShortRoute: true);
            }
            else if (playerPosition.y <= safeLaneThreshold)
            {
                SelectRoute(tookShortRoute: false);
            }
            else if (playerPosition.x >= decisionLockX)
            {
                SelectRoute(playerPosition.y > 0f);
            }
        }

        // An exit counts when x is past the finish X and y is within finishLaneTolerance of the
        // lane's Y. With the defaults, the short exit needs y between 2.0 and 4.1.
        if (routeState == RouteState.ShortDangerous
            && playerPosition.x >= shortFinishX
            && Mathf.Abs(playerPosition.y - shortFinishY) <= finishLaneTolerance)
        {
            CompleteRoute(true);
        }
        else if (routeState == RouteState.LongSafe
            && playerPosition.x >= safeFinishX
            && Mathf.Abs(playerPosition.y - safeFinishY) <= finishLaneTolerance)
        {
            CompleteRoute(false);
        }
    }

    private void SelectRoute(bool tookShortRoute)
    {
        routeState = tookShortRoute ? RouteState.ShortDangerous : RouteState.LongSafe;
        ShowMessage(tookShortRoute
            ? "КОРОТКИЙ ПУТЬ ↑: БЫСТРЕЕ, НО ОПАСНЕЕ · +14 ОГНЯ"
            : "БЕЗОПАСНЫЙ ПУТЬ ↓: ДОЛЬШЕ, ЗАТО СПОКОЙНЕЕ · +8 ОГНЯ");
    }

    private void CompleteRoute(bool tookShortRoute)
    {
        routeState = RouteState.Completed;
        // The reward goes through FlameMeter.AddFuel. The message shows the configured reward with
        // no decimals.
        float reward = tookShortRoute ? shortRouteFuelReward : safeRouteFuelReward;

        if (flameMeter != null)
        {
            flameMeter.AddFuel(reward);
        }

        resultMessageTime = resultMessageDuration;
        ShowMessage(tookShortRoute
            ? $"МАРШРУТ ПРОЙДЕН! БЫСТРО И РИСКОВАННО — +{reward:0} ОГНЯ"
            : $"МАРШРУТ ПРОЙДЕН! ДОЛЬШЕ, ЗАТО БЕЗ ОПАСНОСТИ — +{reward:0} ОГНЯ");
    }

    private void ShowMessage(string message)
    {
        if (hudView != null)
        {
            hudView.ShowChallengeMessage(message);
        }
    }

    private void ResetRoute()
    {
        routeState = RouteState.Waiting;
        resultMessageTime = 0f;

        if (hudView == null)
        {
            return;
        }

        // When stopping, the challenge message is hidden rather than left on screen. With no HUD
        // bound, only the state is reset.
        if (isRunning)
        {
            ShowMessage("ВЫБЕРИ МАРШРУТ: ИДИ ВПРАВО К РАЗВИЛКЕ · W/↑ — КОРОТКИЙ РИСКОВАННЫЙ · S/↓ — ДЛИННЫЙ БЕЗОПАСНЫЙ");
        }
        else
        {
            hudView.HideChallengeMessage();
        }
    }

    private void OnValidate()
    {
        // Keeps the lock line at least 0.1 past the start line, so Choosing always has room before
        // a route is forced.
        decisionLockX = Mathf.Max(decisionStartX + 0.1f, decisionLockX);
        finishLaneTolerance = Mathf.Max(0.1f, finishLaneTolerance);
    }
}
