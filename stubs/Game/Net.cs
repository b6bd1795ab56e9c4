// Stand-in for the game's network layer in a single-player world: ZNet's clock and world id, ZNetScene's prefabs and instances, ZNetView/ZDO stored values, ZPackage and ZRoutedRpc, which delivers routed calls to the handlers registered on this peer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Imitates the game's network layer for a single local peer. ZNetView creates a ZDO on Awake and
/// registers it with ZNetScene under its id. ZDO keeps typed values in a dictionary. ZRoutedRpc
/// writes a call's arguments into a ZPackage, reads them back by the handler's registered types,
/// and invokes handlers only on this peer.
/// </summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public long m_worldUID = 1;
    double _start;
    void Awake() { instance = this; _start = Time.time; }
    /// <summary>
    /// In the game this returns the network time that the server shares with clients. Here it is
    /// local Unity time since Awake plus 1000, so it reads 1000 at start.
    /// </summary>
    public double GetTimeSeconds() => Time.time - _start + 1000.0;
    public long GetWorldUID() => m_worldUID;
}

public struct ZDOID : IEquatable<ZDOID>
{
    public long UserID;
    public uint ID;
    public ZDOID(long user, uint id) { UserID = user; ID = id; }
    public static readonly ZDOID None = new ZDOID(0, 0);
    public bool Equals(ZDOID o) => o.UserID == UserID && o.ID == ID;
    public override bool Equals(object o) => o is ZDOID z && Equals(z);
    public override int GetHashCode() => UserID.GetHashCode() ^ ID.GetHashCode();
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>The stored values of one networked object.</summary>
public class ZDO
{
    static uint _next = 1;
    public ZDOID m_uid = new ZDOID(1, _next++);
    readonly Dictionary<string, object> _values = new Dictionary<string, object>();
    Vector3 _position;

    public void Set(string name, int v) => _values[name] = v;
    public void Set(string name, float v) => _values[name] = v;
    public void Set(string name, long v) => _values[name] = v;
    public void Set(string name, bool v) => _values[name] = v ? 1 : 0;
    public void Set(string name, string v) => _values[name] = v;
    public void Set(string name, Vector3 v) => _values[name] = v;
    public void Set(string name, Quaternion v) => _values[name] = v;
    public void Set(string name, ZDOID v) => _values[name] = v;
    public int GetInt(string name, int def = 0) => _values.TryGetValue(name, out object v) && v is int i ? i : def;
    public float GetFloat(string name, float def = 0f) => _values.TryGetValue(name, out object v) && v is float f ? f : def;
    public long GetLong(string name, long def = 0L) => _values.TryGetValue(name, out object v) && v is long l ? l : def;
    public bool GetBool(string name, bool def = false) => _values.TryGetValue(name, out object v) && v is int i ? i != 0 : def;
    public void SetPosition(Vector3 p) { _position = p; }
    public Vector3 GetPosition() => _position;
    public override string ToString() => m_uid.ToString();
}

public class ZNetView : MonoBehaviour
{
    /// <summary>While set, new views stay without a ZDO (a local-only copy).</summary>
    public static bool m_forceDisableInit;
    ZDO _zdo;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        if (m_forceDisableInit) return;
        _zdo = new ZDO();
        _zdo.SetPosition(transform.position);
        ZNetScene.instance?.AddInstance(_zdo, this);
    }

    void OnDestroy() { if (_zdo != null) ZNetScene.instance?.RemoveInstance(_zdo); }

    public ZDO GetZDO() => _zdo;
    public bool IsValid() => _zdo != null;
    /// <summary>
    /// In the game this compares the ZDO's owner with this peer. Here any view that has a ZDO
    /// counts as owned.
    /// </summary>
    public bool IsOwner() => _zdo != null;
    /// <summary>
    /// This does nothing here. In the game it makes this peer the owner of the view's ZDO.
    /// </summary>
    public void ClaimOwnership() { }
}

/// <summary>The prefabs by name and the live networked instances.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    readonly Dictionary<string, GameObject> _named = new Dictionary<string, GameObject>();
    readonly Dictionary<ZDOID, ZNetView> _instances = new Dictionary<ZDOID, ZNetView>();

    void Awake() { instance = this; }

    public GameObject GetPrefab(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (_named.TryGetValue(name, out GameObject go) && go != null) return go;
        return null;
    }

    public void AddPrefab(GameObject prefab)
    {
        if (prefab == null) return;
        if (!m_prefabs.Contains(prefab)) m_prefabs.Add(prefab);
        _named[prefab.name] = prefab;
    }

    internal void AddInstance(ZDO zdo, ZNetView view) { _instances[zdo.m_uid] = view; }
    internal void RemoveInstance(ZDO zdo) { _instances.Remove(zdo.m_uid); }

    public GameObject FindInstance(ZDOID id) => _instances.TryGetValue(id, out ZNetView v) && v != null ? v.gameObject : null;

    /// <summary>
    /// This only destroys the GameObject, and ZNetView.OnDestroy drops the instance entry. In the
    /// game the owner also destroys the object's ZDO.
    /// </summary>
    public void Destroy(GameObject go) { UnityEngine.Object.Destroy(go); }
}

