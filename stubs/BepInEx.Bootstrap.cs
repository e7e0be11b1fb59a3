// Stand-in for BepInEx's loader namespace, which the plugin names in a using only.
namespace BepInEx.Bootstrap;

public class Chainloader
{
}
