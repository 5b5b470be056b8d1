// Stand-in for OSIsoft's AF SDK: OSIsoft.AF (PI systems, databases, named collections), .Time, .UnitsOfMeasure and .Diagnostics.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.UnitsOfMeasure;

namespace OSIsoft.AF
{
	public abstract class AFObject
	{
		internal Guid id;

		public string Name { get; internal set; }

		public string UniqueID => id.ToString();

		public override string ToString() => Name;
	}

	/// <summary>A list of AF objects, also looked up by name (case-insensitive; null when there is none).</summary>
	public class AFNamedCollectionList<T> : List<T> where T : AFObject
	{
		public AFNamedCollectionList() { }

		internal AFNamedCollectionList(IEnumerable<T> items) : base(items) { }

		public T this[string name] => Find(x => Store.Same(x.Name, name));
	}

	public class AFListResults<TKey, TResult> : List<TResult>
	{
		internal AFListResults(IEnumerable<TResult> results) : base(results) { }
	}

	public enum AFSearchField { Name }

	public enum AFSortField { Name }

	public enum AFSortOrder { Ascending }

	public class AFPlugIn
	{
		internal AFPlugIn(string name) { Name = name; }

		internal string Name { get; }

		public override string ToString() => Name;
	}

	/// <summary>The AF servers of the data file.</summary>
	public class PISystems
	{
		public PISystem DefaultPISystem => Store.Current.DefaultSystem;

		public PISystem this[string name] => Store.Current.Systems.Find(s => Store.Same(s.Name, name));
	}

	public class PISystem : AFObject
	{
		internal readonly Store Store;
		internal bool IsConnected;

		internal PISystem(Store store, string name) { Store = store; Name = name; }

		public AFNamedCollectionList<AFDatabase> Databases { get; } = new AFNamedCollectionList<AFDatabase>();

		public UOMDatabase UOMDatabase { get; } = new UOMDatabase();

		public void Connect() => IsConnected = true;

		public void Connect(NetworkCredential credential) => IsConnected = true;
	}

	public class AFDatabase : AFObject
	{
		internal PISystem PISystem;
		internal readonly List<AFEventFrame> EventFrames = new List<AFEventFrame>();
		internal readonly AFNamedCollectionList<AFEnumerationSet> EnumerationSets = new AFNamedCollectionList<AFEnumerationSet>();

		public AFElementTemplates ElementTemplates { get; } = new AFElementTemplates();

		/// <summary>The root elements.</summary>
		public AFNamedCollectionList<AFElement> Elements { get; } = new AFNamedCollectionList<AFElement>();

		/// <summary>Changes made through the stand-in apply at once in memory, so there is nothing left to commit.</summary>
		public void CheckIn() { }

		internal IEnumerable<AFElement> All() => Descend(Elements);

		internal static IEnumerable<AFElement> Descend(IEnumerable<AFElement> elements)
		{
			foreach (AFElement e in elements.ToList())
			{
				yield return e;
				foreach (AFElement d in Descend(e.Elements)) yield return d;
			}
		}

		/// <summary>The element at a path relative to this database (Parent\Child), or a full path (\\System\Database\Parent\Child).</summary>
		internal AFElement Resolve(string path)
		{
			string[] parts = (path ?? "").Split('\\', StringSplitOptions.RemoveEmptyEntries);
			AFElement e = null;
			AFNamedCollectionList<AFElement> level = Elements;
			for (int i = path != null && path.StartsWith(@"\\") ? 2 : 0; i < parts.Length; i++)
			{
				if ((e = level[parts[i]]) == null) return null;
				level = e.Elements;
			}
			return e;
		}
	}
}

namespace OSIsoft.AF.Time
{
	/// <summary>A point in time, kept in UTC (a DateTime of unspecified kind is taken as UTC).</summary>
	public struct AFTime
	{
		internal static readonly AFTime MaxValue = new AFTime(DateTime.MaxValue);

		public AFTime(DateTime time) =>
			UtcTime = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);

		public static AFTime Now => new AFTime(DateTime.UtcNow);

		public DateTime UtcTime { get; }

		public static implicit operator DateTime(AFTime time) => time.UtcTime;

		public override string ToString() => UtcTime.ToString("o", CultureInfo.InvariantCulture);
	}

	public struct AFTimeRange
	{
		public AFTimeRange(AFTime startTime, AFTime endTime) { StartTime = startTime; EndTime = endTime; }

		public AFTime StartTime { get; }

		public AFTime EndTime { get; }

		/// <summary>Start and end in time order.</summary>
		internal (DateTime, DateTime) Ordered() =>
			StartTime.UtcTime <= EndTime.UtcTime ? (StartTime.UtcTime, EndTime.UtcTime) : (EndTime.UtcTime, StartTime.UtcTime);
	}

	public struct AFTimeSpan
	{
		readonly TimeSpan span;

		internal AFTimeSpan(TimeSpan span) { this.span = span; }

		public TimeSpan ToTimeSpan() => span;
	}
}

namespace OSIsoft.AF.UnitsOfMeasure
{
	public class UOMDatabase
	{
		public AFNamedCollectionList<UOM> UOMs { get; } = new AFNamedCollectionList<UOM>();
	}

	public class UOM : AFObject
	{
		internal UOM() { }
	}
}

namespace OSIsoft.AF.Diagnostics
{
	public static class AFCache
	{
		/// <summary>Drops the loaded data and what was written to it: the next PISystems/PIServers/FindPIServer call reads
		/// the data file again (the one OSIPI_AF_DATA names then). Objects found before keep the data they came from.</summary>
		public static void Clear() => Store.Reset();
	}
}
