// Stand-in for OSIsoft's AF SDK: OSIsoft.AF.Asset (elements, templates, attributes, values, enumeration sets).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using OSIsoft.AF.PI;
using OSIsoft.AF.Time;
using OSIsoft.AF.UnitsOfMeasure;

namespace OSIsoft.AF.Asset
{
	/// <summary>What elements and event frames share.</summary>
	public abstract class AFBaseElement : AFObject
	{
		internal AFBaseElement() { Attributes = new AFAttributes(this); }

		public string Description { get; internal set; }

		public string CategoriesString { get; internal set; }

		public AFElementTemplate Template { get; internal set; }

		public AFAttributes Attributes { get; }

		public AFDatabase Database { get; internal set; }
	}

	public class AFElement : AFBaseElement
	{
		internal AFElement() { }

		public AFElement Parent { get; internal set; }

		public AFNamedCollectionList<AFElement> Elements { get; } = new AFNamedCollectionList<AFElement>();

		/// <summary>Parent\Child relative to the element's own database, else \\System\Database\Parent\Child.</summary>
		public string GetPath(AFDatabase relativeTo)
		{
			string path = Name;
			for (AFElement p = Parent; p != null; p = p.Parent) path = p.Name + @"\" + path;
			return relativeTo == Database ? path : $@"\\{Database.PISystem.Name}\{Database.Name}\{path}";
		}

		public static AFElement FindElement(PISystem system, Guid id) =>
			system.Databases.SelectMany(d => d.All()).FirstOrDefault(e => e.id == id);
	}

	public class AFElementTemplates : AFNamedCollectionList<AFElementTemplate>
	{
		/// <summary>The templates of the given kind of object (AFElement or AFEventFrame).</summary>
		public AFNamedCollectionList<AFElementTemplate> FilterBy(Type type) =>
			new AFNamedCollectionList<AFElementTemplate>(this.Where(t => type.IsAssignableFrom(t.InstanceType)));
	}

	public class AFElementTemplate : AFObject
	{
		internal Type InstanceType;

		internal AFElementTemplate() { }

		public string Description { get; internal set; }

		public string CategoriesString { get; internal set; }

		public AFNamedCollectionList<AFAttributeTemplate> AttributeTemplates { get; } = new AFNamedCollectionList<AFAttributeTemplate>();
	}

	public class AFAttributeTemplate : AFObject
	{
		internal JObject Source; // the template as the data file gives it, the defaults of the attributes made from it

		internal AFAttributeTemplate() { }

		public string Description { get; internal set; }

		public string CategoriesString { get; internal set; }

		public Type Type { get; internal set; }

		public UOM DefaultUOM { get; internal set; }
	}

	public class AFAttributes : AFNamedCollectionList<AFAttribute>
	{
		readonly AFBaseElement owner;

		internal AFAttributes(AFBaseElement owner) { this.owner = owner; }

		public AFAttribute Add(string name)
		{
			if (string.IsNullOrEmpty(name) || this[name] != null)
				throw new InvalidOperationException($"'{owner.Name}' already has an attribute named '{name}', or the name is empty");
			var attribute = new AFAttribute(owner, name) { id = Guid.NewGuid() };
			Add(attribute);
			return attribute;
		}
	}

	/// <summary>An attribute with a static value, or a reference to a PI point (the "PI Point" data reference with
	/// a config string such as \\%Server%\tag, %Server% being the default PI server).</summary>
	public class AFAttribute : AFObject
	{
		Type type;
		AFValue staticValue;
		internal string FileValue; // the value as the data file last gave it
		internal string Trait;

		internal AFAttribute(AFBaseElement element, string name) { Element = element; Name = name; }

		public AFBaseElement Element { get; }

		public string Description { get; set; }

		public string CategoriesString { get; internal set; }

		/// <summary>The value type: as set, else that of the referenced PI point, else Object.</summary>
		public Type Type { get => type ?? PIPoint?.ValueType ?? typeof(object); set => type = value; }

		/// <summary>The enumeration set of an enumeration-valued attribute.</summary>
		public object TypeQualifier { get; internal set; }

		public UOM DefaultUOM { get; set; }

		public AFPlugIn DataReferencePlugIn { get; set; }

		public string ConfigString { get; set; }

		Store Store => Element.Database.PISystem.Store;

		bool IsPointReference => DataReferencePlugIn == AFDataReference.PIPointPlugIn && !string.IsNullOrEmpty(ConfigString);

		/// <summary>The referenced PI point, null for a static attribute or a point that does not exist.</summary>
		public PIPoint PIPoint
		{
			get
			{
				if (!IsPointReference) return null;
				string path = ConfigString.Split(';', '?')[0], server = null;
				if (path.StartsWith(@"\\") && path.IndexOf('\\', 2) is int k && k > 0)
					(server, path) = (path.Substring(2, k - 2), path.Substring(k + 1));
				PIServer s = server == null || server == "%Server%" ? Store.DefaultServer : Store.Servers.Find(x => Store.Same(x.Name, server));
				return s != null && PIPoint.TryFindPIPoint(s, path, out PIPoint point) ? point : null;
			}
		}

