/*
 * Animates each particle from the position, scale and alpha recorded in Awake. Every frame it
 * writes those base values plus sine offsets of unscaled time, so no drift builds up across
 * frames. A per-index phase and speed factor keeps the particles out of step. The per-particle
 * arrays are sized once in Awake, so the particles array has to stay as it is afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small looping drift, pulse and fade for decorative particles. The movement is
/// deliberately tiny so the arrangement keeps its layout.
/// </summary>
[DisallowMultipleComponent]
public sealed class PauseFirefliesAnimation : MonoBehaviour
{
    [SerializeField] private RectTransform[] particles = System.Array.Empty<RectTransform>();
    [SerializeField, Min(0f)] private float driftDistance = 7f;
    [SerializeField, Min(0.1f)] private float speed = 1f;
    [SerializeField, Range(0f, 1f)] private float minimumAlpha = 0.35f;

    private Vector2[] _basePositions = System.Array.Empty<Vector2>();
    private Vector3[] _baseScales = System.Array.Empty<Vector3>();
    private Image[] _images = System.Array.Empty<Image>();
    private float[] _baseAlphas = System.Array.Empty<float>();
    private float[] _phases = System.Array.Empty<float>();

    private void Awake()
    {
        if (particles == null)
            particles = System.Array.Empty<RectTransform>();

        int count = particles.Length;
        _basePositions = new Vector2[count];
        _baseScales = new Vector3[count];
        _images = new Image[count];
        _baseAlphas = new float[count];
        _phases = new float[count];

        for (int index = 0; index < count; index++)
        {
            RectTransform rect = particles[index];
            if (rect == null)
                continue;

            _basePositions[index] = rect.anchoredPosition;
            _baseScales[index] = rect.localScale;
            // A spacing of 1.731 radians per index spreads the particles' cycles apart.
            _phases[index] = index * 1.731f;
            Image image = rect.GetComponent<Image>();
            _images[index] = image;
            if (image != null)
            {
                // Turning off raycastTarget keeps the particles from catching pointer events meant
                // for UI beneath them.
                image.raycastTarget = false;
                _baseAlphas[index] = image.color.a;
            }
        }
    }

    private void Update()
    {
        float time = Time.unscaledTime * speed;

        for (int index = 0; index < particles.Length; index++)
        {
            RectTransform rect = particles[index];
            if (rect == null)
                continue;

            float phase = _phases[index];
            // index % 3 gives three rate factors: 0.65, 0.78 and 0.91.
            float t = time * (0.65f + (index % 3) * 0.13f) + phase;
            // Horizontal and vertical offsets use different rates, so the path does not repeat as
            // a simple circle; at a driftDistance of 7 it spans ±7 px across and ±5.25 px up and
            // down.
            rect.anchoredPosition = _basePositions[index] + new Vector2(
                Mathf.Sin(t) * driftDistance,
                Mathf.Cos(t * 0.83f) * driftDistance * 0.75f);
            // Scale pulses between 0.76 and 1.0 of the base scale.
            float pulse = 0.88f + 0.12f * Mathf.Sin(time * 1.4f + phase);
            rect.localScale = _baseScales[index] * pulse;

            Image image = _images[index];
            if (image != null)
            {
                Color color = image.color;
                float strength = 0.5f + 0.5f * Mathf.Sin(time * 1.8f + phase);
                // Alpha swings between minimumAlpha and 1 times the recorded alpha: at a base of
                // 0.8 and the default minimum it ranges from 0.28 to 0.8.
                color.a = _baseAlphas[index] * Mathf.Lerp(minimumAlpha, 1f, strength);
                image.color = color;
            }
        }
    }

    private void OnValidate()
    {
        driftDistance = Mathf.Max(0f, driftDistance);
        speed = Mathf.Max(0.1f, speed);
        minimumAlpha = Mathf.Clamp01(minimumAlpha);
    }
}
