/*
 * Checks that a normal logger and an error logger made by CDALoggerCreator for the same folder
 * each write to their own file. The normal file matches CDAOutput_*.log and the error file matches
 * CDAError_*.log. A line goes to the file of the logger that wrote it, whatever its level.
 */
using System;
using System.IO;
using System.Linq;
using CDALogger;
using log4net;
using Xunit;

namespace CDAXmlExport.Tests
{
    /// <summary>
    /// CDA出力ごとの標準ログとエラーログ
    /// </summary>
    public class CDALoggerTests
    {
        [Fact]
        public void NormalAndErrorLoggers_WriteOnlyTheirOwnLinesToTheirOwnFiles()
        {
            // A new GUID in "N" format (32 hex digits, no hyphens) gives each run its own empty
            // folder, so the file patterns below can only match files from this run.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                CDALoggerCreator creator = new CDALoggerCreator();
                ILog normal = creator.CreateNormalLogger(folder);
                ILog error = creator.CreateErrorLogger(folder);

                normal.Info("CDA出力開始");
                error.Error("レポートID[R0003] 改版番号[1]", new InvalidOperationException("添付ファイルなし"));
                // An Error-level line sent through the normal logger must still land in the normal
                // file and stay out of the error file.
                normal.Error("検査日なし");

                // Single() fails the test unless exactly one file of each kind was created.
                string normalText = File.ReadAllText(Directory.GetFiles(folder, "CDAOutput_*.log").Single());
                string errorText = File.ReadAllText(Directory.GetFiles(folder, "CDAError_*.log").Single());
                Assert.Contains("INFO", normalText);
                Assert.Contains("CDA出力開始", normalText);
                Assert.Contains("検査日なし", normalText);
                Assert.DoesNotContain("R0003", normalText);
                Assert.Contains("レポートID[R0003] 改版番号[1]", errorText);
                // The exception is written with its full type name followed by its message, not
                // the message alone.
                Assert.Contains("System.InvalidOperationException: 添付ファイルなし", errorText);
                Assert.DoesNotContain("CDA出力開始", errorText);
                Assert.DoesNotContain("検査日なし", errorText);
            }
            finally
            {
                // Deletes the folder recursively, so the log files are removed even when an
                // assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
