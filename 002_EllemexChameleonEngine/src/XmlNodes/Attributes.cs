/*
 * Holds the declared attributes of one XML element as strings, each with a declared type (string,
 * bool, CheckState or double) and a read-only flag. A node first declares its attributes.
 * ParseAttributes then reads them from a reader positioned on the element: it fills required
 * values, overrides optional defaults and rejects undeclared names. FinishReading drops the
 * reader, after which errors are plain ArgumentException without position. Typed Get methods
 * convert the stored string on each call. Set methods write regardless of the read-only flag;
 * Modify methods enforce it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
    class Attributes
    {
        /// <summary>
        /// Non-null only while parsing. Its presence decides whether errors become ParserException
        /// with line info or ArgumentException.
        /// </summary>
        private XmlReader reader;
        private String nodename;

        /// <summary>
        /// Required values stay null until ParseAttributes runs. Optional values hold their
        /// declared default, or null when there is none.
        /// </summary>
        private Dictionary<String, String> ObligatoryAttributes = new Dictionary<string, string>();
        private Dictionary<String, String> OptionalAttributes = new Dictionary<string, string>();
        /// <summary>
        /// These two tables hold every declared name of both kinds, so they also answer whether a
        /// name is declared at all.
        /// </summary>
        private Dictionary<String, Type> AttributeTypes = new Dictionary<string, Type>();
        private Dictionary<String, bool> ReadOnlyAttributes = new Dictionary<string, bool>();

        public Attributes(XmlReader reader)
        {
            this.reader = reader;
        }

        public void FinishReading()
        {
            reader = null;
        }

        /// <summary>
        /// The shorter overloads default to string type, no default value and read-only; the same
        /// defaults apply to the optional overloads.
        /// </summary>
        public void DeclareObligatoryAttribute(String attr)
        {
            DeclareObligatoryAttribute(attr, typeof(String), true);
        }

        public void DeclareObligatoryAttribute(String attr, bool readOnly)
        {
            DeclareObligatoryAttribute(attr, typeof(string), readOnly);
        }

        public void DeclareObligatoryAttribute(String attr, Type type)
        {
            DeclareObligatoryAttribute(attr, type, true);
        }

        public void DeclareObligatoryAttribute(String attr, Type type, bool readOnly)
        {
            // Declaring a name again overwrites its type and flag. A name declared both ways sits
            // in both value tables, and GetUntypedAttribute returns the required one.
            ObligatoryAttributes[attr] = null;
            AttributeTypes[attr] = type;
            ReadOnlyAttributes[attr] = readOnly;
        }

        public void DeclareOptionalAttribute(String attr)
        {
            DeclareOptionalAttribute(attr, typeof(String), null, true);
        }

        public void DeclareOptionalAttribute(String attr, bool readOnly)
        {
            DeclareOptionalAttribute(attr, typeof(string), null, readOnly);
        }

        public void DeclareOptionalAttribute(String attr, Type type)
        {
            DeclareOptionalAttribute(attr, type, null, true);
        }

        public void DeclareOptionalAttribute(String attr, Type type, bool readOnly)
        {
            DeclareOptionalAttribute(attr, type, null, readOnly);
        }

        public void DeclareOptionalAttribute(String attr, String value)
        {
            DeclareOptionalAttribute(attr, typeof(String), value, true);
        }

        public void DeclareOptionalAttribute(String attr, String value, bool readOnly)
        {
            DeclareOptionalAttribute(attr, typeof(string), value, readOnly);
        }

        public void DeclareOptionalAttribute(String attr, Type type, String value)
        {
            DeclareOptionalAttribute(attr, type, value, true);
        }

        public void DeclareOptionalAttribute(String attr, Type type, String value, bool readOnly)
        {
            // A null value means the attribute has no default. If the XML also omits it,
            // GetUntypedAttribute returns null.
            OptionalAttributes[attr] = value;

            AttributeTypes[attr] = type;
            ReadOnlyAttributes[attr] = readOnly;
        }

        public String GetUntypedAttribute(String attr)
        {
            if (ObligatoryAttributes.ContainsKey(attr))
            {
                return ObligatoryAttributes[attr];
            }
            if (OptionalAttributes.ContainsKey(attr))
            {
                return OptionalAttributes[attr];
            }
            ThrowNotDefinedException(attr);
            // Never reached, because ThrowNotDefinedException throws in every case.
            return "";
        }

        /// <summary>
        /// Checks the steps in order: the name is declared, the string parses as the declared type,
        /// and the attribute is not read-only. For a double attribute, "abc" fails at the second
        /// step with ArgumentException.
        /// </summary>
        public void ModifyUntypedAttribute(String attr, String value)
        {
            if (!AttributeTypes.ContainsKey(attr))
            {
                ThrowNotDefinedException(attr);
            }
            CheckValueType(value, attr, AttributeTypes[attr]);
            ModifyUntypedAttributeNoTypesafe(attr, value);
        }

        /// <summary>
        /// Skips the parse check. The typed Modify methods use it because they pass strings already
        /// formatted from a typed value.
        /// </summary>
        public void ModifyUntypedAttributeNoTypesafe(String attr, String value)
        {
            // ReadOnlyAttributes has an entry for every declared name, so a missing key means the
            // attribute is undeclared.
            if (!ReadOnlyAttributes.ContainsKey(attr))
            {
                ThrowNotDefinedException(attr);
                return;
            }
            if (ReadOnlyAttributes[attr])
            {
                ThrowNotModifiableException(attr);
                return;
            }
            SetUntypedAttribute(attr, value);
        }

        /// <summary>
        /// Ignores the read-only flag, so only the Modify methods enforce it.
        /// </summary>
        public void SetUntypedAttribute(String attr, String value)
        {
            if (ObligatoryAttributes.ContainsKey(attr))
            {
                ObligatoryAttributes[attr] = value;
                return;
            }
            if (OptionalAttributes.ContainsKey(attr))
            {
                OptionalAttributes[attr] = value;
                return;
            }
            ThrowNotDefinedException(attr);
        }

        /// <summary>
        /// Each typed accessor first requires the declared type to match, so GetStringAttribute on
        /// a boolean attribute such as "enabled" throws.
        /// </summary>
        public String GetStringAttribute(String attr)
        {
            CheckAttrType(attr, typeof(String));
            return GetUntypedAttribute(attr);
        }

        public void SetStringAttribute(String attr, String value)
        {
            CheckAttrType(attr, typeof(String));
            SetUntypedAttribute(attr, value);
        }

        public void ModifyStringAttribute(String attr, String value)
        {
            CheckAttrType(attr, typeof(String));
            ModifyUntypedAttributeNoTypesafe(attr, value);
        }

        public bool GetBoolAttribute(String attr)
        {
            CheckAttrType(attr, typeof(bool));
            bool res;
            if (!XmlBool.ToBool(GetUntypedAttribute(attr), out res))
            {
                ThrowAttributeParserException("Attribute `" + attr + "' is not a boolean");
            }
            return res;
        }

        public void SetBoolAttribute(String attr, bool value)
        {
            CheckAttrType(attr, typeof(bool));
            SetUntypedAttribute(attr, XmlBool.FromBool(value));
        }

        public void ModifyBoolAttribute(String attr, bool value)
        {
            CheckAttrType(attr, typeof(bool));
            ModifyUntypedAttributeNoTypesafe(attr, XmlBool.FromBool(value));
        }

        /// <summary>
        /// A CheckState attribute is read as Nullable&lt;bool&gt;, converted from the stored string
        /// by XmlCheckState.
        /// </summary>
        public Nullable<bool> GetCheckstateAttribute(String attr)
        {
            CheckAttrType(attr, typeof(CheckState));
            Nullable<bool> res;
            if (!XmlCheckState.ToCheckState(GetUntypedAttribute(attr), out res))
            {
                ThrowAttributeParserException("Attribute `" + attr + "' is not a check state");
            }
            return res;
        }

        public void SetCheckstateAttribute(String attr, Nullable<bool> value)
        {
            CheckAttrType(attr, typeof(CheckState));
            SetUntypedAttribute(attr, XmlCheckState.FromCheckState(value));
        }

        public void ModifyCheckstateAttribute(String attr, Nullable<bool> value)
        {
            CheckAttrType(attr, typeof(CheckState));
            ModifyUntypedAttributeNoTypesafe(attr, XmlCheckState.FromCheckState(value));
        }

        /// <summary>
        /// Parsed on every call. A null value (an optional attribute with no default) fails and
        /// throws "not a double".
        /// </summary>
        public double GetDoubleAttribute(String attr)
        {
            CheckAttrType(attr, typeof(double));
            double res;
            // NumberStyles.Any with the invariant culture accepts "," as a group separator, so
            // "1,5" reads as 15, not 1.5.
            if (!double.TryParse(GetUntypedAttribute(attr), NumberStyles.Any, CultureInfo.InvariantCulture, out res))
            {
                ThrowAttributeParserException("Attribute `" + attr + "' is not a double");
            }
            return res;
        }

        public void SetDoubleAttribute(String attr, double value)
        {
            CheckAttrType(attr, typeof(double));
            // Written with the invariant culture, so 0.5 is stored as "0.5" and reads back through
            // GetDoubleAttribute unchanged.
            SetUntypedAttribute(attr, value.ToString(CultureInfo.InvariantCulture));
        }

        public void ModifyDoubleAttribute(String attr, double value)
        {
            CheckAttrType(attr, typeof(double));
            ModifyUntypedAttributeNoTypesafe(attr, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The reader must be positioned on the element's start tag, since the element name and
        /// attributes are read from its current node.
        /// </summary>
        public void ParseAttributes()
        {
            nodename = reader.Name;
            // The keys are copied to an array first, because writing into the dictionary while
            // enumerating its live Keys collection would invalidate the enumerator.
            foreach (string key in ObligatoryAttributes.Keys.ToArray())
            {
                ObligatoryAttributes[key] = ReadObligatoryAttribute(key);
            }
            foreach (string key in OptionalAttributes.Keys.ToArray())
            {
                String value = ReadOptionalAttribute(key);
                // An absent optional attribute keeps its declared default instead of being
                // overwritten with null.
                if (value != null)
                {
                    OptionalAttributes[key] = value;
                }
            }
            CheckExtraAttributes();
        }

        private void CheckExtraAttributes()
        {
            // With no attributes the reader never leaves the element, so no MoveToElement is
            // needed.
            if (!reader.HasAttributes)
                return;
            while (reader.MoveToNextAttribute())
            {
                String attributeName = reader.Name;
                // Compares the qualified name, so a prefixed attribute must be declared with its
                // prefix. Namespace declarations and XML Schema instance attributes such as
                // xsi:schemaLocation are always allowed.
                if (!ObligatoryAttributes.ContainsKey(attributeName) && !OptionalAttributes.ContainsKey(attributeName) && !AllowSpecialAttribute())
                {
                    ThrowAttributeParserException("XML element `" + nodename + "' must not have attribute `" + attributeName + "'");
                }
            }
            // Returns the reader from the last attribute to the element node, so reading can
            // continue with the element's content.
            reader.MoveToElement();
        }

        private bool AllowSpecialAttribute()
        {
            if (reader.NamespaceURI == "http://www.w3.org/2000/xmlns/")
            {
                return true;
            }
            if (reader.NamespaceURI == "http://www.w3.org/2001/XMLSchema-instance")
            {
                return true;
            }
            return false;
        }

        private String ReadObligatoryAttribute(String attributeName)
        {
            // GetAttribute returns null only when the attribute is absent. An empty value such as
            // key="" counts as present.
            String res = reader.GetAttribute(attributeName);
            if (res == null)
            {
                ThrowAttributeParserException("XML element `" + nodename + "' must have attribute `" + attributeName + "'");
            }
            
            return res;
        }

        private String ReadOptionalAttribute(String attributeName)
        {
            return reader.GetAttribute(attributeName);
        }

        private void ThrowAttributeParserException(String s)
        {
            // After FinishReading there is no reader, and so no line info.
            if (reader == null)
                throw new ArgumentException(s);
            // While a reader exists, every attribute error carries the reader's current line and
            // position.
            IXmlLineInfo lineInfo = reader as IXmlLineInfo;
            throw new ParserException(String.Format("Attribute parsing failed at line {0}, char {1}: {2}", lineInfo.LineNumber, lineInfo.LinePosition, s));
        }

        private void CheckAttrType(String attr, Type type)
        {
            String name = GetTypename(type);

            // An undeclared name makes the dictionary indexer throw KeyNotFoundException here,
            // before any type message is built.
            if (AttributeTypes[attr] != type)
            {
                String msg = "Attribute `" + attr + "' is not a " + name;
                // Outside parsing, the attribute name becomes the ArgumentException parameter
                // name.
                if (reader == null)
                {
                    throw new ArgumentException(msg, attr);
                }

                ThrowAttributeParserException(msg);
            }
        }

        private string GetTypename(Type type)
        {
            if (type == typeof(String))
                return "string";
            if (type == typeof(bool))
                return "boolean";
            if (type == typeof(CheckState))
                return "check state";
            if (type == typeof(double))
                return "double";
            throw new ArgumentException("Internal error: unknown type (" + type.ToString() + ")");
        }

        private void CheckValueType(String value, String attr, Type type)
        {
            String typeString = GetTypename(type);

            bool valid = false;
            // A string attribute accepts any value. The other types accept only what their parser
            // accepts.
            if (type == typeof(String))
            {
                valid = true;
            }
            else if (type == typeof(bool))
            {
                bool b;
                valid = XmlBool.ToBool(value, out b);
            }
            else if (type == typeof(CheckState))
            {
                Nullable<bool> cs;
                valid = XmlCheckState.ToCheckState(value, out cs);
            }
            else if (type == typeof(double))
            {
                double d;
                valid = double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
            }
            if (!valid)
            {
                // Keeps the message bounded: a 300-character value shows its first 256 characters
                // followed by "...".
                if (value.Length > 256)
                {
                    value = value.Substring(0, 256) + "...";
                }
                throw new ArgumentException("Value `" + value + "' is not of type `" + typeString + "' required for attribute `" + attr + "'");
            }
        }

        private void ThrowNotDefinedException(String attr)
        {
            String msg = "Attribute `" + attr + "' is not defined for element type `" + nodename;
            if (reader == null)
            {
                throw new ArgumentException(msg, attr);
            }
            ThrowAttributeParserException(msg);
        }

        /// <summary>
        /// Always an ArgumentException, whether or not a reader is still attached.
        /// </summary>
        private void ThrowNotModifiableException(String attr)
        {
            throw new ArgumentException("Attribute `" + attr + "' is not modifiable for element type `" + nodename + "'", attr);
        }
    }
}
