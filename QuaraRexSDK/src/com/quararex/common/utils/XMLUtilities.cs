/*
 * Loads XmlDocument instances from strings, streams, readers and files, writes them out compact or
 * indented, and reads or replaces the text held by element, text, CDATA and attribute nodes. The
 * typed getters come in two families: the ...ByTagName ones search all descendants through
 * getElementByTagName, while the getChild... ones look only at direct children through
 * getChildElementByTagName. Both send the found element through getNodeValue, then convert it with
 * Double.Parse, Int64.Parse, StringUtilities.parseBoolean or DateUtilities.parseDateTime. When the
 * element is absent they return 0, false or DateTime(0), and the plain text getters return "" or
 * null. Each method that loads input first sets XmlResolver to null.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Text;

namespace com.quararex.common.utils
{
    public class XMLUtilities
    {
        public static XmlDocument createDocumentFromStream(Stream inStream)
        {
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
                // With no resolver, external DTDs and entities that the input refers to are not
                // fetched during Load; a load error is rethrown unchanged.
                doc.XmlResolver = null;
                doc.Load(inStream);
            }
            catch (Exception ex)
            {
                throw;
            }

            return doc;
        }

        public static XmlDocument createDocument()
        {
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
            }
            catch (Exception ex)
            {
            }

            return doc;
        }

        public static XmlDocument createDocument(String sContent)
        {
            XmlDocument doc = null;
            // Null or empty content yields null rather than an empty document; malformed text
            // throws XmlException from LoadXml.
            if (!String.IsNullOrEmpty(sContent))
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(sContent);
            }

            return doc;
        }

        public static XmlDocument getDocument(FileInfo fileInfo)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileInfo.FullName);
            return doc;
        }

        public static XmlDocument getDocument(Stream inStream)
        {
            XmlDocument doc = null;
            // A null stream yields null instead of an exception, unlike createDocumentFromStream.
            if (inStream != null)
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(inStream);
            }
            return doc;
        }

        public static XmlDocument getDocument(TextReader textReader)
        {
            XmlDocument doc = null;
            if (textReader != null)
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(textReader);
            }
            return doc;
        }

        public static void outputXMLDoc(XmlDocument doc, Stream outputStream)
        {
            XmlTextWriter xtw = new XmlTextWriter(outputStream, SharedConstants.DEFAULT_ENCODING_ENUM);
            doc.WriteContentTo(xtw);
            // The writer is flushed but not disposed, so the output stream stays open for the
            // caller.
            xtw.Flush();
        }

        public static void outputXMLDocFormatted(XmlDocument doc, Stream output)
        {
            // Disposing the XmlTextWriter here also closes the output stream, unlike the
            // unformatted overload.
            using (XmlTextWriter xtw = new XmlTextWriter(output, System.Text.Encoding.UTF8))
            {
                xtw.Formatting = Formatting.Indented;
                doc.Save(xtw);
            }
        }

        public static void outputXMLDoc(XmlDocument doc, XmlWriter output)
        {
            // Writes into the caller's writer without flushing or closing it.
            doc.WriteContentTo(output);
        }

        public static void outputXMLDoc(XmlDocument outdoc, String filepath)
        {
            // Creates or overwrites the file at filepath; the using block closes it after writing.
            using (XmlTextWriter xtw = new XmlTextWriter(filepath, SharedConstants.DEFAULT_ENCODING_ENUM))
            {
                outdoc.WriteContentTo(xtw);      
            }
        }

        public static void outputXMLDocFormatted(XmlDocument outdoc, String filepath)
        {
            using (XmlTextWriter xtw = new XmlTextWriter(filepath, System.Text.Encoding.UTF8))
            {
                xtw.Formatting = Formatting.Indented;
                outdoc.Save(xtw);    
            }
        }

        public static String outputXMLDoc(XmlDocument doc)
        {
            try
            {
                // OuterXml gives the whole document without added indentation; any exception
                // becomes an empty string.
                return doc.OuterXml;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        public static String outputXMLDocFormatted(XmlDocument doc)
        {
            String retVal;
            try
            {
                StringBuilder outputBuf = new StringBuilder();
                // Disposing the XmlTextWriter closes the StringWriter, but outputBuf keeps the
                // written text, so it is read after both using blocks end; any error returns an
                // empty string.
                using (StringWriter scOut = new StringWriter(outputBuf))
                {
                    using (XmlTextWriter xtw = new XmlTextWriter(scOut))
                    {
                        xtw.Formatting = Formatting.Indented;
                        doc.WriteTo(xtw);
                        
                    }
                }
                retVal = outputBuf.ToString();
            }
            catch (Exception ex)
            {
                retVal = "";
            }

            return retVal;
        }

        public static String outerXML(XmlNode sourceNode)
        {
            try 
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.CloseOutput = false;

                using (MemoryStream stream = new MemoryStream()) 
                {
                    using (XmlWriter writer = XmlWriter.Create(stream, settings)) 
                    {
                        // Only the node's children are written, not its own tags, so <a><b/>x</a>
                        // yields "<b />x"; Fragment conformance allows several top-level nodes and
                        // loose text, and the declaration is left out.
                        sourceNode.WriteContentTo(writer);
                        writer.Flush();
                        // After flushing, the stream is rewound so the reader starts from the
                        // first written byte; any error returns an empty string.
                        stream.Position = 0;

                        using (StreamReader sr = new StreamReader(stream)) 
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            } 
            catch (Exception e) 
            {
                return "";
            }

        }

        public static String getTextContent(XmlNode node)
        {
            StringBuilder buf = new StringBuilder();
            // Only direct Text children are joined; CDATA and text inside child elements are
            // skipped, so <a>x<b>y</b>z</a> gives "xz".
            for(XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
            {
                if(child.NodeType == XmlNodeType.Text)
                {
                    buf.Append(child.Value);
                }
            }
            return buf.ToString();
        }

        public static String getElementValueByTagName(XmlElement node, String element)
        {
            // getElementByTagName searches all descendants, so a matching grandchild inside an
            // earlier child wins over a later direct child; a missing element gives an empty
            // string.
            XmlElement elem = getElementByTagName(node, element);

            if (elem != null)
                return getNodeValue(elem);
            else
                return "";
        }

        public static double getDoubleElementValueByTagName(XmlElement node, String element)
        {
            XmlElement elem = getElementByTagName(node, element);

            // A present element with empty or non-numeric text throws FormatException; only a
            // missing element returns 0.
            if(elem != null)
                return Double.Parse(getNodeValue(elem));
            else
                return 0;
        }

        public static Int64 getLongElementValueByTagName(XmlElement node, String element)
        {
            XmlElement elem = getElementByTagName(node, element);

            if (elem != null)
                return Int64.Parse(getNodeValue(elem));
            else
                return 0;
        }

        public static Boolean getBooleanElementValueByTagName(XmlElement node, String element)
        {
            XmlElement elem = getElementByTagName(node, element);
            // An absent element counts as false; present text follows
            // StringUtilities.parseBoolean.
            return elem != null && StringUtilities.parseBoolean(getNodeValue(elem));        
        }

        public static DateTime getDateTimeElementValueByTagName(XmlElement node, String element)
        {
            XmlElement elem = getElementByTagName(node, element);

            // Both a missing element and unparsable text give new DateTime(0), the minimum
            // DateTime value.
            if (elem != null)
            {
                try
                {
                    return DateUtilities.parseDateTime(getNodeValue(elem));
                }
                catch (Exception ex)
                {
                    return new DateTime(0);
                }
            }
            else
                return new DateTime(0);
        }

        public static XmlElement getChildElementByTagName(XmlElement node, String element)
        {
            // Any exception during the scan, such as from a null node, is swallowed and null is
            // returned.
            try
            {
                for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
                {
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        // Only direct children are checked, matched by LocalName, so a namespace
                        // prefix is ignored but case must match; the first match wins.
                        if (child.LocalName.Equals(element))
                        {
                            return (XmlElement)child;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public static List<XmlElement> getChildElements(XmlElement node)
        {
            List<XmlElement> childElements = new List<XmlElement>();
            for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    // Keeps document order and leaves out text, comments and other non-element
                    // children.
                    childElements.Add((XmlElement)child);
                }
            }
            return childElements;
        }

        public static List<XmlElement> getChildElementsByTagName(XmlElement node, String element)
        {
            List<XmlElement> childElements = new List<XmlElement>();
            for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    // Every direct child with this LocalName is returned in document order; if
                    // none match, the list is empty.
                    if (child.LocalName.Equals(element))
                    {
                        childElements.Add((XmlElement)child);
                    }
                }
            }
            return childElements;
        }

        public static String getChildElementValueByTagNameWithNull(XmlElement node, String element)
        {
            XmlElement elem = getChildElementByTagName(node, element);

            // Returns null when the child is missing but an empty string when it exists with no
            // text, so callers can tell the two cases apart.
            if (elem != null)
                return getNodeValue(elem);
            else
                return null;
        }

        public static String getChildElementValueByTagName(XmlElement node, String element)
        {
            XmlElement elem = getChildElementByTagName(node, element);

            if (elem != null)
                return getNodeValue(elem);
            else
                return "";
        }

        public static double getChildDoubleElementValueByTagName(XmlElement node, String element)
        {
            XmlElement elem = getChildElementByTagName(node, element);

            if(elem != null)
                return Double.Parse(getNodeValue(elem));
            else
                return 0;
        }

        public static Int64 getChildIntegerElementValueByTagName(XmlElement node, String element)
        {
            XmlElement elem = getChildElementByTagName(node, element);

            // Parsed with Int64.Parse, so values beyond the int range are accepted; non-numeric
            // text throws.
            if(elem != null)
                return Int64.Parse(getNodeValue(elem));
            else
                return 0;
        }

        public static Boolean getChildBooleanElementValueByTagName(XmlElement node, String element)
        {
            XmlElement elem = getChildElementByTagName(node, element);
            return elem != null && StringUtilities.parseBoolean(getNodeValue(elem));
        }

        public static DateTime getChildDateTimeElementValueByTagName(XmlElement node, String element)
        {
             XmlElement elem = getChildElementByTagName(node, element);

            if (elem != null)
            {
                try
                {
                    return DateUtilities.parseDateTime(getNodeValue(elem));
                }
                catch (Exception ex)
                {
                    return new DateTime(0);
                }
            }
            else
                return new DateTime(0);
        }

        public static XmlElement getElementByTagName(XmlElement node, String element)
        {
            // GetElementsByTagName matches the qualified name, prefix included, among all
            // descendants in document order, excluding the node itself; the first match is
            // returned, or null if none match.
            XmlNodeList list = node.GetElementsByTagName(element);
            if (list.Count > 0)
            {
                return (XmlElement)list[0];
            }
            else
                return null;
        }

        public static String getNodeValue(XmlNode node)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                String retValue = null;
                for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
                {
                    // For an element, direct Text and CDATA children are joined in order, so
                    // <a>1<![CDATA[2]]><b>3</b></a> gives "12"; an element with neither kind of
                    // child gives an empty string, never null.
                    if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                    {
                        if (retValue == null)
                        {
                            retValue = child.Value;
                        }
                        else
                        {
                            retValue += child.Value;
                        }
                    }
                }
                if(retValue == null)
                    return "";
                else
                    return retValue;
            }
            else if (node.NodeType == XmlNodeType.Text)
            {
                return node.Value; 
            }
            else if (node.NodeType == XmlNodeType.Attribute)
            {
                return node.Value;
            }
            else if(node.NodeType == XmlNodeType.CDATA)
            {
                return node.Value;
            }

            // Any other node type, such as a comment, yields an empty string.
            return "";
        }

        public static void setNodeValue(XmlNode nodeTarget, String value)
        {
            if (nodeTarget.NodeType == XmlNodeType.Element)
            {
                // Matching children are gathered first because RemoveChild clears a removed node's
                // NextSibling, which would end the sibling walk early.
                List<XmlNode> children = new List<XmlNode>();
                XmlNode child;
                for (child = nodeTarget.FirstChild; child != null; child = child.NextSibling)
                {
                    if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                    {
                        children.Add(child);
                    }
                }

                int len, i;
                for (len = children.Count, i = 0; i < len; i++)
                {
                    nodeTarget.RemoveChild(children[i]);
                }

                // The new text node goes after any remaining child elements, so <a>x<b/>y</a>
                // becomes <a><b/>new</a> when the value is "new".
                XmlText node = nodeTarget.OwnerDocument.CreateTextNode(value);
                nodeTarget.AppendChild(node);
            }

            // Text, attribute and CDATA nodes have their Value replaced in place; other node types
            // are left unchanged.
            if (nodeTarget.NodeType == XmlNodeType.Text)
            {
                ((XmlText)nodeTarget).Value = value;
            }

            if (nodeTarget.NodeType == XmlNodeType.Attribute)
            {
                ((XmlAttribute)nodeTarget).Value = value;
            }

            if(nodeTarget.NodeType == XmlNodeType.CDATA)
            {
                ((XmlCDataSection)nodeTarget).Value = value;
            }
        }
    }
}
