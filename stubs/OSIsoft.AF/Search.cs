// Stand-in for OSIsoft's AF SDK: OSIsoft.AF.Search (element search by root path, event frame search by time range).
using System;
using System.Collections.Generic;
using System.Linq;
using OSIsoft.AF.Asset;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.Search
{
	public enum AFSearchFilter { Root }

	public enum AFSearchOperator { Equal }

	public enum AFSearchMode { Overlapped }

	public class AFSearchToken
	{
		internal readonly AFSearchFilter Filter;
		internal readonly string Value;

		public AFSearchToken(AFSearchFilter filter, AFSearchOperator searchOperator, string value, IList<AFSearchToken> tokens)
		{
			Filter = filter;
			Value = value;
		}
	}

	/// <summary>With a Root token: the descendants of the element at that path (depth first); without: every element of the database.</summary>
	public class AFElementSearch : IDisposable
	{
		readonly AFDatabase database;
		readonly AFSearchToken root;

		public AFElementSearch(AFDatabase database, string name, IList<AFSearchToken> tokens)
		{
			this.database = database;
			root = tokens?.LastOrDefault(t => t.Filter == AFSearchFilter.Root);
		}

		public IEnumerable<AFElement> FindElements() => FindElements(0, true, 0);

		public IEnumerable<AFElement> FindElements(int startIndex, bool fullLoad, int pageSize)
		{
			IEnumerable<AFElement> found = database.All();
			if (root != null)
			{
				AFElement start = database.Resolve(root.Value);
				found = start == null ? Enumerable.Empty<AFElement>() : AFDatabase.Descend(start.Elements);
			}
			return found.Skip(startIndex).ToList();
		}

		public void Dispose() { }
	}

	/// <summary>The event frames of the database that overlap the time range and whose name matches the query (wildcards * and ?), by start time.</summary>
	public class AFEventFrameSearch : IDisposable
	{
		readonly AFDatabase database;
		readonly AFTimeRange range;
		readonly string query;

		public AFEventFrameSearch(AFDatabase database, string name, AFSearchMode searchMode, AFTime startTime, AFTime endTime, string query)
		{
			this.database = database;
			range = new AFTimeRange(startTime, endTime);
			this.query = query;
		}

		public TimeSpan CacheTimeout { get; set; }

		public IEnumerable<AFEventFrame> FindEventFrames(int startIndex, bool fullLoad, int pageSize)
		{
			(DateTime a, DateTime b) = range.Ordered();
			return database.EventFrames.Where(f => f.Start <= b && f.EndTime.UtcTime >= a && Store.Like(query, f.Name))
				.OrderBy(f => f.Start).Skip(startIndex).ToList();
		}

		public void Dispose() { }
	}
}
