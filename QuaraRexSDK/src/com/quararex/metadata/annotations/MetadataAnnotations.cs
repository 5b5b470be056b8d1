using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json.Linq;
using com.quararex.common.logging;
using com.quararex.types.primitives.structs;
using com.quararex.types.primitives;
using com.quararex.types.constants;
using com.quararex.types;
using com.quararex.types.collections;

namespace com.quararex.metadata.annotations {
    /// <summary>
    /// Parser that converts the Class Annotations and the runtime Reflection
    /// to generate a ThingShapeDefinition.
    /// </summary>
    public class MetadataAnnotationParser {
        static TraceSource _logger = LoggerFactory.getLogger(typeof(MetadataAnnotationParser));
        /// <summary>
        /// Reflect on the Type to retrieve a list of Quararex Service Names
        /// </summary>
        public static HashSet<String> getServiceNames(Type t) {
            // GetMethods returns only public methods, inherited ones included, so an annotated
            // non-public method is not counted. Two methods with the same service name give one
            // entry.
            HashSet<String> retVal = new HashSet<string>();
            // Any exception is swallowed and whatever was gathered so far is returned. A null type
            // throws at GetMethods, so the result is an empty set.
            try {
                // Iterate over the methods in the class and if it has the Definition Annotation
                // Count it.
                foreach (MethodInfo mi in t.GetMethods()) {
                    // inherit is false, so an override without the attribute is not counted even
                    // when the base method carries it. The cast relies on the runtime returning an
                    // array of the requested attribute type.
                    QuararexServiceDefinitionAttribute[] tsda = (QuararexServiceDefinitionAttribute[])mi.GetCustomAttributes(typeof(QuararexServiceDefinitionAttribute), false);
                    if (tsda.Length > 0) {//have an annoatation
                        // AllowMultiple is false on the service attribute, so element 0 is the
                        // only one.
                        retVal.Add(tsda[0].name);
                    }
                }
            }
            catch (System.Exception ex) { }//Ignore missing Types
            return retVal;
        }
        /// <summary>
        /// Given a Type, lookup the Annotations and convert them into a Quararex Definition Shape
        /// </summary>
        public static ThingShapeDefinition createInternalShape(Type entityType, bool includeSuperClasses) {
            // Events and properties come from class-level attributes, with includeSuperClasses
            // passed as the inherit flag. These attribute types keep the default Inherited
            // setting, so true also gathers them from base classes. Services come from public
            // methods, inherited ones included, whatever the flag.
            ThingShapeDefinition retVal = new ThingShapeDefinition();

            Type t = entityType;

            // Event and property attributes allow multiple uses, so one class can declare many of
            // each.
            QuararexEventDefinitionAttribute[] tpdAnnotations = (QuararexEventDefinitionAttribute[])t.GetCustomAttributes(typeof(QuararexEventDefinitionAttribute), includeSuperClasses);//if available
            if (tpdAnnotations.Length > 0) {
                foreach (QuararexEventDefinitionAttribute tpdA in tpdAnnotations) {
                    try {
                        EventDefinition entry = new EventDefinition();
                        entry.setName(tpdA.name);
                        entry.setDescription(tpdA.description);
                        entry.setCategory(tpdA.category);
                        entry.setDataShapeName(tpdA.dataShape);
                        entry.setInvocable(tpdA.isInvocable);
                        entry.setPropertyEvent(tpdA.isPropertyEvent);
                        entry.setLocalOnly(tpdA.isLocalOnly);
                        // Any failure here, including one raised by Add or by the setters, is
                        // logged and skips only this event. The remaining annotations are still
                        // processed.
                        retVal.getEventDefinitions().Add(entry.getName(), entry);
                    }
                    catch (System.Exception ex) {
                        LoggerFactory.Log(_logger, TraceEventType.Error, "Unable to add Event Definition: " + tpdA.name, ex);
                    }
                }

            }

            //Loop through the Property and the ParamDef annotations and collect the listing.
            QuararexPropertyDefinitionAttribute[] ippAnnotations = (QuararexPropertyDefinitionAttribute[])t.GetCustomAttributes(typeof(QuararexPropertyDefinitionAttribute), includeSuperClasses);//if available
            if (ippAnnotations.Length > 0) {
                foreach (QuararexPropertyDefinitionAttribute ippA in ippAnnotations) {
                    try {
                        PropertyDefinition entry = new PropertyDefinition();
                        entry.setName(ippA.name);
                        entry.setDescription(ippA.description);
                        // A base type name that valueOf rejects lands in the catch below, so only
                        // this property is dropped.
                        entry.setBaseType(BaseTypes.valueOf(ippA.baseType));
                        entry.setCategory(ippA.category);
                        entry.setLocalOnly(ippA.isLocalOnly);
                        // Aspects are parsed against the base type, so setBaseType must run before
                        // this line.
                        entry.setAspects(AspectCollection.fromArray(ippA.aspects, entry.getBaseType()));
                        retVal.getPropertyDefinitions().Add(entry.getName(), entry);
                    }
                    catch (System.Exception ex) {
                        LoggerFactory.Log(_logger, TraceEventType.Error, "Unable to add Property Definition: " + ippA.name, ex);
                    }
                }

            }
            // Iterate over the methods in the class and if it has the Definition Annotation
            // Add it as a Service Def.
            foreach (MethodInfo mi in t.GetMethods()) {
                //Is this a Service?
                QuararexServiceDefinitionAttribute[] tsda = (QuararexServiceDefinitionAttribute[])mi.GetCustomAttributes(typeof(QuararexServiceDefinitionAttribute), false);
                if (tsda.Length > 0) {//have an annoatation
                    try {
                        ServiceDefinition sDef = new ServiceDefinition();
                        sDef.setName(tsda[0].name);
                        sDef.setDescription(tsda[0].description);
                        sDef.setCategory(tsda[0].category);
                        sDef.setOpen(tsda[0].isOpen);
                        sDef.setPrivate(tsda[0].isPrivate);
                        sDef.setLocalOnly(tsda[0].isLocalOnly);
                        //If it is we now need to rip through the method signatures and find the parameter definitions
                        ParameterInfo[] arg = mi.GetParameters();
                        // The ordinal counts only annotated parameters, so plain ones leave no
                        // gap. For (a annotated, b plain, c annotated), a gets 0 and c gets 1.
                        int ordinal = 0;
                        for (int k = 0; k < arg.Length; k++) {
                            QuararexServiceParameterAttribute[] tspa = (QuararexServiceParameterAttribute[])arg[k].GetCustomAttributes(typeof(QuararexServiceParameterAttribute), false);
                            if (tspa.Length > 0) {
                                try {
                                    FieldDefinition param = new FieldDefinition();
                                    param.setName(tspa[0].name);
                                    param.setDescription(tspa[0].description);
                                    param.setBaseType(BaseTypes.valueOf(tspa[0].baseType));
                                    AspectCollection params_aspects = AspectCollection.fromArray(tspa[0].aspects, param.getBaseType());
                                    param.setAspects(params_aspects);
                                    param.setOrdinal(ordinal);
                                    sDef.getParameters().Add(param.getName(), param);
                                    ordinal++;
                                }
                                catch (System.Exception ex) {
                                    LoggerFactory.Log(_logger, TraceEventType.Error, "Unable to add Service Parameter: " + tspa[0].name, ex);
                                    // Rethrowing hands the failure to the outer catch. One bad
                                    // parameter drops the whole service, and the error is logged
                                    // twice.
                                    throw ex;
                                }
                            }
                        }
                        //Now look for the Result
                        QuararexServiceResultAttribute[] tsra = (QuararexServiceResultAttribute[])mi.ReturnParameter.GetCustomAttributes(typeof(QuararexServiceResultAttribute), false);
                        if (tsra.Length > 0) {
                            try {
                                FieldDefinition result = new FieldDefinition();
                                result.setName(tsra[0].name);
                                result.setDescription(tsra[0].description);
                                result.setBaseType(BaseTypes.valueOf(tsra[0].baseType));
                                AspectCollection results_aspects = AspectCollection.fromArray(tsra[0].aspects, result.getBaseType());
                                result.setAspects(results_aspects);
                                sDef.setResultType(result);
                            }
                            catch (System.Exception ex) {
                                LoggerFactory.Log(_logger, TraceEventType.Error, "Unable to add Service Result Definition: " + tsra[0].name, ex);
                                // As with parameters, a bad result drops the whole service, not
                                // just the result.
                                throw ex;
                            }
                        }
                        // The service is added only after all its parameters and its result were
                        // built without error.
                        retVal.getServiceDefinitions().Add(sDef.getName(), sDef);
                    }
                    catch (System.Exception ex) {
                        // Logs and skips only this method; the loop goes on with the other
                        // services.
                        LoggerFactory.Log(_logger, TraceEventType.Error, "Unable to add Service Definition: " + tsda[0].name, ex);
                    }
                }
            }
            return retVal;

        }
    }
    /// <summary>
    /// Attribute used to declare a Configuration Table Definition Metadata Object annotation at Runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class QuararexConfigurationTableDefinitionAttribute : System.Attribute {
        string _name = "";
        string _description = "";
        string _category = "";
        /// <summary>
        /// Tables default to multi-row. ordinal and isShared default to 0 and false.
        /// </summary>
        bool _isMultiRow = true;
        int _ordinal;
        string _dataShape = "";
        bool _isShared;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public QuararexConfigurationTableDefinitionAttribute() {

        }
        /// <summary>
        /// Name of the Configuration Table
        /// </summary>
        public string name {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Description of the Configuration Table
        /// </summary>
        public string description {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Name of the Category
        /// </summary>
        public string category {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Can the Table have more than one row
        /// </summary>
        public bool isMultiRow {
            get { return _isMultiRow; }
            set { _isMultiRow = value; }
        }
        /// <summary>
        /// The Row on which the Configuration Table should be displayed.
        /// </summary>
        public int ordinal {
            get { return _ordinal; }
            set { _ordinal = value; }
        }
        /// <summary>
        /// The Name of the Data Shape used by the Table.  This
        /// is a required Property
        /// </summary>
        public string dataShape {
            get { return _dataShape; }
            set { _dataShape = value; }
        }
        /// <summary>
        /// Set this Configuration Table to be Shared accross all
        /// instances.
        /// </summary>
        public bool isShared {
            get { return _isShared; }
            set { _isShared = value; }
        }
    }
    /// <summary>
    /// Attribute used to declare a Event Definition Metadata Object annotation at Runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class QuararexEventDefinitionAttribute : System.Attribute {
        /// <summary>
        /// String members default to empty strings and aspects to an empty array, so a member left
        /// unset never reads back as null.
        /// </summary>
        string _name = "";
        string _description = "";
        string _category = "";
        string _dataShape = "";
        /// <summary>
        /// Events are invocable unless the attribute sets this to false. Property events and
        /// local-only events are opt-in.
        /// </summary>
        bool _isInvocable = true;
        bool _isPropertyEvent = false;
        bool _isLocalOnly = false;
        string[] _aspects = new string[] { };
        /// <summary>
        /// Default Constructor
        /// </summary>
        public QuararexEventDefinitionAttribute() {

        }
        /// <summary>
        /// Name of the Event
        /// </summary>
        public string name {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Description of the Event
        /// </summary>
        public string description {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Name of the Category
        /// </summary>
        public string category {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Name of the Data Shape of the Event.  Required
        /// </summary>
        public string dataShape {
            get { return _dataShape; }
            set { _dataShape = value; }
        }
        /// <summary>
        /// Is this event Invocable, defaults to true
        /// </summary>
        public bool isInvocable {
            get { return _isInvocable; }
            set { _isInvocable = value; }
        }
        /// <summary>
        /// Is this a Property Event
        /// </summary>
        public bool isPropertyEvent {
            get { return _isPropertyEvent; }
            set { _isPropertyEvent = value; }
        }
        /// <summary>
        /// Is this Local only
        /// </summary>
        public bool isLocalOnly {
            get { return _isLocalOnly; }
            set { _isLocalOnly = value; }
        }
        /// <summary>
        /// List of Aspects for the Event.
        /// </summary>
        public string[] aspects {
            get { return _aspects; }
            set { _aspects = value; }
        }
    }

    /// <summary>
    /// Attribute used to declare a Property Definition Metadata Object annotation at Runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class QuararexPropertyDefinitionAttribute : System.Attribute {
        string _name = "";
        string _description = "";
        string _category = "";
        /// <summary>
        /// A property with no base type given is STRING.
        /// </summary>
        string _baseType = BaseTypes.STRING.name();
        bool _isLocalOnly = false; //The property is locally accessible only.
        string[] _aspects = new string[] { }; //Aspect array

        /// <summary>
        /// Default Constructor
        /// </summary>
        public QuararexPropertyDefinitionAttribute() {

        }
        /// <summary>
        /// Name of the Property
        /// </summary>
        public string name {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Description of the Property
        /// </summary>
        public string description {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Name of the Category
        /// </summary>
        public string category {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Base type of the Property
        /// </summary>
        public string baseType {
            get { return _baseType; }
            set { _baseType = value; }
        }
        /// <summary>
        /// Is this Local only
        /// </summary>
        public bool isLocalOnly {
            get { return _isLocalOnly; }
            set { _isLocalOnly = value; }
        }
        /// <summary>
        /// List of Aspects
        /// </summary>
        public string[] aspects {
            get { return _aspects; }
            set { _aspects = value; }
        }
    }
    /// <summary>
    /// Attribute used to declare a Service Definition Metadata Object annotation at Runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class QuararexServiceDefinitionAttribute : System.Attribute {
        /// <summary>
        /// Allowed once per method, which is why the parser reads only element 0.
        /// </summary>
        string _name = "";
        string _description = "";
        string _category = "";
        bool _isPrivate = false;
        bool _isOpen = false;
        bool _isLocalOnly = false;
        string[] _aspects = new string[] { };

        /// <summary>
        /// Default Constructor
        /// </summary>
        public QuararexServiceDefinitionAttribute() {

        }
        /// <summary>
        /// Name of the Service
        /// </summary>
        public string name {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Description of the Service
        /// </summary>
        public string description {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Name of the Category
        /// </summary>
        public string category {
            get { return _category; }
            set { _category = value; }
        }
        /// <summary>
        /// Is this Service Private
        /// </summary>
        public bool isPrivate {
            get { return _isPrivate; }
            set { _isPrivate = value; }
        }

        /// <summary>
        /// Is this Service Open
        /// </summary>
        public bool isOpen {
            get { return _isOpen; }
            set { _isOpen = value; }
        }
        /// <summary>
        /// Is this Local Only
        /// </summary>
        public bool isLocalOnly {
            get { return _isLocalOnly; }
            set { _isLocalOnly = value; }
        }
        /// <summary>
        /// List of Aspects
        /// </summary>
        public string[] aspects {
            get { return _aspects; }
            set { _aspects = value; }
        }
    }

    /// <summary>
    /// Attribute used to declare a Service Parameter Definition Metadata Object annotation at Runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class QuararexServiceParameterAttribute : System.Attribute {
        string _name = "";
        string _description = "";
        /// <summary>
        /// A parameter with no base type given is STRING, while a result defaults to NOTHING.
        /// </summary>
        string _baseType = BaseTypes.STRING.name();
        string[] _aspects = new string[] { }; //Aspect array
        /// <summary>
        /// Default Constructor
        /// </summary>
        public QuararexServiceParameterAttribute() {

        }
        /// <summary>
        /// Name of the Parameter
        /// </summary>
        public string name {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Description of the Parameter
        /// </summary>
        public string description {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Base type of the Parameter
        /// </summary>
        public string baseType {
            get { return _baseType; }
            set { _baseType = value; }
        }
        /// <summary>
        /// List of Aspects
        /// </summary>
        public string[] aspects {
            get { return _aspects; }
            set { _aspects = value; }
        }
    }
    /// <summary>
    /// Attribute used to declare a Service Result (Return) Definition Metadata Object annotation at Runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.ReturnValue, AllowMultiple = false)]
    public class QuararexServiceResultAttribute : System.Attribute {
        string _name = "";
        string _description = "";
        /// <summary>
        /// A result with no base type given is NOTHING.
        /// </summary>
        string _baseType = BaseTypes.NOTHING.name();
        string[] _aspects = new string[] { }; //Aspect array

        /// <summary>
        /// Default Constructor
        /// </summary>
        public QuararexServiceResultAttribute() {

        }
        /// <summary>
        /// Name of the Result
        /// </summary>
        public string name {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Description of the Result
        /// </summary>
        public string description {
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Base type of the Result
        /// </summary>
        public string baseType {
            get { return _baseType; }
            set { _baseType = value; }
        }
        /// <summary>
        /// List of Aspects
        /// </summary>
        public string[] aspects {
            get { return _aspects; }
            set { _aspects = value; }
        }

    }

}
