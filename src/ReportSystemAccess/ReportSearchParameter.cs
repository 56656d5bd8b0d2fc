using System;

namespace ReportSystemAccess
{
    /// <summary>
    /// レポートの検索条件
    /// </summary>
    public class ReportSearchParameter
    {
        /// <summary>患者ID</summary>
        public string PatientID { get; set; }
        /// <summary>Accession No</summary>
        public string AccessionNo { get; set; }
        /// <summary>ステータス</summary>
        public string Status { get; set; }
        /// <summary>モダリティ</summary>
        public string Modality { get; set; }
        /// <summary>検査日From</summary>
        public DateTime? ExamDateFrom { get; set; }
        /// <summary>検査日To</summary>
        public DateTime? ExamDateTo { get; set; }
        /// <summary>最終更新日From</summary>
        public DateTime? LastUpdateDateFrom { get; set; }
        /// <summary>最終更新日To</summary>
        public DateTime? LastUpdateDateTo { get; set; }
    }
}
