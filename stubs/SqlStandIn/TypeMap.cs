// Stand-in for the SQL Server / Access (Jet) engine over SQLite: hands values back with the CLR
// types those servers would use (Int32 for int, COUNT and MAX over int, Boolean for bit,
// DateTime for datetime, ...) instead of SQLite's Int64 / Double / String.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlStandIn
{
    /// <summary>Types for expression columns (which SQLite leaves without a declared type).</summary>
    internal sealed class ColumnHints
    {
        /// <summary>
        /// In this stub a missing hint and an ordinal past the '*' cut both give null, and the
        /// caller is left with SQLite's own type for that column.
        /// </summary>
        public Type[] Items = new Type[0];   // select items before any '*'

        public Type For(int ordinal) { return ordinal < Items.Length ? Items[ordinal] : null; }
    }

    internal static class TypeMap
    {
        /// <summary>CLR type for a declared column type, as the translator writes them (int, bigint,
        /// bit, datetime, nvarchar(n), ntext) and SQLite reports them (INTEGER for the identity).</summary>
        public static Type FromDecl(string decl)
        {
            if (string.IsNullOrWhiteSpace(decl)) return null;
            string b = decl.Trim().ToLowerInvariant();
            int p = b.IndexOf('(');
            if (p >= 0) b = b.Substring(0, p).Trim();
            switch (b)
            {
                case "int": case "integer":
                    return typeof(int);
                case "bigint":
                    return typeof(long);
                case "bit":
                    return typeof(bool);
                case "datetime":
                    return typeof(DateTime);
                default:
                    // Any declared type not listed here, such as float, decimal or money, comes
                    // back as String in this stub. SQL Server would give Double for float and
                    // Decimal for decimal and money.
                    return typeof(string);
            }
        }

        /// <summary>Converts what SQLite handed over to the column's CLR type.</summary>
        public static object Convert(object raw, Type t)
        {
            if (raw == null || raw is DBNull) return DBNull.Value;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                if (t == typeof(object))
                {
                    if (raw is long)
                    {
                        long l = (long)raw;
                        return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    }
                    var s = raw as string;
                    if (s != null && SqlTokens.IsCanonicalDate(s))
                    {
                        DateTime d;
                        if (SqlTokens.TryParseDate(s, out d)) return d;
                    }
                    return raw;
                }
                if (raw is DateTime && ((DateTime)raw).Kind != DateTimeKind.Unspecified)
                    raw = DateTime.SpecifyKind((DateTime)raw, DateTimeKind.Unspecified);
                if (raw.GetType() == t) return raw;
                // SQL Server reads '' as 0 in a numeric column
                if ((t == typeof(int) || t == typeof(long)) && raw is string && ((string)raw).Trim().Length == 0)
                    return System.Convert.ChangeType(0, t, inv);
                if (t == typeof(int))
                {
                    if (raw is string)
                    {
                        int i; long l; double dbl;
                        var s = ((string)raw).Trim();
                        if (int.TryParse(s, NumberStyles.Integer, inv, out i)) return i;
                        if (long.TryParse(s, NumberStyles.Integer, inv, out l)) return l;
                        if (double.TryParse(s, NumberStyles.Float, inv, out dbl)) return (int)Math.Round(dbl);
                        return DBNull.Value;
                    }
                    if (raw is long && ((long)raw > int.MaxValue || (long)raw < int.MinValue)) return raw;
                    if (raw is DateTime) return DBNull.Value;
                    return System.Convert.ToInt32(raw, inv);
                }
                if (t == typeof(long))
                {
                    if (raw is string)
                    {
                        long l;
                        return long.TryParse(((string)raw).Trim(), NumberStyles.Integer, inv, out l) ? (object)l : DBNull.Value;
                    }
                    return System.Convert.ToInt64(raw, inv);
                }
                if (t == typeof(bool))
                {
                    if (raw is string)
                    {
                        string s = ((string)raw).Trim().ToLowerInvariant();
                        if (s == "true") return true;
                        if (s == "false" || s == "") return false;
                        double dbl;
                        if (double.TryParse(s, NumberStyles.Float, inv, out dbl)) return dbl != 0;
                        return DBNull.Value;
                    }
                    return System.Convert.ToDouble(raw, inv) != 0;
                }
                if (t == typeof(DateTime))
                {
                    var s = raw as string;
                    if (s == null) return DBNull.Value;
                    DateTime d;
                    s = s.Trim();
                    if (SqlTokens.TryParseDate(s, out d)) return d;
                    if (DateTime.TryParse(s, inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
                    return DBNull.Value;
                }
                // string
                if (raw is DateTime) return ((DateTime)raw).ToString(SqlTokens.DateFormat, inv);
                return System.Convert.ToString(raw, inv);
            }
            catch (FormatException) { return DBNull.Value; }
            catch (InvalidCastException) { return DBNull.Value; }
            catch (OverflowException) { return raw; }
        }

        // ------------------------------------------------------------------ expression columns

        static readonly HashSet<string> EndOfFrom = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "where", "group", "order", "having", "limit" };

        /// <summary>Works out the types of COUNT/MAX/MIN/SUM columns of a translated SELECT.</summary>
        public static ColumnHints Hints(List<Node> tree, Func<string, Dictionary<string, string>> columnsOf)
        {
            if (tree == null || tree.Count == 0 || !tree[0].Is("select")) return null;
            int from = tree.FindIndex(1, n => n.Is("from"));
            if (from < 0) from = tree.Count;

            // tables named in FROM / JOIN
            var tables = new List<string>();
            for (int k = from + 1; k < tree.Count; k++)
            {
                var n = tree[k];
                if (n.Kind == TokKind.Word && !n.IsGroup && EndOfFrom.Contains(n.Text)) break;
                var prev = tree[k - 1];
                if (n.IsName && (prev.Is("from") || prev.IsOp(",") || prev.Is("join"))) tables.Add(n.Name);
            }

            var types = new List<Type>();
            foreach (var item in SqlTokens.SplitCommas(tree.GetRange(1, from - 1)))
            {
                // a '*' or t.*: the columns after it cannot be placed
                if ((item.Count == 1 && item[0].IsOp("*")) || (item.Count == 3 && item[2].IsOp("*"))) break;
                types.Add(ItemType(item, tables, columnsOf));
            }
            return new ColumnHints { Items = types.ToArray() };
        }

        static Type ItemType(List<Node> item, List<string> tables, Func<string, Dictionary<string, string>> columnsOf)
        {
            // fn(arg) [[AS] alias]
            int alias = item.Count >= 4 && item[item.Count - 2].Is("as") ? 2 : item.Count == 3 && item[2].IsName ? 1 : 0;
            if (item.Count - alias != 2 || item[0].Kind != TokKind.Word || item[0].IsGroup || !item[1].IsGroup) return null;

            string fn = item[0].Text.ToLowerInvariant();
            if (fn == "count") return typeof(int);
            if (fn != "max" && fn != "min" && fn != "sum") return null;

            // c or t.c
            var inner = item[1].Kids;
            if (inner.Count == 0 || !inner.All(x => x.IsName || x.IsOp(".")) || !inner[inner.Count - 1].IsName) return null;
            string col = inner[inner.Count - 1].Name;

            string decl = null;
            foreach (var t in tables)
            {
                Dictionary<string, string> cols;
                try { cols = columnsOf(t); }
                catch { cols = null; }
                if (cols != null && cols.TryGetValue(col, out decl)) break;
                decl = null;
            }
            var type = FromDecl(decl);
            if (type == null) return null;
            if (fn == "sum")
            {
                // In this stub SUM over a bit column is typed Int32. SQL Server instead refuses
                // SUM on bit with an "invalid for sum operator" error.
                if (type == typeof(bool)) return typeof(int);
                if (type == typeof(string) || type == typeof(DateTime)) return null;
            }
            return type;
        }
    }
}
