/*
 * A fixed-size help dialog that lists formula syntax in a two-column list view. It shows a Basic
 * section of operators, then one row per entry of Function.Functions and then of
 * Constant.Constants, with each section under a grey one-cell header and separated by blank rows.
 * The list is filled once in the constructor, and FormulaFont then restyles only the two-cell rows
 * that already exist. Close is the form's CancelButton and returns DialogResult.Cancel, so Escape
 * also dismisses the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using alvinor.Input;

namespace alvinor
{
    public class SymbolHelpDlg : Form
    {
        #region Windows Form Designer generated code

        private Button btnCancel;
        private ListView listInfo;
        private ColumnHeader columnSymbol;
        private ColumnHeader columnInfo;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose( );
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Method required for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.listInfo = new System.Windows.Forms.ListView();
            this.columnSymbol = new System.Windows.Forms.ColumnHeader();
            this.columnInfo = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // label1
            //
            label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            label1.Location = new System.Drawing.Point(8, 297);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(244, 20);
            label1.TabIndex = 2;
            label1.Text = "Note: All trig functions treat angles as radians.";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(175, 324);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 24);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // listInfo
            // 
            this.listInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnSymbol,
            this.columnInfo});
            this.listInfo.FullRowSelect = true;
            this.listInfo.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listInfo.Location = new System.Drawing.Point(8, 8);
            this.listInfo.Name = "listInfo";
            this.listInfo.Size = new System.Drawing.Size(247, 284);
            this.listInfo.TabIndex = 1;
            this.listInfo.UseCompatibleStateImageBehavior = false;
            this.listInfo.View = System.Windows.Forms.View.Details;
            // 
            // columnSymbol
            // 
            this.columnSymbol.Text = "Symbol";
            this.columnSymbol.Width = 77;
            // 
            // columnInfo
            // 
            this.columnInfo.Text = "Description";
            this.columnInfo.Width = 148;
            // 
            // SymbolHelpDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(261, 353);
            this.Controls.Add(label1);
            this.Controls.Add(this.listInfo);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SymbolHelpDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Formula Help";
            this.ResumeLayout(false);

        }

        #endregion

        public SymbolHelpDlg()
        {
            InitializeComponent();

            ListViewItem header = new ListViewItem("Basic");
            header.BackColor = Color.LightGray;
            listInfo.Items.Add(header);

            listInfo.Items.Add(new ListViewItem(new string[] { "x + y", "x plus y" }));
            listInfo.Items.Add(new ListViewItem(new string[] { "x - y", "x minus y" }));
            listInfo.Items.Add(new ListViewItem(new string[] { "x * y", "x multiplied by y" }));
            listInfo.Items.Add(new ListViewItem(new string[] { "x % y", "x modulo y" }));
            // Describes adjacent single-letter names as implicit multiplication.
            listInfo.Items.Add(new ListViewItem(new string[] { "xyz", "x * y * z" }));
            listInfo.Items.Add(new ListViewItem(new string[] { "x / y", "x divided by y" }));
            listInfo.Items.Add(new ListViewItem(new string[] { "x ^ y", "x raised to the y" }));
            listInfo.Items.Add(new ListViewItem(new string[] { "[fred]", "variable named 'fred'" }));

            // Blank separator rows have a single cell, like headers, so FormulaFont leaves them
            // alone.
            listInfo.Items.Add("");

            header = new ListViewItem("Functions");
            header.BackColor = Color.LightGray;
            listInfo.Items.Add(header);

            foreach (Function function in Function.Functions)
            {
                ListViewItem item = new ListViewItem(new string[] {
                        function.Name + " x",
                        function.Description.Replace("{x}", "x")
                    });
                listInfo.Items.Add(item);
            }

            listInfo.Items.Add("");

            header = new ListViewItem("Constants");
            header.BackColor = Color.LightGray;
            listInfo.Items.Add(header);

            foreach (Constant constant in Constant.Constants)
            {
                // "f6" rounds to six places in the current culture before the dots are added, for
                // example 3.14159265 becomes "3.141593....".
                string val = constant.Value.ToString("f6") + "....";
                ListViewItem item = new ListViewItem(new string[] {
                        constant.Name,
                        val
                    });
                listInfo.Items.Add(item);
            }
        }

        public Font FormulaFont
        {
            get { return formulaFont; }
            set
            {
                formulaFont = value;
                // Only rows present at the time of the set are restyled, and rows added later keep
                // the list font.
                foreach (ListViewItem item in listInfo.Items)
                {
                    if (item.SubItems.Count == 2)
                    {
                        // Without turning this off, the item's own style overrides the font set on
                        // the cell.
                        item.UseItemStyleForSubItems = false;
                        item.SubItems[0].Font = value;
                    }
                }
            }
        }
        Font formulaFont;


    }
}