/// <summary>A byte buffer of written values, read back in the same order.</summary>
public class ZPackage
{
    readonly MemoryStream _stream;
    readonly BinaryWriter _writer;
    readonly BinaryReader _reader;
    public ZPackage() { _stream = new MemoryStream(); _writer = new BinaryWriter(_stream); _reader = new BinaryReader(_stream); }
    public ZPackage(byte[] data) : this() { _writer.Write(data); _stream.Position = 0; }
    public void Write(int v) => _writer.Write(v);
    public void Write(uint v) => _writer.Write(v);
    public void Write(long v) => _writer.Write(v);
    public void Write(float v) => _writer.Write(v);
    public void Write(double v) => _writer.Write(v);
    public void Write(bool v) => _writer.Write(v);
    public void Write(string v) => _writer.Write(v ?? "");
    public void Write(Vector3 v) { _writer.Write(v.x); _writer.Write(v.y); _writer.Write(v.z); }
    public void Write(Quaternion v) { _writer.Write(v.x); _writer.Write(v.y); _writer.Write(v.z); _writer.Write(v.w); }
    public void Write(ZDOID v) { _writer.Write(v.UserID); _writer.Write(v.ID); }
    public void Write(ZPackage p) { byte[] b = p.GetArray(); _writer.Write(b.Length); _writer.Write(b); }
    public int ReadInt() => _reader.ReadInt32();
    public long ReadLong() => _reader.ReadInt64();
    public float ReadSingle() => _reader.ReadSingle();
    public double ReadDouble() => _reader.ReadDouble();
    public bool ReadBool() => _reader.ReadBoolean();
    public string ReadString() => _reader.ReadString();
    public Vector3 ReadVector3() => new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
    public Quaternion ReadQuaternion() => new Quaternion(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
    public ZDOID ReadZDOID() => new ZDOID(_reader.ReadInt64(), _reader.ReadUInt32());
    public ZPackage ReadPackage() { int n = _reader.ReadInt32(); return new ZPackage(_reader.ReadBytes(n)); }
    public byte[] GetArray() => _stream.ToArray();
    public void SetPos(int pos) { _stream.Position = pos; }
}

/// <summary>
/// Routed calls by method name. This world has one peer, which is everybody: a call to Everybody or to this peer's id
/// reaches the handlers registered here. Arguments travel through a ZPackage as on the wire.
/// </summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public const long Everybody = 0L;
    public long m_id;
    readonly Dictionary<string, (Type[] types, Delegate handler)> _handlers = new Dictionary<string, (Type[], Delegate)>();

    public ZRoutedRpc(long id) { m_id = id; }

    public void Register(string name, Action<long> f) => _handlers[name] = (new Type[0], f);
    public void Register<T>(string name, Action<long, T> f) => _handlers[name] = (new[] { typeof(T) }, f);
    public void Register<T, U>(string name, Action<long, T, U> f) => _handlers[name] = (new[] { typeof(T), typeof(U) }, f);
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => _handlers[name] = (new[] { typeof(T), typeof(U), typeof(V) }, f);
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) => _handlers[name] = (new[] { typeof(T), typeof(U), typeof(V), typeof(B) }, f);

    public void InvokeRoutedRPC(long target, string method, params object[] parameters) => Route(m_id, target, method, parameters);

    /// <summary>What a call from another peer looks like when it arrives here.</summary>
    public void Receive(long sender, string method, params object[] parameters) => Route(sender, m_id, method, parameters);

    void Route(long sender, long target, string method, object[] parameters)
    {
        if (target != Everybody && target != m_id) return;
        if (!_handlers.TryGetValue(method, out var h)) return;
        ZPackage wire = new ZPackage();
        foreach (object p in parameters) WriteValue(wire, p);
        wire.SetPos(0);
        object[] args = new object[h.types.Length + 1];
        args[0] = sender;
        for (int i = 0; i < h.types.Length; i++) args[i + 1] = ReadValue(wire, h.types[i]);
        try { h.handler.DynamicInvoke(args); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
    }

    static void WriteValue(ZPackage p, object v)
    {
        switch (v)
        {
            case int i: p.Write(i); break;
            case long l: p.Write(l); break;
            case float f: p.Write(f); break;
            case double d: p.Write(d); break;
            case bool b: p.Write(b); break;
            case string s: p.Write(s); break;
            case Vector3 v3: p.Write(v3); break;
            case Quaternion q: p.Write(q); break;
            case ZDOID z: p.Write(z); break;
            case ZPackage pk: p.Write(pk); break;
            default: throw new ArgumentException("Unsupported RPC argument: " + v?.GetType());
        }
    }

    static object ReadValue(ZPackage p, Type t)
    {
        if (t == typeof(int)) return p.ReadInt();
        if (t == typeof(long)) return p.ReadLong();
        if (t == typeof(float)) return p.ReadSingle();
        if (t == typeof(double)) return p.ReadDouble();
        if (t == typeof(bool)) return p.ReadBool();
        if (t == typeof(string)) return p.ReadString();
        if (t == typeof(Vector3)) return p.ReadVector3();
        if (t == typeof(Quaternion)) return p.ReadQuaternion();
        if (t == typeof(ZDOID)) return p.ReadZDOID();
        if (t == typeof(ZPackage)) return p.ReadPackage();
        throw new ArgumentException("Unsupported RPC parameter: " + t);
    }
}
