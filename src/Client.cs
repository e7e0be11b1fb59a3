/*
 * Drives the native espeak-ng library in synchronous mode. Initialize must run first: it starts
 * the library, keeps its sample rate and registers the callback. Speak sets the voice, rate, pitch
 * and word gap, then synthesizes one word. During that call espeak invokes OnSynth repeatedly;
 * OnSynth finds the word through a handle passed as user data, appends its samples to that word's
 * pending list and, on the final call, moves them into the word's audio buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace repo_espeak;

/// <summary>
/// Wraps the native espeak-ng library. Speech is synthesized synchronously; espeak hands the
/// samples to the synth callback, which finds their word through the user data of the Event.
/// </summary>
internal static class Client{
    private const string Library = "libespeak-ng";
    private const int AudioOutputSynchronous = 2;
    private const int InitializeDontExit = 0x8000;
    private const int PositionCharacter = 1;
    private const uint CharsUtf8 = 1;

    private enum Parameter : int{
        Rate = 1,
        Pitch = 3,
        WordGap = 7
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int SynthCallback(IntPtr wav, int numsamples, IntPtr events);

    [DllImport(Library)]
    private static extern int espeak_Initialize(int output, int buflength, string path, int options);
    [DllImport(Library)]
    private static extern void espeak_SetSynthCallback(SynthCallback callback);
    [DllImport(Library)]
    private static extern int espeak_SetVoiceByName(string name);
    [DllImport(Library)]
    private static extern int espeak_SetParameter(Parameter parameter, int value, int relative);
    [DllImport(Library)]
    private static extern int espeak_Synth(byte[] text, UIntPtr size, uint position, int positionType, uint endPosition, uint flags, IntPtr uniqueIdentifier, IntPtr userData);

    // Held here so that the delegate that native code calls is never collected.
    private static readonly SynthCallback callback = OnSynth;
    /// <summary>
    /// Speak adds a word's entry and the final callback for that word removes it.
    /// </summary>
    private static readonly Dictionary<TTSWord, List<float>> pending = new Dictionary<TTSWord, List<float>>();

    public static int sampleRate { get; private set; }

    public static void Initialize(string path) {
        int rate = espeak_Initialize(AudioOutputSynchronous, 0, path, InitializeDontExit);
        if(rate <= 0) {
            throw new InvalidOperationException($"espeak-ng could not be initialized from {path} (error {rate})");
        }
        sampleRate = rate;
        espeak_SetSynthCallback(callback);
    }

    public static void Speak(TTSWord word) {
        eSpeakParameters parameters = word.parameters;
        // A whispered word replaces any configured variant. Language "en" with Variant "f2" gives
        // "en+f2", and an empty variant gives just "en".
        string variant = word.whisper ? "whisper" : parameters.Variant;
        string voice = string.IsNullOrEmpty(variant) ? parameters.Language : parameters.Language + "+" + variant;
        int error = espeak_SetVoiceByName(voice);
        if(error != 0) {
            // Synthesis still goes ahead, so the word is spoken in whichever voice was last
            // accepted.
            repo_espeak.Logger.LogError($"espeak-ng rejected the voice {voice} (error {error}); the current voice is kept.");
        }
        espeak_SetParameter(Parameter.Rate, parameters.Speed, 0);
        espeak_SetParameter(Parameter.Pitch, parameters.Pitch, 0);
        // espeak counts the word gap in units of 10 ms.
        espeak_SetParameter(Parameter.WordGap, parameters.Gap / 10, 0);

        // espeak reads the text as NUL-terminated, so the terminator is appended and counted in
        // the size passed below.
        byte[] text = Encoding.UTF8.GetBytes(word.word + "\0");
        GCHandle handle = GCHandle.Alloc(word);
        // The list is created before synthesis because the callback looks it up by this word.
        pending[word] = new List<float>();
        try {
            espeak_Synth(text, (UIntPtr)text.Length, 0, PositionCharacter, 0, CharsUtf8, IntPtr.Zero, GCHandle.ToIntPtr(handle));
        } finally {
            // Freeing here works because synchronous output delivers every callback before
            // espeak_Synth returns.
            handle.Free();
        }
    }

    private static int OnSynth(IntPtr wav, int numsamples, IntPtr events) {
        // Only the first event is read; it carries the user data given to espeak_Synth.
        Event first = (Event)Marshal.PtrToStructure(events, typeof(Event));
        TTSWord word = (TTSWord)GCHandle.FromIntPtr(first.UserData).Target;
        List<float> buffer = pending[word];
        // A null buffer ends the message.
        if(wav == IntPtr.Zero) {
            word.audio_buffer = buffer.ToArray();
            pending.Remove(word);
            return 0;
        }
        short[] samples = new short[numsamples];
        Marshal.Copy(wav, samples, 0, numsamples);
        foreach (short sample in samples) {
            // Scales 16-bit samples to floats: -32768 becomes -1.0 and 16384 becomes 0.5.
            buffer.Add(sample / 32768f);
        }
        return 0;
    }
}
