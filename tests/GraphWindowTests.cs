/*
 * Exercises the graph window end to end: each test models a formula in the main form, opens its
 * graph, then drives the chart by calling its mouse, key and drag handlers directly or by clicking
 * toolbar items, and checks the chart's view, markers and series. Graph must run before Click,
 * Markers or any chart access, because it sets the wnd, graph and chart fields those helpers read.
 * Two tests build a bare ChartCtrl instead, to check pixel-to-model mapping and line drawing
 * without a window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using alvinor.Controls;
using Xunit;

namespace alvinor.Tests
{
    public class GraphWindowTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test opens its own
        /// main form through this initializer.
        /// </summary>
        FormMain main = Ui.OpenMain();
        FormulaWnd wnd;
        GraphWnd graph;
        ChartCtrl chart;

        /// <summary>
        /// Models the formula and graphs it over x from its Graph button.
        /// </summary>
        void Graph(string formula)
        {
            wnd = Ui.Model(main, formula);
            Ui.Find<Button>(Ui.Input(wnd, "x"), "btnGraph").PerformClick();
            // The window opened by the Graph button is taken to be the last GraphWnd among the MDI
            // children.
            graph = main.MdiChildren.OfType<GraphWnd>().Last();
            chart = Ui.Find<ChartCtrl>(graph, "chart");
        }

        void Click(string item)
        {
            Ui.Item<ToolStripItem>(graph, "toolGraph", item).PerformClick();
        }

        string[] Markers()
        {
            return chart.Markers.Select(m => m.LabelText).ToArray();
        }

        static MouseEventArgs Mouse(int x, int y)
        {
            // A single left-button press at the given client pixel, with a wheel delta of zero.
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
        }

        [Fact]
        public void DraggingARectangleZoomsToItAndAClickChangesNothing()
        {
            Graph("x");
            // The default view spans -10..10 on both axes, so the pixel at (w/4, h/4) maps to
            // model (-5, 5) and the centre pixel maps to (0, 0).
            int w = chart.ClientSize.Width, h = chart.ClientSize.Height;
            graph.chart_MouseDown(chart, Mouse(w / 4, h / 4));
            graph.chart_MouseMove(chart, Mouse(w / 2, h / 2));
            // While dragging, DragRect holds the top-left corner in model coordinates, which is x
            // = -5 and y = 5 here.
            Assert.Equal(-5, chart.DragRect.X, 0);
            Assert.Equal(5, chart.DragRect.Y, 0);
            graph.chart_MouseUp(chart, Mouse(w / 2, h / 2));
            Assert.True(chart.DragRect.IsEmpty);
            // Releasing the mouse zooms to the dragged box, giving x -5..0 and y 0..5.
            Assert.Equal(-5, chart.MinX, 0);
            Assert.Equal(0, chart.MaxX, 0);
            Assert.Equal(0, chart.MinY, 0);
            Assert.Equal(5, chart.MaxY, 0);

            // A press and release at the same pixel makes a zero-size box, so the view width stays
            // at 5.
            graph.chart_MouseDown(chart, Mouse(10, 10));
            graph.chart_MouseUp(chart, Mouse(10, 10));
            Assert.Equal(5, chart.SizeX, 0);
        }

        [Fact]
        public void ZoomOutDoublesTheViewAboutItsCentre()
        {
            Graph("x");
            chart.CenterX = 3;
            Click("menuZoomOut");
            // The default width and height of 20 double to 40, while the centre set to 3 is kept.
            Assert.Equal(new[] { 3.0, 40, 40 }, new[] { chart.CenterX, chart.SizeX, chart.SizeY });
        }

        [Fact]
        public void ArrowKeysMoveTheViewATick()
        {
            Graph("x");
            graph.chart_KeyDown(chart, new KeyEventArgs(Keys.Right));
            graph.chart_KeyDown(chart, new KeyEventArgs(Keys.Down));
            // The view starts centred on 0, so one Right press moves the centre to +TickSizeX, and
            // one Down press moves it to -TickSizeY.
            Assert.Equal(chart.TickSizeX, chart.CenterX);
            Assert.Equal(-chart.TickSizeY, chart.CenterY);
        }

        [Fact]
        public void TheCursorReadoutFollowsTheMouseUntilItLeaves()
        {
            Graph("x * 2 + y");
            Ui.Set(wnd, "y", "1");
            graph.chart_MouseMove(chart, Mouse(chart.ClientSize.Width * 3 / 4, 10));
            Assert.True(chart.ShowCursorLines);
            // With y set to 1, the series value under the cursor is 2 * x + 1 at the cursor's
            // model x.
            Assert.Equal(chart.CursorPos.X * 2 + 1, chart.Series[0].CursorValue, 9);
            graph.chart_MouseLeave(chart, EventArgs.Empty);
            Assert.False(chart.ShowCursorLines);
        }

        [Fact]
        public void LockedInputsNoLongerMoveTheGraph()
        {
            Graph("x + y");
            Ui.Set(wnd, "y", "3");
            Click("menuLockInputs");
            Ui.Set(wnd, "y", "5");
            Click("menuFindRoots");
            Click("menuLockInputs");
            Click("menuFindRoots");
            // While inputs are locked, the graph keeps y = 3, so its root is -3 even after y is
            // set to 5. After unlocking it uses 5. The earlier marker stays, so finding roots
            // again adds markers without clearing the old ones.
            Assert.Equal(new[] { "root: -3.00000, 0.00000", "root: -5.00000, 0.00000" }, Markers());
        }

        [Fact]
        public void ThePictureIsSavedAsAPng()
        {
            Graph("x");
            // A new GUID name keeps the file from clashing with other runs.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            graph.SavePicture(file);
            using (Image picture = Image.FromFile(file))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, picture.RawFormat);
                Assert.Equal(chart.Size, picture.Size);
            }
        }

        [Fact]
        public void TheChartMapsPixelsToModelPoints()
        {
            ChartCtrl chart = new ChartCtrl();
            chart.Size = new Size(200, 100);
            PointD pt = chart.ModelCoordsFromGdiPos(new Point(50, 25));
            Assert.Equal(new[] { -5.0, 5.0 }, new[] { pt.X, pt.Y });

            // RectangleD takes left, top, width and height, so this view spans x 0..8 and y 4 down
            // to 2. The bottom-right pixel maps to (8, 2), and the centre is (4, 3).
            chart.ChartArea = new RectangleD(0, 4, 8, 2);
            pt = chart.ModelCoordsFromGdiPos(new Point(200, 100));
            Assert.Equal(new[] { 8.0, 2.0, 4.0, 3.0 }, new[] { pt.X, pt.Y, chart.CenterX, chart.CenterY });
        }

        [Fact]
        public void ALineThatLeavesTheViewForOneSampleIsDrawnBackIntoIt()
        {
            ChartCtrl chart = new ChartCtrl();
            chart.Size = new Size(200, 200);
            // The second sample (0, -20) lies below the -10..10 view. With a 200-pixel view, model
            // (4, -4) maps to pixel ((4 + 10) * 10, (10 + 4) * 10) = (140, 140).
            chart.Series.Add(null).SetData(new double[] { -10, 0, 5, 10 }, new double[] { 0, -20, 0, 0 });
            using (Bitmap picture = chart.CaptureBitmap())
            {
                // (4, -4) lies on the way back from (0, -20) to (5, 0).
                Assert.True(picture.GetPixel(140, 140).GetBrightness() < 0.5);
            }
        }

        [Fact]
        public void RootsOfXSquaredLessFour()
        {
            Graph("x^2 - 4");
            Click("menuFindRoots");
            // x^2 - 4 crosses zero at -2 and 2, and the markers list the roots in that order.
            Assert.Equal(new[] { "root: -2.00000, 0.00000", "root: 2.00000, 0.00000" }, Markers());
            Click("menuClearMarkers");
            Assert.Empty(chart.Markers);
        }

        [Fact]
        public void MaximumsAndMinimumsOfSine()
        {
            Graph("sin x");
            Click("menuFindMaxes");
            // The finder labels sin's peak at pi/2 as a max. Its trough at -pi/2 must appear only
            // as a min.
            Assert.Contains("max: 1.57080, 1.00000", Markers());
            Assert.DoesNotContain("max: -1.57080, -1.00000", Markers());
            Click("menuFindMins");
            Assert.Contains("min: -1.57080, -1.00000", Markers());
        }

        [Fact]
        public void JumpsOfTangent()
        {
            Graph("tan x");
            Click("menuFindJumps");
            // tan x jumps at -pi/2 and pi/2 inside the default view, and each jump marker is
            // placed at y = 0.
            Assert.Contains("jump: -1.57080, 0.00000", Markers());
            Assert.Contains("jump: 1.57080, 0.00000", Markers());
        }

        [Fact]
        public void ALineDraggedFromAnotherFormulaFollowsItsOwnInputs()
        {
            Graph("3x - 1");
            Ui.Item<ToolStripItem>(main, "menuMain", "menuNewFormula").PerformClick();
            FormulaWnd other = Ui.Model(main, "t - c");
            Ui.Set(other, "c", "4");
            // The drag payload carries the other formula, the variable "t" to graph it over, and
            // that window's inputs.
            DataObject data = new DataObject(Utils.InputSourceDragFormat,
                new GraphWnd.InputSource(other.Formula, "t", other.Inputs));
            DragEventArgs drag = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
            graph.chart_DragEnter(chart, drag);
            Assert.Equal(DragDropEffects.Copy, drag.Effect);
            graph.chart_DragDrop(chart, drag);

            // The dropped series takes its legend from the formula's name and text, and gets a
            // colour distinct from the first line.
            Assert.Equal("New Formula: t - c", chart.Series[1].LegendText);
            Assert.NotEqual(chart.Series[0].LineColor, chart.Series[1].LineColor);
            Ui.Set(other, "c", "6");
            Click("menuFindRoots");
            // Setting c to 6 after the drop still moves the second line's root to 6, so the series
            // reads the other window's live inputs. The first line keeps its root at 1/3.
            Assert.Equal(new[] { "root: 0.33333, 0.00000", "root: 6.00000, 0.00000" }, Markers());
        }

        [Fact]
        public void ALineAddedFromTheOpenFormulaWindowsUsesTheGraphsVariable()
        {
            Graph("3x - 1");
            Ui.Item<ToolStripItem>(main, "menuMain", "menuNewFormula").PerformClick();
            FormulaWnd other = Ui.Model(main, "x + c");
            Ui.Item<ToolStripItem>(main, "menuMain", "menuNewFormula").PerformClick();
            FormulaWnd empty = main.MdiChildren.OfType<FormulaWnd>().Last();
            ToolStripDropDownButton addLine = Ui.Item<ToolStripDropDownButton>(graph, "toolGraph", "menuAddLine");
            addLine.ShowDropDown();
            ToolStripItem[] items = addLine.DropDownItems.Cast<ToolStripItem>().ToArray();
            // The drop-down lists open formula windows by Tag, leaving out the blank one just
            // created.
            Assert.DoesNotContain(items, i => i.Tag == empty);
            ToolStripItem item = items.Single(i => i.Tag == other);
            Assert.Equal("New Formula: x + c", item.Text);

            item.PerformClick();
            Ui.Set(other, "c", "2");
            Click("menuFindRoots");
            // The added line is graphed over this graph's variable x, so x + c with c = 2 has its
            // root at -2.
            Assert.Equal(new[] { "root: 0.33333, 0.00000", "root: -2.00000, 0.00000" }, Markers());
        }
    }
}
