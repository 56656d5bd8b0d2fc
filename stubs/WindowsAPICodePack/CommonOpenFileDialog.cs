// Windows API Code Pack のスタンドイン。NuGet で提供されていないため、MainWindow のフォルダ選択で
// 使うメンバーだけを WinForms の FolderBrowserDialog で実装する。
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// ダイアログの結果
    /// </summary>
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// ファイル・フォルダを開くダイアログ（フォルダ選択のみ）
    /// </summary>
    public class CommonOpenFileDialog
    {
        /// <summary>フォルダを選択する</summary>
        public bool IsFolderPicker { get; set; }
        /// <summary>読み取り専用を確認する</summary>
        public bool EnsureReadOnly { get; set; }
        /// <summary>ファイルシステム以外の項目を許可する</summary>
        public bool AllowNonFileSystemItems { get; set; }
        /// <summary>選択されたフォルダ</summary>
        public string FileName { get; set; }

        /// <summary>
        /// ダイアログを表示する
        /// </summary>
        /// <returns>選択された場合は Ok、それ以外は Cancel</returns>
        public CommonFileDialogResult ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
