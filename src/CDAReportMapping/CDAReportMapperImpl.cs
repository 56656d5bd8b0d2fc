/*
 * Maps a report, with its exam result, order and patient, into an HL7 CDA R2 ClinicalDocument
 * object graph ready for serialization. ConvertCDA fills the header from fixed codes, report
 * fields and the three identifier properties. It then builds a structured body holding finding and
 * diagnosis sections, plus an image section when there are appendixes. Every identifier is an II
 * whose root is OID. OID, HospitalCode and PatientRoleProviderOrganizationID should therefore be
 * set before converting; otherwise those attributes are left out of the XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CDASchema;
using ReportSystemDomain;

namespace CDAReportMapping
{
    /// <summary>
    /// レポートをCDA（HL7 CDA R2）に変換するマッパー
    /// </summary>
    public class CDAReportMapperImpl : CDAReportMapper
    {
        /// <summary>
        /// Fourteen digits, year down to second, with no time-zone offset, so times are written as
        /// held in the DateTime.
        /// </summary>
        private const string TimeFormat = "yyyyMMddHHmmss";

        /// <summary>OID</summary>
        public string OID { get; set; }
        /// <summary>病院コード</summary>
        public string HospitalCode { get; set; }
        /// <summary>施設ID</summary>
        public string PatientRoleProviderOrganizationID { get; set; }

        #region 変換

        /// <summary>
        /// レポートをCDAに変換する
        /// </summary>
        /// <param name="report">レポート</param>
        /// <returns>CDA</returns>
        public POCD_MT000040ClinicalDocument ConvertCDA(Report report)
        {
            // ExamResult, its Order and the Order's Patient are dereferenced without null checks,
            // so all must be present.
            ExamResult exam = report.ExamResult;
            // The document time prefers the draw date and falls back to the exam date. If both are
            // null, value is null and the attribute is omitted.
            TS effectiveTime = new TS { value = FormatTime(report.DrawDate ?? exam.ExamedDateTime) };

            POCD_MT000040ClinicalDocument cda = new POCD_MT000040ClinicalDocument();
            // Fixed root and extension identify the CDA R2 ClinicalDocument structure.
            cda.typeId = new POCD_MT000040InfrastructureRoottypeId { root = "2.16.840.1.113883.1.3", extension = "POCD_HD000040" };
            cda.id = ToII(report.ReportID);
            // 18748-4 in LOINC (2.16.840.1.113883.6.1) is the document type code that displayName
            // describes.
            cda.code = new CE { code = "18748-4", codeSystem = "2.16.840.1.113883.6.1", displayName = "Diagnostic imaging study" };
            cda.title = new ST { Text = new[] { "画像診断報告書" } };
            cda.effectiveTime = effectiveTime;
            // N is "normal" in the HL7 Confidentiality code system.
            cda.confidentialityCode = new CE { code = "N", codeSystem = "2.16.840.1.113883.5.25" };
            cda.versionNumber = new INT { value = report.Revision.ToString() };

            // 患者
            cda.recordTarget = new[] { new POCD_MT000040RecordTarget { patientRole = new POCD_MT000040PatientRole
            {
                id = new[] { ToII(exam.Order.Patient.ID) },
                patient = new POCD_MT000040Patient { name = new[] { new PN { Text = new[] { exam.Order.Patient.Name } } } },
                providerOrganization = new POCD_MT000040Organization { id = new[] { ToII(this.PatientRoleProviderOrganizationID) } }
            } } };

            // 作成者と管理者
            cda.author = new[] { new POCD_MT000040Author
            {
                // This is the same TS instance as cda.effectiveTime, so changing one after
                // conversion changes both.
                time = effectiveTime,
                assignedAuthor = new POCD_MT000040AssignedAuthor { id = new[] { ToII(this.HospitalCode) } }
            } };
            // The custodian and the author both carry HospitalCode as their identifier.
            cda.custodian = new POCD_MT000040Custodian { assignedCustodian = new POCD_MT000040AssignedCustodian
            {
                representedCustodianOrganization = new POCD_MT000040CustodianOrganization { id = new[] { ToII(this.HospitalCode) } }
            } };

            // 検査
            cda.documentationOf = new[] { new POCD_MT000040DocumentationOf { serviceEvent = new POCD_MT000040ServiceEvent
            {
                id = new[] { ToII(exam.AccessionNumber) },
                code = new CE { code = exam.Modality, codeSystem = "1.2.840.10008.2.16.4" },
                effectiveTime = new IVL_TS { value = FormatTime(exam.ExamedDateTime) }
            } } };

            // 本文
            List<POCD_MT000040Section> sections = new List<POCD_MT000040Section>();
            // Finding and diagnosis sections are always added, even when their text is null. In
            // that case CreateSection keeps the title and drops the text element.
            sections.Add(CreateSection("所見", report.Finding));
            sections.Add(CreateSection("診断", report.Diagnosis));
            // A null or empty appendix list adds no image section, so the body has two or three
            // components.
            if (report.ReportAppendixes != null && report.ReportAppendixes.Count > 0)
            {
                POCD_MT000040Section images = CreateSection("添付画像", null);
                // Each appendix becomes one observationMedia entry that references its FileName
                // and is labelled image/jpeg whatever the file actually holds.
                images.entry = report.ReportAppendixes.Select(appendix => new POCD_MT000040Entry
                {
                    observationMedia = new POCD_MT000040ObservationMedia
                    {
                        value = new ED { mediaType = "image/jpeg", reference = new TEL { value = appendix.FileName } }
                    }
                }).ToArray();
                sections.Add(images);
            }
            // Each section gets its own Component3 in list order: finding, diagnosis, then images.
            cda.component = new POCD_MT000040Component2 { structuredBody = new POCD_MT000040StructuredBody
            {
                component = sections.Select(section => new POCD_MT000040Component3 { section = section }).ToArray()
            } };

            return cda;
        }

        #endregion

        #region 変換の部品

        /// <summary>
        /// OIDをrootとするIDを作成する
        /// </summary>
        private II ToII(string extension)
        {
            // OID is read at call time, so changing it between conversions affects only later
            // documents.
            return new II { root = this.OID, extension = extension };
        }

        /// <summary>
        /// 日時をCDAの形式にする
        /// </summary>
        private static string FormatTime(DateTime? dateTime)
        {
            // Null gives null, which the serializer omits as an attribute. A time of 09:05:07 ends
            // in "090507".
            return dateTime.HasValue ? dateTime.Value.ToString(TimeFormat) : null;
        }

        /// <summary>
        /// セクションを作成する
        /// </summary>
        private static POCD_MT000040Section CreateSection(string title, string text)
        {
            // The title is always written. A null text means no text element at all, rather than
            // an empty one.
            return new POCD_MT000040Section
            {
                title = new ST { Text = new[] { title } },
                text = text == null ? null : new StrucDocText { Text = new[] { text } }
            };
        }

        #endregion
    }
}
