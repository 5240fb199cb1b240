/*
 * Holds one named formula: its source text, its parse tree and the variable names the parser
 * found, and turns them into an evaluator bound to a value source. Parse fills all three parsed
 * fields together. Save and Load round-trip a "name:formula" string, and NameChanged and
 * FormulaChanged let windows follow renames and recalculations.
 */
using System;
using System.Collections.Generic;

using alvinor.Input;

namespace alvinor
{
	class Formula
	{
		/// <summary>
		/// Supplies variable values by name, and the current name/value pairs, to an evaluator.
		/// </summary>
		public interface IValueSource
		{
			double this[string variable] { get; }
			IEnumerable<KeyValuePair<string, double>> Vars { get; }
		}

		public interface IDynamicSource : IValueSource
		{
			event EventHandler InputsChanged;
		}

		public const string DefaultName = "New Formula";
		string name;
		public event EventHandler NameChanged;

		ParseNode rootNode;
		string formulaStr;

		public Formula()
		{
		}

		public Formula(string name, string expr)
		{
			this.name = name;
			Parse(expr);
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;

				EventHandler evt = NameChanged;
				if (evt != null)
				{
					evt(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Falls back to DefaultName when the name is null or empty, so titles and lists always get
		/// some text.
		/// </summary>
		public string NameOrDefault
		{
			get
			{
				if (!String.IsNullOrEmpty(name))
				{
					return name;
				}

				return DefaultName;
			}
		}

		public void Parse(string formula)
		{
			// Parses first and assigns after, so when Parser.Parse throws, the formula keeps its
			// previous text, variables and tree.
			ParseNode parsed = Parser.Parse(formula);
			formulaStr = formula;
			variables = parsed.Variables;
			rootNode = parsed;
		}

		public string FormulaString
		{
			get { return formulaStr; }
		}

		/// <summary>
		/// Truncates only the formula part: with formulaLength 4, "x + y ^ 4" becomes "x + " while
		/// the name stays whole.
		/// </summary>
		public string FormatNameAndFormula(int formulaLength)
		{
			string myFormula = FormulaString;

			// don't show ridiculously long formulas in the MRU list
			if (myFormula.Length > formulaLength)
			{
				myFormula = myFormula.Substring(0, formulaLength);
			}

			return NameOrDefault + ": " + myFormula;
		}

		public event EventHandler FormulaChanged;
		public void OnFormulaChanged()
		{
			EventHandler handler = FormulaChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		string[] variables;
		public string[] Variables
		{
			get
			{
				return variables;
			}
		}

		public delegate double EvalDelegate();
		/// <summary>
		/// Returns a delegate built by the parse tree for src rather than a number; FormulaWnd
		/// keeps it and calls it on each refresh.
		/// </summary>
		public EvalDelegate Eval(IValueSource src)
		{
			return rootNode.Eval(src);
		}

		public delegate double OneArgEvalDelegate(double arg);

		public string Save()
		{
			// "name" + ":" + "x + y ^ 4"
			return name + ":" + formulaStr;
		}

		/// <summary>
		/// Splits at the first colon: "area:pi * r ^ 2" gives name "area" and formula "pi * r ^ 2".
		/// ":x" leaves the name null, which is what Save writes for a nameless formula. No colon
		/// throws FormatException.
		/// </summary>
		public static Formula Load(string str)
		{
			int colon = str.IndexOf(':');
			if (colon == -1)
			{
				throw new FormatException();
			}

			Formula myFormula = new Formula(null, str.Substring(colon + 1));

			if (colon != 0)
			{
				myFormula.name = str.Substring(0, colon);
			}

			return myFormula;
		}

		/// <summary>
		/// Reparses the saved text instead of sharing the parse tree, and copies no event
		/// subscribers.
		/// </summary>
		public Formula Clone()
		{
			return new Formula(this.name, this.formulaStr);
		}

		public override string ToString()
		{
			return rootNode.ToString();
		}
	}
}
