/*
 * Keeps three volume levels (master, SFX and music) in PlayerPrefs or at the inspector defaults
 * and pushes them into the scene. Each enable reloads the levels, moves the sliders without
 * raising their events, sets master on the global AudioListener and SFX and music on the listed
 * sources, and rewrites the percentage labels. The public Set methods clamp a new value, reapply
 * only what it affects, relabel and stage it with PlayerPrefs.SetFloat. Staged values reach disk
 * only when SaveSettings runs on pause, focus loss or quit. Master is never multiplied into source
 * volumes; the listener scales it over everything.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Owns the three volume settings: loads them when enabled, applies them to the listed sources and
/// the global listener, and persists each slider change when rememberSettings is on.
/// </summary>
[DisallowMultipleComponent]
public sealed class AudioSettingsController : MonoBehaviour
{
    /// <summary>
    /// These keys are shared by every instance of this component. Renaming one makes its saved
    /// value unreachable, so that volume falls back to its default.
    /// </summary>
    private const string MasterPreferenceKey = "LastFlame.MasterVolume";
    private const string SfxPreferenceKey = "LastFlame.SFXVolume";
    private const string MusicPreferenceKey = "LastFlame.MusicVolume";

    [Header("Sliders")]
    [SerializeField] private Slider masterSlider;
    [SerializeField] private Slider sfxSlider;
    [SerializeField] private Slider musicSlider;

    [Header("Value labels")]
    [SerializeField] private Text masterValueText;
    [SerializeField] private Text sfxValueText;
    [SerializeField] private Text musicValueText;

    [Header("Pre-placed audio sources")]
    [SerializeField] private AudioSource[] sfxSources;
    [SerializeField] private AudioSource[] musicSources;

    [Header("Defaults")]
    [SerializeField, Range(0f, 1f)] private float defaultMasterVolume = 1f;
    [SerializeField, Range(0f, 1f)] private float defaultSfxVolume = 0.8f;
    [SerializeField, Range(0f, 1f)] private float defaultMusicVolume = 0.65f;
    [SerializeField] private bool rememberSettings = true;

    /// <summary>
    /// Every assignment to these three fields goes through Mathf.Clamp01, so they always stay in
    /// 0..1.
    /// </summary>
    private float masterVolume;
    private float sfxVolume;
    private float musicVolume;

    private void OnEnable()
    {
        // Volumes must be loaded before the sliders are set and before Start plays music, so music
        // begins at the saved level. They are loaded again at every showing, so that a panel shows
        // what another settings panel has changed since.
        masterVolume = LoadVolume(MasterPreferenceKey, defaultMasterVolume);
        sfxVolume = LoadVolume(SfxPreferenceKey, defaultSfxVolume);
        musicVolume = LoadVolume(MusicPreferenceKey, defaultMusicVolume);

        if (masterSlider != null)
        {
            // SetValueWithoutNotify keeps any onValueChanged listener, such as a Set method below,
            // from running during a load and re-storing the value it just read.
            masterSlider.SetValueWithoutNotify(masterVolume);
        }

        if (sfxSlider != null)
        {
            sfxSlider.SetValueWithoutNotify(sfxVolume);
        }

        if (musicSlider != null)
        {
            musicSlider.SetValueWithoutNotify(musicVolume);
        }

        ApplyAllVolumes();
        UpdateValueLabels();
    }

    private void Start()
    {
        // Music is started here rather than in OnEnable, after volumes were applied. Sources
        // already playing are left alone.
        if (musicSources == null)
        {
            return;
        }

        for (var index = 0; index < musicSources.Length; index++)
        {
            var source = musicSources[index];
            if (source != null && source.clip != null && !source.isPlaying)
            {
                source.Play();
            }
        }
    }

    public void SetMasterVolume(float value)
    {
        // Master goes through ApplyAllVolumes, so the SFX and music sources are rewritten too,
        // although only the listener volume changes.
        masterVolume = Mathf.Clamp01(value);
        ApplyAllVolumes();
        UpdateValueLabels();
        // StoreVolume only stages the value in PlayerPrefs. Nothing is written to disk until
        // SaveSettings.
        StoreVolume(MasterPreferenceKey, masterVolume);
    }

    public void SetSfxVolume(float value)
    {
        sfxVolume = Mathf.Clamp01(value);
        ApplySfxVolume();
        UpdateValueLabels();
        StoreVolume(SfxPreferenceKey, sfxVolume);
    }

    public void SetMusicVolume(float value)
    {
        musicVolume = Mathf.Clamp01(value);
        ApplyMusicVolume();
        UpdateValueLabels();
        StoreVolume(MusicPreferenceKey, musicVolume);
    }

    private float LoadVolume(string key, float defaultValue)
    {
        // With rememberSettings off, stored keys are ignored and the defaults are used. Clamp01
        // also bounds stored data, so a saved 1.5 loads as 1.
        return Mathf.Clamp01(rememberSettings ? PlayerPrefs.GetFloat(key, defaultValue) : defaultValue);
    }

    private void StoreVolume(string key, float value)
    {
        if (rememberSettings)
        {
            PlayerPrefs.SetFloat(key, value);
        }
    }

    private void ApplyAllVolumes()
    {
        // AudioListener.volume is global, so master affects every source in the scene, not only
        // the listed arrays.
        AudioListener.volume = masterVolume;
        ApplySfxVolume();
        ApplyMusicVolume();
    }

    private void ApplySfxVolume()
    {
        if (sfxSources == null)
        {
            return;
        }

        // Null entries, such as unassigned inspector slots, are skipped instead of throwing.
        for (var index = 0; index < sfxSources.Length; index++)
        {
            if (sfxSources[index] != null)
            {
                sfxSources[index].volume = sfxVolume;
            }
        }
    }

    private void ApplyMusicVolume()
    {
        if (musicSources == null)
        {
            return;
        }

        for (var index = 0; index < musicSources.Length; index++)
        {
            if (musicSources[index] != null)
            {
                musicSources[index].volume = musicVolume;
            }
        }
    }

    private void UpdateValueLabels()
    {
        SetPercentage(masterValueText, masterVolume);
        SetPercentage(sfxValueText, sfxVolume);
        SetPercentage(musicValueText, musicVolume);
    }

    private static void SetPercentage(Text label, float value)
    {
        if (label != null)
        {
            // A value of 0.657 becomes 65.7, which rounds to 66 and shows as "66%".
            label.text = Mathf.RoundToInt(value * 100f) + "%";
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        // Flushing on pause and on focus loss, as well as on quit, writes staged values even when
        // the app is suspended and never reaches a quit callback.
        if (isPaused)
        {
            SaveSettings();
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            SaveSettings();
        }
    }

    private void OnApplicationQuit()
    {
        SaveSettings();
    }

    private void SaveSettings()
    {
        if (rememberSettings)
        {
            PlayerPrefs.Save();
        }
    }

    private void OnValidate()
    {
        // The Range attribute only limits inspector dragging. Clamping here also covers values
        // that reach the field some other way.
        defaultMasterVolume = Mathf.Clamp01(defaultMasterVolume);
        defaultSfxVolume = Mathf.Clamp01(defaultSfxVolume);
        defaultMusicVolume = Mathf.Clamp01(defaultMusicVolume);
    }
}
