/*
 * Turns objects of one type into XML text and back through a single serializer shared by all
 * instances for that type. Serialize writes into a memory stream and decodes it as UTF-8;
 * Deserialize reads from a string.
 */
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Oblatix.CyveTor.Shared.Xml
{
    /// <summary>
    /// XML serialization of <typeparamref name="T"/> to and from strings.
    /// </summary>
    public class MemoryXmlSerializer<T>
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// Writes UTF-8 XML; omitDefaultNamespaces leaves out the xsi and xsd declarations.
        /// </summary>
        public string Serialize(T value, bool omitXmlDeclaration, bool indent, bool omitDefaultNamespaces)
        {
            var settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = omitXmlDeclaration,
                Indent = indent,
                Encoding = new UTF8Encoding(false)
            };

            using var stream = new MemoryStream();
            // The writer must be disposed before the stream is read, or buffered output could be
            // missing from the result.
            using (var writer = XmlWriter.Create(stream, settings))
            {
                Serializer.Serialize(writer, value, omitDefaultNamespaces ? new XmlSerializerNamespaces([XmlQualifiedName.Empty]) : null);
            }

            // No byte order mark is written, so the decoded text starts with the declaration or
            // the root element.
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public T Deserialize(string xml)
        {
            using var reader = new StringReader(xml);
            return (T)Serializer.Deserialize(reader)!;
        }
    }
}
