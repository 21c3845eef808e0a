// Stand-in for Photon PUN's PhotonView, Photon.MonoBehaviour and the GetPhotonView() extension (Exit Games): a networked
// object's id and owner, RPCs that call the [PunRPC] methods of its GameObject's scripts for the one local client, and
// the serialization of its observed (IPunObservable) scripts.
using System;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

public static class PhotonViewExtensions
{
    public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
}

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    public int ownerId;

    // Host: what the owner's observed scripts sent at the last serialization: written here for this client's views, and
    // handed in by the host for another player's view, as that player's client sends it.
    public object[] HostSent;

    // The player who owns the view while in a room; null for scene objects, offline, or when the owner left.
    public PhotonPlayer owner { get { return PhotonNetwork.PlayerWithId(ownerId); } }

    // PUN's rule: mine when the local player owns it, or when nobody does and the local client is the room's master.
    public bool isMine
    {
        get
        {
            PhotonPlayer o = owner;
            return o != null ? o.IsLocal : PhotonNetwork.isMasterClient;
        }
    }

    void Awake()
    {
        PhotonView other;
        if (viewID == 0 || PhotonNetwork.views.TryGetValue(viewID, out other) && other != this && other)
        {
            viewID = PhotonNetwork.NewViewId();
        }
        PhotonNetwork.views[viewID] = this;
    }

    // Writes the observed scripts when the view is this client's, else reads them from what its owner last sent.
    internal void Serialize()
    {
        var stream = isMine ? new PhotonStream(true) : HostSent != null ? new PhotonStream(HostSent) : null;
        IPunObservable[] observed = GetComponents<IPunObservable>();
        if (stream == null || observed.Length == 0)
        {
            return;
        }
        foreach (IPunObservable o in observed)
        {
            Engine.Safely(() => o.OnPhotonSerializeView(stream, new PhotonMessageInfo()));
        }
        if (isMine)
        {
            HostSent = stream.Sent;
        }
    }

    public static PhotonView Find(int viewID)
    {
        PhotonView v;
        return PhotonNetwork.views.TryGetValue(viewID, out v) && v ? v : null;
    }

    // All runs here now; AllBufferedViaServer runs when the server echoes it back, on the next frame.
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.CanSend(methodName))
        {
            return;
        }
        if (target == PhotonTargets.All)
        {
            Execute(methodName, parameters);
        }
        else
        {
            Engine.Later(() => { if (this) Execute(methodName, parameters); });
        }
    }

    // Only the local player is in this process: other players' RPCs go nowhere.
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (PhotonNetwork.CanSend(methodName) && targetPlayer != null && targetPlayer.IsLocal)
        {
            Execute(methodName, parameters);
        }
    }

    void Execute(string methodName, object[] args)
    {
        bool found = false;
        foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
        {
            found |= Call(mb, methodName, args);
        }
        if (!found)
        {
            Debug.LogError("PhotonView " + viewID + " has no [PunRPC] method " + methodName + " that takes these arguments.");
        }
    }

    // The first matching [PunRPC] method of the script's class or its bases, private ones included.
    static bool Call(UnityEngine.MonoBehaviour mb, string methodName, object[] args)
    {
        for (Type t = mb.GetType(); t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object[] call;
                if (m.Name == methodName && m.IsDefined(typeof(PunRPC), true) && (call = Fit(m.GetParameters(), args)) != null)
                {
                    m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, call, null);
                    return true;
                }
            }
        }
        return false;
    }

    static object[] Fit(ParameterInfo[] ps, object[] args)
    {
        if (args.Length > ps.Length)
        {
            return null;
        }
        var call = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            if (i < args.Length ? !Convert(args[i], ps[i].ParameterType, out call[i]) : !ps[i].HasDefaultValue)
            {
                return null;
            }
            call[i] = i < args.Length ? call[i] : ps[i].DefaultValue;
        }
        return call;
    }

    // What the wire does to a value: enums travel as numbers, arrays element by element.
    static bool Convert(object a, Type t, out object r)
    {
        r = a;
        if (a == null || t.IsInstanceOfType(a))
        {
            return a != null || !t.IsValueType;
        }
        try
        {
            if (t.IsEnum)
            {
                r = Enum.ToObject(t, System.Convert.ToInt64(a));
            }
            else if (t.IsArray && a is Array src)
            {
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    if (!Convert(src.GetValue(i), t.GetElementType(), out object e)) return false;
                    arr.SetValue(e, i);
                }
                r = arr;
            }
            else if (t.IsPrimitive && a is IConvertible)
            {
                r = System.Convert.ChangeType(a, t);
            }
            else
            {
                return false;
            }
            return true;
        }
        catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
        {
            return false;
        }
    }
}
