/*
 * Turns chat text into eSpeak speech on each player's game voice, word by word or as whole
 * sentences. punEspeak publishes the local add-on version in Photon custom properties and receives
 * the chat RPC. The handler checks the avatar owner's version, resets out-of-range values to
 * defaults, strips blacklisted text and hands the message to the playerEspeak on the same avatar's
 * TTSVoice. playerEspeak queues one TTSWord per piece of text and asks Client to synthesize each
 * one. Its Update then plays the head of the queue once that word's audio buffer is filled and the
 * previous clip has ended.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System;
using System.Reflection.Emit;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using ExitGames.Client.Photon;
using Photon.Pun;
using System.Text.RegularExpressions;
using Debug = UnityEngine.Debug;

namespace repo_espeak;

/// <summary>
/// Voice settings for one sentence, copied into each TTSWord; range checks happen in the RPC
/// handler and the config, not in this struct.
/// </summary>
public struct eSpeakParameters{
    public string Language;
    public string Variant;
    public int Pitch;
    public int Speed;
    public int Gap;

    public eSpeakParameters(string language, string variant, int pitch, int speed, int gap){
        Language = language;
        Variant = variant;
        Pitch = pitch;
        Speed = speed;
        Gap = gap;
    }
}

/// <summary>
/// Added to each TTSVoice in multiplayer; holds a first-in, first-out queue of words and the
/// Unix-millisecond time until which the current clip plays.
/// </summary>
class playerEspeak : MonoBehaviour{
    public TTSVoice ttsvoice;
    /// <summary>
    /// Zero means nothing is playing, so the next ready word can start at once.
    /// </summary>
    public long end_timestamp = 0;
    public List<TTSWord> words = new List<TTSWord>();
    /// <summary>
    /// Fallback used by schedule_play when it is given no parameters; set by init.
    /// </summary>
    public static eSpeakParameters TTSParameters = default;

    /// <summary>
    /// Failures are logged and not rethrown, so the caller carries on. The data folder name is
    /// appended to espeak_data_path here.
    /// </summary>
    public static void init(string language, string variant, int pitch, int speed, int gap, string espeak_data_path) {
        TTSParameters = new eSpeakParameters(language, variant, pitch, speed, gap);
        try 
        {
           espeak_data_path+="\\espeak-ng-data";
           Client.Initialize(espeak_data_path);
        } catch (Exception e) {
            repo_espeak.Logger.LogError(e);
        }
    }

    /// <summary>
    /// Plays at most one word per frame and looks only at the head of the queue, so a later word
    /// with ready audio waits behind an earlier one still without audio. Example: a 0.42 s clip
    /// started at time t sets end_timestamp to t+420, and the next word starts on the first frame
    /// after that.
    /// </summary>
    public void Update() {
        if(words.Count > 0 && words[0] != null) {
            bool stop = false;
            long currentTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            if(currentTimestamp <= end_timestamp) {
                stop = true;
            }

            if(words[0].audio_buffer != null && !stop) {
                repo_espeak.Logger.LogDebug(string.Format("{0}: Playing word: {1}", ttsvoice.GetInstanceID(), words[0].word));

                // Mono clip sized to the sample count, at the client's sample rate.
                AudioClip clip = AudioClip.Create("espeakTTS" + ttsvoice.GetInstanceID().ToString(), words[0].audio_buffer.Length, 1, Client.sampleRate, false);
                clip.SetData(words[0].audio_buffer, 0);
                end_timestamp = currentTimestamp + (long)(clip.length * 1000);
                words[0].TTSInstance.VoiceText(words[0].word, clip.length);
                words[0].TTSInstance.audioSource.PlayOneShot(clip);
                // The clip is freed once it has played, so clips do not pile up over a session.
                Destroy(clip, clip.length);

                // Removed only after playing, so a word with no audio yet stays at the head.
                words.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Drops every queued word, including those still waiting for audio, and clears end_timestamp
    /// so a new sentence need not wait for the old clip's end.
    /// </summary>
    public void stopSentence() {
        repo_espeak.Logger.LogDebug(string.Format("{0}: Stopping all current words...", ttsvoice.GetInstanceID()));
        words.RemoveAll(word => word != null);
        words.Clear();
        end_timestamp = 0;
    }

    public void speakSentence(string text, bool crouch, eSpeakParameters parameters, TTSVoice instance, bool natural) {
        // Interrupts whatever this voice was saying, vanilla or eSpeak, before queuing the new
        // text.
        instance.StopAndClearVoice();
        this.stopSentence();

        instance.setVoice(0);
        if (!instance.activeVoice){
            repo_espeak.Logger.LogError("Active voice is not set.");
        }
        text = instance.TranslateSpecialLetters(text);

        // In full-sentence mode the whole text is one item and plays as one clip; otherwise each
        // space-separated piece becomes its own clip, including empty pieces from double spaces.
        if(natural) {
            instance.words = new List<string>{text};
        } else {
            instance.words = new List<string>(text.Split(' '));
        }
        this.schedule_play(instance.words, instance, crouch, parameters);
    }

    /// <summary>
    /// Each word is queued before its audio is requested, so playback order follows word_list. The
    /// whisper flag is the crouch state.
    /// </summary>
    private void schedule_play(List<string> word_list, TTSVoice TTSInstance, bool whisper = false, eSpeakParameters? parameters = null) {
        parameters = parameters ?? TTSParameters;

        foreach (string word in word_list) {
            TTSWord w = new TTSWord(word, TTSInstance, (eSpeakParameters) parameters, whisper, null);
            words.Add(w);
            repo_espeak.Logger.LogDebug(string.Format("{0}: Generating audio for word: {1}", ttsvoice.GetInstanceID(), w.word));
            Client.Speak(w);
        }
    }
}

class punEspeak : MonoBehaviour{

    public PlayerAvatar playerAvatar;
    /// <summary>
    /// Senders and receivers match only when both publish this exact integer.
    /// </summary>
    public const int mod_version = 1;

    /// <summary>
    /// Sets the version on the avatar owner's Photon player so other clients can tell whether to
    /// expect this add-on's RPC.
    /// </summary>
    public void sendVersion() {
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable{
            { "espeakVersion", mod_version } 
        };
        playerAvatar.photonView.Owner.SetCustomProperties(props);
    }

    [PunRPC]
    public void eSpeakChatMessageSendRPC(string _message, bool crouching, string lang, string variant, int speed, int pitch, bool natural, int gap)
    {
        // Messages are spoken only while the game is in its Main state.
        if (GameDirector.instance.currentState == GameDirector.gameState.Main)
        {
            object version;
            playerAvatar.photonView.Owner.CustomProperties.TryGetValue("espeakVersion", out version);
            // A missing or different version ignores the RPC; the vanilla path then speaks that
            // message with the default voice.
            if(version is int && (int) version == mod_version) {
                // Whisper variants from the sender are reset, ignoring case, so whispering follows
                // only the crouch flag below.
                if(variant.ToLower() == "whisper" || variant.ToLower() == "whisperf") {
                    //Force "normal" variant 
                    variant = "";
                }
                // Out-of-range values are replaced, not clamped: pitch 120 becomes 25 and speed 60
                // becomes 100.
                if(pitch < 0 || pitch > 99) {
                    pitch = 25;
                }
                if(speed < 80 || speed > 500) {
                    speed = 100;
                }
                // When the receiver's own full-sentence setting is off, any gap becomes 10, as
                // does an out-of-range value such as 5 or 2000.
                if(!repo_espeak.natural_voice.Value || gap < 10 || gap > 1000) {
                    gap = 10;
                }
                variant = crouching ? "whisper" : variant; 

                // Entries are trimmed, empty ones skipped, and each is matched literally
                // regardless of case and replaced by a space; with blacklist "...,uh" the message
                // "Uh ok..." becomes " ok ".
                string[] blacklist = repo_espeak.blacklist.Value.Split(",");

                for(int i = 0; i < blacklist.Length; i++){
                    if (blacklist[i].Trim().Length == 0) {
                        continue;
                    }
                    _message = Regex.Replace(_message, Regex.Escape(blacklist[i].Trim()), " ", RegexOptions.IgnoreCase);
                }

                repo_espeak.Logger.LogDebug(string.Format("{0}: Received espeak TTS RPC", playerAvatar.GetInstanceID()));
                // This is the component added by the TTSVoice.Start postfix.
                playerEspeak player = playerAvatar.voiceChat.ttsVoice.GetComponent<playerEspeak>();
                player.speakSentence(_message, crouching, new eSpeakParameters(lang, variant, pitch, speed, gap), playerAvatar.voiceChat.ttsVoice, natural);
            }
        }
    }
}
