// レポートシステムのスタンドイン。レポートデータベースの代わりに、reportSystemAccessConfig の
// dataFile が指す XML ファイル（List<Report> の XmlSerializer 形式）からレポートを読む。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ReportSystemAccess;
using ReportSystemDomain;

namespace ReportSystemStub
{
    /// <summary>
    /// レポートデータベースアクセス（XML ファイル）
    /// </summary>
    public class ReportDBAccess : IReportDBAccess
    {
        private readonly List<Report> reports;

        public ReportDBAccess()
        {
            NameValueCollection conf = (NameValueCollection)ConfigurationManager.GetSection("reportSystemAccessConfig");
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, conf["dataFile"]);
            using (Stream stream = File.OpenRead(dataFile))
            {
                this.reports = (List<Report>)new XmlSerializer(typeof(List<Report>)).Deserialize(stream);
            }
        }

        #region 検索

        public int CountReports(ReportSearchParameter param)
        {
            return Find(param).Count();
        }

        public IEnumerable<SearchResultItem> FindReports(ReportSearchParameter param)
        {
            return Find(param)
                .OrderBy(report => report.ExamResult.ExamedDateTime)
                .Select(report => new SearchResultItem
                {
                    PatientID = report.ExamResult.Order.Patient.ID,
                    ExamDate = report.ExamResult.ExamedDateTime,
                    ReportID = report.ReportID,
                    Revision = report.Revision,
                    DrawDate = report.DrawDate,
                    AccessionNo = report.ExamResult.AccessionNumber,
                    Status = report.Status,
                    Modality = report.ExamResult.Modality
                })
                .ToList();
        }

        public Report GetReport(string reportID, int revision)
        {
            Report found = this.reports.FirstOrDefault(report => report.ReportID == reportID && report.Revision == revision);
            if (found == null)
            {
                throw new ArgumentException(string.Format("レポートがありません。レポートID[{0}] 改版番号[{1}]", reportID, revision));
            }
            return found;
        }

        /// <summary>
        /// 検索条件のすべてに合うレポートを返す
        /// </summary>
        private IEnumerable<Report> Find(ReportSearchParameter param)
        {
            return this.reports.Where(report =>
                Matches(param.PatientID, report.ExamResult.Order.Patient.ID)
                && Matches(param.AccessionNo, report.ExamResult.AccessionNumber)
                && Matches(param.Status, report.Status)
                && Matches(param.Modality, report.ExamResult.Modality)
                && InRange(param.ExamDateFrom, param.ExamDateTo, report.ExamResult.ExamedDateTime)
                && InRange(param.LastUpdateDateFrom, param.LastUpdateDateTo, report.DrawDate));
        }

        /// <summary>
        /// 条件がないか、値が条件と等しい
        /// </summary>
        private static bool Matches(string condition, string value)
        {
            return condition == null || condition == value;
        }

        /// <summary>
        /// 条件がないか、日付が From から To（その日を含む）の間にある
        /// </summary>
        private static bool InRange(DateTime? from, DateTime? to, DateTime? value)
        {
            if (!from.HasValue && !to.HasValue)
            {
                return true;
            }
            return value.HasValue
                && (!from.HasValue || value.Value.Date >= from.Value.Date)
                && (!to.HasValue || value.Value.Date <= to.Value.Date);
        }

        #endregion

        public void Dispose()
        {
        }
    }
}
