/*
 * Cycles a hazard through warning, active and safe phases on a repeating timer, and drains the
 * flame meter while the player touches it in the active phase. Update adds frame time only after
 * SetRunning(true), and EvaluatePhase maps that time plus phaseOffset into the cycle. ApplyState
 * then pushes the phase to the public flags, the collider and the sprite colour. Awake, stopping
 * and OnDisable all force the safe state, which also turns the collider off.
 */
using UnityEngine;

/// <summary>
/// Drives a looping pressure pulse: calm light -> warning glow -> active damage.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider2D))]
public sealed class PulseHazard : MonoBehaviour
{
    [Header("Pulse timing")]
    [SerializeField, Min(0.5f)] private float cycleDuration = 3.6f;
    /// <summary>
    /// Warning takes the start of each cycle, active follows at once, and whatever remains of
    /// cycleDuration is the safe phase.
    /// </summary>
    [SerializeField, Min(0f)] private float warningDuration = 0.72f;
    [SerializeField, Min(0f)] private float activeDuration = 1.28f;

    [Header("References")]
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private BoxCollider2D obstacleCollider;
    [SerializeField] private FlameMeter flameMeter;
    /// <summary>
    /// Shifts this hazard's position in the cycle, so hazards started together can pulse out of
    /// step.
    /// </summary>
    [SerializeField, Min(0f)] private float phaseOffset;

    [Header("Contact damage")]
    [SerializeField, Min(0f)] private float damagePerSecond = 14f;

    [SerializeField] private Color safeColor = new Color(0.25f, 0.30f, 0.36f, 1f);
    [SerializeField] private Color warningColor = new Color(1f, 0.68f, 0.20f, 1f);
    [SerializeField] private Color activeColor = new Color(1f, 0.18f, 0.07f, 1f);

    private bool running;
    private float elapsed;

    public bool IsWarning { get; private set; }
    public bool IsActive { get; private set; }

    private void Awake()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        if (obstacleCollider == null)
        {
            obstacleCollider = GetComponent<BoxCollider2D>();
        }

        // Keeps the collider off and the safe colour shown until SetRunning(true) is called.
        ApplyState(false, false);
    }

    private void Update()
    {
        if (!running)
        {
            return;
        }

        elapsed += Time.deltaTime;
        EvaluatePhase();
    }

    public void SetRunning(bool isRunning)
    {
        running = isRunning;
        // Each start or stop restarts the cycle, so the first evaluation lands at phaseOffset.
        elapsed = 0f;
        if (!running)
        {
            ApplyState(false, false);
            return;
        }

        // Evaluates at once, so the state is correct in this frame rather than after the next
        // Update.
        EvaluatePhase();
    }

    private void EvaluatePhase()
    {
        // Example: with cycle 3.6, warning 0.72, active 1.28, offset 0 and elapsed 5.0, position
        // is 1.4, which is in the active window [0.72, 2.0).
        float position = Mathf.Repeat(elapsed + phaseOffset, Mathf.Max(0.5f, cycleDuration));
        bool warning = position < warningDuration;
        bool active = position >= warningDuration && position < warningDuration + activeDuration;
        ApplyState(warning, active);
    }

    private void ApplyState(bool warning, bool active)
    {
        IsWarning = warning;
        IsActive = active;

        if (obstacleCollider != null)
        {
            // The collider exists only in the active phase, so contact callbacks can only happen
            // then.
            obstacleCollider.enabled = active;
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.color = active ? activeColor : warning ? warningColor : safeColor;
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (!running || !IsActive || flameMeter == null)
        {
            return;
        }

        bool touchedPlayer = collision.collider.GetComponentInParent<PlayerController>() != null
            || collision.otherCollider.GetComponentInParent<PlayerController>() != null;
        if (touchedPlayer)
        {
            // Damage is scaled per physics step: at 14 per second and a 0.02 s step, each call
            // applies 0.28.
            flameMeter.ApplyHazardDamage(damagePerSecond * Time.fixedDeltaTime);
        }
    }

    private void OnDisable()
    {
        // Re-enabling does not restart the pulse; SetRunning(true) must be called again.
        running = false;
        ApplyState(false, false);
    }

    private void OnValidate()
    {
        cycleDuration = Mathf.Max(0.5f, cycleDuration);
        warningDuration = Mathf.Clamp(warningDuration, 0f, cycleDuration);
        // Keeps warning plus active within one cycle, e.g. cycle 3.6 with warning 3.0 limits
        // active to 0.6.
        activeDuration = Mathf.Clamp(activeDuration, 0f, cycleDuration - warningDuration);
        damagePerSecond = Mathf.Max(0f, damagePerSecond);
    }
}
