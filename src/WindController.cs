/*
 * Runs a repeating wind cycle of waiting, warning and gust phases with random lengths, strength
 * and direction. The current state is exposed through properties and two change events. Update
 * uses frame time only after SetRunning(true), calling AdvancePhase whenever a phase's time runs
 * out. PrepareNextGust rolls the gust at the start of the warning, so the warning already knows
 * its direction and strength. SetWarning and SetWindActive raise events and play sounds only on
 * real changes.
 */
using UnityEngine;

/// <summary>
/// Owns a timed wind cycle and publishes its state for gameplay and UI readers.
/// </summary>
[DisallowMultipleComponent]
public sealed class WindController : MonoBehaviour
{
    /// <summary>
    /// Limits how many phases one long frame can pass through; time left after the cap is dropped.
    /// </summary>
    private const int MaxPhaseTransitionsPerFrame = 8;

    [Header("Wind cycle")]
    [SerializeField, Min(6f)] private float intervalBetweenGusts = 15f;
    [SerializeField, Min(0f)] private float intervalVariation = 4f;
    [SerializeField, Min(1f)] private float warningDuration = 2.2f;
    [SerializeField, Min(0.5f)] private float gustDuration = 2.4f;
    [SerializeField, Min(0f)] private float gustDurationVariation = 0.65f;

    [Header("Gust strength")]
    [SerializeField, Min(0.1f)] private float minimumGustStrength = 1.15f;
    [SerializeField, Min(0.1f)] private float maximumGustStrength = 1.85f;
    [SerializeField, Min(0.1f)] private float strongGustThreshold = 1.55f;

    [Header("Wind direction")]
    [SerializeField] private Vector2 windDirection = Vector2.right;
    [SerializeField] private bool randomizeWindDirection = true;
    [SerializeField, Range(0f, 180f)] private float directionVariationDegrees = 180f;

    private enum CyclePhase
    {
        Waiting,
        Warning,
        Gust
    }

    private CyclePhase _phase;
    private float _timeRemaining;
    private float _plannedGustDuration;
    private Vector2 _currentWindDirection = Vector2.right;
    private bool _isRunning;

    public event System.Action<bool> WarningStateChanged;
    public event System.Action<bool> WindActiveStateChanged;

    public bool IsWarning { get; private set; }
    public bool IsWindActive { get; private set; }
    /// <summary>
    /// A near-zero direction falls back to right.
    /// </summary>
    public Vector2 WindDirection => _currentWindDirection.sqrMagnitude > 0.0001f ? _currentWindDirection.normalized : Vector2.right;
    public float CurrentGustStrength { get; private set; }
    public bool IsStrongGust => CurrentGustStrength >= strongGustThreshold;

    public string DirectionArrow
    {
        get
        {
            // Example: direction (0, 1) gives 90°, which is octant 2 and the up arrow. 350° rounds
            // to octant 8, which wraps to 0 and the right arrow.
            float angle = Mathf.Repeat(Mathf.Atan2(WindDirection.y, WindDirection.x) * Mathf.Rad2Deg, 360f);
            int octant = Mathf.RoundToInt(angle / 45f) % 8;
            switch (octant)
            {
                case 0: return "→";
                case 1: return "↗";
                case 2: return "↑";
                case 3: return "↖";
                case 4: return "←";
                case 5: return "↙";
                case 6: return "↓";
                default: return "↘";
            }
        }
    }

    public string StatusMessage
    {
        get
        {
            if (IsWarning)
            {
                // Strength is already rolled during the warning, so the strong variant can appear
                // before the gust starts.
                return (IsStrongGust ? "СИЛЬНЫЙ ВЕТЕР ПОДНИМАЕТСЯ " : "ВЕТЕР ПОДНИМАЕТСЯ ") + DirectionArrow + " · УКРОЙТЕСЬ ИЛИ ДЕРЖИТЕ SPACE";
            }

            if (IsWindActive)
            {
                return (IsStrongGust ? "СИЛЬНЫЙ ПОРЫВ" : "ПОРЫВ СЕРОГО ВЕТРА") + " " + DirectionArrow + " · УКРОЙТЕСЬ ИЛИ УДЕРЖИВАЙТЕ ПРОБЕЛ";
            }

            // Empty while waiting between gusts.
            return string.Empty;
        }
    }

    private void Awake()
    {
        ResetCycle();
    }

    private void Update()
    {
        if (!_isRunning)
        {
            return;
        }

        // Frame time carries across transitions: with 0.01 s left in a phase and a 0.03 s frame,
        // the phase advances and the extra 0.02 s is charged to the next phase.
        float remaining = Time.deltaTime;

        for (int transition = 0; transition < MaxPhaseTransitionsPerFrame; transition++)
        {
            // Strictly greater, so time that exactly matches the remainder also triggers the
            // transition.
            if (_timeRemaining > remaining)
            {
                _timeRemaining -= remaining;
                return;
            }

            remaining -= _timeRemaining;
            AdvancePhase();

            if (remaining <= 0f)
            {
                return;
            }
        }
    }

