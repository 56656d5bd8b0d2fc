using System;
using System.Collections.Generic;
using ReportSystemDomain;

namespace ReportSystemAccess
{
    /// <summary>
    /// レポートデータベースアクセス
    /// </summary>
    public interface IReportDBAccess : IDisposable
    {
        /// <summary>
        /// 検索条件に合うレポートの件数を取得する
        /// </summary>
        /// <param name="param">検索条件</param>
        /// <returns>件数</returns>
        int CountReports(ReportSearchParameter param);

        /// <summary>
        /// 検索条件に合うレポートを検索する
        /// </summary>
        /// <param name="param">検索条件</param>
        /// <returns>検索結果</returns>
        IEnumerable<SearchResultItem> FindReports(ReportSearchParameter param);

        /// <summary>
        /// レポートを取得する
        /// </summary>
        /// <param name="reportID">レポートID</param>
        /// <param name="revision">改版番号</param>
        /// <returns>レポート</returns>
        Report GetReport(string reportID, int revision);
    }
}
