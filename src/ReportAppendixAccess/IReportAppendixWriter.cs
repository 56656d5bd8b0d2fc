using System;
using System.Collections.Specialized;
using ReportSystemDomain;

namespace ReportAppendixAccess
{
    /// <summary>
    /// レポートの添付ファイル出力
    /// </summary>
    public interface IReportAppendixWriter : IDisposable
    {
        /// <summary>
        /// 初期化する
        /// </summary>
        /// <param name="conf">アプリケーション構成ファイルの設定</param>
        void Init(NameValueCollection conf);

        /// <summary>
        /// 添付ファイルを出力する
        /// </summary>
        /// <param name="reportAppendix">添付ファイル</param>
        /// <param name="filePath">出力先のファイルパス</param>
        /// <returns>出力できた場合は「True」</returns>
        bool WriterAppendixFile(ReportAppendix reportAppendix, string filePath);
    }
}
