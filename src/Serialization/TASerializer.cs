/*
 * Converts objects to and from XML text with XmlSerializer, using the object's runtime type when
 * writing and a type given by the caller when reading. The file methods only add file reading and
 * writing around the string methods.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Talvitra.Serialization
{
    public class TASerializer
    {
        public static string SerializeToXml(object objToXml, bool includeNameSpace = false)
        {
            StreamWriter SW = null;
            try
            {
                // Using objToXml.GetType() serializes the runtime type, so a null object throws
                // here.
                XmlSerializer xs = new XmlSerializer(objToXml.GetType());
                MemoryStream mStream = new MemoryStream();
                SW = new StreamWriter(mStream);
                if (!includeNameSpace)
                {
                    // An empty prefix-to-namespace pair stops XmlSerializer from adding its
                    // default xsi and xsd namespace declarations to the root element.
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");
                    xs.Serialize(SW, objToXml, ns);
                }
                else
                    xs.Serialize(SW, objToXml);
                SW.Flush();
                var xmlscript = mStream.ToArray();
                // The StreamWriter encodes as UTF-8 by default, so the bytes are decoded with
                // UTF-8 to get back the same text. Closing SW in finally also closes mStream.
                return Encoding.UTF8.GetString(xmlscript);
            }
            finally
            {
                if (SW != null)
                    SW.Close();
                SW = null;
            }
        }

        /// <summary>
        /// Returns an object of objectType, or a type derived from it. The caller must cast, and
        /// XML that does not match the type throws.
        /// </summary>
        public static object DeserializeFromXml(string serializedXmlString, Type objectType)
        {
            XmlSerializer x = new XmlSerializer(objectType);
            TextReader reader = new StringReader(serializedXmlString);
            return x.Deserialize(reader);
        }

        public static void SerializeToXmlFile(string fileName, object objToXml, bool includeNameSpace = false)
        {
            // The XML is built before the file is created, so a serialization failure leaves any
            // existing file untouched. File.Create then overwrites it.
            var xml = SerializeToXml(objToXml, includeNameSpace);

            FileStream f = File.Create(fileName);
            try
            {
                StreamWriter sw = new StreamWriter(f);
                sw.Write(xml);
                sw.Flush();
                f.Flush();
            }
            finally
            {
                f.Close();
            }
        }

        /// <summary>
        /// Reads the whole file as text before the stream is closed in finally, and deserializes
        /// only after that.
        /// </summary>
        public static object DeserializeFromXmlFile(string fileName, Type objectType)
        {
            FileStream f = File.OpenRead(fileName);
            string xml;
            try
            {
                StreamReader sr = new StreamReader(f);
                xml = sr.ReadToEnd();
            }
            finally
            {
                f.Close();
            }

            return DeserializeFromXml(xml, objectType);
        }
    }
}
