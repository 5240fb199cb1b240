/*
 * Holds one lexical unit produced by the tokenizer: its kind, the single value field that kind
 * uses, and its position and length in the input text. Each public constructor chains to the
 * private one, so fields a kind does not use keep neutral defaults such as an empty Ident or
 * Operator.None.
 */
using System;
using System.Linq;
using System.Text;

namespace alvinor.Input
{
    enum TokenType { Identifier, Number, Operator, Grouping, EOL }

    [System.Diagnostics.DebuggerDisplay("{Info}")]
    class Token
    {
        public readonly TokenType Type;
        public readonly string Ident;
        public readonly double Num;
        public readonly Operator Op;
        public readonly Grouping Group;

        /// <summary>
        /// Location is the zero-based index of the token's first character in the input string;
        /// Length is the number of characters it covers.
        /// </summary>
        public readonly int Location;
        public readonly int Length;

        private Token(TokenType type, int location, int length)
        {
            Type = type;
            Ident = string.Empty;
            Num = 0;
            Op = Operator.None;
            Group = Grouping.None;

            Location = location;
            Length = length;
        }
        public Token(string ident, int location) : this(ident, location, ident.Length) { }
        /// <summary>
        /// Takes an explicit length for identifiers whose source text is longer than the name, such
        /// as a bracketed long name.
        /// </summary>
        public Token(string ident, int location, int length) : this(TokenType.Identifier, location, length)
        {
            Ident = ident;
        }

        public Token(double num, int location, int length) : this(TokenType.Number, location, length)
        {
            Num = num;
        }

        public Token(Operator op, int location) : this(TokenType.Operator, location, 1)
        {
            Op = op;
        }
        public Token(Grouping group, int location) : this(TokenType.Grouping, location, 1)
        {
            Group = group;
        }

        /// <summary>
        /// Marks the end of input at index input.Length, one past the last character.
        /// </summary>
        public static Token EOL(int location) { return new Token(TokenType.EOL, location, 1); }


        public string Info { get { return this.ToString(); } }

        /// <summary>
        /// Produces text such as Number: 2.5 or Operator: Plus; an EOL token shows only its type
        /// name.
        /// </summary>
        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();
            ret.Append(Type);

            switch (Type) 
            {
                case TokenType.Identifier:
                    ret.Append(": "+Ident);
                    break;
                case TokenType.Number :
                    ret.Append(": "+Num);
                    break;
                case TokenType.Operator :
                    ret.Append(": "+Op);
                    break;
                case TokenType.Grouping :
                    ret.Append(": "+Group);
                    break;
                case TokenType.EOL :
                    break;
            }
            return ret.ToString();
        }

        public enum Operator { None, Plus, Minus, Multiply, Divide, Power, Modulo }
        public enum Grouping { None, OpenParen, CloseParen }

    }


}
