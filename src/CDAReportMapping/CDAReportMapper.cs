using CDASchema;
using ReportSystemDomain;

namespace CDAReportMapping
{
    /// <summary>
    /// レポートをCDAに変換するマッパー
    /// </summary>
    public interface CDAReportMapper
    {
        /// <summary>OID</summary>
        string OID { get; set; }
        /// <summary>病院コード</summary>
        string HospitalCode { get; set; }
        /// <summary>施設ID</summary>
        string PatientRoleProviderOrganizationID { get; set; }

        /// <summary>
        /// レポートをCDAに変換する
        /// </summary>
        /// <param name="report">レポート</param>
        /// <returns>CDA</returns>
        POCD_MT000040ClinicalDocument ConvertCDA(Report report);
    }
}
