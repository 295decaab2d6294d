// Stand-in for Unity's audio: nothing sounds; clips keep their samples and sources keep what is set.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] data;

        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            int count = Math.Min(data.Length, this.data.Length - start);
            if (count < 0)
            {
                return false;
            }

            Array.Copy(data, 0, this.data, start, count);
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            int count = Math.Min(data.Length, this.data.Length - start);
            if (count < 0)
            {
                return false;
            }

            Array.Copy(this.data, start, data, 0, count);
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private float volumeValue = 1f;

        public AudioClip clip { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }

        // The stand-in's own, so tests can see that an effect played.
        public int OneShotCount { get; private set; }
        public AudioClip LastOneShot { get; private set; }

        public void Play()
        {
            if (CanPlay())
            {
                // Nothing sounds in this stub, so isPlaying stays true until Stop, or until Play
                // runs with no clip, even for a clip that does not loop; in Unity it turns false
                // once the clip has played out.
                isPlaying = clip != null;
            }
        }

        public void Stop() => isPlaying = false;

        /// <summary>
        /// volumeScale is ignored here; a one-shot that can play only raises OneShotCount and sets
        /// LastOneShot.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot without a clip");
                return;
            }

            if (CanPlay())
            {
                OneShotCount++;
                LastOneShot = clip;
            }
        }

        private bool CanPlay()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Play on an inactive source: " + name);
                return false;
            }

            return true;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
