/*
 * A user control that shows a fixed variable name beside an editable number box, a graph button
 * and a drag icon, and passes edits, graph clicks and drag starts to its owner through three
 * events. The name is set once by the constructor and read back through Variable, while Value
 * parses the box text again on every read. The key handlers filter typed characters and let Up and
 * Down step the number by one. Setting Readonly locks the box, disables the graph button and stops
 * arrow stepping, but the drag icon still raises its event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace alvinor.Controls
{
    public class InputVariableCtrl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Button btnGraph;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TextBox numValue;
        private System.Windows.Forms.PictureBox iconDragToAdd;

        /// <summary>
        /// Raised on every text change, including changes made by arrow stepping and partial
        /// entries, so handlers can see Value as NaN.
        /// </summary>
        public event EventHandler ValueChanged;
        public event EventHandler GraphRequested;
        public event EventHandler DragStarted;

        public InputVariableCtrl(string variable)
        {
            InitializeComponent();
            this.labelName.Text = variable;

            iconDragToAdd.Cursor = Utils.DragCursor;
        }

        public string Variable
        {
            get { return this.labelName.Text; }
        }

        public double Value
        {
            get
            {
                double v;
                // Text that does not parse, such as empty, "-" or "1e", yields NaN instead of
                // throwing, so callers must check for it. The point, the only mark that the key
                // filter lets through, is the decimal mark whatever the culture.
                return double.TryParse(numValue.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : double.NaN;
            }
        }

        public bool Readonly
        {
            get { return numValue.ReadOnly; }
            set
            {
                numValue.ReadOnly = value;
                btnGraph.Enabled = !value;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelName = new System.Windows.Forms.Label();
            this.btnGraph = new System.Windows.Forms.Button();
            this.numValue = new System.Windows.Forms.TextBox();
            this.iconDragToAdd = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.iconDragToAdd)).BeginInit();
            this.SuspendLayout();
            // 
            // labelName
            // 
            this.labelName.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelName.Location = new System.Drawing.Point(0, 4);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(64, 21);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "Alpha";
            this.labelName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnGraph
            // 
            this.btnGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnGraph.Location = new System.Drawing.Point(156, 4);
            this.btnGraph.Name = "btnGraph";
            this.btnGraph.Size = new System.Drawing.Size(72, 21);
            this.btnGraph.TabIndex = 2;
            this.btnGraph.TabStop = false;
            this.btnGraph.Text = "&Graph...";
            this.btnGraph.UseVisualStyleBackColor = true;
            this.btnGraph.Click += new System.EventHandler(this.btnGraph_Click);
            // 
            // numValue
            // 
            this.numValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.numValue.Location = new System.Drawing.Point(64, 4);
            this.numValue.Name = "numValue";
            this.numValue.Size = new System.Drawing.Size(88, 21);
            this.numValue.TabIndex = 1;
            this.numValue.Text = "0";
            this.numValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numValue.Enter += new System.EventHandler(this.numValue_Enter);
            this.numValue.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numValue_KeyPress);
            this.numValue.TextChanged += new System.EventHandler(this.numValue_TextChanged);
            this.numValue.KeyDown += new System.Windows.Forms.KeyEventHandler(this.numValue_KeyDown);
            // 
            // iconDragToAdd
            // 
            this.iconDragToAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.iconDragToAdd.Image = global::alvinor.Properties.Resources.MultiLines;
            this.iconDragToAdd.Location = new System.Drawing.Point(234, 6);
            this.iconDragToAdd.Name = "iconDragToAdd";
            this.iconDragToAdd.Size = new System.Drawing.Size(16, 16);
            this.iconDragToAdd.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.iconDragToAdd.TabIndex = 3;
            this.iconDragToAdd.TabStop = false;
            this.iconDragToAdd.MouseDown += new System.Windows.Forms.MouseEventHandler(this.iconDragToAdd_MouseDown);
            // 
            // InputVariableCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.iconDragToAdd);
            this.Controls.Add(this.numValue);
            this.Controls.Add(this.btnGraph);
            this.Controls.Add(this.labelName);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "InputVariableCtrl";
            this.Size = new System.Drawing.Size(257, 28);
            ((System.ComponentModel.ISupportInitialize)(this.iconDragToAdd)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void numValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Without this return, stepping would still rewrite the text, because setting Text
            // from code is not blocked by ReadOnly.
            if (Readonly) return;
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                double v = Value;
                // Unparsable text is left alone, but the arrow key is still marked handled, so the
                // box never processes it.
                if (!double.IsNaN(v))
                {
                    if (e.KeyCode == Keys.Up) v++;
                    else v--;
                    // Invariant "g16" writes a point as the decimal mark so that Value parses the
                    // result back, for example 2.5 with Up becomes "3.5".
                    numValue.Text = v.ToString("g16", CultureInfo.InvariantCulture);
                }
                e.Handled = true;
            }
        }

        private void numValue_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 8 is Backspace, which must stay allowed for editing.
            if (e.KeyChar == 8) return;
            // Control characters below 32 pass, so shortcuts such as Ctrl+V still work.
            // char.IsNumber also accepts non-ASCII numerals that TryParse rejects, and those make
            // Value NaN.
            if (e.KeyChar >= 32 &&
                !char.IsNumber(e.KeyChar) &&
                e.KeyChar != '-' &&
                e.KeyChar != '.' &&
                e.KeyChar != 'e' &&
                e.KeyChar != 'E')
            {
                e.Handled = true;
            }
        }

        private void numValue_TextChanged(object sender, EventArgs e)
        {
            EventHandler handler = ValueChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void numValue_Enter(object sender, EventArgs e)
        {
            // Selecting all on entry lets the first keystroke replace the old value.
            numValue.SelectAll();
        }

        private void btnGraph_Click(object sender, EventArgs e)
        {
            EventHandler handler = GraphRequested;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void iconDragToAdd_MouseDown(object sender, MouseEventArgs e)
        {
            EventHandler handler = DragStarted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

    }
}
