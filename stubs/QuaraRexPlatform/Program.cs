// Stand-in for the QuaraRex platform server. One loopback port serves both the edge link of the twApi stand-in
// (stubs/twApi/twApi.c: a connection that starts with the 4 bytes "QRX1", then length-prefixed frames) and the REST API
// (any other connection: HTTP/1.1, one request per connection). Usage: dotnet QuaraRexPlatform.dll <port> <appKey> [filesDir]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.quararex.common;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.data.util;
using com.quararex.types.primitives;
using SC = com.quararex.common.RESTAPIConstants.StatusCode;

class Answer { public int Status; public bool Prim; public byte[] Data; }

class Thing
{
    public string Name, Template;
    public bool Created;
    public Edge Edge;
    public Dictionary<string, (int Type, string PushType, double Thr)> Props = new();
    public Dictionary<string, DataShapeDefinition> Svcs = new();
    public HashSet<string> Events = new();
    public Dictionary<string, (IPrimitiveType V, DateTime T, string Q)> Pushed = new();
    public Dictionary<string, (string Src, string Type, double Thr)> Bindings = new();
    public List<string> EventLog = new();
    public bool WriteDisabled;
}

// one edge link: frames u32 length | u8 type | u32 id | body, little-endian; str/blob = i32 length (-1 = none) + bytes
class Edge
{
    readonly Stream ns; readonly object wl = new();
    readonly Dictionary<uint, TaskCompletionSource<Answer>> pend = new();
    uint next = 1;
    public string Gateway;
    public Edge(Stream s) { ns = s; }

    public static byte[] Body(Action<BinaryWriter> f) { var ms = new MemoryStream(); var w = new BinaryWriter(ms); f(w); w.Flush(); return ms.ToArray(); }
    public static void Str(BinaryWriter w, string s) => Blob(w, s == null ? null : Encoding.UTF8.GetBytes(s));
    public static void Blob(BinaryWriter w, byte[] b) { w.Write(b == null ? -1 : b.Length); if (b != null) w.Write(b); }
    public static byte[] RBlob(BinaryReader r) { int n = r.ReadInt32(); return n < 0 ? null : r.ReadBytes(n); }
    public static string RStr(BinaryReader r) { var b = RBlob(r); return b == null ? null : Encoding.UTF8.GetString(b); }

    public (byte, uint, byte[]) Read()
    {
        var h = Platform.ReadN(ns, 4); if (h == null) return (0, 0, null);
        var f = Platform.ReadN(ns, (int)BitConverter.ToUInt32(h, 0)); if (f == null || f.Length < 5) return (0, 0, null);
        return (f[0], BitConverter.ToUInt32(f, 1), f[5..]);
    }
    public void Send(byte type, uint id, byte[] body)
    {
        var h = new byte[9]; BitConverter.GetBytes((uint)body.Length + 5).CopyTo(h, 0); h[4] = type; BitConverter.GetBytes(id).CopyTo(h, 5);
        lock (wl) { try { ns.Write(h); ns.Write(body); ns.Flush(); } catch (Exception) { } }
    }
    public void Reply(uint id, Answer a) => Send((byte)'r', id, Body(w => { w.Write(a.Status); w.Write((byte)(a.Prim ? 1 : 0)); Blob(w, a.Data); }));
    public void Complete(uint id, byte[] body)
    {
        TaskCompletionSource<Answer> t;
        lock (pend) { if (!pend.Remove(id, out t)) return; }
        var r = new BinaryReader(new MemoryStream(body));
        t.TrySetResult(new Answer { Status = r.ReadInt32(), Prim = r.ReadByte() != 0, Data = RBlob(r) });
    }
    public void Closed() { lock (pend) { foreach (var t in pend.Values) t.TrySetResult(new Answer { Status = -2 }); pend.Clear(); } }
    // a request to the edge (type 'S', 'R' or 'W'); status -1 = no such thing there, -2 = link closed, -3 = timeout
    public Answer Request(char type, string thing, string name, InfoTable data, int timeoutMs = 60000)
    {
        var t = new TaskCompletionSource<Answer>(); uint id;
        lock (pend) { id = next++; pend[id] = t; }
        Send((byte)type, id, Body(w => { w.Write(0); Str(w, thing); Str(w, name); if (type != 'R') { w.Write((byte)0); Blob(w, Platform.Bin(data)); } }));
        if (t.Task.Wait(timeoutMs)) return t.Task.Result;
        lock (pend) pend.Remove(id);
        return new Answer { Status = -3 };
    }
}