		/// <summary>The point's current value, or the static value (the type's default when none was set).</summary>
		public AFValue GetValue()
		{
			PIPoint point = PIPoint;
			if (point != null) return point.CurrentValue().For(this);
			if (IsPointReference)
				return new AFValue(new AFEnumerationValue("Point not found"), AFTime.Now) { IsGood = false, Attribute = this };
			Store.Refresh();
			lock (Store.Sync)
			{
				if (staticValue != null) return staticValue.For(this);
				Type t = Type;
				object empty = t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t) : null;
				return new AFValue(empty, AFTime.Now) { Attribute = this };
			}
		}

		/// <summary>Writes to the referenced point (at the value's timestamp, now when it has none), or sets the static value.</summary>
		public void SetValue(AFValue newValue)
		{
			DateTime t = newValue.T == default ? DateTime.UtcNow : newValue.T;
			PIPoint point = PIPoint;
			if (point != null) point.Add(point.Make(newValue.Value, t));
			else if (IsPointReference) throw new InvalidOperationException($"The PI point of attribute '{Name}' ({ConfigString}) does not exist");
			else Put(newValue.Value, t);
		}

		internal void Put(object raw, DateTime t)
		{
			object v = Store.Coerce(raw, Type, TypeQualifier as AFEnumerationSet, false);
			lock (Store.Sync) staticValue = new AFValue(v, new AFTime(t)) { Attribute = this, Seq = Store.Next() };
		}

		/// <summary>The values that came after change number <paramref name="since"/>.</summary>
		internal IEnumerable<AFValue> Changes(long since)
		{
			PIPoint point = PIPoint;
			if (point != null) return point.Changes(since).Select(v => v.For(this)).ToList();
			Store.Refresh();
			lock (Store.Sync) return staticValue != null && staticValue.Seq > since ? new[] { staticValue.For(this) } : Array.Empty<AFValue>();
		}
	}

	public class AFValue
	{
		internal long Seq; // change number, for the data pipes

		public AFValue(object value) { Value = value; IsGood = true; }

		public AFValue(object value, AFTime timestamp) : this(value) { Timestamp = timestamp; }

		public object Value { get; internal set; }

		public AFTime Timestamp { get; internal set; }

		/// <summary>False for a system digital state (a state on a point that is not Digital) or a failed read.</summary>
		public bool IsGood { get; internal set; }

		public AFAttribute Attribute { get; internal set; }

		public PIPoint PIPoint { get; internal set; }

		internal DateTime T => Timestamp.UtcTime;

		internal AFValue At(DateTime t) => new AFValue(Value, new AFTime(t)) { IsGood = IsGood, PIPoint = PIPoint, Attribute = Attribute };

		internal AFValue For(AFAttribute attribute) =>
			new AFValue(Value, Timestamp) { IsGood = IsGood, PIPoint = PIPoint, Attribute = attribute, Seq = Seq };

		public override string ToString() => Value?.ToString() ?? "";
	}

	public class AFValues : List<AFValue>
	{
		internal AFValues(IEnumerable<AFValue> values) : base(values) { }
	}

	public class AFEnumerationSet : AFObject, IEnumerable<AFEnumerationValue>
	{
		readonly List<AFEnumerationValue> values;

		internal AFEnumerationSet(string name, IEnumerable<string> names)
		{
			Name = name;
			values = names.Select(n => new AFEnumerationValue(n)).ToList();
		}

		internal AFEnumerationValue Find(string name) => values.Find(v => Store.Same(v.Name, name));

		public IEnumerator<AFEnumerationValue> GetEnumerator() => values.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>The database's enumeration sets whose name matches the filter (wildcards * and ?), by name, at most maxCount (0: all).</summary>
		public static AFNamedCollectionList<AFEnumerationSet> FindEnumerationSets(AFDatabase database, string nameFilter,
			AFSearchField searchField, AFSortField sortField, AFSortOrder sortOrder, int maxCount) =>
			new AFNamedCollectionList<AFEnumerationSet>(database.EnumerationSets.Where(s => Store.Like(nameFilter, s.Name))
				.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase).Take(maxCount > 0 ? maxCount : int.MaxValue));
	}

	/// <summary>A value of an enumeration set, or a digital state of a PI point.</summary>
	public class AFEnumerationValue
	{
		internal AFEnumerationValue(string name) { Name = name; }

		public string Name { get; }

		public override string ToString() => Name;
	}

	/// <summary>An attribute trait, by name; the data file marks an attribute with "trait".</summary>
	public class AFAttributeTrait
	{
		AFAttributeTrait(string name) { Name = name; }

		internal string Name { get; }

		public static AFAttributeTrait FindAttributeTrait(string name) => string.IsNullOrEmpty(name) ? null : new AFAttributeTrait(name);

		public override string ToString() => Name;
	}

	public static class AFDataReference
	{
		internal static readonly AFPlugIn PIPointPlugIn = new AFPlugIn("PI Point");

		public static AFPlugIn GetPIPointDataReference(PISystem system) => PIPointPlugIn;
	}
}
