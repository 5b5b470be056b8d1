// Stand-in for OSIsoft's AF SDK: OSIsoft.AF.EventFrame (event frames).
using System;
using System.Collections.Generic;
using System.Linq;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.EventFrame
{
	public enum AFSeverity { None, Information, Warning, Minor, Major, Critical }

	public class AFEventFrame : AFBaseElement
	{
		internal DateTime Start;
		internal DateTime? End, Acknowledged;
		internal readonly List<AFAnnotation> Annotations = new List<AFAnnotation>();

		internal AFEventFrame() { }

		/// <summary>The kind of event, as the data file names it.</summary>
		public string Type { get; internal set; }

		public AFElement PrimaryReferencedElement { get; internal set; }

		public AFTime StartTime => new AFTime(Start);

		/// <summary>The end, or the greatest time for a frame still open.</summary>
		public AFTime EndTime => End.HasValue ? new AFTime(End.Value) : AFTime.MaxValue;

		/// <summary>End minus start; until now for a frame still open.</summary>
		public AFTimeSpan Duration => new AFTimeSpan((End ?? DateTime.UtcNow) - Start);

		public bool IsLocked { get; internal set; }

		public bool IsAcknowledged => Acknowledged.HasValue;

		public string AcknowledgedBy { get; internal set; }

		public AFTime AcknowledgedDate => new AFTime(Acknowledged ?? DateTime.MinValue);

		public AFSeverity Severity { get; internal set; }

		public string GetPath() => $@"\\{Database.PISystem.Name}\{Database.Name}\EventFrames[{Name}]";

		public IList<AFAnnotation> GetAnnotations() => Annotations.Select(a => a.Copy()).ToList();

		public AFAttribute GetAttributeByTrait(params AFAttributeTrait[] traits) =>
			Attributes.Find(a => a.Trait != null && traits.Any(t => t != null && Store.Same(t.Name, a.Trait)));

		public static AFEventFrame FindEventFrame(PISystem system, Guid id) =>
			system.Databases.SelectMany(d => d.EventFrames).FirstOrDefault(f => f.id == id);
	}
}
