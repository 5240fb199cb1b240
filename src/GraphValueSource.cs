/*
 * Wraps another value source so a formula can be evaluated as a function of one variable. Lookups
 * of that variable return a settable x, and all other names go to the inner source or, while
 * locked, to a snapshot of it. MakeEval compiles the formula against this wrapper once and returns
 * a delegate that stores its argument as x and runs it. Locking copies the inner variables, so
 * later changes to the inner source stay out of the results until the source is relocked.
 */
using System.Collections.Generic;

namespace alvinor
{
    class GraphValueSource : Formula.IValueSource
    {
        public GraphValueSource(Formula.IValueSource inner, string xVar)
        {
            this.xVar = xVar;
            this.inner = inner;
        }

        public Formula.OneArgEvalDelegate MakeEval(Formula formula)
        {
            Formula.EvalDelegate eval = formula.Eval(this);
            return delegate(double d)
            {
                // Every delegate made here writes the same field, so XValue afterwards holds the
                // argument of the most recent call.
                xVal = d;
                return eval();
            };
        }

        public Formula.IValueSource Inner
        {
            get { return inner; }
        }

        public bool Locked
        {
            get { return locked; }
            set
            {
                locked = value;
                // The snapshot is cleared on every set, so unlocking drops it and relocking takes
                // a fresh copy.
                fixedValues.Clear();
                if (value)
                    foreach (KeyValuePair<string, double> v in inner.Vars)
                        fixedValues[v.Key] = v.Value;
            }
        }
        public string XVar
        {
            get { return xVar; }
        }

        public double XValue
        {
            get { return xVal; }
            set { xVal = value; }
        }

        #region IValueSource Members

        double Formula.IValueSource.this[string variable]
        {
            get
            {
                if (variable == xVar) return xVal;
                // While locked, a name that was absent from the snapshot makes the dictionary
                // throw KeyNotFoundException.
                return locked
                    ? fixedValues[variable]
                    : inner[variable];
            }
        }

        IEnumerable<KeyValuePair<string, double>> Formula.IValueSource.Vars
        {
            get { return inner.Vars; }
        }

        #endregion

        private Formula.IValueSource inner;
        private bool locked;
        private string xVar;
        private double xVal = 0;
        private Dictionary<string, double> fixedValues = new Dictionary<string, double>();
    }
}
