/*
 * Save methods serialize with XmlSerializer using the value's runtime type. Load methods need the
 * caller to pass the type and to cast the result. SaveObjectToFile builds the text through
 * SaveObjectToString before it creates the target folder and writes the file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// XML reading and writing of the business objects.
    /// </summary>
    public static class SerializationManager
    {
        public static object LoadObjectFromString(string text, Type type)
        {
            using (var reader = new StringReader(text))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        public static object LoadObjectFromFile(string fileName, Type type)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public static string SaveObjectToString(object value)
        {
            using (var writer = new Utf8StringWriter())
            {
                // A null value throws at GetType before anything is serialized.
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static void SaveObjectToFile(string fileName, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            File.WriteAllText(fileName, SaveObjectToString(value));
        }

        /// <summary>
        /// A plain StringWriter reports UTF-16, and XmlSerializer writes that into the XML
        /// declaration. Reporting UTF-8 makes the declaration match the UTF-8 text that
        /// File.WriteAllText writes.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
