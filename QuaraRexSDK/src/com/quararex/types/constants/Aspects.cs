/*
 * Catalogs named metadata attributes (aspects) and records the BaseTypes value each aspect's value
 * is read as. Each name is a public string constant. A static constructor fills one master table,
 * one table per base type and several tables grouped by kind of definition, so every table is
 * complete before any member of the class is first used. getAspectType reads only the master
 * table, and isTypeSpecific flags three aspect names. The createQualifiedName overloads and
 * splitQualifiedName build and break dotted names such as "Thing1.prop.units".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace com.quararex.types.constants
{
    /// <summary>
    /// Holds only static members, so callers never need an instance.
    /// </summary>
    public class Aspects
    {
        #region Fields
        public static readonly string ASPECT_PREFIX = "aspect";
        /// <summary>
        /// Joins the parts of a name in both createQualifiedName overloads; splitQualifiedName
        /// splits on this character, among others.
        /// </summary>
        public static readonly string ASPECT_DELIMITER = ".";
        
        /* Generic Aspects */
        public static readonly string ASPECT_DATASHAPE = "dataShape";
        public static readonly string ASPECT_LOCALDATASHAPE = "localDataShape";
        public static readonly string ASPECT_ISNULLABLE = "isNullable";
        public static readonly string ASPECT_ISDELETED = "isDeleted";
        public static readonly string ASPECT_TOOLTIP = "tooltip";
        public static readonly string ASPECT_FRIENDLYNAME = "friendlyName";
        public static readonly string ASPECT_PATTERN = "pattern";
        public static readonly string ASPECT_MINIMUMVALUE = "minimumValue";
        public static readonly string ASPECT_MAXIMUMVALUE = "maximumValue";
        public static readonly string ASPECT_DEFAULTVALUE = "defaultValue";
        public static readonly string ASPECT_SELECTOPTIONS = "selectOptions";
        public static readonly string ASPECT_UNITS = "units";
        public static readonly string ASPECT_CACHETIME = "cacheTime";
        public static readonly string ASPECT_THINGSHAPE = "thingShape";
        public static readonly string ASPECT_THINGTEMPLATE = "thingTemplate";
        public static readonly string ASPECT_MASHUPTYPE = "mashupType";
        public static readonly string ASPECT_TAGTYPE = "tagType";

        /* DATASHAPE Aspects */
        public static readonly string ASPECT_ISPRIMARYKEY = "isPrimaryKey";
        public static readonly string ASPECT_ISREQUIRED = "isRequired";

        /* ENTITY DATASHAPE Aspects */
        public static readonly string ASPECT_ISENTITYDATASHAPE = "isEntityDataShape";
        public static readonly string ASPECT_ISHIDDEN = "isHidden";
        public static readonly string ASPECT_ISSTREAMENTRY = "isStreamEntry";
        public static readonly string ASPECT_ISDATATABLEENTRY = "isDataTableEntry";
        public static readonly string ASPECT_ISCONTENTCRAWLERENTRY = "isContentCrawlerEntry"; 
        
        /* SERVICE DEFINITION Aspects */
        public static readonly string ASPECT_ISASYNC = "isAsync";
        public static readonly string ASPECT_ISADMIN = "isAdmin";
        public static readonly string ASPECT_ISOPEN = "isOpen";
        public static readonly string ASPECT_ISREMOTE = "isRemote";
        public static readonly string ASPECT_ISUSER = "isUser";
        public static readonly string ASPECT_EXPRESSION = "expression";
        
        /* Definition Aspects */
        public static readonly string ASPECT_ISSYSTEMSHAPE = "isSystemShape";
        public static readonly string ASPECT_ISALLOWOVERRIDE = "isAllowOverride";
        public static readonly string ASPECT_ISEDITABLE = "isEditable";
        
        /* Property Definition Aspects */
        public static readonly string ASPECT_ISPERSISTENT = "isPersistent";
        public static readonly string ASPECT_ISBUILTIN = "isBuiltIn";
        public static readonly string ASPECT_ISREADONLY = "isReadOnly";
        public static readonly string ASPECT_DATACHANGETYPE = "dataChangeType";
        public static readonly string ASPECT_DATACHANGETHRESHOLD = "dataChangeThreshold";
        
        /* Virtual Dir Aspects */
        public static readonly string ASPECT_ISFOLDED = "isFolded";
        
        /* Metadata Aspects */
        public static readonly string ASPECT_ISSYSTEMOBJECT = "isSystemObject";
        public static readonly string ASPECT_ISEDITABLESYSTEMOBJECT = "isEditableSystemObject";
        public static readonly string ASPECT_ISTHEMEOBJECT = "isThemeObject";
        public static readonly string ASPECT_ISEXTENSION = "isExtension";
        
        
        /// <summary>
        /// Maps each registered aspect name to the type of its value. getAspectType reads this
        /// table, and its keys match case-sensitively, so "IsNullable" is not found.
        /// </summary>
        public static Dictionary<string, BaseTypes> ALL_ASPECTS = new Dictionary<string, BaseTypes>();
        /// <summary>
        /// These are subsets of the master table, grouped by the kind of definition they apply to.
        /// One aspect can sit in several of them; isEditable, for example, is in the property,
        /// service and event tables.
        /// </summary>
        public static Dictionary<string, BaseTypes> FIELD_DEFINITION_ASPECTS = new Dictionary<string, BaseTypes>();
        public static Dictionary<string, BaseTypes> PARAMETER_DEFINITION_ASPECTS = new Dictionary<string, BaseTypes>();
        public static Dictionary<string, BaseTypes> PROPERTY_DEFINITION_ASPECTS = new Dictionary<string, BaseTypes>();
        public static Dictionary<string, BaseTypes> SERVICE_DEFINITION_ASPECTS = new Dictionary<string, BaseTypes>();
        public static Dictionary<string, BaseTypes> SUBSCRIPTION_ASPECTS = new Dictionary<string, BaseTypes>();
        public static Dictionary<string, BaseTypes> EVENT_DEFINITION_ASPECTS = new Dictionary<string, BaseTypes>();
        public static Dictionary<string, BaseTypes> ROOT_ENTITY_ASPECTS = new Dictionary<string, BaseTypes>();
        /// <summary>
        /// Holds one table per BaseTypes value, each created empty in the static constructor. Types
        /// that get no aspects below keep an empty dictionary rather than no entry.
        /// </summary>
        public static Dictionary<BaseTypes, Dictionary<string, BaseTypes>> ASPECTS_BY_BASETYPE = new Dictionary<BaseTypes, Dictionary<string, BaseTypes>>();
        #endregion

        /// <summary>
        /// Breaks a qualified name back into its parts. The C# literal "\\." holds a backslash and
        /// a period, and ToCharArray makes each of them a separator. So "Thing1.prop.units" gives
        /// ["Thing1","prop","units"], and adjacent separators give empty entries, as in "a..b"
        /// giving ["a","","b"]. A null name throws NullReferenceException.
        /// </summary>
        public static string[] splitQualifiedName(string name)
        {
            return name.Split("\\.".ToCharArray());
        }

        /// <summary>
        /// Returns an aspect's registered value type, or STRING for names not in ALL_ASPECTS. For
        /// example, "cacheTime" gives NUMBER and "myCustomAspect" gives STRING. Only the master
        /// table is read, so minimumValue reports NUMBER even for an INTEGER owner;
        /// ASPECTS_BY_BASETYPE holds the per-type entry. A null name makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public static BaseTypes getAspectType(string name)
        {
            BaseTypes type = BaseTypes.STRING;
            if (ALL_ASPECTS.ContainsKey(name))
            {
                type = ALL_ASPECTS[name];
            }
            return type;
        }

        /// <summary>
        /// Runs once, before the first access to any static member. Dictionary.Add throws on a
        /// duplicate key, so adding an aspect twice to the same table makes the type initializer
        /// fail. After that, every use of Aspects throws TypeInitializationException.
        /// </summary>
        static Aspects()
        {
            // The per-type tables must exist before the indexed Add calls below run. Indexing a
            // type that BaseTypes.values did not yield would throw KeyNotFoundException.
            foreach (BaseTypes bt in BaseTypes.values)
            {
                ASPECTS_BY_BASETYPE.Add(bt, new Dictionary<string, BaseTypes>());
            }
            // ALL ASPECTS
            ALL_ASPECTS.Add(ASPECT_DATASHAPE, BaseTypes.DATASHAPENAME);
            ALL_ASPECTS.Add(ASPECT_LOCALDATASHAPE, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_THINGSHAPE, BaseTypes.THINGSHAPENAME);
            ALL_ASPECTS.Add(ASPECT_THINGTEMPLATE, BaseTypes.THINGTEMPLATENAME);
            ALL_ASPECTS.Add(ASPECT_MASHUPTYPE, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_TAGTYPE, BaseTypes.STRING);
            // The bounds are typed NUMBER here whatever their owner is; the INTEGER per-type table
            // below types them as INTEGER.
            ALL_ASPECTS.Add(ASPECT_MINIMUMVALUE, BaseTypes.NUMBER);
            ALL_ASPECTS.Add(ASPECT_MAXIMUMVALUE, BaseTypes.NUMBER);
            ALL_ASPECTS.Add(ASPECT_DEFAULTVALUE, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_UNITS, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_CACHETIME, BaseTypes.NUMBER);
            ALL_ASPECTS.Add(ASPECT_PATTERN, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_SELECTOPTIONS, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_EXPRESSION, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_DATACHANGETYPE, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_DATACHANGETHRESHOLD, BaseTypes.NUMBER);
            ALL_ASPECTS.Add(ASPECT_ISPRIMARYKEY, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISPERSISTENT, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISBUILTIN, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISREADONLY, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISREQUIRED, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISHIDDEN, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISSYSTEMOBJECT, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISEDITABLESYSTEMOBJECT, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISTHEMEOBJECT, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISEXTENSION, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISENTITYDATASHAPE, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISSTREAMENTRY, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISDATATABLEENTRY, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISCONTENTCRAWLERENTRY, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISEDITABLE, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISALLOWOVERRIDE, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISNULLABLE, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISDELETED, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISSYSTEMSHAPE, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISASYNC, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISUSER, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISADMIN, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISOPEN, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISREMOTE, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_ISFOLDED, BaseTypes.BOOLEAN);
            ALL_ASPECTS.Add(ASPECT_TOOLTIP, BaseTypes.STRING);
            ALL_ASPECTS.Add(ASPECT_FRIENDLYNAME, BaseTypes.STRING);            
            
            // Aspects by BaseType
            ASPECTS_BY_BASETYPE[BaseTypes.INFOTABLE].Add(ASPECT_DATASHAPE, BaseTypes.DATASHAPENAME);
            // Only INFOTABLE, THINGNAME, NUMBER, INTEGER and STRING receive aspects below, so
            // every other type's table stays empty.
            ASPECTS_BY_BASETYPE[BaseTypes.INFOTABLE].Add(ASPECT_LOCALDATASHAPE, BaseTypes.STRING);
            ASPECTS_BY_BASETYPE[BaseTypes.INFOTABLE].Add(ASPECT_ISENTITYDATASHAPE, BaseTypes.BOOLEAN);
            ASPECTS_BY_BASETYPE[BaseTypes.INFOTABLE].Add(ASPECT_ISSTREAMENTRY, BaseTypes.BOOLEAN);
            ASPECTS_BY_BASETYPE[BaseTypes.INFOTABLE].Add(ASPECT_ISDATATABLEENTRY, BaseTypes.BOOLEAN);
            ASPECTS_BY_BASETYPE[BaseTypes.INFOTABLE].Add(ASPECT_ISCONTENTCRAWLERENTRY, BaseTypes.BOOLEAN);
            
            ASPECTS_BY_BASETYPE[BaseTypes.THINGNAME].Add(ASPECT_THINGSHAPE, BaseTypes.THINGSHAPENAME);
            ASPECTS_BY_BASETYPE[BaseTypes.THINGNAME].Add(ASPECT_THINGTEMPLATE, BaseTypes.THINGTEMPLATENAME);

            ASPECTS_BY_BASETYPE[BaseTypes.NUMBER].Add(ASPECT_MINIMUMVALUE, BaseTypes.NUMBER);
            ASPECTS_BY_BASETYPE[BaseTypes.NUMBER].Add(ASPECT_MAXIMUMVALUE, BaseTypes.NUMBER);
            ASPECTS_BY_BASETYPE[BaseTypes.NUMBER].Add(ASPECT_DEFAULTVALUE, BaseTypes.STRING);
            ASPECTS_BY_BASETYPE[BaseTypes.NUMBER].Add(ASPECT_UNITS, BaseTypes.STRING);
            
            // INTEGER gets the same four aspect names as NUMBER, but its bounds take INTEGER
            // values; defaultValue stays STRING in both.
            ASPECTS_BY_BASETYPE[BaseTypes.INTEGER].Add(ASPECT_MINIMUMVALUE, BaseTypes.INTEGER);
            ASPECTS_BY_BASETYPE[BaseTypes.INTEGER].Add(ASPECT_MAXIMUMVALUE, BaseTypes.INTEGER);
            ASPECTS_BY_BASETYPE[BaseTypes.INTEGER].Add(ASPECT_DEFAULTVALUE, BaseTypes.STRING);
            ASPECTS_BY_BASETYPE[BaseTypes.INTEGER].Add(ASPECT_UNITS, BaseTypes.STRING);
            
            ASPECTS_BY_BASETYPE[BaseTypes.STRING].Add(ASPECT_PATTERN, BaseTypes.STRING);
            ASPECTS_BY_BASETYPE[BaseTypes.STRING].Add(ASPECT_SELECTOPTIONS, BaseTypes.STRING);            
            
            // SPECIFIC ASPECTS
            FIELD_DEFINITION_ASPECTS.Add(ASPECT_ISPRIMARYKEY, BaseTypes.BOOLEAN);
            // An aspect name may repeat across these tables because each is a separate dictionary;
            // only a repeat within one table makes Add throw.
            FIELD_DEFINITION_ASPECTS.Add(ASPECT_ISNULLABLE, BaseTypes.BOOLEAN);
            FIELD_DEFINITION_ASPECTS.Add(ASPECT_ISDELETED, BaseTypes.BOOLEAN);
            FIELD_DEFINITION_ASPECTS.Add(ASPECT_TOOLTIP, BaseTypes.STRING);
            FIELD_DEFINITION_ASPECTS.Add(ASPECT_FRIENDLYNAME, BaseTypes.STRING);
            
            PARAMETER_DEFINITION_ASPECTS.Add(ASPECT_ISREQUIRED, BaseTypes.BOOLEAN);
            
            PROPERTY_DEFINITION_ASPECTS.Add(ASPECT_DATACHANGETYPE, BaseTypes.STRING);
            PROPERTY_DEFINITION_ASPECTS.Add(ASPECT_DATACHANGETHRESHOLD, BaseTypes.NUMBER);
            PROPERTY_DEFINITION_ASPECTS.Add(ASPECT_CACHETIME, BaseTypes.NUMBER);
            PROPERTY_DEFINITION_ASPECTS.Add(ASPECT_ISPERSISTENT, BaseTypes.BOOLEAN);
            PROPERTY_DEFINITION_ASPECTS.Add(ASPECT_ISBUILTIN, BaseTypes.BOOLEAN);
            PROPERTY_DEFINITION_ASPECTS.Add(ASPECT_ISREADONLY, BaseTypes.BOOLEAN);
            PROPERTY_DEFINITION_ASPECTS.Add(ASPECT_ISEDITABLE, BaseTypes.BOOLEAN);
            
            ROOT_ENTITY_ASPECTS.Add(ASPECT_ISSYSTEMOBJECT, BaseTypes.BOOLEAN);
            ROOT_ENTITY_ASPECTS.Add(ASPECT_ISEDITABLESYSTEMOBJECT, BaseTypes.BOOLEAN);
            ROOT_ENTITY_ASPECTS.Add(ASPECT_ISTHEMEOBJECT, BaseTypes.BOOLEAN);
            ROOT_ENTITY_ASPECTS.Add(ASPECT_ISEXTENSION, BaseTypes.BOOLEAN);
            ROOT_ENTITY_ASPECTS.Add(ASPECT_ISSYSTEMSHAPE, BaseTypes.BOOLEAN);
            
            SERVICE_DEFINITION_ASPECTS.Add(ASPECT_ISEDITABLE, BaseTypes.BOOLEAN);
            SERVICE_DEFINITION_ASPECTS.Add(ASPECT_ISALLOWOVERRIDE, BaseTypes.BOOLEAN);
            SERVICE_DEFINITION_ASPECTS.Add(ASPECT_ISASYNC, BaseTypes.BOOLEAN);
            SERVICE_DEFINITION_ASPECTS.Add(ASPECT_ISUSER, BaseTypes.BOOLEAN);
            SERVICE_DEFINITION_ASPECTS.Add(ASPECT_ISADMIN, BaseTypes.BOOLEAN);
            SERVICE_DEFINITION_ASPECTS.Add(ASPECT_ISOPEN, BaseTypes.BOOLEAN);
            SERVICE_DEFINITION_ASPECTS.Add(ASPECT_ISREMOTE, BaseTypes.BOOLEAN);
            
            // Subscriptions carry only isAsync, which the service table also lists.
            SUBSCRIPTION_ASPECTS.Add(ASPECT_ISASYNC, BaseTypes.BOOLEAN); 
            
            EVENT_DEFINITION_ASPECTS.Add(ASPECT_ISEDITABLE, BaseTypes.BOOLEAN);
    }

    /// <summary>
    /// Returns true only for defaultValue, minimumValue and maximumValue, checked one after
    /// another. The comparison is ordinal and case-sensitive, so "MinimumValue" returns false. A
    /// null name throws NullReferenceException at the first Equals call.
    /// </summary>
    public static bool isTypeSpecific(string name)
    {
       if (name.Equals(Aspects.ASPECT_DEFAULTVALUE))
       {
        return true;
       }
       else if (name.Equals(Aspects.ASPECT_MINIMUMVALUE))
       {
        return true;
       }
       else if (name.Equals(Aspects.ASPECT_MAXIMUMVALUE))
       {
        return true;
       }
       else
       {
        return false;
       }
    }
    
    /// <summary>
    /// Joins the object name and aspect name with the delimiter, so ("prop","minimumValue") gives
    /// "prop.minimumValue". StringBuilder treats a null argument as empty, so ("prop", null) gives
    /// "prop.". splitQualifiedName gets the parts back only when neither contains a period or a
    /// backslash.
    /// </summary>
    public static String createQualifiedName(String objectName, String aspectName)
    {
        StringBuilder name = new StringBuilder(objectName);
        name.Append(ASPECT_DELIMITER);
        name.Append(aspectName);
                
        return name.ToString();
    }
    
    /// <summary>
    /// Builds the three-level form, so ("Thing1","prop","units") gives "Thing1.prop.units", and
    /// splitQualifiedName returns the three parts in order. As in the two-argument form, null parts
    /// add nothing but the delimiters stay, so (null,"prop","units") gives ".prop.units".
    /// </summary>
    public static String createQualifiedName(String entityName, String objectName, String aspectName)
    {
        StringBuilder name = new StringBuilder(entityName);
        name.Append(ASPECT_DELIMITER);
        name.Append(objectName);
        name.Append(ASPECT_DELIMITER);
        name.Append(aspectName);
        
        return name.ToString();
    }
    

    }    
}
