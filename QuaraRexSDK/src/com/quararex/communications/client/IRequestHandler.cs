/*
 * Declares the callbacks a client uses to serve property reads, property writes and service calls
 * on a named entity, each reporting a REST status code.
 */
using System;
using com.quararex.common;
using com.quararex.types;

namespace com.quararex.communications.client
{
	public interface IRequestHandler
	{	
		RESTAPIConstants.StatusCode handlePropertyRead(String entityName, String propertyName, out InfoTable value);

		RESTAPIConstants.StatusCode handlePropertyWrite(String entityName, String propertyName, InfoTable value);

		RESTAPIConstants.StatusCode handleServiceRequest(String entityName, String serviceName, InfoTable parms, out InfoTable result);		
	}
}
