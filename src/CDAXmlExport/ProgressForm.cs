/*
 * Runs a caller-supplied DoWork handler on a BackgroundWorker once the dialog is shown, then shows
 * its progress and turns its outcome into the dialog result. Progress reports carry the processed
 * count, and the label combines it with the public _maxCount and _errorCount fields. _waitFlg is
 * volatile because the UI thread sets it while another thread may read it. The form raises it
 * while the cancel prompt is open and after finishProgress. When the worker completes, its error,
 * cancellation or result is stored and DialogResult is set, which closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CDAXmlExport
{
    /// <summary>
    /// CDA出力の進捗ダイアログ
    /// </summary>
    public partial class ProgressForm : Form
    {
        public int _maxCount;                       //処理件数（プログレスバーの最大値）
        public volatile bool _waitFlg;              //Trueの間、次のレポートの前で待機する
        public int _errorCount;                     //エラー件数

        private readonly DoWorkEventHandler doWork;
        private readonly object argument;
        private int count;                          //処理済み件数
        private bool finished;                      //全件の処理が終わった

        /// <summary>処理中に発生した例外</summary>
        public Exception Error { get; private set; }
        /// <summary>処理結果</summary>
        public object Result { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="doWork">バックグラウンドで行う処理</param>
        /// <param name="argument">処理に渡す引数</param>
        public ProgressForm(DoWorkEventHandler doWork, object argument)
        {
            InitializeComponent();
            this.doWork = doWork;
            this.argument = argument;
        }

        #region 進捗

        /// <summary>
        /// 全件の処理が終わったことを表示し、閉じるまで待機させる（ワーカーのスレッドから呼ぶ）
        /// </summary>
        public void finishProgress()
        {
            // Invoke runs the update on the UI thread and blocks the calling worker until it is
            // done, so finished and _waitFlg are set before finishProgress returns.
            Invoke(new Action(delegate
            {
                this.finished = true;
                this.labelProgress.Text = "CDA出力が完了しました。\r\n" + ProgressText();
                this.buttonCancel.Text = "閉じる";
                // With finished true, the next button click only clears this flag and never asks
                // about cancelling.
                this._waitFlg = true;
            }));
        }

        private string ProgressText()
        {
            return string.Format("{0} / {1} 件 (エラー {2} 件)", this.count, this._maxCount, this._errorCount);
        }

        #endregion

        #region イベント

        private void ProgressForm_Shown(object sender, EventArgs e)
        {
            // Maximum is taken here, so _maxCount must be assigned before the form is shown.
            this.progressBar.Maximum = this._maxCount;
            this.labelProgress.Text = ProgressText();
            this.backgroundWorker.DoWork += this.doWork;
            // The handler receives argument as e.Argument on a background thread.
            this.backgroundWorker.RunWorkerAsync(this.argument);
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage carries the processed count, not a percentage. It must stay
            // within 0 to _maxCount, or setting Value throws ArgumentOutOfRangeException.
            this.count = e.ProgressPercentage;
            this.progressBar.Value = this.count;
            this.labelProgress.Text = ProgressText();
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Error is checked first, so a worker that throws is reported as Abort even if a
            // cancel was requested.
            if (e.Error != null)
            {
                this.Error = e.Error;
                this.DialogResult = DialogResult.Abort;
            }
            else if (e.Cancelled)
            {
                this.DialogResult = DialogResult.Cancel;
            }
            else
            {
                this.Result = e.Result;
                this.DialogResult = DialogResult.OK;
            }
        }

        //中止・閉じるボタン
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // After completion the button only releases the wait; the form closes when
            // RunWorkerCompleted sets DialogResult.
            if (this.finished)
            {
                this._waitFlg = false;
                return;
            }

            // _waitFlg stays true while the confirmation box is open and is cleared whatever the
            // answer. CancelAsync only sets CancellationPending, which the DoWork handler must
            // check.
            this._waitFlg = true;
            if (MessageBox.Show(this, "CDA出力を中止しますか？", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                this.backgroundWorker.CancelAsync();
            }
            this._waitFlg = false;
        }

        //処理中はウィンドウを閉じずに、中止・閉じるボタンと同じ処理を行う
        private void ProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the worker runs, closing is refused and handled as a button click. IsBusy is
            // already false when RunWorkerCompleted sets DialogResult, so that close goes through.
            if (this.backgroundWorker.IsBusy)
            {
                e.Cancel = true;
                buttonCancel_Click(sender, e);
            }
        }

        #endregion
    }
}
