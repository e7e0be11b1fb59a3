/*
 * Calls Client.Speak directly on a new word and judges the samples it returns. This relies on Game
 * having loaded the plugin, and espeak-ng with it.
 */
using System;
using System.Linq;
using Xunit;

namespace repo_espeak;

public class ClientTests
{
    private static float[] Speak(string language, int pitch, bool whisper = false)
    {
        Assert.NotNull(Game.loadLog); // the plugin is loaded, with espeak-ng
        TTSWord word = new TTSWord("hello", null, new eSpeakParameters(language, "", pitch, 175, 10), whisper);
        Client.Speak(word);
        return word.audio_buffer;
    }

    /// <summary>
    /// A whispered voice is noise, and a higher voice vibrates faster: both cross zero more often.
    /// </summary>
    private static int ZeroCrossings(float[] audio) => audio.Skip(1).Where((s, i) => s < 0 != audio[i] < 0).Count();

    [Fact]
    public void SpeakGivesRealSoundThatWhisperAndPitchChange()
    {
        float[] plain = Speak("en", 50);
        // More than a tenth of a second of sound, with a peak above 0.1.
        Assert.True(plain.Length > Client.sampleRate / 10);
        Assert.True(plain.Max(s => Math.Abs(s)) > 0.1f);
        // Whispering must add over half again as many zero crossings, and pitch 99 at least 5%
        // more than pitch 0.
        Assert.True(ZeroCrossings(Speak("en", 50, whisper: true)) > 1.5 * ZeroCrossings(plain));
        Assert.True(ZeroCrossings(Speak("en", 99)) > 1.05 * ZeroCrossings(Speak("en", 0)));
    }

    [Fact]
    public void AnUnknownVoiceIsLoggedAndTheWordStillSounds()
    {
        float[] audio = null;
        // "xx" is rejected, yet the word sounds, because the previously accepted voice stays.
        string log = Game.Run(() => audio = Speak("xx", 50));
        Assert.Contains("rejected the voice xx", log);
        Assert.True(audio.Max(s => Math.Abs(s)) > 0.1f);
    }
}
