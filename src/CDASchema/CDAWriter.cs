/*
 * Serializes a ClinicalDocument to an indented XML file, replacing any existing file, through one
 * XmlSerializer shared by all calls.
 */
using System.Xml;
using System.Xml.Serialization;

namespace CDASchema
{
    /// <summary>
    /// CDAファイル出力
    /// </summary>
    public class CDAWriter
    {
        /// <summary>
        /// Building an XmlSerializer for a type is costly, so it is built once and reused.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(POCD_MT000040ClinicalDocument));

        /// <summary>
        /// CDAをファイルに書き出す（既存のファイルは上書き）
        /// </summary>
        /// <param name="cda">CDA</param>
        /// <param name="filePath">出力先のファイルパス</param>
        public void WriteCDA(POCD_MT000040ClinicalDocument cda, string filePath)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the HL7 namespace makes it the default namespace.
            // Elements are then written unprefixed, and the serializer does not add xsi and xsd
            // declarations.
            ns.Add("", "urn:hl7-org:v3");
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            // The using block closes the file even if Serialize throws.
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                serializer.Serialize(writer, cda, ns);
            }
        }
    }
}
