using System;
using System.Collections.Generic;

namespace ReportSystemDomain
{
    /// <summary>
    /// 読影レポート
    /// </summary>
    public class Report
    {
        /// <summary>レポートID</summary>
        public string ReportID { get; set; }
        /// <summary>改版番号</summary>
        public int Revision { get; set; }
        /// <summary>検査ID</summary>
        public string ExamID { get; set; }
        /// <summary>ステータス</summary>
        public string Status { get; set; }
        /// <summary>最終更新日時</summary>
        public DateTime? DrawDate { get; set; }
        /// <summary>所見</summary>
        public string Finding { get; set; }
        /// <summary>診断</summary>
        public string Diagnosis { get; set; }
        /// <summary>検査結果</summary>
        public ExamResult ExamResult { get; set; }
        /// <summary>添付ファイル</summary>
        public List<ReportAppendix> ReportAppendixes { get; set; } = new List<ReportAppendix>();
    }
}
