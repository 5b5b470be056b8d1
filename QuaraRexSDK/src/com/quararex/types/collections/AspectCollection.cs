using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using com.quararex.types.constants;
using com.quararex.types.primitives;

namespace com.quararex.types.collections
{
    /// <summary>
    /// Aspect values keyed by name. Lookups go through ValueCollection, so a missing name gives
    /// null rather than throwing. Each typed getter returns its default both when the aspect is
    /// absent and when the stored primitive is of another type.
    /// </summary>
    public class AspectCollection: ValueCollection, ICloneable
    {
        /// <summary>
        /// Prefix on a criterion in matches() that inverts the test: "!x" passes when the stored
        /// aspect differs from x.
        /// </summary>
        public static readonly string NOT_OPERATOR = "!";

        public IPrimitiveType getAspect(string aspectName)
        {
            return getPrimitive(aspectName);
        }

        public IPrimitiveType getDefaultValueAspect()
        {
            if (ContainsKey(Aspects.ASPECT_DEFAULTVALUE))
            {
                return get(Aspects.ASPECT_DEFAULTVALUE);
            }

            return null;
        }

        public bool getBooleanAspect(String aspectName)
        {
            return getBooleanAspect(aspectName, false);
        }

        /// <summary>
        /// Only a BooleanPrimitive counts here, so a StringPrimitive holding "true" still yields
        /// defaultValue.
        /// </summary>
        public bool getBooleanAspect(String aspectName, bool defaultValue)
        {
            IPrimitiveType result = getAspect(aspectName);

            if (result != null)
            {
                if (result is BooleanPrimitive)
                {
                    return (bool)result.getValue();
                }

                //Otherwise, the right type was not supplied
                return defaultValue;
            }

            //The aspect wasn't defined, so go ahead and return the passed value
            return defaultValue;
        }

        public int? getIntegerAspect(string aspectName)
        {
            return getIntegerAspect(aspectName, null);
        }

        public int? getIntegerAspect(string aspectName, int? defaultValue)
        {
            IPrimitiveType result = getAspect(aspectName);

            if (result != null)
            {
                if (result is NumberPrimitive)
                {
                    // ChangeType rounds a fractional number to the nearest even integer (2.5 gives
                    // 2, 3.5 gives 4). It throws OverflowException outside the int range.
                    return ((int?)Convert.ChangeType(result.getValue(), typeof(int)));
                }

                //Otherwise, the right type was not supplied
                return defaultValue;
            }

            //The aspect wasn't defined, so go ahead and return the passed value
            return defaultValue;
        }

        public InfoTable getInfoTableAspect(string aspectName)
        {
            return getInfoTableAspect(aspectName, null);
        }

        public InfoTable getInfoTableAspect(string aspectName, InfoTable defaultValue)
        {
            IPrimitiveType result = getAspect(aspectName);

            if (result != null)
            {
                if (result is InfoTablePrimitive)
                {
                    return (InfoTable)result.getValue();
                }

                //Otherwise, the right type was not supplied
                return defaultValue;
            }

            //The aspect wasn't defined, so go ahead and return the passed value
            return defaultValue;
        }

        public double? getDoubleAspect(string aspectName)
        {
            return getDoubleAspect(aspectName, null);
        }

        public double? getDoubleAspect(string aspectName, double? defaultValue)
        {
            IPrimitiveType result = getAspect(aspectName);

            if (result != null)
            {
                if (result is NumberPrimitive)
                {
                    return ((double)result.getValue());
                }

                //Otherwise, the right type was not supplied
                return defaultValue;
            }

            //The aspect wasn't defined, so go ahead and return the passed value
            return defaultValue;
        }

        public bool hasAspect(string aspectName)
        {
            return ContainsKey(aspectName);
        }

        public string getStringAspect(string aspectName)
        {
            return getStringAspect(aspectName, null);
        }

        public string getStringAspect(string aspectName, string defaultValue)
        {
            IPrimitiveType result = getAspect(aspectName);

            if (result != null)
            {
                if (result is StringPrimitive)
                {
                    return (string)result.getValue();
                }

                //Otherwise, the right type was not supplied
                return defaultValue;
            }

            //The aspect wasn't defined, so go ahead and return the passed value
            return defaultValue;
        }

