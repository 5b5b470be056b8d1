/*
 * Maps each service name to its ReflectionProcessor; Dictionary.Add throws on a duplicate name.
 */
using System.Collections.Generic;
using com.quararex.common.processors;

namespace com.quararex.communications.client.things.collections
{
	public class ServiceProcessorCollection : Dictionary<string, ReflectionProcessor>
	{
		public ServiceProcessorCollection ()
		{
		}
	}
}
