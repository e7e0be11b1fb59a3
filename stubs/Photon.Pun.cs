// Stand-in for Photon PUN, the game's networking library. Not a network: one process holds every
// client's copy of a view, so an RPC calls the [PunRPC] method of that name on each component of the
// view's GameObject, once.
using System;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum RpcTarget
{
    All
}

public class PhotonView : MonoBehaviour
{
    public bool IsMine { get; set; }
    public Player Owner { get; set; }

    public void RPC(string methodName, RpcTarget target, params object[] parameters)
    {
        foreach (Component component in gameObject.components.ToArray())
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null && method.IsDefined(typeof(PunRPC)))
            {
                method.Invoke(component, parameters);
            }
        }
    }
}
