using System.IO;
using UnityEngine;
using Xunit;

public class SoundRules : RulesScene
{
    [Fact]
    public void SavedVolumesOutsideTheRangeLoadClampedAndMissingOnesUseDefaults()
    {
        File.AppendAllText(PrefsPath, "f|LastFlame.MasterVolume|3\nf|LastFlame.SFXVolume|-1\n");
        Restart();
        Assert.Equal(1f, AudioListener.volume);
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
        Assert.Equal(0.2f, Get<AudioSource>("AudioManager").volume);
    }
}
