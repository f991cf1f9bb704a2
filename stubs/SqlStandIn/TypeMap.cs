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
        public Type[] Before = new Type[0];   // select items before a '*' (or all of them)
        public Type[] After = new Type[0];    // select items after a '*'
        public bool HasStar;

        public Type For(int ordinal, int fieldCount)
        {
            if (!HasStar) return ordinal < Before.Length ? Before[ordinal] : null;
            if (ordinal < Before.Length) return Before[ordinal];
            int fromEnd = fieldCount - ordinal;
            if (fromEnd <= After.Length) return After[After.Length - fromEnd];
            return null;
        }
    }

    internal static class TypeMap
    {
        /// <summary>CLR type for a declared column type (as written in the SQLite schema).</summary>
        public static Type FromDecl(string decl)
        {
            if (string.IsNullOrWhiteSpace(decl)) return null;
            string b = decl.Trim().ToLowerInvariant();
            int p = b.IndexOf('(');
            if (p >= 0) b = b.Substring(0, p).Trim();
            int sp = b.IndexOf(' ');
            if (sp >= 0 && b != "double precision") b = b.Substring(0, sp);
            switch (b)
            {
                case "int": case "integer": case "smallint": case "tinyint": case "byte": case "long": case "short":
                case "mediumint": case "int2": case "int4": case "counter": case "autoincrement":
                    return typeof(int);
                case "bigint": case "int8":
                    return typeof(long);
                case "bit": case "yesno": case "boolean": case "bool": case "logical":
                    return typeof(bool);
                case "datetime": case "date": case "smalldatetime": case "datetime2": case "time": case "datetimeoffset":
                    return typeof(DateTime);
                case "money": case "smallmoney": case "currency": case "decimal": case "numeric":
                    return typeof(decimal);
                case "float": case "double": case "real": case "single": case "double precision":
                    return typeof(double);
                case "blob": case "image": case "binary": case "varbinary": case "longbinary": case "oleobject":
                    return typeof(byte[]);
                default:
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
                if (t == null || t == typeof(object))
                {
                    if (raw is long)
                    {
                        long l = (long)raw;
                        return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                    }
                    if (raw is short || raw is byte) return System.Convert.ToInt32(raw, inv);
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
                if ((t == typeof(int) || t == typeof(long) || t == typeof(decimal) || t == typeof(double)) &&
                    raw is string && ((string)raw).Trim().Length == 0)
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
                        if (s == "true" || s == "yes" || s == "on") return true;
                        if (s == "false" || s == "no" || s == "off" || s == "") return false;
                        double dbl;
                        if (double.TryParse(s, NumberStyles.Float, inv, out dbl)) return dbl != 0;
                        return DBNull.Value;
                    }
                    return System.Convert.ToDouble(raw, inv) != 0;
                }
                if (t == typeof(DateTime))
                {
                    var s = raw as string;
                    if (s != null)
                    {
                        DateTime d;
                        s = s.Trim();
                        if (SqlTokens.TryParseDate(s, out d)) return d;
                        if (DateTime.TryParse(s, inv, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
                        return DBNull.Value;
                    }
                    if (raw is DateTime) return raw;
                    if (raw is double || raw is long || raw is int)
                    {
                        // a Julian day number, as SQLite's own date functions would read it
                        double jd = System.Convert.ToDouble(raw, inv);
                        if (jd > 1000000 && jd < 5373484) return new DateTime(1970, 1, 1).AddDays(jd - 2440587.5);
                    }
                    return DBNull.Value;
                }
                if (t == typeof(decimal))
                {
                    if (raw is string)
                    {
                        decimal m;
                        return decimal.TryParse(((string)raw).Trim(), NumberStyles.Float, inv, out m) ? (object)m : DBNull.Value;
                    }
                    return System.Convert.ToDecimal(raw, inv);
                }
                if (t == typeof(double))
                {
                    if (raw is string)
                    {
                        double dbl;
                        return double.TryParse(((string)raw).Trim(), NumberStyles.Float, inv, out dbl) ? (object)dbl : DBNull.Value;
                    }
                    return System.Convert.ToDouble(raw, inv);
                }
                if (t == typeof(string))
                {
                    if (raw is DateTime) return ((DateTime)raw).ToString(SqlTokens.DateFormat, inv);
                    if (raw is byte[]) return System.Text.Encoding.UTF8.GetString((byte[])raw);
                    if (raw is bool) return (bool)raw ? "1" : "0";
                    return System.Convert.ToString(raw, inv);
                }
                if (t == typeof(byte[]))
                {
                    if (raw is string) return System.Text.Encoding.UTF8.GetBytes((string)raw);
                    return raw;
                }
                return System.Convert.ChangeType(raw, t, inv);
            }
            catch (FormatException) { return DBNull.Value; }
            catch (InvalidCastException) { return DBNull.Value; }
            catch (OverflowException) { return raw; }
        }

        // ------------------------------------------------------------------ expression columns

        static readonly HashSet<string> EndOfFrom = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "where", "group", "order", "having", "limit", "union", "except", "intersect", "window" };

        /// <summary>Works out the types of COUNT/MAX/MIN/SUM columns of a translated SELECT.</summary>
        public static ColumnHints Hints(List<Node> tree, Func<string, Dictionary<string, string>> columnsOf)
        {
            if (tree == null || tree.Count == 0 || !tree[0].Is("select")) return null;
            int i = 1;
            while (i < tree.Count && (tree[i].Is("distinct") || tree[i].Is("all"))) i++;
            int from = tree.FindIndex(i, n => n.Is("from") || n.Is("into") || (EndOfFrom.Contains(n.Text ?? "") && n.Kind == TokKind.Word));
            if (from < 0) from = tree.Count;
            var items = SqlTokens.SplitCommas(tree.GetRange(i, from - i));

            // tables named in FROM / JOIN
            var tables = new List<string>();
            if (from < tree.Count && tree[from].Is("from"))
            {
                for (int k = from + 1; k < tree.Count; k++)
                {
                    var n = tree[k];
                    if (n.Kind == TokKind.Word && !n.IsGroup && EndOfFrom.Contains(n.Text)) break;
                    var prev = tree[k - 1];
                    if (n.IsName && (prev.Is("from") || prev.IsOp(",") || prev.Is("join")))
                    {
                        // schema.table: take the last part
                        int e = k;
                        while (e + 2 < tree.Count && tree[e + 1].IsOp(".") && tree[e + 2].IsName) e += 2;
                        tables.Add(tree[e].Name);
                        k = e;
                    }
                }
            }

            var hints = new ColumnHints();
            var before = new List<Type>();
            var after = new List<Type>();
            foreach (var item in items)
            {
                bool star = (item.Count == 1 && item[0].IsOp("*")) ||
                            (item.Count == 3 && item[1].IsOp(".") && item[2].IsOp("*"));
                if (star)
                {
                    if (hints.HasStar) return null; // two stars: cannot align
                    hints.HasStar = true;
                    continue;
                }
                (hints.HasStar ? after : before).Add(ItemType(item, tables, columnsOf));
            }
            hints.Before = before.ToArray();
            hints.After = after.ToArray();
            return hints;
        }

        static Type ItemType(List<Node> item, List<string> tables, Func<string, Dictionary<string, string>> columnsOf)
        {
            var core = item;
            if (core.Count >= 3 && core[core.Count - 2].Is("as")) core = core.GetRange(0, core.Count - 2);
            else if (core.Count >= 2 && (core[core.Count - 1].IsName || core[core.Count - 1].Kind == TokKind.String) &&
                     !core[core.Count - 2].IsOp(".") && core[core.Count - 2].Kind != TokKind.Op)
                core = core.GetRange(0, core.Count - 1);
            if (core.Count != 2 || core[0].Kind != TokKind.Word || core[0].IsGroup || !core[1].IsGroup) return null;

            string fn = core[0].Text.ToLowerInvariant();
            if (fn == "count") return typeof(int);
            if (fn != "max" && fn != "min" && fn != "sum") return null;

            var inner = core[1].Kids;
            if (inner.Count > 0 && (inner[0].Is("distinct") || inner[0].Is("all"))) inner = inner.GetRange(1, inner.Count - 1);
            string col = null;
            if (inner.Count == 1 && inner[0].IsName) col = inner[0].Name;
            else if (inner.Count >= 3 && inner[inner.Count - 2].IsOp(".") && inner[inner.Count - 1].IsName && inner.All(x => x.IsName || x.IsOp(".")))
                col = inner[inner.Count - 1].Name;
            if (col == null) return null;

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
                if (type == typeof(bool)) return typeof(int);
                if (type == typeof(string) || type == typeof(DateTime) || type == typeof(byte[])) return null;
            }
            return type;
        }
    }
}
