/*
 * Declares one clone method that returns the copy as an object.
 */
using System;

namespace com.quararex.java
{
	public interface IClonable
	{
		Object clone();
	}
}
