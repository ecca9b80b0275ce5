/*
 * Shows the saved comment history in a grid, lets the user delete entries and pick one, then
 * writes the result back. Load reads comma-separated lines from CommentHistSave and splits each
 * into update date, direction value, size, color name and text. It turns the direction into an
 * icon and the color name into the text color. Deletions change only the grid; nothing is stored
 * until OK clears the stored history, saves the remaining rows, moves the selected row to the end
 * with a new timestamp, and exposes it in sSelectCommentHist. Cancel closes without touching the
 * stored history.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DigiRakuUI.Properties;
using DigiRakuCore;

namespace DigiRakuUI
{
    /// <summary>
    /// コメント履歴画面
    /// </summary>
    public partial class FormCommentHistory : Form
    {
        /// <summary>
        /// 選択したコメント履歴
        /// </summary>
        public string sSelectCommentHist;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormCommentHistory()
        {
            // 初期化
            InitializeComponent();

        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">EventArgs</param>
        private void FormCommentHistory_Load(object sender, EventArgs e)
        {
            // 履歴結果
            sSelectCommentHist = "";

            // 初期起動
            KeyPreview = true;
            // Subscribed in Load, so with KeyPreview on, Enter anywhere in the form reaches
            // Form1_KeyDown before the focused control.
            KeyDown += Form1_KeyDown;

            // リストデータ
            string[] sComment;
            // sheader is the first four fields, each followed by a comma. sBody is whatever is
            // left of the original line.
            string sheader, sBody;
            // Each entry is expected as "date,direction value,size,color name,text". Lines with
            // fewer than five comma-separated fields are skipped.
            List<string> clCommentList = CommentHistSave.getCommentHistList();

            // リスト表示
            for (int i = 0; i < clCommentList.Count; i++)
            {
                // データ分割
                sComment = clCommentList[i].Split(',');

                // 該当個所からの書き出し
                if (sComment.Count() >= 5)
                {
                    // ヘッダ部
                    sheader = String.Format("{0},{1},{2},{3},", sComment[0], sComment[1], sComment[2], sComment[3]);

                    // テキスト部
                    sBody = clCommentList[i].Replace(sheader, "");

                    // データ挿入
                    int iRow = dgCommentHistory.Rows.Add();
                    // The hidden updateDate and directionVal columns keep the raw values so
                    // btnOK_Click can write unselected rows back unchanged.
                    dgCommentHistory["updateDate", iRow].Value = sComment[0];
                    // The body is cut from the whole line rather than taken from sComment[4], so
                    // text containing commas (e.g. "T,1,12,Red,a,b" gives "a,b") stays intact.
                    dgCommentHistory["directionVal", iRow].Value = sComment[1];

                    // 向き
                    if (sComment[1] == ((Int32)ClassHandWritePenInfoIF.enumDirection.Tategaki).ToString())
                    {
                        // The direction field holds the enum's integer value as text, so it is
                        // compared against that number, not the enum name.
                        dgCommentHistory["direction", iRow].Value = Resources.tategaki;
                    }
                    else if (sComment[1] == ((Int32)ClassHandWritePenInfoIF.enumDirection.Yokogaki).ToString())
                    {
                        // A direction value matching neither enum member leaves the image cell
                        // unset.
                        dgCommentHistory["direction", iRow].Value = Resources.yokogaki;
                    }

                    // 文字サイズ
                    dgCommentHistory["size", iRow].Value = sComment[2];

                    // テキスト
                    dgCommentHistory["text", iRow].Value = sBody;
                    // The color field holds the enum member name (e.g. "Red"). The color is kept
                    // only as the cell's ForeColor, which btnOK_Click reads back.
                    if (sComment[3] == UcHandWritingToolBox.PenColorEnum.Red.ToString())
                    {
                        // Red and Blue map to the matching system colors. btnOK_Click compares
                        // against these exact Color values.
                        dgCommentHistory["text", iRow].Style.ForeColor = Color.Red;
                    }
                    else if (sComment[3] == UcHandWritingToolBox.PenColorEnum.Blue.ToString())
                    {
                        // Blue gets the same treatment as Red.
                        dgCommentHistory["text", iRow].Style.ForeColor = Color.Blue;
                    }
                    else
                    {
                        // Any other color name is shown in black and is saved back as Black on OK.
                        dgCommentHistory["text", iRow].Style.ForeColor = Color.Black;
                    }
                }
            }

            // 一番上のコメントを選択
            if (dgCommentHistory.Rows.Count > 0)
            {
                // Preselecting the first row lets OK or Enter pick an entry without a click.
                dgCommentHistory.Rows[0].Selected = true;
            }
        }

        /// <summary>
        /// コメント削除ボタンのクリックイベント
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">EventArgs</param>
        private void btnCommentDel_Click(object sender, System.EventArgs e)
        {
            // データが0件、または選択されていない場合
            if ((dgCommentHistory.Rows.Count == 0) || (dgCommentHistory.SelectedRows.Count == 0))
            {
                // 削除するコメントがありません。
                MessageBox.Show(this, "削除するコメントがありません。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Nothing is deleted and the form stays open.
                return;
            }

            // コメント削除
            foreach (DataGridViewRow dgvr in dgCommentHistory.SelectedRows)
            {
                // Removes the row only from the grid. The stored history changes only when OK
                // saves the remaining rows.
                dgCommentHistory.Rows.RemoveAt(dgvr.Index);

                // フォーカスを移動させないと画面に選択されていない行が表示されていることがあるため
                if (dgCommentHistory.Rows.Count > 0)
                {
                    // Reselecting the first row keeps a visible selection for a later delete or
                    // OK.
                    dgCommentHistory.Rows[0].Selected = true;
                }
            }

            // フォーカスを解除する。
            this.ActiveControl = null;
        }

        /// <summary>
        /// OKボタンのクリックイベント
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">EventArgs</param>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // Line text for an unselected row, in the same five-field layout that Load parses.
            string sRow;
            // Color name rebuilt from the text cell's ForeColor.
            string sColorStr;
            // Lines to save, in grid order, with the chosen comment added last.
            List<string> clFileList = new List<string>();

            // 全削除
            CommentHistSave.delCommentHist();

            // The stored history was cleared above, so every row still in the grid must be written
            // back here or it is lost.
            for (int i = 0; i < dgCommentHistory.Rows.Count; i++)
            {
                // 色判別：赤
                if (dgCommentHistory["text", i].Style.ForeColor == Color.Red)
                {
                    // Red text is saved under the Red enum name, matching how Load reads it.
                    sColorStr = UcHandWritingToolBox.PenColorEnum.Red.ToString();
                }
                // 青
                else if (dgCommentHistory["text", i].Style.ForeColor == Color.Blue)
                {
                    // Blue text is saved under the Blue enum name.
                    sColorStr = UcHandWritingToolBox.PenColorEnum.Blue.ToString();
                }
                // それ以外：黒
                else
                {
                    // Every other color is saved as Black.
                    sColorStr = UcHandWritingToolBox.PenColorEnum.Black.ToString();
                }

                // 選択されているか
                {
                    // 選択した場合
                    if (dgCommentHistory.SelectedRows.Count > 0 && i == dgCommentHistory.SelectedRows[0].Index)
                    {
                        // 現在の日時を取得して書き換え
                        sSelectCommentHist = String.Format("{0},{1},{2},{3},{4}", DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                                        dgCommentHistory["directionVal", i].Value,
                                        dgCommentHistory["size", i].Value,
                                        sColorStr,
                                        dgCommentHistory["text", i].Value);
                    }
                    // 選択していない場合
                    else
                    {
                        // 行データ
                        sRow = String.Format("{0},{1},{2},{3},{4}", dgCommentHistory["updateDate", i].Value,
                                                                    dgCommentHistory["directionVal", i].Value,
                                                                    dgCommentHistory["size", i].Value,
                                                                    sColorStr,
                                                                    dgCommentHistory["text", i].Value);

                        // ファイルリストに追加
                        clFileList.Add(sRow);
                    }
                }
            }

            // 選択した行を末尾に追加
            if (sSelectCommentHist != "")
            {
                // The chosen comment goes last with the current timestamp. It stays empty when no
                // row is selected, and then nothing is appended.
                clFileList.Add(sSelectCommentHist);
            }

            // ファイル保存
            CommentHistSave.saveCommentHistAll(clFileList);

            // 正常動作
            DialogResult = DialogResult.OK;
            // DialogResult is set before closing, so the caller's ShowDialog returns OK and can
            // read sSelectCommentHist.
            Close();
        }

        /// <summary>
        /// キャンセルボタンのクリックイベント
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">EventArgs</param>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // フォーカスを解除する。
            this.ActiveControl = null;

            // Closes without saving; grid deletions are discarded. The designer gives this button
            // DialogResult.Cancel.
            Close();
        }

        /// <summary>
        /// キー操作
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">KeyEventArgs</param>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // Enterキーのとき
            if (Keys.Return == e.KeyCode)
            {
                // OKボタンを押された扱い
                e.Handled = true;
                // Enter runs the same save-and-close path as the OK button.
                btnOK_Click(sender, e);
            }
            else
            {
                // Other keys pass on to the focused control.
                e.Handled = false;
            }
        }
    }
}
