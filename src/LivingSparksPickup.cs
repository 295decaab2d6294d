/*
 * A spawner must call Initialize after Awake; until then Update and TryCollect do nothing. Awake
 * fixes the trigger. Initialize stores references, clamps the reward and lifetime, and builds the
 * child sprites. Update ages and animates the sparks and destroys the object when time runs out.
 * TryCollect adds fuel, notifies the HUD and destroys the object. The resolved flag lets only one
 * of collection or expiry take effect.
 */
using UnityEngine;

/// <summary>
/// Cluster of five animated flame sparks that refuels the player once when touched.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(CircleCollider2D))]
public sealed class LivingSparksPickup : MonoBehaviour
{
    private FlameMeter flameMeter;
    private HUDView hudView;
    private CircleCollider2D pickupTrigger;
    /// <summary>
    /// Clamped in Initialize: the reward to no less than 0, the lifetime to at least 1 second.
    /// </summary>
    private float fuelReward;
    private float remainingLifetime;
    private bool initialized;
    /// <summary>
    /// Set once collection or expiry has happened. It blocks a second collection in the same frame,
    /// before the deferred Destroy removes the object.
    /// </summary>
    private bool resolved;

    /// <summary>
    /// Indexes line up with SparkOffsets, SparkScales and SparkColors, which all have five entries.
    /// </summary>
    private readonly SparkVisual[] visuals = new SparkVisual[5];

    private static readonly Vector2[] SparkOffsets = new Vector2[]
    {
        new Vector2(-0.78f, -0.14f),
        new Vector2(-0.40f, 0.48f),
        new Vector2(0.00f, -0.30f),
        new Vector2(0.40f, 0.42f),
        new Vector2(0.80f, -0.04f)
    };

    private static readonly float[] SparkScales = new float[]
    {
        1.05f, 0.98f, 1.12f, 1.02f, 0.94f
    };

    private static readonly Color[] SparkColors = new Color[]
    {
        new Color(1f, 0.38f, 0.055f, 1f),
        new Color(1f, 0.72f, 0.16f, 1f),
        new Color(1f, 0.50f, 0.075f, 1f),
        new Color(1f, 0.86f, 0.35f, 1f),
        new Color(0.96f, 0.18f, 0.035f, 1f)
    };

    private sealed class SparkVisual
    {
        public Transform Root;
        public SpriteRenderer Glow;
        public SpriteRenderer Core;
        public Vector3 BaseScale;
        public float Phase;
    }

    private void Awake()
    {
        pickupTrigger = GetComponent<CircleCollider2D>();
        pickupTrigger.enabled = true;
        pickupTrigger.isTrigger = true;
        // The radius is set here in local units, whatever the component held before. isTrigger
        // makes contacts arrive through the trigger callbacks below.
        pickupTrigger.radius = 1.85f;
    }

    public void Initialize(
        FlameMeter meter,
        HUDView hud,
        float reward,
        float lifetime,
        Sprite glowSprite,
        Sprite coreSprite,
        Material sparkMaterial)
    {
        flameMeter = meter;
        hudView = hud;
        fuelReward = Mathf.Max(0f, reward);
        remainingLifetime = Mathf.Max(1f, lifetime);

        // Missing art destroys the object before initialized is set, so it never animates or
        // collects.
        if (glowSprite == null || coreSprite == null || sparkMaterial == null)
        {
            Debug.LogError(
                "LivingSparksPickup: required Last Ember spark art references are missing.",
                this);
            Destroy(gameObject);
            return;
        }

        BuildVisuals(glowSprite, coreSprite, sparkMaterial);
        initialized = true;
    }

    private void Update()
    {
        if (!initialized || resolved)
        {
            return;
        }

        remainingLifetime -= Time.deltaTime;
        if (remainingLifetime <= 0f)
        {
            resolved = true;
            Destroy(gameObject);
            return;
        }

        float time = Time.time;

        for (int i = 0; i < visuals.Length; i++)
        {
            SparkVisual visual = visuals[i];
            if (visual == null || visual.Root == null)
            {
                continue;
            }

            // The pulse spans 0.72 to 1.04 of the base scale, with a frequency that differs per
            // index so the sparks beat out of step. For i = 2 it is 4.4 + 0.62 = 5.02 radians per
            // second.
            float pulse = 0.88f + 0.16f * Mathf.Sin(
                time * (4.4f + i * 0.31f) + visual.Phase);
            // coreFlicker ranges from 0.64 to 1.0. That gives glow alpha between about 0.80 and
            // 0.92, and a core blended 0.32 to 0.40 toward white.
            float coreFlicker = 0.82f + 0.18f * Mathf.Sin(
                time * (8.3f + i * 0.47f) + visual.Phase * 1.7f);
            Vector2 drift = new Vector2(
                Mathf.Sin(time * 1.7f + visual.Phase) * 0.10f,
                Mathf.Sin(time * 2.15f + visual.Phase) * 0.15f);

            // The position is rebuilt from the base offset each frame, so drift stays within ±0.10
            // in x and ±0.15 in y instead of accumulating.
            visual.Root.localPosition = (Vector3)(SparkOffsets[i] + drift);
            visual.Root.localScale = visual.BaseScale * pulse;
            visual.Glow.color = new Color(
                SparkColors[i].r,
                SparkColors[i].g,
                SparkColors[i].b,
                Mathf.Lerp(0.60f, 0.92f, coreFlicker));
            visual.Core.color = Color.Lerp(SparkColors[i], Color.white, 0.18f + coreFlicker * 0.22f);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        TryCollect(other);
    }

    /// <summary>
    /// Stay also tries to collect. A player already inside while the meter was full therefore
    /// collects once the meter drops below its maximum.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        TryCollect(other);
    }

