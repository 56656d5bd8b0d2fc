namespace ReportSystemDomain
{
    /// <summary>
    /// オーダ
    /// </summary>
    public class Order
    {
        /// <summary>患者</summary>
        public Patient Patient { get; set; }
    }
}
