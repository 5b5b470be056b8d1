/*
 * Binds a service definition to a same-named public method on a class and invokes it with values
 * taken from a ValueCollection. The constructor reads each parameter's
 * QuararexServiceParameterAttribute once, recording its base type and a cloned default value keyed
 * by the C# parameter name. It also records the result type and name. processService then converts
 * each incoming value to that base type, then to the CLR parameter type, and calls the method. It
 * wraps the return value in an InfoTable.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using com.quararex.common.logging;
using com.quararex.communications.client;
using com.quararex.types;
using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.types.primitives;
using com.quararex.metadata.annotations;
using com.quararex.common.utils;
using com.quararex.types.collections;

namespace com.quararex.common.processors
{
    public class ReflectionProcessor
    {
        private TraceSource _logger = LoggerFactory.getLogger(typeof(ReflectionProcessor));
        protected Type _classType = null;
        protected ParameterInfo[] _parameterTypes = null;
        /// <summary>
        /// Keyed by C# parameter name; parameters without the attribute have no entry here or in
        /// _defaultValues.
        /// </summary>
        protected Dictionary<String, BaseTypes> _baseTypes = new Dictionary<String, BaseTypes>();
        protected Dictionary<String, Object> _defaultValues = new Dictionary<String, Object>();
        protected BaseTypes _resultType = BaseTypes.NOTHING;
        protected String _resultName = "";
        protected MethodInfo _method = null;

        #region Public Methods
        public ReflectionProcessor(Type classType, ServiceDefinition serviceDefinition)
        {
            _classType = classType;
            // Lookup is by exact method name only; if none matches, the constructor throws below.
            MethodInfo method = _classType.GetMethod(serviceDefinition.getName());
            if (method != null)
            {
                this._method = method;
                _parameterTypes = this._method.GetParameters();
                foreach (ParameterInfo p in _parameterTypes)
                {
                    QuararexServiceParameterAttribute[] attr = (QuararexServiceParameterAttribute[])p.GetCustomAttributes(typeof(QuararexServiceParameterAttribute), false);
                    if (attr.Length > 0)
                    {
                        _baseTypes.Add(p.Name, BaseTypes.valueOf(attr[0].baseType));

                        // The definition is found by the attribute's name, which may differ from
                        // the C# parameter name used as the dictionary key.
                        FieldDefinition fd = serviceDefinition.getParameters().getFieldDefinition(attr[0].name);
                        if (fd != null)
                        {
                            if (fd.getDefaultValue() != null)
                            {
                                // Cloning keeps later calls from sharing or altering the
                                // definition's own default object.
                                _defaultValues.Add(p.Name, fd.getDefaultValue().Clone());
                            }
                            else
                            {
                                _defaultValues.Add(p.Name, null);
                            }
                        }
                        else
                        {
                            _defaultValues.Add(p.Name, null);
                        }
                    }
                }
                FieldDefinition fdRes = serviceDefinition.getResultType();
                if (fdRes != null)
                {
                    _resultType = fdRes.getBaseType();
                    _resultName = fdRes.getName();
                }
                else
                {
                    // With no result definition, any non-InfoTable return value is discarded and
                    // an empty table returned.
                    _resultType = BaseTypes.NOTHING;
                    _resultName = "???";
                }
            }
            else
            {
                throw new Exception("Unable to bind service [" + serviceDefinition.getName() + "] to method on class [" + classType.Name + "]");
            }
        }

        /// <summary>
        /// When parameters is null, no conversion runs and every argument stays null.
        /// </summary>
        public InfoTable processService(Object serviceProvider, ValueCollection parameters)
        {
            Object[] argumentArray = new Object[_parameterTypes.Length];

            if (parameters != null)
            {
                for (int i = 0; i < _parameterTypes.Length; i++)
                {
                    argumentArray[i] = null;
                    string name = _parameterTypes[i].Name;

                    // Values are fetched by the C# parameter name, not by the attribute name.
                    Object value = parameters.getValue(name);
                    Type parameterType = _parameterTypes[i].ParameterType;
                    try
                    {
                        if (value != null)
                        {
                            // Two-step conversion: first to the declared primitive base type, then
                            // its raw value to the method's CLR type, e.g. a string "42" for an
                            // INTEGER parameter declared int.
                            IPrimitiveType pt = BaseTypes.ConvertToPrimitive(value, _baseTypes[name]);

                            argumentArray[i] = Convert.ChangeType(pt.getValue(), parameterType);
                        }
                        else
                        {
                            // A missing or null value falls back to the stored default, which may
                            // itself be null.
                            value = _defaultValues[name];
                            argumentArray[i] = Convert.ChangeType(value, parameterType);
                        }
                    }
                    catch (Exception ex)
                    {
                        // On any conversion failure, including a missing dictionary key,
                        // value-type parameters get their zero value (0, false) and reference
                        // types stay null; a warning is logged and the call still proceeds.
                        if (parameterType.IsValueType)
                        {
                            argumentArray[i] = Activator.CreateInstance(parameterType);
                        }
                        LoggerFactory.Log(_logger, TraceEventType.Warning, "Unable to set value for parameter: [{0}]. {0} has been set to a default value of: {1}, ERROR: [{2}]", name, argumentArray[i], ex.Message);
                    }
                }
            }
            Object result = null;

            try
            {
                result = _method.Invoke(serviceProvider, argumentArray);
            }
            catch (Exception e)
            {
                // Reflection wraps exceptions from the invoked method; rethrowing the inner one
                // lets callers see the service's own exception type.
                if (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                else
                {
                    throw e;
                }
            }

            // Checks run in order: null gives an empty table, an InfoTable is returned as is, and
            // any other value is wrapped as a single primitive field named _resultName.
            if (result == null)
            {
                return new InfoTable();
            }

            if (result is InfoTable)
            {
                return (InfoTable)result;
            }

            if (_resultType != BaseTypes.NOTHING)
            {
                IPrimitiveType pt = BaseTypes.ConvertToPrimitive(result, _resultType);
                return InfoTableUtilities.createInfoTableFromPrimitive(_resultName, pt);
            }
            else
            {
                return new InfoTable();
            }
        }
        #endregion
    }
}
