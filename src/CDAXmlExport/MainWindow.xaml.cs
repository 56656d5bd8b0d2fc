/*
 * Drives a desktop window that searches report records through a data access class loaded by name
 * from configuration. It lists the hits with a check box per row and writes each checked report as
 * a CDA XML file, plus numbered JPEG appendixes, under a folder the user picks. Searching runs on
 * the UI thread and keeps the window repainting by pumping the dispatcher at Background priority.
 * Export runs in a ProgressForm background worker that calls WriteCDA once per checked row.
 * SearchResult fills m_checkResult, and the check-box handlers and export button read it, copying
 * checked rows into outputDataList for the worker. Date boxes are filtered while typing, validated
 * on Enter or focus loss by DateFormatConvert, and fall back to the last accepted value kept in
 * the old* fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.WindowsAPICodePack.Dialogs;

using CDAXmlExport.Properties;
using ReportSystemAccess;
using ReportAppendixAccess;
using ReportSystemDomain;
using log4net;

namespace CDAXmlExport
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Win32 call that applies a saved position, size and show state; it needs a window handle,
        /// which is why OnSourceInitialized calls it rather than the constructor.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);
        /// <summary>
        /// Win32 call that fills a WINDOWPLACEMENT with the restored bounds and the show state, so
        /// a maximized window still saves its normal size.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);


        /// <summary>
        /// Win32 show-command values; only these two are needed, to turn a saved minimized state
        /// into a normal one on restore.
        /// </summary>
        const int SW_SHOWNORMAL = 1;
        const int SW_SHOWMINIMIZED = 2;
        static string SearchingText = "検索中";
        /// <summary>
        /// Set by SearchBtn_Click to the length of SearchingText plus
        /// SearchingProgressStringMaxLength, that is 3 + 100 = 103.
        /// </summary>
        static int SearchingProgressStringLength = 0;
        static int SearchingProgressStringMaxLength = 100;

        /// <summary>
        /// Built with its columns on the first search and afterwards only emptied and refilled, so
        /// its column order stays fixed; outputDataList copies rows by position and must keep the
        /// same order. The "select" column holds each row's check box.
        /// </summary>
        private DataTable m_checkResult;                    //再利用の為、メンバー変数とする
        /// <summary>
        /// Folder chosen in the export dialog; WriteCDA builds per-date subfolders under it and the
        /// normal and error logs are created from it.
        /// </summary>
        private String rootFolder = "";
        /// <summary>
        /// The old* fields hold the last date accepted by validation for each box; Enter, focus
        /// loss and calendar selection write the box back from them, so invalid input reverts to
        /// the previous good value.
        /// </summary>
        private string oldExamDateFrom = "";                //入力前の検査日From
        private string oldExamDateTo = "";                  //入力前の検査日To
        private string oldLastUpdateDateFrom = "";          //入力前の最終更新日From
        private string oldLastUpdateDateTo = "";            //入力前の最終更新日To
        /// <summary>
        /// Checked rows copied out of m_checkResult when export starts; the worker iterates this
        /// table, not the bound one, so clicks in the list during an export do not change what is
        /// written.
        /// </summary>
        private DataTable outputDataList;
        /// <summary>
        /// Shared with the worker thread: WriteCDA increments its _errorCount and the worker polls
        /// its _waitFlg.
        /// </summary>
        private ProgressForm progressForm;
        /// <summary>
        /// True while OutputCDAFiles runs; OutputCDABtn_Click does nothing while it is set.
        /// </summary>
        private Boolean outputFlg;

        /// <summary>
        /// operationLogger lives for the whole session. normalLogger and errorLogger exist only
        /// during one export: they are created in ProgressForm_DoWork and set back to null when it
        /// ends, so WriteCDA may only run inside that span.
        /// </summary>
        private ILog operationLogger;                       //アプリケーションログ
        private ILog normalLogger;
        private ILog errorLogger;
        /// <summary>
        /// Per-export counters written by the worker: totalCount counts processed rows,
        /// successCount rows WriteCDA returned true for, errorCount the rest, so at the end of a
        /// full loop totalCount equals the other two added.
        /// </summary>
        private int totalCount;
        private int successCount;
        private int errorCount;

        #region 初期処理

        /// <summary>
        /// Builds the UI, creates the session logger and writes the configured hospital code, OID
        /// and facility ID; the two access-class sections are read and logged only when debug
        /// logging is on.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // アプリケーションログの作成、出力
            CDALogger.CDALoggerCreator creator = new CDALogger.CDALoggerCreator();
            this.operationLogger = creator.CreateOperationLogger();
            operationLogger.Info("#### CDA出力ツール起動 ####");
            operationLogger.InfoFormat("病院コード : {0}", ConfigurationManager.AppSettings["HospitalCode"]);
            operationLogger.InfoFormat("OID        : {0}", ConfigurationManager.AppSettings["OID"]);
            operationLogger.InfoFormat("施設ID     : {0}", ConfigurationManager.AppSettings["PatientRoleProviderOrganizationID"]);
            if (operationLogger.IsDebugEnabled)
            {
                operationLogger.DebugFormat("レポートデータベースアクセス : アセンブリ[{0}] タイプ[{1}]"
                                            , ((NameValueCollection)ConfigurationManager.GetSection("reportSystemAccessConfig"))["assembly"]
                                            , ((NameValueCollection)ConfigurationManager.GetSection("reportSystemAccessConfig"))["type"]);
                operationLogger.DebugFormat("添付ファイルアクセス : アセンブリ[{0}] タイプ[{1}]"
                                            , ((NameValueCollection)ConfigurationManager.GetSection("reportAppendixConfig"))["assembly"]
                                            , ((NameValueCollection)ConfigurationManager.GetSection("reportAppendixConfig"))["type"]);
            }
        }

        /// <summary>
        /// ウィンドウの状態を復元
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Restores the placement saved by OnClosing once the HWND exists; a failure here is
            // logged and shown but the window still opens.
            base.OnSourceInitialized(e);

            try
            {
                WINDOWPLACEMENT placement = Settings.Default.windowPlacement;
                // SetWindowPlacement needs length set to the structure's size, so it is filled in
                // here rather than taken from the saved setting.
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                // Flags are cleared so no saved option changes how the placement is applied.
                placement.flags = 0;
                // A window closed while minimized would otherwise reopen minimized; that state
                // becomes SW_SHOWNORMAL, and any other show state is kept.
                placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                SetWindowPlacement(hwnd, ref placement);
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

#endregion

        #region 終了処理

        /// <summary>
        /// Saves the current placement to user settings on the way out. base.OnClosing raises the
        /// Closing event first, so handlers such as the exit confirmation run before this; the exit
        /// log line and the save run whether or not e.Cancel was set.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            operationLogger.Info("#### CDA出力ツール終了 ####\n");

            try
            {
                // ウィンドウの状態を保存
                WINDOWPLACEMENT placement;
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                // The filled structure carries the restored bounds, so a maximized window keeps
                // its normal size for the next start.
                GetWindowPlacement(hwnd, out placement);
                Settings.Default.windowPlacement = placement;
                Settings.Default.Save();
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region イベント

        #region ウィンドウ

        /// <summary>
        /// Empties the result list before any binding exists, so the first search starts from an
        /// empty Items collection.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            listViewResult.Items.Clear();
        }

        /// <summary>
        /// Asks the user to confirm exit; answering No sets e.Cancel and the window stays open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // 終了しますか？の確認ダイアログ
                if (System.Windows.MessageBox.Show(
                    Properties.Resources.exitMessage
                    , Properties.Resources.appTitleShort
                    , System.Windows.MessageBoxButton.YesNo
                    , System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
                {
                    // 「いいえ」なら、キャンセル
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region メニュー

        //終了メニュー
        private void menuItemExit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Close goes through the Closing path, so the menu exit also gets the confirmation
                // and the placement save.
                Close();
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        private void menuItemWebSite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Opens the URL held in the resources with the shell's default handler.
                System.Diagnostics.Process.Start(Properties.Resources.jiraUrl);
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        private void menuItemVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shown modally with this window as owner, so it stays above the main window and
                // blocks it until closed.
                Window versionDialog = new VersionDialog();
                versionDialog.Owner = this;
                versionDialog.ShowDialog();
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion

        #region クリアボタン
        /// <summary>
        /// Empties every search box and the status text; the old* fields are reset too, because the
        /// next validation would otherwise put a previous date back into a cleared box.
        /// </summary>
        private void ClearBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // デフォルトを空に設定
                this.PatientID.Text = "";
                this.AccessionNo.Text = "";
                this.Status.Text = "";
                this.Modality.Text = "";

                this.ExamDateFrom.Text = "";
                this.ExamDateTo.Text = "";
                this.oldExamDateFrom = "";
                this.oldExamDateTo = "";

                this.LastUpdateDateFrom.Text = "";
                this.LastUpdateDateTo.Text = "";
                this.oldLastUpdateDateFrom = "";
                this.oldLastUpdateDateTo = "";
                this.textBlockStatus.Text = "";
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion

        #region 検索ボタン

        /// <summary>
        /// Builds a ReportSearchParameter from the non-empty boxes and asks for confirmation when
        /// none is filled. It then runs SearchResult with the window disabled and enables export
        /// only when rows were found.
        /// </summary>
        private void SearchBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ReportSearchParameter param = new ReportSearchParameter();

                // 入力値を取得
                var patientID = this.PatientID.Text;
                var accessionNo = this.AccessionNo.Text;
                var status = this.Status.Text;
                var modality = this.Modality.Text;
                
                var examDateFrom = this.ExamDateFrom.Text;
                var examDateTo = this.ExamDateTo.Text;
                var lastUpdateDateFrom = this.LastUpdateDateFrom.Text;
                var lastUpdateDateTo = this.LastUpdateDateTo.Text;

                // 試験結果を取得するパラメータ作成
                bool isCondition = false;
                // Each box sets its parameter only when it holds text, so blank boxes leave the
                // parameter's default and add no condition.
                if (patientID != null && patientID.Length > 0)
                {
                    isCondition = true;
                    param.PatientID = patientID;
                }
                if (accessionNo != null && accessionNo.Length > 0)
                {
                    isCondition = true;
                    param.AccessionNo = accessionNo;
                }
                if (status != null && status.Length > 0)
                {
                    isCondition = true;
                    param.Status = status;
                }
                if (modality != null && modality.Length > 0)
                {
                    isCondition = true;
                    param.Modality = modality;
                }
                if (examDateFrom != null && examDateFrom.Length > 0)
                {
                    isCondition = true;
                    // Date boxes hold text already normalised by DateFormatConvert, so
                    // DateTime.Parse normally sees yyyy/MM/dd; a parse failure still lands in the
                    // catch below.
                    param.ExamDateFrom = DateTime.Parse(examDateFrom);
                }
                if (examDateTo != null && examDateTo.Length > 0)
                {
                    isCondition = true;
                    param.ExamDateTo = DateTime.Parse(examDateTo);
                }
                if (lastUpdateDateFrom != null && lastUpdateDateFrom.Length > 0)
                {
                    isCondition = true;
                    param.LastUpdateDateFrom = DateTime.Parse(lastUpdateDateFrom);
                }
                if (lastUpdateDateTo != null && lastUpdateDateTo.Length > 0)
                {
                    isCondition = true;
                    param.LastUpdateDateTo = DateTime.Parse(lastUpdateDateTo);
                }
                // 条件が何も無い場合、
                if (!isCondition)
                {
                    // With no condition every report matches; the dialog's default button is
                    // Cancel (Button2), so pressing Enter does not start a full search.
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                        "条件が未入力のため、全件が対象です。よろしいですか。"
                        , Properties.Resources.appTitleShort
                        , System.Windows.Forms.MessageBoxButtons.OKCancel
                        , System.Windows.Forms.MessageBoxIcon.Warning
                        , System.Windows.Forms.MessageBoxDefaultButton.Button2);

                    if (result == System.Windows.Forms.DialogResult.Cancel)
                    {
                        // Cancelの場合は処理を終わる
                        return;
                    }
                }

                // 検索ボタンからEnabledは「false」
                this.IsEnabled = false;

                // 試験結果を取得して、チェックリスト表示
                this.textBlockStatus.Text = MainWindow.SearchingText;
                MainWindow.SearchingProgressStringLength = MainWindow.SearchingText.Length + MainWindow.SearchingProgressStringMaxLength;
                this.ResultCountLabel.Text = "検索中です";

                // 「検索中です」を表示
                Dispatcher.Invoke(new Action(delegate { }), System.Windows.Threading.DispatcherPriority.Background);

                // 検索開始
                SearchResult(param);

                // 検索結果の件数を表示
                this.textBlockStatus.Text = "検索完了しました。";
                // SearchResult catches its own errors, so this runs even after a failed search and
                // shows however many rows were loaded.
                this.ResultCountLabel.Text = string.Format("検索件数 {0} 件", this.m_checkResult.Rows.Count);

                // 検索ボタンからEnabledは「true」
                this.IsEnabled = true;

                // 検索結果があった場合「Enabled」は「true」
                if (this.m_checkResult != null && m_checkResult.Rows.Count > 0)
                {
                    this.OutputCDABtn.IsEnabled = true;         //CDA出力ボタン有効
                    this.AllCheck.IsChecked = true;             //全チェック
                }
                else
                {
                    this.OutputCDABtn.IsEnabled = false;                        //CDA出力ボタン無効
                    this.AllCheck.IsChecked = false;                            //全チェック外す
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion

        #region CDA出力ボタン

        /// <summary>
        /// Copies the checked rows out of m_checkResult, asks for an output folder and runs the
        /// export. Nothing happens when an export is already running, no search has run, no row is
        /// checked or the picker is cancelled.
        /// </summary>
        private void OutputCDABtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!outputFlg)
                {
                    if (this.m_checkResult != null)
                    {
                        // チェックリスト型の宣言
                        this.outputDataList = new DataTable();
                        // Columns mirror m_checkResult in the same order, because rows are copied
                        // by ItemArray position.
                        this.outputDataList.Columns.Add("select", typeof(System.Boolean));
                        this.outputDataList.Columns.Add("PatientID", typeof(System.String));
                        this.outputDataList.Columns.Add("PatientLName", typeof(System.String));
                        this.outputDataList.Columns.Add("ExamDate", typeof(System.String));
                        this.outputDataList.Columns.Add("ReportID", typeof(System.String));
                        this.outputDataList.Columns.Add("Revision", typeof(System.Int32));
                        this.outputDataList.Columns.Add("LastUpdateDate", typeof(System.String));
                        this.outputDataList.Columns.Add("AccessionNo", typeof(System.String));
                        this.outputDataList.Columns.Add("Status", typeof(System.String));
                        this.outputDataList.Columns.Add("Modality", typeof(System.String));

                        foreach (DataRow row in this.m_checkResult.Rows)
                        {
                            // チェックボックスがチェックあり
                            if (row["select"].Equals(true))
                            {
                                outputDataList.Rows.Add(row.ItemArray);
                            }
                        }

                        // 出力先を取得して、ファイルを出力
                        if (this.outputDataList.Rows.Count > 0)
                        {

                            CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                            // In folder mode, FileName returns the chosen folder path, which
                            // becomes rootFolder.
                            dlg.IsFolderPicker = true;
                            dlg.EnsureReadOnly = false;
                            dlg.AllowNonFileSystemItems = false;

                            CommonFileDialogResult result = dlg.ShowDialog();
                            if (result == CommonFileDialogResult.Ok)
                            {
                                rootFolder = dlg.FileName;
                                this.textBlockStatus.Text = "CDA出力中";

                                // 「CDA出力中」を表示
                                Dispatcher.Invoke(new Action(delegate { }), System.Windows.Threading.DispatcherPriority.Background);

                                // Blocks in a modal progress dialog until the worker finishes, is
                                // cancelled or aborts.
                                OutputCDAFiles();

                                this.textBlockStatus.Text = "";

                                // 「」を表示
                                Dispatcher.Invoke(new Action(delegate { }), System.Windows.Threading.DispatcherPriority.Background);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion

        #region 検査日From入力時

        /// <summary>
        /// Filters the box while typing (complete = false), keeping only a date-shaped fragment.
        /// Setting Text raises this event again, but the filtered text filters to itself, so the
        /// second pass changes nothing.
        /// </summary>
        private void ExamDateFrom_TextChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string convertDateStr = DateFormatConvert(ExamDateFrom.Text, "yyyy/MM/dd", false);
                ExamDateFrom.Text = convertDateStr;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region 検査日FromEnter押下
        /// <summary>
        /// On Enter the text is validated as a full date: a valid result becomes the remembered
        /// value, an invalid one is dropped, and the box shows the remembered value. An empty box
        /// yields an empty string, which clears the remembered value.
        /// </summary>
        private void ExamDateFrom_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    string convertDateStr = null;

                    // このコントロールからフォーカスを取るためここで変数に格納しておく
                    convertDateStr = DateFormatConvert(ExamDateFrom.Text, "yyyy/MM/dd", true);

                    if (convertDateStr != null)
                    {
                        oldExamDateFrom = convertDateStr;
                    }

                    ExamDateFrom.Text = oldExamDateFrom;
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion


        #region 検査日Fromフォーカスが外れたとき

        /// <summary>
        /// Same validation as on Enter, run when the user leaves the box, so a half-typed or
        /// impossible date is replaced by the last accepted value.
        /// </summary>
        private void ExamDateFrom_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string convertDateStr = null;

                // このコントロールからフォーカスを取るためここで変数に格納しておく
                convertDateStr = DateFormatConvert(ExamDateFrom.Text, "yyyy/MM/dd", true);

                if (convertDateStr != null)
                {
                    oldExamDateFrom = convertDateStr;
                }

                ExamDateFrom.Text = oldExamDateFrom;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region 検査日Fromカレンダー選択のとき
        /// <summary>
        /// Parses the sender's string form as a date; on success it is stored as yyyy/MM/dd and
        /// shown, otherwise the last accepted value is put back.
        /// </summary>
        private void ExamDateFrom_SelectedDateGhanged(object sender, RoutedEventArgs e)
        {
            try
            {
                string dateFormatString = sender.ToString();
                DateTime dt;
                if (DateTime.TryParse(dateFormatString, out dt))
                {
                    oldExamDateFrom = dt.ToString("yyyy/MM/dd");
                }
                ExamDateFrom.Text = oldExamDateFrom;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion


        #region 検査日To入力時

        /// <summary>
        /// Same typing filter as ExamDateFrom_TextChanged, applied to the upper exam date.
        /// </summary>
        private void ExamDateTo_TextChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string convertDateStr = DateFormatConvert(ExamDateTo.Text, "yyyy/MM/dd", false);
                ExamDateTo.Text = convertDateStr;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region 検査日ToEnter押下

        /// <summary>
        /// Enter validation for the upper exam date, the same as ExamDateFrom_KeyDown but backed by
        /// oldExamDateTo.
        /// </summary>
        private void ExamDateTo_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    string convertDateStr = null;

                    // このコントロールからフォーカスを取るためここで変数に格納しておく
                    convertDateStr = DateFormatConvert(ExamDateTo.Text, "yyyy/MM/dd", true);

                    if (convertDateStr != null)
                    {
                        oldExamDateTo = convertDateStr;
                    }

                    ExamDateTo.Text = oldExamDateTo;
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion


        #region 検査日Toフォーカスが外れたとき

        /// <summary>
        /// Focus-loss validation for the upper exam date, reverting to oldExamDateTo when the text
        /// is not a real date.
        /// </summary>
        private void ExamDateTo_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string convertDateStr = null;

                // このコントロールからフォーカスを取るためここで変数に格納しておく
                convertDateStr = DateFormatConvert(ExamDateTo.Text, "yyyy/MM/dd", true);

                if (convertDateStr != null)
                {
                    oldExamDateTo = convertDateStr;
                }

                ExamDateTo.Text = oldExamDateTo;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region 検査日Toカレンダー選択のとき
        /// <summary>
        /// Calendar pick for the upper exam date, stored in oldExamDateTo when the sender's text
        /// parses.
        /// </summary>
        private void ExamDateTo_SelectedDateGhanged(object sender, RoutedEventArgs e)
        {
            try
            {
                string dateFormatString = sender.ToString();
                DateTime dt;
                if (DateTime.TryParse(dateFormatString, out dt))
                {
                    oldExamDateTo = dt.ToString("yyyy/MM/dd");
                }
                ExamDateTo.Text = oldExamDateTo;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion


        #region 最終更新日From入力時

        /// <summary>
        /// Typing filter for the lower last-update date, the same as for the exam dates.
        /// </summary>
        private void LastUpdateDateFrom_TextChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                string convertDateStr = DateFormatConvert(LastUpdateDateFrom.Text, "yyyy/MM/dd", false);
                LastUpdateDateFrom.Text = convertDateStr;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region 最終更新日FromEnter押下

        /// <summary>
        /// Enter validation for the lower last-update date, backed by oldLastUpdateDateFrom.
        /// </summary>
        private void LastUpdateDateFrom_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    string convertDateStr = null;

                    // このコントロールからフォーカスを取るためここで変数に格納しておく
                    convertDateStr = DateFormatConvert(LastUpdateDateFrom.Text, "yyyy/MM/dd", true);

                    if (convertDateStr != null)
                    {
                        oldLastUpdateDateFrom = convertDateStr;
                    }

                    LastUpdateDateFrom.Text = oldLastUpdateDateFrom;
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion


        #region 最終更新日Fromフォーカスが外れたとき

        /// <summary>
        /// Focus-loss validation for the lower last-update date, reverting to oldLastUpdateDateFrom
        /// on invalid text.
        /// </summary>
        private void LastUpdateDateFrom_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string convertDateStr = null;

                // このコントロールからフォーカスを取るためここで変数に格納しておく
                convertDateStr = DateFormatConvert(LastUpdateDateFrom.Text, "yyyy/MM/dd", true);

                if (convertDateStr != null)
                {
                    oldLastUpdateDateFrom = convertDateStr;
                }

                LastUpdateDateFrom.Text = oldLastUpdateDateFrom;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region 最終更新日Fromカレンダー選択のとき
        /// <summary>
        /// Calendar pick for the lower last-update date, stored in oldLastUpdateDateFrom when the
        /// sender's text parses.
        /// </summary>
        private void LastUpdateDateFrom_SelectedDateGhanged(object sender, RoutedEventArgs e)
        {
            try
            {
                string dateFormatString = sender.ToString();
                DateTime dt;
                if (DateTime.TryParse(dateFormatString, out dt))
                {
                    oldLastUpdateDateFrom = dt.ToString("yyyy/MM/dd");
                }
                LastUpdateDateFrom.Text = oldLastUpdateDateFrom;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion


        #region 最終更新日To入力時

        /// <summary>
        /// Typing filter for the upper last-update date.
        /// </summary>
        private void LastUpdateDateTo_TextChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string convertDateStr = DateFormatConvert(LastUpdateDateTo.Text, "yyyy/MM/dd", false);
                LastUpdateDateTo.Text = convertDateStr;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region 最終更新日ToEnter押下

        /// <summary>
        /// Enter validation for the upper last-update date, backed by oldLastUpdateDateTo.
        /// </summary>
        private void LastUpdateDateTo_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    string convertDateStr = null;

                    // このコントロールからフォーカスを取るためここで変数に格納しておく
                    convertDateStr = DateFormatConvert(LastUpdateDateTo.Text, "yyyy/MM/dd", true);
                    if (convertDateStr != null)
                    {
                        oldLastUpdateDateTo = convertDateStr;
                    }
                    LastUpdateDateTo.Text = oldLastUpdateDateTo;
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion


        #region 最終更新日Toフォーカスが外れたとき

        /// <summary>
        /// Focus-loss validation for the upper last-update date, reverting to oldLastUpdateDateTo
        /// on invalid text.
        /// </summary>
        private void LastUpdateDateTo_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                string convertDateStr = null;

                // このコントロールからフォーカスを取るためここで変数に格納しておく
                convertDateStr = DateFormatConvert(LastUpdateDateTo.Text, "yyyy/MM/dd", true);
                if (convertDateStr != null)
                {
                    oldLastUpdateDateTo = convertDateStr;
                }
                LastUpdateDateTo.Text = oldLastUpdateDateTo;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion

        #region 最終更新日Toカレンダー選択のとき
        /// <summary>
        /// Calendar pick for the upper last-update date, stored in oldLastUpdateDateTo when the
        /// sender's text parses.
        /// </summary>
        private void LastUpdateDateTo_SelectedDateGhanged(object sender, RoutedEventArgs e)
        {
            try
            {
                string dateFormatString = sender.ToString();
                DateTime dt;
                if (DateTime.TryParse(dateFormatString, out dt))
                {
                    this.oldLastUpdateDateTo = dt.ToString("yyyy/MM/dd");
                }
                LastUpdateDateTo.Text = this.oldLastUpdateDateTo;
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion

        #region チェックリストチェック時
        /// <summary>
        /// Flips the select cell of the row at the list's SelectedIndex and keeps the export button
        /// enabled only while at least one row is checked.
        /// </summary>
        private void select_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectedIndex = listViewResult.SelectedIndex;

                // The row is found through SelectedIndex, so this relies on the clicked row being
                // the selected one.
                DataRowView row = (DataRowView)listViewResult.Items[selectedIndex];

                // The new value is the inverse of the stored cell, so the row flips whatever the
                // check box itself shows.
                bool selectValue = !(bool)row.Row["select"];

                row.Row["select"] = selectValue;

                // 1チェックボタン存在するので、
                // Trueの場合は、リストのボタンをEnabledに初期化
                if (selectValue)
                {
                    this.OutputCDABtn.IsEnabled = selectValue;
                }
                else
                {
                    // Falseの場合は、リストのチェック状態を確なため、
                    // 1チェックボタン存在するので、チェックありか判定を行う
                    // こちらは起きることは少ない
                    bool isSelect = false;
                    foreach (DataRowView item in this.listViewResult.Items)
                    {
                        // 「select」項目のチェックあり場合 
                        if ((bool)(item.Row["select"]))
                        {
                            isSelect = true;
                            break;
                        }
                    }
                    this.OutputCDABtn.IsEnabled = isSelect;
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }
        #endregion

        #region チェックリスト全チェック時

        /// <summary>
        /// Applies the All box to every listed row. The button is set inside the loop, so with an
        /// empty list its state is left as it was.
        /// </summary>
        private void AllCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool allCheck = this.AllCheck.IsChecked.Value;

                foreach (DataRowView item in this.listViewResult.Items)
                {
                    item.Row["select"] = allCheck;
                    this.OutputCDABtn.IsEnabled = allCheck;
                }
            }
            catch (Exception ex)
            {
                operationLogger.Error("エラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
        }

        #endregion
        #endregion

        #region 入力チェック

        /// <summary>
        /// 日付の形式変換
        /// </summary>
        /// <param name="date">形式を変えたい日付文字列</param>
        /// <param name="format">形式</param>
        /// <param name="complete">入力完了</param>
        /// <returns>形式変換後の文字列</returns>
        private string DateFormatConvert(string date, string format, bool complete)
        {
            // Two modes. complete = true validates a finished entry and returns yyyy/MM/dd or
            // null. complete = false (typing) returns the first date-shaped fragment or an empty
            // string, never null. An empty string with complete = true falls into the typing
            // branch and returns an empty string, which callers accept as a valid empty date.
            String convertedDate = null;
            // Four-digit year, then one- or two-digit month and day; in complete mode it must
            // cover the whole text.
            Regex complementYmd = new Regex(@"\d{4}/\d{1,2}/\d{1,2}");

            Regex numberdate = new Regex(@"\d{8}");    //８桁数値

            if (complete && date.Length > 0)
            {
                // Hyphens count as separators, so dashes and slashes are handled alike.
                date = date.Replace("-", "/");
                // Match length equal to text length means the text is exactly eight digits; they
                // are split 4/2/2, so ABCDEFGH becomes ABCD/EF/GH. Ten digits fail here and in the
                // next test, giving null.
                if (numberdate.Match(date).Length == date.Length)
                {
                    string strY = date.Substring(0, 4);
                    string strM = date.Substring(4, 2);
                    string strD = date.Substring(6, 2);
                    convertedDate = strY + "/" + strM + "/" + strD;
                }
                else if (complementYmd.Match(date).Length == date.Length)
                {
                    // Month and day are padded to two digits, so a one-digit month 5 becomes 05.
                    string[] ymd = date.Split('/');

                    string strY = ymd[0];
                    string strM = ymd[1].PadLeft(2, '0');
                    string strD = ymd[2].PadLeft(2, '0');
                    convertedDate = strY + "/" + strM + "/" + strD;
                }

                DateTime dt;
                // Round-trip check: the text must parse and format back to exactly the same
                // string, so an impossible month or day gives null. When neither pattern matched,
                // convertedDate is still null and TryParse fails.
                if (DateTime.TryParse(convertedDate, out dt))
                {
                    if (!dt.ToString("yyyy/MM/dd").Equals(convertedDate))
                    {
                        convertedDate = null;
                    }
                }
                else
                {
                    convertedDate = null;
                }
            }
            else
            {
                // Typing patterns, tried from the most complete to the least; the first that
                // matches anywhere wins and only its matched part is kept, so stray characters are
                // dropped.
                Regex regex3or4y2m = new Regex(@"\d{3,4}/\d{1,2}/");
                Regex regex3or4y2 = new Regex(@"\d{3,4}/\d{1,2}");
                Regex regex3or4y = new Regex(@"\d{3,4}/");
                // Fallback for bare digits: the first run of up to eight digits, so 12a is cut to
                // 12.
                Regex regexNumberDate = new Regex(@"\d{1,8}");    //数値

                // Hyphens become slashes before matching, so a dash typed after the year shows as
                // a slash.
                date = date.Replace("-", "/");
                if (date.Length == 0)
                    convertedDate = "";     //空文字
                else if (complementYmd.Match(date).Success) //全て
                    convertedDate = complementYmd.Match(date).ToString();
                else if (regex3or4y2m.Match(date).Success)  //3or4桁/2桁/
                    convertedDate = regex3or4y2m.Match(date).ToString();
                else if (regex3or4y2.Match(date).Success)   //3or4桁/2桁
                    convertedDate = regex3or4y2.Match(date).ToString();
                else if (regex3or4y.Match(date).Success)   //3or4桁/
                    convertedDate = regex3or4y.Match(date).ToString();
                else if (regexNumberDate.Match(date).Success)
                    convertedDate = regexNumberDate.Match(date).ToString();
                else
                    convertedDate = "";
            }
            return convertedDate;
        }

        #endregion

        #region 検索

        /// <summary>
        /// 検索処理
        /// </summary>
        /// <param name="param">検索条件</param>
        private void SearchResult(ReportSearchParameter param)
        {
            // Loads every report matching param into m_checkResult and binds it to the list. Runs
            // on the UI thread, pumping the dispatcher so progress text repaints. Errors are
            // logged and shown here and not rethrown, so the caller always continues; the data
            // access object is disposed in finally.
            this.operationLogger.Info("## 検索開始 ##");
            DateTime searchStart = DateTime.Now;                    //処理開始時間を記録

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            IReportDBAccess dbAccess = null;
            try
            {
                // 再検索の時、一度クリアするため、
                if (this.m_checkResult == null)
                {
                    listViewResult.Items.Clear();

                    // チェックリスト型の宣言
                    this.m_checkResult = new DataTable("result_table");
                    this.m_checkResult.Columns.Add("select", typeof(System.Boolean));
                    this.m_checkResult.Columns.Add("PatientID", typeof(System.String));
                    this.m_checkResult.Columns.Add("PatientLName", typeof(System.String));
                    this.m_checkResult.Columns.Add("ExamDate", typeof(System.String));
                    this.m_checkResult.Columns.Add("ReportID", typeof(System.String));
                    this.m_checkResult.Columns.Add("Revision", typeof(System.Int32));
                    this.m_checkResult.Columns.Add("LastUpdateDate", typeof(System.String));
                    this.m_checkResult.Columns.Add("AccessionNo", typeof(System.String));
                    this.m_checkResult.Columns.Add("Status", typeof(System.String));
                    this.m_checkResult.Columns.Add("Modality", typeof(System.String));
                }
                else
                {
                    // The list is unbound before the rows are cleared, so clearing and refilling
                    // do not reach it until it is rebound at the end; the Background pass lets it
                    // repaint empty first.
                    listViewResult.DataContext = null;

                    // 再検索の時、一度クリアする
                    Dispatcher.Invoke(new Action(delegate { }), System.Windows.Threading.DispatcherPriority.Background);

                    // チェックリスト型の作成
                    this.m_checkResult.Rows.Clear();
                }

                // The access class is named in configuration, so this code works with whatever
                // implementation is listed there.
                dbAccess = CreateReportSystemAccess();

                operationLogger.Info("対象件数の取得");
                // The count is fetched before the rows only to drive the progress display; the
                // loop does not depend on it matching the rows returned.
                int count = dbAccess.CountReports(param);
                operationLogger.InfoFormat("対象件数: {0} 件", count);

                this.textBlockStatus.Text = string.Format("{0}件", count);
                Dispatcher.Invoke(new Action(delegate { }), System.Windows.Threading.DispatcherPriority.Background);

                // Below 1000 rows the status refreshes on every row, otherwise on every ninth, so
                // 2000 rows give 222 refreshes instead of 2000; each refresh waits for a render
                // pass.
                bool printLog = false;
                if (count < 1000)
                {
                    printLog = true;
                }

                // 試験結果を取得して、チェックリスト表示
                operationLogger.Info("対象レポートの取得");
                // Enumerated completely inside the try, before dbAccess is disposed in finally.
                IEnumerable<SearchResultItem> resultItems = dbAccess.FindReports(param);

                int i = 0;
                foreach (SearchResultItem resultItem in resultItems)
                {
                    this.operationLogger.InfoFormat("レポートID: {0}, 改版番号: {1}", resultItem.ReportID, resultItem.Revision);

                    // チェックボックスとその他項目を行に設定
                    DataRow row = m_checkResult.NewRow();
                    // Every new row starts checked, which is why SearchBtn_Click ticks All after a
                    // non-empty search.
                    row["select"] = true;
                    row["PatientID"] = resultItem.PatientID;
                    if (resultItem.ExamDate.HasValue)
                    {
                        // Dates are stored as formatted text with seconds; the last-update column
                        // takes DrawDate.
                        row["ExamDate"] = resultItem.ExamDate.Value.ToString("yyyy/MM/dd HH:mm:ss");
                    }
                    else
                    {
                        row["ExamDate"] = null;
                    }
                    row["ReportID"] = resultItem.ReportID;
                    row["Revision"] = resultItem.Revision;
                    if (resultItem.DrawDate.HasValue)
                    {
                        row["LastUpdateDate"] = resultItem.DrawDate.Value.ToString("yyyy/MM/dd HH:mm:ss");
                    }
                    else
                    {
                        row["LastUpdateDate"] = null;
                    }
                    row["AccessionNo"] = resultItem.AccessionNo;
                    row["Status"] = resultItem.Status;
                    row["Modality"] = resultItem.Modality;
                    m_checkResult.Rows.Add(row);

                    i++;
                    if( printLog || (i % 9) == 0)
                    {
                        this.textBlockStatus.Text = string.Format("{0}/{1}件", i, count);
                        Dispatcher.Invoke(new Action(delegate { }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }

                // チェックボックスとその他項目を入ったリストをセット
                listViewResult.DataContext = m_checkResult;

            }
            catch (Exception ex)
            {
                operationLogger.Error("検索中にエラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
            finally
            {
                if (dbAccess != null)
                {
                    dbAccess.Dispose();
                }
            }

            // Runs after success or a caught failure, so the wait cursor is reset either way.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;


            DateTime searchEnd = DateTime.Now;                //処理終了時間を記録
            TimeSpan searchTime = searchEnd - searchStart;
            // Logs the rows loaded, which after an error are only those added before it.
            this.operationLogger.InfoFormat("検索件数: {0}件 (処理時間: {1:hh\\:mm\\:ss\\.FFF})", this.m_checkResult.Rows.Count, searchTime);
            this.operationLogger.Info("## 検索終了 ##");
        }
        #endregion

        #region CDA出力

        private void OutputCDAFiles()
        {
            // Runs the export in a modal ProgressForm whose worker calls ProgressForm_DoWork;
            // outputFlg is raised for the duration, and _maxCount tells the dialog how many rows
            // to expect.
            outputFlg = true;
            // プログレスバー
            using (progressForm = new ProgressForm(ProgressForm_DoWork, 100))
            {
                progressForm._maxCount = outputDataList.Rows.Count;
                var result = progressForm.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    // After Cancel, clearing _waitFlg lets a worker spinning on it move on.
                    progressForm._waitFlg = false;
                }
                else if (result == System.Windows.Forms.DialogResult.Abort)
                {
                    var error = progressForm.Error;
                }
                else if (result == System.Windows.Forms.DialogResult.OK)
                {
                    int workResult = (int)progressForm.Result;
                }
                progressForm.Dispose();
            }
            outputFlg = false;
        }

        /// <summary>
        /// Worker body, running off the UI thread. It creates its own data access, appendix writer,
        /// CDA mapper and writer, and opens the normal and error logs from rootFolder. It then
        /// calls WriteCDA for each row of outputDataList, reporting 1-based progress after each,
        /// pausing while progressForm._waitFlg is set and stopping at the next row once
        /// cancellation is requested.
        /// </summary>
        private void ProgressForm_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            operationLogger.Info("## CDA出力開始 ##");
            operationLogger.InfoFormat("CDA出力先フォルダ : {0}", this.rootFolder);

            System.ComponentModel.BackgroundWorker bgWorker
                = (System.ComponentModel.BackgroundWorker)sender;

            int cnt = (int)e.Argument;

            IReportDBAccess context = null;
            IReportAppendixWriter appendixWriter = null;
            try
            {
                context = this.CreateReportSystemAccess();
                appendixWriter = this.CreateAppendixWriter();

                // The mapper gets the same configured OID, hospital code and facility ID the
                // constructor logs.
                CDAReportMapping.CDAReportMapper mapper = new CDAReportMapping.CDAReportMapperImpl();
                mapper.OID = ConfigurationManager.AppSettings["OID"];
                mapper.HospitalCode = ConfigurationManager.AppSettings["HospitalCode"];
                mapper.PatientRoleProviderOrganizationID = ConfigurationManager.AppSettings["PatientRoleProviderOrganizationID"];
                CDASchema.CDAWriter cdaWriter = new CDASchema.CDAWriter();
                
                DateTime start = DateTime.Now;
                try
                {
                    // These logs exist for this export only and are nulled in the finally below;
                    // WriteCDA writes to both.
                    this.normalLogger = this.CreateNormalLogger(rootFolder);
                    this.normalLogger.InfoFormat("CDA出力開始");
                    this.errorLogger = this.CreateErrorLogger(rootFolder);
                    
                    this.totalCount = 0;
                    this.successCount = 0;
                    this.errorCount = 0;
                    // The dialog's error counter is reset here and raised by WriteCDA once per
                    // failed report.
                    this.progressForm._errorCount = 0;

                    int i = 1;

                    foreach (DataRow row in this.outputDataList.Rows)
                    {
                        // While the dialog holds _waitFlg, the worker polls every 100 ms and
                        // checks for cancellation only after the flag clears.
                        if (this.progressForm._waitFlg)
                        {
                            while (this.progressForm._waitFlg)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                        }

                        // Checked between rows, so the report being written finishes first.
                        // Returning passes through both finally blocks, so the summary is still
                        // logged and resources disposed, but e.Result is not set.
                        if (bgWorker.CancellationPending)
                        {
                            TimeSpan ts = DateTime.Now - start;
                            this.operationLogger.InfoFormat("CDA出力 処理件数[{0}] 出力件数[{1}] エラー件数[{2}] 処理時間[{3:dd\\.hh\\:mm\\:ss\\.FFF}]", this.totalCount, this.successCount, this.errorCount, ts);
                            this.operationLogger.Info("## CDA出力中止 ##");

                            e.Cancel = true;
                            return;
                        }

                        string reportID = row["ReportID"].ToString();
                        // Revision is stored as Int32 in the table, so the unboxing cast matches.
                        int revision = (int)row["Revision"];

                        if (this.WriteCDA(context, appendixWriter, mapper, cdaWriter, reportID, revision))
                        {
                            this.successCount++;
                        }
                        else
                        {
                            this.errorCount++;
                            // An empty error entry separates failed reports in the error log.
                            this.errorLogger.Error("");
                        }

                        //進捗状況を更新する
                        bgWorker.ReportProgress(i++);
                        this.totalCount++;
                    }

                    TimeSpan time = DateTime.Now - start;
                    this.operationLogger.InfoFormat("CDA出力 処理件数[{0}] 出力件数[{1}] エラー件数[{2}] 処理時間[{3:dd\\.hh\\:mm\\:ss\\.FFF}]", this.totalCount, this.successCount, this.errorCount, time);
                    this.operationLogger.Info("## CDA出力終了 ##");
                }
                finally
                {
                    // Writes the time span and counts to the normal log even after cancellation or
                    // an exception, then drops both per-export loggers.
                    DateTime end = DateTime.Now;
                    TimeSpan time = end - start;
                    this.normalLogger.InfoFormat("開始日時[{0:yyyy/MM/dd HH:mm:ss.FFF}] 終了日時[{1:yyyy/MM/dd HH:mm:ss.FFF}] 処理時間[{2:dd\\.hh\\:mm\\:ss\\.FFF}]", start, end, time);
                    this.normalLogger.InfoFormat("処理件数[{0}] 出力件数[{1}] エラー件数[{2}]", this.totalCount, this.successCount, this.errorCount);
                    this.normalLogger.InfoFormat("CDA出力終了");
                    this.normalLogger = null;
                    this.errorLogger = null;
                }

                // Tells the dialog all rows are done, then waits, as in the loop, while _waitFlg
                // stays set.
                this.progressForm.finishProgress();
                if (this.progressForm._waitFlg)
                {
                    while (this.progressForm._waitFlg)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside WriteCDA, such as failing to create the access classes, end the
                // whole export and are logged and shown.
                operationLogger.Error("CDA出力中にエラーが発生しました", ex);
                ShowExceptionMessage(ex);
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
                if (appendixWriter != null)
                {
                    appendixWriter.Dispose();
                }
            }
            // The result is the worker argument times 100; OutputCDAFiles reads it back as
            // progressForm.Result when the dialog returns OK.
            e.Result = cnt * 100;

        }

        /// <summary>
        /// CDAファイルを出力する
        /// </summary>
        /// <param name="context">レポートデータベースアクセス</param>
        /// <param name="appendixWriter">添付ファイル出力</param>
        /// <param name="mapper">マッパー</param>
        /// <param name="cdaWriter">CDAファイル出力</param>
        /// <param name="reportID">出力対象のレポートID</param>
        /// <param name="revision">出力対象の改版番号</param>
        /// <returns>処理結果成功は「True」</returns>
        private bool WriteCDA(ReportSystemAccess.IReportDBAccess context, ReportAppendixAccess.IReportAppendixWriter appendixWriter, CDAReportMapping.CDAReportMapper mapper, CDASchema.CDAWriter cdaWriter, string reportID, int revision)
        {
            // Loads one report revision, writes its appendixes and its CDA XML under
            // rootFolder/yyyyMMdd/ExamID, and returns whether all of it succeeded. Each failure
            // path logs and adds one to progressForm._errorCount. A report without an exam date
            // writes nothing, and exceptions never escape, so one bad report does not stop the
            // export.
            operationLogger.InfoFormat("# レポートID:{0} 改版番号:{1}", reportID, revision);
            bool result = true;

            
            try
            {
                this.normalLogger.InfoFormat("レポートID[{0}] 改版番号[{1}]", reportID, revision);

                //レポートIDからレポートと添付ファイルのリストを生成
                ReportSystemDomain.Report report = context.GetReport(reportID, revision);
                

                // The exam date names both the folder and the file, so without it the report
                // cannot be placed and counts as an error.
                if (!report.ExamResult.ExamedDateTime.HasValue)
                {
                    this.operationLogger.Warn("検査日なし");
                    this.normalLogger.Error("検査日なし");
                    this.errorLogger.ErrorFormat("レポートID[{0}] 改版番号[{1}]", reportID, revision);
                    this.errorLogger.Error("検査日がありません。");
                    this.progressForm._errorCount++;
                    return false;
                }
                if (report.ExamResult.AccessionNumber == null)
                {
                    // A missing accession number becomes empty so Trim below works; the file name
                    // then has an empty segment between two underscores.
                    report.ExamResult.AccessionNumber = "";
                }

                //CDAが格納されるフォルダがまだないときは作成
                string outputFolder = System.IO.Path.Combine(rootFolder, report.ExamResult.ExamedDateTime.Value.ToString("yyyyMMdd"), report.ExamID);
                // CreateDirectory also makes the date folder when it is missing.
                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }

                this.normalLogger.InfoFormat("出力先フォルダ : {0}", outputFolder);
                //ファイルに出力するドキュメント名を生成
                //<病院コード>_<患者ID>_<検査年月日YYYYMMDD>_<Accession Number>_<examID>_<revision number>

                string hospitalCode = ConfigurationManager.AppSettings["HospitalCode"];

                // Prefix shared by the XML and its appendixes, in the order given in the comment
                // above; the revision goes in unpadded, so revision 2 adds _2.
                string fileNamePrefix = hospitalCode
                        + "_" + report.ExamResult.Order.Patient.ID.Trim()
                        + "_" + report.ExamResult.ExamedDateTime.Value.ToString("yyyyMMdd")
                        + "_" + report.ExamResult.AccessionNumber.Trim()
                        + "_" + report.ExamID.Trim()
                        + "_" + report.Revision;
                string cdaFileName = fileNamePrefix + ".xml";
                string cdaFilePath = System.IO.Path.Combine(outputFolder, cdaFileName);

                this.normalLogger.InfoFormat("CDAファイル    : {0}", cdaFileName);
                //添付ファイルを書き出して、ドキュメント拡張情報の添付ファイル名に書き出した添付ファイル名を格納
                int appendixNo = 0;
                // isError makes the header line, the error count and the false result happen once
                // per report, however many appendixes fail.
                bool isError = false;
                foreach (ReportAppendix reportAppendix in report.ReportAppendixes)
                {
                    // The check comes before the increment, so appendixes are numbered 001 to 999
                    // and then 1000, after which the loop stops; D3 pads to three digits but does
                    // not cut a fourth.
                    if (appendixNo > 999)
                        break;

                    appendixNo++;

                    string appendixFileName = fileNamePrefix + "_" + appendixNo.ToString("D3") + ".jpg";
                    string appendixFilePath = System.IO.Path.Combine(outputFolder, appendixFileName);

                    this.normalLogger.InfoFormat("添付ファイル   : {0} ({1})", appendixFileName, reportAppendix.FileName);
                    this.operationLogger.InfoFormat("添付ファイル: {0}", appendixFileName);

                    this.operationLogger.Debug("添付ファイル出力開始");
                    // A failed appendix marks the report as failed, but the loop goes on and the
                    // CDA is still written.
                    if (!appendixWriter.WriterAppendixFile(reportAppendix, appendixFilePath))
                    {
                        if (!isError)
                        {
                            this.errorLogger.ErrorFormat("レポートID[{0}] 改版番号[{1}]", reportID, revision);
                            this.progressForm._errorCount++;
                            isError = true;
                            result = false;
                        }
                        this.normalLogger.ErrorFormat("添付ファイル {0} の出力に失敗しました。", appendixFileName, reportAppendix.FileName);
                        this.errorLogger.ErrorFormat("{0}番目の添付ファイル {1} の出力に失敗しました。({2})", reportAppendix.No, appendixFileName, reportAppendix.FileName);
                    }
                    this.operationLogger.Debug("添付ファイル出力終了");
                    // Each appendix's FileName is replaced by its output name, even when writing
                    // failed, so the CDA built below refers to the files written beside it.
                    reportAppendix.FileName = appendixFileName;
                }

                this.operationLogger.InfoFormat("CDA変換開始");

                //CDAに変換
                CDASchema.POCD_MT000040ClinicalDocument cda = mapper.ConvertCDA(report);

                this.operationLogger.InfoFormat("CDA変換終了");

                //CDAを書き出し
                this.operationLogger.InfoFormat("CDAファイル出力開始 {0}", cdaFilePath);

                // Written after the appendix loop; result is still false if any appendix failed,
                // even though the XML exists.
                cdaWriter.WriteCDA(cda, cdaFilePath);

                this.operationLogger.InfoFormat("CDAファイル出力終了");


                return result;
            }
            catch (System.Reflection.TargetInvocationException tex)
            {
                // Errors from reflection-invoked code arrive wrapped in TargetInvocationException;
                // GetBaseException logs the innermost cause instead.
                this.operationLogger.Error("エラーが発生しました", tex.GetBaseException());
                this.errorLogger.Error(string.Format("レポートID[{0}] 改版番号[{1}]", reportID, revision), tex.GetBaseException());
                this.normalLogger.Error(string.Format("レポートID[{0}] 改版番号[{1}]", reportID, revision), tex.GetBaseException());
                this.progressForm._errorCount++;
                return false;
            }
            catch (Exception ex)
            {
                this.operationLogger.Error("エラーが発生しました", ex);
                this.errorLogger.Error(string.Format("レポートID[{0}] 改版番号[{1}]", reportID, revision), ex);
                this.normalLogger.Error(string.Format("レポートID[{0}] 改版番号[{1}]", reportID, revision), ex);
                this.progressForm._errorCount++;
                return false;
            }
            finally
            {
                // A blank line in the normal log closes each report's block on every path.
                this.normalLogger.Info("");
            }
        }

        #endregion

        #region レポート取得

        //レポートデータベースアクセスを生成する
        private ReportSystemAccess.IReportDBAccess CreateReportSystemAccess()
        {
            // Reads assembly and type from the reportSystemAccessConfig section and builds the
            // data access class by reflection; each call returns a new instance that the caller
            // disposes.
            ReportSystemAccess.IReportDBAccess context = null;
            // アプリケーション構成ファイルから生成するクラスを取得
            NameValueCollection conf = (NameValueCollection)ConfigurationManager.GetSection("reportSystemAccessConfig");
            context = CreateInstance<ReportSystemAccess.IReportDBAccess>(conf["assembly"], conf["type"]);
            return context;
        }
        //添付ファイルアクセスを生成する
        private ReportAppendixAccess.IReportAppendixWriter CreateAppendixWriter()
        {
            ReportAppendixAccess.IReportAppendixWriter appendixWriter = null;
            // アプリケーション構成ファイルから生成するクラスを取得
            NameValueCollection conf = (NameValueCollection)ConfigurationManager.GetSection("reportAppendixConfig");
            appendixWriter = CreateInstance<ReportAppendixAccess.IReportAppendixWriter>(conf["assembly"], conf["type"]);
            // Init receives the whole configuration section, so the writer's own settings can sit
            // beside its assembly and type; it runs before any WriterAppendixFile call.
            appendixWriter.Init(conf);
            return appendixWriter;
        }

        /// <summary>
        /// インスタンスを生成する
        /// </summary>
        /// <typeparam name="T">生成するクラスの型</typeparam>
        /// <param name="assemblyName">アセンブリ名</param>
        /// <param name="typeName">型名</param>
        /// <returns>引数で指定した型のインスタンス</returns>
        private T CreateInstance<T>(string assemblyName, string typeName)
            where T : class
        {
            // Assemblies are looked up beside the executable, as the configured name plus .dll.
            string directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string file = Path.Combine(directory, assemblyName + ".dll");
            var asm = System.Reflection.Assembly.LoadFrom(file);
            // Assembly.CreateInstance needs the full type name and returns null when it is not
            // found; as T also gives null when the type does not implement T, so both cases reach
            // the caller as null.
            return asm.CreateInstance(typeName) as T;
        }

        #endregion

        #region メッセージ表示

        /// <summary>
        /// エラーメッセージを表示する
        /// </summary>
        /// <param name="ex">発生した例外</param>
        private void ShowExceptionMessage(Exception ex)
        {
            // ex.ToString adds the exception type, message and stack trace below the resource
            // error text.
            System.Windows.MessageBox.Show(
                Properties.Resources.errorMessage + "\r\n" + ex.ToString()
                , Properties.Resources.appTitleShort
                , System.Windows.MessageBoxButton.OK
                , System.Windows.MessageBoxImage.Error);
        }

        #endregion

        #region ログ
        /// <summary>
        /// 標準ログの生成
        /// </summary>
        /// <returns>標準ログ</returns>
        private ILog CreateNormalLogger(String rootFolder)
        {
            // Called once per export with the chosen folder, which is passed straight to the
            // creator.
            CDALogger.CDALoggerCreator creator = new CDALogger.CDALoggerCreator();
            return creator.CreateNormalLogger(rootFolder);
        }
        /// <summary>
        /// エラーログの生成
        /// </summary>
        /// <returns>エラーログ</returns>
        private ILog CreateErrorLogger(String rootFolder)
        {
            // Called once per export alongside CreateNormalLogger, with the same folder.
            CDALogger.CDALoggerCreator creator = new CDALogger.CDALoggerCreator();
            return creator.CreateErrorLogger(rootFolder);
        }
        #endregion
    }
}
