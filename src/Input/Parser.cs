/*
 * Turns a formula string into a tree of ParseNode objects by recursive descent over a Tokenizer,
 * with one method for each production of the grammar in GoryDetails. Each method peeks at the next
 * token to decide whether to continue and calls Get to consume it, so it leaves the tokenizer at
 * the first token it did not use. Binary operators become BinaryOpNode, prefix function names wrap
 * their argument in FunctionNode, and Term resolves names to constants or variables. Errors throw
 * InvalidInputException carrying the offending token.
 */
using System;
using System.Collections.Generic;

namespace alvinor.Input
{
    class Parser
    {
        public const string GoryDetails = @"The expression grammar is given below. Normal operator precedence and associativity 
applies; everything is left-associative except exponentiation and function application.
The 'subpart' production supports implicit multiplication when two 'thing' productions are
juxtaposed (e.g. 2x -> 2*x). Implicit multiplication binds more tightly than explicit
multiplication, so 2^2*x is not the same as 2^2x. Implicit multiplication cannot involve
negated quantities (e.g. x-y is interpreted as y subtracted from x, not x * -y).

When in doubt, add parentheses to make it clear what you're trying to accomplish.

Formula grammar:
  expr -> { factor [+-] }* factor
  factor -> { part [/*%] }* part
  part -> { function }* subpart
  subpart -> { thing }+
  thing -> stuff { '^' subpart }?
  stuff -> -? term
  term -> symbol | number | '(' expr ')'
";

        /// <summary>
        /// Creates a new Parser for each call, because the tokenizer position is instance state.
        /// </summary>
        public static ParseNode Parse(string input)
        {
            Parser parser = new Parser(input);
            return parser.Parse();
        }

        private Tokenizer tokens;
        private Parser(string input)
        {
            tokens = new Tokenizer(input);
        }

        /// <summary>
        /// After a full expression the next token must be end of line. A leftover close parenthesis
        /// gets its own error message.
        /// </summary>
        private ParseNode Parse()
        {
            ParseNode left = Expr();
            Token next = tokens.Peek();
            if (next.Type != TokenType.EOL)
            {
                if (next.Type == TokenType.Grouping && next.Group == Token.Grouping.CloseParen)
                    throw new InvalidInputException("Mismatched parentheses: close parenthesis has no matching open parenthesis.", next);
                else
                    throw new InvalidInputException("Invalid formula.", next);
            }
            return left;
        }

        /// <summary>
        /// Builds a left-leaning tree, so 1-2-3 becomes (1-2)-3.
        /// </summary>
        private ParseNode Expr()
        {
            ParseNode left = Factor();
            Token next = tokens.Peek();
            while (next.Type == TokenType.Operator && (next.Op == Token.Operator.Plus || next.Op == Token.Operator.Minus))
            {
                tokens.Get();
                ParseNode right = Factor();
                left = new BinaryOpNode(next, left, right);
                next = tokens.Peek();
            }
            return left;
        }

        private ParseNode Factor()
        {
            ParseNode left = Part();
            Token next = tokens.Peek();
            while (next.Type == TokenType.Operator &&
                   (next.Op == Token.Operator.Multiply || next.Op == Token.Operator.Divide || next.Op == Token.Operator.Modulo))
            {
                tokens.Get();
                // The right side is a Part, so the loop groups a/b/c as (a/b)/c, left to right as
                // the grammar text says.
                ParseNode right = Part();
                left = new BinaryOpNode(next, left, right);
                next = tokens.Peek();
            }
            return left;
        }

        /// <summary>
        /// Collects leading function names, then nests them with the first name outermost: "sin cos
        /// x" becomes sin(cos(x)). The argument is a whole Subpart, so "sin 2x" is sin(2*x). An
        /// identifier that is not a function ends the loop and is parsed as a term.
        /// </summary>
        private ParseNode Part()
        {
            Token next = tokens.Peek();
            List<Function> functions = null;
            while (next.Type == TokenType.Identifier)
            {
                Function func = Function.GetFunction(next.Ident);
                if (func == null)
                    break;

                tokens.Get();
                if (functions == null)
                    functions = new List<Function>();
                functions.Add(func);
                next = tokens.Peek();
            }

            ParseNode subpart = Subpart();
            if (functions != null)
            {
                FunctionNode funcNode = new FunctionNode(functions[functions.Count - 1], subpart);
                for (int i = functions.Count - 2; i >= 0; i--)
                {
                    funcNode = new FunctionNode(functions[i], funcNode);
                }
                return funcNode;
            }
            return subpart;
        }

        /// <summary>
        /// Implicit multiplication continues while the next token can begin a term. An operator
        /// token such as minus stops it, so x-y is subtraction. A function name here reaches Term
        /// and is rejected, so "2 sin x" throws.
        /// </summary>
        private ParseNode Subpart()
        {
            ParseNode left = Thing();
            Token next = tokens.Peek();
            while (next.Type == TokenType.Identifier || next.Type == TokenType.Number ||
                   (next.Type == TokenType.Grouping && next.Group == Token.Grouping.OpenParen))
            {
                ParseNode right = Thing();
                left = new BinaryOpNode(BinaryOpNode.Operator.Multiply, left, right);
                next = tokens.Peek();
            }
            return left;
        }

        /// <summary>
        /// The exponent is parsed as a Part, which recurses back through Thing, so powers group
        /// right to left: 2^3^2 is 2^(3^2), and 2^2x is 2^(2x).
        /// </summary>
        private ParseNode Thing()
        {
            ParseNode left = Stuff();
            Token next = tokens.Peek();
            if (next.Type == TokenType.Operator && next.Op == Token.Operator.Power)
            {
                tokens.Get();
                ParseNode right = Part();

                return new BinaryOpNode(next, left, right);
            }

            return left;
        }

        /// <summary>
        /// At most one leading minus is taken; a second one reaches Term and throws. Negation sits
        /// below the power, so -2^2 parses as (-2)^2.
        /// </summary>
        private ParseNode Stuff()
        {
            Token next = tokens.Peek();
            bool negate = false;
            if (next.Type == TokenType.Operator && next.Op == Token.Operator.Minus)
            {
                tokens.Get();
                negate = true;
            }
            ParseNode term = Term();
            if(negate)
            {
                // A negated number literal is folded into the number instead of adding a node.
                if (term is NumberNode)
                    return new NumberNode(((NumberNode)term).Value * -1);
                else
                    return new UnaryOpNode(UnaryOpNode.Operator.Negate, term);
            }
            return term;
        }

        /// <summary>
        /// Always consumes exactly one token first. Input that ends after an operator, as in "2+",
        /// reaches the final throw with the end-of-line token.
        /// </summary>
        private ParseNode Term()
        {
            Token token = tokens.Get();
            if (token.Type == TokenType.Grouping && token.Group == Token.Grouping.OpenParen)
            {
                Token parenToken = token;
                ParseNode result = Expr();
                token = tokens.Get();
                // The error points at the opening parenthesis, not at the token found where the
                // close should be.
                if (token.Type != TokenType.Grouping || token.Group != Token.Grouping.CloseParen)
                    throw new InvalidInputException("Mismatched parentheses: open parenthesis has no matching close parenthesis.", parenToken);

                return result;
            }

            if (token.Type == TokenType.Identifier)
            {
                // Function names are reserved, so one used where a value is expected is an error.
                // Other identifiers become constants when known and variables otherwise.
                if (Function.GetFunction(token.Ident) != null)
                    throw new InvalidInputException("Can't use " + token.Ident + " as a variable name.", token);

                Constant con = Constant.GetConstant(token.Ident);
                if (con != null)
                    return new ConstantNode(con);

                return new VariableNode(token.Ident);
            }

            if (token.Type == TokenType.Number)
            {
                return new NumberNode(token.Num);
            }

            throw new InvalidInputException("Expected a variable, number, or subexpression", token);
        }
    }
}
