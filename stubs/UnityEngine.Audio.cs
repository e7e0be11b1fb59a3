// Stand-in for Unity's audio namespace, which the plugin names in a using only.
namespace UnityEngine.Audio;

public class AudioMixer
{
}
