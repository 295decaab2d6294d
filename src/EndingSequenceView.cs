/*
 * Plays timed UI cinematics for the two story endings and for the win/loss outcome preludes, each
 * as a coroutine that does nothing until the caller iterates it, for example with StartCoroutine.
 * Each public entry point captures the scene's authored transforms, colours and volumes once,
 * restores them, and then chains private tween coroutines one after another: ember move, beacon
 * pulse, signal ring, distant beacons and atmosphere fade. RevealFinalCopy then fades in the text
 * panel. All timing uses unscaled delta time, so the sequences keep running while Time.timeScale
 * is zero. The cached "home" fields are the shared state: tweens read them as start or reference
 * values, and ResetVisuals writes them back so a sequence can be replayed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cinematic ending sequences for the two meaningful endings.
///
/// Rekindle World and Keep Ember intentionally spend to time. The ember travels,
/// the scene responds, and only after the image has a chance to carry the mood
/// does the final copy appear.
/// </summary>
[DisallowMultipleComponent]
public sealed class EndingSequenceView : MonoBehaviour
{
    [Header("Сцена и маяк")]
    [SerializeField] private Image atmosphere;
    [SerializeField] private Image beaconCore;
    [SerializeField] private RectTransform ember;
    [SerializeField] private Image emberGlow;
    [SerializeField] private RectTransform signalWave;
    [SerializeField] private Image signalWaveImage;
    /// <summary>
    /// The endings reveal these images in index order. The defeat prelude reuses the same images as
    /// drifting ash particles.
    /// </summary>
    [SerializeField] private Image[] distantBeacons;

    [Header("Финальный текст")]
    [SerializeField] private CanvasGroup resultContentGroup;
    [SerializeField] private Text endingTitleText;
    [SerializeField] private Text endingBodyText;
    [SerializeField] private Text statisticsText;

    [Header("Атмосферный звук")]
    [SerializeField] private AudioSource windAudio;
    [SerializeField] private AudioSource fireAudio;

    /// <summary>
    /// Captured once by CacheHomeValues. Resets restore these values, and several tweens scale or
    /// blend relative to them.
    /// </summary>
    private Vector2 emberHomePosition;
    private Vector3 emberHomeScale;
    private Vector3 coreHomeScale;
    private Color atmosphereHomeColor;
    private Color coreHomeColor;
    private Color emberGlowHomeColor;
    private Color emberHomeColor;
    private Color signalWaveHomeColor;
    /// <summary>
    /// These arrays run parallel to distantBeacons and are sized when first cached. Slots for null
    /// beacons keep default values.
    /// </summary>
    private Vector2[] distantBeaconHomePositions;
    private Vector3[] distantBeaconHomeScales;
    private Color[] distantBeaconHomeColors;
    private float windHomeVolume;
    private float fireHomeVolume;
    /// <summary>
    /// Guards CacheHomeValues so that a later call, made after a sequence has changed the scene,
    /// does not record animated values as home.
    /// </summary>
    private bool homeValuesCached;

    private void Awake()
    {
        // Caching before anything animates makes the home values the authored ones.
        CacheHomeValues();
        ResetVisuals();
    }

    /// <summary>
    /// Only RekindleWorld and KeepEmber play anything. Any other Choice leaves the scene reset with
    /// empty text.
    /// </summary>
    public IEnumerator PlayEnding(EndingStatistics.Choice choice, string statistics)
    {
        CacheHomeValues();
        ResetVisuals();
        // Makes the sequence canvas visible and interactive so the final copy can take input,
        // unlike the outcome prelude.
        SetSequenceCanvasState(true, true);

        if (choice == EndingStatistics.Choice.RekindleWorld)
        {
            yield return PlayRekindleWorld();
            yield return RevealFinalCopy(
                "Разжечь мир",
                "Одна искра смогла разбудить тысячи. Мир ещё не спасён. Но теперь он больше не одинок.",
                statistics);
        }
        else if (choice == EndingStatistics.Choice.KeepEmber)
        {
            yield return PlayKeepEmber();
            yield return RevealFinalCopy(
                "Сохранить искру",
                "Он не стал последним светом этого мира. Он решил стать первым, кто найдёт остальных.",
                statistics);
        }
    }

    /// <summary>
    /// Shows the win or loss cinematic with non-interactive text and no statistics. After a hold it
    /// fades the whole sequence canvas out and silences the ambience.
    /// </summary>
    public IEnumerator PlayOutcomePrelude(bool didWin)
    {
        CacheHomeValues();
        ResetVisuals();
        SetSequenceCanvasState(true, false);

        if (didWin)
        {
            yield return PlayVictoryPrelude();
            yield return RevealFinalCopy(
                "НАДЕЖДА ВЕРНУЛАСЬ",
                "Последняя искра добралась до древнего маяка. Его золотой свет разошёлся по миру, и вдали один за другим вспыхнули забытые огни. Маленькое пламя изменило судьбу мира.",
                string.Empty,
                false);
        }
        else
        {
            yield return PlayDefeatPrelude();
            yield return RevealFinalCopy(
                "ИСКРА ПОД ПЕПЛОМ",
                "Серый Ветер оказался сильнее. Последний огонь погас, и мир снова погрузился во тьму. Но глубоко под пеплом ещё теплится крошечная искра. Эта история ещё не закончена...",
                string.Empty,
                false);
        }

        // The loss text lingers slightly longer than the win text before the fade-out.
        yield return WaitRealtime(didWin ? 2.1f : 2.25f);
        // Fades the atmosphere's CanvasGroup. Without one, only the result panel fades.
        yield return FadeSequenceCanvasGroup(0.62f);

        StopOutcomeAmbience();
    }

    /// <summary>
    /// Each source is stopped and put back at its cached volume, undoing the scaling and fades the
    /// preludes apply.
    /// </summary>
    public void StopOutcomeAmbience()
    {
        if (windAudio != null)
        {
            windAudio.Stop();
            windAudio.volume = windHomeVolume;
        }

        if (fireAudio != null)
        {
            fireAudio.Stop();
            fireAudio.volume = fireHomeVolume;
        }
    }

    /// <summary>
    /// Restores every cached value and also stops the ambience, so calling it mid-prelude silences
    /// the audio. Beacons and the signal ring end up fully transparent whatever their authored
    /// alpha.
    /// </summary>
    public void ResetVisuals()
    {
        CacheHomeValues();
        StopOutcomeAmbience();

        if (atmosphere != null)
        {
            atmosphere.color = atmosphereHomeColor;
        }

        if (beaconCore != null)
        {
            beaconCore.color = coreHomeColor;
            beaconCore.rectTransform.localScale = coreHomeScale;
            // Reapplies the cached alpha through SetAlpha, which clamps it to 0..1.
            SetAlpha(beaconCore, coreHomeColor.a);
        }

        if (ember != null)
        {
            ember.anchoredPosition = emberHomePosition;
            ember.localScale = emberHomeScale;
        }

        if (ember != null)
        {
            Image emberImage = ember.GetComponent<Image>();
            if (emberImage != null)
            {
                emberImage.color = emberHomeColor;
            }
        }

        if (emberGlow != null)
        {
            emberGlow.color = emberGlowHomeColor;
            emberGlow.rectTransform.localScale = Vector3.one;
        }

        if (signalWave != null)
        {
            // Recentres the ring on the beacon core at scale 0.18, the same start scale
            // ExpandSignalWave uses.
            signalWave.anchoredPosition = beaconCore != null ? beaconCore.rectTransform.anchoredPosition : Vector2.zero;
            signalWave.localScale = Vector3.one * 0.18f;
        }

        if (signalWaveImage != null)
        {
            // The defeat prelude tints the ring grey; a later ending plays it in its own colour.
            signalWaveImage.color = signalWaveHomeColor;
            SetAlpha(signalWaveImage, 0f);
        }

        if (distantBeacons != null)
        {
            for (int i = 0; i < distantBeacons.Length; i++)
            {
                Image beacon = distantBeacons[i];
                if (beacon == null)
                {
                    continue;
                }

                // The home arrays were sized when first cached. Each index check stops a longer
                // distantBeacons array from reading past them.
                if (distantBeaconHomePositions != null && i < distantBeaconHomePositions.Length)
                {
                    beacon.rectTransform.anchoredPosition = distantBeaconHomePositions[i];
                }

                if (distantBeaconHomeScales != null && i < distantBeaconHomeScales.Length)
                {
                    beacon.rectTransform.localScale = distantBeaconHomeScales[i];
                }

                if (distantBeaconHomeColors != null && i < distantBeaconHomeColors.Length)
                {
                    beacon.color = distantBeaconHomeColors[i];
                }

                // The reveal tweens fade beacons in from this zero alpha.
                SetAlpha(beacon, 0f);
            }
        }

        if (resultContentGroup != null)
        {
            resultContentGroup.alpha = 0f;
            resultContentGroup.interactable = false;
            resultContentGroup.blocksRaycasts = false;
            // Deactivating the panel keeps it from drawing or catching raycasts until
            // RevealFinalCopy turns it back on.
            resultContentGroup.gameObject.SetActive(false);
        }

        // The sequence canvas stays visible but non-interactive after a reset.
        SetSequenceCanvasState(true, false);

        if (endingTitleText != null)
        {
            endingTitleText.text = string.Empty;
        }

        if (endingBodyText != null)
        {
            endingBodyText.text = string.Empty;
        }

        if (statisticsText != null)
        {
            statisticsText.text = string.Empty;
        }
    }

    /// <summary>
    /// The steps run strictly in sequence, including the two audio fades after the atmosphere fade.
    /// Nominal total: 1.55 + 1.12 + 2.15 + 1.75 + 0.90 + 0.85 + 0.45 = 8.77 s, plus frame rounding.
    /// </summary>
    private IEnumerator PlayVictoryPrelude()
    {
        BeginOutcomeAmbience(true);

        // The fixed fallback destination is used only when there is no beacon core.
        Vector2 coreDestination = beaconCore != null ? beaconCore.rectTransform.anchoredPosition : new Vector2(0f, 184f);
        yield return MoveEmber(coreDestination, 1.55f);
        yield return PulseBeacon(1.12f);
        yield return ExpandSignalWave(2.15f);

        // Beacon i starts fading at i × 0.055 s over 0.48 s. Beacons whose fades have not finished
        // within the 1.75 s window are snapped to 0.96 at the end.
        yield return RevealDistantBeaconsCinematic(1.75f, 0.055f, 0.96f);

        yield return FadeAtmosphere(0.34f, 0.90f);
        yield return FadeAudio(windAudio, 0f, 0.85f);
        yield return FadeAudio(fireAudio, fireHomeVolume, 0.45f);
    }

    /// <summary>
    /// Blends every element toward a dying state in one 2.35 s loop. It then snaps to a fixed dim
    /// end state and holds for 1.25 s.
    /// </summary>
    private IEnumerator PlayDefeatPrelude()
    {
        BeginOutcomeAmbience(false);

        if (signalWave != null)
        {
            // In this prelude the ring spreads out from the ember's home position rather than from
            // the beacon core.
            signalWave.anchoredPosition = emberHomePosition;
            signalWave.localScale = Vector3.one * 0.28f;
        }

        if (signalWaveImage != null)
        {
            // Alpha starts at zero. The loop raises it along a sine curve.
            signalWaveImage.color = new Color(0.55f, 0.61f, 0.66f, 0f);
            SetAlpha(signalWaveImage, 0f);
        }

        Color darkAtmosphere = new Color(0.006f, 0.009f, 0.016f, 0.985f);
        Color dyingBeacon = new Color(0.13f, 0.14f, 0.15f, 0.78f);

        const float duration = 2.35f;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // The linear t drives the ring's sine-shaped alpha. The smoothed value drives every
            // lerp.
            float t = Mathf.Clamp01(elapsed / duration);
            float eased = Mathf.SmoothStep(0f, 1f, t);

            if (atmosphere != null)
            {
                atmosphere.color = Color.Lerp(atmosphereHomeColor, darkAtmosphere, eased);
            }

            if (signalWave != null)
            {
                signalWave.localScale = Vector3.one * Mathf.Lerp(0.28f, 14.5f, eased);
            }

            if (signalWaveImage != null)
            {
                // Sin(t·π) goes 0 → 1 → 0, so the ring peaks at alpha 0.42 halfway through (about
                // 1.18 s) and is invisible again at the end.
                SetAlpha(signalWaveImage, Mathf.Sin(t * Mathf.PI) * 0.42f);
            }

            if (emberGlow != null)
            {
                emberGlow.rectTransform.localScale = Vector3.one * Mathf.Lerp(1f, 0.16f, eased);
                // The glow's hue is replaced by a fixed orange. Only its alpha blends from the
                // home value, down to 0.035.
                Color glow = new Color(1f, 0.34f, 0.11f, Mathf.Lerp(emberGlowHomeColor.a, 0.035f, eased));
                emberGlow.color = glow;
            }

            if (ember != null)
            {
                ember.localScale = emberHomeScale * Mathf.Lerp(1f, 0.76f, eased);
                Image emberImage = ember.GetComponent<Image>();
                if (emberImage != null)
                {
                    Color emberColor = emberHomeColor;
                    emberColor.a = Mathf.Lerp(emberHomeColor.a, 0.10f, eased);
                    emberImage.color = emberColor;
                }
            }

            if (beaconCore != null)
            {
                beaconCore.color = Color.Lerp(coreHomeColor, dyingBeacon, eased);
                beaconCore.rectTransform.localScale = coreHomeScale * Mathf.Lerp(1f, 0.72f, eased);
            }

            // The distant beacon images act as falling ash while the scene dims.
            AnimateAshParticles(elapsed, eased);
            // Wind swells and fire dies in step with the same eased progress.
            BlendDefeatAudio(eased);
            yield return null;
        }

        // After the loop the glow is set to fixed values (alpha 0.12, scale 0.22), not to where
        // the loop ended (0.035, 0.16). The ember is set to 0.72 of its home scale.
        if (signalWaveImage != null)
        {
            SetAlpha(signalWaveImage, 0f);
        }
        if (ember != null)
        {
            // This prelude never moves the ember. This line pins it to its home spot in case an
            // earlier sequence left it elsewhere.
            ember.anchoredPosition = emberHomePosition;
        }
        if (emberGlow != null)
        {
            emberGlow.color = new Color(1f, 0.29f, 0.075f, 0.12f);
            emberGlow.rectTransform.localScale = Vector3.one * 0.22f;
        }
        if (ember != null)
        {
            ember.localScale = emberHomeScale * 0.72f;
        }

        yield return WaitRealtime(1.25f);
    }

    /// <summary>
    /// Places each image on a deterministic path from its index, so every replay looks the same.
    /// For example, i = 7: seedX = Repeat(1179, 1720) − 860 = 319, seedY = 410 − Repeat(616, 790) =
    /// −206, and speed = 22 + 2·8 = 38 px/s downward.
    /// </summary>
    private void AnimateAshParticles(float elapsed, float progress)
    {
        if (distantBeacons == null)
        {
            return;
        }

        for (int i = 0; i < distantBeacons.Length; i++)
        {
            Image particle = distantBeacons[i];
            if (particle == null)
            {
                continue;
            }

            // Repeat keeps the start positions within x ∈ [−860, 860) and y ∈ (−380, 410].
            float seedX = Mathf.Repeat(i * 137f + 220f, 1720f) - 860f;
            float seedY = 410f - Mathf.Repeat(i * 83f + 35f, 790f);
            // Fall speed cycles through 22, 30, 38, 46 and 54 px/s by i % 5.
            float speed = 22f + (i % 5) * 8f;
            float drift = Mathf.Sin(elapsed * 0.82f + i * 1.6f) * (12f + (i % 4) * 5f);
            float x = seedX + drift;
            float y = seedY - elapsed * speed;

            particle.rectTransform.anchoredPosition = new Vector2(x, y);

            // The scale flicker ranges from 0.44 to 1.0 of the cached scale, or of unit scale if
            // nothing was cached.
            float flicker = 0.72f + 0.28f * Mathf.Sin(elapsed * 2.1f + i);
            particle.rectTransform.localScale = distantBeaconHomeScales != null && i < distantBeaconHomeScales.Length
                ? distantBeaconHomeScales[i] * flicker
                : Vector3.one * flicker;

            // Indices 0, 6, 12 and so on glow as orange sparks. All other indices are grey ash.
            Color particleColor = i % 6 == 0
                ? new Color(1f, 0.42f, 0.14f, 1f)
                : new Color(0.48f, 0.52f, 0.56f, 1f);
            float alphaFlicker = 0.72f + 0.28f * Mathf.Sin(elapsed * 3.4f + i * 1.9f);
            // Base alpha grows from 0.08 to 0.62 with progress and is then multiplied by a second
            // flicker in 0.44..1.
            particleColor.a = Mathf.Lerp(0.08f, 0.62f, progress) * alphaFlicker;
            particle.color = particleColor;
        }
    }

    /// <summary>
    /// Fades every beacon at once, each offset by its index × stagger, over a fixed window. All of
    /// them are snapped to targetAlpha afterwards.
    /// </summary>
    private IEnumerator RevealDistantBeaconsCinematic(float duration, float stagger, float targetAlpha)
    {
        if (distantBeacons == null)
        {
            yield break;
        }

        float elapsed = 0f;
        // The 0.05 s floor means a zero or negative duration still runs at least one frame of the
        // loop.
        duration = Mathf.Max(0.05f, duration);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            for (int i = 0; i < distantBeacons.Length; i++)
            {
                Image beacon = distantBeacons[i];
                if (beacon == null)
                {
                    continue;
                }

                // Beacon i starts at i·stagger seconds and reaches full alpha 0.48 s later. With
                // stagger 0.055, beacon 10 runs from 0.55 s to 1.03 s.
                float local = Mathf.Clamp01((elapsed - i * stagger) / 0.48f);
                float eased = Mathf.SmoothStep(0f, 1f, local);
                SetAlpha(beacon, targetAlpha * eased);
            }

            yield return null;
        }

        for (int i = 0; i < distantBeacons.Length; i++)
        {
            if (distantBeacons[i] != null)
            {
                SetAlpha(distantBeacons[i], targetAlpha);
            }
        }
    }

    /// <summary>
    /// Volumes are set from the cached home values, not from the current volume. Play is called
    /// only when a source is silent, so a clip already running is not restarted.
    /// </summary>
    private void BeginOutcomeAmbience(bool victory)
    {
        if (windAudio != null)
        {
            windAudio.volume = windHomeVolume * (victory ? 0.72f : 0.48f);
            if (!windAudio.isPlaying)
            {
                windAudio.Play();
            }
        }

        if (fireAudio != null)
        {
            fireAudio.volume = fireHomeVolume * (victory ? 0.70f : 0.90f);
            if (!fireAudio.isPlaying)
            {
                fireAudio.Play();
            }
        }
    }

    /// <summary>
    /// At progress 0.5, wind is 0.915 × home and fire is 0.5 × home. At the end, wind is 1.35 ×
    /// home and fire is zero.
    /// </summary>
    private void BlendDefeatAudio(float progress)
    {
        if (windAudio != null)
        {
            windAudio.volume = windHomeVolume * Mathf.Lerp(0.48f, 1.35f, progress);
        }

        if (fireAudio != null)
        {
            fireAudio.volume = fireHomeVolume * (1f - progress);
        }
    }

    /// <summary>
    /// Fades from the source's current volume, so the result depends on what the previous step left
    /// behind.
    /// </summary>
    private IEnumerator FadeAudio(AudioSource source, float targetVolume, float duration)
    {
        if (source == null)
        {
            yield break;
        }

        float startVolume = source.volume;
        float elapsed = 0f;
        duration = Mathf.Max(0.05f, duration);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            source.volume = Mathf.Lerp(startVolume, targetVolume, t);
            yield return null;
        }

        source.volume = targetVolume;
    }

    /// <summary>
    /// Input is switched off before the fade starts and is not turned back on here.
    /// SetSequenceCanvasState or ResetVisuals must restore it.
    /// </summary>
    private IEnumerator FadeSequenceCanvasGroup(float duration)
    {
        CanvasGroup group = GetSequenceCanvasGroup();
        if (group == null)
        {
            if (resultContentGroup != null)
            {
                yield return FadeCanvasGroup(resultContentGroup, 0f, duration);
            }
            yield break;
        }

        float startAlpha = group.alpha;
        float elapsed = 0f;
        duration = Mathf.Max(0.05f, duration);
        group.interactable = false;
        group.blocksRaycasts = false;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            group.alpha = Mathf.Lerp(startAlpha, 0f, t);
            yield return null;
        }

        group.alpha = 0f;
    }

    /// <summary>
    /// Every step waits for the one before. The beacon reveal is sequential, so with 8 beacons it
    /// alone takes 8 × 0.42 + 7 × 0.11 = 4.13 s.
    /// </summary>
    private IEnumerator PlayRekindleWorld()
    {
        yield return MoveEmber(new Vector2(0f, 142f), 1.90f);
        yield return PulseBeacon(1.25f);
        yield return ExpandSignalWave(2.8f);
        yield return RevealDistantBeacons(distantBeacons == null ? 0 : distantBeacons.Length, 0.11f, 0.96f, 0.42f);
        yield return FadeAtmosphere(0.30f, 1.75f);
    }

    /// <summary>
    /// Moves the ember aside, lets it glow, then dimly (alpha 0.34) reveals at most the first five
    /// beacons. With five beacons the reveal takes 5 × 0.78 + 4 × 0.58 = 6.22 s.
    /// </summary>
    private IEnumerator PlayKeepEmber()
    {
        yield return MoveEmber(new Vector2(-190f, -62f), 1.70f);
        yield return SustainEmber(2.1f);
        int revealed = distantBeacons == null ? 0 : Mathf.Min(5, distantBeacons.Length);
        yield return RevealDistantBeacons(revealed, 0.58f, 0.34f, 0.78f);
        yield return WaitRealtime(0.65f);
    }

    /// <summary>
    /// Starts from wherever the ember currently sits. The glow scale follows 1 + 0.16·sin(3π·raw),
    /// three half-waves between 0.84 and 1.16, and returns to 1 at the end.
    /// </summary>
    private IEnumerator MoveEmber(Vector2 destination, float duration)
    {
        if (ember == null)
        {
            yield break;
        }

        Vector2 start = ember.anchoredPosition;
        float elapsed = 0f;
        duration = Mathf.Max(0.05f, duration);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float raw = Mathf.Clamp01(elapsed / duration);
            float t = Mathf.SmoothStep(0f, 1f, raw);
            ember.anchoredPosition = Vector2.LerpUnclamped(start, destination, t);

            if (emberGlow != null)
            {
                float pulse = 1f + Mathf.Sin(raw * Mathf.PI * 3f) * 0.16f;
                emberGlow.rectTransform.localScale = Vector3.one * pulse;
            }

            yield return null;
        }

        ember.anchoredPosition = destination;
    }

    /// <summary>
    /// There is no duration floor here, so zero or less skips the loop and goes straight to the
    /// held state. The scale peaks at 1.78 × home mid-pulse. The core is then left at 1.18 × home
    /// in the flash colour rather than returning home.
    /// </summary>
    private IEnumerator PulseBeacon(float duration)
    {
        if (beaconCore == null)
        {
            yield break;
        }

        float elapsed = 0f;
        Color flashColor = new Color(1f, 0.91f, 0.48f, 1f);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float raw = Mathf.Clamp01(elapsed / duration);
            float flash = Mathf.Sin(raw * Mathf.PI);
            beaconCore.rectTransform.localScale = coreHomeScale * (1f + flash * 0.78f);
            beaconCore.color = Color.Lerp(coreHomeColor, flashColor, flash);
            yield return null;
        }

        beaconCore.rectTransform.localScale = coreHomeScale * 1.18f;
        beaconCore.color = flashColor;
    }

    /// <summary>
    /// Needs both the ring transform and its image. Scale eases from 0.18 to 17 while alpha falls
    /// linearly from 0.78 to 0.
    /// </summary>
    private IEnumerator ExpandSignalWave(float duration)
    {
        if (signalWave == null || signalWaveImage == null)
        {
            yield break;
        }

        signalWave.gameObject.SetActive(true);
        signalWave.anchoredPosition = beaconCore != null ? beaconCore.rectTransform.anchoredPosition : Vector2.zero;
        float elapsed = 0f;
        duration = Mathf.Max(0.05f, duration);
        SetAlpha(signalWaveImage, 0.78f);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float raw = Mathf.Clamp01(elapsed / duration);
            float t = Mathf.SmoothStep(0f, 1f, raw);
            signalWave.localScale = Vector3.one * Mathf.Lerp(0.18f, 17f, t);
            SetAlpha(signalWaveImage, 0.78f * (1f - raw));
            yield return null;
        }

        SetAlpha(signalWaveImage, 0f);
    }

    /// <summary>
    /// Each fade is awaited in full before the next begins. No gap follows the last beacon. A null
    /// slot skips its fade but still costs the interval.
    /// </summary>
    private IEnumerator RevealDistantBeacons(int count, float interval, float targetAlpha, float fadeDuration)
    {
        if (distantBeacons == null)
        {
            yield break;
        }

        // The clamp keeps a count larger than the array, or negative, within range.
        count = Mathf.Clamp(count, 0, distantBeacons.Length);

        for (int i = 0; i < count; i++)
        {
            Image beacon = distantBeacons[i];
            if (beacon != null)
            {
                yield return FadeImage(beacon, targetAlpha, fadeDuration);
            }

            if (i < count - 1)
            {
                yield return WaitRealtime(interval);
            }
        }
    }

    private IEnumerator FadeImage(Image image, float targetAlpha, float duration)
    {
        if (image == null)
        {
            yield break;
        }

        float startAlpha = image.color.a;
        float elapsed = 0f;
        duration = Mathf.Max(0.05f, duration);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            SetAlpha(image, Mathf.Lerp(startAlpha, targetAlpha, t));
            yield return null;
        }

        SetAlpha(image, targetAlpha);
    }

    /// <summary>
    /// Without the glow or the ember it still waits the full duration, so the total timing of the
    /// sequence does not change.
    /// </summary>
    private IEnumerator SustainEmber(float duration)
    {
        if (emberGlow == null || ember == null)
        {
            yield return WaitRealtime(duration);
            yield break;
        }

        float elapsed = 0f;
        Color steadyGlow = new Color(1f, 0.46f, 0.12f, 0.94f);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // The pulse runs 0..1 with a period of 2π / 2.4 ≈ 2.62 s. The glow tints at most 22%
            // toward the warmer colour.
            float pulse = 0.5f + 0.5f * Mathf.Sin(elapsed * 2.4f);
            emberGlow.color = Color.Lerp(steadyGlow, new Color(1f, 0.76f, 0.28f, 1f), pulse * 0.22f);
            emberGlow.rectTransform.localScale = Vector3.one * (1f + pulse * 0.11f);
            ember.localScale = emberHomeScale * (1f + pulse * 0.025f);
            yield return null;
        }

        // Only the ember's scale is restored. The glow keeps its last pulsed colour and scale.
        ember.localScale = emberHomeScale;
    }

    /// <summary>
    /// The target colour is a fixed warm tone. Callers choose only its alpha: 0.34 for victory and
    /// 0.30 for Rekindle World.
    /// </summary>
    private IEnumerator FadeAtmosphere(float targetAlpha, float duration)
    {
        if (atmosphere == null)
        {
            yield break;
        }

        Color start = atmosphere.color;
        Color end = new Color(0.100f, 0.075f, 0.055f, targetAlpha);
        float elapsed = 0f;
        duration = Mathf.Max(0.05f, duration);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            atmosphere.color = Color.Lerp(start, end, t);
            yield return null;
        }

        atmosphere.color = end;
    }

    /// <summary>
    /// The texts are assigned even when the panel is missing. The fade-in always lasts 1.05 s.
    /// </summary>
    private IEnumerator RevealFinalCopy(string title, string body, string statistics, bool allowInteraction = true)
    {
        if (endingTitleText != null)
        {
            endingTitleText.text = title;
        }

        if (endingBodyText != null)
        {
            endingBodyText.text = body;
        }

        if (statisticsText != null)
        {
            statisticsText.text = statistics;
        }

        if (resultContentGroup == null)
        {
            yield break;
        }

        resultContentGroup.gameObject.SetActive(true);
        resultContentGroup.alpha = 0f;
        // Interactivity is set before the fade, so an interactive panel can take clicks while
        // still nearly transparent.
        resultContentGroup.interactable = allowInteraction;
        resultContentGroup.blocksRaycasts = allowInteraction;

        float elapsed = 0f;
        while (elapsed < 1.05f)
        {
            elapsed += Time.unscaledDeltaTime;
            resultContentGroup.alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / 1.05f));
            yield return null;
        }

        resultContentGroup.alpha = 1f;
    }

    /// <summary>
    /// Unlike FadeSequenceCanvasGroup, this method disables input only after the fade completes.
    /// </summary>
    private IEnumerator FadeCanvasGroup(CanvasGroup group, float targetAlpha, float duration)
    {
        if (group == null)
        {
            yield break;
        }

        float startAlpha = group.alpha;
        float elapsed = 0f;
        duration = Mathf.Max(0.05f, duration);

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            group.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);
            yield return null;
        }

        group.alpha = targetAlpha;
        group.interactable = false;
        group.blocksRaycasts = false;
    }

    /// <summary>
    /// Resolves on the first frame where accumulated unscaled time reaches duration. A zero or
    /// negative duration finishes without waiting a frame.
    /// </summary>
    private IEnumerator WaitRealtime(float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// The sequence's CanvasGroup must sit on the atmosphere image's GameObject. Without it, the
    /// canvas-wide fade and state calls fall back or do nothing.
    /// </summary>
    private CanvasGroup GetSequenceCanvasGroup()
    {
        if (atmosphere == null)
        {
            return null;
        }

        return atmosphere.GetComponent<CanvasGroup>();
    }

    private void SetSequenceCanvasState(bool visible, bool interactive)
    {
        CanvasGroup group = GetSequenceCanvasGroup();
        if (group == null)
        {
            return;
        }

        group.alpha = visible ? 1f : 0f;
        group.interactable = interactive;
        group.blocksRaycasts = interactive;
    }

    /// <summary>
    /// Runs its body only once per component, on whichever of Awake or a public entry comes first.
    /// Missing objects get neutral defaults.
    /// </summary>
    private void CacheHomeValues()
    {
        if (homeValuesCached)
        {
            return;
        }

        emberHomePosition = ember != null ? ember.anchoredPosition : Vector2.zero;
        emberHomeScale = ember != null ? ember.localScale : Vector3.one;
        Image emberImage = ember != null ? ember.GetComponent<Image>() : null;
        emberHomeColor = emberImage != null ? emberImage.color : Color.white;
        coreHomeScale = beaconCore != null ? beaconCore.rectTransform.localScale : Vector3.one;
        atmosphereHomeColor = atmosphere != null ? atmosphere.color : new Color(0.005f, 0.012f, 0.026f, 0.94f);
        coreHomeColor = beaconCore != null ? beaconCore.color : Color.white;
        emberGlowHomeColor = emberGlow != null ? emberGlow.color : Color.white;
        signalWaveHomeColor = signalWaveImage != null ? signalWaveImage.color : Color.white;
        windHomeVolume = windAudio != null ? windAudio.volume : 0f;
        fireHomeVolume = fireAudio != null ? fireAudio.volume : 0f;

        if (distantBeacons != null)
        {
            distantBeaconHomePositions = new Vector2[distantBeacons.Length];
            distantBeaconHomeScales = new Vector3[distantBeacons.Length];
            distantBeaconHomeColors = new Color[distantBeacons.Length];
            for (int i = 0; i < distantBeacons.Length; i++)
            {
                Image beacon = distantBeacons[i];
                if (beacon == null)
                {
                    // The home arrays keep default values for null slots. Every reader skips null
                    // beacons anyway.
                    continue;
                }

                distantBeaconHomePositions[i] = beacon.rectTransform.anchoredPosition;
                distantBeaconHomeScales[i] = beacon.rectTransform.localScale;
                distantBeaconHomeColors[i] = beacon.color;
            }
        }

        homeValuesCached = true;
    }

    /// <summary>
    /// Changes only the alpha channel, clamped to 0..1, and keeps the image's RGB.
    /// </summary>
    private static void SetAlpha(Image image, float alpha)
    {
        if (image == null)
        {
            return;
        }

        Color color = image.color;
        color.a = Mathf.Clamp01(alpha);
        image.color = color;
    }
}
