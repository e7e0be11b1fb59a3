using System;
using System.Runtime.InteropServices;

namespace repo_espeak;

/// <summary>
/// Sequential layout with Pack = 1 mirrors the native event struct field by field; reordering or
/// resizing fields breaks marshalling.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
internal struct Event
{
    /// <summary>
    /// The numeric values must match the native event codes, since Type is read straight from
    /// native memory.
    /// </summary>
    public enum EventType : int
    {
        ListTerminated = 0,
        Word = 1,
        Sentence = 2,
        Mark = 3,
        Play = 4,
        End = 5,
        MessageTerminated = 6,
        Phoneme = 7,
        SetSampleRate = 8
    }
    public EventType Type;

    public UInt32 UniqueIdentifier;   // message identifier (or 0 for key or character)
    public int TextPosition;   // the number of characters from the start of the text
    public int Length;  // word length, in characters (for espeakEVENT_WORD)
    public int AudioPosition;  // the time in mS within the generated speech output data
    public int Sample;   // sample id (internal use)
    public IntPtr UserData;    // pointer supplied by the calling program
    public int Id;             // unused
}
