/*
 * Drives a menu button's hover and press animation from pointer events. The four pointer handlers
 * only set hover and press flags and start the flash timer or a spark burst; Update does all the
 * visual work each frame. Update eases scale and position toward targets built from the base
 * values captured in OnEnable, then advances glow, flash and sparks, using unscaled time so it
 * keeps running when Time.timeScale is zero. Sparks are a fixed pool of Images reused in turn,
 * with per-spark state in parallel arrays indexed like sparkImages. OnDisable puts the button back
 * to its base scale and position and hides every effect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Hover and press animation for a menu button: lifts and scales the button, fades in an
/// orange glow, plays a click flash and emits spark images that rise and fade out.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public sealed class MenuButtonFireAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    [Header("Движение")]
    [SerializeField, Range(1f, 1.25f)] private float hoverScale = 1.055f;
    [SerializeField, Min(0f)] private float liftPixels = 7f;
    [SerializeField, Min(0.1f)] private float movementSpeed = 16f;
    [SerializeField, Range(0.8f, 1f)] private float pressedScale = 0.96f;
    [SerializeField, Min(0f)] private float pressedDownPixels = 2f;

    [Header("Оранжевое свечение")]
    [SerializeField] private Image glowImage;
    [SerializeField, Range(0f, 1f)] private float glowIntensity = 0.72f;
    [SerializeField, Min(0.1f)] private float glowFadeSpeed = 12f;

    [SerializeField] private Image flashImage;
    [SerializeField, Range(0f, 1.5f)] private float flashIntensity = 1f;
    [SerializeField, Min(0.05f)] private float clickFlashDuration = 0.24f;

    [Header("Искры")]
    [SerializeField] private Image[] sparkImages;
    [SerializeField, Min(0.01f)] private float sparkSpawnInterval = 0.14f;
    [SerializeField, Min(1f)] private float sparkSpeed = 38f;
    [SerializeField, Min(0.05f)] private float sparkLifetime = 0.48f;

    private Button _button;
    private RectTransform _rectTransform;
    /// <summary>
    /// Every scale and position target is an offset from these two values, which OnEnable records
    /// and OnDisable writes back.
    /// </summary>
    private Vector3 _baseScale;
    private Vector2 _basePosition;
    private bool _isHovered;
    private bool _isPressed;
    private float _sparkSpawnTimer;
    private float _flashRemaining;
    private float _currentGlow;
    /// <summary>
    /// Round-robin cursor into the spark pool, so a new spark takes over the slot used longest ago
    /// even if that spark is still alive.
    /// </summary>
    private int _nextSpark;
    /// <summary>
    /// These four arrays must be the same length as sparkImages, since UpdateSparks, SpawnSpark and
    /// ClearSparks index them with sparkImages indices; CacheSparkData builds them.
    /// </summary>
    private Vector2[] _sparkVelocities;
    private float[] _sparkLifeRemaining;
    private float[] _sparkLifeDuration;
    private Color[] _sparkBaseColors;

    private void Awake()
    {
        CacheReferences();
        CacheSparkData();
    }

    private void OnEnable()
    {
        CacheReferences();

        if (_rectTransform != null)
        {
            _baseScale = _rectTransform.localScale;
            _basePosition = _rectTransform.anchoredPosition;
        }

        _isHovered = false;
        _isPressed = false;
        _sparkSpawnTimer = 0f;
        _flashRemaining = 0f;
        _currentGlow = 0f;
        // Rebuilding here resizes the arrays to the current pool and re-reads each spark's color.
        CacheSparkData();
        SetImageAlpha(glowImage, 0f);
        SetImageAlpha(flashImage, 0f);
        if (flashImage != null)
            flashImage.rectTransform.localScale = Vector3.one;
        ClearSparks();
    }

    private void Update()
    {
        if (_rectTransform == null)
            return;

        float deltaTime = Time.unscaledDeltaTime;
        // Frame-rate independent easing: at movementSpeed 16 and 60 fps the factor is 1 - e^-0.267
        // ≈ 0.234; at 30 fps it is ≈ 0.413, which removes the same share of the gap per second.
        float smoothing = 1f - Mathf.Exp(-movementSpeed * deltaTime);
        float targetMultiplier = _isHovered ? hoverScale : 1f;
        // Press multiplies on top of hover, so hovered and pressed gives 1.055 × 0.96 ≈ 1.013
        // times the base scale, and pressed alone gives 0.96.
        if (_isPressed)
            targetMultiplier *= pressedScale;

        Vector3 targetScale = _baseScale * targetMultiplier;
        _rectTransform.localScale = Vector3.Lerp(_rectTransform.localScale, targetScale, smoothing);

        float targetLift = _isHovered ? liftPixels : 0f;
        float targetDown = _isPressed ? pressedDownPixels : 0f;
        // With the defaults, hovered and pressed together sit 7 − 2 = 5 pixels above the base
        // position.
        Vector2 targetPosition = _basePosition + Vector2.up * (targetLift - targetDown);
        _rectTransform.anchoredPosition = Vector2.Lerp(_rectTransform.anchoredPosition, targetPosition, smoothing);

        UpdateGlow(deltaTime);
        UpdateClickFlash(deltaTime);
        UpdateSparks(deltaTime);

        // The while loop emits one spark per elapsed interval and keeps the remainder: a 0.3 s
        // frame at a 0.14 s interval spawns two sparks and carries 0.02 s forward.
        if (_isHovered && sparkImages != null && sparkImages.Length > 0)
        {
            _sparkSpawnTimer += deltaTime;
            while (_sparkSpawnTimer >= sparkSpawnInterval)
            {
                _sparkSpawnTimer -= sparkSpawnInterval;
                SpawnSpark(false);
            }
        }
        else
        {
            // Resetting the timer means the first hover spark appears one full interval after
            // hovering starts.
            _sparkSpawnTimer = 0f;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover is ignored on a non-interactable button, but OnPointerExit clears it
        // unconditionally, so the flag cannot stay set.
        if (_button == null || !_button.IsInteractable())
            return;
        _isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isHovered = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_button == null || !_button.IsInteractable())
            return;

        _isPressed = true;
        _flashRemaining = clickFlashDuration;

        // A click bursts up to five sparks, fewer if the pool is smaller; with three pool images
        // only three sparks fly.
        int burstCount = Mathf.Min(5, sparkImages == null ? 0 : sparkImages.Length);
        for (int index = 0; index < burstCount; index++)
            SpawnSpark(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Release clears the press even if the button became non-interactable while held.
        _isPressed = false;
    }

    private void OnDisable()
    {
        _isHovered = false;
        _isPressed = false;
        _flashRemaining = 0f;
        _currentGlow = 0f;

        if (_rectTransform != null)
        {
            _rectTransform.localScale = _baseScale;
            _rectTransform.anchoredPosition = _basePosition;
        }

        SetImageAlpha(glowImage, 0f);
        SetImageAlpha(flashImage, 0f);
        ClearSparks();
    }

    private void CacheReferences()
    {
        if (_button == null)
            _button = GetComponent<Button>();
        if (_rectTransform == null)
            _rectTransform = transform as RectTransform;
    }

    private void CacheSparkData()
    {
        int count = sparkImages == null ? 0 : sparkImages.Length;
        _sparkVelocities = new Vector2[count];
        _sparkLifeRemaining = new float[count];
        _sparkLifeDuration = new float[count];
        _sparkBaseColors = new Color[count];

        for (int index = 0; index < count; index++)
        {
            Image image = sparkImages[index];
            if (image != null)
            {
                Color color = image.color;
                // Forcing opaque alpha matters because ClearSparks leaves spark images at alpha
                // zero, and a later OnEnable re-reads these colors.
                color.a = 1f;
                _sparkBaseColors[index] = color;
            }
        }
    }

    private void UpdateGlow(float deltaTime)
    {
        if (glowImage == null)
            return;

        float target = _isHovered ? glowIntensity : 0f;
        float flashTarget = _flashRemaining > 0f ? flashIntensity : 0f;
        // While the flash timer runs, the glow aims at the larger of the hover glow and
        // flashIntensity, so a click pushes the glow above the 0.72 hover level.
        float displayTarget = Mathf.Max(target, flashTarget);
        float smoothing = 1f - Mathf.Exp(-glowFadeSpeed * deltaTime);
        _currentGlow = Mathf.Lerp(_currentGlow, displayTarget, smoothing);
        SetImageAlpha(glowImage, _currentGlow);
    }

    private void UpdateClickFlash(float deltaTime)
    {
        if (flashImage == null)
        {
            // UpdateGlow reads the flash timer too, so it runs down even without a flash image.
            _flashRemaining = Mathf.Max(0f, _flashRemaining - deltaTime);
            return;
        }

        // Once the timer has run out, the flash image is held hidden at unit scale every frame.
        if (_flashRemaining <= 0f)
        {
            SetImageAlpha(flashImage, 0f);
            flashImage.rectTransform.localScale = Vector3.one;
            return;
        }

        _flashRemaining = Mathf.Max(0f, _flashRemaining - deltaTime);
        // Progress runs from 0 to 1 over the flash. With a duration of 0.24 and 0.12 left,
        // progress is 0.5, alpha is half of flashIntensity and the scale is 1.07. The Max keeps
        // the divisor at least 0.05.
        float normalized = 1f - (_flashRemaining / Mathf.Max(0.05f, clickFlashDuration));
        float alpha = flashIntensity * (1f - Mathf.SmoothStep(0f, 1f, normalized));
        SetImageAlpha(flashImage, alpha);

        RectTransform rt = flashImage.rectTransform;
        float scale = Mathf.Lerp(0.92f, 1.22f, normalized);
        rt.localScale = Vector3.one * scale;
    }

    private void UpdateSparks(float deltaTime)
    {
        if (sparkImages == null)
            return;

        for (int index = 0; index < sparkImages.Length; index++)
        {
            Image spark = sparkImages[index];
            // A spark whose life has reached zero is skipped, and its alpha was already set to
            // zero on its last update.
            if (spark == null || _sparkLifeRemaining[index] <= 0f)
                continue;

            _sparkLifeRemaining[index] = Mathf.Max(0f, _sparkLifeRemaining[index] - deltaTime);
            spark.rectTransform.anchoredPosition += _sparkVelocities[index] * deltaTime;
            // The upward acceleration is 22% of sparkSpeed per second squared, 8.36 px/s² at the
            // default of 38, so sparks curve upward over their life.
            _sparkVelocities[index] += Vector2.up * (sparkSpeed * 0.22f * deltaTime);

            // Alpha fades linearly with the life that remains, reaching zero when the life runs
            // out.
            float normalized = _sparkLifeRemaining[index] / Mathf.Max(0.05f, _sparkLifeDuration[index]);
            Color color = _sparkBaseColors[index];
            color.a *= normalized;
            spark.color = color;
        }
    }

    private void SpawnSpark(bool burst)
    {
        if (sparkImages == null || sparkImages.Length == 0 || _rectTransform == null)
            return;

        int index = _nextSpark;
        // The cursor advances before the null check, so a null pool entry still uses up its turn.
        _nextSpark = (_nextSpark + 1) % sparkImages.Length;
        Image spark = sparkImages[index];
        if (spark == null)
            return;

        // Burst sparks fly in any direction, while hover sparks stay within 32 degrees of straight
        // up around 90 degrees, so they always start moving upward.
        float angle = (burst ? Random.Range(0f, 360f) : Random.Range(58f, 122f)) * Mathf.Deg2Rad;
        Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)).normalized;
        float speed = sparkSpeed * (burst ? Random.Range(0.9f, 1.5f) : Random.Range(0.65f, 1.1f));
        Rect rect = _rectTransform.rect;
        // The spawn offsets scale with the button's rect size and are assigned as the spark's
        // anchoredPosition. Hover sparks spread wider across the button (±38% of its width) than
        // burst sparks (±28%).
        Vector2 spawn = burst
            ? new Vector2(Random.Range(-rect.width * 0.28f, rect.width * 0.28f), Random.Range(-rect.height * 0.22f, rect.height * 0.22f))
            : new Vector2(Random.Range(-rect.width * 0.38f, rect.width * 0.38f), Random.Range(-rect.height * 0.12f, rect.height * 0.16f));

        RectTransform sparkRect = spark.rectTransform;
        sparkRect.anchoredPosition = spawn;
        float size = Random.Range(7f, 13f);
        sparkRect.sizeDelta = new Vector2(size, size);
        sparkRect.localScale = Vector3.one;

        _sparkVelocities[index] = direction * speed;
        _sparkLifeDuration[index] = sparkLifetime * (burst ? Random.Range(0.8f, 1.2f) : Random.Range(0.75f, 1.1f));
        // Each spark's duration is kept apart from its remaining life so that UpdateSparks can
        // fade it in proportion.
        _sparkLifeRemaining[index] = _sparkLifeDuration[index];
        Color color = _sparkBaseColors[index];
        color.a = 1f;
        spark.color = color;
    }

    private void ClearSparks()
    {
        if (sparkImages == null)
            return;

        for (int index = 0; index < sparkImages.Length; index++)
        {
            // Setting remaining life to zero stops UpdateSparks from moving or recoloring the
            // spark.
            _sparkLifeRemaining[index] = 0f;
            if (sparkImages[index] != null)
                SetImageAlpha(sparkImages[index], 0f);
        }
    }

    private static void SetImageAlpha(Image image, float alpha)
    {
        if (image == null)
            return;

        Color color = image.color;
        color.a = alpha;
        image.color = color;
    }

    /// <summary>
    /// Range and Min only limit inspector input, so these fields are clamped again whenever they
    /// are edited in the editor.
    /// </summary>
    private void OnValidate()
    {
        hoverScale = Mathf.Clamp(hoverScale, 1f, 1.25f);
        movementSpeed = Mathf.Max(0.1f, movementSpeed);
        glowFadeSpeed = Mathf.Max(0.1f, glowFadeSpeed);
        clickFlashDuration = Mathf.Max(0.05f, clickFlashDuration);
        sparkSpawnInterval = Mathf.Max(0.01f, sparkSpawnInterval);
        sparkLifetime = Mathf.Max(0.05f, sparkLifetime);
        sparkSpeed = Mathf.Max(1f, sparkSpeed);
    }
}
