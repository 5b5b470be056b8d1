/*
 * Pairs a property name with a value-time-quality record and flattens the pair into a row of name,
 * value, time and quality.
 */
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using com.quararex.types.collections;

namespace com.quararex.types.properties
{
    public class PropertyValue
    {
        private VTQ _vtq;
        private string _name;

        public PropertyValue(string name, VTQ vtq)
        {
            this._name = name;
            this._vtq = vtq;
        }

        /// <summary>
        /// Needs a definition on the property to get the name. Stores the result of Clone rather
        /// than the live property.
        /// </summary>
        public PropertyValue(Property property)
        {
            this._name = property.getPropertyDefinition().getName();
            this._vtq = (VTQ) property.Clone();
        }

        public VTQ getVTQ()
        {
            return _vtq;
        }

        public string getName()
        {
            return _name;
        }

        public ValueCollection toValueCollection()
        {
            ValueCollection jsonVC = new ValueCollection();

            jsonVC.Add("name", new StringPrimitive(_name));
            // Wraps the raw value in a variant so a single row layout can carry values of any base
            // type.
            jsonVC.Add("value", new VariantPrimitive(getVTQ().getValue()));
            jsonVC.Add("time", new DatetimePrimitive(getVTQ().getTime()));
            // Stores the quality as its name string.
            jsonVC.Add("quality", new StringPrimitive(getVTQ().getQuality().name()));

            return jsonVC;
        }
    }
}
