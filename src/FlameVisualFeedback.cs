/*
 * Drives the flame's visual response to fuel level, growth stage, wind and fuel pickups by
 * adjusting the existing sprite, 2D light and spark particle system each frame. Update reads the
 * meter, wind controller and player. It builds a target scale, rotation, colour and light
 * intensity, and eases the renderer toward them with a frame-rate-independent blend. It then hands
 * off to UpdateAmbientSparks for timed spark emission. Pickup events set a flash timer that Update
 * counts down, and they also fire an immediate spark burst through EmitSparks. A screen-space
 * streak particle system is built on demand under the main camera, and its rate and velocity are
 * retuned every frame from the wind state, while OnDisable puts back the base values captured in
 * Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Adds lightweight fuel and wind reactions to the existing flame without replacing
/// its renderer, light, particles, or movement controller.
/// </summary>
[DisallowMultipleComponent]
public sealed class FlameVisualFeedback : MonoBehaviour
{
    [Header("Gameplay references")]
    [SerializeField] private FlameMeter flameMeter;
    [SerializeField] private WindController windController;
    [SerializeField] private PlayerController playerController;
    /// <summary>
    /// OnEnable subscribes each non-null, distinct entry. The array defaults to empty rather than
    /// null, so the loop simply runs zero times.
    /// </summary>
    [SerializeField] private FuelPickup[] fuelPickups = new FuelPickup[0];

    [Header("Existing visual references")]
    [SerializeField] private SpriteRenderer flameRenderer;
    [SerializeField] private Light2D flameLight;
    [SerializeField] private ParticleSystem sparkParticles;

    [Header("Fuel thresholds")]
    [SerializeField, Range(0f, 1f)] private float highFuelThreshold = 0.65f;
    /// <summary>
    /// Fuel below this value is in the low tier. Update also divides by it to get low-fuel
    /// pressure, with a 0.01 floor guarding against zero.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float lowFuelThreshold = 0.30f;

    [Header("Growth stage visuals")]
    [SerializeField, Min(1f)] private float steadySparkScaleMultiplier = 1.10f;
    [SerializeField, Min(1f)] private float lastFlameScaleMultiplier = 1.22f;
    [SerializeField, Min(1f)] private float lastFlameHeightMultiplier = 1.08f;
    [SerializeField, Range(0f, 1f)] private float steadySparkColorBlend = 0.42f;
    [SerializeField, Range(0f, 1f)] private float lastFlameColorBlend = 0.64f;
    [SerializeField] private Color steadySparkFlameColor = new Color(1f, 0.72f, 0.24f);
    [SerializeField] private Color lastFlameFlameColor = new Color(1f, 0.52f, 0.12f);
    [SerializeField] private Color steadySparkLightColor = new Color(1f, 0.76f, 0.38f);
    [SerializeField] private Color lastFlameLightColor = new Color(1f, 0.58f, 0.20f);

    [Header("Flame size")]
    [SerializeField, Min(0.1f)] private float highFuelScale = 1.18f;
    [SerializeField, Min(0.1f)] private float mediumFuelScale = 0.92f;
    [SerializeField, Min(0.1f)] private float lowFuelScale = 0.62f;
    [SerializeField, Min(0.1f)] private float pickupScaleBoost = 1.32f;
    /// <summary>
    /// Rate of the exponential easing in Update. At 9 and a 60 fps frame, each frame closes about
    /// 14% of the gap to the target; a value of 0 freezes scale, rotation and colours.
    /// </summary>
    [SerializeField, Min(0f)] private float visualSmoothSpeed = 9f;

    [Header("Flame colours")]
    [SerializeField] private Color highFuelColor = new Color(1f, 0.86f, 0.52f);
    [SerializeField] private Color mediumFuelColor = new Color(1f, 0.57f, 0.20f);
    [SerializeField] private Color lowFuelColor = new Color(0.92f, 0.27f, 0.10f);
    /// <summary>
    /// Alpha factor at empty fuel. Update lerps from this to 1 as fuel rises, so at fuel 0.5 the
    /// colour's alpha is multiplied by 0.71.
    /// </summary>
    [SerializeField, Range(0.05f, 1f)] private float lowFuelMinimumAlpha = 0.42f;

    [Header("Flicker and sway")]
    [SerializeField, Min(0f)] private float swayAngle = 4f;
    [SerializeField, Min(0f)] private float swayFrequency = 3.2f;
    [SerializeField, Min(0f)] private float highFuelFlicker = 0.035f;
    [SerializeField, Min(0f)] private float lowFuelFlicker = 0.28f;
    [SerializeField, Min(0f)] private float lowFuelJitterAngle = 9f;
    [SerializeField, Min(0f)] private float windJitterAngle = 8f;
    [SerializeField, Min(0.1f)] private float flickerNoiseFrequency = 7f;
    [SerializeField, Min(0f)] private float windNoiseFrequencyMultiplier = 2.2f;

    [Header("Wind and shelter")]
    [SerializeField, Min(0f)] private float maximumWindLeanAngle = 25f;
    /// <summary>
    /// Scales both the wind lean and the sideways push on sparks while the player is sheltered.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float shelterWindMultiplier = 0.16f;
    /// <summary>
    /// Scales idle sway and noise jitter while sheltered, so the flame moves less but still moves.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float shelterMotionMultiplier = 0.38f;
    [SerializeField, Min(0f)] private float windSparkInfluence = 1.25f;
    [SerializeField, Min(1f)] private float gustSparkSpeedMultiplier = 1.35f;
    /// <summary>
    /// Used in place of gust strength for lean and spark drift while only a warning is active.
    /// </summary>
    [SerializeField, Min(0f)] private float warningSparkInfluence = 0.55f;
    [SerializeField, Min(0f)] private float warningFlickerBoost = 0.07f;

    [Header("Visible Grey Wind")]
    [SerializeField] private bool createVisibleWindFX = true;
    [SerializeField, Min(0f)] private float warningWindRate = 16f;
    [SerializeField, Min(0f)] private float gustWindRate = 90f;
    [SerializeField, Min(0f)] private float strongGustWindRate = 150f;
    [SerializeField, Min(0f)] private float warningWindSpeed = 2.5f;
    [SerializeField, Min(0f)] private float gustWindSpeed = 6f;
    [SerializeField, Min(0f)] private float strongGustWindSpeed = 10f;
    [SerializeField, Min(0.1f)] private float windStreakLifetime = 1.1f;
    [SerializeField] private Color windStreakColor = new Color(0.68f, 0.70f, 0.69f, 0.38f);
    [SerializeField] private Color windStreakHighlight = new Color(1f, 0.73f, 0.42f, 0.46f);

    [Header("Ambient sparks")]
    [SerializeField, Min(0.05f)] private float highFuelSparkInterval = 0.48f;
    [SerializeField, Min(0.05f)] private float mediumFuelSparkInterval = 1.15f;
    [SerializeField, Min(0.05f)] private float lowFuelSparkInterval = 2.7f;
    [SerializeField, Min(1)] private int highFuelSparkCount = 2;
    [SerializeField, Min(1)] private int mediumFuelSparkCount = 1;
    [SerializeField, Min(1)] private int lowFuelSparkCount = 1;
    [SerializeField, Min(0f)] private float sparkSpeed = 1.15f;
    [SerializeField, Min(0f)] private float sparkSpread = 0.45f;
    [SerializeField, Min(0.001f)] private float sparkSize = 0.055f;
    [SerializeField, Min(0.01f)] private float sparkLifetime = 0.48f;
    [SerializeField] private Color sparkColor = new Color(1f, 0.38f, 0.055f);
    [SerializeField] private Color sparkGoldColor = new Color(1f, 0.66f, 0.12f);
    [SerializeField] private Color sparkYellowColor = new Color(1f, 0.92f, 0.42f);
    [SerializeField] private Color sparkRedColor = new Color(0.95f, 0.13f, 0.018f);
    [SerializeField] private Color weakSparkColor = new Color(1f, 0.25f, 0.045f, 0.48f);
    [SerializeField, Min(0f)] private float pickupSparkSideSpread = 0.90f;
    /// <summary>
    /// Stretches the ambient spark interval while sheltered. It is kept at 1 or above, so shelter
    /// never makes sparks more frequent.
    /// </summary>
    [SerializeField, Min(1f)] private float shelterSparkIntervalMultiplier = 1.35f;

    [Header("Fuel pickup burst")]
    [SerializeField, Min(0.05f)] private float pickupFlashDuration = 0.28f;
    [SerializeField, Min(1)] private int pickupSparkCount = 9;
    [SerializeField, Min(0f)] private float pickupSparkSpeed = 2.3f;
    [SerializeField, Min(0f)] private float pickupLightBoost = 0.45f;
    [SerializeField] private Color pickupFlashColor = new Color(1f, 0.97f, 0.78f);
    [SerializeField] private Color pickupSparkColor = new Color(1f, 0.82f, 0.28f);

    /// <summary>
    /// Pickups this component is currently subscribed to, so OnDisable removes exactly those
    /// handlers. A pickup listed twice in the array is added only once.
    /// </summary>
    private readonly HashSet<FuelPickup> subscribedPickups = new HashSet<FuelPickup>();
    /// <summary>
    /// Created by EnsureVisibleWindSystem. While it is null, creation is attempted again every
    /// frame.
    /// </summary>
    private ParticleSystem windStreakParticles;
    /// <summary>
    /// Camera the streaks are parented to, read from Camera.main when the streaks are created.
    /// </summary>
    private Camera windCamera;

    /// <summary>
    /// Scale, colour and light values captured in Awake. Update builds its targets from them, and
    /// RestoreBaseVisuals writes them back.
    /// </summary>
    private Vector3 baseFlameScale;
    private Color baseFlameColor;
    private Color baseLightColor = Color.white;
    private float baseLightIntensity = 1f;
    /// <summary>
    /// Seconds left in the pickup flash. HandleFuelCollected sets it and Update counts it down.
    /// </summary>
    private float pickupFlashRemaining;
    /// <summary>
    /// Countdown to the next ambient spark burst. It is randomised in OnEnable and after each
    /// burst.
    /// </summary>
    private float sparkTimer;
    /// <summary>
    /// Perlin noise row for this instance, so separate flames flicker out of step with each other.
    /// </summary>
    private float noiseSeed;

    /// <summary>
    /// Captures the untouched visuals before any frame modifies them, so later restores return to
    /// the authored look.
    /// </summary>
    private void Awake()
    {
        if (flameRenderer != null)
        {
            baseFlameScale = flameRenderer.transform.localScale;
            baseFlameColor = flameRenderer.color;
        }

        if (flameLight != null)
        {
            baseLightIntensity = flameLight.intensity;
            baseLightColor = flameLight.color;
        }

        // The remainder keeps the seed bounded. For example, an instance ID of -12345 gives 2345,
        // which times 0.0137 is about 32.13, used as the noise y coordinate.
        noiseSeed = Mathf.Abs(GetInstanceID() % 10000) * 0.0137f;
    }

    private void OnEnable()
    {
        if (flameMeter != null)
        {
            // Re-reads the light intensity on each enable, but only when a meter is assigned.
            baseLightIntensity = flameLight != null ? flameLight.intensity : baseLightIntensity;
        }

        // Starts each enable with an empty set. OnDisable has already removed the previous
        // handlers.
        subscribedPickups.Clear();

        if (fuelPickups != null)
        {
            for (int i = 0; i < fuelPickups.Length; i++)
            {
                FuelPickup pickup = fuelPickups[i];

                // Add returns false for a pickup already in the set, so a duplicate entry gets one
                // handler and one burst per collection.
                if (pickup != null && subscribedPickups.Add(pickup))
                {
                    pickup.FuelCollected += HandleFuelCollected;
                }
            }
        }

        // Starts the existing spark system only if its object is active in the hierarchy and the
        // system is not already playing.
        if (sparkParticles != null &&
            sparkParticles.gameObject.activeInHierarchy &&
            !sparkParticles.isPlaying)
        {
            sparkParticles.Play();
        }

        // A random first delay, so the first ambient burst does not land on the first frame.
        sparkTimer = Random.Range(0.12f, 0.50f);
    }

    private void Update()
    {
        // Wind state is read before the flame guard below, so streaks keep updating even without a
        // meter or renderer.
        bool windActive = windController != null && windController.IsWindActive;
        bool windWarning = windController != null && windController.IsWarning;
        float windGust = windController != null ? windController.CurrentGustStrength : 0f;

        UpdateVisibleWindFX(windActive, windWarning, windGust);

        // Both references are needed for everything below. If either is missing, neither the flame
        // nor the ambient sparks update.
        if (flameMeter == null || flameRenderer == null)
        {
            return;
        }

        float fuel = Mathf.Clamp01(flameMeter.NormalizedValue);
        bool sheltered = playerController != null && playerController.IsWindSheltered;

        // Rises from 0 at the low threshold to 1 at empty fuel. With a threshold of 0.30, fuel
        // 0.15 gives 0.5, and any fuel at or above 0.30 gives 0.
        float lowFuelPressure = 1f - Mathf.Clamp01(fuel / Mathf.Max(0.01f, lowFuelThreshold));
        // Noise is sampled faster in active wind (2.2 times by default) and during a warning (1.35
        // times), which makes the flicker busier.
        float noiseFrequency = flickerNoiseFrequency *
            (windActive ? windNoiseFrequencyMultiplier : windWarning ? 1.35f : 1f);
        // PerlinNoise returns roughly 0 to 1. Remapping it to about -1 to 1 lets it push jitter
        // both ways.
        float flickerNoise = Mathf.PerlinNoise(
            Time.time * noiseFrequency,
            noiseSeed) * 2f - 1f;
        // Flicker depth grows linearly as fuel falls: full fuel uses highFuelFlicker and empty
        // fuel uses lowFuelFlicker.
        float flickerAmount = Mathf.Lerp(highFuelFlicker, lowFuelFlicker, 1f - fuel);

        if (windActive)
        {
            // Active wind forces a minimum flicker of 0.12, rising to 0.19 as gust strength goes
            // from 1 to 1.85. For example, a gust of 1.425 gives 0.155.
            float strongWindFloor = 0.12f + Mathf.Clamp01((windGust - 1f) / 0.85f) * 0.07f;
            flickerAmount = Mathf.Max(flickerAmount, strongWindFloor);
        }
        else if (windWarning)
        {
            flickerAmount = Mathf.Max(flickerAmount, warningFlickerBoost);
        }

        // The pulse dips below 1 by the noise size times the depth: noise 0.5 with depth 0.28
        // gives 0.86. The clamp keeps extreme settings between 0.38 and 1.08.
        float flickerPulse = Mathf.Clamp(
            1f - Mathf.Abs(flickerNoise) * flickerAmount,
            0.38f,
            1.08f);
        float motionMultiplier = sheltered ? shelterMotionMultiplier : 1f;
        float idleSway = Mathf.Sin(Time.time * swayFrequency) * swayAngle * motionMultiplier;
        // Jitter is signed noise times an angle budget. With fuel at or above the low threshold
        // and no active wind, the budget is zero.
        float fuelJitter = flickerNoise *
            (lowFuelJitterAngle * lowFuelPressure + (windActive ? windJitterAngle : 0f)) *
            motionMultiplier;
        float windLean = 0f;

        if ((windActive || windWarning) && windController != null)
        {
            // Wind is expressed in this object's local frame, so the lean is measured about the
            // flame's own axes.
            Vector3 localWind = transform.InverseTransformDirection(
                new Vector3(windController.WindDirection.x, windController.WindDirection.y, 0f));
            float shelterWindMultiplierValue = sheltered ? shelterWindMultiplier : 1f;
            float influence = windActive
                ? Mathf.Max(1f, windGust)
                : warningSparkInfluence;
            // Only the sideways component counts, and negating it tilts the top downwind. With
            // local x of 1, angle 25, gust 1.4 and no shelter, the lean is -35 degrees; sheltered
            // at 0.16, it becomes -5.6.
            windLean = -Mathf.Clamp(localWind.x, -1f, 1f) *
                maximumWindLeanAngle *
                influence *
                shelterWindMultiplierValue;
        }

        FlameMeter.GrowthStage growthStage = flameMeter.CurrentGrowthStage;

        float fuelScale = GetFuelScale(fuel);
        float growthScale = GetGrowthScale(growthStage);
        // Flash weight runs from 1 to 0 over the flash. For example, 0.14 s left of 0.28 s gives
        // 0.5.
        float flash = pickupFlashDuration > 0f
            ? Mathf.Clamp01(pickupFlashRemaining / pickupFlashDuration)
            : 0f;
        // Fuel tier and growth stage multiply together. High fuel (1.18) at LastFlame (1.22) gives
        // about 1.44 times the base scale.
        Vector3 targetScale = baseFlameScale * (fuelScale * growthScale);
        // Flicker narrows the flame only sideways. Height gets a separate plus or minus 4%
        // breathing motion from the same noise.
        targetScale.x *= flickerPulse;
        targetScale.y *= GetGrowthHeightMultiplier(growthStage);
        targetScale.y *= Mathf.Lerp(0.96f, 1.04f, (flickerNoise + 1f) * 0.5f);
        // The pickup flash swells the whole flame by up to pickupScaleBoost, shrinking back as the
        // flash weight falls.
        targetScale *= Mathf.Lerp(1f, pickupScaleBoost, flash);

        // Rotation is rebuilt about Z alone from sway, jitter and lean, so any X or Y rotation on
        // the renderer is replaced.
        Quaternion targetRotation = Quaternion.Euler(0f, 0f, idleSway + fuelJitter + windLean);
        // Frame-rate-independent smoothing factor: at speed 9 and a 1/60 s frame, 1 - e^-0.15 is
        // about 0.14.
        float blend = 1f - Mathf.Exp(-visualSmoothSpeed * Time.deltaTime);

        Transform rendererTransform = flameRenderer.transform;
        rendererTransform.localScale = Vector3.Lerp(rendererTransform.localScale, targetScale, blend);
        rendererTransform.localRotation = Quaternion.Slerp(
            rendererTransform.localRotation,
            targetRotation,
            blend);

        float growthColorBlend = GetGrowthColorBlend(growthStage);
        // The fuel-tier colour is pulled toward the stage colour. For stages other than
        // SteadySpark and LastFlame the blend is 0, so only the fuel colour shows.
        Color targetColor = Color.Lerp(
            GetFuelColor(fuel),
            GetGrowthFlameColor(growthStage),
            growthColorBlend);
        // Alpha fades toward lowFuelMinimumAlpha as fuel drains.
        targetColor.a *= Mathf.Lerp(lowFuelMinimumAlpha, 1f, fuel);
        // Dimming red and green but not blue with the pulse shifts the hue slightly as well as the
        // brightness.
        targetColor.r *= flickerPulse;
        targetColor.g *= flickerPulse;
        targetColor = Color.Lerp(targetColor, pickupFlashColor, flash);
        flameRenderer.color = Color.Lerp(flameRenderer.color, targetColor, blend);

        if (flameLight != null)
        {
            // Intensity is set directly rather than eased, so it follows the flicker pulse every
            // frame. At the flash peak it rises by up to pickupLightBoost, 45% by default.
            flameLight.intensity = baseLightIntensity *
                flickerPulse *
                (1f + flash * pickupLightBoost);
            Color targetLightColor = Color.Lerp(
                baseLightColor,
                GetGrowthLightColor(growthStage),
                growthColorBlend);
            flameLight.color = Color.Lerp(flameLight.color, targetLightColor, blend);
        }

        // The countdown comes after the flash is used, so the first frame after a pickup shows the
        // full flash.
        pickupFlashRemaining = Mathf.Max(0f, pickupFlashRemaining - Time.deltaTime);
        UpdateAmbientSparks(fuel, windActive, sheltered, growthStage);
    }

    /// <summary>
    /// Retunes the streak system from the wind flags. It runs every frame, before Update's flame
    /// guard.
    /// </summary>
    private void UpdateVisibleWindFX(bool windActive, bool windWarning, float gustStrength)
    {
        if (!createVisibleWindFX)
        {
            return;
        }

        EnsureVisibleWindSystem();

        if (windStreakParticles == null || windCamera == null)
        {
            return;
        }

        // Maps gust strength from 1 to 1.85 onto 0 to 1. A gust of 1.425 gives 0.5, so active wind
        // emits 120 streaks a second at speed 8 with the defaults.
        float strongGust = Mathf.Clamp01(
            Mathf.InverseLerp(1f, 1.85f, gustStrength));
        // A warning takes precedence over active wind. With neither, rate and speed drop to 0, and
        // streaks already alive finish their lifetimes without moving.
        float rate = windWarning
            ? warningWindRate
            : windActive
                ? Mathf.Lerp(gustWindRate, strongGustWindRate, strongGust)
                : 0f;
        float speed = windWarning
            ? warningWindSpeed
            : windActive
                ? Mathf.Lerp(gustWindSpeed, strongGustWindSpeed, strongGust)
                : 0f;

        // Wind is converted into camera-local axes because the streaks simulate in the camera's
        // local space. With no controller, it defaults to world +x.
        Vector3 cameraSpaceDirection = windCamera.transform.InverseTransformDirection(
            new Vector3(
                windController != null ? windController.WindDirection.x : 1f,
                windController != null ? windController.WindDirection.y : 0f,
                0f));
        cameraSpaceDirection.z = 0f;

        // Wind along the camera's view axis flattens to near zero here. Falling back to right
        // avoids normalising a zero vector.
        if (cameraSpaceDirection.sqrMagnitude < 0.0001f)
        {
            cameraSpaceDirection = Vector3.right;
        }

        cameraSpaceDirection.Normalize();

        ParticleSystem.EmissionModule emission = windStreakParticles.emission;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(rate);

        ParticleSystem.VelocityOverLifetimeModule velocity = windStreakParticles.velocityOverLifetime;
        velocity.x = new ParticleSystem.MinMaxCurve(cameraSpaceDirection.x * speed);
        velocity.y = new ParticleSystem.MinMaxCurve(cameraSpaceDirection.y * speed);
        velocity.z = new ParticleSystem.MinMaxCurve(0f);
    }

    /// <summary>
    /// Builds the streak system once. If there is no main camera, it returns without creating
    /// anything and tries again next frame.
    /// </summary>
    private void EnsureVisibleWindSystem()
    {
        if (windStreakParticles != null)
        {
            return;
        }

        windCamera = Camera.main;

        if (windCamera == null)
        {
            return;
        }

        GameObject streakObject = new GameObject("Grey Wind - Visible Screen Streaks");
        streakObject.transform.SetParent(windCamera.transform, false);
        // Placed just beyond the near plane and at least 1 unit in front, so the streaks sit
        // inside the view.
        streakObject.transform.localPosition = new Vector3(
            0f,
            0f,
            Mathf.Max(1f, windCamera.nearClipPlane + 0.5f));

        windStreakParticles = streakObject.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = windStreakParticles.main;
        // Start speed is 0, so all streak motion comes from velocity over lifetime, which
        // UpdateVisibleWindFX sets every frame.
        main.loop = true;
        main.playOnAwake = false;
        // Local simulation keeps the streaks fixed to the screen as the camera moves.
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.scalingMode = ParticleSystemScalingMode.Local;
        main.maxParticles = 260;
        // Lifetimes vary by 28% either side of windStreakLifetime, which is about 0.79 to 1.41 s
        // at the default.
        main.startLifetime = new ParticleSystem.MinMaxCurve(
            windStreakLifetime * 0.72f,
            windStreakLifetime * 1.28f);
        main.startSpeed = 0f;
        main.startSize = new ParticleSystem.MinMaxCurve(0.028f, 0.052f);
        main.startColor = Color.white;
        main.gravityModifier = 0f;

        ParticleSystem.ShapeModule shape = windStreakParticles.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Box;
        // The box covers the orthographic view plus 15%. For a perspective camera, a fixed height
        // of 16 units is used instead.
        float verticalHeight = windCamera.orthographic
            ? windCamera.orthographicSize * 2f
            : 16f;
        float horizontalWidth = verticalHeight * windCamera.aspect;
        shape.scale = new Vector3(horizontalWidth * 1.15f, verticalHeight * 1.15f, 0.05f);

        ParticleSystem.EmissionModule emission = windStreakParticles.emission;
        emission.enabled = true;
        // Starts silent. The rate is raised only when wind or a warning is reported.
        emission.rateOverTime = 0f;

        ParticleSystem.VelocityOverLifetimeModule velocity = windStreakParticles.velocityOverLifetime;
        velocity.enabled = true;
        velocity.space = ParticleSystemSimulationSpace.Local;
        velocity.x = 0f;
        velocity.y = 0f;
        velocity.z = 0f;

        // Streaks fade in over the first 12% of their life, peak, then fade out, passing through
        // the highlight colour at mid-life.
        Gradient colorGradient = new Gradient();
        colorGradient.SetKeys(
            new[]
            {
                new GradientColorKey(windStreakColor, 0f),
                new GradientColorKey(windStreakHighlight, 0.55f),
                new GradientColorKey(windStreakColor, 1f)
            },
            new[]
            {
                new GradientAlphaKey(0f, 0f),
                new GradientAlphaKey(0.58f, 0.12f),
                new GradientAlphaKey(0.34f, 0.78f),
                new GradientAlphaKey(0f, 1f)
            });

        ParticleSystem.ColorOverLifetimeModule color = windStreakParticles.colorOverLifetime;
        color.enabled = true;
        color.color = new ParticleSystem.MinMaxGradient(colorGradient);

        ParticleSystemRenderer renderer = windStreakParticles.GetComponent<ParticleSystemRenderer>();
        // Stretch mode draws each streak lengthened along its velocity, so faster wind gives
        // longer streaks.
        renderer.renderMode = ParticleSystemRenderMode.Stretch;
        renderer.velocityScale = 0.18f;
        renderer.lengthScale = 5f;

        ParticleSystemRenderer sparkRenderer = sparkParticles != null
            ? sparkParticles.GetComponent<ParticleSystemRenderer>()
            : null;
        // Sorted on the spark layer and 10 orders above it, so streaks draw over the sparks. With
        // no spark renderer, it uses Default at order 80.
        renderer.sortingLayerName = sparkRenderer != null
            ? sparkRenderer.sortingLayerName
            : "Default";
        renderer.sortingOrder = sparkRenderer != null
            ? sparkRenderer.sortingOrder + 10
            : 80;

        // Borrows the spark material when one exists; otherwise the renderer keeps its default
        // material.
        if (sparkRenderer != null && sparkRenderer.sharedMaterial != null)
        {
            renderer.sharedMaterial = sparkRenderer.sharedMaterial;
        }

        windStreakParticles.Play();
    }

    /// <summary>
    /// Uses stepped tiers, not interpolation: fuel exactly at a threshold takes the higher tier.
    /// GetFuelColor follows the same rule.
    /// </summary>
    private float GetFuelScale(float fuel)
    {
        if (fuel >= highFuelThreshold)
        {
            return highFuelScale;
        }

        if (fuel >= lowFuelThreshold)
        {
            return mediumFuelScale;
        }

        return lowFuelScale;
    }

    private Color GetFuelColor(float fuel)
    {
        if (fuel >= highFuelThreshold)
        {
            return highFuelColor;
        }

        if (fuel >= lowFuelThreshold)
        {
            return mediumFuelColor;
        }

        return lowFuelColor;
    }

    /// <summary>
    /// Stages other than SteadySpark and LastFlame leave the scale unchanged.
    /// </summary>
    private float GetGrowthScale(FlameMeter.GrowthStage stage)
    {
        if (stage == FlameMeter.GrowthStage.LastFlame)
        {
            return lastFlameScaleMultiplier;
        }

        if (stage == FlameMeter.GrowthStage.SteadySpark)
        {
            return steadySparkScaleMultiplier;
        }

        return 1f;
    }

    private float GetGrowthHeightMultiplier(FlameMeter.GrowthStage stage)
    {
        return stage == FlameMeter.GrowthStage.LastFlame
            ? lastFlameHeightMultiplier
            : 1f;
    }

    private float GetGrowthColorBlend(FlameMeter.GrowthStage stage)
    {
        if (stage == FlameMeter.GrowthStage.LastFlame)
        {
            return lastFlameColorBlend;
        }

        if (stage == FlameMeter.GrowthStage.SteadySpark)
        {
            return steadySparkColorBlend;
        }

        return 0f;
    }

    /// <summary>
    /// Other stages return the captured base colour, but their blend is 0, so it has no visible
    /// effect.
    /// </summary>
    private Color GetGrowthFlameColor(FlameMeter.GrowthStage stage)
    {
        if (stage == FlameMeter.GrowthStage.LastFlame)
        {
            return lastFlameFlameColor;
        }

        return stage == FlameMeter.GrowthStage.SteadySpark
            ? steadySparkFlameColor
            : baseFlameColor;
    }

    private Color GetGrowthLightColor(FlameMeter.GrowthStage stage)
    {
        if (stage == FlameMeter.GrowthStage.LastFlame)
        {
            return lastFlameLightColor;
        }

        return stage == FlameMeter.GrowthStage.SteadySpark
            ? steadySparkLightColor
            : baseLightColor;
    }

    /// <summary>
    /// Picks a spark interval and count from the fuel tier, growth stage, wind and shelter, then
    /// emits one burst when the countdown runs out.
    /// </summary>
    private void UpdateAmbientSparks(
        float fuel,
        bool windActive,
        bool sheltered,
        FlameMeter.GrowthStage growthStage)
    {
        if (sparkParticles == null)
        {
            return;
        }

        float interval;
        int count;

        if (fuel >= highFuelThreshold)
        {
            interval = highFuelSparkInterval;
            count = highFuelSparkCount;
        }
        else if (fuel >= lowFuelThreshold)
        {
            interval = mediumFuelSparkInterval;
            count = mediumFuelSparkCount;
        }
        else
        {
            interval = lowFuelSparkInterval;
            count = lowFuelSparkCount;
        }

        // Later growth stages spark sooner and more often. LastFlame at high fuel gives 4 sparks
        // every 0.48 × 0.72, about 0.35 s.
        if (growthStage == FlameMeter.GrowthStage.SteadySpark)
        {
            interval *= 0.86f;
            count += 1;
        }
        else if (growthStage == FlameMeter.GrowthStage.LastFlame)
        {
            interval *= 0.72f;
            count += 2;
        }

        if (windActive)
        {
            // The only caller sets windActive only when a controller exists, so this read is
            // covered. A gust of 1.85 gives a lift of 1.2, turning the 0.78 factor into 0.65.
            float gustLift = Mathf.Lerp(
                1f,
                1.20f,
                Mathf.Clamp01((windController.CurrentGustStrength - 1f) / 0.85f));
            interval *= 0.78f / gustLift;
        }
        else if (windController != null && windController.IsWarning)
        {
            interval *= 0.72f;
        }

        if (sheltered)
        {
            interval *= shelterSparkIntervalMultiplier;
        }

        // At most one burst fires per frame, however far the timer overshoots on a long frame.
        sparkTimer -= Time.deltaTime;

        if (sparkTimer > 0f)
        {
            return;
        }

        EmitSparks(count, false, fuel, windActive, sheltered);
        // The next delay is the interval, floored at 0.05 s, with 20% jitter either way. For
        // example, 0.35 s becomes somewhere between 0.28 and 0.42 s.
        sparkTimer = Mathf.Max(0.05f, interval) * Random.Range(0.8f, 1.2f);
    }

    /// <summary>
    /// Emits individual sparks straight into the existing system, each with its own direction,
    /// speed, size, lifetime and colour. It serves both ambient bursts and pickup bursts.
    /// </summary>
    private void EmitSparks(
        int count,
        bool pickupBurst,
        float fuel,
        bool windActive,
        bool sheltered)
    {
        if (sparkParticles == null || count <= 0)
        {
            return;
        }

        if (!sparkParticles.isPlaying)
        {
            sparkParticles.Play();
        }

        Vector2 wind = Vector2.zero;
        bool windWarning = windController != null && windController.IsWarning;
        // Uses the same influence rule as the lean in Update: gust strength floored at 1 in active
        // wind, warningSparkInfluence during a warning, and 0 in calm.
        float influence = windActive && windController != null
            ? Mathf.Max(1f, windController.CurrentGustStrength)
            : windWarning
                ? warningSparkInfluence
                : 0f;

        if (influence > 0f && windController != null)
        {
            // Wind is added to the upward direction before normalising. With windSparkInfluence
            // 1.25 it can outweigh the up vector and send sparks sideways.
            wind = windController.WindDirection * windSparkInfluence * influence;

            if (sheltered)
            {
                wind *= shelterWindMultiplier;
            }
        }

        // Uses the renderer's axes, so sparks leave along the flame's current tilt.
        Vector2 up = flameRenderer != null
            ? (Vector2)flameRenderer.transform.up
            : (Vector2)transform.up;
        Vector2 side = flameRenderer != null
            ? (Vector2)flameRenderer.transform.right
            : (Vector2)transform.right;

        for (int i = 0; i < count; i++)
        {
            // Pickup bursts fan out wider (0.90) than ambient sparks (0.45 × 0.55, about 0.25).
            float maxSideSpread = pickupBurst
                ? pickupSparkSideSpread
                : sparkSpread * 0.55f;
            float sideOffset = Random.Range(-maxSideSpread, maxSideSpread);
            Vector2 direction = (
                up * Random.Range(0.88f, 1.18f) +
                side * sideOffset +
                wind).normalized;
            float speed = pickupBurst
                ? pickupSparkSpeed * Random.Range(0.82f, 1.42f)
                : sparkSpeed * Random.Range(0.78f, 1.28f);

            // Low fuel slows only ambient sparks; pickup bursts keep their full speed.
            if (fuel < lowFuelThreshold && !pickupBurst)
            {
                speed *= 0.62f;
            }

            if (windActive && !sheltered)
            {
                // Unsheltered active wind multiplies spark speed by 1.35 times the influence,
                // about 1.89 at a gust of 1.4.
                speed *= gustSparkSpeedMultiplier * influence;
            }
            else if (windWarning && !sheltered)
            {
                speed *= 1.12f;
            }

            float sizeMultiplier = Random.Range(0.62f, 1.38f);
            float lifetimeMultiplier = Random.Range(0.78f, 1.28f);
            Color32 color = GetRandomSparkColor(pickupBurst, fuel);
            // Sparks start 0.075 units up the flame from the renderer's pivot.
            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
            {
                position = flameRenderer != null
                    ? flameRenderer.transform.position + (Vector3)(up * 0.075f)
                    : transform.position,
                velocity = direction * speed,
                startColor = color,
                startSize = sparkSize *
                    sizeMultiplier *
                    (pickupBurst ? 1.12f : fuel < lowFuelThreshold ? 0.72f : 1f),
                startLifetime = sparkLifetime *
                    lifetimeMultiplier *
                    (pickupBurst ? 1.18f : 1f)
            };

            sparkParticles.Emit(emitParams, 1);
        }
    }

    /// <summary>
    /// A weighted pick from one roll. Ambient sparks are red 9%, orange 34%, gold 35% and yellow
    /// 22%. Pickup bursts shift to 12, 22, 38 and 28 percent, and are tinted 28% toward
    /// pickupSparkColor.
    /// </summary>
    private Color GetRandomSparkColor(bool pickupBurst, float fuel)
    {
        float roll = Random.value;
        Color color;

        if (pickupBurst)
        {
            color = roll < 0.12f ? sparkRedColor
                : roll < 0.34f ? sparkColor
                : roll < 0.72f ? sparkGoldColor
                : sparkYellowColor;
            return Color.Lerp(color, pickupSparkColor, 0.28f);
        }

        color = roll < 0.09f ? sparkRedColor
            : roll < 0.43f ? sparkColor
            : roll < 0.78f ? sparkGoldColor
            : sparkYellowColor;

        if (fuel < lowFuelThreshold)
        {
            // A lerp weight of 0.22 leaves the result 78% weakSparkColor, including its lower
            // alpha.
            return Color.Lerp(weakSparkColor, color, 0.22f);
        }

        return color;
    }

    /// <summary>
    /// Handler for each pickup's FuelCollected event. It restarts the flash and fires
    /// pickupSparkCount sparks.
    /// </summary>
    private void HandleFuelCollected()
    {
        pickupFlashRemaining = pickupFlashDuration;

        // Without a meter, the burst is treated as full fuel.
        float fuel = flameMeter != null ? flameMeter.NormalizedValue : 1f;
        bool windActive = windController != null && windController.IsWindActive;
        // Shelter for the burst comes from the cover or protecting flags, while Update reads
        // IsWindSheltered.
        bool sheltered = playerController != null &&
            (playerController.IsInCover || playerController.IsProtecting);

        EmitSparks(pickupSparkCount, true, fuel, windActive, sheltered);
    }

    /// <summary>
    /// Undoes OnEnable's subscriptions and resets the flame, so a disabled component leaves no
    /// flicker, lean or flash behind. New streaks stop spawning, but the streak object stays until
    /// OnDestroy.
    /// </summary>
    private void OnDisable()
    {
        foreach (FuelPickup pickup in subscribedPickups)
        {
            if (pickup != null)
            {
                pickup.FuelCollected -= HandleFuelCollected;
            }
        }

        subscribedPickups.Clear();
        pickupFlashRemaining = 0f;

        if (windStreakParticles != null)
        {
            ParticleSystem.EmissionModule emission = windStreakParticles.emission;
            emission.rateOverTime = 0f;
        }

        RestoreBaseVisuals();
    }

    private void OnDestroy()
    {
        // The streaks hang under the camera, which outlives the flame, so they go with the flame.
        if (windStreakParticles != null)
        {
            Destroy(windStreakParticles.gameObject);
        }
    }

    private void RestoreBaseVisuals()
    {
        if (flameRenderer != null)
        {
            flameRenderer.transform.localScale = baseFlameScale;
            // Rotation returns to identity rather than to a captured value.
            flameRenderer.transform.localRotation = Quaternion.identity;
            flameRenderer.color = baseFlameColor;
        }

        if (flameLight != null)
        {
            flameLight.intensity = baseLightIntensity;
            flameLight.color = baseLightColor;
        }
    }

    /// <summary>
    /// Keeps inspector values ordered: the low threshold never exceeds the high one, the flash
    /// lasts at least 0.05 s, and stage scale multipliers never decrease from SteadySpark to
    /// LastFlame.
    /// </summary>
    private void OnValidate()
    {
        lowFuelThreshold = Mathf.Clamp01(lowFuelThreshold);
        highFuelThreshold = Mathf.Clamp(highFuelThreshold, lowFuelThreshold, 1f);
        pickupFlashDuration = Mathf.Max(0.05f, pickupFlashDuration);
        shelterSparkIntervalMultiplier = Mathf.Max(1f, shelterSparkIntervalMultiplier);
        steadySparkScaleMultiplier = Mathf.Max(1f, steadySparkScaleMultiplier);
        lastFlameScaleMultiplier = Mathf.Max(steadySparkScaleMultiplier, lastFlameScaleMultiplier);
        lastFlameHeightMultiplier = Mathf.Max(1f, lastFlameHeightMultiplier);
    }
}
