/*
 * Turns a formula's token stream into a syntax tree by recursive descent, with one token of
 * lookahead held in _currentToken. Parse reads definitions until end of input. Each definition's
 * lower-cased name picks a Parse* method, which records the start offset and the name and then
 * hands off to a Create* method or builds the node itself. Arguments are read by small helpers
 * (Expect, Skip, Peek, ParseString, ParseInt and others) that all move the same lookahead token
 * forward. The lookahead has to stay on a name while its FormulaName is built, and only then is
 * the name consumed. Errors are thrown as FormulaSyntaxErrorException with the offset of the
 * offending token and, for unknown names, close keyword suggestions.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Plugin.SearchField.Formula.Extractor;
using Gallerel.Plugin.SearchField.Formula.FormulaParser.AST;
using Gallerel.Plugin.SearchField.Formula.FormulaParser.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Plugin.SearchField.Formula.FormulaParser
{

    /// <summary>
    /// A mutable struct: its position lives in _currentToken, so parse callbacks receive it by ref
    /// and advance this instance rather than a copy.
    /// </summary>
    internal struct ParserContext : IDisposable
    {
        /// <summary>
        /// Lexer that yields one token at a time, each read from a given offset in _source.
        /// </summary>
        private readonly ILexer _lexer;
        private readonly ISource _source;
        /// <summary>
        /// The lookahead token, which is not yet consumed. Its End is the offset the next Lex call
        /// starts from, and GetLocation uses it as the end of new nodes.
        /// </summary>
        private Token _currentToken;

        public ParserContext(ISource source, ILexer lexer)
        {
            _source = source;
            _lexer = lexer;
            // Lexes the first token at once, so _currentToken is valid before any parse method
            // runs.
            _currentToken = _lexer.Lex(source);
        }

        /// <summary>
        /// Holds no resources; the method body is empty.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Entry point, which parses the whole source as a sequence of definitions.
        /// </summary>
        public FormulaExpression Parse()
        {
            return ParseExpression();
        }

        private void Advance()
        {
            // Lexes the next token starting where the current one ends, so each token is consumed
            // exactly once.
            _currentToken = _lexer.Lex(_source, _currentToken.End);
        }
        /// <summary>
        /// Reads the open token and then items up to the close token, which is consumed too. The
        /// list is created on the first item only, so "()" returns null rather than an empty list.
        /// </summary>
        private List<T> Any<T>(TokenKind open, ParserContext.ParseCallback<T> next, TokenKind close)
        where T : ASTNode
        {
            Expect(open);
            List<T> list = null;
            while (!Skip(close))
            {
                List<T> list1 = list;
                if (list == null)
                {
                    list1 = new List<T>();
                    list = list1;
                }
                list1.Add(next(ref this));
            }
            // Null when no items came between open and close.
            return list;
        }
        /// <summary>
        /// The end comes from the lookahead token; once all definitions are read, that is the EOF
        /// token.
        /// </summary>
        private FormulaExpression CreateFormulaExpression(int start, List<ASTNode> definitions)
        {
            return new FormulaExpression()
            {
                Location = new FormulaLocation(start, _currentToken.End),
                Definitions = definitions
            };
        }
        /// <summary>
        /// Shape name(definition [true|false]), used by count, sum, min, max, avg and length. The
        /// name is read by the caller, so the NAME token is consumed here before the parenthesis.
        /// </summary>
        private ASTNode CreateContentOptionalOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseDefinition());
            // After the definition, a bare name may only be the flag true or false. Any other name
            // is a syntax error, and a non-name falls through to the closing parenthesis check.
            if (Peek(TokenKind.NAME))
            {
                Token token = _currentToken;
                // The test is case-sensitive, so "True" is rejected here even though operation
                // names match in any case.
                if (IsBooleanValue(token))
                    list.Add(ParseBooleanValue(token));
                else
                    throw new FormulaSyntaxErrorException($"Unexpected {_currentToken}", _source, _currentToken.Start);
            }
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }
        /// <summary>
        /// Exact, case-sensitive match on the token text; the token kind is not checked here, so
        /// callers test Peek(NAME) first.
        /// </summary>
        private static bool IsBooleanValue(Token token)
        {
            string tokenValue = token.Value;
            return "true".Equals(tokenValue) || "false".Equals(tokenValue);
        }

        /// <summary>
        /// Shape name(definition ['string']), used by tolowercase, touppercase and removebom. The
        /// second argument counts only when the next token is a STRING.
        /// </summary>
        private ASTNode CreateContentOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseDefinition());
            if (Peek(TokenKind.STRING))
            {
                list.Add(ParseString());
            }
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }

        /// <summary>
        /// Shape name('expression' definition), used by xpath, xpath2, regex, jsonpath and
        /// jsonpathkey. The string comes first and the source definition second.
        /// </summary>
        private ASTNode CreateExpressionContentOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseString());
            list.Add(ParseDefinition());

            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }
        /// <summary>
        /// Shape name('string' 'string' definition), used by regexgroup: two string arguments
        /// followed by the definition they apply to.
        /// </summary>
        private ASTNode CreateExpressionParameterContentOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseString());
            list.Add(ParseString());
            list.Add(ParseDefinition());
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }

        /// <summary>
        /// Parses name(p1 p2 ...) with one or more parameters of any kind that ParseParameter
        /// accepts; used by concat.
        /// </summary>
        private ASTNode CreateMultiParameterOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            // Many needs at least one parameter and reads them one after another until the closing
            // parenthesis; it consumes no separator token itself.
            list.AddRange(
            Many(TokenKind.PAREN_L, (ref ParserContext context) => context.ParseParameter(), TokenKind.PAREN_R)
            );

            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }

        /// <summary>
        /// Like the multi-parameter form, but a trailing true/false flag may close the list; used
        /// by startswith, endswith, equal and notequal.
        /// </summary>
        private ASTNode CreateMultiParameterOperationOptionalBooleanDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            // Both callbacks get the context by ref so they advance this struct, not a copy
            // captured by the lambda.
            list.AddRange(
            ManyOptional(TokenKind.PAREN_L, (ref ParserContext context) => context.ParseParameter(),
            (ref ParserContext context) => context.ParseBooleanValue(), TokenKind.PAREN_R)
            );

            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }
        /// <summary>
        /// Chooses the node type from the token kind. A NAME starts a nested operation, so an
        /// argument such as body or field('x') becomes a subtree.
        /// </summary>
        private ASTNode ParseParameter()
        {
            switch (_currentToken.Kind)
            {
                case TokenKind.STRING:
                    return ParseString();
                // A NAME here must be a known operation; ParseDefinition throws otherwise.
                case TokenKind.NAME:
                    return ParseDefinition();
                case TokenKind.INT:
                    return ParseInt();
                case TokenKind.FLOAT:
                    return ParseFloat();
                default:
                    throw new FormulaSyntaxErrorException($"Unexpected {_currentToken}", _source, _currentToken.Start);
            }
        }
        /// <summary>
        /// Shape name('string' 'string' definition), used by replace and replaceregex: two strings,
        /// then the definition whose value they apply to.
        /// </summary>
        private ASTNode CreateReplaceOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseString());
            list.Add(ParseString());
            list.Add(ParseDefinition());
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }
        /// <summary>
        /// Shape name(int int definition), used by substring; both numbers stay as token text in
        /// IntValue nodes.
        /// </summary>
        private ASTNode CreateSubstringOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseInt());
            list.Add(ParseInt());
            list.Add(ParseDefinition());
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }


        /// <summary>
        /// Shape name(int 'string' int 'string' definition), used by csv; the order of the five
        /// arguments is fixed.
        /// </summary>
        private ASTNode CreateCSVOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseInt());
            list.Add(ParseString());
            list.Add(ParseInt());
            list.Add(ParseString());
            list.Add(ParseDefinition());
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }
        /// <summary>
        /// Shape name('string' 'string' definition), used by convert: two encoding names, then the
        /// content.
        /// </summary>
        private ASTNode CreateConvertEncodingOperationDefinition(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseString());
            list.Add(ParseString());
            list.Add(ParseDefinition());
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }

        /// <summary>
        /// Consumes the lookahead when it has the given kind. Otherwise it throws at the
        /// lookahead's start offset and does not advance.
        /// </summary>
        private void Expect(TokenKind kind)
        {
            if (_currentToken.Kind == kind)
            {
                Advance();
                return;
            }
            throw new FormulaSyntaxErrorException($"Expected {Token.GetTokenKindDescription(kind)}, found {_currentToken}", _source, _currentToken.Start);
        }
        /// <summary>
        /// Matches a NAME token against a keyword, ignoring case under the current culture, and
        /// consumes it. The error message shows the token's text even when the token is not a name.
        /// </summary>
        private void ExpectKeywordIgnoreCase(string keyword)
        {
            Token currentToken = _currentToken;
            // Reads the token's kind and text before Advance replaces it.
            if (currentToken.Kind == TokenKind.NAME && keyword.Equals(currentToken.Value, StringComparison.CurrentCultureIgnoreCase))
            {
                Advance();
                return;
            }
            throw new FormulaSyntaxErrorException($"Expected \"{keyword}\", found Name \"{currentToken.Value}\"", _source, _currentToken.Start);
        }

        /// <summary>
        /// Span from the given start to the end of the current lookahead. When called after
        /// Advance, the end is that of the token following the last one consumed.
        /// </summary>
        private FormulaLocation GetLocation(int start)
        {
            return new FormulaLocation(start, _currentToken.End);
        }
        /// <summary>
        /// Returns null when the lookahead is not a name. The name token is not consumed; callers
        /// consume it afterwards with Expect or ExpectKeywordIgnoreCase.
        /// </summary>
        private FormulaName GetName()
        {
            if (!Peek(TokenKind.NAME))
            {
                return null;
            }
            // ParseName does not advance, so the same token is still current for the caller's
            // Expect(NAME).
            return ParseName();
        }
        /// <summary>
        /// Requires at least one item, because the first callback runs before the close token is
        /// tested. "()" therefore fails inside the callback, not here.
        /// </summary>
        private List<T> Many<T>(TokenKind open, ParserContext.ParseCallback<T> next, TokenKind close)
        {
            Expect(open);
            // The first item is read unconditionally. Each following item is read only while the
            // next token is not the close token.
            List<T> list = new List<T>() { next(ref this) };
            while (!Skip(close))
            {
                list.Add(next(ref this));
            }
            return list;
        }
        /// <summary>
        /// Like Many, but a true/false name after the first item is passed to the optional callback
        /// and must be followed directly by the close token.
        /// </summary>
        private List<T> ManyOptional<T>(TokenKind open, ParserContext.ParseCallback<T> next, ParserContext.ParseCallback<T> optional, TokenKind close)
        {
            Expect(open);
            List<T> list = new List<T>() { next(ref this) };
            while (!Skip(close))
            {
                // Only the first item is exempt from this check, so f(true x) treats true as the
                // value, while in f(x true) true is the flag.
                if (Peek(TokenKind.NAME) && IsBooleanValue(_currentToken))
                {
                    list.Add(optional(ref this));
                    // Close is consumed here because the break skips the loop's Skip(close).
                    Expect(close);
                    break;
                }
                list.Add(next(ref this));
            }
            return list;
        }

        /// <summary>
        /// Consumes the current token as a BooleanValue with no check of its text; callers test
        /// IsBooleanValue first.
        /// </summary>
        private FormulaValue ParseBooleanValue()
        {
            Token currentToken = _currentToken;
            Advance();
            return new FormulaScalarValue(ASTNodeKind.BooleanValue)
            {
                Value = currentToken.Value,
                Location = GetLocation(currentToken.Start)
            };
        }
        /// <summary>
        /// Same as the parameterless form, but the caller has already read the token, which must
        /// still be the current one since Advance consumes it here.
        /// </summary>
        private FormulaValue ParseBooleanValue(Token token)
        {
            Advance();
            return new FormulaScalarValue(ASTNodeKind.BooleanValue)
            {
                Value = token.Value,
                Location = GetLocation(token.Start)
            };
        }

        /// <summary>
        /// Only names that ParseOperationDefinition knows start a definition. Strings, numbers,
        /// unknown names and EOF all end in a syntax error.
        /// </summary>
        private ASTNode ParseDefinition()
        {
            if (Peek(TokenKind.NAME))
            {
                //Something {commandName(...)}
                ASTNode definition1;
                if ((definition1 = ParseOperationDefinition()) != null)
                {
                    return definition1;
                }
            }
            // The token's text is used for suggestions whatever its kind; a null or blank text
            // gives none.
            string wrongFunctionNames = GetSuggestionsOnWrongFunctionName(_currentToken.Value);
            if (!string.IsNullOrWhiteSpace(wrongFunctionNames))
                wrongFunctionNames = " did you mean \"" + wrongFunctionNames + "\"";

            throw new FormulaSyntaxErrorException($"Unexpected {_currentToken}{wrongFunctionNames}", _source, _currentToken.Start);
        }

        /// <summary>
        /// Returns null for blank input, an empty string when nothing is close, one keyword, or
        /// several joined by the text `" or "`. The caller wraps the result in quotes.
        /// </summary>
        private string GetSuggestionsOnWrongFunctionName(string functionName)
        {
            if (string.IsNullOrWhiteSpace(functionName))
                return null;

            // Candidates come from the Extractor keyword list, not from the names in
            // ParseOperationDefinition's switch.
            var list = Extractor.Keywords.GetAll();
            var levinshteinList = new List<Tuple<string, double>>();
            var functionNameToLower = functionName.ToLower();

            foreach (var keyword in list)
            {
                // Lower-cased on both sides, so case differences do not add to the distance; only
                // keywords at distance 0, 1 or 2 are kept.
                var currentLevinshte = StringsComparison.LevenshteinDistance(keyword.Value.ToLower(), functionNameToLower);
                if (currentLevinshte < 3)
                    levinshteinList.Add(new Tuple<string, double>(keyword.Value, currentLevinshte));
            }
            // An empty result makes ParseDefinition add no hint.
            if (levinshteinList.Count == 0)
                return string.Empty;

            if (levinshteinList.Count == 1)
                return levinshteinList.Single().Item1;

            // With several candidates, those at the smallest distance are kept; for example,
            // distances 1, 1 and 2 leave the two at 1.
            var min = levinshteinList.Min(a => a.Item2);
            var minFilteredLevinshte = levinshteinList.Where(a => a.Item2 == min).ToList();

            if (minFilteredLevinshte.Count == 1)
                return minFilteredLevinshte.Single().Item1;

            // Tie-break: the longest common substring with the input as typed, taking the best
            // value among the closest candidates.
            var lcs = minFilteredLevinshte.Max(a => StringsComparison.LongestCommonSubstring(a.Item1, functionName));

            // This filter runs over every candidate within distance 2, not only the closest ones,
            // counting those whose common substring length equals the best found above.
            var lcsFilteredLevinshte = levinshteinList.Where(a => StringsComparison.LongestCommonSubstring(a.Item1, functionName) == lcs).ToList();


            if (lcsFilteredLevinshte.Count == 1)
                return lcsFilteredLevinshte.Single().Item1;

            // When the tie remains, every candidate is listed, nearest first.
            var valuesSorted = levinshteinList.OrderBy(pm => pm.Item2).Select(pm => pm.Item1);

            // Aggregate with no seed is safe here because at least two candidates exist at this
            // point.
            return valuesSorted.Aggregate((a, b) => a + "\" or \"" + b);
        }


        /// <summary>
        /// Empty input gives an empty list. Otherwise definitions are read back to back until EOF,
        /// which is consumed.
        /// </summary>
        private List<ASTNode> ParseDefinitionsIfNotEOF()
        {
            List<ASTNode> list = new List<ASTNode>();
            // Checked first so an empty formula does not reach ParseDefinition and throw.
            if (_currentToken.Kind != TokenKind.EOF)
            {
                do
                {
                    list.Add(ParseDefinition());
                }
                while (!Skip(TokenKind.EOF));
            }
            return list;
        }

        /// <summary>
        /// The start is the first token's offset, taken before anything is consumed.
        /// </summary>
        private FormulaExpression ParseExpression()
        {
            int start = _currentToken.Start;

            var result = ParseDefinitionsIfNotEOF();
            return CreateFormulaExpression(start, result);
        }
        /// <summary>
        /// Consumes the current token as a FloatValue and keeps its text unconverted.
        /// </summary>
        private FormulaValue ParseFloat()
        {
            Token currentToken = _currentToken;
            Advance();
            return new FormulaScalarValue(ASTNodeKind.FloatValue)
            {
                Value = currentToken.Value,
                Location = GetLocation(currentToken.Start)
            };
        }
        /// <summary>
        /// Consumes the current token as an IntValue and keeps its text unconverted; the number is
        /// not range-checked here.
        /// </summary>
        private FormulaValue ParseInt()
        {
            Token currentToken = _currentToken;
            Advance();
            return new FormulaScalarValue(ASTNodeKind.IntValue)
            {
                Value = currentToken.Value,
                Location = GetLocation(currentToken.Start)
            };
        }
        /// <summary>
        /// Builds a name node from the lookahead without consuming it. Its location ends at the
        /// name's own end, because the lookahead has not moved.
        /// </summary>
        private FormulaName ParseName()
        {
            int start = _currentToken.Start;
            string nameValue = _currentToken.Value;
            return new FormulaName()
            {
                Location = GetLocation(start),
                Value = nameValue
            };
        }
        /// <summary>
        /// Dispatches on the lower-cased name of the current token and returns null for names it
        /// does not know, which makes ParseDefinition report the error. Called only when the
        /// lookahead is a NAME.
        /// </summary>
        private ASTNode ParseOperationDefinition()
        {
            // Lower-casing makes the match case-insensitive, so "Body" and "BODY" choose the same
            // branch.
            switch (_currentToken.Value.ToLower())
            {
                case "body":
                    return ParseBodyDefinition();
                case "context":
                case "contextkey":
                    return ParseContextDefinition();
                case "field":
                    return ParseFieldDefinition();
                case "count": //({nodeName}, {recoverability} true/false)
                case "sum":
                case "min":
                case "max":
                case "avg":
                case "length":
                    return ParseContentOptionalOperationDefinition();
                case "base64decode":
                case "base64encode":
                    return ParseBase64Definition();
                case "tolowercase":
                case "touppercase"://({node/expression})
                case "removebom":
                    return ParseContentOperationDefinition();
                case "xpath": //({user1/user2}, { xpath(?)})
                case "regex":
                case "xpath2":
                case "jsonpathkey":
                case "jsonpath":
                    return ParseExpressionContentOperationDefinition();
                case "regexgroup":
                    return ParseExpressionParameterContentOperationDefinition();
                case "startswith": //({ phoneNumber }, +, true / false)
                case "equal":
                case "endswith":
                case "notequal":
                    return ParseMultiParameterOperationOptionalBooleanDefinition();
                case "replace":
                case "replaceRegex":
                case "replaceregex":
                    return ParseReplaceContentOperationDefinition();
                case "substring":
                    return ParseSubstringContentOperationDefinition();
                case "csv":
                    return ParseCSVOperationDefinition();
                case "concat": //({nodeName},", ")
                    return ParseMultiParameterOperationDefinition();
                case "convert":
                    return ParseConvertEncodingOperationDefinition();
                case "isnull":
                    return ParseTwoParameterOperationDefinition();
                case "sqllookup":
                    return ParseSQLLookupOperationDefinition();
                default:
                    return null;
            }
        }
        /// <summary>
        /// Records the start and name and hands off to the six-argument form below.
        /// </summary>
        private ASTNode ParseSQLLookupOperationDefinition() // {sqllookup('connectionString', 'Select', 'nodeName', 'value', 'Body')}
        {
            int start = _currentToken.Start;
            return CreateSQLLookupOperationDefinition(start, GetName());
        }
        /// <summary>
        /// Shape name('s1' 's2' 's3' 's4' 's5' definition): five strings, then the definition; all
        /// are required.
        /// </summary>
        private ASTNode CreateSQLLookupOperationDefinition(int start, FormulaName name) // {sqllookup('connectionString', 'Select', 'nodeName', 'value', 'Body')}
        {
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseString());
            list.Add(ParseString());
            list.Add(ParseString());
            list.Add(ParseString());
            list.Add(ParseString());
            list.Add(ParseDefinition());
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }

        /// <summary>
        /// The start offset is taken before GetName, while the name is still the lookahead.
        /// </summary>
        private ASTNode ParseContentOptionalOperationDefinition() // {count({nodeName} {recoverability} true/false)}
        {
            int start = _currentToken.Start;
            return CreateContentOptionalOperationDefinition(start, GetName());
        }
        private ASTNode ParseContentOperationDefinition() // {tolower({nodeName|expression})}
        {
            int start = _currentToken.Start;
            return CreateContentOperationDefinition(start, GetName());
        }
        /// <summary>
        /// Shape name(definition ['string']), the same as CreateContentOperationDefinition but
        /// built inline for base64encode and base64decode.
        /// </summary>
        private ASTNode ParseBase64Definition()
        {
            int start = _currentToken.Start;
            FormulaName name = GetName();
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            list.Add(ParseDefinition());
            // The optional string counts only when it is the next token; anything else must be the
            // closing parenthesis.
            if (Peek(TokenKind.STRING))
            {
                list.Add(ParseString());
            }
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }

        private ASTNode ParseExpressionContentOperationDefinition() // {xpath({user1/user2}, { xpath(?)})}
        {
            int start = _currentToken.Start;
            return CreateExpressionContentOperationDefinition(start, GetName());
        }

        private ASTNode ParseExpressionParameterContentOperationDefinition()
        {
            int start = _currentToken.Start;
            return CreateExpressionParameterContentOperationDefinition(start, GetName());
        }

        private ASTNode ParseMultiParameterOperationDefinition() //({nodeName},", ",{nodeName})
        {
            int start = _currentToken.Start;
            return CreateMultiParameterOperationDefinition(start, GetName());
        }
        /// <summary>
        /// Exactly two parameters of any kind ParseParameter accepts; used by isnull.
        /// </summary>
        private ASTNode ParseTwoParameterOperationDefinition() // isnull({origin}, somestring)
        {
            int start = _currentToken.Start;
            FormulaName name = GetName();
            List<ASTNode> list = new List<ASTNode>();
            Expect(TokenKind.NAME);
            Expect(TokenKind.PAREN_L);
            // The first parameter may be a nested operation, a string, an int or a float, and so
            // may the second.
            list.Add(ParseParameter());
            list.Add(ParseParameter());
            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }
        private ASTNode ParseMultiParameterOperationOptionalBooleanDefinition() //({ phoneNumber }, +, true/false)
        {
            int start = _currentToken.Start;
            return CreateMultiParameterOperationOptionalBooleanDefinition(start, GetName());
        }

        private ASTNode ParseReplaceContentOperationDefinition()
        {
            int start = _currentToken.Start;
            return CreateReplaceOperationDefinition(start, GetName());
        }

        private ASTNode ParseSubstringContentOperationDefinition() // {substring(from: 0,to: 10, {node/expression}))}
        {
            int start = _currentToken.Start;
            return CreateSubstringOperationDefinition(start, GetName());
        }

        //{csv(StartPos: 0, StartString: ', ', EndPos: 1, EndString: ', ', {node/expression}))}
        private ASTNode ParseCSVOperationDefinition()
        {
            int start = _currentToken.Start;
            return CreateCSVOperationDefinition(start, GetName());
        }

        //{convert('UTF-8', 'windows-1252', {node/expression}))}
        private ASTNode ParseConvertEncodingOperationDefinition()
        {
            // The start offset is read before GetName runs, so it is the name's start.
            return CreateConvertEncodingOperationDefinition(_currentToken.Start, GetName());
        }

        /// <summary>
        /// body takes no parentheses; the definition is only the keyword.
        /// </summary>
        private ASTNode ParseBodyDefinition() // {body}
        {
            int start = _currentToken.Start;
            return CreateBodyDefinition(start, GetName());
        }

        /// <summary>
        /// Shape field(['string']). The name is captured first, then the keyword and parentheses
        /// are consumed; "field()" gives an empty parameter list.
        /// </summary>
        private ASTNode ParseFieldDefinition() // {field()}
        {
            int start = _currentToken.Start;
            List<ASTNode> list = new List<ASTNode>();

            FormulaName name = GetName();
            // Must come after GetName, which reads the name without consuming it.
            ExpectKeywordIgnoreCase("field");

            Expect(TokenKind.PAREN_L);

            if (Peek(TokenKind.STRING))
            {
                list.Add(ParseString());
            }

            Expect(TokenKind.PAREN_R);
            return new FormulaFieldDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }
        /// <summary>
        /// Consumes the keyword, so the location ends at the token that follows body.
        /// </summary>
        private ASTNode CreateBodyDefinition(int start, FormulaName name)
        {

            ExpectKeywordIgnoreCase("body");
            return new FormulaBodyDefinition()
            {
                Name = name,
                Location = GetLocation(start)
            };
        }

        /// <summary>
        /// Shared by context and contextkey; the name node keeps which of the two was written.
        /// </summary>
        private ASTNode ParseContextDefinition() // { context() }, { contextkey() }
        {
            int start = _currentToken.Start;
            return CreateContextDefinition(start, GetName());
        }
        private ASTNode CreateContextDefinition(int start, FormulaName name) // { context() }, { contextkey() }
        {
            List<ASTNode> list = new List<ASTNode>();

            // The name was read from this same token, so this check always passes and only
            // consumes it. name is non-null because dispatch runs only on a NAME.
            ExpectKeywordIgnoreCase(name.Value);

            Expect(TokenKind.PAREN_L);

            // The optional argument is a string or a nested regex('...'). Any other name fails in
            // ExpectKeywordIgnoreCase, and an empty "()" is allowed.
            if (Peek(TokenKind.STRING))
            {
                list.Add(ParseString());
            }
            else if (Peek(TokenKind.NAME))
            {
                list.Add(ParseContextRegEx(_currentToken.Start, GetName()));
            }

            Expect(TokenKind.PAREN_R);
            return new FormulaContextDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }
        /// <summary>
        /// Parses regex('pattern') inside context(...) into an operation node; the pattern string
        /// is required.
        /// </summary>
        private ASTNode ParseContextRegEx(int start, FormulaName name)
        {
            List<ASTNode> list = new List<ASTNode>();

            ExpectKeywordIgnoreCase("regex");

            Expect(TokenKind.PAREN_L);

            list.Add(ParseString());

            Expect(TokenKind.PAREN_R);
            return new FormulaOperationDefinition()
            {
                Name = name,
                Parameters = list,
                Location = GetLocation(start)
            };
        }

        /// <summary>
        /// Consumes the current token as a StringValue; the node keeps the token's text unchanged.
        /// </summary>
        private FormulaValue ParseString() // 'REF-result'
        {
            Token currentToken = _currentToken;
            Advance();
            return new FormulaScalarValue(ASTNodeKind.StringValue)
            {
                Value = currentToken.Value,
                Location = GetLocation(currentToken.Start)
            };
        }
        /// <summary>
        /// Tests the lookahead kind without consuming it.
        /// </summary>
        private bool Peek(TokenKind kind)
        {
            return _currentToken.Kind == kind;
        }
        /// <summary>
        /// Consumes the lookahead only when it matches, and reports whether it did. Loops use this
        /// to stop at a close token or at EOF.
        /// </summary>
        private bool Skip(TokenKind kind)
        {
            bool result = _currentToken.Kind == kind;
            if (result)
            {
                Advance();
            }
            return result;
        }
        /// <summary>
        /// Takes the context by ref so a callback's Advance calls move this parser rather than a
        /// copy of the struct.
        /// </summary>
        private delegate TResult ParseCallback<out TResult>(ref ParserContext context);
    }
}
