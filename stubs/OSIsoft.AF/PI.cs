// Stand-in for OSIsoft's AF SDK: OSIsoft.AF.PI (PI Data Archive servers, points, values, data pipe).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.PI
{
	public enum PIPointType { Null, Int16, Int32, Float16, Float32, Float64, Digital, Timestamp, String, Blob }

	public enum PIAuthenticationMode { WindowsAuthentication }

	public static class PICommonPointAttributes
	{
		public const string PointClassName = "ptclassname";
	}

	/// <summary>The PI servers of the data file.</summary>
	public class PIServers
	{
		public PIServer DefaultPIServer => Store.Current.DefaultServer;
	}

	public class PIConnectionInfo
	{
		public bool IsConnected { get; internal set; }
	}

	public class PIServer
	{
		internal readonly Store Store;
		internal readonly List<PIPoint> Points = new List<PIPoint>();

		internal PIServer(Store store, string name) { Store = store; Name = name; }

		public string Name { get; }

		public PIConnectionInfo ConnectionInfo { get; } = new PIConnectionInfo();

		/// <summary>The server of that name (case-insensitive), null when the data file has none.</summary>
		public static PIServer FindPIServer(string name) => Store.Current.Servers.Find(s => Store.Same(s.Name, name));

		/// <summary>
		/// This only sets IsConnected. Nothing is contacted and nothing can fail, whereas the AF
		/// SDK opens a connection to the PI Data Archive here.
		/// </summary>
		public void Connect(bool autoPrompt) => ConnectionInfo.IsConnected = true;

		/// <summary>
		/// The credential and mode are ignored in this stub. The AF SDK authenticates with them.
		/// </summary>
		public void Connect(NetworkCredential credential, PIAuthenticationMode authenticationMode) => ConnectionInfo.IsConnected = true;

		public void Disconnect() => ConnectionInfo.IsConnected = false;

		/// <summary>A new point; its attributes (pointtype, descriptor, exdesc, ptclassname, ...) from the dictionary.</summary>
		public PIPoint CreatePIPoint(string pointName, IDictionary<string, object> attributes)
		{
			lock (Store.Sync)
			{
				if (string.IsNullOrEmpty(pointName) || Points.Exists(p => Store.Same(p.Name, pointName)))
					throw new InvalidOperationException($"PI point '{pointName}' exists already on '{Name}', or the name is empty");
				return Add(pointName, attributes ?? new Dictionary<string, object>());
			}
		}

		internal PIPoint Add(string name, IDictionary<string, object> attributes)
		{
			var a = new Dictionary<string, object>(attributes.Where(kv => kv.Value != null), StringComparer.OrdinalIgnoreCase);
			a["tag"] = name;
			a["pointtype"] = Enum.Parse<PIPointType>(a.TryGetValue("pointtype", out object type) && $"{type}" != "" ? $"{type}" : "Float32", true);
			a["pointid"] = a.TryGetValue("pointid", out object id) ? Convert.ToInt32(id) : Points.Select(p => p.ID).DefaultIfEmpty(0).Max() + 1;
			if (!(a.GetValueOrDefault("creationdate") is DateTime)) a["creationdate"] = DateTime.UtcNow;
			foreach (string k in new[] { "descriptor", "exdesc" }) a.TryAdd(k, "");
			var point = new PIPoint(this, a);
			lock (Store.Sync) Points.Add(point);
			return point;
		}

		public override string ToString() => Name;
	}

	public class PIPointList : List<PIPoint>
	{
		public PIPointList(IEnumerable<PIPoint> points) : base(points) { }

		/// <summary>The stand-in's points always have all their attributes.</summary>
		public void LoadAttributes(params string[] names) { }
	}

	public class PIDataPipe
	{
		readonly Pipe<PIPoint> pipe = new Pipe<PIPoint>(p => p.Server.Store, (p, since) => p.Changes(since));

		public PIDataPipe(AFDataPipeType type) { }

		public void AddSignups(IList<PIPoint> points) => pipe.Add(points);

		/// <summary>The values added to the signed-up points since the last call, at most maxEventCount of them.</summary>
		public AFListResults<PIPoint, AFDataPipeEvent> GetUpdateEvents(int maxEventCount) => pipe.Take(maxEventCount);

		public void Dispose() => pipe.Clear();
	}

	/// <summary>A PI point and its archive of recorded values, in time order. A value that does not convert to the point's
	/// type (e.g. "Shutdown" on a Float64 point) is a digital state: an AFEnumerationValue, IsGood false.</summary>
	public class PIPoint
	{
		readonly Dictionary<string, object> attributes;
		readonly List<AFValue> values = new List<AFValue>();
		internal readonly HashSet<DateTime> FileTimes = new HashSet<DateTime>(); // timestamps taken from the data file
		internal readonly PIServer Server;

		internal PIPoint(PIServer server, Dictionary<string, object> attributes) { Server = server; this.attributes = attributes; }

		public string Name => (string)attributes["tag"];

		public int ID => (int)attributes["pointid"];

		public PIPointType PointType => (PIPointType)attributes["pointtype"];

		/// <summary>An attribute by name: tag, pointid, pointtype, descriptor, exdesc, creationdate, and those the data file or CreatePIPoint gave.</summary>
		public object GetAttribute(string name) => attributes.GetValueOrDefault(name);

		/// <summary>
		/// This is empty because the stub already holds every attribute. The AF SDK fetches the
		/// named attributes from the server.
		/// </summary>
		public void LoadAttributes(params string[] names) { }

		public override string ToString() => Name;

		public static PIPoint FindPIPoint(PIServer piServer, string name) =>
			TryFindPIPoint(piServer, name, out PIPoint point) ? point : throw new KeyNotFoundException($"PI point '{name}' not found on '{piServer.Name}'");

		public static bool TryFindPIPoint(PIServer piServer, string name, out PIPoint point)
		{
			piServer.Store.Refresh();
			lock (piServer.Store.Sync) point = piServer.Points.Find(p => Store.Same(p.Name, name));
			return point != null;
		}

		/// <summary>The points whose name matches the filter (wildcards * and ?, case-insensitive).</summary>
		public static IEnumerable<PIPoint> FindPIPoints(PIServer piServer, string nameFilter, bool loadAttributes, IEnumerable<string> attributeNames)
		{
			// loadAttributes and attributeNames are ignored in this stub. The AF SDK uses them to
			// choose which attributes it loads with the points.
			piServer.Store.Refresh();
			lock (piServer.Store.Sync) return piServer.Points.Where(p => Store.Like(nameFilter, p.Name)).ToList();
		}

		internal Type ValueType => PointType switch
		{
			PIPointType.Int16 => typeof(short),
			PIPointType.Int32 => typeof(int),
			PIPointType.Float16 or PIPointType.Float32 => typeof(float),
			PIPointType.Float64 => typeof(double),
			PIPointType.Digital => typeof(AFEnumerationValue),
			PIPointType.Timestamp => typeof(DateTime),
			PIPointType.String => typeof(string),
			_ => typeof(object),
		};

		bool Numeric => PointType >= PIPointType.Int16 && PointType <= PIPointType.Float64;

		internal AFValue Make(object raw, DateTime t)
		{
			object v = Store.Coerce(raw, ValueType, null, true);
			return new AFValue(v, new AFTime(t)) { IsGood = !(v is AFEnumerationValue) || PointType == PIPointType.Digital, PIPoint = this };
		}

		AFValue State(string name, DateTime t) => new AFValue(new AFEnumerationValue(name), new AFTime(t)) { IsGood = false, PIPoint = this };

		/// <summary>Records a value; one at the same timestamp is replaced.</summary>
		internal void Add(AFValue v)
		{
			lock (Server.Store.Sync)
			{
				v.Seq = Server.Store.Next();
				int i = values.Count;
				while (i > 0 && values[i - 1].T > v.T) i--;
				if (i > 0 && values[i - 1].T == v.T) values[i - 1] = v;
				else values.Insert(i, v);
			}
		}

		List<AFValue> Snapshot()
		{
			Server.Store.Refresh();
			lock (Server.Store.Sync) return new List<AFValue>(values);
		}

		internal List<AFValue> Changes(long since) => Snapshot().FindAll(v => v.Seq > since);

		/// <summary>The latest recorded value.</summary>
		public AFValue CurrentValue()
		{
			List<AFValue> all = Snapshot();
			return all.Count > 0 ? all[^1] : State("No Data", DateTime.UtcNow);
		}

		/// <summary>The values recorded inside the range (reversed when the range runs backwards), at most maxCount (0: all).</summary>
		public AFValues RecordedValues(AFTimeRange timeRange, AFBoundaryType boundaryType, string filterExpression, bool includeFilteredValues, int maxCount)
		{
			(DateTime a, DateTime b) = timeRange.Ordered();
			// boundaryType, filterExpression and includeFilteredValues are ignored, so the range
			// is always inclusive and unfiltered. The AF SDK honours all three.
			IEnumerable<AFValue> found = Snapshot().Where(v => v.T >= a && v.T <= b);
			if (timeRange.StartTime.UtcTime > timeRange.EndTime.UtcTime) found = found.Reverse();
			return new AFValues(maxCount > 0 ? found.Take(maxCount) : found);
		}

		/// <summary>Values at evenly spaced times from start to end, each linear between the recorded values around it.</summary>
		public AFValues InterpolatedValuesByCount(AFTimeRange timeRange, int numberOfValues, string filterExpression, bool includeFilteredValues)
		{
			// filterExpression and includeFilteredValues are ignored in this stub. The AF SDK
			// applies the filter.
			List<AFValue> all = Snapshot();
			DateTime a = timeRange.StartTime.UtcTime, b = timeRange.EndTime.UtcTime;
			return new AFValues(Enumerable.Range(0, Math.Max(0, numberOfValues)).Select(i =>
				Interpolate(all, numberOfValues == 1 ? a : a.AddTicks((long)((Int128)(b - a).Ticks * i / (numberOfValues - 1))))));
		}

		/// <summary>The value at a time: the recorded one, else linear between the two around it for a good numeric value,
		/// else the previous one held (also after the last value); "No Data" before the first.</summary>
		AFValue Interpolate(List<AFValue> all, DateTime t)
		{
			int i = all.FindLastIndex(v => v.T <= t);
			if (i < 0) return State("No Data", t);
			AFValue p = all[i];
			if (p.T == t || i == all.Count - 1 || !Numeric || !p.IsGood || !Store.IsNumber(p.Value)) return p.At(t);
			AFValue n = all[i + 1];
			if (!n.IsGood || !Store.IsNumber(n.Value)) return p.At(t);
			double x = Store.Number(p), y = Store.Number(n);
			return Make(x + (y - x) * (t - p.T).Ticks / (n.T - p.T).Ticks, t);
		}

		/// <summary>For each of the intervals: the first, last, minimum and maximum values recorded in it, in time order.</summary>
		public AFValues PlotValues(AFTimeRange timeRange, int intervals)
		{
			(DateTime a, DateTime b) = timeRange.Ordered();
			int n = Math.Max(1, intervals);
			long width = Math.Max(1, (b - a).Ticks / n);
			var picked = new List<AFValue>();
			foreach (var interval in Snapshot().Where(v => v.T >= a && v.T <= b).GroupBy(v => Math.Min(n - 1, (v.T - a).Ticks / width)))
			{
				List<AFValue> all = interval.ToList(), numbers = all.FindAll(v => v.IsGood && Store.IsNumber(v.Value));
				var pick = new List<AFValue> { all[0], all[^1] };
				if (numbers.Count > 0) pick.AddRange(new[] { numbers.MinBy(Store.Number), numbers.MaxBy(Store.Number) });
				picked.AddRange(pick.Distinct().Except(picked));
			}
			return new AFValues(picked.OrderBy(v => v.T));
		}

		/// <summary>
		/// The summaries asked for (one entry per flag). Time-weighted: over the values at the range ends (interpolated) and those
		/// between, each segment weighted by its duration, linear between good numeric values (stepped for TimeWeightedDiscrete),
		/// Total in value-days (the value taken as a rate per day). Event-weighted: over the recorded values in the range
		/// (ends as the basis says), each counted once. Count is the number of good recorded values; PercentGood the share
		/// of good time (time-weighted) or good values (event-weighted). A summary without good data is the "No Data" state.
		/// </summary>
		public IDictionary<AFSummaryTypes, AFValue> Summary(AFTimeRange timeRange, AFSummaryTypes summaryType, AFCalculationBasis calculationBasis, AFTimestampCalculation timeType)
		{
			List<AFValue> all = Snapshot();
			(DateTime a, DateTime b) = timeRange.Ordered();
			bool timeWeighted = calculationBasis == AFCalculationBasis.TimeWeighted || calculationBasis == AFCalculationBasis.TimeWeightedContinuous
				|| calculationBasis == AFCalculationBasis.TimeWeightedDiscrete;
			List<AFValue> events;
			if (timeWeighted)
			{
				events = new List<AFValue> { Interpolate(all, a) };
				events.AddRange(all.Where(v => v.T > a && v.T < b));
				if (b > a) events.Add(Interpolate(all, b));
			}
			else
			{
				bool first = calculationBasis != AFCalculationBasis.EventWeightedExcludeEarliestEvent;
				bool last = calculationBasis != AFCalculationBasis.EventWeightedExcludeMostRecentEvent;
				events = all.FindAll(v => (v.T > a || (first && v.T == a)) && (v.T < b || (last && v.T == b)));
			}
			List<AFValue> good = events.FindAll(v => v.IsGood && Store.IsNumber(v.Value));
			double n = good.Count, sum = 0, squares = 0, span = 0, goodSpan = 0;
			if (timeWeighted)
			{
				for (int i = 0; i + 1 < events.Count; i++)
				{
					AFValue p = events[i], q = events[i + 1];
					double dt = (q.T - p.T).TotalSeconds;
					span += dt;
					if (!p.IsGood || !Store.IsNumber(p.Value)) continue;
					double x = Store.Number(p);
					double y = calculationBasis != AFCalculationBasis.TimeWeightedDiscrete && q.IsGood && Store.IsNumber(q.Value) ? Store.Number(q) : x;
					goodSpan += dt;
					sum += dt * (x + y) / 2;
					squares += dt * (x * x + x * y + y * y) / 3;
				}
			}
			else
			{
				sum = good.Sum(Store.Number);
				squares = good.Sum(v => Store.Number(v) * Store.Number(v));
			}
			double weight = timeWeighted ? goodSpan : n, mean = sum / weight;
			double variance = Math.Max(0, squares / weight - mean * mean);
			AFValue min = good.MinBy(Store.Number), max = good.MaxBy(Store.Number);
			double low = min == null ? 0 : Store.Number(min), high = max == null ? 0 : Store.Number(max);
			double recorded = all.Count(v => v.T >= a && v.T <= b && v.IsGood && Store.IsNumber(v.Value));
			static double? If(bool ok, double x) => ok ? x : null;

			var result = new Dictionary<AFSummaryTypes, AFValue>();
			foreach (AFSummaryTypes flag in Enum.GetValues<AFSummaryTypes>())
			{
				if (flag == AFSummaryTypes.None || ((int)flag & ((int)flag - 1)) != 0 || (summaryType & flag) == 0) continue;
				double? x = flag switch
				{
					AFSummaryTypes.Total => If(weight > 0, timeWeighted ? sum / 86400 : sum),
					AFSummaryTypes.Average => If(weight > 0, mean),
					AFSummaryTypes.Minimum => If(min != null, low),
					AFSummaryTypes.Maximum => If(max != null, high),
					AFSummaryTypes.Range => If(min != null, high - low),
					AFSummaryTypes.StdDev => timeWeighted ? If(weight > 0, Math.Sqrt(variance))
						: If(n > 1, Math.Sqrt(Math.Max(0, (squares - n * mean * mean) / (n - 1)))),
					AFSummaryTypes.PopulationStdDev => If(weight > 0, Math.Sqrt(variance)),
					AFSummaryTypes.Count => timeWeighted ? recorded : n,
					_ => timeWeighted ? (span > 0 ? 100 * goodSpan / span : 0) : (events.Count > 0 ? 100 * n / events.Count : 0),
				};
				DateTime t = timeType == AFTimestampCalculation.MostRecentTime ? b
					: timeType == AFTimestampCalculation.Auto && flag == AFSummaryTypes.Minimum && min != null ? min.T
					: timeType == AFTimestampCalculation.Auto && flag == AFSummaryTypes.Maximum && max != null ? max.T
					: a;
				result[flag] = x.HasValue ? new AFValue(x.Value, new AFTime(t)) { PIPoint = this } : State("No Data", t);
			}
			return result;
		}
	}
}
