// Stand-in for the SQL Server / Access (Jet) engine over SQLite: the tokenizer and the small
// parenthesis tree that the translator works on. String literals, bracketed names and Jet
// #date# literals are single tokens, so no rewrite ever touches text inside them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlStandIn
{
    internal enum TokKind { Word, Bracket, String, Number, Op, Raw }

    /// <summary>A token, or (when <see cref="Kids"/> is set) a parenthesised group.</summary>
    internal sealed class Node
    {
        public TokKind Kind;
        public string Text;
        public List<Node> Kids;

        public bool IsGroup { get { return Kids != null; } }

        public static Node Tok(TokKind kind, string text) { return new Node { Kind = kind, Text = text }; }
        public static Node Group(List<Node> kids) { return new Node { Kids = kids }; }
        public static Node W(string text) { return Tok(TokKind.Word, text); }
        public static Node O(string text) { return Tok(TokKind.Op, text); }
        public static Node R(string text) { return Tok(TokKind.Raw, text); }
        public static Node S(string value) { return Tok(TokKind.String, "'" + value.Replace("'", "''") + "'"); }

        public bool Is(string word)
        {
            return Kids == null && Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOp(string op) { return Kids == null && Kind == TokKind.Op && Text == op; }

        public bool IsName { get { return Kids == null && (Kind == TokKind.Word || Kind == TokKind.Bracket); } }

        /// <summary>Identifier without its brackets.</summary>
        public string Name
        {
            get
            {
                if (Kids != null) return null;
                if (Kind == TokKind.Bracket) return Text.Substring(1, Text.Length - 2);
                return Text;
            }
        }

        /// <summary>Content of a string literal, quotes removed and '' unescaped.</summary>
        public string StringValue
        {
            get { return Kind == TokKind.String && Kids == null ? Text.Substring(1, Text.Length - 2).Replace("''", "'") : null; }
        }
    }

    internal static class SqlTokens
    {
        public static List<Node> Tokenize(string s)
        {
            var list = new List<Node>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'' && (i == 0 || !IsIdentChar(s[i - 1])))
                {
                    i++;
                    c = '\'';
                }
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= n) throw new StandInException("Unterminated string literal in SQL: " + s);
                        if (s[i] == '\'')
                        {
                            if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i]);
                        i++;
                    }
                    list.Add(Node.S(sb.ToString()));
                    continue;
                }
                if (c == '[')
                {
                    // The first ']' ends the name, so a doubled ']]' inside brackets, which SQL
                    // Server reads as one literal ']', is not supported here and cuts the
                    // identifier short.
                    int e = s.IndexOf(']', i + 1);
                    if (e < 0) throw new StandInException("Unterminated [identifier] in SQL: " + s);
                    list.Add(Node.Tok(TokKind.Bracket, s.Substring(i, e - i + 1)));
                    i = e + 1;
                    continue;
                }
                if (c == '#')
                {
                    int e = s.IndexOf('#', i + 1);
                    string canon;
                    if (e > i && TryCanonDate(s.Substring(i + 1, e - i - 1).Trim(), out canon))
                    {
                        list.Add(Node.S(canon));
                        i = e + 1;
                        continue;
                    }
                }
                if (char.IsDigit(c))
                {
                    int j = i;
                    while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                    list.Add(Node.Tok(TokKind.Number, s.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int j = i + 1;
                    while (j < n && IsIdentChar(s[j])) j++;
                    list.Add(Node.W(s.Substring(i, j - i)));
                    i = j;
                    continue;
                }
                if (i + 1 < n)
                {
                    string two = s.Substring(i, 2);
                    if (two == "<>" || two == "<=" || two == ">=" || two == "!=")
                    {
                        list.Add(Node.O(two));
                        i += 2;
                        continue;
                    }
                }
                // Every other character becomes a one-character operator; comments are not skipped
                // as SQL Server skips them, so '--' gives two '-' operators and the comment text
                // stays in the token list.
                list.Add(Node.O(c.ToString()));
                i++;
            }
            return list;
        }

        static bool IsIdentChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        public static List<Node> BuildTree(List<Node> toks)
        {
            var stack = new Stack<List<Node>>();
            var cur = new List<Node>();
            foreach (var t in toks)
            {
                if (t.IsOp("("))
                {
                    stack.Push(cur);
                    cur = new List<Node>();
                }
                else if (t.IsOp(")"))
                {
                    if (stack.Count == 0) throw new StandInException("Unbalanced ')' in SQL");
                    var g = Node.Group(cur);
                    cur = stack.Pop();
                    cur.Add(g);
                }
                else cur.Add(t);
            }
            if (stack.Count > 0) throw new StandInException("Unbalanced '(' in SQL");
            return cur;
        }

        public static string Emit(List<Node> nodes)
        {
            var sb = new StringBuilder();
            EmitInto(sb, nodes);
            return sb.ToString();
        }

        static void EmitInto(StringBuilder sb, List<Node> nodes)
        {
            Node prev = null;
            foreach (var node in nodes)
            {
                if (prev != null)
                {
                    bool space = true;
                    if (node.IsOp(",") || node.IsOp(".") || prev.IsOp(".") || prev.IsOp("@")) space = false;
                    else if (node.IsGroup && prev.IsName) space = false;
                    if (space) sb.Append(' ');
                }
                if (node.IsGroup)
                {
                    sb.Append('(');
                    EmitInto(sb, node.Kids);
                    sb.Append(')');
                }
                else sb.Append(node.Text);
                prev = node;
            }
        }

        /// <summary>Splits a node list on top-level commas.</summary>
        public static List<List<Node>> SplitCommas(List<Node> nodes)
        {
            var parts = new List<List<Node>>();
            var cur = new List<Node>();
            foreach (var n in nodes)
            {
                if (n.IsOp(",")) { parts.Add(cur); cur = new List<Node>(); }
                else cur.Add(n);
            }
            if (cur.Count > 0 || parts.Count > 0) parts.Add(cur);
            return parts;
        }

        // ----- dates --------------------------------------------------------------------------

        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        static readonly Regex YearFirst = new Regex(
            @"^(\d{4})[-/.](\d{1,2})[-/.](\d{1,2})(?:[ T]+(\d{1,2}):(\d{1,2})(?::(\d{1,2})(?:\.\d+)?)?\s*([AaPp][Mm])?)?$",
            RegexOptions.CultureInvariant);

        /// <summary>
        /// Only four-digit years match, so a date such as '1/2/06', which SQL Server reads with a
        /// two-digit year, fails the parse here and stays an unconverted string.
        /// </summary>
        static readonly Regex MonthFirst = new Regex(
            @"^(\d{1,2})/(\d{1,2})/(\d{4})(?:\s+(\d{1,2}):(\d{1,2})(?::(\d{1,2}))?\s*([AaPp][Mm])?)?$",
            RegexOptions.CultureInvariant);

        static readonly Regex Canonical = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}$", RegexOptions.CultureInvariant);

        public static bool IsCanonicalDate(string s) { return s != null && s.Length == 19 && Canonical.IsMatch(s); }

        /// <summary>Reads 2006-1-2 [3:04[:05]], 2006/01/02, 1/2/2006 [3:04:05 PM] (US order, as Jet and
        /// SQL Server's us_english read it) into 'yyyy-MM-dd HH:mm:ss'.</summary>
        public static bool TryCanonDate(string s, out string canon)
        {
            canon = null;
            DateTime d;
            if (!TryParseDate(s, out d)) return false;
            canon = d.ToString(DateFormat, CultureInfo.InvariantCulture);
            return true;
        }

        public static bool TryParseDate(string s, out DateTime d)
        {
            d = default(DateTime);
            // Any string longer than 40 characters is refused before matching, so it is never read
            // as a date.
            if (string.IsNullOrEmpty(s) || s.Length > 40) return false;
            int y, mo, da;
            Match m = YearFirst.Match(s);
            if (m.Success)
            {
                y = int.Parse(m.Groups[1].Value); mo = int.Parse(m.Groups[2].Value); da = int.Parse(m.Groups[3].Value);
            }
            else
            {
                m = MonthFirst.Match(s);
                if (!m.Success) return false;
                mo = int.Parse(m.Groups[1].Value); da = int.Parse(m.Groups[2].Value); y = int.Parse(m.Groups[3].Value);
            }
            int h = m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0;
            int mi = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0;
            int se = m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0;
            if (m.Groups[7].Success)
            {
                bool pm = char.ToUpperInvariant(m.Groups[7].Value[0]) == 'P';
                if (h == 12) h = 0;
                if (pm) h += 12;
            }
            if (y < 1 || mo < 1 || mo > 12 || da < 1 || da > DateTime.DaysInMonth(y, mo) || h > 23 || mi > 59 || se > 59)
                return false;
            d = new DateTime(y, mo, da, h, mi, se);
            return true;
        }
    }
}
