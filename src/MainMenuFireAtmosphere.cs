/*
 * Animates a menu backdrop built from UI images: drifting lights, rising sparks and fading embers
 * move inside a rectangle sized from the atmosphere root or the screen, and a hearth glow pulses
 * behind them. Start measures that rectangle, builds one ParticleState per image and switches on
 * only the first N images of each group. Update then advances the states with unscaled time, and
 * it stops while the atmosphere is hidden. PlayStartFlash runs a coroutine whose sine envelope
 * fades a flash image in and out. The same envelope feeds _transitionBoost, which brightens and
 * enlarges the hearth until the finish callback runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class MainMenuFireAtmosphere : MonoBehaviour
{
    [Header("Ссылки UI")]
    [SerializeField] private RectTransform atmosphereRoot;
    [SerializeField] private Image[] floatingLights = Array.Empty<Image>();
    [SerializeField] private Image[] risingSparks = Array.Empty<Image>();
    [SerializeField] private Image[] brightEmbers = Array.Empty<Image>();
    [SerializeField] private Image hearthGlow;
    [SerializeField] private Image hearthCore;
    [SerializeField] private Image transitionFlash;

    [Header("Количество частиц")]
    [SerializeField, Range(0, 24)] private int floatingLightCount = 22;
    [SerializeField, Range(0, 14)] private int risingSparkCount = 12;
    [SerializeField, Range(0, 5)] private int brightEmberCount = 4;

    [Header("Настройки атмосферы")]
    [SerializeField, Range(0.1f, 2f)] private float speedMultiplier = 1f;
    [SerializeField, Range(0.1f, 2f)] private float brightnessMultiplier = 1f;
    [SerializeField, Range(0.1f, 2f)] private float glowStrength = 1f;

    [Header("Вспышка при запуске")]
    [SerializeField, Min(0.1f)] private float transitionDuration = 0.72f;
    [SerializeField, Range(0f, 0.4f)] private float flashPeakAlpha = 0.24f;

    /// <summary>
    /// Each array lines up with its image array by index; a null image leaves a default entry whose
    /// image is null, so the loops skip it.
    /// </summary>
    private ParticleState[] _floatingStates = Array.Empty<ParticleState>();
    private ParticleState[] _sparkStates = Array.Empty<ParticleState>();
    private ParticleState[] _emberStates = Array.Empty<ParticleState>();
    /// <summary>
    /// Half extents of the area in anchoredPosition units centred on zero; these defaults hold only
    /// until Start measures the real size.
    /// </summary>
    private float _halfWidth = 960f;
    private float _halfHeight = 540f;
    private float _elapsed;
    /// <summary>
    /// Runs from 0 to 1 and back during a flash; only the flash coroutine writes it, and
    /// UpdateHearthGlow reads it.
    /// </summary>
    private float _transitionBoost;
    private bool _initialized;
    private bool _atmosphereVisible = true;
    private Coroutine _transitionRoutine;
    private Color _flashColor;
    /// <summary>
    /// Captured in Start so the flash can scale relative to the authored size and restore it
    /// afterwards.
    /// </summary>
    private Vector3 _flashBaseScale = Vector3.one;

    private void Start()
    {
        // Forces layout first so the root rect has its size before it is read; Mathf.Max keeps
        // each half extent at 1 or more even if the rect is empty.
        Canvas.ForceUpdateCanvases();
        if (atmosphereRoot != null)
        {
            var rect = atmosphereRoot.rect;
            _halfWidth = Mathf.Max(1f, rect.width * 0.5f);
            _halfHeight = Mathf.Max(1f, rect.height * 0.5f);
        }
        else
        {
            _halfWidth = Mathf.Max(1f, Screen.width * 0.5f);
            _halfHeight = Mathf.Max(1f, Screen.height * 0.5f);
        }

        _floatingStates = BuildStates(floatingLights, false);
        _sparkStates = BuildStates(risingSparks, true);
        _emberStates = BuildStates(brightEmbers, false);
        // Orange with zero alpha; the flash copies this colour and changes only its alpha.
        _flashColor = new Color(1f, 0.62f, 0.16f, 0f);

        if (transitionFlash != null)
        {
            // Clearing the material, raycasting and masking means the overlay never blocks clicks
            // and is never clipped by a mask.
            transitionFlash.material = null;
            transitionFlash.raycastTarget = false;
            transitionFlash.maskable = false;
            _flashBaseScale = transitionFlash.rectTransform.localScale;
            transitionFlash.color = _flashColor;
            transitionFlash.enabled = false;
        }

        if (hearthGlow != null)
        {
            hearthGlow.material = null;
            hearthGlow.raycastTarget = false;
            hearthGlow.maskable = false;
        }

        if (hearthCore != null)
        {
            hearthCore.material = null;
            hearthCore.raycastTarget = false;
            hearthCore.maskable = false;
        }

        // Set last, so Update does nothing until the states exist and the counts are applied.
        ApplyParticleCounts();
        _initialized = true;
    }

    private void Update()
    {
        if (!_initialized || !_atmosphereVisible)
            return;

        // Unscaled time keeps the animation running when timeScale is 0; the 0.05 cap makes a 0.3
        // s hitch advance particles by only 0.05 s instead of making them jump.
        var deltaTime = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
        _elapsed += deltaTime;

        UpdateFloatingLights(deltaTime);
        UpdateRisingSparks(deltaTime);
        UpdateBrightEmbers(deltaTime);
        UpdateHearthGlow();
    }

    /// <summary>
    /// Hiding freezes _elapsed as well, so the motion resumes where it stopped; the root is toggled
    /// only when its state actually differs.
    /// </summary>
    public void SetAtmosphereVisible(bool visible)
    {
        _atmosphereVisible = visible;
        if (atmosphereRoot != null && atmosphereRoot.gameObject.activeSelf != visible)
            atmosphereRoot.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Coroutines cannot start on an inactive component, so in that case and with no flash image
    /// the callback runs at once. Starting a new flash stops the running one, and the stopped
    /// flash's callback never fires.
    /// </summary>
    public void PlayStartFlash(Action onFinished)
    {
        if (transitionFlash == null || !isActiveAndEnabled)
        {
            onFinished?.Invoke();
            return;
        }

        if (_transitionRoutine != null)
            StopCoroutine(_transitionRoutine);

        _transitionRoutine = StartCoroutine(PlayStartFlashRoutine(onFinished));
    }

    private IEnumerator PlayStartFlashRoutine(Action onFinished)
    {
        var duration = Mathf.Max(0.1f, transitionDuration);
        var elapsed = 0f;
        transitionFlash.enabled = true;

        while (elapsed < duration)
        {
            // The envelope sin(pi·progress) goes 0 → 1 → 0. With duration 0.72 and elapsed 0.36,
            // progress is 0.5 and envelope is 1, so alpha is 0.24 and scale is 1.24 × base; at the
            // start scale is 0.82 × base.
            var progress = Mathf.Clamp01(elapsed / duration);
            var envelope = Mathf.Sin(progress * Mathf.PI);
            _transitionBoost = envelope;

            var color = _flashColor;
            color.a = flashPeakAlpha * envelope;
            transitionFlash.color = color;
            transitionFlash.rectTransform.localScale = _flashBaseScale * (0.82f + 0.42f * envelope);

            // Time is added after the frame is drawn, so the first frame shows progress 0.
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // The last loop frame rarely lands exactly on envelope 0, so alpha, scale and boost are
        // reset explicitly here.
        var finalColor = _flashColor;
        finalColor.a = 0f;
        transitionFlash.color = finalColor;
        transitionFlash.rectTransform.localScale = _flashBaseScale;
        transitionFlash.enabled = false;
        _transitionBoost = 0f;
        _transitionRoutine = null;

        // Runs after all state is cleared, so the callback may start another flash.
        onFinished?.Invoke();
    }

    /// <summary>
    /// Returns an array as long as the images array. A random phase keeps particles out of sync,
    /// and a random starting age staggers their fades instead of having all of them begin at once.
    /// </summary>
    private ParticleState[] BuildStates(Image[] images, bool upward)
    {
        if (images == null || images.Length == 0)
            return Array.Empty<ParticleState>();

        var states = new ParticleState[images.Length];
        for (var i = 0; i < images.Length; i++)
        {
            var image = images[i];
            if (image == null)
                continue;

            image.material = null;
            image.raycastTarget = false;
            image.maskable = false;

            var state = new ParticleState
            {
                image = image,
                rect = image.rectTransform,
                color = image.color,
                baseAlpha = image.color.a,
                baseScale = image.rectTransform.localScale,
                phase = UnityEngine.Random.Range(0f, Mathf.PI * 2f)
            };

            if (upward)
            {
                // Sparks first appear anywhere in the area, moving up at 34–66 units/s with up to
                // 9 units/s of sideways drift.
                state.position = new Vector2(
                    UnityEngine.Random.Range(-_halfWidth, _halfWidth),
                    UnityEngine.Random.Range(-_halfHeight, _halfHeight));
                state.velocity = new Vector2(
                    UnityEngine.Random.Range(-9f, 9f),
                    UnityEngine.Random.Range(34f, 66f));
                state.lifetime = UnityEngine.Random.Range(2.5f, 4.6f);
                state.age = UnityEngine.Random.Range(0f, state.lifetime);
            }
            else
            {
                state.position = new Vector2(
                    UnityEngine.Random.Range(-_halfWidth, _halfWidth),
                    UnityEngine.Random.Range(-_halfHeight, _halfHeight));
                // Lights and embers move in a random direction at up to 5–15 units/s.
                state.velocity = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(5f, 15f);
                state.lifetime = UnityEngine.Random.Range(2.6f, 5.8f);
                state.age = UnityEngine.Random.Range(0f, state.lifetime);
            }

            // Places the image at once, so it is not shown at its authored spot before the first
            // Update.
            state.rect.anchoredPosition = state.position;
            if (upward)
                state.rect.localRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-18f, 18f));

            states[i] = state;
        }

        return states;
    }

    private void UpdateFloatingLights(float deltaTime)
    {
        for (var i = 0; i < _floatingStates.Length; i++)
        {
            var state = _floatingStates[i];
            // The activeSelf check also skips images that were switched off elsewhere.
            if (state.image == null || i >= floatingLightCount || !state.image.gameObject.activeSelf)
                continue;

            // Adds a wobble of up to 3.5 units/s horizontally and 2.5 vertically on top of the
            // base velocity.
            var drift = new Vector2(
                Mathf.Sin(_elapsed * 0.55f + state.phase) * 3.5f,
                Mathf.Cos(_elapsed * 0.42f + state.phase * 1.3f) * 2.5f);

            state.position += (state.velocity + drift) * deltaTime * speedMultiplier;
            // The 22-unit margin lets a light leave the area fully before it reappears on the
            // opposite edge.
            WrapPosition(ref state.position, 22f);

            // The two sines keep the multiplier between 0.44 and 1.0.
            var alpha = 0.72f
                + 0.19f * Mathf.Sin(_elapsed * 2.1f + state.phase)
                + 0.09f * Mathf.Sin(_elapsed * 4.7f + state.phase * 1.8f);

            ApplyParticle(ref state, alpha, 1f);
            _floatingStates[i] = state;
        }
    }

    private void UpdateRisingSparks(float deltaTime)
    {
        for (var i = 0; i < _sparkStates.Length; i++)
        {
            var state = _sparkStates[i];
            if (state.image == null || i >= risingSparkCount || !state.image.gameObject.activeSelf)
                continue;

            state.age += deltaTime * speedMultiplier;
            state.position += state.velocity * deltaTime * speedMultiplier;

            // A reset spark has age 0, so its fade below is 0 and it respawns invisible.
            if (state.age >= state.lifetime || state.position.y > _halfHeight + 36f)
                ResetSpark(ref state);

            // The 0.01 floor guards the division against a zero lifetime.
            var lifeProgress = Mathf.Clamp01(state.age / Mathf.Max(0.01f, state.lifetime));
            var fade = Mathf.Sin(lifeProgress * Mathf.PI);
            var twinkle = 0.78f + 0.22f * Mathf.Sin(_elapsed * 6f + state.phase);

            ApplyParticle(ref state, fade * twinkle, 1f);
            _sparkStates[i] = state;
        }
    }

    private void UpdateBrightEmbers(float deltaTime)
    {
        for (var i = 0; i < _emberStates.Length; i++)
        {
            var state = _emberStates[i];
            if (state.image == null || i >= brightEmberCount || !state.image.gameObject.activeSelf)
                continue;

            state.age += deltaTime * speedMultiplier;
            state.position += state.velocity * deltaTime * speedMultiplier;

            // Embers do not wrap; they only respawn when their lifetime ends.
            if (state.age >= state.lifetime)
                ResetEmber(ref state);

            var lifeProgress = Mathf.Clamp01(state.age / Mathf.Max(0.01f, state.lifetime));
            var alpha = Mathf.Sin(lifeProgress * Mathf.PI);
            // Squaring sharpens the peak: at progress 0.25 the sine is 0.707, but the alpha is
            // 0.5.
            alpha *= alpha;

            // This twinkle changes the scale, between 0.70 and 1.06, and not the alpha.
            var twinkle = 0.88f + 0.18f * Mathf.Sin(_elapsed * 2.4f + state.phase);
            ApplyParticle(ref state, alpha, twinkle);
            _emberStates[i] = state;
        }
    }

    private void UpdateHearthGlow()
    {
        // The pulse stays between 0.82 and 1.0; a full boost multiplies it by 1.9.
        var pulse = 0.91f + 0.09f * Mathf.Sin(_elapsed * 0.9f);
        var boostedPulse = pulse * (1f + _transitionBoost * 0.9f);

        // With both multipliers at 1, pulse 1 and boost 1, the glow gets alpha 0.19 and scale
        // 1.12, and the core gets alpha 0.247 and scale 1.16.
        ApplyGlow(hearthGlow, boostedPulse, 1f + _transitionBoost * 0.12f, 0.1f);
        ApplyGlow(hearthCore, boostedPulse, 1f + _transitionBoost * 0.16f, 0.13f);
    }

    /// <summary>
    /// Keeps the image's RGB and replaces its alpha. The scale becomes a uniform multiple of one,
    /// so any authored scale is lost.
    /// </summary>
    private void ApplyGlow(Image image, float alphaMultiplier, float scaleMultiplier, float baseAlpha)
    {
        if (image == null)
            return;

        var color = image.color;
        color.a = Mathf.Clamp01(baseAlpha * glowStrength * brightnessMultiplier * alphaMultiplier);
        image.color = color;
        image.rectTransform.localScale = Vector3.one * scaleMultiplier;
    }

    /// <summary>
    /// The colour comes from the value captured in BuildStates, so colour changes made to the image
    /// elsewhere are overwritten every frame. A negative multiplier gives alpha 0.
    /// </summary>
    private void ApplyParticle(ref ParticleState state, float alphaMultiplier, float scaleMultiplier)
    {
        if (state.rect == null || state.image == null)
            return;

        state.rect.anchoredPosition = state.position;
        state.rect.localScale = state.baseScale * scaleMultiplier;

        var color = state.color;
        color.a = Mathf.Clamp01(state.baseAlpha * Mathf.Max(0f, alphaMultiplier) * brightnessMultiplier);
        state.image.color = color;
    }

    /// <summary>
    /// Respawns 18–130 units below the bottom edge so the spark rises into view, with a new phase
    /// so it does not twinkle in step with others.
    /// </summary>
    private void ResetSpark(ref ParticleState state)
    {
        state.position = new Vector2(
            UnityEngine.Random.Range(-_halfWidth, _halfWidth),
            -_halfHeight - UnityEngine.Random.Range(18f, 130f));
        state.velocity = new Vector2(
            UnityEngine.Random.Range(-10f, 10f),
            UnityEngine.Random.Range(34f, 70f));
        state.age = 0f;
        state.lifetime = UnityEngine.Random.Range(2.5f, 4.6f);
        state.phase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
    }

    /// <summary>
    /// Respawns within the inner 82% of the height, at a much slower speed of 1–4 units/s.
    /// </summary>
    private void ResetEmber(ref ParticleState state)
    {
        state.position = new Vector2(
            UnityEngine.Random.Range(-_halfWidth, _halfWidth),
            UnityEngine.Random.Range(-_halfHeight * 0.82f, _halfHeight * 0.82f));
        state.velocity = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(1f, 4f);
        state.age = 0f;
        state.lifetime = UnityEngine.Random.Range(2.6f, 5.8f);
        state.phase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
    }

    /// <summary>
    /// A single jump to the opposite margin, whatever the distance of the overshoot.
    /// </summary>
    private void WrapPosition(ref Vector2 position, float margin)
    {
        if (position.x > _halfWidth + margin)
            position.x = -_halfWidth - margin;
        else if (position.x < -_halfWidth - margin)
            position.x = _halfWidth + margin;

        if (position.y > _halfHeight + margin)
            position.y = -_halfHeight - margin;
        else if (position.y < -_halfHeight - margin)
            position.y = _halfHeight + margin;
    }

    private void ApplyParticleCounts()
    {
        SetActiveCount(floatingLights, floatingLightCount);
        SetActiveCount(risingSparks, risingSparkCount);
        SetActiveCount(brightEmbers, brightEmberCount);
    }

    /// <summary>
    /// A count of 0 deactivates every image; SetActive is called only when the state changes.
    /// </summary>
    private static void SetActiveCount(Image[] images, int count)
    {
        if (images == null)
            return;

        for (var i = 0; i < images.Length; i++)
        {
            var active = i < count;
            if (images[i] != null && images[i].gameObject.activeSelf != active)
                images[i].gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Stops a running flash; its onFinished callback is not invoked.
    /// </summary>
    private void OnDestroy()
    {
        if (_transitionRoutine != null)
            StopCoroutine(_transitionRoutine);
    }

    /// <summary>
    /// Clamps to the same ranges as the attributes and reapplies the counts, so an Inspector edit
    /// shows at once.
    /// </summary>
    private void OnValidate()
    {
        floatingLightCount = Mathf.Clamp(floatingLightCount, 0, 24);
        risingSparkCount = Mathf.Clamp(risingSparkCount, 0, 14);
        brightEmberCount = Mathf.Clamp(brightEmberCount, 0, 5);
        speedMultiplier = Mathf.Clamp(speedMultiplier, 0.1f, 2f);
        brightnessMultiplier = Mathf.Clamp(brightnessMultiplier, 0.1f, 2f);
        glowStrength = Mathf.Clamp(glowStrength, 0.1f, 2f);
        transitionDuration = Mathf.Max(0.1f, transitionDuration);
        flashPeakAlpha = Mathf.Clamp(flashPeakAlpha, 0f, 0.4f);
        ApplyParticleCounts();
    }

    /// <summary>
    /// A value type: the update loops copy each entry, change it and write it back, and without the
    /// write-back the changes are lost.
    /// </summary>
    private struct ParticleState
    {
        public Image image;
        public RectTransform rect;
        public Vector2 position;
        public Vector2 velocity;
        public Color color;
        public Vector3 baseScale;
        public float baseAlpha;
        public float phase;
        public float age;
        public float lifetime;
    }
}
