// Stand-in for Photon's player. One process holds every client's copy, so properties are set at once.
using ExitGames.Client.Photon;

namespace Photon.Realtime;

public class Player
{
    public Hashtable CustomProperties { get; } = new Hashtable();

    public bool SetCustomProperties(Hashtable propertiesToSet)
    {
        foreach (var property in propertiesToSet)
        {
            CustomProperties[property.Key] = property.Value;
        }
        return true;
    }
}
