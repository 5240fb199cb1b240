/*
 * Drives the real windows from end to end. Ui opens a FormMain whose recent list goes to a fresh
 * temp file, types into controls found by name and reads results back the same way. The tests
 * cover values as inputs change, point decimals under a German culture, bad input, named formulas,
 * changing a formula, parse errors that open the help, the recent-formula file, and graph roots.
 * The help dialog is modal, so the test class hooks Application.Idle in its constructor and
 * answers the dialog from there while ShowDialog runs its message loop.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using alvinor.Controls;
using Xunit;

// The windows are driven on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace alvinor.Tests
{
    /// <summary>
    /// Opens the main window as the program does, with the recent formulas in a file of its own.
    /// </summary>
    static class Ui
    {
        public static FormMain OpenMain()
        {
            // A new Guid path on each call keeps every test's recent list apart and leaves the
            // user's own file alone. It must be set before the FormMain constructor, which reads
            // the file. The field is static, so the path also holds for any FormMain opened later.
            FormMain.RecentFile = Path.Combine(Path.GetTempPath(), "alvinor-tests", Guid.NewGuid() + ".txt");
            FormMain main = new FormMain();
            main.Show();
            return main;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // The search includes nested controls, and [0] throws when no control has the name.
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static FormulaWnd Model(FormMain main, string formula)
        {
            // The newest formula window, the one that OnLoad or New Formula has just opened.
            FormulaWnd wnd = main.MdiChildren.OfType<FormulaWnd>().Last();
            Find<TextBox>(wnd, "textFormula").Text = formula;
            Find<Button>(wnd, "btnStart").PerformClick();
            return wnd;
        }

        public static InputVariableCtrl Input(Control wnd, string variable)
        {
            // Single throws InvalidOperationException when no input has that variable.
            // ChangingTheFormulaKeepsTheInputsByName relies on this.
            return wnd.Controls.Find("panelInputs", true)[0].Controls.OfType<InputVariableCtrl>()
                .Single(input => input.Variable == variable);
        }

        public static void Set(Control wnd, string variable, string value)
        {
            Find<TextBox>(Input(wnd, variable), "numValue").Text = value;
        }

        public static string Value(Control wnd)
        {
            return Find<Label>(wnd, "labelValue").Text;
        }

        public static T Item<T>(Control owner, string strip, string name) where T : ToolStripItem
        {
            return (T)Item(Find<ToolStrip>(owner, strip).Items, name);
        }

        static ToolStripItem Item(ToolStripItemCollection items, string name)
        {
            foreach (ToolStripItem item in items)
            {
                // Searches drop-down items depth first, so an item nested under File is found from
                // the strip. The result is null when no item has the name.
                ToolStripItem found = item.Name == name ? item
                    : item is ToolStripDropDownItem ? Item(((ToolStripDropDownItem)item).DropDownItems, name) : null;
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class FormulaWindowTests
    {
        [Fact]
        public void ModellingShowsTheValueAsTheInputsChange()
        {
            FormMain main = Ui.OpenMain();
            FormulaWnd wnd = Ui.Model(main, "x + y ^ 2");
            Assert.Equal(FormulaWnd.FormulaStatus.HaveFormula, wnd.Status);
            Ui.Set(wnd, "x", "1");
            Ui.Set(wnd, "y", "3");
            // 1 + 3 ^ 2 = 10.
            Assert.Equal("result = 10", Ui.Value(wnd));
        }

        [Fact]
        public void APointIsTheDecimalMarkWhateverTheCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                FormulaWnd wnd = Ui.Model(Ui.OpenMain(), "x * 1.5");
                Ui.Set(wnd, "x", "2.5");
                // The input 2.5 is read with a point, but the result 2.5 * 1.5 = 3.75 is shown
                // with the culture's comma.
                Assert.Equal("result = 3,75", Ui.Value(wnd));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnInputThatIsNotANumberIsReported()
        {
            FormulaWnd wnd = Ui.Model(Ui.OpenMain(), "x / 2");
            Ui.Set(wnd, "x", "-");
            Assert.Equal("Need valid value for x", Ui.Value(wnd));
        }

        [Fact]
        public void ANamedFormulaShowsItsNameWithTheValue()
        {
            FormulaWnd wnd = Ui.Model(Ui.OpenMain(), "pi * r ^ 2");
            Ui.Find<TextBox>(wnd, "textName").Text = "Area";
            // Runs the name box's validation before the title and value are checked.
            wnd.ValidateChildren();
            Ui.Set(wnd, "r", "1");
            Assert.Equal("Area", wnd.Text);
            // With r = 1 the area is pi.
            Assert.Equal("Area = 3.14159", Ui.Value(wnd));
        }

        [Fact]
        public void ChangingTheFormulaKeepsTheInputsByName()
        {
            FormulaWnd wnd = Ui.Model(Ui.OpenMain(), "x + y");
            Ui.Set(wnd, "x", "2");
            Button start = Ui.Find<Button>(wnd, "btnStart");
            start.PerformClick();
            // The second click ends modelling, so the window waits for a formula again.
            Assert.Equal("Waiting for formula...", Ui.Value(wnd));
            Ui.Find<TextBox>(wnd, "textFormula").Text = "x * z";
            start.PerformClick();
            Ui.Set(wnd, "z", "5");
            // x keeps its 2 across the change, so 2 * 5 = 10, and y no longer has an input.
            Assert.Equal("result = 10", Ui.Value(wnd));
            Assert.Throws<InvalidOperationException>(() => Ui.Input(wnd, "y"));
        }

        [Fact]
        public void AParseErrorOpensTheHelpAndItsOkTakesTheFormulaBack()
        {
            // Model returns only after the help dialog has closed.
            FormulaWnd wnd = Ui.Model(Ui.OpenMain(), "(x + 1");
            // The help was answered by the idle handler below while it was open.
            Assert.Equal("(x + 1)", Ui.Find<TextBox>(wnd, "textFormula").Text);
            Assert.Equal("Mismatched parentheses: open parenthesis has no matching close parenthesis.", seenMessage);
            // The corrected text is put back, but it is not modelled.
            Assert.Equal(FormulaWnd.FormulaStatus.NoFormula, wnd.Status);
        }

        string seenMessage;

        public FormulaWindowTests()
        {
            // xUnit builds a new instance for each test, so the hook is added once per test. The
            // handler removes itself after its one answer.
            Application.Idle += AnswerHelp;
        }

        void AnswerHelp(object sender, EventArgs e)
        {
            FormulaDebugDlg dlg = Application.OpenForms.OfType<FormulaDebugDlg>().FirstOrDefault();
            // Idle also fires while the dialog is not yet open or shown, and those calls just
            // return.
            if (dlg == null || !dlg.Visible)
                return;
            Application.Idle -= AnswerHelp;
            seenMessage = Ui.Find<Label>(dlg, "labelMessage").Text;
            dlg.Formula = "(x + 1)";
            // Setting DialogResult closes the modal dialog and ends its ShowDialog.
            dlg.DialogResult = DialogResult.OK;
        }

        [Fact]
        public void TheHelpShowsHowAFormulaIsReadAndSelectsAnError()
        {
            FormulaDebugDlg dlg = new FormulaDebugDlg();
            // Setting Formula runs TextChanged, so the reading is ready without showing the
            // dialog.
            dlg.Formula = "2x + sin y";
            string reading = Ui.Find<TextBox>(dlg, "textReading").Text;
            Assert.Contains("((2 * x) + (sine of y))", reading);
            Assert.Contains("Variables: x, y", reading);
            Assert.Contains(alvinor.Input.Parser.GoryDetails.Split('\n')[0], Ui.Find<TextBox>(dlg, "textGrammar").Text);

            dlg.Formula = "x + $ 1";
            TextBox box = Ui.Find<TextBox>(dlg, "textFormula");
            Assert.Equal("'$' is not a valid formula element.", Ui.Find<Label>(dlg, "labelMessage").Text);
            // '$' is at offset 4 in "x + $ 1". The dialog was never shown, so the box has no focus
            // and the span is selected.
            Assert.Equal(4, box.SelectionStart);
            Assert.Equal(1, box.SelectionLength);
            Assert.Equal("", Ui.Find<TextBox>(dlg, "textReading").Text);
        }

        [Fact]
        public void ARecentFormulaIsSavedLoadedAndReopened()
        {
            FormMain main = Ui.OpenMain();
            ToolStripItem newFormula = Ui.Item<ToolStripItem>(main, "menuMain", "menuNewFormula");
            Ui.Model(main, "x * 2");
            newFormula.PerformClick();
            Ui.Model(main, "pi * r ^ 2");
            newFormula.PerformClick();
            Ui.Model(main, "x * 2");
            // A line that fails to parse, which the next load must skip.
            File.AppendAllText(FormMain.RecentFile, "Broken:x + (\n");
            // The second x * 2 moved the first to the top instead of adding a line.
            Assert.Equal(new[] { ":x * 2", ":pi * r ^ 2", "Broken:x + (" }, File.ReadAllLines(FormMain.RecentFile));

            string file = FormMain.RecentFile;
            // A second FormMain reads the same file, as a new run would.
            FormMain next = new FormMain();
            next.Show();
            ToolStripMenuItem recent = Ui.Item<ToolStripMenuItem>(next, "menuMain", "menuRecent");
            // The broken line is missing from the menu.
            Assert.Equal(new[] { "New Formula: x * 2", "New Formula: pi * r ^ 2" },
                recent.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));

            // Index 1 is pi * r ^ 2.
            recent.DropDownItems[1].PerformClick();
            FormulaWnd reopened = next.MdiChildren.OfType<FormulaWnd>().Last();
            Assert.Equal("pi * r ^ 2", Ui.Find<TextBox>(reopened, "textFormula").Text);
            Assert.Equal(file, FormMain.RecentFile);
        }

        [Fact]
        public void AGraphLineFollowsAnInput()
        {
            FormMain main = Ui.OpenMain();
            FormulaWnd wnd = Ui.Model(main, "x + y");
            Ui.Set(wnd, "y", "3");
            Ui.Find<Button>(Ui.Input(wnd, "x"), "btnGraph").PerformClick();
            GraphWnd graph = main.MdiChildren.OfType<GraphWnd>().Single();
            ChartCtrl chart = Ui.Find<ChartCtrl>(graph, "chart");
            Assert.Equal("New Formula: x + y", chart.Series[0].LegendText);

            Ui.Set(wnd, "y", "5");
            Ui.Item<ToolStripItem>(graph, "toolGraph", "menuFindRoots").PerformClick();
            // With y = 5, x + y is zero at x = -5, compared to 4 decimals.
            Assert.Equal(-5, chart.Markers.Single().Position.X, 4);
        }
    }
}
