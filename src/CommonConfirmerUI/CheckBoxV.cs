/*
 * Shows a check box whose caption is either beside the box or stacked one character per line in a
 * label under it, as chosen by Orientation. The caption and orientation are kept in fields, and
 * SetText copies them to the child controls. Before the Load event, changing Text or Orientation
 * only stores the value; the Load handler applies it once, and later changes apply at once.
 * GetWidth and GetHeight give the size the current layout takes, for callers that place the
 * control.
 */
namespace CommonConfirmerUI
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class CheckBoxV : UserControl
    {
        private IContainer components = null;
        private CheckBox checkBox1;
        private Label label1;

        /// <summary>
        /// Stays false until the Load handler has run SetText, so setters before Load only store
        /// their value.
        /// </summary>
        private bool IsLoaded;
        private string _text;
        private Orientation _orientation;
        public bool Checked
        {
            get
            {
                return checkBox1.Checked;
            }
            set
            {
                checkBox1.Checked = value;
            }
        }
        public CheckState CheckState
        {
            get
            {
                return checkBox1.CheckState;
            }
            set
            {
                checkBox1.CheckState = value;
            }
        }
        public override string Text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
                if (this.IsLoaded) this.SetText();
            }
        }

        /// <summary>
        /// 表示の向きを決定します。
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                if (this.IsLoaded) this.SetText();
            }
        }

        public CheckBoxV()
        {
            this.IsLoaded = false;
            this._text = string.Empty;
            this._orientation = Orientation.Horizontal;
            this.InitializeComponent();
        }

        /// <summary>
        /// SetText runs before IsLoaded is set, so values assigned before Load are shown exactly
        /// once here.
        /// </summary>
        private void CheckBoxV_Load(object sender, EventArgs e)
        {
            this.SetText();
            this.IsLoaded = true;
        }

        /// <summary>
        /// 向きに応じて、表示を設定します。
        /// </summary>
        private void SetText()
        {
            // In vertical mode the box keeps no caption and the label, placed under the box, shows
            // the stacked text.
            switch (this.Orientation)
            {
                case Orientation.Horizontal:
                    this.checkBox1.Text = this._text;
                    this.label1.Visible = false;
                    break;
                case Orientation.Vertical:
                    this.checkBox1.Text = "";
                    this.label1.Text = this.CreateVarticalText(this._text);
                    this.label1.Visible = true;
                    break;
                default:
                    // Reached only when an Orientation value outside the two named members is cast
                    // in.
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// テキストを縦向きに並べたときの状態を作る
        /// </summary>
        private string CreateVarticalText(string text)
        {
            int n;
            // Empty text fails TryParse and goes to the else branch, which returns an empty
            // string.
            if (text.Length <= 2 && int.TryParse(text, out n))
            {
                // 2文字以下の数字は横向きのままにする
                return text;
            }
            else
            {
                string verticalText = "";
                foreach (char c in text)
                {
                    // "AB" becomes "A\nB\n" here, and the trailing newline is cut below to give
                    // "A\nB".
                    verticalText += c + "\n";
                }
                if (verticalText.Length > 0)
                {
                    verticalText = verticalText.Substring(0, verticalText.Length - 1);
                }
                return verticalText;
            }
        }

        /// <summary>
        /// 横幅を返します。
        /// </summary>
        public int GetWidth()
        {
            switch (this.Orientation)
            {
                case Orientation.Horizontal:
                    return this.GetCheckBoxWidth(this.checkBox1);
                case Orientation.Vertical:
                    // The control auto-sizes with GrowAndShrink, so its own width already fits the
                    // box and the label.
                    return this.Width;
                default:
                    throw new System.ArgumentException();
            }
        }

        /// <summary>
        /// 縦の長さを返します。
        /// </summary>
        public int GetHeight()
        {
            switch (this.Orientation)
            {
                case Orientation.Horizontal:
                    return this.checkBox1.Height;
                case Orientation.Vertical:
                    // The label's top offset plus its line count times the font height, e.g. "ABC"
                    // at y 17 gives 17 + 3 × Font.Height.
                    return this.label1.Location.Y + this.GetLabelHeight(this.label1);
                default:
                    throw new System.ArgumentException();
            }
        }

        private int GetCheckBoxWidth(CheckBox chk)
        {
            // A separate CheckBox only supplies a Graphics for MeasureString; the result is the
            // passed box's width plus the measured caption width.
            CheckBox dummy = new CheckBox();
            using(Graphics g = dummy.CreateGraphics())
            {
                var w1 = chk.Width;
                var size = g.MeasureString(this._text, chk.Font);
                var w2 = (int)size.Width;
                return w1 + w2;
            }
        }

        private int GetLabelHeight(Label lbl)
        {
            // A text left unstacked, such as "12", or an empty text still splits into one line, so
            // the height is never zero lines.
            var count = this.CreateVarticalText(this._text).Split('\n').Length;
            return count * lbl.Font.Height;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The label starts at y 17, just under the 15×14 check box, and is centred at the top so
        /// stacked text lines up under the box.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox1 = new CheckBox();
            this.label1 = new Label();
            base.SuspendLayout();
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(0, 0);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(0xf, 0xe);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.UseVisualStyleBackColor = true;
            this.label1.Anchor = AnchorStyles.Top;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("MS UI Gothic", 9f, FontStyle.Regular, GraphicsUnit.Point, 0x80);
            this.label1.Location = new Point(0, 0x11);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0, 0xc);
            this.label1.TabIndex = 1;
            this.label1.TextAlign = ContentAlignment.TopCenter;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            base.Controls.Add(this.label1);
            base.Controls.Add(this.checkBox1);
            base.Name = "CheckBoxV";
            base.Size = new Size(0x12, 0x1d);
            base.Load += new EventHandler(this.CheckBoxV_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
