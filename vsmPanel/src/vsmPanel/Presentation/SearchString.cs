/*
 * Parses a free-text search query into a postfix list of rules and tests strings against that
 * list. The constructor lexes the source into symbols, turning + and | into and/or and dropping
 * stray operators. A recursive-descent parser then walks those symbols and appends ContainsRule,
 * AndRule and OrRule entries in postfix order. FindIn replays the list over a stack of bools: each
 * ContainsRule pushes whether its term occurs, and each AndRule or OrRule pops two results and
 * pushes their combination. Terms placed next to each other with no operator are ANDed, and and
 * binds tighter than or.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using vsmPanel.Lib;
using System.Text;
using System.IO;
using Lanrotor.Common.Validation;

namespace vsmPanel.Presentation
{
  internal class SearchString
  {
    /// <summary>
    /// Operator members are numbered 0 to 5 so each equals the index of its text in Tokens; the
    /// other members are negative so they never collide with an index.
    /// </summary>
    enum Token
    {
      None = -100,
      Eof  = -99,
      ExactString = -98,
      String = -97,
      And = 0,
      Or = 1,
      Plus = 2,
      Pipe = 3,
      LParen = 4,
      RParen = 5
    }

    string _source;
    IEnumerable<Symbol> _symbols;
    /// <summary>
    /// Cursor into _symbols shared by the parser methods; CurrentToken reads it and NextSymbol
    /// advances it.
    /// </summary>
    IEnumerator<Symbol> _symbol;
    /// <summary>
    /// Set once the enumerator runs out, after which CurrentToken reports Eof.
    /// </summary>
    bool _isEof;

    readonly string[] Tokens = { "and", "or", "+", "|", "(", ")" };
    /// <summary>
    /// Rules in postfix order, e.g. "a b | c" yields Contains a, Contains b, And, Contains c, Or.
    /// </summary>
    List<Rule> _rules = new List<Rule>();

    public SearchString(string source)
    {
      Contract.ArgumentNotNull(source, "source");

      _source = source;
      Parse();
      DumpRules();
    }

    void DumpRules()
    {
      _rules.ForEach(rule =>
      {
      });
    }

    // Lexer
    struct Symbol
    {
      public string String { get; set; }
      public Token Token { get; set; }

      public override string ToString()
      {
        return Token + ": " + String;
      }
    }

    IEnumerable<Symbol> Lex(string input)
    {
      StringReader reader = new StringReader(input);
      List<Symbol> symbols = new List<Symbol>();

      int ich;
      char ch;

      do
      {
        ich = reader.Read();
        ch = (char)ich;

        // At end of input, continue jumps to the loop condition, which then ends the loop.
        if (ich == -1 || char.IsWhiteSpace(ch))
          continue;

        // See what kind of prefix we've got and build a token.
        Symbol symbol = new Symbol();
        // A single or double quote opens an exact term that runs to the matching quote or to end
        // of input, so quoted text may hold spaces and operator chars.
        if (ch == '\"' || ch == '\'')
        {
          symbol.String = LexLiteralString(reader, ch);
          symbol.Token = Token.ExactString;
        }
        else if (IsOperatorChar(ch))
        {
          symbol.String = ch + string.Empty;
          symbol.Token = ResolveToken(symbol.String);
        }
        else
        {
          // We know the first char isn't part of an operator, so just start
          // the string at the beginning.
          symbol.String = ch + LexString(reader);
          // Words such as "and" or "OR" resolve to operators; any other word becomes a String
          // token.
          symbol.Token = ResolveToken(symbol.String);
        }

        AddTokenTrimmed(symbols, symbol);
      } while (ich != -1);

      TrimSymbolListEnd(symbols);
      return symbols;
    }

    // Returns when "terminator" or EOF is read. terminator is not included.
    string LexLiteralString(StringReader reader, char terminator)
    {
      StringBuilder sb = new StringBuilder();

      while (true)
      {
        int ich = reader.Read();
        char ch = (char)ich;

        if (ich == -1 || ch == terminator)
          break;

        sb.Append(ch);
      }

      return sb.ToString();
    }

    // Accumulate chars until we hit white space or an operator char. Doesn't include
    // the terminator.
    string LexString(StringReader reader)
    {
      StringBuilder sb = new StringBuilder();
      while (true)
      {
        int ich = reader.Peek();
        char ch = (char)ich;
        if (ich == -1 || Char.IsWhiteSpace(ch) || IsOperatorChar(ch))
          break;
        reader.Read();
        sb.Append(ch);
      }

      return sb.ToString();
    }

    bool IsOperatorChar(char ch)
    {
      if (Char.IsLetterOrDigit(ch))
        return false;
      // Letters were excluded above, so only +, |, ( and ) count here, while and/or are recognised
      // only as whole words.
      return Tokens.Any(token => token[0] == ch);
    }

    Token ResolveToken(string token)
    {
      for (int i = 0; i < Tokens.Length; i++)
      {
        // The comparison ignores case, and the match index doubles as the Token value.
        if (string.Compare(token, Tokens[i], true) == 0)
          return (Token) i;
      }

      return Token.String;
    }

    /// <summary>
    /// Maps + and | to and/or, then drops an operator that would start the list or follow another
    /// operator, so "or a and or b" keeps only a, and, b.
    /// </summary>
    void AddTokenTrimmed(List<Symbol> symbols, Symbol symbol)
    {
      bool canAdd = true;

      // Common normalization.
      if (symbol.Token == Token.Plus)
        symbol.Token = Token.And;
      else if (symbol.Token == Token.Pipe)
        symbol.Token = Token.Or;

      if (symbol.Token == Token.And || symbol.Token == Token.Or)
      {
        if (symbols.Any())
        {
          Symbol lastSymbol = symbols.Last();
          if (lastSymbol.Token == Token.And || lastSymbol.Token == Token.Or)
            canAdd = false;          
        }
        else
        {
          canAdd = false;
        }
      }

      if (canAdd)
        symbols.Add(symbol);
    }

    /// <summary>
    /// Drops trailing and/or symbols, so "a and" lexes to just a.
    /// </summary>
    void TrimSymbolListEnd(List<Symbol> symbols)
    {
      while (symbols.Any())
      {
        Symbol symbol = symbols.Last();
        if (symbol.Token != Token.And && symbol.Token != Token.Or)
          break;
        symbols.RemoveAt(symbols.Count - 1);
      }
    }

    // Parser

    Token CurrentToken
    {
      get
      {
        if (_isEof)
          return Token.Eof;
        return _symbol.Current.Token;
      }
    }

    void NextSymbol()
    {
      if (!_symbol.MoveNext())
        _isEof = true;
    }

    void Parse()
    {
      _symbols = Lex(_source);
      _symbol = _symbols.GetEnumerator();
      // Places the cursor on the first symbol; an empty list sets _isEof at once.
      NextSymbol();

      ParseStart();
    }

    void ParseStart()
    {
      // Each pass parses one top-level expression and appends its rules after those of the
      // previous pass.
      while (CurrentToken != Token.Eof)
        ParseOrExpression();
    }

    void ParseAtom()
    {
      if (CurrentToken == Token.LParen)
      {
        NextSymbol();
        ParseOrExpression();
        // A missing closing parenthesis is tolerated; the group simply ends at end of input.
        if (CurrentToken == Token.RParen)
          NextSymbol();
      }
      else
      {
        ParseString();
      }
    }

    void ParseString()
    {
      // Quoted terms become exact rules, and any other token reaching here becomes a fuzzy rule.
      _rules.Add(new ContainsRule(_symbol.Current.String ?? string.Empty, CurrentToken != Token.ExactString));
      NextSymbol();
    }

    void ParseOrExpression()
    {
      ParseAndExpression();
      while (CurrentToken == Token.Or)
      {
        NextSymbol();

        ParseAndExpression();
        // Added after both operands' rules, which keeps the list in postfix order.
        _rules.Add(new OrRule());
      }
    }

    void ParseAndExpression()
    {
      ParseAtom();

      var notDone = true;
      while (notDone)
      {
        // A term or group directly after another is an implicit AND; an explicit and is only
        // consumed, and the following atom supplies the AndRule.
        switch (CurrentToken)
        {
          case Token.String:
          case Token.ExactString:
          case Token.LParen:
            ParseAtom();
            _rules.Add(new AndRule());
            break;
          case Token.And:
            NextSymbol();
            break;
          default:
            notDone = false;
            break;
        }
      }
    }

    // Matching 

    public bool FindIn(string searchee)
    {
      var stack = new Stack<bool>();

      for (var i = 0; i < _rules.Count; i++)
      {
        // If there are two adjacent rules, the result can be externally determined
        // we can skip the second rule.
        if (i < _rules.Count - 1 && _rules[i] is ContainsRule && stack.Any())
        {
          var lastMatch = stack.Peek();
          if ((_rules[i+1] is OrRule && lastMatch) ||
              (_rules[i+1] is AndRule && !lastMatch))
          {
            i++;
            continue;
          }
        }

        _rules[i].Match(stack, searchee);
      }

      // An empty rule list, as from a blank query, matches everything.
      return !stack.Any() || stack.Pop();
    }

    abstract class Rule
    {
      public abstract void Match(Stack<bool> stack, string searchee);
    }

    class ContainsRule : Rule
    {
      public ContainsRule(string str, bool isFuzzy)
      {
        String = str;
        IsFuzzy = isFuzzy;
      }

      public string String { get; private set; }
      public bool IsFuzzy { get; private set; }

      public override void Match(Stack<bool> stack, string searchee)
      {
        int index;

        // Exact terms match anywhere in the text using a culture-aware, case-insensitive search;
        // an empty exact term matches at index 0.
        if (IsFuzzy)
          index = FindFuzzy(String, searchee);
        else
          index = searchee.IndexOf(String, 0, StringComparison.CurrentCultureIgnoreCase);

        stack.Push(index >= 0);
      }

      /// <summary>
      /// Returns the parser index where the first whitespace-separated word matching the pattern
      /// starts, or -1. The regex is unanchored, so "ab" matches the word "cabd".
      /// </summary>
      int FindFuzzy(string findString, string searchee)
      {
        var parser = new StringParser(searchee);
        var regex = new Regex(EscapeRegexOperators(findString), RegexOptions.IgnoreCase | RegexOptions.Compiled);

        while (true)
        {
          parser.SkipWhitespace();
          if (parser.Eof)
            break;

          // Go through each string separated by white space and see if one matches as a
          // RegEx pattern.

          int index = parser.Index;
          string nextString = parser.ReadString();

          if (regex.IsMatch(nextString))
          {
            return index;
          }
        }

        return -1;
      }

      static string EscapeRegexOperators(string pattern)
      {
        // Only * acts as a wildcard: "te*t" escapes to te\*t and becomes te.*t, and every other
        // character matches literally.
        return Regex.Escape(pattern).Replace(@"\*", ".*");
      }

      public override string ToString()
      {
        return (IsFuzzy ? "Fuzzy " : "Exactly ") + "Contains: " + String;
      }
    }

    class AndRule : Rule
    {
      public override void Match(Stack<bool> stack, string searchee)
      {
        // Expects the two operand results on top of the stack, with the right one on top.
        var b = stack.Pop();
        var a = stack.Pop();
        stack.Push(a && b);
      }
    }

    class OrRule : Rule
    {
      public override void Match(Stack<bool> stack, string searchee)
      {
        // Pops the right operand and then the left, in the same order as AndRule.
        var b = stack.Pop();
        var a = stack.Pop();
        stack.Push(a || b);
      }
    }
  }

}