    public void SetRunning(bool isRunning)
    {
        // Repeating the same value does not restart the cycle.
        if (_isRunning == isRunning)
        {
            return;
        }

        _isRunning = isRunning;
        // Both starting and stopping reset to a fresh waiting phase and clear any active flags,
        // raising their events.
        ResetCycle();
    }

    public void ResetCycle()
    {
        _phase = CyclePhase.Waiting;
        _timeRemaining = GetNextWaitDuration();
        _plannedGustDuration = 0f;
        CurrentGustStrength = 0f;
        _currentWindDirection = GetBaseDirection();
        SetWarning(false);
        SetWindActive(false);
    }

    private void AdvancePhase()
    {
        switch (_phase)
        {
            case CyclePhase.Waiting:
                PrepareNextGust();
                _phase = CyclePhase.Warning;
                // The 1 s floor matches the minimum that OnValidate enforces.
                _timeRemaining = Mathf.Max(1f, warningDuration);
                SetWarning(true);
                break;

            case CyclePhase.Warning:
                _phase = CyclePhase.Gust;
                _timeRemaining = _plannedGustDuration;
                // The warning ends before the wind turns on, so listeners see the warning-off
                // event first.
                SetWarning(false);
                SetWindActive(true);
                break;

            case CyclePhase.Gust:
                _phase = CyclePhase.Waiting;
                SetWindActive(false);
                CurrentGustStrength = 0f;
                // The direction returns to the base value until the next warning rolls a new one.
                _currentWindDirection = GetBaseDirection();
                _timeRemaining = GetNextWaitDuration();
                break;
        }
    }

    private void PrepareNextGust()
    {
        CurrentGustStrength = Random.Range(minimumGustStrength, maximumGustStrength);
        // Example: 2.4 ± 0.65 gives a gust of 1.75 to 3.05 s, never below 0.6.
        _plannedGustDuration = Mathf.Max(0.6f, gustDuration + Random.Range(-gustDurationVariation, gustDurationVariation));

        Vector2 baseDirection = GetBaseDirection();
        // With a 180° range, any direction can come up; an offset of 90° turns right into up.
        float directionOffset = randomizeWindDirection
            ? Random.Range(-directionVariationDegrees, directionVariationDegrees)
            : 0f;

        _currentWindDirection = (Quaternion.Euler(0f, 0f, directionOffset) * baseDirection).normalized;
    }

    private float GetNextWaitDuration()
    {
        // Example: 15 ± 4 gives a wait of 11 to 19 s, never below 6.
        return Mathf.Max(6f, intervalBetweenGusts + Random.Range(-intervalVariation, intervalVariation));
    }

    private Vector2 GetBaseDirection()
    {
        return windDirection.sqrMagnitude > 0.0001f ? windDirection.normalized : Vector2.right;
    }

    private void SetWarning(bool value)
    {
        if (IsWarning == value)
        {
            return;
        }

        IsWarning = value;
        if (IsWarning)
        {
            AudioManager.PlayWindWarning();
        }

        WarningStateChanged?.Invoke(IsWarning);
    }

    private void SetWindActive(bool value)
    {
        if (IsWindActive == value)
        {
            return;
        }

        IsWindActive = value;
        if (IsWindActive)
        {
            AudioManager.PlayWindGust();
        }

        WindActiveStateChanged?.Invoke(IsWindActive);
    }

    private void OnValidate()
    {
        intervalBetweenGusts = Mathf.Max(6f, intervalBetweenGusts);
        // Keeps the variation small enough that the interval minus the variation does not drop
        // under 6.
        intervalVariation = Mathf.Clamp(intervalVariation, 0f, intervalBetweenGusts - 6f);

        warningDuration = Mathf.Max(1f, warningDuration);

        gustDuration = Mathf.Max(0.5f, gustDuration);
        gustDurationVariation = Mathf.Clamp(gustDurationVariation, 0f, gustDuration - 0.5f);

        minimumGustStrength = Mathf.Max(0.1f, minimumGustStrength);
        maximumGustStrength = Mathf.Max(minimumGustStrength, maximumGustStrength);
        // Keeps the threshold inside the strength range, so strong gusts remain possible.
        strongGustThreshold = Mathf.Clamp(strongGustThreshold, minimumGustStrength, maximumGustStrength);

        directionVariationDegrees = Mathf.Clamp(directionVariationDegrees, 0f, 180f);

        if (windDirection.sqrMagnitude < 0.0001f)
        {
            windDirection = Vector2.right;
        }
        else
        {
            // Stores the base direction normalized; a zero vector is replaced with right instead.
            windDirection.Normalize();
        }
    }
}