        /// <summary>
        /// These setters overwrite an aspect of the same name, because ValueCollection.Add replaces
        /// rather than throws. Integers are stored as NumberPrimitive, so they read back through
        /// either the integer or the double getter.
        /// </summary>
        public void setIntegerAspect(string aspectName, int value)
        {
            Add(aspectName, new NumberPrimitive(value));
        }

        public void setDoubleAspect(String aspectName, double value)
        {
            Add(aspectName, new NumberPrimitive(value));
        }

        public void setStringAspect(String aspectName, String value)
        {
            Add(aspectName, new StringPrimitive(value));
        }

        public void setBooleanAspect(string aspectName, bool value)
        {
            Add(aspectName, new BooleanPrimitive(value));
        }

        //Creation methods
        public static AspectCollection fromJSON(JObject jsonAspects, BaseTypes baseType)
        {
            AspectCollection aspects = new AspectCollection();

            foreach (KeyValuePair<string, JToken> el in jsonAspects)
            {
                // Type-specific aspects take the owning property's base type. All other aspects
                // use the type registered for the aspect name.
                if (Aspects.isTypeSpecific(el.Key))
                {
                    aspects.Add(el.Key, BaseTypes.ConvertToPrimitive(el.Value, baseType));
                }
                else
                {
                    aspects.Add(el.Key, BaseTypes.ConvertToPrimitive(el.Value, Aspects.getAspectType(el.Key)));
                }
            }

            return aspects;
        }

