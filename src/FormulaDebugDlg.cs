/*
 * Lets the user edit a formula and see, on every change, either how the parser reads it or where
 * parsing fails. Each text change builds a throwaway Formula. Success shows the formula's ToString
 * and its variables. An InvalidInputException shows its message and, when the box lacks focus,
 * selects the span it reports. The Formula property is how a caller passes text in and reads the
 * edited text back after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using alvinor.Input;

namespace alvinor
{
    /// <summary>
    /// The formula help: checks the formula as it is edited, shows where a parse error lies or how
    /// the formula is read, and gives the grammar.
    /// </summary>
    class FormulaDebugDlg : Form
    {
        public FormulaDebugDlg()
        {
            InitializeComponent();
            // The grammar text uses bare line feeds, and a multiline TextBox only breaks lines on
            // CR LF.
            textGrammar.Text = Parser.GoryDetails.Replace("\n", Environment.NewLine);
        }

        public string Formula
        {
            get { return textFormula.Text; }
            // Setting the text raises TextChanged, so the reading or error updates at once, even
            // before the dialog is shown.
            set { textFormula.Text = value; }
        }

        void textFormula_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // No name is given, since the formula is built only to check and show its reading.
                Formula formula = new Formula(null, textFormula.Text);
                labelMessage.Text = "The formula is read as:";
                textReading.Text = formula.ToString() + Environment.NewLine + Environment.NewLine
                    + "Variables: " + String.Join(", ", formula.Variables);
            }
            catch (InvalidInputException ex)
            {
                labelMessage.Text = ex.Message;
                // The old reading is cleared so it cannot be taken for this text's reading.
                textReading.Text = String.Empty;
                // Not while the user types, or the next key would replace the selection.
                if (!textFormula.Focused)
                    textFormula.Select(ex.Offset, ex.Length);
            }
        }

        void linkSymbols_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            using (SymbolHelpDlg dlg = new SymbolHelpDlg())
            {
                dlg.FormulaFont = textFormula.Font;
                dlg.ShowDialog(this);
            }
        }

        #region InitializeComponent
        private TextBox textFormula;
        private Label labelMessage;
        private TextBox textReading;
        private TextBox textGrammar;
        private LinkLabel linkSymbols;
        private Button btnOK;
        private Button btnCancel;

        private void InitializeComponent()
        {
            textFormula = new TextBox();
            labelMessage = new Label();
            textReading = new TextBox();
            textGrammar = new TextBox();
            linkSymbols = new LinkLabel();
            btnOK = new Button();
            btnCancel = new Button();
            this.SuspendLayout();
            //
            // textFormula
            //
            textFormula.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textFormula.Font = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            textFormula.HideSelection = false;
            textFormula.Location = new Point(8, 8);
            textFormula.Multiline = true;
            textFormula.Name = "textFormula";
            textFormula.ScrollBars = ScrollBars.Vertical;
            textFormula.Size = new Size(464, 48);
            textFormula.TabIndex = 0;
            textFormula.TextChanged += new EventHandler(textFormula_TextChanged);
            //
            // labelMessage
            //
            labelMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            labelMessage.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            labelMessage.Location = new Point(8, 64);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(464, 32);
            //
            // textReading
            //
            textReading.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textReading.Font = textFormula.Font;
            textReading.Location = new Point(8, 100);
            textReading.Multiline = true;
            textReading.Name = "textReading";
            textReading.ReadOnly = true;
            textReading.ScrollBars = ScrollBars.Vertical;
            textReading.Size = new Size(464, 64);
            textReading.TabIndex = 4;
            //
            // textGrammar
            //
            textGrammar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            textGrammar.Font = textFormula.Font;
            textGrammar.Location = new Point(8, 172);
            textGrammar.Multiline = true;
            textGrammar.Name = "textGrammar";
            textGrammar.ReadOnly = true;
            textGrammar.ScrollBars = ScrollBars.Both;
            textGrammar.Size = new Size(464, 200);
            textGrammar.TabIndex = 5;
            textGrammar.WordWrap = false;
            //
            // linkSymbols
            //
            linkSymbols.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            linkSymbols.AutoSize = true;
            linkSymbols.Location = new Point(8, 388);
            linkSymbols.Name = "linkSymbols";
            linkSymbols.TabIndex = 3;
            linkSymbols.TabStop = true;
            linkSymbols.Text = "operators, functions and constants";
            linkSymbols.LinkClicked += new LinkLabelLinkClickedEventHandler(linkSymbols_LinkClicked);
            //
            // btnOK
            //
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(304, 382);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(80, 24);
            btnOK.TabIndex = 1;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            //
            // btnCancel
            //
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(392, 382);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(80, 24);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            //
            // FormulaDebugDlg
            //
            this.AcceptButton = btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = btnCancel;
            this.ClientSize = new Size(480, 414);
            this.Controls.Add(textFormula);
            this.Controls.Add(labelMessage);
            this.Controls.Add(textReading);
            this.Controls.Add(textGrammar);
            this.Controls.Add(linkSymbols);
            this.Controls.Add(btnOK);
            this.Controls.Add(btnCancel);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.MinimizeBox = false;
            this.Name = "FormulaDebugDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Formula Help";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
