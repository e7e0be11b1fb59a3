/*
 * Loads the eSpeak text-to-speech add-on: binds config entries, locates the espeak-ng-data folder
 * next to the plugin, initializes synthesis and installs Harmony patches. In multiplayer the
 * patches attach a playerEspeak to each TTSVoice and a punEspeak to each avatar, and the local
 * avatar publishes its add-on version. Sending a chat message broadcasts an RPC carrying the
 * sender's own voice settings. On receipt, the game's own speaking call is dropped for senders
 * with a matching version; for all others it is replaced by eSpeak speech using the default_*
 * settings. A missing data folder ends Awake before patching, leaving the game unchanged.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using BepInEx;
using BepInEx.Logging;
using BepInEx.Configuration;

using HarmonyLib;

using Photon.Pun;

using UnityEngine;
using BepInEx.Bootstrap;
using System.Text.RegularExpressions;

namespace repo_espeak;


[BepInPlugin("Solnevio.espeakTTS", "espeakTTS", "0.2.3")]
public class repo_espeak : BaseUnityPlugin
{
    /// <summary>
    /// Assigned in Awake; the static Logger reads through it.
    /// </summary>
    internal static repo_espeak Instance { get; private set; } = null!;
    /// <summary>
    /// The local player's own voice, sent with every chat RPC.
    /// </summary>
    public static ConfigEntry<string> language = null!;
    public static ConfigEntry<string> variant = null!;
    public static ConfigEntry<int> pitch = null!;
    public static ConfigEntry<int> speed = null!;

    /// <summary>
    /// Voice used locally for players whose add-on version is missing or different.
    /// </summary>
    public static ConfigEntry<string> default_language = null!;
    public static ConfigEntry<string> default_variant = null!;
    public static ConfigEntry<int> default_pitch = null!;
    public static ConfigEntry<int> default_speed = null!;

    /// <summary>
    /// Sent with each message and also checked by receivers: when their own value is off, received
    /// gaps are reset to 10.
    /// </summary>
    public static ConfigEntry<bool> natural_voice = null!;
    public static ConfigEntry<int> natural_gap = null!;
    /// <summary>
    /// Comma-separated literal substrings removed from received messages.
    /// </summary>
    public static ConfigEntry<string> blacklist = null!;

    //Based on espeak_ListVoices
    public static readonly string[] language_list = [
        "af",
        "sq",
        "am",
        "ar",
        "an",
        "hy",
        "hyw",
        "as",
        "az",
        "ba",
        "cu",
        "eu",
        "be",
        "bn",
        "bpy",
        "bs",
        "bg",
        "my",
        "ca",
        "chr",
        "yue",
        "hak",
        "haw",
        "cmn",
        "hr",
        "cs",
        "da",
        "nl",
        "en-us",
        "en",
        "en-029",
        "en-gb-x-gbclan",
        "en-gb-x-rp",
        "en-gb-scotland",
        "en-gb-x-gbcwmd",
        "eo",
        "et",
        "fa",
        "fa-latn",
        "fi",
        "fr-be",
        "fr",
        "fr-ch",
        "ga",
        "gd",
        "ka",
        "de",
        "grc",
        "el",
        "kl",
        "gn",
        "gu",
        "ht",
        "he",
        "hi",
        "hu",
        "is",
        "id",
        "ia",
        "io",
        "it",
        "ja",
        "kn",
        "kok",
        "ko",
        "ku",
        "kk",
        "ky",
        "la",
        "lb",
        "ltg",
        "lv",
        "lfn",
        "lt",
        "jbo",
        "mi",
        "mk",
        "ms",
        "ml",
        "mt",
        "mr",
        "nci",
        "ne",
        "nb",
        "nog",
        "or",
        "om",
        "pap",
        "py",
        "pl",
        "pt-br",
        "qdb",
        "qu",
        "quc",
        "qya",
        "pt",
        "pa",
        "piqd",
        "ro",
        "ru",
        "ru-lv",
        "uk",
        "sjn",
        "sr",
        "tn",
        "sd",
        "shn",
        "si",
        "sk",
        "sl",
        "smj",
        "es",
        "es-419",
        "sw",
        "sv",
        "ta",
        "th",
        "tk",
        "tt",
        "te",
        "tr",
        "ug",
        "ur",
        "uz",
        "vi-vn-x-central",
        "vi",
        "vi-vn-x-south",
        "cy"
        ];
    /// <summary>
    /// The empty first entry means no variant. No whisper variant is listed, so whispering comes
    /// only from crouching.
    /// </summary>
    public static readonly string[] variant_list = [
        "",
        "semibot",
        "adam",
        "Alex",
        "Alicia",
        "Andrea",
        "Andy",
        "anika",
        "anikaRobot",
        "Annie",
        "announcer",
        "antonio",
        "AnxiousAndy",
        "aunty",
        "belinda",
        "benjamin",
        "boris",
        "caleb",
        "croak",
        "david",
        "Demonic",
        "Denis",
        "Diogo",
        "ed",
        "edward",
        "edward2",
        "f1",
        "f2",
        "f3",
        "f4",
        "f5",
        "fast",
        "Gene",
        "Gene2",
        "grandma",
        "grandpa",
        "gustave",
        "Henrique",
        "Hugo",
        "iven",
        "iven2",
        "iven3",
        "iven4",
        "Jacky",
        "john",
        "kaukovalta",
        "klatt",
        "klatt2",
        "klatt3",
        "klatt4",
        "klatt5",
        "klatt6",
        "Lee",
        "linda",
        "m1",
        "m2",
        "m3",
        "m4",
        "m5",
        "m6",
        "m7",
        "m8",
        "marcelo",
        "Marco",
        "Mario",
        "max",
        "Michael",
        "michel",
        "miguel",
        "Mike",
        "Mr serious",
        "Nguyen",
        "norbert",
        "pablo",
        "paul",
        "pedro",
        "quincy",
        "RicishayMax",
        "RicishayMax2",
        "RicishayMax3",
        "rob",
        "robert",
        "robosoft",
        "robosoft2",
        "robosoft3",
        "robosoft4",
        "robosoft5",
        "robosoft6",
        "robosoft7",
        "robosoft8",
        "sandro",
        "shelby",
        "steph",
        "steph2",
        "steph3",
        "Storm",
        "travis",
        "Tweaky",
        "UniRobot",
        "victor",
        "zac"
        ];

    /// <summary>
    /// Valid only after Instance is set in Awake.
    /// </summary>
    public static ManualLogSource Logger => Instance._logger;
    private ManualLogSource _logger => base.Logger;
    /// <summary>
    /// Created on the first Patch call and reused after that.
    /// </summary>
    internal Harmony? Harmony { get; set; }

    private void Awake()
    {
        // AcceptableValueList limits the value to the listed identifiers.
        language = Config.Bind("General", "Language",
            "en",
            new ConfigDescription("Language set for the TTS. You can find the identifier for your language here: https://github.com/espeak-ng/espeak-ng/blob/59823f30e3edbd01e87002c04a49ebfd63edaaa7/docs/languages.md", new AcceptableValueList<string>(repo_espeak.language_list)));
        variant = Config.Bind("General", "Variant",
            "semibot",
            new ConfigDescription("Variant of the voice", new AcceptableValueList<string>(repo_espeak.variant_list)));

        // Pitch and speed ranges match the ones the RPC handler enforces on receipt.
        pitch = Config.Bind("General", "Pitch",
            50,
            new ConfigDescription("Pitch of the voice, 0-99", new AcceptableValueRange<int>(0, 99)));
        speed = Config.Bind("General", "Speed",
            175,
            new ConfigDescription("Speed of the voice, 80-500", new AcceptableValueRange<int>(80, 500)));


        default_language = Config.Bind("TTS for players without the mod installed", "Language",
            "en",
            new ConfigDescription("Language set for the TTS for players without the mod installed", new AcceptableValueList<string>(repo_espeak.language_list)));

        default_variant = Config.Bind("TTS for players without the mod installed", "Variant",
            "semibot",
            new ConfigDescription("Variant of the voice", new AcceptableValueList<string>(repo_espeak.variant_list)));

        default_pitch = Config.Bind("TTS for players without the mod installed", "Pitch",
            50,
            new ConfigDescription("Pitch of the voice, 0-99", new AcceptableValueRange<int>(0, 99)));
        default_speed = Config.Bind("TTS for players without the mod installed", "Speed",
            175,
            new ConfigDescription("Speed of the voice, 80-500", new AcceptableValueRange<int>(80, 500)));



        natural_voice = Config.Bind("Full sentences settings", "Enable full sentences",
            false,
            new ConfigDescription("Enable or disable full sentences (whole sentences spoken instead of word by word)"));
        // Also passed to init as the fallback gap.
        natural_gap = Config.Bind("Full sentences settings", "Gap",
            10,
            new ConfigDescription("Word gap in sentences, in milliseconds", new AcceptableValueRange<int>(10, 1000)));
        // The default entry "..." means runs of three dots are replaced by a space in received
        // messages.
        blacklist = Config.Bind("Words blacklist", "Blacklist",
            "...",
            new ConfigDescription("Word list that will be skipped by TTS. Separated by commas (e.g. \"...,test,etc\")", tags: ["HideFromREPOConfig"]));

        // Must be set before the first Logger call below, which reads through it.
        Instance = this;

        // Detached and flagged HideAndDontSave so the plugin object is hidden from the hierarchy
        // and not saved with the scene.
        base.gameObject.transform.parent = null;
        base.gameObject.hideFlags = HideFlags.HideAndDontSave;

        // The data folder is accepted in a plugins subfolder first, then directly next to the
        // assembly.
        var myDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        if (Directory.Exists(myDir + "\\plugins\\espeak-ng-data"))
        {
            myDir += "\\plugins";
        }
        else if (!Directory.Exists(myDir + "\\espeak-ng-data"))
        {
            // Returning here skips initialization and patching, so the game keeps its own voice.
            Logger.LogError($"Could not find the folder espeak-ng-data. Are you sure it is present in the plugin's folder {myDir} ?");
            return;
        }

        Logger.LogInfo($"Trying to initialize the dictionnary from this location: {myDir}");
        try
        {
            // Patching comes after init; if init throws, the game stays unpatched.
            playerEspeak.init(language.Value, variant.Value, pitch.Value, speed.Value, natural_gap.Value, myDir);

            Patch();
        }
        catch (Exception e)
        {
            Logger.LogError("An error occured during initialization:");
            Logger.LogError(e);
        }

        // Logged even after a caught initialization error.
        Logger.LogInfo($"{Info.Metadata.GUID} v{Info.Metadata.Version} has successfully loaded");
    }

    internal void Patch()
    {
        Harmony ??= new Harmony(Info.Metadata.GUID);
        Harmony.PatchAll(typeof(HarmonyPatches));
        // Patched by hand because the game may expose either a (string, bool) or a (string)
        // overload; if neither exists, chat sending stays unpatched.
        MethodInfo m = typeof(PlayerAvatar).GetMethod("ChatMessageSend", new Type[] { typeof(string), typeof(bool) });

        if (m == null)
        {
            m = typeof(PlayerAvatar).GetMethod("ChatMessageSend", new Type[] { typeof(string) });
        }
        if (m != null)
        {
            var myPatch = typeof(HarmonyPatches).GetMethod("ChatMessageSendPrefix");
            Harmony.Patch(m, prefix: new HarmonyMethod(myPatch));
        }
    }

    internal void Unpatch()
    {
        // Removes the patches made under this plugin's Harmony id; does nothing if Patch never
        // ran.
        Harmony?.UnpatchSelf();
    }

    class HarmonyPatches
    {
        /// <summary>
        /// Returning false skips the game's own speaking call; in single player the call runs
        /// unchanged.
        /// </summary>
        [HarmonyPatch(typeof(TTSVoice), nameof(TTSVoice.StartSpeakingWithHighlight))]
        [HarmonyPrefix]
        static bool StartSpeakingWithHighlightPrefix(ref string text, bool crouch, TTSVoice __instance)
        {
            if (!SemiFunc.IsMultiplayer()) return true;
            playerEspeak player = __instance.GetComponent<playerEspeak>();


            // Without an avatar the version check is skipped and the default voice is used.
            if (__instance.playerAvatar)
            {
                __instance.playerAvatar.photonView.Owner.CustomProperties.TryGetValue("espeakVersion", out object espeakVersion);
                if (espeakVersion is int current_espeakVersion)
                {
                    // Only an integer equal to mod_version counts as a matching add-on version;
                    // the sender's RPC already carries their own voice, so the vanilla call is
                    // dropped to avoid speaking twice.
                    if (current_espeakVersion == punEspeak.mod_version) return false;
                    Logger.LogDebug($"{__instance.playerAvatar.GetInstanceID()} has an incompatible mod version. You won't be able to hear their custom voice.");
                }
                else
                {
                    Logger.LogDebug($"{__instance.playerAvatar.GetInstanceID()} does not have the mod installed.");
                }
            }

            Logger.LogDebug($"{__instance.GetInstanceID()}: Received vanilla RPC");

            // Uses the locally configured default voice plus the local full-sentence setting and
            // gap.
            player.speakSentence(text, crouch, new eSpeakParameters(default_language.Value, default_variant.Value, default_pitch.Value, default_speed.Value, natural_gap.Value), __instance, natural_voice.Value);

            // In multiplayer the game's own voice is silenced here on every path; eSpeak speaks
            // instead.
            return false;
        }

        /// <summary>
        /// Bound in Patch. __args reads the optional second argument without naming it, so one
        /// method serves both overloads.
        /// </summary>
        public static bool ChatMessageSendPrefix(ref string _message, object[] __args, PlayerAvatar __instance)
        {
            bool hasSpeakingFlag = false;
            if (__args.Length > 1 && __args[1] is bool b)
            {
                hasSpeakingFlag = b;
            }

            string customLang = language.Value;
            // A leading bracket tag sets the language for this message only and is removed with
            // any following spaces: "[fr] bonjour" sends "bonjour" with language "fr". Since
            // _message is by ref, the game's method also receives the stripped text.
            var pattern = @"^\[(.*?)\]\s*";
            Match match = Regex.Match(_message, pattern);
            if (match.Success)
            {
                customLang = match.Groups[1].Value;
                _message = Regex.Replace(_message, pattern, "");
            }

            // Without the speaking flag, if any voice chat has recording disabled, the original
            // runs alone and no RPC is sent.
            if (!hasSpeakingFlag)
            {
                foreach (PlayerVoiceChat voiceChat in RunManager.instance.voiceChats)
                {
                    if (!voiceChat.recordingEnabled)
                    {
                        return true;
                    }
                }
            }
            bool crouch = __instance.isCrouching;
            SemiFunc.Command(_message);
            if (!SemiFunc.IsMultiplayer())
            {
                return true;
            }
            else
            {
                // A disabled avatar always whispers, since receivers turn the crouch flag into the
                // whisper variant.
                if (__instance.isDisabled)
                {
                    crouch = true;
                }

                Logger.LogDebug("Sending espeak message RPC: " + _message);
                // Sent to All, the sender included, so the sender also hears the message through
                // the RPC handler. The argument order must match eSpeakChatMessageSendRPC's
                // parameters.
                __instance.photonView.RPC("eSpeakChatMessageSendRPC", RpcTarget.All, _message, crouch, customLang, variant.Value, speed.Value, pitch.Value, natural_voice.Value, natural_gap.Value);
            }

            // The game's original method still runs after the RPC.
            return true;
        }

        [HarmonyPatch(typeof(TTSVoice), nameof(TTSVoice.Start))]
        [HarmonyPostfix]
        static void StartTTSVoicePost(TTSVoice __instance)
        {
            // Components are added only in multiplayer; in single player the game speaks with its
            // own voice.
            if (!SemiFunc.IsMultiplayer()) return;
            // Stored on the voice's own GameObject, where the speaking prefix looks it up with
            // GetComponent.
            playerEspeak player = __instance.gameObject.AddComponent<playerEspeak>();

            player.ttsvoice = __instance;
            Logger.LogDebug($"Created espeak player for TTSVoice {__instance.GetInstanceID()}");
        }

        [HarmonyPatch(typeof(PlayerAvatar), nameof(PlayerAvatar.Awake))]
        [HarmonyPostfix]
        static void AwakePlayerAvatarPost(PlayerAvatar __instance)
        {
            if (!SemiFunc.IsMultiplayer()) return;
            punEspeak pun = __instance.gameObject.AddComponent<punEspeak>();

            pun.playerAvatar = __instance;
            // Only the owning client publishes the version, so each player sets the property on
            // their own Photon player.
            if (__instance.photonView.IsMine)
            {
                pun.sendVersion();
            }

            Logger.LogDebug($"Created espeak pun for player Avatar {__instance.GetInstanceID()}");
        }
    }
}
