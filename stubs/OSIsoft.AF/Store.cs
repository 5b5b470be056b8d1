// Stand-in for OSIsoft's AF SDK: the in-memory PI Data Archive and AF server behind it, read from a JSON data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.UnitsOfMeasure;

namespace OSIsoft.AF
{
	/// <summary>
	/// The servers as one data file describes them, with what was written to them through the SDK since. The file is the
	/// one named by the OSIPI_AF_DATA environment variable, else afdata.json beside this assembly; it is read on first use,
	/// again after AFCache.Clear() or when that variable names another file. Objects found before keep the data they came
	/// from. Values added to the file while the program runs are merged in when its modification time changes.
	/// </summary>
	/// <remarks>
	/// The file (see afdata.json beside this file):
	/// { "piServers": [ { "name", "default": bool, "points": [ { "name", "id", "pointType" (PIPointType name), "descriptor", "exdesc",
	///     "creationDate", "attributes": { other point attributes }, "values": [ [ "ISO 8601 time", number | string | bool ], ... ] } ] } ],
	///   "afSystems": [ { "name", "default": bool, "uoms": [ names ], "databases": [ { "name",
	///     "enumerationSets": { "set name": [ value names ] },
	///     "elementTemplates": [ { "id", "name", "description", "categories", "instanceType": "Element" | "EventFrame",
	///         "attributeTemplates": [ attribute ] } ],
	///     "elements": [ { "id", "name", "description", "categories", "template", "attributes": [ attribute ], "elements": [ element ] } ],
	///     "eventFrames": [ { "id", "name", "type", "template", "severity" (AFSeverity name), "start", "end" (none: still open), "locked",
	///         "acknowledgedBy", "acknowledgedDate", "primaryElement" (path or id), "attributes": [ attribute ],
	///         "annotations": [ { "id", "creator", "creationDate", "modifier", "modifyDate", "value" } ] } ] } ] } ] }
	/// attribute: { "name", "description", "categories", "type" (System type name, PI point type name or "Enumeration"),
	///   "typeQualifier" (enumeration set), "uom", "trait" (e.g. "Reason"), and "value" (static) or "point" (tag on the default
	///   PI server, or \\server\tag) }. Missing ids are made from the object's path; a string value that a numeric point
	///   cannot take is a digital state.
	/// </remarks>
	internal sealed class Store
	{
		internal const string PathVariable = "OSIPI_AF_DATA";
		static readonly object gate = new object();
		static Store current;

		internal readonly object Sync = new object();
		internal readonly string FilePath;
		internal readonly List<PIServer> Servers = new List<PIServer>();
		internal readonly List<PISystem> Systems = new List<PISystem>();
		internal PIServer DefaultServer;
		internal PISystem DefaultSystem;
		long seq;
		DateTime stamp;
		long length;