static class Platform
{
    static string Key, FilesDir;
    static readonly object L = new();
    static readonly Dictionary<string, Thing> Things = new();
    static readonly Dictionary<string, string> Packages = new();   // extension package name -> version

    static void Log(string s) { lock (L) Console.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] {s}"); }

    static void Main(string[] args)
    {
        if (args.Length < 2) { Console.Error.WriteLine("usage: QuaraRexPlatform <port> <appKey> [filesDir]"); Environment.Exit(2); }
        Key = args[1];
        FilesDir = Path.GetFullPath(args.Length > 2 ? args[2] : "files");
        var l = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        l.Start();
        Log($"QuaraRex platform stand-in listening on 127.0.0.1:{args[0]} (files in {FilesDir})");
        while (true)
        {
            var s = l.AcceptSocket();
            new Thread(() => Serve(s)) { IsBackground = true }.Start();
        }
    }

    public static byte[] ReadN(Stream s, int n)
    {
        var b = new byte[n];
        for (int o = 0, k; o < n; o += k) if ((k = s.Read(b, o, n - o)) <= 0) return null;
        return b;
    }
    public static byte[] Bin(InfoTable it) { if (it == null) return null; var ms = new MemoryStream(); InfoTable.toBinary(ms, it); return ms.ToArray(); }
    static InfoTable FromBin(byte[] b) => b == null || b.Length == 0 ? null : InfoTable.fromBinary(b);

