/*
 * Runs CDAReportMapperImpl.ConvertCDA and then CDAWriter.WriteCDA on a fixed report, reloads the
 * written file as XML and checks where each report field ends up in the HL7 v3 ClinicalDocument.
 * Each lookup is qualified with the HL7 namespace, and each id is compared as its root and
 * extension joined by "|". The mapper's OID becomes the root of every id that is checked. A second
 * case checks the fallbacks when the report has no draw date and no appendixes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CDAReportMapping;
using CDASchema;
using ReportSystemDomain;
using Xunit;

namespace CDAXmlExport.Tests
{
    /// <summary>
    /// レポートをCDAに変換してファイルに書き出す（MainWindow.WriteCDA と同じ組み合わせ）
    /// </summary>
    public class CDAOutputTests
    {
        /// <summary>
        /// Every element the writer emits is in this namespace, so a lookup by an unqualified name
        /// would find nothing and return null.
        /// </summary>
        private static readonly XNamespace hl7 = "urn:hl7-org:v3";

        /// <summary>
        /// Only the draw date and the appendix file names vary between cases; appendix numbers are
        /// 1-based positions, so "a_002.jpg" gets No 2.
        /// </summary>
        private static Report CreateReport(DateTime? drawDate, params string[] appendixFileNames)
        {
            return new Report
            {
                ReportID = "R0001",
                Revision = 2,
                ExamID = "E0001",
                DrawDate = drawDate,
                Finding = "右上葉に結節を認めます。",
                Diagnosis = "肺結節。",
                ExamResult = new ExamResult
                {
                    ExamedDateTime = new DateTime(2026, 11, 2, 9, 30, 5),
                    AccessionNumber = "A0001",
                    Modality = "CT",
                    Order = new Order { Patient = new Patient { ID = "P0001", Name = "山田 太郎" } }
                },
                ReportAppendixes = appendixFileNames.Select((name, i) => new ReportAppendix { No = i + 1, FileName = name }).ToList()
            };
        }

        private static XElement MapAndWrite(Report report)
        {
            CDAReportMapper mapper = new CDAReportMapperImpl { OID = "1.2.392.1", HospitalCode = "H001", PatientRoleProviderOrganizationID = "ORG01" };
            // GetTempFileName creates an empty file, which WriteCDA then fills.
            string path = Path.GetTempFileName();
            try
            {
                new CDAWriter().WriteCDA(mapper.ConvertCDA(report), path);
                // The root is read inside the try, so the file can be deleted in finally even when
                // writing or loading throws.
                return XDocument.Load(path).Root;
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static string Id(XElement parent)
        {
            XElement id = parent.Element(hl7 + "id");
            return id.Attribute("root").Value + "|" + id.Attribute("extension").Value;
        }

        /// <summary>
        /// Keys sections by their title text; ToDictionary throws on a duplicate title, so two
        /// sections with the same title also fail the test.
        /// </summary>
        private static Dictionary<string, XElement> Sections(XElement doc)
        {
            return doc.Descendants(hl7 + "section").ToDictionary(s => s.Element(hl7 + "title").Value);
        }

        [Fact]
        public void ReportWithAppendixes_IsWrittenAsClinicalDocument()
        {
            XElement doc = MapAndWrite(CreateReport(new DateTime(2026, 11, 4, 10, 0, 0), "a_001.jpg", "a_002.jpg"));

            Assert.Equal(hl7 + "ClinicalDocument", doc.Name);
            Assert.Equal("1.2.392.1|R0001", Id(doc));
            // The timestamp uses yyyyMMddHHmmss digits, so a draw time of 10:00:00 ends the value
            // in "100000".
            Assert.Equal("20261104100000", doc.Element(hl7 + "effectiveTime").Attribute("value").Value);
            // Revision 2 of the report is written as versionNumber "2".
            Assert.Equal("2", doc.Element(hl7 + "versionNumber").Attribute("value").Value);
            XElement patientRole = doc.Element(hl7 + "recordTarget").Element(hl7 + "patientRole");
            Assert.Equal("1.2.392.1|P0001", Id(patientRole));
            Assert.Equal("山田 太郎", patientRole.Element(hl7 + "patient").Element(hl7 + "name").Value);
            Assert.Equal("1.2.392.1|ORG01", Id(patientRole.Element(hl7 + "providerOrganization")));
            XElement author = doc.Element(hl7 + "author");
            // The author time is taken from the same draw date as the document's effectiveTime.
            Assert.Equal("20261104100000", author.Element(hl7 + "time").Attribute("value").Value);
            Assert.Equal("1.2.392.1|H001", Id(author.Element(hl7 + "assignedAuthor")));
            // Single() also requires that exactly one custodian organization is written.
            Assert.Equal("1.2.392.1|H001", Id(doc.Descendants(hl7 + "representedCustodianOrganization").Single()));
            XElement serviceEvent = doc.Descendants(hl7 + "serviceEvent").Single();
            Assert.Equal("1.2.392.1|A0001", Id(serviceEvent));
            Assert.Equal("CT", serviceEvent.Element(hl7 + "code").Attribute("code").Value);
            // The exam time 09:30:05 ends the service event time in "093005"; this value comes
            // from the exam, not from the draw date.
            Assert.Equal("20261102093005", serviceEvent.Element(hl7 + "effectiveTime").Attribute("value").Value);

            Dictionary<string, XElement> sections = Sections(doc);
            Assert.Equal("右上葉に結節を認めます。", sections["所見"].Element(hl7 + "text").Value);
            Assert.Equal("肺結節。", sections["診断"].Element(hl7 + "text").Value);
            // The references must match the appendix file names, in the same order as the report's
            // appendixes.
            Assert.Equal(new[] { "a_001.jpg", "a_002.jpg" },
                sections["添付画像"].Descendants(hl7 + "reference").Select(r => r.Attribute("value").Value));
            Assert.All(sections["添付画像"].Descendants(hl7 + "value"), v => Assert.Equal("image/jpeg", v.Attribute("mediaType").Value));
        }

        [Fact]
        public void ReportWithoutDrawDateOrAppendixes_UsesExamDateAndHasNoImageSection()
        {
            XElement doc = MapAndWrite(CreateReport(null));

            // With no draw date, the document time falls back to the exam time, the same value the
            // first test expects on serviceEvent.
            Assert.Equal("20261102093005", doc.Element(hl7 + "effectiveTime").Attribute("value").Value);
            // No appendixes means no image section at all, not an empty one; only the findings and
            // diagnosis sections are present, in that order.
            Assert.Equal(new[] { "所見", "診断" }, Sections(doc).Keys);
        }
    }
}
