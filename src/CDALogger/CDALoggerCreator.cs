/*
 * Builds log4net loggers of two kinds: one shared application logger, set up from the application
 * configuration file on first use, and file loggers for normal and error CDA output. Each file
 * logger gets its own repository and its own timestamped file. The two file-logger methods differ
 * only in the prefix they pass to a shared helper. The helper names the file, activates a
 * FileAppender and binds it to a fresh repository.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;

namespace CDALogger
{
    /// <summary>
    /// ログの生成
    /// </summary>
    public class CDALoggerCreator
    {
        #region アプリケーションログ

        /// <summary>
        /// アプリケーションログを生成する（初回はアプリケーション構成ファイルの log4net セクションで設定）
        /// </summary>
        /// <returns>アプリケーションログ</returns>
        public ILog CreateOperationLogger()
        {
            Assembly assembly = typeof(CDALoggerCreator).Assembly;
            ILoggerRepository repository = LogManager.GetRepository(assembly);
            // Configured stays false until the repository is configured, so the XML configuration
            // is read only on the first call. Later calls reuse the same repository and the same
            // logger.
            if (!repository.Configured)
            {
                XmlConfigurator.Configure(repository);
            }
            return LogManager.GetLogger(assembly, "OperationLogger");
        }

        #endregion

        #region CDA出力ログ

        /// <summary>
        /// 標準ログ（CDAOutput_yyyyMMddHHmmss.log）を生成する
        /// </summary>
        /// <param name="rootFolder">出力先フォルダ</param>
        /// <returns>標準ログ</returns>
        public ILog CreateNormalLogger(string rootFolder)
        {
            return CreateFileLogger(rootFolder, "CDAOutput");
        }

        /// <summary>
        /// エラーログ（CDAError_yyyyMMddHHmmss.log）を生成する
        /// </summary>
        /// <param name="rootFolder">出力先フォルダ</param>
        /// <returns>エラーログ</returns>
        public ILog CreateErrorLogger(string rootFolder)
        {
            return CreateFileLogger(rootFolder, "CDAError");
        }

        /// <summary>
        /// 出力ごとに専用のリポジトリとファイルを持つログを生成する
        /// </summary>
        private static ILog CreateFileLogger(string rootFolder, string prefix)
        {
            // The name is the prefix plus 14 digits down to the second. Two calls with the same
            // prefix in the same second therefore name the same file, and AppendToFile makes both
            // write into it.
            string name = prefix + "_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            FileAppender appender = new FileAppender
            {
                File = Path.Combine(rootFolder, name + ".log"),
                AppendToFile = true,
                Encoding = Encoding.UTF8,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = new PatternLayout("%date [%level] %message%newline")
            };
            // ActivateOptions must run after all properties are set, because it is what opens the
            // file. MinimalLock opens and closes the file around each write instead of holding it.
            appender.ActivateOptions();

            // The GUID suffix keeps every repository name unique, because CreateRepository throws
            // if the name already exists. Without it, two loggers created in the same second would
            // collide.
            ILoggerRepository repository = LogManager.CreateRepository(name + "_" + Guid.NewGuid().ToString("N"));
            BasicConfigurator.Configure(repository, appender);
            // The logger is looked up inside the new repository, so its output goes only to this
            // appender and not to the application logger's configuration.
            return LogManager.GetLogger(repository.Name, name);
        }

        #endregion
    }
}
