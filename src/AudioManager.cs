/*
 * Builds every sound procedurally: each clip is made by sampling a function of time into a mono
 * float buffer, giving one 32-second ambient music loop and several short effect clips. Awake must
 * run first. It claims the static instance, sets up the music source and an extra effects source,
 * builds every clip and starts the loop. Start and OnApplicationFocus then unpause the listener
 * and restart the music. Gameplay code calls the static Play methods, which share one Play helper
 * that plays the clip as a one-shot on the effects source, scaled by effectsVolume; when no
 * instance exists they do nothing.
 */
using UnityEngine;

/// <summary>
/// Small runtime audio hub. It owns looping ambient music,
/// contextual effects, and synthesized clips.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public sealed class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Sample rate shared by every generated clip; duration times this gives the sample count, e.g.
    /// the 0.56 s fuel pickup becomes 12348 samples.
    /// </summary>
    private const int SampleRate = 22050;
    private static AudioManager instance;

    [Header("Mix")]
    [SerializeField, Range(0f, 1f)] private float musicVolume = 0.8f;
    [SerializeField, Range(0f, 1f)] private float effectsVolume = 0.95f;
    /// <summary>
    /// If this is left unassigned, Awake falls back to the required AudioSource on this object.
    /// </summary>
    [SerializeField] private AudioSource musicSource;

    /// <summary>
    /// A second source added in Awake so one-shot effects get their own volume and never take over
    /// the music source's clip.
    /// </summary>
    private AudioSource effectsSource;
    private AudioClip musicClip;
    private AudioClip fuelPickupClip;
    private AudioClip livingSparksClip;
    private AudioClip beaconClip;
    private AudioClip protectOnClip;
    private AudioClip protectOffClip;
    private AudioClip windWarningClip;
    private AudioClip windGustClip;
    private AudioClip uiClip;

    private void Awake()
    {
        // A duplicate destroys its whole GameObject and returns before building anything, so only
        // the registered instance owns sources and clips.
        if (instance != null && instance != this) { Destroy(gameObject); return; }
        instance = this;

        if (musicSource == null) musicSource = GetComponent<AudioSource>();
        if (musicSource == null) musicSource = gameObject.AddComponent<AudioSource>();
        effectsSource = gameObject.AddComponent<AudioSource>();
        effectsSource.playOnAwake = false;
        effectsSource.loop = false;
        effectsSource.spatialBlend = 0f;
        effectsSource.volume = effectsVolume;

        // The clips are built once per instance, and the music loop alone is 705600 samples (32 ×
        // 22050) computed during Awake.
        musicClip = CreateMusicLoop();
        fuelPickupClip = CreateFuelPickup();
        livingSparksClip = CreateLivingSparks();
        beaconClip = CreateBeacon();
        protectOnClip = CreateProtect(true);
        protectOffClip = CreateProtect(false);
        windWarningClip = CreateWindWarning();
        windGustClip = CreateWindGust();
        uiClip = CreateUiConfirm();

        musicSource.clip = musicClip;
        musicSource.loop = true;
        musicSource.playOnAwake = false;
        musicSource.spatialBlend = 0f;
        musicSource.volume = musicVolume;
        musicSource.pitch = 1f;
        musicSource.Play();
    }

    private void Start()
    {
        // Forces the listener back on, since sound stays silent while it is paused. Its volume is
        // the saved master volume, which AudioSettingsController has already set.
        AudioListener.pause = false;

        // If no listener exists, one is added to the main camera; with neither a listener nor a
        // main camera, none is added.
        AudioListener listener = FindFirstObjectByType<AudioListener>();
        if (listener != null)
        {
            listener.enabled = true;
        }
        else if (Camera.main != null)
        {
            Camera.main.gameObject.AddComponent<AudioListener>();
        }

        if (musicSource != null)
        {
            musicSource.enabled = true;
            musicSource.mute = false;
            // The volume is left as AudioSettingsController set it from the saved music volume.
            musicSource.loop = true;
            if (!musicSource.isPlaying) musicSource.Play();
        }
        if (effectsSource != null)
        {
            effectsSource.enabled = true;
            effectsSource.mute = false;
            effectsSource.volume = effectsVolume;
        }
        Debug.Log("AudioManager started: listener unpaused, music playing.", this);
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Only regaining focus is handled; losing focus changes nothing here.
        if (!hasFocus) return;
        AudioListener.pause = false;
        // Restarts music that stopped while unfocused, but only if its source is still enabled.
        if (musicSource != null && musicSource.enabled && !musicSource.isPlaying) musicSource.Play();
    }

    private void OnDestroy()
    {
        // The static field is cleared only when it points at this object, so destroying a
        // duplicate leaves the live manager registered.
        if (instance == this) instance = null;
    }

    /// <summary>
    /// The scale multiplies effectsVolume, e.g. 0.95 × 0.9 = 0.855 for the fuel pickup; with no
    /// instance the clip is null and Play returns early.
    /// </summary>
    public static void PlayFuelPickup() => Play(instance != null ? instance.fuelPickupClip : null, 0.9f);
    public static void PlayLivingSparks() => Play(instance != null ? instance.livingSparksClip : null, 1.0f);
    public static void PlayBeaconActivation() => Play(instance != null ? instance.beaconClip : null, 0.9f);
    /// <summary>
    /// One wrapper picks the on or off clip from the flag.
    /// </summary>
    public static void PlayProtection(bool enabled) => Play(instance != null ? (enabled ? instance.protectOnClip : instance.protectOffClip) : null, 0.65f);
    public static void PlayWindWarning() => Play(instance != null ? instance.windWarningClip : null, 0.75f);
    public static void PlayWindGust() => Play(instance != null ? instance.windGustClip : null, 0.8f);
    public static void PlayUiConfirm() => Play(instance != null ? instance.uiClip : null, 0.6f);

    private static void Play(AudioClip clip, float scale)
    {
        if (instance == null || instance.effectsSource == null || clip == null) return;
        // PlayOneShot lets overlapping effects mix on the single effects source.
        instance.effectsSource.PlayOneShot(clip, instance.effectsVolume * scale);
    }

    private static AudioClip CreateMusicLoop()
    {
        int count = Mathf.RoundToInt(SampleRate * 32f);
        float[] data = new float[count];
        // A compact A-minor sketch: progression Am(add9) / Fmaj7 / C(add9) / Gsus2.
        int[][] chords = { new[] { 57, 60, 64, 71 }, new[] { 53, 57, 60, 64 }, new[] { 48, 52, 55, 62 }, new[] { 55, 57, 62, 67 } };
        // Bass roots as MIDI notes, one per bar; note 45 is 110 Hz.
        int[] bass = { 45, 41, 36, 43 };
        // Indexes into the current chord's four voices, one entry per one-second step, eight steps
        // per bar.
        int[] arp = { 0, 1, 2, 3, 2, 1, 2, 1 };
        for (int i = 0; i < count; i++)
        {
            float t = i / (float)SampleRate;
            // Each bar lasts 8 seconds, so t = 17.5 gives bar 2 and localBar 1.5; Min keeps the
            // bar index within the four chords.
            int bar = Mathf.Min(3, (int)(t / 8f));
            float localBar = t - bar * 8f;
            // Fades the pad in over the first 0.75 s of each bar and out over the last 0.35 s,
            // starting at 7.65 s, so chord changes don't click.
            float envelope = Mathf.SmoothStep(0f, 1f, localBar / 0.75f) * (1f - Mathf.SmoothStep(0f, 1f, (localBar - 7.65f) / 0.35f));
            float pad = 0f;
            for (int voice = 0; voice < 4; voice++)
            {
                float freq = MidiToFrequency(chords[bar][voice]);
                float phase = 2f * Mathf.PI * freq * t;
                // The quiet second partial at 2.001 times the frequency is slightly detuned from
                // an exact octave, which adds a slow beating.
                pad += Mathf.Sin(phase) * 0.72f + Mathf.Sin(phase * 2.001f) * 0.10f;
            }
            float root = MidiToFrequency(bass[bar]);
            float sub = Mathf.Sin(2f * Mathf.PI * root * t) * 0.8f;
            // Despite the name, each step is one second long: at localBar 1.5 the step is 1 and
            // pulse is 0.5.
            int eighth = Mathf.Min(7, (int)localBar);
            float pulse = localBar - eighth;
            // Decays within each step and reaches zero by 0.96 s, before the next note starts.
            float arpEnv = Mathf.Exp(-4.2f * pulse) * Mathf.Clamp01(1f - pulse / 0.96f);
            // Adding 12 plays the arpeggio one octave above the chord tone.
            float arpFreq = MidiToFrequency(chords[bar][arp[eighth]] + 12);
            float arpPhase = 2f * Mathf.PI * arpFreq * t;
            float arpSample = (Mathf.Sin(arpPhase) + Mathf.Sin(arpPhase * 2.01f) * 0.24f) * arpEnv;
            // Ramps the whole buffer in over the first 0.22 s and out from 31.78 s to 32 s, so the
            // loop seam sits near silence.
            float loopFade = Mathf.SmoothStep(0f, 1f, t / 0.22f) * (1f - Mathf.SmoothStep(0f, 1f, (t - 31.78f) / 0.22f));
            // The small mix weights keep the sum low, since this buffer goes to MakeClip without
            // the clamping the other overload applies.
            data[i] = (pad * 0.026f * envelope + sub * 0.016f + arpSample * 0.048f) * loopFade;
        }
        return MakeClip("LastEmber_Original_Ambient_Loop", data);
    }

    private static AudioClip CreateFuelPickup()
    {
        // Bell arguments are start time, frequency, amplitude and decay rate, so the staggered
        // starts form a rising arpeggio.
        return MakeClip("SFX_Fuel_Pickup", 0.56f, t =>
            Bell(t, 0f, 880f, 0.38f, 5.5f) +
            Bell(t, 0.095f, 1174.66f, 0.34f, 6.2f) +
            Bell(t, 0.18f, 1760f, 0.15f, 8f));
    }

    private static AudioClip CreateLivingSparks()
    {
        return MakeClip("SFX_Living_Sparks_Collected", 0.95f, t =>
            Bell(t, 0f, 659.25f, 0.28f, 3.8f) +
            Bell(t, 0.12f, 880f, 0.27f, 4.2f) +
            Bell(t, 0.25f, 1318.51f, 0.24f, 4.8f) +
            Bell(t, 0.40f, 1760f, 0.13f, 5.5f));
    }

    private static AudioClip CreateBeacon()
    {
        return MakeClip("SFX_Beacon_Lit", 1.25f, t =>
            Bell(t, 0f, 523.25f, 0.34f, 3.0f) +
            Bell(t, 0.16f, 659.25f, 0.32f, 3.5f) +
            Bell(t, 0.32f, 783.99f, 0.31f, 4.0f) +
            Bell(t, 0.48f, 1046.50f, 0.26f, 4.5f));
    }

    private static AudioClip CreateProtect(bool enabled)
    {
        return MakeClip(enabled ? "SFX_Protection_On" : "SFX_Protection_Off", 0.36f, t =>
        {
            // n runs from 0 to 1 over the clip; on sweeps 240 to 620 Hz, off sweeps 620 to 210 Hz,
            // and sin(nπ) arches the level to zero at both ends.
            float n = Mathf.Clamp01(t / 0.36f);
            float start = enabled ? 240f : 620f;
            float end = enabled ? 620f : 210f;
            float frequency = Mathf.Lerp(start, end, n);
            float amp = enabled ? Mathf.Sin(n * Mathf.PI) * 0.75f : Mathf.Sin(n * Mathf.PI) * 0.52f;
            float tone = Mathf.Sin(2f * Mathf.PI * frequency * t) * amp;
            float shimmer = Noise(t, enabled ? 3.7f : 7.2f) * Mathf.Sin(n * Mathf.PI) * 0.11f;
            return tone * 0.20f + shimmer;
        });
    }

    private static AudioClip CreateWindWarning()
    {
        return MakeClip("SFX_Grey_Wind_Warning", 0.80f, t =>
        {
            float env = Mathf.Sin(Mathf.Clamp01(t / 0.8f) * Mathf.PI);
            // The frequency term 155 + 90t grows with time, so the tone rises under the noise.
            float gust = Mathf.Sin(2f * Mathf.PI * (155f + 90f * t) * t) * 0.12f;
            return (Noise(t, 11.3f) * 0.17f + gust) * env;
        });
    }

    private static AudioClip CreateWindGust()
    {
        return MakeClip("SFX_Grey_Wind_Gust", 1.05f, t =>
        {
            float n = Mathf.Clamp01(t / 1.05f);
            // The sine arch is weighted by 0.5 + 0.5n, which pushes the loudest point past the
            // middle of the clip.
            float env = Mathf.Sin(n * Mathf.PI) * (0.5f + 0.5f * n);
            float body = Mathf.Sin(2f * Mathf.PI * (72f + n * 48f) * t) * 0.19f;
            return (Noise(t, 19.1f) * 0.24f + body) * env;
        });
    }

    private static AudioClip CreateUiConfirm()
    {
        return MakeClip("SFX_UI_Confirm", 0.22f, t =>
            Bell(t, 0f, 660f, 0.13f, 12f) +
            Bell(t, 0.045f, 990f, 0.10f, 14f));
    }

    private static float Bell(float t, float start, float frequency, float amplitude, float decay)
    {
        float local = t - start;
        // Returns silence before the start offset, so bells with different offsets can simply be
        // summed.
        if (local < 0f) return 0f;
        float env = Mathf.Exp(-decay * local);
        float phase = 2f * Mathf.PI * frequency * local;
        // Adds an inharmonic partial at 2.76 times the frequency at 16% level; with decay 5.5 the
        // envelope is exp(-2.75) ≈ 0.064 after 0.5 s.
        return (Mathf.Sin(phase) + Mathf.Sin(phase * 2.76f) * 0.16f) * amplitude * env;
    }

    private static float Noise(float t, float seed)
    {
        // Deterministic pseudo-noise made from the product of two fast sines of the sample
        // position shifted by the seed, within ±0.5; the same t and seed give the same value.
        return Mathf.Sin((t * SampleRate + 1f) * 12.9898f + seed * 78.233f) * Mathf.Sin((t * SampleRate + 1f) * 4.1414f + seed * 19.19f) * 0.5f;
    }

    /// <summary>
    /// Note 69 maps to 440 Hz and each semitone multiplies by 2^(1/12), so note 57 gives 220 Hz.
    /// </summary>
    private static float MidiToFrequency(int note) => 440f * Mathf.Pow(2f, (note - 69) / 12f);

    private static AudioClip MakeClip(string clipName, float duration, System.Func<float, float> sample)
    {
        int count = Mathf.RoundToInt(duration * SampleRate);
        float[] data = new float[count];
        // Each sample is clamped to [-1, 1].
        for (int i = 0; i < count; i++) data[i] = Mathf.Clamp(sample(i / (float)SampleRate), -1f, 1f);
        return MakeClip(clipName, data);
    }

    private static AudioClip MakeClip(string clipName, float[] data)
    {
        // Creates a mono, non-streamed clip whose sample count is the buffer length.
        AudioClip clip = AudioClip.Create(clipName, data.Length, 1, SampleRate, false);
        clip.SetData(data, 0);
        return clip;
    }

    private void OnValidate()
    {
        // Only the fields change here; the sources take these values in Awake, and Start sets the
        // effects source again.
        musicVolume = Mathf.Clamp01(musicVolume);
        effectsVolume = Mathf.Clamp01(effectsVolume);
    }
}
