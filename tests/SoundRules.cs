/*
 * Checks loaded and changed volume settings through restarts, menu clicks and sliders, and samples
 * the music clip's loop.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SoundRules : RulesScene
{
    [Fact]
    public void SavedVolumesOutsideTheRangeLoadClampedAndMissingOnesUseDefaults()
    {
        // Master 3 and SFX -1 lie outside 0 to 1 and music is not saved; Restart reloads the scene
        // so it reads them.
        File.AppendAllText(PrefsPath, "f|LastFlame.MasterVolume|3\nf|LastFlame.SFXVolume|-1\n");
        Restart();
        Assert.Equal(1f, AudioListener.volume);
        // The Memory source follows the SFX volume, clamped here to 0.
        Assert.Equal(0f, Get<AudioSource>("Memory").volume);
        Assert.Equal(0.65f, Field<AudioSource>(Get<AudioManager>("AudioManager"), "musicSource").volume);
        Do("click SettingsButton");
        string screen = Show();
        Assert.Contains("/MasterValue: Text \"100%\"", screen);
        Assert.Contains("/SfxValue: Text \"0%\"", screen);
        Assert.Contains("/MusicValue: Text \"65%\"", screen);
    }

    [Fact]
    public void MenuSettingsFollowVolumesChangedInThePauseSettings()
    {
        StartRound();
        Do("press escape", "click PauseSettingsButton", "slide PauseMusicSlider 0.2", "click PauseSettingsBackButton");
        Do("click PauseMenuButton", "click SettingsButton");
        Assert.Contains("/MusicValue: Text \"20%\"", Show());
        Do("slide MasterSlider 0.5");
        // Master at 0.5 leaves the first AudioSource on AudioManager at the music volume of 0.2
        // set in the pause settings.
        Assert.Equal(0.2f, Get<AudioSource>("AudioManager").volume);
    }

    [Fact]
    public void MusicLoopPeaksUnderOneAndBeginsAndEndsAtSilence()
    {
        AudioClip clip = Field<AudioSource>(Get<AudioManager>("AudioManager"), "musicSource").clip;
        float[] data = new float[clip.samples];
        clip.GetData(data, 0);
        float peak = 0f;
        foreach (float sample in data) peak = Mathf.Max(peak, Mathf.Abs(sample));
        Assert.InRange(peak, 0.05f, 1f);
        // Both ends are zero to three decimals, so the loop starts and stops in silence.
        Assert.Equal(0f, data[0], 3);
        Assert.Equal(0f, data[data.Length - 1], 3);
    }
}
