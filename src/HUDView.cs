/*
 * Drives the in-game HUD: a flame gauge, a countdown timer, a result panel and a single shared
 * notice panel. Bind wires the view to a GameManager, FlameMeter and WindController and subscribes
 * to their change events; until it is called, only the panel-switching methods do anything useful.
 * The notice panel combines up to four sources into one newline-joined text: wind status, a
 * challenge message, a route-choice hint and a timed pickup notification. Update counts down the
 * pickup timer and, every frame, recomputes visibility, text and a pulsing colour and scale
 * animation. The panel's resting look is cached at bind time and restored whenever it is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class HUDView : MonoBehaviour
{
    [Header("HUD widgets")]
    [SerializeField] private Slider flameSlider;
    [SerializeField] private Image flameFillImage;
    [SerializeField] private Text flameValueText;
    [SerializeField] private Text timerText;
    [SerializeField] private GameObject windWarningRoot;
    [SerializeField] private Text windWarningText;

    [Header("Gameplay panels")]
    [SerializeField] private GameObject hudContentRoot;
    [SerializeField] private GameObject resultPanel;
    [SerializeField] private Text resultTitleText;
    [SerializeField] private Text resultTimeText;

    private GameManager gameManager;
    private FlameMeter flameMeter;
    private WindController windController;
    private bool challengeMessageVisible;
    private string challengeMessage;
    private Vector3 windWarningBaseScale = Vector3.one;
    private Color windWarningBaseColor = Color.white;
    private Color windWarningBaseTextColor = Color.white;
    private Image windWarningBackground;
    private RectTransform windWarningRect;
    private string pickupNotification;
    /// <summary>
    /// Seconds left for the pickup notification; at 0 or below the notification counts as hidden
    /// even if its text is set.
    /// </summary>
    private float pickupNotificationRemaining;
    private bool routeChoiceHintVisible;

    public void Bind(GameManager manager, FlameMeter meter, WindController wind)
    {
        // Removes the handlers from any previously bound meter and controller, so binding again
        // does not leave stale or duplicate subscriptions.
        if (flameMeter != null) flameMeter.ValueChanged -= SetFlame;
        if (windController != null)
        {
            windController.WarningStateChanged -= HandleWindStateChanged;
            windController.WindActiveStateChanged -= HandleWindStateChanged;
        }

        gameManager = manager;
        flameMeter = meter;
        windController = wind;
        // Captures the notice panel's current background colour, scale and text colour as the
        // resting values that RestoreWindWarningVisuals returns to.
        CacheWindWarningVisuals();

        if (flameMeter != null)
        {
            flameMeter.ValueChanged += SetFlame;
            // Pushes the current values immediately, so the gauge is correct before the first
            // ValueChanged event fires.
            SetFlame(flameMeter.Current, flameMeter.Maximum);
        }

        if (windController != null)
        {
            windController.WarningStateChanged += HandleWindStateChanged;
            windController.WindActiveStateChanged += HandleWindStateChanged;
            RefreshWindWarning();
        }
        else
        {
            // With no wind controller, clears the challenge and pickup messages and refreshes the
            // panel, whose visibility then depends only on the route hint.
            SetWindWarning(false);
        }
    }

    private void Update()
    {
        if (pickupNotificationRemaining > 0f)
        {
            pickupNotificationRemaining -= Time.deltaTime;
            // When the countdown crosses zero, the text is cleared once and the panel refreshed,
            // which hides it if no other source is showing.
            if (pickupNotificationRemaining <= 0f)
            {
                pickupNotificationRemaining = 0f;
                pickupNotification = string.Empty;
                RefreshWindWarning();
            }
        }

        // Runs every frame as long as windWarningRoot exists. It re-derives the same visibility
        // rule as RefreshWindWarning, so the text and the pulse stay current between events.
        UpdateWindWarningVisuals();
    }

    public void ShowMainMenu()
    {
        SetActive(resultPanel, false);
        SetActive(hudContentRoot, false);
        SetWindWarning(false);
        // Falls back to 180 seconds (shown as 03:00) when no manager is bound.
        SetTimer(gameManager != null ? gameManager.MatchDuration : 180f);
    }

    public void ShowGameplay()
    {
        SetActive(resultPanel, false);
        SetActive(hudContentRoot, true);
        SetWindWarning(false);
    }

    public void HideForEnding()
    {
        SetActive(hudContentRoot, false);
        SetActive(resultPanel, false);
        SetWindWarning(false);
    }

    public void ShowResult(bool didWin, float elapsedSeconds)
    {
        // The HUD content stays active together with the result panel.
        SetActive(hudContentRoot, true);
        SetActive(resultPanel, true);
        if (resultTitleText != null) resultTitleText.text = didWin ? "ПОБЕДА" : "ПОРАЖЕНИЕ";
        if (resultTimeText != null) resultTimeText.text = "Время выживания: " + FormatTime(elapsedSeconds);
        SetWindWarning(false);
    }

    public void SetFlame(float current, float maximum)
    {
        // For example, current 30 and maximum 120 give 0.25. A current value above the maximum
        // clamps to 1, and a maximum of 0 or less gives 0 instead of dividing by zero.
        float fraction = maximum > 0f ? Mathf.Clamp01(current / maximum) : 0f;
        if (flameSlider != null) flameSlider.value = fraction;
        // Both numbers are rounded up, so 29.2 of 120 shows as "30 / 120".
        if (flameValueText != null) flameValueText.text = Mathf.CeilToInt(current) + " / " + Mathf.CeilToInt(maximum);
        // The fill colour shifts from red when empty to amber when full, following the same
        // fraction.
        if (flameFillImage != null) flameFillImage.color = Color.Lerp(new Color(0.9f, 0.2f, 0.12f, 1f), new Color(1f, 0.68f, 0.18f, 1f), fraction);
    }

    public void SetTimer(float secondsRemaining)
    {
        if (timerText != null) timerText.text = FormatTime(secondsRemaining);
    }

    public void SetWindWarning(bool isVisible)
    {
        // Hiding clears the challenge and pickup messages but not the route hint or wind status,
        // so the panel can stay visible. Passing true only refreshes the panel.
        if (!isVisible)
        {
            challengeMessageVisible = false;
            pickupNotificationRemaining = 0f;
            pickupNotification = string.Empty;
        }

        RefreshWindWarning();
    }

    public void ShowPickupNotification(string message, float duration = 2.5f)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        pickupNotification = message;
        // A new notification replaces the previous one and restarts its timer. Durations below 0.1
        // s are raised to 0.1 s, so a zero or negative value still flashes briefly.
        pickupNotificationRemaining = Mathf.Max(0.1f, duration);
        RefreshWindWarning();
    }

    public void ShowChallengeMessage(string message)
    {
        challengeMessage = message;
        // A null or empty message hides the challenge text rather than showing a blank line.
        challengeMessageVisible = !string.IsNullOrEmpty(message);
        RefreshWindWarning();
    }

    public void HideChallengeMessage()
    {
        challengeMessageVisible = false;
        RefreshWindWarning();
    }

    public void SetRouteChoiceHint(bool isVisible)
    {
        routeChoiceHintVisible = isVisible;
        RefreshWindWarning();
    }

    private void RefreshWindWarning()
    {
        // Wind status counts when the controller is either warning or has active wind.
        bool showWindStatus = windController != null && (windController.IsWarning || windController.IsWindActive);
        bool showPickup = pickupNotificationRemaining > 0f && !string.IsNullOrEmpty(pickupNotification);
        bool shouldShow = showWindStatus || challengeMessageVisible || routeChoiceHintVisible || showPickup;

        SetActive(windWarningRoot, shouldShow);
        if (!shouldShow)
        {
            RestoreWindWarningVisuals();
            return;
        }

        if (windWarningText != null)
        {
            windWarningText.text = BuildWarningMessage(showWindStatus);
        }
    }

    private string BuildWarningMessage(bool showWindStatus)
    {
        // Sections are appended in a fixed order: wind status, challenge, route hint, pickup. For
        // example, active wind plus a pickup gives "<status>\n<pickup>".
        string message = showWindStatus && windController != null ? windController.StatusMessage : string.Empty;

        if (challengeMessageVisible && !string.IsNullOrEmpty(challengeMessage))
        {
            message = string.IsNullOrEmpty(message) ? challengeMessage : message + "\n" + challengeMessage;
        }

        if (routeChoiceHintVisible)
        {
            message = string.IsNullOrEmpty(message)
                ? "Выберите маршрут: верхний — рискованный, нижний — безопасный"
                : message + "\nВыберите маршрут: верхний — рискованный, нижний — безопасный";
        }

        if (pickupNotificationRemaining > 0f && !string.IsNullOrEmpty(pickupNotification))
        {
            message = string.IsNullOrEmpty(message) ? pickupNotification : message + "\n" + pickupNotification;
        }

        return message;
    }

    /// <summary>
    /// Both wind events share this handler, so the bool is ignored and the current flags are read
    /// from the controller instead.
    /// </summary>
    private void HandleWindStateChanged(bool state)
    {
        RefreshWindWarning();
    }

    private void CacheWindWarningVisuals()
    {
        windWarningBackground = windWarningRoot != null ? windWarningRoot.GetComponent<Image>() : null;
        windWarningRect = windWarningRoot != null ? windWarningRoot.GetComponent<RectTransform>() : null;
        if (windWarningBackground != null) windWarningBaseColor = windWarningBackground.color;
        if (windWarningRect != null) windWarningBaseScale = windWarningRect.localScale;
        if (windWarningText != null) windWarningBaseTextColor = windWarningText.color;
    }

    private void UpdateWindWarningVisuals()
    {
        if (windWarningRoot == null) return;
        bool windWarning = windController != null && windController.IsWarning;
        bool windActive = windController != null && windController.IsWindActive;
        bool showPickup = pickupNotificationRemaining > 0f && !string.IsNullOrEmpty(pickupNotification);
        bool showWind = windWarning || windActive;
        bool shouldShow = showWind || challengeMessageVisible || routeChoiceHintVisible || showPickup;

        SetActive(windWarningRoot, shouldShow);
        if (!shouldShow)
        {
            RestoreWindWarningVisuals();
            return;
        }

        if (windWarningText != null)
        {
            windWarningText.text = BuildWarningMessage(showWind);
        }

        // Active wind pulses fastest and a warning pulses at medium speed. The slow 2.8 rate
        // applies when only the challenge, hint or pickup sources keep the panel up.
        float pulseSpeed = windActive ? 8.5f : windWarning ? 4.2f : 2.8f;
        // Sine remapped into the 0..1 range.
        float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * pulseSpeed);

        if (windWarningBackground != null)
        {
            Color quietColor = windActive
                ? new Color(0.025f, 0.032f, 0.04f, 0.96f)
                : windWarning
                    ? new Color(0.075f, 0.045f, 0.028f, 0.93f)
                    : new Color(0.035f, 0.055f, 0.065f, 0.94f);
            Color glowColor = windActive
                ? new Color(0.12f, 0.075f, 0.045f, 0.98f)
                : windWarning
                    ? new Color(0.2f, 0.085f, 0.025f, 0.96f)
                    : new Color(0.08f, 0.18f, 0.2f, 0.96f);
            // The background moves at most 48% of the way toward the glow colour at the pulse
            // peak.
            windWarningBackground.color = Color.Lerp(quietColor, glowColor, pulse * 0.48f);
        }

        if (windWarningText != null)
        {
            Color normalText = new Color(1f, 0.72f, 0.3f, 1f);
            Color hotText = new Color(1f, 0.9f, 0.58f, 1f);
            windWarningText.color = Color.Lerp(normalText, hotText, pulse * 0.65f);
        }

        if (windWarningRect != null)
        {
            float pulseStrength = windActive ? 0.035f : 0.016f;
            // At pulse 1 with active wind, the panel grows to 1.035 times its cached base scale,
            // otherwise to at most 1.016 times.
            windWarningRect.localScale = windWarningBaseScale * (1f + pulse * pulseStrength);
        }
    }

    private void RestoreWindWarningVisuals()
    {
        if (windWarningBackground != null) windWarningBackground.color = windWarningBaseColor;
        if (windWarningText != null) windWarningText.color = windWarningBaseTextColor;
        if (windWarningRect != null) windWarningRect.localScale = windWarningBaseScale;
    }

    public void OnRetryButtonClicked()
    {
        if (gameManager != null) gameManager.Retry();
    }

    public void OnMainMenuButtonClicked()
    {
        if (gameManager != null) gameManager.ReturnToMainMenu();
    }

    private static string FormatTime(float seconds)
    {
        // Rounds up and floors at zero: 59.2 becomes 60, shown as "01:00", 125 shows as "02:05",
        // and negative values show "00:00". Minutes are not capped, so 6000 shows as "100:00".
        int wholeSeconds = Mathf.Max(0, Mathf.CeilToInt(seconds));
        return (wholeSeconds / 60).ToString("00") + ":" + (wholeSeconds % 60).ToString("00");
    }

    private static void SetActive(GameObject target, bool active)
    {
        // Skips null targets and calls that would not change the state.
        if (target != null && target.activeSelf != active) target.SetActive(active);
    }

    private void OnDestroy()
    {
        // Detaches from the meter and controller so they stop invoking this destroyed view.
        if (flameMeter != null) flameMeter.ValueChanged -= SetFlame;
        if (windController != null)
        {
            windController.WarningStateChanged -= HandleWindStateChanged;
            windController.WindActiveStateChanged -= HandleWindStateChanged;
        }
    }
}
