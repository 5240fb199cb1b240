/*
 * Checks the formula pipeline from tokenizing through parsing, evaluation and save/load, plus the
 * ValueFinder searches over sampled curves. Eval builds an unnamed Formula and evaluates it with
 * only x bound, using the Values dictionary as the value source. Error expects Parser.Parse to
 * throw and returns the exception so its message, offset and length can be checked. Range produces
 * evenly spaced samples, which the ValueFinder tests pass together with the matching y values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alvinor.Input;
using Xunit;

namespace alvinor.Tests
{
    public class RulesTests
    {
        class Values : Dictionary<string, double>, Formula.IValueSource
        {
            /// <summary>
            /// The dictionary serves as its own list of variable name and value pairs.
            /// </summary>
            IEnumerable<KeyValuePair<string, double>> Formula.IValueSource.Vars { get { return this; } }
        }

        static double Eval(string formula, double x = 0)
        {
            // Eval returns a delegate, which is invoked at once.
            return new Formula(null, formula).Eval(new Values { { "x", x } })();
        }

        static InvalidInputException Error(string formula)
        {
            return Assert.Throws<InvalidInputException>(() => Parser.Parse(formula));
        }

        static string Tokens(string input)
        {
            Tokenizer tokens = new Tokenizer(input);
            List<string> read = new List<string>();
            // Tokens are read until EOL, and each one is rendered as its text, start offset and
            // length.
            for (Token tok = tokens.Get(); tok.Type != TokenType.EOL; tok = tokens.Get())
                read.Add(tok + "@" + tok.Location + "+" + tok.Length);
            return string.Join(" ", read);
        }

        [Fact]
        public void TheTokenizerSplitsNamesAndNumbers()
        {
            // Adjacent letters split into single-letter names, while a bracketed name is one
            // identifier whose span of 5 includes the brackets.
            Assert.Equal("Identifier: x@0+1 Identifier: y@1+1 Identifier: sin@3+3 Identifier: fred@7+5",
                Tokens("xy sin [fred]"));
            // "2e" reads as 2 followed by the name e, but "2e-3" reads as the exponent form 0.002.
            Assert.Equal("Number: 2@0+1 Identifier: e@1+1 Number: 0.002@3+4", Tokens("2e 2e-3"));
            Assert.Equal("Operator: Modulo@0+1 Grouping: OpenParen@1+1", Tokens("%("));
        }

        [Fact]
        public void TheTokenizerRejectsWhatIsNoFormulaElement()
        {
            InvalidInputException ex = Error("1 + 1.2.3");
            // The offset of 4 and length of 5 cover the whole "1.2.3".
            Assert.Equal(new object[] { "1.2.3 is not a valid number.", 4, 5 }, new object[] { ex.Message, ex.Offset, ex.Length });
            Assert.StartsWith("'=' is not a valid formula element.", Error("y = x").Message);
            Assert.Equal("'#' is not a valid formula element.", Error("x#").Message);
            Assert.Equal("Missing close bracket for long variable name.", Error("[fred").Message);
            Assert.Equal("Long variable names must contain only letters and numbers.", Error("[fr ed]").Message);
        }

        [Fact]
        public void ProductsAndQuotientsGroupFromTheLeft()
        {
            // Left grouping gives (8/4)/2 = 1, (8/2)*4 = 16 and (10 % 4) * 2 = 4.
            Assert.Equal(new[] { 1.0, 16, 4 }, new[] { Eval("8/4/2"), Eval("8/2*4"), Eval("10 % 4 * 2") });
        }

        [Fact]
        public void ThePrecedenceRulesOfTheGrammar()
        {
            Assert.Equal("((2^2) * x)", Parser.Parse("2^2*x").ToString());
            // An implicit product binds tighter than ^ on its right, and ^ groups from the right.
            // Named functions apply before +, and unary minus applies before an implicit product.
            Assert.Equal("(2^(2 * x))", Parser.Parse("2^2x").ToString());
            Assert.Equal("(2^(3^2))", Parser.Parse("2^3^2").ToString());
            Assert.Equal("(x - y)", Parser.Parse("x-y").ToString());
            Assert.Equal("((sine of (cosine of x)) + -2)", Parser.Parse("sin cos x + -2").ToString());
            Assert.Equal("((-x) * 3.1416...)", Parser.Parse("-x PI").ToString());
            // Each variable is listed once, in order of first appearance.
            Assert.Equal(new[] { "x", "y" }, Parser.Parse("x + y * x").Variables);
        }

        [Fact]
        public void TheParserReportsWhereAFormulaBreaks()
        {
            InvalidInputException ex = Error("(x + 1");
            Assert.Equal(new object[] { "Mismatched parentheses: open parenthesis has no matching close parenthesis.", 0, 1 },
                new object[] { ex.Message, ex.Offset, ex.Length });
            ex = Error("x + 1)");
            // Offset 5 points at the unmatched close parenthesis.
            Assert.Equal(new object[] { "Mismatched parentheses: close parenthesis has no matching open parenthesis.", 5 },
                new object[] { ex.Message, ex.Offset });
            Assert.Equal("Can't use sin as a variable name.", Error("x sin").Message);
            ex = Error("x +");
            Assert.Equal(new object[] { "Expected a variable, number, or subexpression", 3 }, new object[] { ex.Message, ex.Offset });
        }

        [Fact]
        public void EvaluationGivesNaNForAZeroDivisorAndOutsideADomain()
        {
            // Eval binds x to 0, so 1/0 and 5 % 0 give NaN rather than infinity, and sqrt(-1)
            // gives NaN.
            Assert.True(double.IsNaN(Eval("1 / x")));
            Assert.True(double.IsNaN(Eval("5 % x")));
            Assert.True(double.IsNaN(Eval("sqrt(x - 1)")));
            Assert.Equal(180, Eval("todeg pi"), 9);
        }

        [Fact]
        public void AFormulaIsSavedAndLoadedWithItsName()
        {
            Formula area = Formula.Load(new Formula("Area", "pi*r^2").Save());
            Assert.Equal(new[] { "Area", "pi*r^2" }, new[] { area.Name, area.FormulaString });
            // An empty name before the colon loads as null. Text without a colon throws
            // FormatException, and a bad formula after the name throws the parser's error.
            Assert.Null(Formula.Load(":x").Name);
            Assert.Throws<FormatException>(() => Formula.Load("x"));
            Assert.Throws<InvalidInputException>(() => Formula.Load("a:x +"));
            // With 4 as the argument, the formula part is cut to "pi*r".
            Assert.Equal("Area: pi*r", area.FormatNameAndFormula(4));
        }

        static double[] Range(double from, double to, int count)
        {
            // Both ends are included, so Range(-10, 10, 201) steps by 0.1.
            return Enumerable.Range(0, count).Select(i => from + (to - from) * i / (count - 1)).ToArray();
        }

        /// <summary>
        /// Left -10, top 10, width 20 and height 20 cover -10..10 on both axes.
        /// </summary>
        static readonly RectangleD View = new RectangleD(-10, 10, 20, 20);

        [Fact]
        public void TheValueFinderNarrowsMinimumsMaximumsAndRootsOnTheView()
        {
            Formula.OneArgEvalDelegate f = x => (x - 1.3) * (x - 1.3) - 2;
            double[] xs = Range(-10, 10, 201), ys = xs.Select(x => f(x)).ToArray();
            PointD min = ValueFinder.FindMins(f, View, xs, ys).Single();
            Assert.Equal(new[] { 1.3, -2 }, new[] { Math.Round(min.X, 5), Math.Round(min.Y, 5) });
            Assert.Empty(ValueFinder.FindMaxes(f, View, xs, ys));
            // This view covers only x -10..-5 and y 10..5, which leaves the minimum at (1.3, -2)
            // outside it.
            Assert.Empty(ValueFinder.FindMins(f, new RectangleD(-10, 10, 5, 5), xs, ys));
            // The roots 1.3 ± sqrt 2 fall between samples, so they are matched only after
            // narrowing.
            Assert.Equal(new[] { Math.Round(1.3 - Math.Sqrt(2), 5), Math.Round(1.3 + Math.Sqrt(2), 5) },
                ValueFinder.FindRoots(f, View, xs, ys).Select(p => Math.Round(p.X, 5)));

            Formula.OneArgEvalDelegate g = x => -Math.Abs(x - 0.27) + 3;
            ys = xs.Select(x => g(x)).ToArray();
            // The peak at 0.27 lies between the samples 0.2 and 0.3 and is narrowed to its exact
            // place.
            Assert.Equal(0.27, Math.Round(ValueFinder.FindMaxes(g, View, xs, ys).Single().X, 5));
        }

        [Fact]
        public void TheValueFinderTellsJumpsFromSteepRises()
        {
            Formula.OneArgEvalDelegate step = x => x < 0.37 ? 0 : 5;
            double[] xs = Range(-10, 10, 201);
            // The step between the samples 0.3 and 0.4 is reported at 0.37.
            Assert.Equal(0.37, Math.Round(ValueFinder.FindJumps(step, -10, 10, xs, xs.Select(x => step(x)).ToList()).Single(), 5));

            Formula.OneArgEvalDelegate steep = x => 50 * x;
            // A steep line with a slope of 50 is continuous, so no jump is reported. The step is
            // also not reported when the range -10..0 stops short of it, or when only one sample
            // is given.
            Assert.Empty(ValueFinder.FindJumps(steep, -10, 10, xs, xs.Select(x => steep(x)).ToList()));
            Assert.Empty(ValueFinder.FindJumps(step, -10, 0, xs, xs.Select(x => step(x)).ToList()));
            Assert.Empty(ValueFinder.FindJumps(step, -10, 10, new[] { 1.0 }, new[] { 0.0 }));
        }
    }
}
