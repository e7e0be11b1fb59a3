namespace repo_espeak;

/// <summary>
/// Holds one unit of speech and, once it has been synthesized, its samples in audio_buffer, which
/// may stay null until then.
/// </summary>
public class TTSWord
{
    public string word { get; }
    public TTSVoice TTSInstance { get; }
    public eSpeakParameters parameters { get; }
    public float[] audio_buffer { get; set; }
    public bool whisper { get; }

    public TTSWord(string w, TTSVoice a, eSpeakParameters p, bool c = false, float[] ab = null)
    {
        word = w;
        TTSInstance = a;
        parameters = p;
        audio_buffer = ab;
        // The whisper flag comes from the crouch state when the message was sent.
        whisper = c;
    }
}
