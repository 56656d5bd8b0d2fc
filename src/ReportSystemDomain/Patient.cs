namespace ReportSystemDomain
{
    /// <summary>
    /// 患者
    /// </summary>
    public class Patient
    {
        /// <summary>患者ID</summary>
        public string ID { get; set; }
        /// <summary>患者氏名</summary>
        public string Name { get; set; }
    }
}
