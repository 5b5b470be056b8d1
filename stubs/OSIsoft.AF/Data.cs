// Stand-in for OSIsoft's AF SDK: OSIsoft.AF.Data (data pipes, summary and calculation options, annotations).
using System;
using System.Collections.Generic;
using System.Linq;
using OSIsoft.AF.Asset;

namespace OSIsoft.AF.Data
{
	/// <summary>
	/// Only Snapshot exists in this stub. The AF SDK also has Archive and TimeSeries pipes.
	/// </summary>
	public enum AFDataPipeType { Snapshot }

	[Flags]
	public enum AFSummaryTypes
	{
		None = 0, Total = 1, Average = 2, Minimum = 4, Maximum = 8, Range = 16, StdDev = 32, PopulationStdDev = 64, Count = 128, PercentGood = 256,
		All = Total | Average | Minimum | Maximum | Range | StdDev | PopulationStdDev | Count | PercentGood,
		AllForNonNumeric = Count | PercentGood,
	}

	public enum AFCalculationBasis
	{
		TimeWeighted, EventWeighted, TimeWeightedContinuous, TimeWeightedDiscrete,
		EventWeightedExcludeMostRecentEvent, EventWeightedExcludeEarliestEvent, EventWeightedIncludeBothEnds,
	}

	public enum AFTimestampCalculation { Auto, EarliestTime, MostRecentTime }

	/// <summary>
	/// Only Inside exists in this stub. The AF SDK also has Outside and Interpolated.
	/// </summary>
	public enum AFBoundaryType { Inside }

	public class AFDataPipeEvent
	{
		internal AFDataPipeEvent(AFValue value) { Value = value; }

		public AFValue Value { get; }
	}

	/// <summary>Reports, on each GetUpdateEvents, the values of the signed-up attributes that came since the last call
	/// (or since the sign-up): values written through the SDK and values added to the data file.</summary>
	public class AFDataPipe
	{
		readonly Pipe<AFAttribute> pipe = new Pipe<AFAttribute>(a => a.Element.Database.PISystem.Store, (a, since) => a.Changes(since));

		public void AddSignups(IList<AFAttribute> attributes) => pipe.Add(attributes);

		public AFListResults<AFAttribute, AFDataPipeEvent> GetUpdateEvents() => pipe.Take(0);

		public void Dispose() => pipe.Clear();
	}

	/// <summary>The change numbers a data pipe has reported, for each thing signed up.</summary>
	internal sealed class Pipe<TKey>
	{
		readonly Dictionary<TKey, long> since = new Dictionary<TKey, long>();
		readonly Func<TKey, Store> store;
		readonly Func<TKey, long, IEnumerable<AFValue>> changes;

		internal Pipe(Func<TKey, Store> store, Func<TKey, long, IEnumerable<AFValue>> changes) { this.store = store; this.changes = changes; }

		internal void Add(IEnumerable<TKey> keys)
		{
			lock (since)
				foreach (TKey k in keys)
					if (k != null && !since.ContainsKey(k))
					{
						Store s = store(k);
						s.Refresh();
						since[k] = s.Seq;
					}
		}

		/// <summary>Ends every sign-up.</summary>
		internal void Clear()
		{
			lock (since) since.Clear();
		}

		/// <summary>The new values in the order they came, at most max of them (0: all); the rest wait for the next call.</summary>
		internal AFListResults<TKey, AFDataPipeEvent> Take(int max)
		{
			lock (since)
			{
				var found = since.SelectMany(kv => changes(kv.Key, kv.Value).Select(v => (key: kv.Key, value: v))).OrderBy(x => x.value.Seq).ToList();
				if (max > 0 && found.Count > max) found.RemoveRange(max, found.Count - max);
				foreach (var (key, value) in found) since[key] = Math.Max(since[key], value.Seq);
				return new AFListResults<TKey, AFDataPipeEvent>(found.Select(x => new AFDataPipeEvent(x.value)));
			}
		}
	}

	/// <summary>An annotation of an event frame. GetAnnotations gives copies; Save writes a copy's value back.</summary>
	public class AFAnnotation
	{
		AFAnnotation saved;

		internal AFAnnotation() { }

		public Guid ID { get; internal set; }

		public string Creator { get; internal set; }

		public DateTime CreationDate { get; internal set; }

		public string Modifier { get; internal set; }

		public DateTime ModifyDate { get; internal set; }

		public object Value { get; set; }

		public void Save()
		{
			(Modifier, ModifyDate) = (Environment.UserName, DateTime.UtcNow);
			if (saved != null)
				lock (saved) (saved.Value, saved.Modifier, saved.ModifyDate) = (Value, Modifier, ModifyDate);
		}

		internal AFAnnotation Copy()
		{
			lock (this)
				return new AFAnnotation { saved = this, ID = ID, Creator = Creator, CreationDate = CreationDate, Modifier = Modifier, ModifyDate = ModifyDate, Value = Value };
		}
	}
}
