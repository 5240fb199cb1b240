/*
 * Hosts the formula and graph windows as MDI children and keeps up to eight recent formulas
 * between runs. The constructor loads the list from RecentFile before it builds the Recent menu,
 * and OnLoad opens one empty formula window. AddRecentFormula stores a clone at the front, removes
 * any entry with the same saved text, trims the list, rewrites the whole file and rebuilds the
 * menu. Each menu item carries its formula in Tag and opens a further clone, so windows edit
 * copies and not the stored entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace alvinor
{
    /// <summary>
    /// The MDI container that the formula and graph windows open in. Its File menu opens new
    /// formula windows and the recent formulas, which are kept between runs.
    /// </summary>
    class FormMain : Form
    {
        /// <summary>
        /// The list is trimmed back to this count after each insert.
        /// </summary>
        const int MaxRecentFormulas = 8;

        /// <summary>
        /// One formula a line, as Formula.Save writes it.
        /// </summary>
        internal static string RecentFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "alvinor", "recent.txt");

        /// <summary>
        /// Newest first, so index 0 is the most recent formula.
        /// </summary>
        List<Formula> recentFormulas = new List<Formula>();

        public FormMain()
        {
            InitializeComponent();
            Icon = Properties.Resources.Formula;

            // With no file yet, the list stays empty and the Recent menu is disabled.
            if (File.Exists(RecentFile))
            {
                foreach (string line in File.ReadAllLines(RecentFile))
                {
                    // A line that no longer loads is skipped.
                    try
                    {
                        recentFormulas.Add(Formula.Load(line));
                    }
                    catch (FormatException) { }
                    catch (InvalidInputException) { }
                }
            }
            UpdateRecentMenu();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A null formula gives an empty formula window, as File > New Formula does.
            OpenFormula(null);
        }

        void OpenFormula(Formula formula)
        {
            FormulaWnd wnd = new FormulaWnd(formula);
            wnd.MdiParent = this;
            wnd.Show();
        }

        /// <summary>
        /// Puts a copy at the top of the list, so later edits of the formula do not change it.
        /// </summary>
        public void AddRecentFormula(Formula formula)
        {
            Formula copy = formula.Clone();
            // Matching on saved text makes a re-added formula move to the top instead of appearing
            // twice. Adding x * 2, then pi * r ^ 2, then x * 2 again leaves the list as x * 2, pi
            // * r ^ 2.
            recentFormulas.RemoveAll(f => f.Save() == copy.Save());
            recentFormulas.Insert(0, copy);
            // Only one entry was inserted, so at most one is over the limit.
            if (recentFormulas.Count > MaxRecentFormulas)
                recentFormulas.RemoveAt(MaxRecentFormulas);

            // The folder may not exist before the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(RecentFile));
            // The whole file is rewritten, so any lines that failed to load are dropped here.
            File.WriteAllLines(RecentFile, recentFormulas.ConvertAll(f => f.Save()));
            UpdateRecentMenu();
        }

        void UpdateRecentMenu()
        {
            // Clearing first keeps the menu from listing entries twice.
            menuRecent.DropDownItems.Clear();
            foreach (Formula formula in recentFormulas)
            {
                ToolStripItem item = menuRecent.DropDownItems.Add(formula.FormatNameAndFormula(40));
                item.Tag = formula;
                item.Click += recentItem_Click;
            }
            menuRecent.Enabled = recentFormulas.Count > 0;
        }

        void recentItem_Click(object sender, EventArgs e)
        {
            // Opens a clone, so edits in the window leave the recent entry as it is.
            OpenFormula(((Formula)((ToolStripItem)sender).Tag).Clone());
        }

        void menuNewFormula_Click(object sender, EventArgs e)
        {
            OpenFormula(null);
        }

        void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region InitializeComponent
        private MenuStrip menuMain;
        private ToolStripMenuItem menuRecent;

        private void InitializeComponent()
        {
            menuMain = new MenuStrip();
            menuRecent = new ToolStripMenuItem();
            ToolStripMenuItem menuFile = new ToolStripMenuItem();
            ToolStripMenuItem menuNewFormula = new ToolStripMenuItem();
            ToolStripMenuItem menuExit = new ToolStripMenuItem();
            menuMain.SuspendLayout();
            this.SuspendLayout();
            //
            // menuMain
            //
            menuMain.Items.Add(menuFile);
            menuMain.Name = "menuMain";
            //
            // menuFile
            //
            menuFile.DropDownItems.AddRange(new ToolStripItem[] { menuNewFormula, menuRecent, new ToolStripSeparator(), menuExit });
            menuFile.Name = "menuFile";
            menuFile.Text = "&File";
            menuNewFormula.Name = "menuNewFormula";
            menuNewFormula.ShortcutKeys = Keys.Control | Keys.N;
            menuNewFormula.Text = "&New Formula";
            menuNewFormula.Click += new EventHandler(menuNewFormula_Click);
            menuRecent.Name = "menuRecent";
            menuRecent.Text = "&Recent Formulas";
            menuExit.Name = "menuExit";
            menuExit.Text = "E&xit";
            menuExit.Click += new EventHandler(menuExit_Click);
            //
            // FormMain
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 640);
            this.Controls.Add(menuMain);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.IsMdiContainer = true;
            this.MainMenuStrip = menuMain;
            this.Name = "FormMain";
            this.Text = "Formula Modeller";
            menuMain.ResumeLayout(false);
            menuMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
