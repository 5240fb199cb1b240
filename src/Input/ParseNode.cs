/*
 * Represents a parsed formula as a tree of nodes and turns it into a compiled evaluator. Each
 * node's Eval first calls Eval on its children, then returns a closure that calls their closures.
 * The tree is therefore walked once at build time, and each later call of the returned delegate
 * only runs the nested lambdas, reading variables from the value source at that moment. Variables
 * gathers the names used below a node, and ToString prints the tree fully parenthesized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace alvinor.Input
{
    [System.Diagnostics.DebuggerDisplay("{ToString()}")]
    abstract class ParseNode
    {
        /// <summary>
        /// Collects names through GetVariables, which in composite nodes reads each child's
        /// Variables, then removes repeats in place while keeping first-occurrence order; for
        /// example x, y, x gives x, y.
        /// </summary>
        public string[] Variables
        {
            get
            {
                List<string> vars = new List<string>(GetVariables());

                // remove duplicates

                for (int i = 0; i < vars.Count - 1; i++)
                {
                    for (int j = i + 1; j < vars.Count; j++)
                    {
                        if (vars[j] == vars[i])
                        {
                            vars.RemoveAt(j);
                            // Steps back because RemoveAt shifted the next element into index j;
                            // without this, two adjacent duplicates would leave one behind.
                            j--;
                        }
                    }
                }

                return vars.ToArray();
            }
        }

        /// <summary>
        /// Builds the evaluator once; the returned delegate can be called many times, each time
        /// reading current values from src.
        /// </summary>
        public abstract Formula.EvalDelegate Eval(Formula.IValueSource src);
        protected abstract IEnumerable<string> GetVariables();
    }

    class BinaryOpNode : ParseNode
    {
        public readonly Operator Op;
        public readonly ParseNode Arg1;
        public readonly ParseNode Arg2;

        /// <summary>
        /// Maps the tokenizer's operator to this node's own enum, which has the same member names
        /// but is a separate type; Token.Operator.None throws.
        /// </summary>
        public BinaryOpNode(Token tok, ParseNode arg1, ParseNode arg2)
        {
            switch (tok.Op)
            {
                case Token.Operator.Plus:
                    Op = Operator.Plus;
                    break;
                case Token.Operator.Minus:
                    Op = Operator.Minus;
                    break;
                case Token.Operator.Multiply:
                    Op = Operator.Multiply;
                    break;
                case Token.Operator.Divide:
                    Op = Operator.Divide;
                    break;
                case Token.Operator.Power:
                    Op = Operator.Power;
                    break;
                case Token.Operator.Modulo:
                    Op = Operator.Modulo;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            Arg1 = arg1;
            Arg2 = arg2;
        }

        public BinaryOpNode(Operator op, ParseNode arg1, ParseNode arg2)
        {
            this.Op = op;
            Arg1 = arg1;
            Arg2 = arg2;

        }

        public override Formula.EvalDelegate Eval(Formula.IValueSource src)
        {
            // Both children are compiled once here and captured by the returned lambda, so running
            // the lambda walks no tree.
            var arg1 = Arg1.Eval(src);
            var arg2 = Arg2.Eval(src);


            switch (Op)
            {
                case Operator.Plus :
                    return () => arg1() + arg2();
                case Operator.Minus :
                    return () => arg1() - arg2();
                case Operator.Multiply:
                    return () => arg1() * arg2();
                case Operator.Divide :
                    return () =>
                    {
                        // The divisor is computed first; a zero divisor gives NaN instead of an
                        // infinity, and the dividend is then not evaluated at all, so 1 / (x - x)
                        // yields NaN.
                        var d = arg2();
                        if (d == 0)
                            return double.NaN;
                        else
                            return arg1() / d;
                    };
                case Operator.Power :
                    return () => Math.Pow(arg1(), arg2());
                case Operator.Modulo:
                    return () =>
                    {
                        // Same zero check as division: x % 0 yields NaN and skips the left
                        // operand.
                        var d = arg2();
                        if (d == 0)
                            return double.NaN;

                        return arg1() % d;
                    };
                default :
                    throw new InvalidOperationException();
            }
        }

        protected override IEnumerable<string> GetVariables()
        {
            foreach (var v in Arg1.Variables)
                yield return v;
            foreach (var v in Arg2.Variables)
                yield return v;
        }

        /// <summary>
        /// Wraps each binary operation in its own parentheses, spacing +, -, * and / but not ^ or
        /// %, so x + y^2 prints as (x + (y^2)).
        /// </summary>
        public override string ToString()
        {
            string opstr;
            switch (Op)
            {
                case Operator.Plus : opstr = " + "; break;
                case Operator.Minus: opstr = " - "; break;
                case Operator.Multiply: opstr = " * "; break;
                case Operator.Divide: opstr = " / "; break;
                case Operator.Power: opstr="^"; break;
                case Operator.Modulo: opstr="%"; break;
                default :
                    throw new InvalidOperationException();
            }
            return "("+Arg1.ToString()+opstr+Arg2.ToString()+")";
        }
        public enum Operator { None, Plus, Minus, Multiply, Divide, Power, Modulo }
    }

    class UnaryOpNode : ParseNode
    {
        public readonly Operator Op;
        public readonly ParseNode Arg;

        public UnaryOpNode(Operator op, ParseNode arg)
        {
            Op = op;
            Arg = arg;
        }
        public override Formula.EvalDelegate Eval(Formula.IValueSource src)
        {
            var arg = Arg.Eval(src);

            if (Op == Operator.Negate)
            {
                // Negates by multiplying by -1; any other operator, including None, throws when
                // Eval is called.
                return () => -1 * arg();
            }

            throw new InvalidOperationException();
        }

        protected override IEnumerable<string> GetVariables()
        {
            foreach (var v in Arg.Variables)
                yield return v;
        }
        public override string ToString()
        {
            var innerarg = Arg.ToString();

            if (Op == Operator.Negate)
                return "(-"+innerarg+")";
            
            throw new InvalidOperationException();
        }


        public enum Operator { None, Negate }

    }
    class FunctionNode : ParseNode
    {
        public readonly Function Func;
        public readonly ParseNode Arg;

        public FunctionNode(Function func, ParseNode arg)
        {
            Func = func;
            Arg = arg;
        }

        public override Formula.EvalDelegate Eval(Formula.IValueSource src)
        {
            var arg = Arg.Eval(src);
            // The argument is evaluated on each call and its result passed to the function's
            // Compute.
            return () => Func.Compute(arg());
        }

        protected override IEnumerable<string> GetVariables()
        {
            foreach (var v in Arg.Variables)
                yield return v;
        }

        public override string ToString()
        {
            // The function's description is a template in which each {x} is replaced by the
            // argument's text; the result is wrapped in parentheses.
            return "("+this.Func.Description.Replace("{x}", this.Arg.ToString())+")";
        }
    }

    class VariableNode : ParseNode
    {
        public readonly string Name;

        public VariableNode(string name)
        {
            Name = name;
        }

        public override Formula.EvalDelegate Eval(Formula.IValueSource src)
        {
            // The lookup runs inside the lambda, so each call sees the value src holds then, not
            // at build time.
            return () => src[Name];
        }

        protected override IEnumerable<string> GetVariables()
        {
            yield return Name;
        }
        public override string ToString()
        {
            return Name;
        }
    }

    class ConstantNode : ParseNode
    {
        public readonly Constant Constant;

        public ConstantNode(Constant c)
        {
            this.Constant = c;
        }

        public override Formula.EvalDelegate Eval(Formula.IValueSource src)
        {
            return () => this.Constant.Value;
        }

        protected override IEnumerable<string> GetVariables()
        {
            yield break;
        }

        public override string ToString()
        {
            // Shows five significant digits followed by an ellipsis, so a value of 1.23456789
            // prints as 1.2346....
            return this.Constant.Value.ToString("g5") + "...";
        }
    }


    class NumberNode : ParseNode
    {
        public readonly double Value;

        public NumberNode(double number)
        {
            Value = number;
        }

        public override Formula.EvalDelegate Eval(Formula.IValueSource src)
        {
            return () => Value;
        }

        protected override IEnumerable<string> GetVariables()
        {
            yield break;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
