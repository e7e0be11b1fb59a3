/*
 * Holds one word with its voice instance, eSpeak parameters and whisper flag, all fixed at
 * construction; only the float audio buffer can change afterwards.
 */
namespace repo_espeak;

public class TTSWord
{
    public string word { get; }
    public TTSVoice TTSInstance { get; }
    public eSpeakParameters parameters { get; }
    public float[] audio_buffer { get; set; }
    public bool whisper { get; }

    public TTSWord(string word, TTSVoice TTSInstance, eSpeakParameters parameters, bool whisper = false, float[] audio_buffer = null)
    {
        this.word = word;
        this.TTSInstance = TTSInstance;
        this.parameters = parameters;
        // Stays null unless a buffer is passed here or assigned later through the setter.
        this.audio_buffer = audio_buffer;
        this.whisper = whisper;
    }
}
