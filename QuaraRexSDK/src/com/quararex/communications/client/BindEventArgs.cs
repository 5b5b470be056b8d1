using System;

namespace com.quararex.communications.client
{
	/// <summary>
	/// A thing was bound or unbound; a null entityName stands for all things.
	/// </summary>
	public class BindEventArgs : EventArgs
	{
		public readonly string entityName;
		/// <summary>
		/// True for a bind, false for an unbind.
		/// </summary>
		public readonly bool isBinding;

		public BindEventArgs(string entityName, bool isBinding)
		{
			this.entityName = entityName;
			this.isBinding = isBinding;
		}
	}
}
