// Stand-in for the game's own classes: plain versions of what the plugin reads and patches. The four
// patched methods are public, keep the parameter names that the plugin's patches bind and are never
// inlined. The game's own voice is not rebuilt: it writes what it would say to the console.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    /// <summary>
    /// Set by the host.
    /// </summary>
    public static bool multiplayer;

    public static bool IsMultiplayer() => multiplayer;

    public static void Command(string _command) => Console.WriteLine($"[Game] command: {_command}");
}

public class GameDirector
{
    public enum gameState
    {
        Load,
        Main
    }

    public static GameDirector instance;
    public gameState currentState;
}

public class RunManager
{
    public static RunManager instance;
    public List<PlayerVoiceChat> voiceChats = new List<PlayerVoiceChat>();
}

public class PlayerVoiceChat : MonoBehaviour
{
    public bool recordingEnabled;
    public TTSVoice ttsVoice;
}

public class PlayerAvatar : MonoBehaviour
{
    public PhotonView photonView;
    public PlayerVoiceChat voiceChat;
    public bool isCrouching;
    public bool isDisabled;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChatMessageSend(string _message, bool debugMessage)
    {
        if (SemiFunc.IsMultiplayer())
        {
            photonView.RPC(nameof(ChatMessageSendRPC), RpcTarget.All, _message, isCrouching);
        }
        else
        {
            ChatMessageSendRPC(_message, isCrouching);
        }
    }

    [PunRPC]
    public void ChatMessageSendRPC(string _message, bool crouching)
    {
        voiceChat.ttsVoice.StartSpeakingWithHighlight(_message, crouching);
    }
}

public class TTSVoice : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public AudioSource audioSource;
    public bool activeVoice;
    public List<string> words = new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartSpeakingWithHighlight(string text, bool crouch)
    {
        Console.WriteLine($"[Game] game voice says: {text}");
    }

    public void StopAndClearVoice() => words.Clear();

    public void setVoice(int voiceIndex) => activeVoice = true;

    public string TranslateSpecialLetters(string text) => text;

    public void VoiceText(string text, float duration) => Console.WriteLine($"[Game] shown: {text} ({duration:0.00} s)");
}
