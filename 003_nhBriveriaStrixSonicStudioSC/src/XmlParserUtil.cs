/*
 * Reads an XML stream into a tree of XMLElementInfo: each element's local name, its attributes in
 * a Hashtable keyed by local name, and its child elements in document order, recursively.
 * Namespaces are dropped, so of two attributes sharing a local name only the last is kept; text
 * content is not read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UISonicStudioSC
{
    class XmlParserUtil
    {
        public struct XMLElementInfo
        {
            public string Key;
            public Hashtable Attributes;
            public List<XMLElementInfo> ElementList;
        }

        public static bool LoadXmlFile(Stream AStream, ref XMLElementInfo AElementInfo)
        {
            try
            {
                // AElementInfo is assigned only after the whole tree is read, so on false it keeps
                // what the caller passed.
                AElementInfo = ReadElement(XElement.Load(AStream));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static XMLElementInfo ReadElement(XElement AElement)
        {
            XMLElementInfo elementInfo = new XMLElementInfo();
            elementInfo.Key = AElement.Name.LocalName;
            elementInfo.Attributes = new Hashtable();
            foreach (XAttribute attribute in AElement.Attributes())
            {
                elementInfo.Attributes[attribute.Name.LocalName] = attribute.Value;
            }
            elementInfo.ElementList = AElement.Elements().Select(ReadElement).ToList();
            return elementInfo;
        }
    }
}
