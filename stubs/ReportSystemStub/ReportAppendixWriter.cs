// レポートシステムのスタンドイン。添付ファイルの保管場所の代わりに、reportAppendixConfig の
// appendixFolder が指すフォルダから添付ファイルをコピーする。
using System;
using System.Collections.Specialized;
using System.IO;
using ReportAppendixAccess;
using ReportSystemDomain;

namespace ReportSystemStub
{
    /// <summary>
    /// 添付ファイル出力（フォルダ）
    /// </summary>
    public class ReportAppendixWriter : IReportAppendixWriter
    {
        private string appendixFolder;

        public void Init(NameValueCollection conf)
        {
            this.appendixFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, conf["appendixFolder"]);
        }

        public bool WriterAppendixFile(ReportAppendix reportAppendix, string filePath)
        {
            string sourcePath = Path.Combine(this.appendixFolder, reportAppendix.FileName);
            if (!File.Exists(sourcePath))
            {
                return false;
            }
            File.Copy(sourcePath, filePath, true);
            return true;
        }

        public void Dispose()
        {
        }
    }
}
