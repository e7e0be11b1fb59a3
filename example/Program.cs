// The host's part, which the mod loader in a running multiplayer game does, with the stand-ins from
// stubs/: lays out a level, loads the plugin, lets two players join and says each command-line
// argument as a chat message of the local player, or, after "other:", of the player without the plugin.
using System;
using System.Linq;
using System.Threading;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace repo_espeak;

public static class Program
{
    public static void Main(string[] args)
    {
        LayOutLevel();
        new GameObject().AddComponent<repo_espeak>();
        PlayerAvatar local = Join(true);
        PlayerAvatar other = Join(false);
        MonoBehaviour.RunFrame();

        foreach (string message in args)
        {
            if (message.StartsWith("other:"))
            {
                // As the other player's client delivers the game's own chat message.
                other.photonView.RPC(nameof(PlayerAvatar.ChatMessageSendRPC), RpcTarget.All, message.Substring("other:".Length).Trim(), false);
            }
            else
            {
                local.ChatMessageSend(message, false);
            }
            PlayOut();
        }
    }

    /// <summary>
    /// A running multiplayer level: the game in state Main, the players' voice chats recording.
    /// </summary>
    public static void LayOutLevel()
    {
        SemiFunc.multiplayer = true;
        GameDirector.instance = new GameDirector { currentState = GameDirector.gameState.Main };
        RunManager.instance = new RunManager();
    }

    /// <summary>
    /// A player joins as the game makes one. Only the local player's view is its own.
    /// </summary>
    public static PlayerAvatar Join(bool local)
    {
        GameObject player = new GameObject();
        PhotonView view = player.AddComponent<PhotonView>();
        view.Owner = new Player();
        view.IsMine = local;
        PlayerVoiceChat voiceChat = player.AddComponent<PlayerVoiceChat>();
        voiceChat.recordingEnabled = true;
        voiceChat.ttsVoice = player.AddComponent<TTSVoice>();
        voiceChat.ttsVoice.audioSource = player.AddComponent<AudioSource>();
        RunManager.instance.voiceChats.Add(voiceChat);
        PlayerAvatar avatar = player.AddComponent<PlayerAvatar>();
        avatar.voiceChat = voiceChat;
        voiceChat.ttsVoice.playerAvatar = avatar;
        return avatar;
    }

    /// <summary>
    /// Runs engine frames until the speech has played: until nothing new has played for the last
    /// clip's length and a second more.
    /// </summary>
    public static void PlayOut()
    {
        AudioSource[] sources = RunManager.instance.voiceChats.Select(v => v.ttsVoice.audioSource).ToArray();
        int[] played = sources.Select(s => s.played.Count).ToArray();
        DateTime quietUntil = DateTime.UtcNow.AddSeconds(1);
        while (DateTime.UtcNow < quietUntil)
        {
            MonoBehaviour.RunFrame();
            for (int i = 0; i < sources.Length; i++)
            {
                if (sources[i].played.Count != played[i])
                {
                    played[i] = sources[i].played.Count;
                    quietUntil = DateTime.UtcNow.AddSeconds(1 + sources[i].played.Last().length);
                }
            }
            Thread.Sleep(10);
        }
    }
}
