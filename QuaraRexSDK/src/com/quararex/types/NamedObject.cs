using System;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace com.quararex.types
{
	public abstract class NamedObject : INamedObject
	{
		protected string _name;
		protected string _description;

		/// <summary>
		/// Default constructor
		/// </summary>
		public NamedObject ()
		{
			// Starts with empty strings, not null, so the getters and toValueCollection never
			// return null for a default-built object.
			this._name = "";
			this._description = "";
		}

		/// <summary>
		/// Constructs base QuaraRex object
		/// </summary>
		/// <param name="name">Name of object</param>
		/// <param name="description">Brief description of object</param>
		public NamedObject (String name, string description)
		{
			// Both values are stored as given, null included.
			this._name = name;
			this._description = description;
		}

		/// <summary>
		/// Gets the Name of the named object
		/// </summary>
		/// <returns>String containing name of object</returns>
		public String getName ()
		{
			return _name;
		}

		/// <summary>
		/// Sets the Name of the named object
		/// </summary>
		/// <param name="value">Name of the named object</param>
		public void setName (String value)
		{
			_name = value;
		}

		/// <summary>
		/// Gets the Description of Named Object
		/// </summary>
		/// <returns>The description.</returns>
		public String getDescription ()
		{
			return _description;
		}

		/// <summary>
		/// Sets the Description of Named Object
		/// </summary>
		/// <param name="value">Description of the named object</param>
		public void setDescription (String value)
		{
			_description = value;
		}

		/// <summary>
		/// Converts to value collection.
		/// </summary>
		/// <returns>The value collection.</returns>
		public virtual ValueCollection toValueCollection ()
		{
			ValueCollection vc = new ValueCollection ();
			// The values are read when this runs, so a later setName or setDescription leaves an
			// already built collection unchanged.
			vc.Add ("name", new StringPrimitive (getName ()));
			vc.Add ("description", new StringPrimitive (getDescription ()));
			return vc;
		}
	}
}
