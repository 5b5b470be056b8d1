/*
 * Converts between JSON text or streams and Newtonsoft JObject/JArray trees, and writes those
 * trees, plain values and InfoTables into a JsonWriter. Parsing falls back to an empty object or
 * array instead of throwing. A top-level array is wrapped under the "array" property so that
 * callers always get a JObject. The string-producing InfoTable and ValueCollection writers send
 * output through createGenerator into a MemoryStream and then decode it back to text. The
 * recursive writers call one another: objects and arrays pass each child to
 * writeJSONValueToGenerator, which dispatches on runtime type.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using com.quararex.common.logging;
using com.quararex.types;
using com.quararex.types.primitives;
using com.quararex.types.collections;
using com.quararex.metadata;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Web;

namespace com.quararex.common.utils
{
    public class JSONUtilities
    {
        /// <summary>
        /// Used only by readJSON, and only to report parse failures at Information level.
        /// </summary>
        protected static TraceSource _logger = LoggerFactory.getLogger(typeof(JSONUtilities));
        protected static readonly char JSON_START_OBJECT = '{';
        protected static readonly char JSON_END_OBJECT = '}';
        protected static readonly char JSON_FIELD_DELIMITER = ':';
        protected static readonly char JSON_FIELDNAME_DELIMITER = '\"';
        protected static readonly char JSON_STRING_DELIMITER = '\"';
        /// <summary>
        /// Property name that readJSON and wrapJSONArray use to hold a top-level array inside a
        /// JObject, giving {"array": [...]}.
        /// </summary>
        public static readonly string ARRAY_PROPERTY = "array";

        public static JObject createJSON(){
	        return new JObject();
        }

        public static JArray createJSONArray(){
	        return new JArray();
        }

        //
	    //	* Determines if the underlying data appears to be an array of JSON objects. If it does, this returns true.
	    //	* 
	    //	* @param content the json string
	    //	* @return true if the underlying data appears to be an array, false otherwise
	    //*/
        public static bool isJSONArray(String content){
            // Only the very first character is checked, so leading whitespace gives false: " [1]"
            // is treated as an object.
            if (StringUtilities.isNonEmpty(content) && content.IndexOf('[') == 0){
            	return true;
            }
            return false;
        }

        //
	    //	* Determines if the underlying data appears to be an array of JSON objects. If it does, this returns true. This
	    //	* method will return false if the underlying <code>Stream</code> is not seekable.
	    //	* 
	    //	* @param stream the input stream
	    //	* @return true if the underlying data appears to be an array, false otherwise
	    //*/
        public static bool isJSONArray(System.IO.Stream stream){

		    // this isn't supported if the stream is not seekable, if we can seek it might be of type array
            if (stream.CanSeek){

                // Reading one byte moves the stream, so the position is saved first and restored
                // afterwards; this leaves the stream where the caller's real parse expects it.
                try
                {
                    // grab the position, so we can reset back to this when we are done reading
                    long originalPosition = stream.Position;

                    // ReadByte returns -1 at end of stream, which never equals '[', so an empty
                    // stream reports false.
                    int firstChar = stream.ReadByte();

                    // reset the index back to the original
                    stream.Seek(originalPosition, SeekOrigin.Begin);

                    if (firstChar == '[')
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                }
                

            }
            return false;
        }

        /// <summary>
        /// Same one-byte peek as the Stream overload, done on the reader's underlying stream. The
        /// reader itself is not read from, and a non-seekable base stream gives false.
        /// </summary>
        public static bool isJSONArray(NetworkBinaryReader reader){

            if (reader.BaseStream.CanSeek)
            {

                try
                {
                    // grab the position, so we can reset back to this when we are done reading
                    long originalPosition = reader.BaseStream.Position;

                    int firstChar = reader.BaseStream.ReadByte();

                    // reset the index back to the original
                    reader.BaseStream.Seek(originalPosition, SeekOrigin.Begin);

                    if (firstChar == '[')
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                }


            }
            return false;
        }

        /// <summary>
        /// The array check decides which parser runs. Any failure yields an empty JObject, so an
        /// input that cannot be parsed looks the same to callers as "{}". Example: " [1]" fails the
        /// array check because of its leading space, JObject.Parse then throws, and the result is
        /// {}.
        /// </summary>
        public static JObject readJSON(String content){

            try
            {
                if (isJSONArray(content))
                {
                    JArray theArray = JArray.Parse(content);
                    JObject returnObj = createJSON();
                    returnObj.Add(ARRAY_PROPERTY, theArray);
                    return returnObj;
                }
                else
                {
                    return JObject.Parse(content);
                }
            }
            catch (Exception e)
            {
                // The switch check avoids formatting the message when Information tracing is off.
                if (_logger.Switch.ShouldTrace(TraceEventType.Information))
                {
                    LoggerFactory.Log(_logger, TraceEventType.Information, "Error reading JSON: {0}", e.Message);
                }

                return createJSON();
            }
	    }

        /// <summary>
        /// Malformed input and non-array input both return an empty JArray instead of throwing.
        /// </summary>
        public static JArray readJSONArray(String content){

            try
            {
                return JArray.Parse(content);
            }
            catch (Exception)
            {
                return createJSONArray();
            }
        }

        /// <summary>
        /// Reads the stream from its current position; any read or parse exception gives an empty
        /// JArray.
        /// </summary>
        public static JArray readJSONArray(System.IO.Stream input){
            try {

                System.IO.StreamReader inputReader = new StreamReader(input);
                JsonReader jsonReader = new JsonTextReader(inputReader);

                return JArray.Load(jsonReader);

            } catch (Exception) {
                return createJSONArray();
            }
        }

        public static JObject wrapJSONArray(JArray jsonArray){
            JObject wrappedJSONObject = createJSON();
            wrappedJSONObject.Add(ARRAY_PROPERTY, jsonArray);
            return wrappedJSONObject;
        }

        /// <summary>
        /// Writes the property name first and then its value. Callers must already have an object
        /// open on the generator.
        /// </summary>
        public static void writeJSONFieldToGenerator(String name, Object value, JsonWriter generator){
            generator.WritePropertyName(name);
            writeJSONValueToGenerator(value, generator);
        }

        /// <summary>
        /// The branch order matters. JObject and JArray are checked before JValue, and all three
        /// are JTokens, so containers go through this class's own recursion while leaf tokens write
        /// themselves. The CLR branches match exact boxed types only: a boxed float or decimal
        /// falls through to the console message, and nothing is written to the generator for it.
        /// </summary>
        public static void writeJSONValueToGenerator(Object value, JsonWriter generator){
	        if (value == null){
                generator.WriteNull();
            } else if (value is JObject) {
            	writeJSONObjectToGenerator((JObject)value, generator);
            } else if (value is JArray) {
                writeJSONArrayToGenerator((JArray)value, generator);
            } else if (value is JValue) {
                ((JValue)value).WriteTo(generator);
            } else if (value is String) {
                generator.WriteValue((String)value);
            } else if (value is Int32) {
                generator.WriteValue((Int32)value);
            } else if (value is Int16) {
                generator.WriteValue((Int16)value);
            } else if (value is Int64) {
                generator.WriteValue((Int64)value);
            } else if (value is Boolean) {
                generator.WriteValue((Boolean)value);
            } else if (value is Double) {
                generator.WriteValue((Double)value);
            } else if (value is InfoTable) {
                JSONUtilities.writeInfoTableToGenerator(generator,(InfoTable)value);
            } else {
            	System.Console.WriteLine("Unable to serialize JSONObject field - unsupported type : "+ value.GetType().ToString());
                
            }
        }

        /// <summary>
        /// Each property value is a JToken, so every child ends up in the JObject, JArray or JValue
        /// branch of writeJSONValueToGenerator.
        /// </summary>
        public static void writeJSONObjectToGenerator(JObject jsonObject, JsonWriter generator){
	        generator.WriteStartObject();
	        foreach (KeyValuePair<String, JToken> jsonProperty in jsonObject) {
                JSONUtilities.writeJSONFieldToGenerator(jsonProperty.Key,jsonProperty.Value,generator);
            }
	        generator.WriteEndObject();
        }

        /// <summary>
        /// Elements are written in index order, and each is sent back through
        /// writeJSONValueToGenerator, so nested arrays and objects recurse.
        /// </summary>
        public static void writeJSONArrayToGenerator(JArray jsonArray, JsonWriter generator){
	        generator.WriteStartArray();
	        for (int i = 0, numElements = jsonArray.Count; i < numElements;i++){
		        Object value = jsonArray[i];
                JSONUtilities.writeJSONValueToGenerator(value,generator);
	        }
	        generator.WriteEndArray();
        }

        /// <summary>
        /// Returns null instead of throwing if serialization fails.
        /// </summary>
        public static String writeJSONFormatted(JObject jsonObject){
	        try {
                return JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
	        } catch (Exception) {
		        return null;
	        }
        }

        /// <summary>
        /// The parameterless JToken.ToString in Newtonsoft.Json emits indented JSON. It returns
        /// null on failure.
        /// </summary>
        public static String writeJSON(JObject jsonObject){
	        try {
                return jsonObject.ToString();
	        } catch (Exception) {
		        return null;
	        }
        }

        public static String writeJSONArray(JArray jsonArray){
	        try {
		        return jsonArray.ToString();
	        } catch (Exception) {
		        return null;
	        }
        }

        /// <summary>
        /// Writes to the caller's writer without flushing or closing it.
        /// </summary>
        public static void writeJSON(JObject jsonObject, StreamWriter writer){
	       writer.Write(jsonObject.ToString());
        }

        public static void writeJSONFormatted(JObject jsonObject, StreamWriter writer){
            writer.Write(jsonObject.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Text is encoded as UTF-8. With Newtonsoft's default settings, closing the returned
        /// writer also closes the StreamWriter and the stream beneath it.
        /// </summary>
        public static JsonWriter createGenerator(Stream stream){
            return new JsonTextWriter(new System.IO.StreamWriter(stream, Encoding.UTF8));
        }

        #region InfoTable Related Methods
        /// <summary>
        /// Flushes and closes the writer after writing, so the caller's underlying stream is closed
        /// as well and cannot be written to afterwards.
        /// </summary>
        public static void writeInfoTableToWriter(JsonWriter writer, InfoTable it){
	        
	        // write out the contents
	        writeInfoTableToGenerator(writer,it);

	        // clean up after ourselves
	        writer.Flush();
	        writer.Close();
        }

        /// <summary>
        /// The generator must be flushed before the buffer is read, or buffered text is lost.
        /// ToArray still works after the MemoryStream has been closed by generator.Close, and the
        /// StreamReader decodes the UTF-8 bytes back into a string.
        /// </summary>
        public static String writeInfoTableToString(InfoTable it){
	        MemoryStream memoryOutput = new MemoryStream();
            JsonWriter generator = createGenerator(memoryOutput);
	        writeInfoTableToGenerator(generator,it);	
	        generator.Flush();
            generator.Close();

            using (StreamReader reader = new StreamReader(new MemoryStream(memoryOutput.ToArray())))
            {
                return reader.ReadToEnd();  
            }
        }

        /// <summary>
        /// Output has the shape
        /// {"dataShape":{"fieldDefinitions":{"&lt;field&gt;":{...}}},"rows":[{...},...]}. Field
        /// definitions are keyed by field name and also repeat that name inside their own entry.
        /// </summary>
        public static void writeInfoTableToGenerator(JsonWriter generator, InfoTable it){
        
	        generator.WriteStartObject();

	        // ################# WRITE THE DATA SHAPE #################

	        generator.WritePropertyName("dataShape");
	        generator.WriteStartObject();
	        generator.WritePropertyName("fieldDefinitions");
	        generator.WriteStartObject();
	        foreach (FieldDefinition fieldDef in it.getDataShape().getFields().Values) {

		        // add the definition
		        generator.WritePropertyName(fieldDef.getName());
		        generator.WriteStartObject();
		        generator.WritePropertyName("name");
		        generator.WriteValue(fieldDef.getName());
		        generator.WritePropertyName("description");
		        generator.WriteValue(fieldDef.getDescription());
		        generator.WritePropertyName("baseType");
		        generator.WriteValue(fieldDef.getBaseType().name());
		        generator.WritePropertyName("ordinal");
		        generator.WriteValue(fieldDef.getOrdinal());
		        		
                // Step through the properties and rewrite them to our generator.
                fieldDef.getAspects().writeToGenerator(generator);

		        generator.WriteEndObject();
                //	Close Each Property (name,description,etc)
	        }
	        generator.WriteEndObject();//	Close Field Definitions
	        generator.WriteEndObject();//	Close Data Shape

            // ################# WRITE THE ROWS #################
            generator.WritePropertyName("rows");
	        generator.WriteStartArray();

	        // Rows are read by index up to getRowCount, so the row list must hold at least that
	        // many entries.
	        int numRows = it.getRowCount();
	        int numColumns = it.getDataShape().getFields().Count;

	        // PERFORMANCE IMPROVEMENT: convert the hashmap of fields into an array so that we can access by index instead of looking up by name
	        var fieldNames = new string[numColumns];
	        int j=0;
	        // Filled in the same iteration order as the field definitions above, so each row's
	        // properties follow the data shape's order.
	        foreach(FieldDefinition fieldDef in it.getDataShape().getFields().Values){
		        fieldNames[j++] = fieldDef.getName();
	        }

	        ValueCollectionList rows = it.getRows();
	        // The inner loop resets j to zero, so reusing the variable from the name-array loop is
	        // harmless.
	        for (int i = 0;i<numRows;i++){ // EACH ROW 
		        ValueCollection row = rows[i];
		        generator.WriteStartObject();

		        for(j=0;j < numColumns;j++){

			        // PERFORMANCE IMPROVEMENT: instead of using the field definition iterator and looking up the name, we'll just
			        // use our array directly
			        String key = fieldNames[j];
			        IPrimitiveType val = row.getPrimitive(key);
                    // A field with no value in the row is left out instead of written as null.
                    // Example: with fields a and b and a row holding only a, the row is written as
                    // {"a": ...}.
                    if (val != null)
                    {
                        generator.WritePropertyName(key);
                        val.writeToGenerator(generator);
                    }
		        }
		        generator.WriteEndObject();
	        }
	        generator.WriteEndArray();

	        generator.WriteEndObject();
        }

        /// <summary>
        /// Uses the same buffer-and-decode path as writeInfoTableToString. The data shape is needed
        /// because it alone decides which keys are written.
        /// </summary>
        public static String writeValueCollectionToString(ValueCollection values,DataShapeDefinition dataShape){
	        MemoryStream memoryOutput = new MemoryStream();
            JsonWriter generator = createGenerator(memoryOutput);
	        writeValueCollectionToGenerator(generator,values,dataShape);
	        generator.Flush();
            generator.Close();

            using (StreamReader reader = new StreamReader(new MemoryStream(memoryOutput.ToArray())))
            {
                return reader.ReadToEnd();  
            }
        }

        public static void writeValueCollectionToGenerator(JsonWriter generator, ValueCollection values, DataShapeDefinition dataShape){
        
            generator.WriteStartObject();

            // Only fields named in the data shape are written, in the shape's order. Keys in the
            // collection that the shape lacks are ignored, and fields with null values are
            // skipped.
            foreach (FieldDefinition fieldDef in dataShape.getFields().Values)
            {
                IPrimitiveType val = values.getPrimitive(fieldDef.getName());
                if (val != null)
                {
                    generator.WritePropertyName(fieldDef.getName());
                    val.writeToGenerator(generator);
                }
            }

            generator.WriteEndObject();

        }

        public static ValueCollection readValueCollectionFromString(String jsonString, DataShapeDefinition dataShape)
        {
            // Unlike readJSON, this does not fall back: malformed text or a top-level array makes
            // JObject.Parse throw to the caller.
            JObject jsonResult = JObject.Parse(jsonString);
            return ValueCollection.fromJSONTypedWithoutDefaults(jsonResult, dataShape);
        }

        #endregion
    }
}
