/*
 * An attribute holding one string, fixed at construction and read back through Value.
 */
using System;

namespace ElreTro
{
    public class StringValue : System.Attribute
    {
        private string _value;

        public StringValue(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value; }
        }
    }
}
