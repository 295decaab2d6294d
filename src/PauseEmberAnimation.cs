/*
 * Cycles the frames array on one Image at framesPerSecond, timed with unscaled time so it keeps
 * animating when game time is stopped; each enable restarts from the first frame.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cycles ember sprites on a pause-overlay Image.
/// </summary>
[DisallowMultipleComponent]
public sealed class PauseEmberAnimation : MonoBehaviour
{
    [SerializeField] private Image targetImage;
    [SerializeField, Min(1f)] private float framesPerSecond = 12f;
    [SerializeField] private Sprite[] frames;

    private int _frameIndex;
    private float _elapsed;

    private void OnEnable()
    {
        _frameIndex = 0;
        _elapsed = 0f;
        // Shows the first frame at once instead of waiting one frame period.
        ApplyFrame();
    }

    private void Update()
    {
        if (targetImage == null || frames == null || frames.Length == 0)
            return;

        float secondsPerFrame = 1f / Mathf.Max(1f, framesPerSecond);
        _elapsed += Time.unscaledDeltaTime;
        if (_elapsed < secondsPerFrame)
            return;

        // Several frames are skipped after a long gap: at 12 fps a 0.2 s build-up advances two
        // frames and keeps 0.033 s.
        int advancedFrames = Mathf.FloorToInt(_elapsed / secondsPerFrame);
        _elapsed -= advancedFrames * secondsPerFrame;
        _frameIndex = (_frameIndex + advancedFrames) % frames.Length;
        ApplyFrame();
    }

    private void ApplyFrame()
    {
        if (targetImage != null && frames != null && frames.Length != 0)
            targetImage.sprite = frames[_frameIndex];
    }

    private void OnValidate()
    {
        framesPerSecond = Mathf.Max(1f, framesPerSecond);
    }
}