		internal static Store Current
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(PathVariable);
				path = string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "afdata.json") : Path.GetFullPath(path);
				lock (gate) return current != null && current.FilePath == path ? current : (current = new Store(path));
			}
		}

		internal static void Reset() { lock (gate) current = null; }

		Store(string path)
		{
			FilePath = path;
			var info = new FileInfo(FilePath);
			if (!info.Exists)
				throw new FileNotFoundException($"AF SDK stand-in: no data file at {FilePath} (set {PathVariable})", FilePath);
			(stamp, length) = (info.LastWriteTimeUtc, info.Length);
			JObject root = Read();
			foreach (JObject s in List(root, "piServers"))
			{
				var server = new PIServer(this, (string)s["name"]);
				Servers.Add(server);
				if ((bool?)s["default"] == true) DefaultServer = server;
				MergePoints(server, s);
			}
			DefaultServer ??= Servers.FirstOrDefault();
			foreach (JObject s in List(root, "afSystems"))
			{
				var system = new PISystem(this, (string)s["name"]);
				system.id = Id(s, @"\\" + system.Name);
				Systems.Add(system);
				if ((bool?)s["default"] == true) DefaultSystem = system;
				foreach (JToken u in s["uoms"] as JArray ?? new JArray())
					system.UOMDatabase.UOMs.Add(new UOM { Name = (string)u, id = Id(null, "uom|" + u) });
				foreach (JObject d in List(s, "databases"))
					system.Databases.Add(BuildDatabase(system, d));
			}
			DefaultSystem ??= Systems.FirstOrDefault();
		}

		/// <summary>The next change number; the data pipes report the values whose number is above the last they saw.</summary>
		internal long Next() { lock (Sync) return ++seq; }

		internal long Seq { get { lock (Sync) return seq; } }

		/// <summary>Merges the values added to the data file since it was last read (new point values by timestamp, changed static attribute values).</summary>
		internal void Refresh()
		{
			lock (Sync)
			{
				var info = new FileInfo(FilePath);
				if (!info.Exists || (info.LastWriteTimeUtc == stamp && info.Length == length)) return;
				JObject root;
				try { root = Read(); }
				catch (Exception) { return; } // being written: try again on the next call
				(stamp, length) = (info.LastWriteTimeUtc, info.Length);
				foreach (JObject s in List(root, "piServers"))
				{
					PIServer server = Servers.Find(x => Same(x.Name, (string)s["name"]));
					if (server != null) MergePoints(server, s);
				}
				foreach (JObject s in List(root, "afSystems"))
					foreach (JObject d in List(s, "databases"))
					{
						AFDatabase db = Systems.Find(x => Same(x.Name, (string)s["name"]))?.Databases[(string)d["name"]];
						if (db != null) MergeValues(db.Elements, List(d, "elements"));
					}
			}
		}

		JObject Read()
		{
			using var reader = new JsonTextReader(new StringReader(File.ReadAllText(FilePath))) { DateParseHandling = DateParseHandling.None };
			return JObject.Load(reader);
		}

		void MergePoints(PIServer server, JObject s)
		{
			foreach (JObject j in List(s, "points"))
			{
				string name = (string)j["name"];
				PIPoint point = server.Points.Find(p => Same(p.Name, name));
				if (point == null)
				{
					var attributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					if (j["attributes"] is JObject extra)
						foreach (var kv in extra) attributes[kv.Key] = kv.Value.ToObject<object>();
					attributes["pointid"] = (int?)j["id"];
					attributes["pointtype"] = (string)j["pointType"];
					attributes["descriptor"] = Str(j, "descriptor");
					attributes["exdesc"] = Str(j, "exdesc");
					if (j["creationDate"] != null) attributes["creationdate"] = Utc((string)j["creationDate"]);
					point = server.Add(name, attributes);
				}
				foreach (JArray v in (j["values"] as JArray ?? new JArray()).OfType<JArray>())
				{
					DateTime t = Utc((string)v[0]);
					if (point.FileTimes.Add(t)) point.Add(point.Make(((JValue)v[1]).Value, t));
				}
			}
		}

		static void MergeValues(AFNamedCollectionList<AFElement> elements, IEnumerable<JObject> specs)
		{
			foreach (JObject j in specs)
			{
				AFElement e = elements[(string)j["name"]];
				if (e == null) continue;
				foreach (JObject a in List(j, "attributes"))
				{
					AFAttribute attribute = e.Attributes[(string)a["name"]];
					if (attribute != null && a["value"] is JValue v && v.ToString(Formatting.None) != attribute.FileValue)
					{
						attribute.FileValue = v.ToString(Formatting.None);
						attribute.Put(v.Value, DateTime.UtcNow);
					}
				}
				MergeValues(e.Elements, List(j, "elements"));
			}
		}

		static AFDatabase BuildDatabase(PISystem system, JObject d)
		{
			var db = new AFDatabase { Name = (string)d["name"], PISystem = system };
			string path = $@"\\{system.Name}\{db.Name}";
			db.id = Id(d, path);
			if (d["enumerationSets"] is JObject sets)
				foreach (var kv in sets)
					db.EnumerationSets.Add(new AFEnumerationSet(kv.Key, kv.Value.Select(x => (string)x)) { id = Id(null, path + "|set|" + kv.Key) });
			foreach (JObject t in List(d, "elementTemplates"))
			{
				var template = new AFElementTemplate
				{
					Name = (string)t["name"], Description = Str(t, "description"), CategoriesString = Str(t, "categories"),
					InstanceType = Same((string)t["instanceType"], "EventFrame") ? typeof(AFEventFrame) : typeof(AFElement),
				};
				template.id = Id(t, path + "|template|" + template.Name);
				foreach (JObject a in List(t, "attributeTemplates"))
					template.AttributeTemplates.Add(new AFAttributeTemplate
					{
						Name = (string)a["name"], Description = Str(a, "description"), CategoriesString = Str(a, "categories"),
						Type = a["type"] == null ? null : TypeOf((string)a["type"]), DefaultUOM = system.UOMDatabase.UOMs[(string)a["uom"]],
						Source = a, id = Id(a, path + "|template|" + template.Name + "|" + a["name"]),
					});
				db.ElementTemplates.Add(template);
			}
			foreach (JObject e in List(d, "elements"))
				db.Elements.Add(BuildElement(db, null, e, path));
			foreach (JObject f in List(d, "eventFrames"))
				db.EventFrames.Add(BuildEventFrame(db, f, path));
			return db;
		}

		static AFElement BuildElement(AFDatabase db, AFElement parent, JObject j, string parentPath)
		{
			var e = new AFElement { Parent = parent };
			string path = parentPath + @"\" + j["name"];
			Fill(e, db, j, path);
			foreach (JObject c in List(j, "elements"))
				e.Elements.Add(BuildElement(db, e, c, path));
			return e;
		}

		static AFEventFrame BuildEventFrame(AFDatabase db, JObject j, string dbPath)
		{
			var f = new AFEventFrame();
			string path = $"{dbPath}\\EventFrames[{j["name"]}]";
			Fill(f, db, j, path);
			f.Type = Str(j, "type");
			f.Severity = Enum.Parse<AFSeverity>((string)j["severity"] ?? "None", true);
			f.Start = Utc((string)j["start"]);
			f.End = j["end"] == null ? null : Utc((string)j["end"]);
			f.IsLocked = (bool?)j["locked"] ?? false;
			f.AcknowledgedBy = Str(j, "acknowledgedBy");
			f.Acknowledged = j["acknowledgedDate"] == null ? null : Utc((string)j["acknowledgedDate"]);
			string primary = (string)j["primaryElement"];
			if (primary != null)
				f.PrimaryReferencedElement = Guid.TryParse(primary, out Guid g) ? db.All().FirstOrDefault(e => e.id == g) : db.Resolve(primary);
			int n = 0;
			foreach (JObject a in List(j, "annotations"))
				f.Annotations.Add(new AFAnnotation
				{
					ID = Id(a, path + "|annotation|" + n++), Value = (string)a["value"] ?? "",
					Creator = Str(a, "creator"), CreationDate = a["creationDate"] == null ? f.Start : Utc((string)a["creationDate"]),
					Modifier = (string)a["modifier"] ?? Str(a, "creator"), ModifyDate = a["modifyDate"] == null ? f.Start : Utc((string)a["modifyDate"]),
				});
			return f;
		}

		/// <summary>Name, description, categories, template and attributes of an element or event frame; the template's
		/// attribute templates give the attributes it does not list, and the defaults of those it lists.</summary>
		static void Fill(AFBaseElement e, AFDatabase db, JObject j, string path)
		{
			e.Name = (string)j["name"];
			e.Description = Str(j, "description");
			e.CategoriesString = Str(j, "categories");
			e.Database = db;
			e.id = Id(j, path);
			string template = (string)j["template"];
			e.Template = template == null ? null : db.ElementTemplates[template];
			var specs = new List<JObject>();
			if (e.Template != null)
				specs.AddRange(e.Template.AttributeTemplates.Select(t => (JObject)t.Source.DeepClone()));
			foreach (JObject a in List(j, "attributes"))
			{
				JObject same = specs.Find(s => Same((string)s["name"], (string)a["name"]));
				if (same != null) same.Merge(a);
				else specs.Add(a);
			}
			foreach (JObject a in specs)
				e.Attributes.Add(BuildAttribute(e, a, path));
		}

		static AFAttribute BuildAttribute(AFBaseElement owner, JObject j, string path)
		{
			var a = new AFAttribute(owner, (string)j["name"])
			{
				Description = Str(j, "description"), CategoriesString = Str(j, "categories"), Trait = (string)j["trait"],
			};
			a.id = Id(j, path + "|" + a.Name);
			if (j["type"] != null) a.Type = TypeOf((string)j["type"]);
			if (j["typeQualifier"] != null) a.TypeQualifier = owner.Database.EnumerationSets[(string)j["typeQualifier"]];
			if (j["uom"] != null) a.DefaultUOM = owner.Database.PISystem.UOMDatabase.UOMs[(string)j["uom"]];
			string point = (string)j["point"];
			if (point != null)
			{
				a.DataReferencePlugIn = AFDataReference.PIPointPlugIn;
				a.ConfigString = point.StartsWith(@"\\") ? point : @"\\%Server%\" + point;
			}
			if (j["value"] is JValue v)
			{
				if (j["type"] == null && v.Value != null) a.Type = v.Value.GetType();
				a.FileValue = v.ToString(Formatting.None);
				a.Put(v.Value, DateTime.UtcNow);
			}
			return a;
		}

		static IEnumerable<JObject> List(JToken j, string key) => j[key] is JArray a ? a.OfType<JObject>() : Enumerable.Empty<JObject>();

		static string Str(JToken j, string key) => (string)j[key] ?? "";

		/// <summary>The "id" of the object in the file, else a GUID made from its path, the same on every load.</summary>
		static Guid Id(JToken j, string key) =>
			Guid.TryParse((string)j?["id"], out Guid g) ? g : new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key.ToUpperInvariant())));

		internal static DateTime Utc(string s) =>
			DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

		internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		/// <summary>Wildcard match: * any run of characters, ? one character; case-insensitive.</summary>
		internal static bool Like(string pattern, string text) =>
			Regex.IsMatch(text ?? "", "^" + Regex.Escape(string.IsNullOrEmpty(pattern) ? "*" : pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
				RegexOptions.IgnoreCase | RegexOptions.Singleline);

		internal static bool IsNumber(object o) => o is double || o is float || o is int || o is long || o is short || o is byte;

		internal static double Number(AFValue v) => Convert.ToDouble(v.Value, CultureInfo.InvariantCulture);

		/// <summary>A value type from its name in the data file: a System type name, a PI point type name, or Enumeration.</summary>
		internal static Type TypeOf(string name) => name switch
		{
			"Enumeration" or "AFEnumerationValue" => typeof(AFEnumerationValue),
			"Float16" or "Float32" => typeof(float),
			"Float64" => typeof(double),
			"Timestamp" => typeof(DateTime),
			_ => Type.GetType("System." + name, false, true) ?? typeof(string),
		};

		/// <summary>Converts a value to the type it is stored as; what does not convert becomes a digital state
		/// (for PI points) or stays as it is (for attributes).</summary>
		internal static object Coerce(object raw, Type type, AFEnumerationSet set, bool stateOnFailure)
		{
			if (raw == null || raw is AFEnumerationValue || type == null || type == typeof(object) || type.IsInstanceOfType(raw)) return raw;
			if (type == typeof(AFEnumerationValue)) return set?.Find(raw.ToString()) ?? new AFEnumerationValue(raw.ToString());
			if (type == typeof(string)) return Convert.ToString(raw, CultureInfo.InvariantCulture);
			try
			{
				return raw is string s && type == typeof(DateTime) ? Utc(s) : Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
			}
			catch (Exception) when (stateOnFailure) { return new AFEnumerationValue(raw.ToString()); }
			catch (Exception) { return raw; }
		}
	}
}
