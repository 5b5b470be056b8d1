/*
 * Declares a lookup that returns a data shape definition by its name.
 */
using System;

using com.quararex.metadata;

namespace com.quararex.common.interfaces {
	public interface IDataShapeDefinitionProvider {

		DataShapeDefinition getDataShapeDefinition(String name);

	}
}
