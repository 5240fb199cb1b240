/*
 * Splits a formula string into tokens on demand. Tokenize is an iterator, so characters are
 * scanned only as Get advances it, and an InvalidInputException for a bad character is raised at
 * that point rather than when the tokenizer is built. A sequence that finishes normally ends with
 * an EOL token, which Get keeps returning once reached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace alvinor.Input
{
    class Tokenizer
    {
        private IEnumerator<Token> tokens;
        private string input;


        public Tokenizer(string input)
        {
            this.input = input;
            
            tokens = Tokenize().GetEnumerator();
            // Without this MoveNext, Current would hold no token for the first Peek or Get.
            tokens.MoveNext();
        }

        public Token Peek() { return tokens.Current; }
        public Token Get()
        {
            Token ret = tokens.Current;

            // Stops at EOL, so calls past the end return the EOL token again instead of running
            // off the sequence.
            if (tokens.Current.Type != TokenType.EOL)
                tokens.MoveNext();

            return ret;
            
        }


        private IEnumerable<Token> Tokenize()
        {
            
            // Each branch leaves i on the last character it consumed, and the shared i++ at the
            // bottom then steps past it.
            for (int i = 0; i < input.Length; )
            {
                var lastChar = input[i];

                if (char.IsWhiteSpace(lastChar))
                {
                    i++;
                    continue;
                }

                if (char.IsDigit(lastChar)){

                    int start = i++;

                    // Digits and points are taken greedily, so 1.2.3 is read as one piece and then
                    // rejected by TryParse.
                    while (i < input.Length && (char.IsDigit(input[i]) || input[i] == '.'))
                        i++;

                    // An exponent is e or E, an optional minus and digits. If no digit follows, i
                    // falls back to just before the e, so 2e reads as 2 followed by the identifier
                    // e. A plus sign is not taken, so 1e+5 splits into 1, e, + and 5.
                    if (i < input.Length && (input[i] == 'e' || input[i] == 'E'))
                    {
                        i++;

                        int expstart = i;

                        if (i < input.Length && input[i] == '-')
                            i++;

                        while (i < input.Length && char.IsDigit(input[i]))
                            i++;

                        if (!char.IsDigit(input[i - 1]))
                            i = expstart - 1;
                    }

                    string num = input.Substring(start, i-start);
                    double numval;
                    // The point is the decimal mark on every machine, whatever its culture.
                    if(!double.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out numval))
                        throw new InvalidInputException(num+" is not a valid number.", start, num.Length);

                    i--; // we don't want to move to the next character
                    yield return new Token(numval, start, num.Length);

                }else if (char.IsLetter(lastChar))
                {
                    int start = i;
                    while(i<input.Length && char.IsLetter(input[i]))
                        i++;
                    string ident = input.Substring(start, i-start);
                    i--;

                    // If the whole letter run names neither a function nor a constant, only its
                    // first letter becomes the identifier and scanning resumes after it, so xy
                    // yields x and y as two tokens.
                    if (Function.GetFunction(ident) == null && Constant.GetConstant(ident)== null)
                    {
                        ident = new string(input[start], 1);
                        i = start;
                    }

                    yield return new Token(ident, start);

                }else if (lastChar == '[' && i < input.Length-1 && char.IsLetter(input[i+1]))
                {
                    
                    // A '[' not followed by a letter falls through to the switch and is rejected.
                    // The token's Length runs from the '[' up to, but not including, the ']'.
                    int start = i;
                    i++;
                    while (i < input.Length && char.IsLetterOrDigit(input[i]))
                        i++;

                    if (i >= input.Length)
                        throw new InvalidInputException("Missing close bracket for long variable name.", start, i - start);

                    if (input[i] != ']')
                        throw new InvalidInputException("Long variable names must contain only letters and numbers.", start, i - start);

                    // The name excludes both brackets; i stays on the ']' so the shared increment
                    // skips it.
                    string ident = input.Substring(start + 1, i - start - 1);

                    yield return new Token(ident, start, (i - start));
                }else switch (lastChar)
                    {
                        case '+' : 
                            yield return new Token(Token.Operator.Plus, i);
                            break;
                        case '-' :
                            yield return new Token(Token.Operator.Minus, i);
                            break;
                        case '*' :
                            yield return new Token(Token.Operator.Multiply, i);
                            break;
                        case '/' :
                            yield return new Token(Token.Operator.Divide, i);
                            break;
                        case '^' :
                            yield return new Token(Token.Operator.Power, i);
                            break;
                        case '%' :
                            yield return new Token(Token.Operator.Modulo, i);
                            break;
                        case '(' :
                            yield return new Token(Token.Grouping.OpenParen, i);
                            break;
                        case ')' :
                            yield return new Token(Token.Grouping.CloseParen, i);
                            break;
                        // '=' gets its own message because only the right-hand side of a formula
                        // is accepted.
                        case '=' :
                            throw new InvalidInputException("'=' is not a valid formula element. Please enter only the right side of the formula.", i, 1);
                        default :
                            throw new InvalidInputException("'"+lastChar+"' is not a valid formula element.", i, 1);
                    }
                
                    i++;
            }

            // eof
            yield return Token.EOL(input.Length);

        }
    }
}