    static void Serve(Socket s)
    {
        using var ns = new NetworkStream(s, true);
        try
        {
            var head = ReadN(ns, 4);
            if (head == null) return;
            if (Encoding.ASCII.GetString(head) == "QRX1") EdgeLink(ns); else Http(ns, head);
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
    }

    // ---------------- edge link ----------------
    static void EdgeLink(Stream ns)
    {
        var e = new Edge(ns);
        var (type, id, body) = e.Read();
        if (type != 'A') return;
        var r = new BinaryReader(new MemoryStream(body));
        string key = Edge.RStr(r), gw = Edge.RStr(r), res = Edge.RStr(r);
        if (key != Key) { Log($"edge link refused (wrong app key), gateway {gw}"); e.Reply(id, new Answer { Status = 401 }); return; }
        e.Gateway = gw;
        e.Reply(id, new Answer());
        Log($"edge connected: gateway {gw}, resource {res}");
        try
        {
            while (true)
            {
                (type, id, body) = e.Read();
                if (body == null) break;
                if (type == 'r') { e.Complete(id, body); continue; }
                var (t, i, b) = (type, id, body);
                new Thread(() =>
                {
                    Answer a;
                    try { a = FromEdge(e, (char)t, b); }
                    catch (Exception x) { Log($"error handling an edge request: {x.Message}"); a = Err(500); }
                    e.Reply(i, a);
                }) { IsBackground = true }.Start();
            }
        }
        finally
        {
            e.Closed();
            lock (L) foreach (var t in Things.Values.Where(t => t.Edge == e)) { t.Edge = null; Log($"unbound {t.Name} (link closed)"); }
            Log($"edge disconnected: gateway {gw}");
        }
    }

    static int Wire(int http) => http == 200 ? 0 : (int)(http == 404 ? SC.STATUS_NOT_FOUND : http == 400 ? SC.STATUS_BAD_REQUEST :
        http == 406 ? SC.STATUS_NOT_ACCEPTABLE : http == 503 ? SC.STATUS_SERVICE_UNAVAILABLE : SC.STATUS_INTERNAL_ERROR).binaryCode();
    static int Http(int st)
    {
        if (st == 0 || st == (int)SC.STATUS_SUCCESS.binaryCode()) return 200;
        if (st == -1 || st == (int)SC.STATUS_NOT_FOUND.binaryCode()) return 404;
        if (st == -3) return 504;
        if (st == (int)SC.STATUS_BAD_REQUEST.binaryCode()) return 400;
        if (st == (int)SC.STATUS_NOT_ACCEPTABLE.binaryCode()) return 406;
        return st == -2 || st == (int)SC.STATUS_SERVICE_UNAVAILABLE.binaryCode() ? 503 : 500;
    }
    static Answer Err(int http) => new Answer { Status = Wire(http) };

    static Answer FromEdge(Edge e, char type, byte[] body)
    {
        var r = new BinaryReader(new MemoryStream(body));
        if (type == 'B')
        {
            var t = Get(Edge.RStr(r), true);
            var props = new Dictionary<string, (int, string, double)>();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string name = Edge.RStr(r); int bt = r.ReadInt32(); Edge.RStr(r); string pt = Edge.RStr(r);
                props[name] = (bt, pt, r.ReadDouble());
            }
            var svcs = new Dictionary<string, DataShapeDefinition>();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string name = Edge.RStr(r); Edge.RStr(r); var ds = Edge.RBlob(r); r.ReadInt32(); Edge.RBlob(r);
                try { svcs[name] = ds == null ? new DataShapeDefinition() : DataShapeSerializer.fromBytes(ds); } catch (Exception) { svcs[name] = new DataShapeDefinition(); }
            }
            lock (L) { t.Edge = e; t.Props = props; t.Svcs = svcs; }
            Log($"bind {t.Name} (gateway {e.Gateway}): {props.Count} properties, {svcs.Count} services");
            new Thread(() => AfterBind(t, e)) { IsBackground = true }.Start();
            return new Answer();
        }
        if (type == 'U')
        {
            var t = Get(Edge.RStr(r));
            lock (L) if (t?.Edge == e) t.Edge = null;
            Log($"unbind {t?.Name}");
            return new Answer();
        }
        if (type == 'F' || type == 'G')
        {
            string repo = Edge.RStr(r), path = Edge.RStr(r), file = Edge.RStr(r);
            string root = Path.GetFullPath(Path.Combine(FilesDir, repo ?? "")), full = Path.GetFullPath(Path.Combine(root, (path ?? "").TrimStart('/'), (file ?? "").TrimStart('/')));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar) || string.IsNullOrEmpty(repo) || repo.Contains("..")) return Err(400);
            if (type == 'G') return File.Exists(full) ? new Answer { Data = File.ReadAllBytes(full) } : Err(404);
            var data = Edge.RBlob(r) ?? new byte[0];
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, data);
            Log($"file received: {repo}:{Path.GetRelativePath(root, full)} ({data.Length} bytes) -> {full}");
            return new Answer();
        }
        r.ReadInt32();
        string ent = Edge.RStr(r), nm = Edge.RStr(r);
        var th = Get(ent);
        if (type == 'R')
        {
            IPrimitiveType v = null;
            lock (L) if (th != null && th.Pushed.TryGetValue(nm, out var p)) v = p.V;
            if (v == null) return Err(404);
            var ms = new MemoryStream(); BaseTypes.WritePrimitiveToStream(ms, v);
            return new Answer { Prim = true, Data = ms.ToArray() };
        }
        r.ReadByte();
        var it = FromBin(Edge.RBlob(r));
        if (type == 'E')
        {
            if (th == null) return Err(404);
            var s = $"event {nm} fired on {ent}: {Json(it)}";
            lock (L) th.EventLog.Add(s);
            Log(s);
            return new Answer();
        }
        if (type == 'W')
        {
            var v = it?.getRowCount() > 0 ? it.getFirstRow().getPrimitive(nm) : null;
            if (th == null || v == null) return Err(th == null ? 404 : 400);
            lock (L) th.Pushed[nm] = (v, DateTime.UtcNow, "GOOD");
            Log($"property written by the edge: {ent}.{nm} = {v.getStringValue()}");
            return new Answer();
        }
        Log($"edge calls {ent}.{nm}");
        var (code, result) = Invoke(ent, nm, null, it);
        return new Answer { Status = Wire(code), Data = Bin(result) };
    }

    static void AfterBind(Thing t, Edge e)
    {
        // the events the edge thing defines, from its metadata, then NotifyPropertyUpdate as the platform does after a bind
        var a = e.Request('S', t.Name, "GetMetadata", new InfoTable());
        try
        {
            var md = FromBin(a.Data)?.getFirstRow()?.getValue("result") as JObject;
            if (md?["eventDefinitions"] is JObject ev) lock (L) t.Events = new HashSet<string>(ev.Properties().Select(p => p.Name));
        }
        catch (Exception) { }
        Notify(t);
    }

    static void Notify(Thing t)
    {
        var e = t.Edge;
        if (e == null) return;
        var a = e.Request('S', t.Name, "NotifyPropertyUpdate", new InfoTable());
        Log($"NotifyPropertyUpdate -> {t.Name}: {Http(a.Status)}");
    }

    static Thing Get(string name, bool create = false)
    {
        if (name == null) return null;
        lock (L)
        {
            if (!Things.TryGetValue(name, out var t) && create) Things[name] = t = new Thing { Name = name };
            return t;
        }
    }

    // ---------------- services ----------------
    static DataShapeDefinition DS(params (string, BaseTypes)[] f)
    {
        var d = new DataShapeDefinition();
        int o = 0;
        foreach (var (n, bt) in f) { var fd = new FieldDefinition(n, bt); fd.setOrdinal(o++); d.addFieldDefinition(fd); }
        return d;
    }
    static InfoTable Table(DataShapeDefinition d, IEnumerable<object[]> rows)
    {
        var it = new InfoTable(d);
        var fields = d.getFields().Values.OrderBy(f => f.getOrdinal()).ToList();
        foreach (var row in rows)
        {
            var vc = new ValueCollection();
            for (int i = 0; i < fields.Count; i++)
                vc.Add(fields[i].getName(), row[i] is IPrimitiveType p ? p : BaseTypes.ConvertToPrimitive(row[i], fields[i].getBaseType()));
            it.addRow(vc);
        }
        return it;
    }

    // the services of a remote thing that the platform itself answers (its thing template)
    static readonly Dictionary<string, (DataShapeDefinition In, Func<Thing, ValueCollection, (int, InfoTable)> Run)> Own = new()
    {
        ["GetPropertySubscriptions"] = (DS(), (t, p) =>
        {
            lock (L) return (200, Table(DS(("propertyName", BaseTypes.STRING), ("edgeName", BaseTypes.STRING), ("pushType", BaseTypes.STRING), ("pushThreshold", BaseTypes.NUMBER)),
                t.Bindings.Select(b => new object[] { b.Key, b.Value.Src, b.Value.Type, b.Value.Thr }).ToList()));
        }),
        ["GetEventSubscriptions"] = (DS(), (t, p) =>
        {
            lock (L) return (200, Table(DS(("eventName", BaseTypes.STRING), ("edgeName", BaseTypes.STRING)), t.Events.Select(n => new object[] { n, n }).ToList()));
        }),
        ["SetRemotePropertyBinding"] = (DS(("propertyName", BaseTypes.STRING), ("sourceName", BaseTypes.STRING), ("pushType", BaseTypes.STRING), ("pushThreshold", BaseTypes.NUMBER)), (t, p) =>
        {
            string name = p.getStringValue("propertyName"), src = p.getStringValue("sourceName");
            if (string.IsNullOrEmpty(name)) return (400, null);
            if (string.IsNullOrEmpty(src)) src = name;
            lock (L)
            {
                t.Props.TryGetValue(src, out var reg);
                string type = p.getStringValue("pushType"); if (string.IsNullOrEmpty(type)) type = reg.PushType ?? "VALUE";
                t.Bindings[name] = (src, type, p.ContainsKey("pushThreshold") ? Convert.ToDouble(p.getValue("pushThreshold")) : reg.Thr);
            }
            Log($"remote property binding set: {t.Name}.{name} <- edge {src}");
            Notify(t);
            return (200, null);
        }),
        ["RemoveRemotePropertyBinding"] = (DS(("propertyName", BaseTypes.STRING)), (t, p) =>
        {
            bool had; lock (L) had = t.Bindings.Remove(p.getStringValue("propertyName") ?? "");
            if (!had) return (404, null);
            Log($"remote property binding removed: {t.Name}.{p.getStringValue("propertyName")}");
            Notify(t);
            return (200, null);
        }),
        ["UpdateSubscribedPropertyValues"] = (DS(("values", BaseTypes.INFOTABLE)), (t, p) =>
        {
            var vals = (p.getValue("values") as InfoTable)?.getRows().ToList() ?? new List<ValueCollection>();
            var s = new List<string>();
            foreach (var row in vals)
            {
                var v = row.getPrimitive("value"); if (v is VariantPrimitive vp) v = vp.getTypedValue();
                var name = row.getStringValue("name"); if (name == null) continue;
                var time = row.getValue("time") is DateTime d ? d : DateTime.UtcNow;
                lock (L) t.Pushed[name] = (v, time, row.getStringValue("quality") ?? "GOOD");
                s.Add($"{name}={v?.getStringValue()}");
            }
            Log($"pushed property values {t.Name}: {string.Join(", ", s)}");
            return (200, null);
        }),
        ["ProcessRemoteEvents"] = (DS(("values", BaseTypes.INFOTABLE)), (t, p) =>
        {
            foreach (var row in (p.getValue("values") as InfoTable)?.getRows().ToList() ?? new List<ValueCollection>())
            {
                var s = $"event {row.getStringValue("eventName")} on {t.Name} at {row.getStringValue("eventTime")}: {Json(row.getValue("eventData") as InfoTable)}";
                lock (L) t.EventLog.Add(s);
                Log(s);
            }
            return (200, null);
        }),
        ["UpdateWritePermissions"] = (DS(("value", BaseTypes.BOOLEAN)), (t, p) =>
        {
            lock (L) t.WriteDisabled = BaseTypes.isTrue(p.getValue("value"));
            Log($"write permissions of {t.Name}: writes {(t.WriteDisabled ? "disabled" : "enabled")}");
            return (200, null);
        }),
        ["EnableThing"] = (DS(), (t, p) => (200, null)),
        ["RestartThing"] = (DS(), (t, p) => { Log($"restart {t.Name}"); Notify(t); return (200, null); }),
    };

    static string Json(InfoTable it) => it == null ? "{}" : it.toJSON().ToString(Formatting.None);

    // JSON parameters -> a row by the data shape
    static ValueCollection FromJson(JObject j, DataShapeDefinition d)
    {
        var vc = new ValueCollection();
        foreach (var f in d.getFields().Values)
        {
            var tok = j?[f.getName()];
            if (tok == null || tok.Type == JTokenType.Null) { if (f.getDefaultValue() != null) vc.Add(f.getName(), f.getDefaultValue()); continue; }
            var bt = f.getBaseType();
            vc.Add(f.getName(), bt == BaseTypes.INFOTABLE ? new InfoTablePrimitive(InfoTable.fromJSON((JObject)tok))
                : bt == BaseTypes.JSON ? new JSONPrimitive(tok as JObject ?? JObject.Parse(tok.ToString()))
                : BaseTypes.ConvertToPrimitive(tok is JValue v ? (v.Value is DateTime dt ? dt.ToString("o") : v.Value) : tok.ToString(Formatting.None), bt));
        }
        return vc;
    }
    // JSON without a data shape (a service the edge did not register): the types are guessed
    static DataShapeDefinition Guess(JObject j) => DS((j ?? new JObject()).Properties().Select(p => (p.Name,
        p.Value.Type == JTokenType.Boolean ? BaseTypes.BOOLEAN : p.Value.Type is JTokenType.Integer or JTokenType.Float ? BaseTypes.NUMBER
        : p.Value.Type == JTokenType.Object ? BaseTypes.JSON : BaseTypes.STRING)).ToArray());

    // a service call from REST (json) or from the edge (it)
    static (int, InfoTable) Invoke(string thing, string svc, JObject json, InfoTable it)
    {
        if (thing == "OSIPI.RemoteThingManagementThing")
        {
            lock (L) if (!Packages.ContainsKey("OSIPILibrary") || svc != "CreateRemoteThing") return (404, null);
            var name = json?["name"]?.ToString() ?? it?.getFirstRow()?.getStringValue("name");
            if (string.IsNullOrEmpty(name)) return (400, null);
            var t = Get(name, true);
            lock (L) { t.Created = true; t.Template = "OSIPITemplate"; }
            Log($"remote thing created: {name} (OSIPITemplate)");
            return (200, Table(DS(("result", BaseTypes.BOOLEAN)), new[] { new object[] { true } }));
        }
        var th = Get(thing);
        if (Own.TryGetValue(svc, out var own))
        {
            if (th == null || (!th.Created && th.Edge == null && svc is "EnableThing" or "RestartThing")) return (404, null);
            return own.Run(th, it != null ? (it.getRowCount() > 0 ? it.getFirstRow() : new ValueCollection()) : FromJson(json, own.In));
        }
        Edge e; DataShapeDefinition shape = null;
        lock (L) { e = th?.Edge; th?.Svcs.TryGetValue(svc, out shape); }
        if (e == null) return (404, null);
        if (it == null)
        {
            shape ??= Guess(json);
            it = new InfoTable(shape);
            it.addRow(FromJson(json, shape));
        }
        var a = e.Request('S', thing, svc, it);
        Log($"service {thing}.{svc} -> {Http(a.Status)}");
        return (Http(a.Status), FromBin(a.Data));
    }

    static (int, InfoTable) GetProps(string thing, string name)
    {
        var t = Get(thing);
        if (t == null) return (404, null);
        Edge e; List<string> names; Dictionary<string, IPrimitiveType> pushed;
        lock (L)
        {
            e = t.Edge;
            names = name != null ? new List<string> { name } : t.Props.Keys.Union(t.Pushed.Keys).ToList();
            pushed = names.Where(t.Pushed.ContainsKey).ToDictionary(n => n, n => t.Pushed[n].V);
        }
        InfoTable res = null; int st = e == null ? 404 : 200;
        if (e != null && (names.Count == 0 || names.Any(n => !pushed.ContainsKey(n))))
        {
            var a = e.Request('R', thing, name ?? "*", null);
            st = Http(a.Status);
            if (st == 200) res = FromBin(a.Data);
        }
        if (res == null)
        {
            if (name != null && !pushed.ContainsKey(name)) return (st, null);
            res = new InfoTable();
        }
        var row = res.getRowCount() > 0 ? res.getFirstRow() : new ValueCollection();
        foreach (var (n, v) in pushed)
        {
            if (v == null) continue;
            if (!res.hasField(n)) res.addField(new FieldDefinition(n, v.getBaseType()));
            row.setValue(n, v);
        }
        if (res.getRowCount() == 0) res.addRow(row);
        return (200, res);
    }

    static int PutProp(string thing, string name, JObject json)
    {
        var t = Get(thing);
        Edge e; (int Type, string, double) reg = default; bool known = false;
        lock (L) { e = t?.Edge; if (t != null) known = t.Props.TryGetValue(name, out reg); }
        if (e == null || !known) return 404;
        var shape = DS((name, BaseTypes.fromCode((byte)reg.Type)));
        if (json?[name] == null && json?["value"] != null) json = new JObject { [name] = json["value"] };
        var it = new InfoTable(shape);
        it.addRow(FromJson(json, shape));
        var a = e.Request('W', thing, name, it);
        Log($"property write {thing}.{name} -> {Http(a.Status)}");
        return Http(a.Status);
    }

    // ---------------- REST ----------------
    static void Http(Stream ns, byte[] head)
    {
        var hb = new List<byte>(head);
        while (hb.Count < 65536 && !(hb.Count >= 4 && hb[^1] == '\n' && hb[^2] == '\r' && hb[^3] == '\n' && hb[^4] == '\r'))
        {
            int c = ns.ReadByte(); if (c < 0) return; hb.Add((byte)c);
        }
        var lines = Encoding.UTF8.GetString(hb.ToArray()).Split("\r\n");
        var rl = lines[0].Split(' ');
        if (rl.Length < 2) return;
        var hdr = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var l in lines.Skip(1)) { int i = l.IndexOf(':'); if (i > 0) hdr[l[..i].Trim()] = l[(i + 1)..].Trim(); }
        if (hdr.TryGetValue("Expect", out var ex) && ex.Equals("100-continue", StringComparison.OrdinalIgnoreCase)) ns.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
        byte[] body = new byte[0];
        if (hdr.TryGetValue("Content-Length", out var cl)) body = ReadN(ns, int.Parse(cl)) ?? new byte[0];
        else if (hdr.TryGetValue("Transfer-Encoding", out var te) && te.Contains("chunked"))
        {
            var ms = new MemoryStream();
            for (int n; (n = Convert.ToInt32(ReadLine(ns).Split(';')[0].Trim(), 16)) > 0; ReadLine(ns)) ms.Write(ReadN(ns, n));
            body = ms.ToArray();
        }
        int code; string text;
        try { (code, text) = Route(rl[0], rl[1], hdr, body); }
        catch (Exception x) { (code, text) = (500, x.Message); }
        var payload = Encoding.UTF8.GetBytes(text ?? "");
        var type = text != null && (text.StartsWith("{") || text.StartsWith("[")) ? "application/json" : "text/plain";
        ns.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {code} {(HttpStatusCode)code}\r\nContent-Type: {type}; charset=utf-8\r\nContent-Length: {payload.Length}\r\nConnection: close\r\n\r\n"));
        ns.Write(payload);
    }
    static string ReadLine(Stream s) { var sb = new StringBuilder(); for (int c; (c = s.ReadByte()) >= 0 && c != '\n';) if (c != '\r') sb.Append((char)c); return sb.ToString(); }

    static (int, string) Route(string method, string target, Dictionary<string, string> hdr, byte[] body)
    {
        int q = target.IndexOf('?');
        string path = q < 0 ? target : target[..q], query = q < 0 ? "" : target[(q + 1)..];
        var qKey = query.Split('&').Select(p => p.Split('=', 2)).FirstOrDefault(p => p[0].Equals("appKey", StringComparison.OrdinalIgnoreCase) && p.Length == 2);
        if ((hdr.TryGetValue("AppKey", out var k) ? k : qKey != null ? Uri.UnescapeDataString(qKey[1]) : null) != Key) return (401, "Unauthorized: invalid or missing AppKey");
        var seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        if (seg.Length < 2 || seg[0] != "Quararex") return (404, "Not found");
        if (seg[1] == "ExtensionPackageUploader" && method == "POST") return Upload(hdr, body);
        JObject json = null;
        if (body.Length > 0 && !(hdr.TryGetValue("Content-Type", out var ct) && ct.StartsWith("multipart")))
        {
            try { json = JObject.Parse(Encoding.UTF8.GetString(body)); } catch (Exception) { return (400, "Bad request: the body is not a JSON object"); }
        }
        json ??= new JObject();
        (int, string) Out((int c, InfoTable it) r) => (r.c, r.c == 200 ? Json(r.it ?? new InfoTable()) : r.c == 404 ? "Not found" : $"Error {r.c}");
        if (seg[1] == "Things" && seg.Length == 5 && seg[3] == "Services" && method == "POST") return Out(Invoke(seg[2], seg[4], json, null));
        if (seg[1] == "Things" && seg.Length is 4 or 5 && seg[3] == "Properties" && method == "GET") return Out(GetProps(seg[2], seg.Length == 5 ? seg[4] : null));
        if (seg[1] == "Things" && seg.Length == 5 && seg[3] == "Properties" && method == "PUT") { int c = PutProp(seg[2], seg[4], json); return (c, c == 200 ? "" : c == 404 ? "Not found" : $"Error {c}"); }
        if (seg.Length == 5 && seg[1] == "Resources" && seg[2] == "EntityServices" && seg[3] == "Services" && method == "POST") return Out(Entities(seg[4], json));
        if (seg.Length == 5 && seg[1] == "Subsystems" && seg[2] == "PlatformSubsystem" && seg[4] == "GetExtensionPackageList" && method == "POST")
            lock (L) return Out((200, Table(DS(("name", BaseTypes.STRING), ("packageVersion", BaseTypes.STRING)), Packages.Select(p => new object[] { p.Key, p.Value }).ToList())));
        return (404, "Not found");
    }

    static (int, InfoTable) Entities(string svc, JObject j)
    {
        string name = j["name"]?.ToString();
        if (svc == "GetEntityList")
        {
            var mask = new Regex("^" + Regex.Escape(j["nameMask"]?.ToString() ?? "*").Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            var type = j["type"]?.ToString() ?? "Thing";
            lock (L) return (200, Table(DS(("name", BaseTypes.STRING), ("type", BaseTypes.STRING), ("thingTemplate", BaseTypes.STRING)),
                type != "Thing" ? new List<object[]>() : Things.Values.Where(t => (t.Created || t.Edge != null) && mask.IsMatch(t.Name)).Select(t => new object[] { t.Name, "Thing", t.Template ?? "" }).ToList()));
        }
        if (string.IsNullOrEmpty(name)) return (400, null);
        if (svc == "CreateThing")
        {
            var t = Get(name, true);
            lock (L) { if (t.Created) return (409, null); t.Created = true; t.Template = j["thingTemplateName"]?.ToString(); }
            Log($"thing created: {name} ({t.Template})");
            return (200, null);
        }
        if (svc == "DeleteThing")
        {
            lock (L) { if (!Things.TryGetValue(name, out var t) || !t.Created) return (404, null); t.Created = false; if (t.Edge == null) Things.Remove(name); }
            Log($"thing deleted: {name}");
            return (200, null);
        }
        return (404, null);
    }

    // multipart upload of an extension zip; its metadata.xml names the package and its version
    static (int, string) Upload(Dictionary<string, string> hdr, byte[] body)
    {
        hdr.TryGetValue("Content-Type", out var ct);
        var m = Regex.Match(ct ?? "", "boundary=\"?([^\";]+)");
        if (!m.Success) return (400, "Bad request: not multipart");
        var text = Encoding.Latin1.GetString(body);
        string delim = "--" + m.Groups[1].Value;
        int start = text.IndexOf(delim), hend = start < 0 ? -1 : text.IndexOf("\r\n\r\n", start), end = hend < 0 ? -1 : text.IndexOf("\r\n" + delim, hend);
        if (end < 0) return (400, "Bad request: no file part");
        try
        {
            using var zip = new ZipArchive(new MemoryStream(body, hend + 4, end - hend - 4));
            var meta = zip.Entries.FirstOrDefault(x => x.Name.Equals("metadata.xml", StringComparison.OrdinalIgnoreCase));
            if (meta == null) return (400, "Bad request: the package has no metadata.xml");
            using var s = meta.Open();
            var pkg = XDocument.Load(s).Descendants().FirstOrDefault(x => x.Name.LocalName == "ExtensionPackage" && x.Attribute("name") != null);
            if (pkg == null) return (400, "Bad request: metadata.xml names no ExtensionPackage");
            string name = pkg.Attribute("name").Value, ver = pkg.Attribute("packageVersion")?.Value ?? "";
            lock (L) Packages[name] = ver;
            Log($"extension package uploaded: {name} {ver}");
            return (200, "{}");
        }
        catch (InvalidDataException) { return (400, "Bad request: not a zip file"); }
    }
}
