using System;

namespace ReportSystemDomain
{
    /// <summary>
    /// 検査結果
    /// </summary>
    public class ExamResult
    {
        /// <summary>検査日時</summary>
        public DateTime? ExamedDateTime { get; set; }
        /// <summary>Accession Number</summary>
        public string AccessionNumber { get; set; }
        /// <summary>モダリティ</summary>
        public string Modality { get; set; }
        /// <summary>オーダ</summary>
        public Order Order { get; set; }
    }
}
