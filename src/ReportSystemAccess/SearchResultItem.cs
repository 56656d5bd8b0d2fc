using System;

namespace ReportSystemAccess
{
    /// <summary>
    /// レポートの検索結果
    /// </summary>
    public class SearchResultItem
    {
        /// <summary>患者ID</summary>
        public string PatientID { get; set; }
        /// <summary>検査日</summary>
        public DateTime? ExamDate { get; set; }
        /// <summary>レポートID</summary>
        public string ReportID { get; set; }
        /// <summary>改版番号</summary>
        public int Revision { get; set; }
        /// <summary>最終更新日</summary>
        public DateTime? DrawDate { get; set; }
        /// <summary>Accession No</summary>
        public string AccessionNo { get; set; }
        /// <summary>ステータス</summary>
        public string Status { get; set; }
        /// <summary>モダリティ</summary>
        public string Modality { get; set; }
    }
}
