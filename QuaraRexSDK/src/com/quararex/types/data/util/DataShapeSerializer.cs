/*
 * Writes a data shape's field definitions to a binary stream and reads them back. Each field
 * record is preceded by a 0x01 marker byte, and a 0x00 byte ends the list. A record holds the
 * name, the description, the base type code, a 16-bit aspect count and then key/value pairs, with
 * each value in the BaseTypes primitive stream format. The reader loops on the marker byte until
 * it sees 0x00, and fromFields then adds each definition to a new shape. toBytes and
 * toBytesAsField produce identical bytes.
 */
using System.Collections.Generic;
using com.quararex.types.collections;
using com.quararex.metadata;
using System.IO;
using com.quararex.common.utils;
using com.quararex.types.primitives;

namespace com.quararex.types.data.util
{
    public class DataShapeSerializer
    {
        public static byte[] toBytes(DataShapeDefinition shape)
        {
            MemoryStream dos = new MemoryStream();
            toBinary(dos, shape);
            return dos.ToArray();
        }

        public static void toBinary(Stream dos, DataShapeDefinition shape)
        {
            // Fields are written in ordinal order, which is the order the reader will return them
            // in.
            toBinaryAsFields(dos, shape.getFields().getOrderedFieldsByOrdinal());
        }

        public static byte[] toBytesAsField(DataShapeDefinition shape)
        {
            MemoryStream dos = new MemoryStream();
            toBinaryAsFields(dos, shape.getFields().getOrderedFieldsByOrdinal());
            return dos.ToArray();
        }

        public static void toBinaryAsFields(Stream dos, List<FieldDefinition> orderedFields)
        {
            NetworkBinaryWriter bw = new NetworkBinaryWriter(dos);

            for (int i = 0; i < orderedFields.Count; i++)
            {
                FieldDefinition field = orderedFields[i];

                // The marker tells fromBinaryAsFields that another field record follows.
                bw.Write((byte)0x01);
                bw.Write(field.getName());
                bw.Write(field.getDescription());
                bw.Write(field.getBaseType().code());
                AspectCollection aspects = field.getAspects();
                int size = aspects.Count;
                // The count is written as 16 bits to match ReadInt16 on the reading side.
                bw.Write((short)size);
                foreach (string key in aspects.Keys)
                {
                    bw.Write(key);
                    BaseTypes.WritePrimitiveToStream(dos, aspects.get(key));
                }
            }

            // This terminator byte ends the reader's loop. An empty shape serializes to this
            // single byte and reads back as an empty list.
            bw.Write((byte)0x00);
            // Flushing makes the written bytes reach the stream before a caller such as toBytes
            // calls ToArray.
            bw.Flush();
        }

        public static DataShapeDefinition fromFields(List<FieldDefinition> fields)
        {
            DataShapeDefinition shape = new DataShapeDefinition();
            foreach (FieldDefinition field in fields)
                shape.addFieldDefinition(field);

            return shape;
        }

        public static DataShapeDefinition fromBytes(byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            return fromBinary(stream);
        }

        public static List<FieldDefinition> fromBytesAsFields(byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            return fromBinaryAsFields(stream);
        }

        public static DataShapeDefinition fromBinary(Stream dataStream)
        {
            return fromFields(fromBinaryAsFields(dataStream));
        }

        public static List<FieldDefinition> fromBinaryAsFields(Stream dataStream)
        {
            List<FieldDefinition> fields = new List<FieldDefinition>();
            NetworkBinaryReader br = new NetworkBinaryReader(dataStream);

            // A leading 0x00 yields an empty list. Any other value is taken as the start of a
            // field record.
            byte hasDefinition = br.ReadByte();
            while (hasDefinition != 0x00)
            {
                string name = br.ReadString();
                string description = br.ReadString();
                BaseTypes type = BaseTypes.fromCode(br.ReadByte());
                FieldDefinition field = new FieldDefinition(name, description, type);
                short aspectsSize = br.ReadInt16();
                // When the count is zero, setAspects is not called, and the field keeps the
                // aspects its constructor gave it.
                if (aspectsSize > 0)
                {
                    AspectCollection aspects = new AspectCollection();
                    for (int i = 0; i < aspectsSize; i++)
                    {
                        string aspectKey = br.ReadString();
                        IPrimitiveType aspectValue = BaseTypes.ReadPrimitiveFromStream(dataStream);
                        // A null aspect value is dropped, but its key and value bytes have already
                        // been consumed, so the stream stays aligned.
                        if (aspectValue != null)
                            aspects.Add(aspectKey, aspectValue);
                    }
                    field.setAspects(aspects);
                }
                fields.Add(field);

                hasDefinition = br.ReadByte();
            }

            return fields;
        }
    }
}