        /// <summary>
        /// Parses "name:value;name2:value2" into aspects. Input that fails isNonEmpty gives an
        /// empty collection.
        /// </summary>
        public static AspectCollection fromString(String serializedAspects)
        {
            AspectCollection aResult = new AspectCollection();

            if (StringUtilities.isNonEmpty(serializedAspects))
            {
                //This will not handle the special case where the last semi-colon is actually a literal value in the string.
                //However, there is currently no valid reason to pass a trailing semi-colon
                String[] asspectKeyValPairs = serializedAspects.Split(';');

                foreach (String aspectKeyValPair in asspectKeyValPairs)
                {
                    //Expected the format of name:value, but occasionally there's just a flag without a value in the list, so account for that.
                    try
                    {
                        String[] nameArgPair = aspectKeyValPair.Trim().Split(new Char[] { ':' }, 2);

                        if (nameArgPair.Length > 0)
                        {
                            String name = nameArgPair[0].Trim();
                            IPrimitiveType prim = null;

                            if (nameArgPair.Length == 1)
                            {
                                //Make this a default true boolean aspect by default if no value provided
                                prim = new BooleanPrimitive(true);
                            }
                            else
                            {
                                prim = BaseTypes.ConvertToPrimitive(nameArgPair[1].Trim(), Aspects.getAspectType(name));
                            }

                            aResult.Add(name, prim);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure aborts the whole parse. Only the offending pair is reported;
                        // the inner exception is not kept.
                        throw new Exception("Error parsing aspect : " + aspectKeyValPair);
                    }
                }
            }

            return aResult;
        }

        /// <summary>
        /// Unlike fromString, a bare name does not become true. It gets the base type's default if
        /// type-specific, otherwise an empty string.
        /// </summary>
        public static AspectCollection fromArray(string[] sAspects, BaseTypes baseType)
        {
            AspectCollection result = new AspectCollection();

            foreach (String aspect in sAspects)
            {
                try
                {
                    //Expected the format of name:value, but occasionally there's just a flag without a value in the list, so account for that.
                    String[] nameArgPair = aspect.Trim().Split(new Char[] { ':' }, 2);

                    if (nameArgPair.Length > 0)
                    {
                        string name = nameArgPair[0].Trim();
                        IPrimitiveType prim = null;

                        if (nameArgPair.Length == 1)
                        {
                            if (Aspects.isTypeSpecific(name))
                            {
                                prim = BaseTypes.GetDefault(baseType);
                            }
                            else
                            {
                                prim = new StringPrimitive("");
                            }
                        }
                        else if (Aspects.isTypeSpecific(name))
                        {
                            //E.g. DB_BLOB_SUPPORTED is a typed primitive, which means it will convert to BLOB based on the column type at creation time.
                            prim = BaseTypes.ConvertToPrimitive(nameArgPair[1].Trim(), baseType);
                        }
                        else
                        {
                            //Get the correct type per aspect
                            prim = BaseTypes.ConvertToPrimitive(nameArgPair[1].Trim(), Aspects.getAspectType(name));
                        }

                        result.Add(name, prim);
                    }
                }
                catch (Exception)
                {
                    throw new Exception("Error parsing aspect : " + aspect);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes an "aspects" property, so the writer must already be inside an open JSON object.
        /// </summary>
        public void writeToGenerator(JsonWriter generator)
        {
            generator.WritePropertyName("aspects");
            generator.WriteStartObject();

            foreach (string key in this.Keys)
            {
                generator.WritePropertyName(key);
                getPrimitive(key).writeToGenerator(generator);
            }

            generator.WriteEndObject();
        }

        public override JObject toJSON()
        {
            JObject result = JSONUtilities.createJSON();

            foreach (String aspect in this.Keys)
            {
                result.Add(aspect, (JToken)getJSONSerializedValue(aspect));
            }

            return result;
        }

        /// <summary>
        /// Emits the "name:value;..." form that fromString reads back. A value that itself contains
        /// ';' will be split apart when reparsed.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;

            foreach (string aspectName in Keys)
            {
                if (!first)
                {
                    sb.Append(";");
                }
                else
                {
                    first = false;
                }

                sb.Append(aspectName);
                sb.Append(":");
                sb.Append(get(aspectName).getStringValue());
            }

            return sb.ToString();
        }

        public Object getValue(string aspectName, BaseTypes alternativeType)
        {
            BaseTypes aType = Aspects.ALL_ASPECTS[aspectName];

            //Handle the situation for the default value aspect where the type of the concrete property is supplied
            if (aType == null || aspectName.Equals(Aspects.ASPECT_DEFAULTVALUE))
            {
                aType = alternativeType;
            }

            // Only BOOLEAN, NUMBER and INTEGER are read by their own type. Any other type goes
            // through getStringAspect, which gives null unless the stored primitive is a
            // StringPrimitive.
            switch (aType.code())
            {
                case 2: //BaseTypes.BOOLEAN
                    return getBooleanAspect(aspectName);

                case 1: //BaseTypes.NUMBER
                    return getDoubleAspect(aspectName);

                case 22: //BaseTypes.INTEGER
                    return getIntegerAspect(aspectName);

                default:
                    return getStringAspect(aspectName);
            }
        }

        /// <summary>
        /// Each primitive is cloned, so changing a value in the copy leaves this collection
        /// untouched.
        /// </summary>
        public Object Clone()
        {
            AspectCollection result = new AspectCollection();

            IEnumerator keys = Keys.GetEnumerator();

            while (keys.MoveNext())
            {
                string key = (string)keys.Current;

                result.Add(key, get(key).Clone());
            }

            return result;
        }

        /// <summary>
        /// Returns true when every criterion in aspectsToCompare holds against this collection. A
        /// null or empty criteria set matches anything.
        /// </summary>
        public bool matches(AspectCollection aspectsToCompare)
        {
            if (aspectsToCompare == null)
            {
                return true;
            }

            if (aspectsToCompare.Count == 0) //The collection to compare against is empty...short circuit it and return true immediately
            {
                return true;
            }
            else
            {
                //Cycle through the aspects to compare based on the number there are in the collection to compare against
                foreach (string aspect in aspectsToCompare.Keys)
                {
                    bool result = false;
                    IPrimitiveType prim = aspectsToCompare.get(aspect);

                    //Check to see if we've been passed a reverse flag in the string
                    if (prim.getStringValue().StartsWith(NOT_OPERATOR))
                    {
                        // The criterion is replaced before getBaseType() is read below. The
                        // stripped value is therefore always compared as a StringPrimitive,
                        // whatever its original type.
                        prim = new StringPrimitive(prim.getStringValue().Substring(1));
                        try
                        {
                            // An exception leaves result false, so a failed comparison fails even
                            // a negated criterion.
                            result = (prim.CompareTo(getValue(aspect, prim.getBaseType())) != 0);
                        }
                        catch (Exception)
                        {
                            //Do nothing
                        }
                    }
                    else
                    {
                        try
                        {
                            result = (prim.CompareTo(getValue(aspect, prim.getBaseType())) == 0);
                        }
                        catch (Exception)
                        {

                        }
                    }

                    //if at any time we don't match we can just get out and return false immediately
                    if (!result)
                    {
                        return false;
                    }
                }
                //if we are here, we've already cycled through all aspects...that means they all match
                return true;
            }
        }

        public static AspectCollection readFromStream(Stream dis)
        {
            return new AspectCollection();
        }

        public void writeToStream(Stream dos)
        {
        }
    }
}
