/*
 * Converts a row to and from JSON through JSONUtilities, and to and from a binary form whose
 * layout follows a caller-supplied ordered field list. Both sides must use the same order. The
 * binary form is a 16-bit entry count followed by one entry per field: the field's type code with
 * its value, or the NOTHING code alone when there is no value. When a value's type differs from
 * the field's type it is converted. If conversion fails, the writer marks the entry missing and
 * the reader falls back to the field default.
 */
using System;
using System.Collections.Generic;
using com.quararex.types.collections;
using com.quararex.metadata;
using System.IO;
using System.Diagnostics;
using com.quararex.common.utils;
using com.quararex.types.primitives;
using com.quararex.common.logging;

namespace com.quararex.types.data.util
{
    public class ValueCollectionSerializer
    {
        /// <summary>
        /// This logger is used only to report read failures in fromBinary.
        /// </summary>
        private static TraceSource LOG = LoggerFactory.getLogger(typeof(ValueCollectionSerializer));

        public static string toJSONString(ValueCollection values, DataShapeDefinition shape)
        {
            return JSONUtilities.writeValueCollectionToString(values, shape);
        }

        public static ValueCollection fromJSONString(string jsonString, DataShapeDefinition shape)
        {
            return JSONUtilities.readValueCollectionFromString(jsonString, shape);
        }

        public static void toBinary(Stream dos, ValueCollection values, List<FieldDefinition> orderedFields)
        {
            NetworkBinaryWriter bw = new NetworkBinaryWriter(dos);

            // The count goes out as 16 bits, matching ReadInt16 in fromBinary.
            bw.Write((short)orderedFields.Count);

            for (int i = 0; i < orderedFields.Count; i++)
            {
                FieldDefinition field = orderedFields[i];
                IPrimitiveType value = values.getPrimitive(field.getName());
                //Type mismatch, attempt conversion
                if (value != null && value.getBaseType() != field.getBaseType())
                {
                    try
                    {
                        // For example, a value held under a different base type than its field is
                        // converted to the field's type. If conversion throws, the field is
                        // written as missing rather than aborting the whole row.
                        value = BaseTypes.ConvertToPrimitive(value.getValue(), field.getBaseType());
                    }
                    catch (Exception)
                    {
                        value = null;
                    }
                }
                if (value != null)
                {
                    // The field's type code is written here, and after a successful conversion it
                    // matches the value's own type.
                    bw.Write(field.getBaseType().code());
                    value.writeToStream(dos);
                }
                else
                {
                    // Every field still gets an entry, which keeps the positions aligned with
                    // orderedFields on the reading side.
                    bw.Write(BaseTypes.NOTHING.code());
                }
            }

            bw.Flush();
        }

        public static ValueCollection fromBinary(Stream dataStream, List<FieldDefinition> orderedFields)
        {
            ValueCollection resultCollection = new ValueCollection();

            int size;

            NetworkBinaryReader br = new NetworkBinaryReader(dataStream);
            size = br.ReadInt16();
            int numFields = 0;

            try
            {
                foreach (FieldDefinition field in orderedFields)
                {
                    // Only as many fields as the sender wrote are read. For example, with a count
                    // of 3 and 5 defined fields, the last 2 fields get only their defaults below.
                    if (numFields++ >= size)//Data comes pre-sorted
                        break;

                    // A null result adds nothing, leaving the field to the defaults pass.
                    IPrimitiveType value = BaseTypes.ReadPrimitiveFromStream(dataStream);

                    if (value != null)
                    {
                        //Nothing to do, the types already match
                        if (value.getBaseType() == field.getBaseType())
                        {
                            resultCollection.Add(field.getName(), value);
                        }
                        //Type mismatch, attempt conversion
                        else
                        {
                            IPrimitiveType convertedValue = null;

                            try
                            {
                                convertedValue = BaseTypes.ConvertToPrimitive(value.getValue(), field.getBaseType());
                                // A null conversion result adds nothing, so the field falls back
                                // to the defaults pass.
                                if (convertedValue != null)
                                    resultCollection.Add(field.getName(), convertedValue);
                            }
                            catch (Exception)
                            {
                                // When conversion throws, the field default is used if one exists.
                                // Otherwise the field stays absent.
                                if (field.getDefaultValue() != null)
                                    resultCollection.Add(field.getName(), field.getDefaultValue());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read error stops the loop, but the values already added are kept. The error
                // is logged rather than thrown.
                LoggerFactory.Log(LOG, TraceEventType.Error, "Error reading value collection data: {0}", ex.Message);
            }

            //Finally make sure to clobber the overall default values after everything has been checked.
            foreach (FieldDefinition field in orderedFields)
                if (!resultCollection.ContainsKey(field.getName()) && field.getDefaultValue() != null)
                    resultCollection.Add(field.getName(), field.getDefaultValue());

            // A field with no value read and no default is absent from the result.
            return resultCollection;
        }

        public static ValueCollection fromByteArray(byte[] bytes, List<FieldDefinition> orderedFields)
        {
            MemoryStream stream = new MemoryStream(bytes);
            ValueCollection result = fromBinary(stream, orderedFields);
            stream.Close();
            return result;
        }
        public static byte[] toByteArray(ValueCollection values, List<FieldDefinition> orderedFields)
        {
            MemoryStream stream = new MemoryStream();
            toBinary(stream, values, orderedFields);
            // toBinary has already flushed, so ToArray returns every written byte.
            return stream.ToArray();
        }
    }
}
