namespace ReportSystemDomain
{
    /// <summary>
    /// レポートの添付ファイル
    /// </summary>
    public class ReportAppendix
    {
        /// <summary>添付番号</summary>
        public int No { get; set; }
        /// <summary>ファイル名</summary>
        public string FileName { get; set; }
    }
}
