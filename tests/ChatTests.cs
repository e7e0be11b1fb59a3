/*
 * Tests the plugin end to end on the shared level that Game sets up. A message enters in one of
 * three ways: through the game's send method, through the game's own chat RPC, or through the
 * plugin's RPC sent by Receive. Each test then reads the words queued on a player's voice, the
 * clips played, or the console output. The local player publishes a version property and the other
 * player does not, so the other counts as a player without the plugin. xUnit builds a new instance
 * for each test, so Reset runs before every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace repo_espeak;

public class ChatTests
{
    public ChatTests()
    {
        Game.Reset();
    }

    /// <summary>
    /// The plugin's message as another client with the plugin delivers it.
    /// </summary>
    private static void Receive(PlayerAvatar sender, string message, bool crouching = false, string variant = "f2", int speed = 200, int pitch = 60, bool natural = false, int gap = 10)
    {
        // The arguments go in the order message, crouching, language, variant, speed, pitch,
        // natural, gap. The RPC invokes the method of that name on each component of the sender's
        // object that has it.
        sender.photonView.RPC("eSpeakChatMessageSendRPC", RpcTarget.All, message, crouching, "en", variant, speed, pitch, natural, gap);
    }

    [Fact]
    public void JoiningGivesEachVoiceItsPlayerAndTheLocalAvatarPublishesItsVersion()
    {
        Assert.NotNull(Game.other.voiceChat.ttsVoice.GetComponent<playerEspeak>());
        Assert.NotNull(Game.other.GetComponent<punEspeak>());
        Assert.Equal(punEspeak.mod_version, Game.local.photonView.Owner.CustomProperties["espeakVersion"]);
        Assert.False(Game.other.photonView.Owner.CustomProperties.ContainsKey("espeakVersion"));
    }

    [Fact]
    public void SendingSpeaksTheMessageWithThePlayersOwnSettings()
    {
        AudioSource source = Game.local.voiceChat.ttsVoice.audioSource;
        int played = source.played.Count;
        Game.local.ChatMessageSend("hello world", false);
        List<TTSWord> words = Game.Words(Game.local);
        // Without full sentences, each word is queued on its own.
        Assert.Equal(["hello", "world"], words.Select(w => w.word));
        // The parameters are language, variant, pitch, speed and gap; pitch 60 and speed 200 are
        // the values Reset gives the player's own voice.
        Assert.All(words, w => Assert.Equal(new eSpeakParameters("en", "f2", 60, 200, 10), w.parameters));
        // Two words give two clips, and PlayOut waits until both have played.
        Program.PlayOut();
        Assert.Equal(played + 2, source.played.Count);
    }

    [Fact]
    public void ReceivedWordsPlayInOrderEachAfterTheClipBeforeIt()
    {
        AudioSource source = Game.local.voiceChat.ttsVoice.audioSource;
        int played = source.played.Count;
        List<(DateTime before, DateTime after)> frames = [];
        string log = Game.Run(() =>
        {
            Receive(Game.local, "one two three");
            // Runs frames until three more clips have played, giving up after ten seconds.
            for (DateTime end = DateTime.UtcNow.AddSeconds(10); source.played.Count < played + 3 && DateTime.UtcNow < end; Thread.Sleep(1))
            {
                DateTime before = DateTime.UtcNow;
                MonoBehaviour.RunFrame();
                // A clip beyond those already counted means this frame played the next word, so
                // the frame's start and end are recorded.
                if (source.played.Count > played + frames.Count)
                {
                    frames.Add((before, DateTime.UtcNow));
                }
            }
        });
        Assert.Equal(3, frames.Count);
        // The shown lines come from VoiceText, and their order in the log follows the word order.
        Assert.True(log.IndexOf("shown: one") < log.IndexOf("shown: two") && log.IndexOf("shown: two") < log.IndexOf("shown: three"));
        for (int i = 1; i < 3; i++)
        {
            // The longest that can have passed between two clips: from the start of the frame that
            // played the one before to the end of the frame that played the next.
            Assert.True((frames[i].after - frames[i - 1].before).TotalSeconds >= source.played[played + i - 1].length);
        }
    }

    [Fact]
    public void TheGamesOwnMessageIsDroppedFromPlayersWithThePluginAndSpokenWithTheLocalDefaultsForOthers()
    {
        // The local player has the plugin, so the game's own message from it is neither queued nor
        // passed on to the game voice.
        string log = Game.Run(() => Game.local.ChatMessageSendRPC("hello", false));
        Assert.Empty(Game.Words(Game.local));
        Assert.DoesNotContain("game voice says", log);

        Game.other.ChatMessageSendRPC("hi there", false);
        Assert.Equal(["hi", "there"], Game.Words(Game.other).Select(w => w.word));
        // The other player has no version property, so its message takes the defaults Reset sets
        // for players without the plugin: fr, m3, pitch 30, speed 150.
        Assert.Equal(new eSpeakParameters("fr", "m3", 30, 150, 10), Game.Words(Game.other)[0].parameters);
    }

    [Fact]
    public void ALeadingTagPicksTheLanguageOfThatMessageAndIsStripped()
    {
        Game.local.ChatMessageSend("[de] guten Tag", false);
        Assert.Equal(["guten", "Tag"], Game.Words(Game.local).Select(w => w.word));
        Assert.Equal("de", Game.Words(Game.local)[0].parameters.Language);
    }

    [Fact]
    public void ADisabledRecorderSendsNothingWithoutTheSpeakingFlagAndADisabledAvatarWhispers()
    {
        Game.other.voiceChat.recordingEnabled = false;
        Game.local.ChatMessageSend("hello", false);
        Assert.Empty(Game.Words(Game.local));
        Game.local.ChatMessageSend("hello", true);
        Assert.Single(Game.Words(Game.local));

        // A disabled avatar is expected to whisper, which shows both in the word's flag and as the
        // whisper variant.
        Game.local.isDisabled = true;
        Game.local.ChatMessageSend("hello", true);
        Assert.True(Game.Words(Game.local)[0].whisper);
        Assert.Equal("whisper", Game.Words(Game.local)[0].parameters.Variant);
    }

    [Fact]
    public void MessagesAreDroppedOutsideStateMainAndFromSendersWithoutTheSameVersion()
    {
        // The other player has no version property, so its plugin message is dropped.
        Receive(Game.other, "hello");
        Assert.Empty(Game.Words(Game.other));
        GameDirector.instance.currentState = GameDirector.gameState.Load;
        Receive(Game.local, "hello");
        Assert.Empty(Game.Words(Game.local));
    }

    [Fact]
    public void WhisperVariantsAreClearedOutOfRangeValuesFallBackAndCrouchingWhispers()
    {
        // Variant "whisperf" becomes empty. Speed 79 and pitch 100 are each rejected and give the
        // fixed 100 and 25 the test expects.
        Receive(Game.local, "hello", variant: "whisperf", speed: 79, pitch: 100);
        Assert.Equal(new eSpeakParameters("en", "", 25, 100, 10), Game.Words(Game.local)[0].parameters);
        // Speed 500 and pitch 0 are both kept as sent.
        Receive(Game.local, "hello", speed: 500, pitch: 0);
        Assert.Equal(new eSpeakParameters("en", "f2", 0, 500, 10), Game.Words(Game.local)[0].parameters);
        Receive(Game.local, "hello", crouching: true);
        Assert.Equal("whisper", Game.Words(Game.local)[0].parameters.Variant);
        Assert.True(Game.Words(Game.local)[0].whisper);
    }

    [Fact]
    public void TheGapStaysOnlyWithFullSentencesOnLocallyAndWithinItsRange()
    {
        // With full sentences off, a gap of 500 becomes 10. With them on, 1001 also becomes 10,
        // while 500 is kept.
        Receive(Game.local, "hello", gap: 500);
        Assert.Equal(10, Game.Words(Game.local)[0].parameters.Gap);
        repo_espeak.natural_voice.Value = true;
        Receive(Game.local, "hello", gap: 1001);
        Assert.Equal(10, Game.Words(Game.local)[0].parameters.Gap);
        Receive(Game.local, "hello", gap: 500);
        Assert.Equal(500, Game.Words(Game.local)[0].parameters.Gap);
    }

    [Fact]
    public void BlacklistedWordsBecomeSpaces()
    {
        // "abc a.c darned" becomes "abc    ed". Entries are trimmed and empty entries skipped.
        // "a.c" is matched literally, so "abc" stays and only "a.c" turns into one space. "DARN"
        // matches "darn" regardless of case, which leaves "ed".
        repo_espeak.blacklist.Value = " a.c , ,DARN";
        Receive(Game.local, "abc a.c darned", natural: true);
        Assert.Equal("abc    ed", Game.Words(Game.local).Single().word);
    }

    [Fact]
    public void FullSentencesGiveOneClipAndANewSentenceStopsTheQueuedWords()
    {
        Receive(Game.local, "one two three", natural: true);
        Assert.Equal("one two three", Game.Words(Game.local).Single().word);

        AudioSource source = Game.local.voiceChat.ttsVoice.audioSource;
        // The first frame plays "one", and "four" then replaces the queued "two three". So the
        // next frame adds exactly one clip and leaves nothing queued.
        Receive(Game.local, "one two three");
        MonoBehaviour.RunFrame();
        int played = source.played.Count;
        Receive(Game.local, "four");
        MonoBehaviour.RunFrame();
        Assert.Equal(played + 1, source.played.Count);
        Assert.Empty(Game.Words(Game.local));
    }

    [Fact]
    public void InSinglePlayerTheGamesOwnVoiceSpeaks()
    {
        // A player joined after multiplayer is turned off gets its components started by the frame
        // below.
        SemiFunc.multiplayer = false;
        PlayerAvatar player = Program.Join(true);
        MonoBehaviour.RunFrame();
        string log = Game.Run(() => player.ChatMessageSend("hello", false));
        Assert.Contains("game voice says: hello", log);
    }
}