    private void TryCollect(Collider2D other)
    {
        if (!initialized || resolved || flameMeter == null || other == null)
        {
            return;
        }

        PlayerController player = other.GetComponentInParent<PlayerController>();
        // At a full meter nothing happens and the sparks remain, waiting for the player to use
        // some fuel.
        if (player == null || !player.IsGameplayActive || flameMeter.Current >= flameMeter.Maximum)
        {
            return;
        }

        float fuelBefore = flameMeter.Current;
        flameMeter.AddFuel(fuelReward);
        float collectedFuel = flameMeter.Current - fuelBefore;
        // A gain of 0.01 or less counts as none and keeps the sparks. For example, if the meter
        // accepts only 0.005 of a reward of 5, nothing is collected.
        if (collectedFuel <= 0.01f)
        {
            return;
        }

        resolved = true;
        flameMeter.RegisterSuccessfulFuelPickup();
        AudioManager.PlayLivingSparks();

        if (pickupTrigger != null)
        {
            // Disabling the trigger stops further Stay callbacks before Destroy removes the object
            // at the end of the frame.
            pickupTrigger.enabled = false;
        }

        if (hudView != null)
        {
            // The notification shows the fuel actually gained, rounded, so a gain of 7.6 shows as
            // +8.
            hudView.ShowPickupNotification(
                "+" + Mathf.RoundToInt(collectedFuel) + " ТОПЛИВА · ЖИВЫЕ ИСКРЫ СОБРАНЫ",
                3.0f);
        }

        Destroy(gameObject);
    }

    private void BuildVisuals(Sprite glowSprite, Sprite coreSprite, Material sparkMaterial)
    {
        for (int i = 0; i < visuals.Length; i++)
        {
            // Each spark is a child root holding a larger glow drawn beneath a flame (sorting
            // orders 48 and 49). Update animates the root's position and scale.
            GameObject sparkObject = new GameObject("LivingSpark_" + (i + 1));
            Transform sparkRoot = sparkObject.transform;
            sparkRoot.SetParent(transform, false);
            sparkRoot.localPosition = (Vector3)SparkOffsets[i];
            float localScale = SparkScales[i];
            sparkRoot.localScale = new Vector3(localScale, localScale, 1f);

            SpriteRenderer glow = CreateSpriteRenderer(
                "Glow", sparkRoot, glowSprite, sparkMaterial, SparkColors[i], 48);
            glow.transform.localScale = new Vector3(2.55f, 2.55f, 1f);
            glow.transform.localPosition = new Vector3(-0.816f, -0.714f, 0f);

            SpriteRenderer core = CreateSpriteRenderer(
                "Flame", sparkRoot, coreSprite, sparkMaterial, SparkColors[i], 49);
            core.transform.localScale = new Vector3(1.55f, 1.55f, 1f);
            core.transform.localPosition = new Vector3(-0.434f, -0.434f, -0.01f);

            // BaseScale keeps the per-spark scale so the pulse multiplies it each frame instead of
            // compounding. Phase spaces the sparks 1.47 radians apart.
            visuals[i] = new SparkVisual
            {
                Root = sparkRoot,
                Glow = glow,
                Core = core,
                BaseScale = sparkRoot.localScale,
                Phase = i * 1.47f
            };
        }
    }

    private static SpriteRenderer CreateSpriteRenderer(
        string objectName,
        Transform parent,
        Sprite sprite,
        Material material,
        Color tint,
        int sortingOrder)
    {
        GameObject child = new GameObject(objectName, typeof(SpriteRenderer));
        child.transform.SetParent(parent, false);

        SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();
        renderer.sprite = sprite;
        // sharedMaterial gives every spark the same material without creating per-renderer
        // instances.
        renderer.sharedMaterial = material;
        renderer.color = tint;
        renderer.sortingLayerName = "Default";
        renderer.sortingOrder = sortingOrder;
        renderer.maskInteraction = SpriteMaskInteraction.None;
        return renderer;
    }
}
