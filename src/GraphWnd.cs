/*
 * Draws formulas as lines on a ChartCtrl. Each line is evaluated along one variable, and
 * GraphValueSource takes the other variables from a formula window's inputs, live or locked. A
 * line is resampled across the chart's x range when its formula or inputs raise a change, when the
 * chart resizes, and after a drag, pan, zoom or lock. The handlers are removed when the window
 * closes. A left drag selects a zoom rectangle, the arrow keys pan by one tick, and the Find menu
 * marks minimums, maximums, roots and jumps found from each line's samples. Extra lines come from
 * a dropped InputSource or from Add Line, which uses the first line's x variable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

using alvinor.Controls;

namespace alvinor
{
    /// <summary>
    /// Graphs formulas, each over one of its variables, with every other variable at its current
    /// input value. The lines are sampled again whenever the view, an input or a formula changes.
    /// </summary>
    class GraphWnd : Form
    {
        /// <summary>
        /// What a line is drawn from: the formula, the variable along x and the live inputs of the
        /// formula window. It is also the payload of an input's drag handle.
        /// </summary>
        public class InputSource
        {
            public readonly Formula Formula;
            public readonly string Variable;
            public readonly Formula.IDynamicSource Inputs;

            public InputSource(Formula formula, string variable, Formula.IDynamicSource inputs)
            {
                Formula = formula;
                Variable = variable;
                Inputs = inputs;
            }
        }

        /// <summary>
        /// One line of the chart and the samples it is drawn from.
        /// </summary>
        class Line
        {
            public InputSource Source;
            /// <summary>
            /// Supplies the values of the variables other than the x variable.
            /// </summary>
            public GraphValueSource Values;
            /// <summary>
            /// Wraps the evaluator so that a missing variable gives NaN. The cursor readout and the
            /// Find menu use it too.
            /// </summary>
            public Formula.OneArgEvalDelegate Eval;
            public ChartCtrl.LineSeries Series;
            /// <summary>
            /// Xs and Ys are the latest samples, of equal length, and the Find searches start from
            /// them.
            /// </summary>
            public double[] Xs;
            public double[] Ys;
        }

        /// <summary>
        /// Colours cycle by line index, so the seventh line is blue again.
        /// </summary>
        static readonly Color[] LineColors = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Brown };

        /// <summary>
        /// In the order added. lines[0] fixes the x variable that Add Line uses.
        /// </summary>
        List<Line> lines = new List<Line>();
        bool dragging;
        /// <summary>
        /// In model coordinates, set when the left button goes down.
        /// </summary>
        PointD dragStart;

        public GraphWnd(Formula formula, string variable, Formula.IDynamicSource inputSource)
        {
            InitializeComponent();
            Icon = Properties.Resources.Formula;
            Text = "Graph of " + formula.NameOrDefault + " over " + variable;
            AddLine(new InputSource(formula, variable, inputSource));
        }

        void AddLine(InputSource source)
        {
            Line line = new Line();
            line.Source = source;
            line.Values = new GraphValueSource(source.Inputs, source.Variable);
            // A new line follows the current Lock Inputs setting, like the lines already there.
            line.Values.Locked = menuLockInputs.Checked;
            line.Series = chart.Series.Add(line);
            // lines.Count before the add is this line's index, so the third line (Count 2) is
            // green.
            line.Series.LineColor = LineColors[lines.Count % LineColors.Length];
            lines.Add(line);

            // Both events share one handler, and it resamples every line, not just this one.
            source.Inputs.InputsChanged += source_Changed;
            source.Formula.FormulaChanged += source_Changed;
            Sample(line);
            chart.Invalidate();
        }

        /// <summary>
        /// About one sample a pixel across the chart's x range.
        /// </summary>
        void Sample(Line line)
        {
            line.Series.LegendText = line.Source.Formula.FormatNameAndFormula(40);
            // The evaluator is rebuilt on every sampling, so it reflects the formula and the lock
            // state as they are now.
            Formula.OneArgEvalDelegate eval = line.Values.MakeEval(line.Source.Formula);
            // A snapshot taken by Lock Inputs lacks the variables that a later formula adds.
            line.Eval = x =>
            {
                try { return eval(x); }
                catch (KeyNotFoundException) { return double.NaN; }
            };

            // The floor of 2 keeps count - 1 above zero in the step below, even when the chart has
            // no width.
            int count = Math.Max(chart.ClientSize.Width, 2);
            line.Xs = new double[count];
            line.Ys = new double[count];
            for (int i = 0; i < count; i++)
            {
                // The first sample is at MinX and the last at MinX + SizeX. For example, with MinX
                // -5, SizeX 10 and a 101-pixel chart, the step is 10 / 100 = 0.1.
                line.Xs[i] = chart.MinX + chart.SizeX * i / (count - 1);
                line.Ys[i] = line.Eval(line.Xs[i]);
            }
            line.Series.SetData(line.Xs, line.Ys);
        }

        void SampleAll()
        {
            foreach (Line line in lines)
                Sample(line);
            chart.Invalidate();
        }

        void source_Changed(object sender, EventArgs e)
        {
            SampleAll();
        }

        void chart_Resize(object sender, EventArgs e)
        {
            SampleAll();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (Line line in lines)
            {
                // Without this, the formula window's events would keep resampling a closed chart.
                line.Source.Inputs.InputsChanged -= source_Changed;
                line.Source.Formula.FormulaChanged -= source_Changed;
            }
            base.OnFormClosed(e);
        }

        #region view
        internal void chart_MouseDown(object sender, MouseEventArgs e)
        {
            chart.Focus();
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                dragStart = chart.ModelCoordsFromGdiPos(e.Location);
            }
        }

        internal void chart_MouseMove(object sender, MouseEventArgs e)
        {
            PointD pos = chart.ModelCoordsFromGdiPos(e.Location);
            if (dragging)
            {
                // X is the smaller x and Y the larger y. Dragging from (1, 2) to (3, -1) gives X
                // 1, Y 2, width 2 and height 3.
                chart.DragRect = new RectangleD(Math.Min(dragStart.X, pos.X), Math.Max(dragStart.Y, pos.Y),
                    Math.Abs(pos.X - dragStart.X), Math.Abs(pos.Y - dragStart.Y));
            }

            // The cursor readout updates on every move, with or without a drag.
            chart.ShowCursorLines = true;
            chart.CursorPos = pos;
            foreach (Line line in lines)
                line.Series.CursorValue = line.Eval(pos.X);
            chart.Invalidate();
        }

        internal void chart_MouseUp(object sender, MouseEventArgs e)
        {
            if (!dragging || e.Button != MouseButtons.Left)
                return;

            dragging = false;
            RectangleD zoomTo = chart.DragRect;
            // The rectangle is cleared before the zoom so it is not drawn on the new view.
            chart.DragRect = new RectangleD();
            // A click without a drag leaves an empty rectangle and the view as it was.
            if (!zoomTo.IsEmpty)
                chart.ChartArea = zoomTo;
            // Resampling runs even after a plain click.
            SampleAll();
        }

        internal void chart_MouseLeave(object sender, EventArgs e)
        {
            chart.ShowCursorLines = false;
            chart.Invalidate();
        }

        internal void chart_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // Each arrow moves the view by one tick. Any other key returns before resampling.
                case Keys.Left: chart.CenterX -= chart.TickSizeX; break;
                case Keys.Right: chart.CenterX += chart.TickSizeX; break;
                case Keys.Up: chart.CenterY += chart.TickSizeY; break;
                case Keys.Down: chart.CenterY -= chart.TickSizeY; break;
                default: return;
            }
            SampleAll();
        }

        void menuZoomOut_Click(object sender, EventArgs e)
        {
            // Doubles both spans, so a 10 by 4 view becomes 20 by 8.
            chart.DisplaySize = new SizeD(chart.SizeX * 2, chart.SizeY * 2);
            SampleAll();
        }

        void menuLockInputs_Click(object sender, EventArgs e)
        {
            // The menu item's Checked state has already flipped when this handler runs, because of
            // CheckOnClick.
            foreach (Line line in lines)
                line.Values.Locked = menuLockInputs.Checked;
            SampleAll();
        }

        void menuSavePicture_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "PNG image (*.png)|*.png";
                dlg.DefaultExt = "png";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    SavePicture(dlg.FileName);
            }
        }

        internal void SavePicture(string fileName)
        {
            using (Bitmap bmp = chart.CaptureBitmap())
                bmp.Save(fileName, ImageFormat.Png);
        }
        #endregion

        #region markers
        /// <summary>
        /// Markers add to those already shown, and only Clear Markers removes them. The searches
        /// use each line's latest samples, so they match what is drawn.
        /// </summary>
        void AddMarkers(string title, Func<Line, IEnumerable<PointD>> find)
        {
            foreach (Line line in lines)
                foreach (PointD pt in find(line))
                    chart.AddMarker(pt, ValueFinder.PrecisionDecimals, title);
            chart.Invalidate();
        }

        void menuFindMins_Click(object sender, EventArgs e)
        {
            AddMarkers("min", line => ValueFinder.FindMins(line.Eval, chart.ChartArea, line.Xs, line.Ys));
        }

        void menuFindMaxes_Click(object sender, EventArgs e)
        {
            AddMarkers("max", line => ValueFinder.FindMaxes(line.Eval, chart.ChartArea, line.Xs, line.Ys));
        }

        void menuFindRoots_Click(object sender, EventArgs e)
        {
            AddMarkers("root", line => ValueFinder.FindRoots(line.Eval, chart.ChartArea, line.Xs, line.Ys));
        }

        /// <summary>
        /// A jump has only an x, so its marker stands on the x axis.
        /// </summary>
        void menuFindJumps_Click(object sender, EventArgs e)
        {
            // Jumps are searched only over the x range, while the other searches get the whole
            // chart area.
            AddMarkers("jump", line => ValueFinder.FindJumps(line.Eval, chart.MinX, chart.MaxX, line.Xs, line.Ys)
                .Select(x => new PointD(x, 0)));
        }

        void menuClearMarkers_Click(object sender, EventArgs e)
        {
            chart.Markers.Clear();
            chart.Invalidate();
        }
        #endregion

        #region more lines
        internal void chart_DragEnter(object sender, DragEventArgs e)
        {
            // Other data leaves the effect at None, so the drop is refused.
            if (e.Data.GetDataPresent(Utils.InputSourceDragFormat))
                e.Effect = DragDropEffects.Copy;
        }

        internal void chart_DragDrop(object sender, DragEventArgs e)
        {
            // A dropped source keeps its own variable, which may differ from the first line's.
            AddLine((InputSource)e.Data.GetData(Utils.InputSourceDragFormat));
        }

        /// <summary>
        /// Lists the formula windows that have a formula.
        /// </summary>
        void menuAddLine_DropDownOpening(object sender, EventArgs e)
        {
            // Rebuilt on each opening, so windows opened or closed since the last time are
            // current.
            menuAddLine.DropDownItems.Clear();
            foreach (FormulaWnd wnd in FormulaWnd.Instances)
            {
                if (wnd.Status == FormulaWnd.FormulaStatus.HaveFormula)
                {
                    ToolStripItem item = menuAddLine.DropDownItems.Add(wnd.ToString());
                    item.Tag = wnd;
                    item.Click += addLineItem_Click;
                }
            }
        }

        void addLineItem_Click(object sender, EventArgs e)
        {
            // The Tag set in menuAddLine_DropDownOpening holds the window.
            FormulaWnd wnd = (FormulaWnd)((ToolStripItem)sender).Tag;
            // The graph's x variable is the first line's.
            AddLine(new InputSource(wnd.Formula, lines[0].Source.Variable, wnd.Inputs));
        }
        #endregion

        #region InitializeComponent
        private ChartCtrl chart;
        private ToolStrip toolGraph;
        private ToolStripMenuItem menuLockInputs;
        private ToolStripDropDownButton menuAddLine;

        private ToolStripMenuItem MenuItem(string name, string text, EventHandler click)
        {
            // The Name is the key that Ui.Item uses to find the item.
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
            item.Name = name;
            return item;
        }

        private void InitializeComponent()
        {
            chart = new ChartCtrl();
            toolGraph = new ToolStrip();
            menuLockInputs = MenuItem("menuLockInputs", "&Lock Inputs", menuLockInputs_Click);
            menuAddLine = new ToolStripDropDownButton("&Add Line");
            ToolStripDropDownButton menuView = new ToolStripDropDownButton("&View");
            ToolStripDropDownButton menuFind = new ToolStripDropDownButton("F&ind");
            toolGraph.SuspendLayout();
            this.SuspendLayout();
            //
            // toolGraph
            //
            menuView.DropDownItems.AddRange(new ToolStripItem[] {
                MenuItem("menuZoomOut", "Zoom &Out", menuZoomOut_Click),
                menuLockInputs,
                MenuItem("menuSavePicture", "&Save Picture...", menuSavePicture_Click) });
            menuView.Name = "menuView";
            menuLockInputs.CheckOnClick = true;
            menuFind.DropDownItems.AddRange(new ToolStripItem[] {
                MenuItem("menuFindMins", "&Minimums", menuFindMins_Click),
                MenuItem("menuFindMaxes", "M&aximums", menuFindMaxes_Click),
                MenuItem("menuFindRoots", "&Roots", menuFindRoots_Click),
                MenuItem("menuFindJumps", "&Jumps", menuFindJumps_Click),
                new ToolStripSeparator(),
                MenuItem("menuClearMarkers", "&Clear Markers", menuClearMarkers_Click) });
            menuFind.Name = "menuFind";
            menuAddLine.Name = "menuAddLine";
            menuAddLine.DropDownOpening += new EventHandler(menuAddLine_DropDownOpening);
            toolGraph.Items.AddRange(new ToolStripItem[] { menuView, menuFind, menuAddLine });
            toolGraph.Name = "toolGraph";
            //
            // chart
            //
            chart.AllowDrop = true;
            chart.Dock = DockStyle.Fill;
            chart.Name = "chart";
            chart.TabIndex = 0;
            chart.MouseDown += new MouseEventHandler(chart_MouseDown);
            chart.MouseMove += new MouseEventHandler(chart_MouseMove);
            chart.MouseUp += new MouseEventHandler(chart_MouseUp);
            chart.MouseLeave += new EventHandler(chart_MouseLeave);
            chart.KeyDown += new KeyEventHandler(chart_KeyDown);
            chart.Resize += new EventHandler(chart_Resize);
            chart.DragEnter += new DragEventHandler(chart_DragEnter);
            chart.DragDrop += new DragEventHandler(chart_DragDrop);
            //
            // GraphWnd
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(520, 420);
            this.Controls.Add(chart);
            this.Controls.Add(toolGraph);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Name = "GraphWnd";
            toolGraph.ResumeLayout(false);
            toolGraph.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
