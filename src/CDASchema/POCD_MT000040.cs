/*
 * Declares the XmlSerializer-mapped classes for the CDA document tree. The ClinicalDocument root
 * holds header elements and a component that leads down through structuredBody, component and
 * section to entries. Every class sits in the urn:hl7-org:v3 namespace. The small data-type
 * classes at the end carry their values as XML attributes or as element text. Null properties are
 * left out of the output.
 */
using System.Xml.Serialization;

// HL7 CDA R2 スキーマ（urn:hl7-org:v3）のクラス。名前は xsd.exe がスキーマから生成するものに合わせ、
// CDA出力で使う要素と属性だけを持つ。
namespace CDASchema
{
    #region 文書

    /// <summary>
    /// 臨床文書（ClinicalDocument）
    /// </summary>
    [XmlType(Namespace = "urn:hl7-org:v3")]
    [XmlRoot("ClinicalDocument", Namespace = "urn:hl7-org:v3", IsNullable = false)]
    public class POCD_MT000040ClinicalDocument
    {
        /// <summary>
        /// Elements are written in property declaration order, which here follows the CDA header
        /// sequence. Insert any new property at its schema position.
        /// </summary>
        public POCD_MT000040InfrastructureRoottypeId typeId { get; set; }
        public II id { get; set; }
        public CE code { get; set; }
        public ST title { get; set; }
        public TS effectiveTime { get; set; }
        public CE confidentialityCode { get; set; }
        public INT versionNumber { get; set; }
        /// <summary>
        /// XmlElement on an array writes one recordTarget element per item with no wrapper. Without
        /// it, the items would sit inside a recordTarget container under type-named child elements.
        /// </summary>
        [XmlElement("recordTarget")]
        public POCD_MT000040RecordTarget[] recordTarget { get; set; }
        [XmlElement("author")]
        public POCD_MT000040Author[] author { get; set; }
        /// <summary>
        /// Single element, so exactly one custodian is written when set.
        /// </summary>
        public POCD_MT000040Custodian custodian { get; set; }
        [XmlElement("documentationOf")]
        public POCD_MT000040DocumentationOf[] documentationOf { get; set; }
        public POCD_MT000040Component2 component { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040RecordTarget
    {
        public POCD_MT000040PatientRole patientRole { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040PatientRole
    {
        /// <summary>
        /// Repeated id elements, one per II in the array.
        /// </summary>
        [XmlElement("id")]
        public II[] id { get; set; }
        public POCD_MT000040Patient patient { get; set; }
        public POCD_MT000040Organization providerOrganization { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040Patient
    {
        [XmlElement("name")]
        public PN[] name { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040Organization
    {
        [XmlElement("id")]
        public II[] id { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040Author
    {
        public TS time { get; set; }
        public POCD_MT000040AssignedAuthor assignedAuthor { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040AssignedAuthor
    {
        [XmlElement("id")]
        public II[] id { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040Custodian
    {
        public POCD_MT000040AssignedCustodian assignedCustodian { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040AssignedCustodian
    {
        public POCD_MT000040CustodianOrganization representedCustodianOrganization { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040CustodianOrganization
    {
        [XmlElement("id")]
        public II[] id { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040DocumentationOf
    {
        public POCD_MT000040ServiceEvent serviceEvent { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040ServiceEvent
    {
        [XmlElement("id")]
        public II[] id { get; set; }
        public CE code { get; set; }
        public IVL_TS effectiveTime { get; set; }
    }

    #endregion

    #region 本文

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040Component2
    {
        public POCD_MT000040StructuredBody structuredBody { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040StructuredBody
    {
        /// <summary>
        /// One component element per section wrapper, written in array order.
        /// </summary>
        [XmlElement("component")]
        public POCD_MT000040Component3[] component { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040Component3
    {
        public POCD_MT000040Section section { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040Section
    {
        public ST title { get; set; }
        public StrucDocText text { get; set; }
        /// <summary>
        /// One entry element per item; a null array writes no entry at all.
        /// </summary>
        [XmlElement("entry")]
        public POCD_MT000040Entry[] entry { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class StrucDocText
    {
        /// <summary>
        /// XmlText on a string array writes the items back to back with no separator, so ["a","b"]
        /// becomes "ab".
        /// </summary>
        [XmlText]
        public string[] Text { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040Entry
    {
        public POCD_MT000040ObservationMedia observationMedia { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040ObservationMedia
    {
        public ED value { get; set; }
    }

    #endregion

    #region データ型

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class II
    {
        /// <summary>
        /// root and extension become attributes; a null value leaves its attribute out.
        /// </summary>
        [XmlAttribute]
        public string root { get; set; }
        [XmlAttribute]
        public string extension { get; set; }
    }

    /// <summary>
    /// Adds no members, so typeId is written with the same root and extension attributes as II.
    /// </summary>
    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class POCD_MT000040InfrastructureRoottypeId : II
    {
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class CE
    {
        [XmlAttribute]
        public string code { get; set; }
        [XmlAttribute]
        public string codeSystem { get; set; }
        [XmlAttribute]
        public string displayName { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class TS
    {
        [XmlAttribute]
        public string value { get; set; }
    }

    /// <summary>
    /// Inherits only value, so the service event time is written as a single value attribute and
    /// never as low or high children.
    /// </summary>
    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class IVL_TS : TS
    {
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class INT
    {
        [XmlAttribute]
        public string value { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class ST
    {
        /// <summary>
        /// Text content of the title element, with items joined as in StrucDocText.
        /// </summary>
        [XmlText]
        public string[] Text { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class PN
    {
        /// <summary>
        /// The name is written as plain text with no given or family parts.
        /// </summary>
        [XmlText]
        public string[] Text { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class ED
    {
        /// <summary>
        /// mediaType is an attribute, while reference below is written as a child element.
        /// </summary>
        [XmlAttribute]
        public string mediaType { get; set; }
        public TEL reference { get; set; }
    }

    [XmlType(Namespace = "urn:hl7-org:v3")]
    public class TEL
    {
        /// <summary>
        /// Holds the appendix file name as written by the mapper.
        /// </summary>
        [XmlAttribute]
        public string value { get; set; }
    }

    #endregion
}
