// Stand-in for the SQL Server / Access (Jet) engine over SQLite: turns the T-SQL and Jet SQL
// that the forum sends into SQLite statements (a list of steps the command then runs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlStandIn
{
    internal enum StepKind { NoOp, Sql, If }

    internal enum CondKind { Exists, Object, Table, Index, Column }

    internal sealed class Step
    {
        public StepKind Kind;
        public string Sql;
        public bool IsQuery;
        public bool IsDdl;
        /// <summary>Translated top-level nodes of a query, used to type expression columns.</summary>
        public List<Node> Tree;

        // IF ... : condition and branches
        public CondKind Cond;
        public bool Negate;
        public string ObjName;
        public string TableName;
        public string ExistsSql;
        public List<Step> Then;
        public List<Step> Else;

        public static Step NoOp() { return new Step { Kind = StepKind.NoOp }; }
        public static Step Ddl(string sql) { return new Step { Kind = StepKind.Sql, Sql = sql, IsDdl = true }; }
        public static Step Plain(string sql) { return new Step { Kind = StepKind.Sql, Sql = sql }; }
    }

    internal sealed class SqlTranslator
    {
        readonly bool _jet;
        readonly DateTime _now;

        public const string LocalNowDefault = "(strftime('%Y-%m-%d %H:%M:%S','now','localtime'))";
        const string UtcNowDefault = "(strftime('%Y-%m-%d %H:%M:%S','now'))";
        const string TodayDefault = "(strftime('%Y-%m-%d 00:00:00','now','localtime'))";

        static readonly HashSet<string> NowFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "getdate", "now", "sysdatetime", "current_timestamp", "sysdatetimeoffset" };
        static readonly HashSet<string> UtcFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "getutcdate", "sysutcdatetime" };
        static readonly HashSet<string> TableHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "nolock", "readuncommitted", "readcommitted", "rowlock", "updlock", "holdlock", "readpast", "tablock",
            "tablockx", "paglock", "xlock", "nowait", "serializable", "repeatableread", "readcommittedlock", "forceseek", "index"
        };
        static readonly HashSet<string> ClauseWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "where", "group", "order", "having", "limit", "union", "except", "intersect", "window", "on", "into" };

        public SqlTranslator(bool jet) : this(jet, DateTime.Now) { }

        public SqlTranslator(bool jet, DateTime now)
        {
            _jet = jet;
            _now = now;
        }

        string NowLiteral { get { return "'" + _now.ToString(SqlTokens.DateFormat, CultureInfo.InvariantCulture) + "'"; } }

        // ================================================================== batch / statements

        public List<Step> Translate(string sql)
        {
            var steps = new List<Step>();
            if (sql == null) return steps;
            var toks = FlatPass(SqlTokens.Tokenize(sql));
            foreach (var stmt in SplitSemicolons(toks))
            {
                if (stmt.Count == 0) continue;
                steps.AddRange(Statement(SqlTokens.BuildTree(stmt)));
            }
            return steps;
        }

        /// <summary>Splits on ';' outside parentheses and outside BEGIN ... END blocks.</summary>
        static List<List<Node>> SplitSemicolons(List<Node> toks)
        {
            var result = new List<List<Node>>();
            var cur = new List<Node>();
            int paren = 0, block = 0;
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                if (t.IsOp("(")) paren++;
                else if (t.IsOp(")")) paren--;
                else if (t.Is("begin") && !(i + 1 < toks.Count && (toks[i + 1].Is("tran") || toks[i + 1].Is("transaction")))) block++;
                else if (t.Is("case")) block++;
                else if (t.Is("end") && block > 0) block--;
                if (t.IsOp(";") && paren == 0 && block == 0)
                {
                    result.Add(cur);
                    cur = new List<Node>();
                    continue;
                }
                cur.Add(t);
            }
            result.Add(cur);
            return result;
        }

        /// <summary>Token rewrites that need no structure.</summary>
        List<Node> FlatPass(List<Node> t)
        {
            var o = new List<Node>(t.Count);
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                Node prev = o.Count > 0 ? o[o.Count - 1] : null;
                Node next = i + 1 < t.Count ? t[i + 1] : null;

                // [dbo].name / dbo.name -> name
                if (x.IsName && string.Equals(x.Name, "dbo", StringComparison.OrdinalIgnoreCase) && next != null && next.IsOp("."))
                {
                    i++;
                    continue;
                }
                if (x.Kind == TokKind.Word)
                {
                    string lw = x.Text.ToLowerInvariant();
                    bool afterDot = prev != null && prev.IsOp(".");
                    bool call = next != null && next.IsOp("(");
                    if (!afterDot && !call)
                    {
                        if (lw == "true") { o.Add(Node.N("1")); continue; }
                        if (lw == "false") { o.Add(Node.N("0")); continue; }
                        if (lw == "current_timestamp" && !(prev != null && prev.Is("default"))) { o.Add(Node.R(NowLiteral)); continue; }
                        if (_jet && lw == "mod" && prev != null) { o.Add(Node.O("%")); continue; }
                    }
                    if (lw == "@@identity")
                    {
                        o.Add(Node.W("last_insert_rowid"));
                        o.Add(Node.O("("));
                        o.Add(Node.O(")"));
                        continue;
                    }
                }
                else if (x.Kind == TokKind.Op)
                {
                    if (_jet && x.Text == "&") { o.Add(Node.O("||")); continue; }
                    if (_jet && x.Text == "/")
                    {
                        // Jet divides as floating point; SQLite would divide integers as integers.
                        o.Add(Node.O("*"));
                        o.Add(Node.N("1.0"));
                        o.Add(Node.O("/"));
                        continue;
                    }
                    if (_jet && x.Text == "\\") { o.Add(Node.O("/")); continue; }
                    if (x.Text == "==") { o.Add(Node.O("=")); continue; }
                    if (x.Text == "+")
                    {
                        bool strPrev = prev != null && prev.Kind == TokKind.String;
                        bool strNext = next != null && next.Kind == TokKind.String;
                        if (strPrev || strNext) { o.Add(Node.O("||")); continue; }
                    }
                }
                else if (x.Kind == TokKind.String)
                {
                    string canon;
                    string v = x.StringValue;
                    if (v.Length >= 8 && char.IsDigit(v[0]) && !SqlTokens.IsCanonicalDate(v) && SqlTokens.TryCanonDate(v, out canon))
                        x = Node.S(canon);
                }
                o.Add(x);
            }
            return o;
        }

        List<Step> Statement(List<Node> list)
        {
            var steps = new List<Step>();
            if (list.Count == 0) return steps;
            var f = list[0];
            Node s1 = list.Count > 1 ? list[1] : null;

            if (f.Is("set") || f.Is("go") || f.Is("use") || f.Is("print") || f.Is("declare") || f.IsOp(";"))
            {
                steps.Add(Step.NoOp());
                return steps;
            }
            if (f.Is("if")) { steps.Add(If(list)); return steps; }
            if (f.Is("begin"))
            {
                if (s1 != null && (s1.Is("tran") || s1.Is("transaction"))) { steps.Add(Step.Plain("BEGIN")); return steps; }
                return Body(list);
            }
            if (f.Is("commit")) { steps.Add(Step.Plain("COMMIT")); return steps; }
            if (f.Is("rollback")) { steps.Add(Step.Plain("ROLLBACK")); return steps; }
            if (f.Is("create"))
            {
                int k = 1;
                while (k < list.Count && (list[k].Is("unique") || list[k].Is("clustered") || list[k].Is("nonclustered"))) k++;
                if (k < list.Count && list[k].Is("table")) { steps.Add(CreateTable(list)); return steps; }
                if (k < list.Count && list[k].Is("index")) { steps.Add(CreateIndex(list)); return steps; }
                if (k < list.Count && list[k].Is("view")) { steps.Add(CreateView(list)); return steps; }
                if (k < list.Count && (list[k].Is("fulltext") || list[k].Is("statistics") || list[k].Is("xml") || list[k].Is("spatial")))
                {
                    steps.Add(Step.NoOp());
                    return steps;
                }
                throw new StandInException("The SQLite stand-in does not support this CREATE statement: " + SqlTokens.Emit(list));
            }
            if (f.Is("alter") && s1 != null && s1.Is("table")) return AlterTable(list);
            if (f.Is("drop")) { steps.Add(Drop(list)); return steps; }
            if (f.Is("truncate") && s1 != null && s1.Is("table"))
            {
                string name = LastName(list, 2, list.Count);
                steps.Add(Step.Plain("DELETE FROM " + Q(name)));
                steps.Add(Step.Plain("DELETE FROM sqlite_sequence WHERE name = '" + name.Replace("'", "''") + "' COLLATE NOCASE"));
                return steps;
            }
            if (f.Is("exec") || f.Is("execute")) return Exec(list);

            steps.Add(Generic(list));
            return steps;
        }

        Step Generic(List<Node> list)
        {
            TreePass(list, true);
            var step = Step.Plain(SqlTokens.Emit(list));
            var f = list.Count > 0 ? list[0] : null;
            step.IsQuery = f != null && (f.Is("select") || f.Is("with") || f.Is("values") || f.Is("pragma") || f.IsGroup);
            step.Tree = list;
            return step;
        }

        /// <summary>BEGIN ... END block or a bare run of statements without separators.</summary>
        List<Step> Body(List<Node> list)
        {
            var nodes = new List<Node>(list);
            if (nodes.Count > 0 && nodes[0].Is("begin") && nodes[nodes.Count - 1].Is("end"))
                nodes = nodes.GetRange(1, nodes.Count - 2);
            var steps = new List<Step>();
            foreach (var stmt in SplitStatements(nodes))
                if (stmt.Count > 0) steps.AddRange(Statement(stmt));
            return steps;
        }

        static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "create", "alter", "drop", "insert", "update", "delete", "exec", "execute", "if", "truncate", "print", "declare" };

        /// <summary>T-SQL lets statements follow each other without ';'; split at statement keywords.</summary>
        static List<List<Node>> SplitStatements(List<Node> nodes)
        {
            var result = new List<List<Node>>();
            var cur = new List<Node>();
            int block = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                var n = nodes[i];
                if (n.IsOp(";") && block == 0)
                {
                    result.Add(cur);
                    cur = new List<Node>();
                    continue;
                }
                bool start = block == 0 && cur.Count > 0 && n.Kind == TokKind.Word && !n.IsGroup && StatementStarts.Contains(n.Text)
                             && !(i > 0 && (nodes[i - 1].Is("on") || nodes[i - 1].Is("for") || nodes[i - 1].Is("instead") || nodes[i - 1].Is("after")))
                             && !(cur[0].Is("if") && cur.Count <= 3);
                // an IF statement owns the statement (or block) that follows its condition
                if (start && cur[0].Is("if") && !IfHasBody(cur)) start = false;
                if (start)
                {
                    result.Add(cur);
                    cur = new List<Node>();
                }
                if (n.Is("begin") && !(i + 1 < nodes.Count && (nodes[i + 1].Is("tran") || nodes[i + 1].Is("transaction")))) block++;
                else if (n.Is("case")) block++;
                else if (n.Is("end") && block > 0) block--;
                cur.Add(n);
            }
            if (cur.Count > 0) result.Add(cur);
            return result;
        }

        /// <summary>True when an IF's statement so far already holds its condition and a complete body.</summary>
        static bool IfHasBody(List<Node> cur)
        {
            int k = ConditionEnd(cur);
            if (k < 0 || k >= cur.Count) return false;
            if (cur[k].Is("begin")) return cur[cur.Count - 1].Is("end");
            return cur.Count > k + 1;
        }

        /// <summary>Index just past the condition of an IF statement, or -1.</summary>
        static int ConditionEnd(List<Node> list)
        {
            int k = 1;
            if (k < list.Count && list[k].Is("not")) k++;
            if (k + 1 < list.Count && list[k].Is("exists") && list[k + 1].IsGroup) return k + 2;
            if (k + 2 < list.Count && list[k].Kind == TokKind.Word && list[k + 1].IsGroup && list[k + 2].Is("is"))
            {
                k += 3;
                if (k < list.Count && list[k].Is("not")) k++;
                if (k < list.Count && list[k].Is("null")) return k + 1;
            }
            return -1;
        }

        // ================================================================== IF

        Step If(List<Node> list)
        {
            var step = new Step { Kind = StepKind.If };
            int k = 1;
            bool negate = false;
            if (k < list.Count && list[k].Is("not")) { negate = true; k++; }
            if (k + 1 < list.Count && list[k].Is("exists") && list[k + 1].IsGroup)
            {
                ExistsCondition(step, list[k + 1]);
                k += 2;
            }
            else if (k + 2 < list.Count && (list[k].Is("object_id") || list[k].Is("col_length")) && list[k + 1].IsGroup && list[k + 2].Is("is"))
            {
                var args = SqlTokens.SplitCommas(list[k + 1].Kids).Select(a => a.Count > 0 ? a[0].StringValue : null).ToList();
                if (list[k].Is("object_id"))
                {
                    step.Cond = CondKind.Object;
                    step.ObjName = StripName(args[0]);
                }
                else
                {
                    step.Cond = CondKind.Column;
                    step.TableName = StripName(args[0]);
                    step.ObjName = StripName(args.Count > 1 ? args[1] : null);
                }
                k += 3;
                bool isNot = false;
                if (k < list.Count && list[k].Is("not")) { isNot = true; k++; }
                if (k < list.Count && list[k].Is("null")) k++;
                // OBJECT_ID(x) IS NULL means "x does not exist"
                if (!isNot) negate = !negate;
            }
            else throw new StandInException("The SQLite stand-in does not support this IF condition: " + SqlTokens.Emit(list));
            step.Negate = negate;

            var rest = list.GetRange(k, list.Count - k);
            int elseAt = FindElse(rest);
            if (elseAt >= 0)
            {
                step.Then = Body(rest.GetRange(0, elseAt));
                step.Else = Body(rest.GetRange(elseAt + 1, rest.Count - elseAt - 1));
            }
            else
            {
                step.Then = Body(rest);
                step.Else = new List<Step>();
            }
            return step;
        }

        static int FindElse(List<Node> nodes)
        {
            int block = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                var n = nodes[i];
                if (n.Is("begin") && !(i + 1 < nodes.Count && (nodes[i + 1].Is("tran") || nodes[i + 1].Is("transaction")))) block++;
                else if (n.Is("case")) block++;
                else if (n.Is("end") && block > 0) block--;
                else if (n.Is("else") && block == 0) return i;
                else if (n.Is("if") && block == 0 && i > 0) return -1; // nested IF owns the rest
            }
            return -1;
        }

        void ExistsCondition(Step step, Node group)
        {
            var leaves = SqlTokens.Leaves(group.Kids).ToList();
            var words = new HashSet<string>(leaves.Where(l => l.IsName).Select(l => l.Name.ToLowerInvariant()));
            bool sys = words.Contains("sys") || words.Contains("information_schema");
            bool indexes = words.Contains("sysindexes") || (sys && words.Contains("indexes"));
            bool columns = words.Contains("syscolumns") || (sys && words.Contains("columns"));
            bool catalog = indexes || columns || words.Contains("sysobjects") ||
                           (sys && (words.Contains("objects") || words.Contains("tables") || words.Contains("views")));
            if (!catalog)
            {
                var kids = new List<Node>(group.Kids);
                TreePass(kids, false);
                step.Cond = CondKind.Exists;
                step.ExistsSql = "SELECT EXISTS(" + SqlTokens.Emit(kids) + ")";
                return;
            }

            string objectId = FindObjectId(group.Kids);
            string nameEq = FindEquals(leaves, "name");
            string tableNameEq = FindEquals(leaves, "table_name");
            string columnNameEq = FindEquals(leaves, "column_name");

            if (indexes && nameEq != null)
            {
                step.Cond = CondKind.Index;
                step.ObjName = StripName(nameEq);
            }
            else if (columns && (objectId != null || tableNameEq != null) && (nameEq != null || columnNameEq != null))
            {
                step.Cond = CondKind.Column;
                step.TableName = StripName(objectId ?? tableNameEq);
                step.ObjName = StripName(columnNameEq ?? nameEq);
            }
            else if (objectId != null)
            {
                step.Cond = CondKind.Object;
                step.ObjName = StripName(objectId);
            }
            else if (tableNameEq != null)
            {
                step.Cond = CondKind.Table;
                step.ObjName = StripName(tableNameEq);
            }
            else if (nameEq != null)
            {
                step.Cond = CondKind.Object;
                step.ObjName = StripName(nameEq);
            }
            else throw new StandInException("The SQLite stand-in cannot read this catalog query: " + SqlTokens.Emit(group.Kids));
        }

        static string FindObjectId(List<Node> nodes)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                var n = nodes[i];
                if (n.Is("object_id") && i + 1 < nodes.Count && nodes[i + 1].IsGroup && nodes[i + 1].Kids.Count > 0 &&
                    nodes[i + 1].Kids[0].Kind == TokKind.String)
                    return nodes[i + 1].Kids[0].StringValue;
                if (n.IsGroup)
                {
                    var inner = FindObjectId(n.Kids);
                    if (inner != null) return inner;
                }
            }
            return null;
        }

        static string FindEquals(List<Node> leaves, string column)
        {
            for (int i = 0; i + 2 < leaves.Count; i++)
            {
                if (leaves[i].IsName && string.Equals(leaves[i].Name, column, StringComparison.OrdinalIgnoreCase) &&
                    leaves[i + 1].IsOp("=") && leaves[i + 2].Kind == TokKind.String)
                    return leaves[i + 2].StringValue;
            }
            return null;
        }

        /// <summary>'[dbo].[x]' or 'dbo.x' -> x</summary>
        static string StripName(string s)
        {
            if (s == null) return null;
            s = s.Trim();
            int dot = s.LastIndexOf("].", StringComparison.Ordinal);
            if (dot >= 0) s = s.Substring(dot + 2);
            else
            {
                dot = s.LastIndexOf('.');
                if (dot >= 0 && !s.StartsWith("[", StringComparison.Ordinal)) s = s.Substring(dot + 1);
            }
            return s.Trim('[', ']', '"', '`', ' ');
        }

        // ================================================================== EXEC

        List<Step> Exec(List<Node> list)
        {
            // EXEC [@ret =] [db.][schema.]proc args...
            int i = 1;
            if (i + 1 < list.Count && list[i].Kind == TokKind.Word && list[i].Text.StartsWith("@", StringComparison.Ordinal) && list[i + 1].IsOp("="))
                i += 2;
            string proc = null;
            while (i < list.Count && list[i].IsName)
            {
                proc = list[i].Name;
                if (i + 1 < list.Count && list[i + 1].IsOp(".")) i += 2;
                else break;
            }
            string p = (proc ?? "").ToLowerInvariant();
            if (p == "sp_executesql")
            {
                var str = list.FirstOrDefault(n => n.Kind == TokKind.String);
                if (str == null) throw new StandInException("sp_executesql without a literal statement is not supported by the SQLite stand-in");
                return Translate(str.StringValue);
            }
            if (p == "sp_addextendedproperty" || p == "sp_updateextendedproperty" || p == "sp_dropextendedproperty" ||
                p == "sp_bindefault" || p == "sp_bindrule" || p == "sp_dboption" || p == "sp_fulltext_database")
                return new List<Step> { Step.NoOp() };
            throw new StandInException("The SQLite stand-in cannot run stored procedure " + proc);
        }

        // ================================================================== DDL

        static string Q(string name) { return "[" + name + "]"; }

        /// <summary>The last identifier in list[from..to) (handles a.b.c).</summary>
        static string LastName(List<Node> list, int from, int to)
        {
            string name = null;
            for (int i = from; i < to && i < list.Count; i++)
            {
                if (list[i].IsGroup) break;
                if (list[i].IsName) name = list[i].Name;
            }
            return name;
        }

        sealed class ColumnDef
        {
            public string Name;
            public string Decl;
            public bool IsText;
            public bool Identity;
            public bool PrimaryKey;
            public bool HasDefault;
            public bool NotNull;
            public List<string> Parts = new List<string>();
        }

        static readonly HashSet<string> ConstraintWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "not", "null", "constraint", "default", "primary", "unique", "identity", "collate", "check", "references", "with" };

        Step CreateTable(List<Node> list)
        {
            int k = 1;
            while (k < list.Count && !list[k].Is("table")) k++;
            k++;
            if (k + 2 < list.Count && list[k].Is("if") && list[k + 1].Is("not") && list[k + 2].Is("exists")) k += 3;
            string name = null;
            while (k < list.Count && !list[k].IsGroup)
            {
                if (list[k].IsName) name = list[k].Name;
                k++;
            }
            if (name == null || k >= list.Count)
                throw new StandInException("The SQLite stand-in cannot read this CREATE TABLE: " + SqlTokens.Emit(list));
            var items = SqlTokens.SplitCommas(list[k].Kids).Where(i => i.Count > 0).ToList();

            var columns = new List<ColumnDef>();
            var tableItems = new List<List<Node>>();
            foreach (var item in items)
            {
                var first = item[0];
                if (first.Is("constraint") || (first.Is("primary") && item.Count > 1 && item[1].Is("key")) ||
                    first.Is("unique") || first.Is("foreign") || first.Is("check") || first.Is("index"))
                    tableItems.Add(item);
                else
                {
                    var col = Column(item, false);
                    if (col != null) columns.Add(col);
                }
            }

            var identity = columns.FirstOrDefault(c => c.Identity);
            var outItems = new List<string>();
            foreach (var c in columns)
            {
                if (c.Identity && c != identity) c.Identity = false;
                outItems.Add(EmitColumn(c, identity != null));
            }
            foreach (var item in tableItems)
            {
                string s = TableConstraint(item, identity);
                if (s != null) outItems.Add(s);
            }
            return Step.Ddl("CREATE TABLE IF NOT EXISTS " + Q(name) + " (\n  " + string.Join(",\n  ", outItems) + "\n)");
        }

        string EmitColumn(ColumnDef c, bool tableHasIdentity)
        {
            var sb = new StringBuilder(Q(c.Name));
            if (c.Identity)
            {
                sb.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
            }
            else
            {
                if (!string.IsNullOrEmpty(c.Decl)) sb.Append(' ').Append(c.Decl);
                if (c.IsText) sb.Append(" COLLATE NOCASE");
                if (c.PrimaryKey) sb.Append(tableHasIdentity ? " UNIQUE" : " PRIMARY KEY");
            }
            foreach (var p in c.Parts) sb.Append(' ').Append(p);
            return sb.ToString();
        }

        /// <summary>Reads one column definition (T-SQL or Jet DDL).</summary>
        ColumnDef Column(List<Node> item, bool alter)
        {
            var c = new ColumnDef { Name = item[0].Name };
            int k = 1;
            if (k < item.Count && item[k].Is("as")) return null; // computed column: dropped
            string baseType = null, typeArgs = null;
            if (k < item.Count && item[k].IsName && !ConstraintWords.Contains(item[k].Name))
            {
                baseType = item[k].Name.ToLowerInvariant();
                k++;
                if (baseType == "double" && k < item.Count && item[k].Is("precision")) k++;
                if ((baseType == "national" || baseType == "long") && k < item.Count && item[k].IsName && !ConstraintWords.Contains(item[k].Name))
                {
                    baseType = baseType + " " + item[k].Name.ToLowerInvariant();
                    k++;
                }
                if (k < item.Count && item[k].IsGroup)
                {
                    typeArgs = SqlTokens.Emit(item[k].Kids);
                    k++;
                }
            }
            if (baseType == "autoincrement" || baseType == "counter" || baseType == "identity")
            {
                c.Identity = true;
                baseType = "int";
            }
            bool isText;
            c.Decl = DeclType(baseType, typeArgs, out isText);
            c.IsText = isText;

            while (k < item.Count)
            {
                var n = item[k];
                Node n1 = k + 1 < item.Count ? item[k + 1] : null;
                if (n.Is("identity")) { c.Identity = true; k++; if (k < item.Count && item[k].IsGroup) k++; continue; }
                if (n.Is("constraint")) { k += 2; continue; }
                if (n.Is("not") && n1 != null && n1.Is("null")) { c.Parts.Add("NOT NULL"); c.NotNull = true; k += 2; continue; }
                if (n.Is("not") && n1 != null && n1.Is("for")) { k += 3; continue; } // NOT FOR REPLICATION
                if (n.Is("null")) { c.Parts.Add("NULL"); k++; continue; }
                if (n.Is("primary") && n1 != null && n1.Is("key"))
                {
                    c.PrimaryKey = true;
                    k += 2;
                    while (k < item.Count && (item[k].Is("clustered") || item[k].Is("nonclustered") || item[k].Is("asc") || item[k].Is("desc"))) k++;
                    continue;
                }
                if (n.Is("unique"))
                {
                    c.Parts.Add("UNIQUE");
                    k++;
                    while (k < item.Count && (item[k].Is("clustered") || item[k].Is("nonclustered"))) k++;
                    continue;
                }
                if (n.Is("clustered") || n.Is("nonclustered") || n.Is("rowguidcol") || n.Is("sparse") || n.Is("filestream")) { k++; continue; }
                if (n.Is("collate")) { k += 2; continue; }
                if (n.Is("default"))
                {
                    k++;
                    string d = DefaultValue(item, ref k);
                    if (alter && (d == LocalNowDefault || d == UtcNowDefault || d == TodayDefault)) d = NowLiteral;
                    c.Parts.Add("DEFAULT " + d);
                    c.HasDefault = true;
                    continue;
                }
                if (n.Is("with"))
                {
                    k++;
                    if (k < item.Count) k++; // WITH (options) / Jet WITH COMPRESSION
                    continue;
                }
                if (n.Is("on") && n1 != null && !n1.Is("delete") && !n1.Is("update") && !n1.Is("conflict")) { k += 2; continue; }
                if (n.Is("check") && n1 != null && n1.IsGroup)
                {
                    var kids = new List<Node>(n1.Kids);
                    TreePass(kids, false);
                    c.Parts.Add("CHECK (" + SqlTokens.Emit(kids) + ")");
                    k += 2;
                    continue;
                }
                if (n.Is("references"))
                {
                    c.Parts.Add(SqlTokens.Emit(item, k, item.Count));
                    break;
                }
                c.Parts.Add(SqlTokens.Emit(item, k, k + 1));
                k++;
            }
            if (alter && c.NotNull && !c.HasDefault) c.Parts.Remove("NOT NULL");
            return c;
        }

        /// <summary>Column default: getdate()/now() become the local time of the insert.</summary>
        string DefaultValue(List<Node> item, ref int k)
        {
            if (k >= item.Count) return "NULL";
            var n = item[k];
            if (n.IsGroup)
            {
                k++;
                string t = TimeDefault(n.Kids);
                if (t != null) return t;
                var kids = new List<Node>(n.Kids);
                TreePass(kids, false);
                return "(" + SqlTokens.Emit(kids) + ")";
            }
            if (n.Kind == TokKind.Word && k + 1 < item.Count && item[k + 1].IsGroup)
            {
                var call = item.GetRange(k, 2);
                k += 2;
                string t = TimeDefault(call);
                if (t != null) return t;
                var copy = new List<Node>(call);
                TreePass(copy, false);
                return "(" + SqlTokens.Emit(copy) + ")";
            }
            if ((n.IsOp("-") || n.IsOp("+")) && k + 1 < item.Count)
            {
                k += 2;
                return (n.Text == "-" ? "-" : "") + item[k - 1].Text;
            }
            k++;
            if (n.Kind == TokKind.String || n.Kind == TokKind.Number || n.Kind == TokKind.Raw) return n.Text;
            if (n.Is("yes") || n.Is("on")) return "1";
            if (n.Is("no") || n.Is("off")) return "0";
            if (n.Is("current_timestamp") || (n.Kind == TokKind.Word && NowFunctions.Contains(n.Text))) return LocalNowDefault;
            return n.Text;
        }

        string TimeDefault(List<Node> nodes)
        {
            var leaves = SqlTokens.Leaves(nodes).ToList();
            for (int i = 0; i < leaves.Count; i++)
            {
                var l = leaves[i];
                if (l.Kind != TokKind.Word) continue;
                if (NowFunctions.Contains(l.Text)) return LocalNowDefault;
                if (UtcFunctions.Contains(l.Text)) return UtcNowDefault;
                if (_jet && (l.Is("date") || l.Is("today")) && leaves.Count <= i + 3) return TodayDefault;
            }
            return null;
        }

        /// <summary>Declared type written into SQLite; the reader maps it back to a CLR type.</summary>
        internal static string DeclType(string baseType, string args, out bool isText)
        {
            isText = false;
            if (baseType == null) return "";
            switch (baseType)
            {
                case "int": case "integer": case "long": case "int4": case "mediumint":
                    return "int";
                case "smallint": case "short": case "int2":
                    return "smallint";
                case "tinyint": case "byte": case "int1":
                    return "tinyint";
                case "bigint": case "int8":
                    return "bigint";
                case "bit": case "yesno": case "logical": case "logical1": case "boolean": case "bool":
                    return "bit";
                case "datetime": case "smalldatetime": case "date": case "time": case "datetime2": case "datetimeoffset":
                    return "datetime";
                case "money": case "smallmoney": case "currency":
                    return "money";
                case "decimal": case "numeric": case "dec":
                    return "decimal" + (args != null ? "(" + args + ")" : "");
                case "float": case "double": case "float8": case "ieeedouble":
                    return "float";
                case "real": case "single": case "float4": case "ieeesingle":
                    return "real";
                case "char": case "nchar": case "varchar": case "nvarchar": case "string": case "character":
                case "national char": case "national character": case "national varchar": case "alphanumeric": case "sysname":
                    isText = true;
                    if (args == null) return "nvarchar(255)";
                    if (args.Trim().Equals("max", StringComparison.OrdinalIgnoreCase)) return "ntext";
                    return "nvarchar(" + args + ")";
                case "text":
                    isText = true;
                    // Jet: TEXT(n) is a short string; T-SQL text is a long one
                    return args != null ? "nvarchar(" + args + ")" : "ntext";
                case "ntext": case "memo": case "longtext": case "longchar": case "note": case "xml": case "hyperlink":
                case "long varchar": case "long text":
                    isText = true;
                    return "ntext";
                case "uniqueidentifier": case "guid":
                    isText = true;
                    return "nvarchar(36)";
                case "image": case "binary": case "varbinary": case "longbinary": case "oleobject": case "general":
                case "blob": case "rowversion": case "timestamp": case "long binary":
                    return "blob";
                default:
                    return baseType + (args != null ? "(" + args + ")" : "");
            }
        }

        static List<string> KeyColumns(Node group)
        {
            var cols = new List<string>();
            foreach (var part in SqlTokens.SplitCommas(group.Kids))
                if (part.Count > 0 && part[0].IsName) cols.Add(part[0].Name);
            return cols;
        }

        string TableConstraint(List<Node> item, ColumnDef identity)
        {
            int k = 0;
            if (item[0].Is("constraint")) k = 2;
            if (k >= item.Count) return null;
            var n = item[k];
            if (n.Is("primary") || n.Is("unique"))
            {
                bool pk = n.Is("primary");
                k += pk ? 2 : 1;
                while (k < item.Count && !item[k].IsGroup) k++;
                if (k >= item.Count) return null;
                var cols = KeyColumns(item[k]);
                if (cols.Count == 0) return null;
                if (pk && identity != null)
                {
                    if (cols.Count == 1 && string.Equals(cols[0], identity.Name, StringComparison.OrdinalIgnoreCase)) return null;
                    pk = false;
                }
                return (pk ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(Q)) + ")";
            }
            if (n.Is("foreign"))
            {
                // FOREIGN KEY (a) REFERENCES t (b) [ON DELETE ...]; drop trailing NOT FOR REPLICATION / ON [PRIMARY]
                var parts = new List<Node>();
                for (int i = k; i < item.Count; i++)
                {
                    if (item[i].Is("not") && i + 1 < item.Count && item[i + 1].Is("for")) break;
                    parts.Add(item[i]);
                }
                return SqlTokens.Emit(parts);
            }
            if (n.Is("check") && k + 1 < item.Count && item[k + 1].IsGroup)
            {
                var kids = new List<Node>(item[k + 1].Kids);
                TreePass(kids, false);
                return "CHECK (" + SqlTokens.Emit(kids) + ")";
            }
            return null; // DEFAULT ... FOR, INDEX ..., anything else SQLite has no use for
        }

        Step CreateIndex(List<Node> list)
        {
            int k = 1;
            bool unique = false;
            while (k < list.Count && !list[k].Is("index"))
            {
                if (list[k].Is("unique")) unique = true;
                k++;
            }
            k++;
            if (k + 2 < list.Count && list[k].Is("if") && list[k + 1].Is("not") && list[k + 2].Is("exists")) k += 3;
            string name = null;
            while (k < list.Count && !list[k].Is("on"))
            {
                if (list[k].IsName) name = list[k].Name;
                k++;
            }
            k++;
            string table = null;
            while (k < list.Count && !list[k].IsGroup)
            {
                if (list[k].IsName) table = list[k].Name;
                k++;
            }
            if (name == null || table == null || k >= list.Count)
                throw new StandInException("The SQLite stand-in cannot read this CREATE INDEX: " + SqlTokens.Emit(list));
            var cols = new List<string>();
            foreach (var part in SqlTokens.SplitCommas(list[k].Kids))
            {
                if (part.Count == 0 || !part[0].IsName) continue;
                string col = Q(part[0].Name);
                if (part.Count > 1 && (part[1].Is("asc") || part[1].Is("desc"))) col += " " + part[1].Text.ToUpperInvariant();
                cols.Add(col);
            }
            return Step.Ddl("CREATE " + (unique ? "UNIQUE " : "") + "INDEX IF NOT EXISTS " + Q(name) + " ON " + Q(table) +
                            " (" + string.Join(", ", cols) + ")");
        }

        Step CreateView(List<Node> list)
        {
            int k = 1;
            while (k < list.Count && !list[k].Is("as")) k++;
            string name = LastName(list, 2, k);
            var body = list.GetRange(k + 1, list.Count - k - 1);
            TreePass(body, true);
            return Step.Ddl("CREATE VIEW IF NOT EXISTS " + Q(name) + " AS " + SqlTokens.Emit(body));
        }

        List<Step> AlterTable(List<Node> list)
        {
            var steps = new List<Step>();
            int k = 2;
            string table = null;
            while (k < list.Count && (list[k].IsName || list[k].IsOp(".")) &&
                   !(list[k].Is("add") || list[k].Is("drop") || list[k].Is("alter") || list[k].Is("with") ||
                     list[k].Is("check") || list[k].Is("nocheck")))
            {
                if (list[k].IsName) table = list[k].Name;
                k++;
            }
            if (k < list.Count && list[k].Is("with")) k += 2;
            if (table == null || k >= list.Count) throw new StandInException("The SQLite stand-in cannot read this ALTER TABLE: " + SqlTokens.Emit(list));
            var verb = list[k];
            k++;
            if (verb.Is("add"))
            {
                if (k < list.Count && list[k].Is("column")) k++;
                if (k < list.Count && (list[k].Is("constraint") || list[k].Is("primary") || list[k].Is("foreign") ||
                                       list[k].Is("unique") || list[k].Is("check") || list[k].Is("default")))
                {
                    steps.Add(Step.NoOp());
                    return steps;
                }
                foreach (var item in SqlTokens.SplitCommas(list.GetRange(k, list.Count - k)))
                {
                    if (item.Count == 0) continue;
                    var col = Column(item, true);
                    if (col == null) continue;
                    col.Identity = false;
                    steps.Add(Step.Ddl("ALTER TABLE " + Q(table) + " ADD COLUMN " + EmitColumn(col, false)));
                }
                return steps;
            }
            if (verb.Is("drop"))
            {
                if (k < list.Count && list[k].Is("column"))
                {
                    k++;
                    foreach (var item in SqlTokens.SplitCommas(list.GetRange(k, list.Count - k)))
                        if (item.Count > 0) steps.Add(Step.Ddl("ALTER TABLE " + Q(table) + " DROP COLUMN " + Q(item[item.Count - 1].Name)));
                    return steps;
                }
                steps.Add(Step.NoOp()); // DROP CONSTRAINT
                return steps;
            }
            // ALTER COLUMN, CHECK/NOCHECK CONSTRAINT ...: SQLite's loose typing has no use for them
            steps.Add(Step.NoOp());
            return steps;
        }

        Step Drop(List<Node> list)
        {
            if (list.Count < 3) throw new StandInException("The SQLite stand-in cannot read: " + SqlTokens.Emit(list));
            var what = list[1];
            int k = 2;
            bool ifExists = false;
            if (k + 1 < list.Count && list[k].Is("if") && list[k + 1].Is("exists")) { ifExists = true; k += 2; }
            if (what.Is("table") || what.Is("view"))
            {
                string name = LastName(list, k, list.Count);
                return Step.Ddl("DROP " + what.Text.ToUpperInvariant() + (ifExists ? " IF EXISTS " : " ") + Q(name));
            }
            if (what.Is("index"))
            {
                // DROP INDEX t.ix | DROP INDEX ix ON t
                int on = list.FindIndex(k, n => n.Is("on"));
                string name = on > 0 ? LastName(list, k, on) : LastName(list, k, list.Count);
                return Step.Ddl("DROP INDEX IF EXISTS " + Q(name));
            }
            if (what.Is("trigger"))
                return Step.Ddl("DROP TRIGGER IF EXISTS " + Q(LastName(list, k, list.Count)));
            return Step.NoOp(); // procedures, functions, statistics ...
        }

        // ================================================================== expressions

        /// <summary>Rewrites functions, TOP, table hints and T-SQL/Jet oddities, inner groups first.</summary>
        void TreePass(List<Node> list, bool top)
        {
            foreach (var n in list)
                if (n.IsGroup) TreePass(n.Kids, false);

            // table hints: t WITH (NOLOCK), t (nolock)
            for (int i = 1; i < list.Count; i++)
            {
                var g = list[i];
                if (!g.IsGroup || g.Kids.Count == 0) continue;
                if (!(list[i - 1].IsName || list[i - 1].Is("with"))) continue;
                bool hints = g.Kids.All(x => x.IsOp(",") || x.IsGroup || (x.Kind == TokKind.Word && TableHints.Contains(x.Text)));
                if (!hints || !g.Kids.Any(x => !x.IsGroup && x.Kind == TokKind.Word && TableHints.Contains(x.Text))) continue;
                if (list[i - 1].Is("with"))
                {
                    list.RemoveRange(i - 1, 2);
                    i -= 2;
                }
                else
                {
                    // "name(nolock)" after a table name; not a function call such as count(x)
                    list.RemoveAt(i);
                    i--;
                }
            }

            // functions
            for (int i = 0; i + 1 < list.Count; i++)
            {
                var w = list[i];
                if (w.Kind != TokKind.Word || !list[i + 1].IsGroup) continue;
                if (i > 0 && (list[i - 1].IsOp(".") || list[i - 1].Is("into") || list[i - 1].Is("table") ||
                              list[i - 1].Is("update") || list[i - 1].Is("from") || list[i - 1].Is("join")))
                    continue;
                var rewritten = Function(w.Text.ToLowerInvariant(), list[i + 1].Kids);
                if (rewritten == null) continue;
                list[i] = rewritten;
                list.RemoveAt(i + 1);
            }

            // SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].Is("select")) continue;
                int j = i + 1;
                while (j < list.Count && (list[j].Is("distinct") || list[j].Is("all"))) j++;
                if (j + 1 >= list.Count || !list[j].Is("top")) continue;
                var limit = list[j + 1];
                list.RemoveRange(j, 2);
                if (j < list.Count && list[j].Is("percent")) list.RemoveAt(j);
                if (j + 1 < list.Count && list[j].Is("with") && list[j + 1].Is("ties")) list.RemoveRange(j, 2);
                int end = list.Count;
                for (int k = j; k < list.Count; k++)
                {
                    if (list[k].Is("union") || list[k].Is("except") || list[k].Is("intersect")) { end = k; break; }
                }
                list.Insert(end, Node.W("LIMIT"));
                list.Insert(end + 1, limit);
                if (end < list.Count - 2)
                {
                    // a compound SELECT: the limited part becomes a subquery
                    var part = list.GetRange(i, end + 2 - i);
                    list.RemoveRange(i, end + 2 - i);
                    list.Insert(i, Node.W("SELECT"));
                    list.Insert(i + 1, Node.O("*"));
                    list.Insert(i + 2, Node.W("FROM"));
                    list.Insert(i + 3, Node.Group(part));
                }
            }

            if (top && list.Count > 1)
            {
                if (list[0].Is("delete"))
                {
                    if (list[1].IsOp("*")) list.RemoveAt(1);
                    if (list.Count > 1 && !list[1].Is("from")) list.Insert(1, Node.W("FROM"));
                }
                else if (list[0].Is("insert") && !list[1].Is("into"))
                {
                    list.Insert(1, Node.W("INTO"));
                }
            }
        }

        Node Function(string name, List<Node> kids)
        {
            var args = kids.Count == 0 ? new List<List<Node>>() : SqlTokens.SplitCommas(kids);
            int n = args.Count;
            Func<int, string> A = i => SqlTokens.Emit(args[i]);

            switch (name)
            {
                case "getdate": case "now": case "sysdatetime": case "current_timestamp": case "sysdatetimeoffset":
                    return n == 0 ? Node.R(NowLiteral) : null;
                case "getutcdate": case "sysutcdatetime":
                    return n == 0 ? Node.R("'" + _now.ToUniversalTime().ToString(SqlTokens.DateFormat, CultureInfo.InvariantCulture) + "'") : null;
                case "date":
                    return _jet && n == 0 ? Node.R("'" + _now.ToString("yyyy-MM-dd 00:00:00", CultureInfo.InvariantCulture) + "'") : null;
                case "time":
                    return _jet && n == 0 ? Node.R("'" + _now.ToString("1899-12-30 HH:mm:ss", CultureInfo.InvariantCulture) + "'") : null;
                case "isnull":
                    if (n == 2) return Node.R("ifnull(" + A(0) + ", " + A(1) + ")");
                    if (n == 1) return Node.R("(" + A(0) + " IS NULL)");
                    return null;
                case "nz":
                    if (n == 2) return Node.R("ifnull(" + A(0) + ", " + A(1) + ")");
                    if (n == 1) return Node.R("ifnull(" + A(0) + ", 0)");
                    return null;
                case "len": case "datalength":
                    return n == 1 ? Node.R("length(" + A(0) + ")") : null;
                case "iif":
                    return n == 3 ? Node.R("(CASE WHEN " + A(0) + " THEN " + A(1) + " ELSE " + A(2) + " END)") : null;
                case "left":
                    return n == 2 ? Node.R("substr(" + A(0) + ", 1, " + A(1) + ")") : null;
                case "right":
                    return n == 2 ? Node.R("(CASE WHEN (" + A(1) + ") > 0 THEN substr(" + A(0) + ", -(" + A(1) + ")) ELSE '' END)") : null;
                case "mid": case "substring":
                    return n >= 2 ? Node.R("substr(" + string.Join(", ", args.Select(SqlTokens.Emit)) + ")") : null;
                case "ucase":
                    return n == 1 ? Node.R("upper(" + A(0) + ")") : null;
                case "lcase":
                    return n == 1 ? Node.R("lower(" + A(0) + ")") : null;
                case "charindex":
                    if (n == 2) return Node.R("instr(" + A(1) + ", " + A(0) + ")");
                    if (n == 3) return Node.R(InstrFrom(A(1), A(0), A(2)));
                    return null;
                case "instr":
                    if (n == 3) return Node.R(InstrFrom(A(1), A(2), A(0)));
                    return null;
                case "dateadd":
                    return n == 3 ? Node.R(DateAdd(Unit(args[0]), A(1), A(2))) : null;
                case "datediff":
                    return n >= 3 ? Node.R(DateDiff(Unit(args[0]), A(1), A(2))) : null;
                case "datepart":
                    return n >= 2 ? Node.R(DatePart(Unit(args[0]), A(1))) : null;
                case "year": case "month": case "day": case "hour": case "minute": case "second": case "weekday":
                    return n == 1 ? Node.R(DatePart(name, A(0))) : null;
                case "cast":
                    return Cast(kids);
                case "convert":
                    return n >= 2 ? Convert(args) : null;
                case "newid":
                    return n == 0 ? Node.R("lower(hex(randomblob(16)))") : null;
                case "rand": case "rnd":
                    return n <= 1 ? Node.R("(abs(random() % 1000000) / 1000000.0)") : null;
                case "cstr":
                    return n == 1 ? Node.R("CAST(" + A(0) + " AS TEXT)") : null;
                case "cint": case "clng":
                    return n == 1 ? Node.R("CAST(round(" + A(0) + ") AS INTEGER)") : null;
                case "cdbl": case "csng": case "ccur":
                    return n == 1 ? Node.R("CAST(" + A(0) + " AS REAL)") : null;
                case "cbool":
                    return n == 1 ? Node.R("(CASE WHEN (" + A(0) + ") <> 0 THEN 1 ELSE 0 END)") : null;
                case "cdate":
                    return n == 1 ? Node.R("strftime('%Y-%m-%d %H:%M:%S', " + A(0) + ")") : null;
                case "scope_identity": case "ident_current":
                    return Node.R("last_insert_rowid()");
                case "object_id":
                    return n >= 1 && args[0].Count == 1 && args[0][0].Kind == TokKind.String
                        ? Node.R("(SELECT rowid FROM sqlite_master WHERE name = '" + StripName(args[0][0].StringValue).Replace("'", "''") + "' COLLATE NOCASE)")
                        : null;
                case "count_big":
                    return Node.R("count(" + SqlTokens.Emit(kids) + ")");
                case "space":
                    return n == 1 ? Node.R("substr('" + new string(' ', 255) + "', 1, " + A(0) + ")") : null;
                default:
                    return null;
            }
        }

        static string InstrFrom(string haystack, string needle, string start)
        {
            string sub = "instr(substr(" + haystack + ", " + start + "), " + needle + ")";
            return "(CASE WHEN " + sub + " > 0 THEN " + sub + " + (" + start + ") - 1 ELSE 0 END)";
        }

        string Unit(List<Node> arg)
        {
            string u = arg.Count == 1 ? (arg[0].Kind == TokKind.String ? arg[0].StringValue : arg[0].Name) : SqlTokens.Emit(arg);
            u = (u ?? "").Trim().ToLowerInvariant();
            switch (u)
            {
                case "yyyy": case "yy": case "year": return "year";
                case "q": case "qq": case "quarter": return "quarter";
                case "m": case "mm": case "month": return "month";
                case "y": case "dy": case "dayofyear": return "dayofyear";
                case "d": case "dd": case "day": return "day";
                case "w": case "dw": case "weekday": return "weekday";
                case "ww": case "wk": case "week": case "isowk": case "isoww": case "iso_week": return "week";
                case "h": case "hh": case "hour": return "hour";
                case "n": case "mi": case "minute": return "minute";
                case "s": case "ss": case "second": return "second";
                case "ms": case "millisecond": return "millisecond";
            }
            throw new StandInException("The SQLite stand-in does not know the date unit '" + u + "'");
        }

        static string DateAdd(string unit, string amount, string date)
        {
            string mod;
            switch (unit)
            {
                case "year": mod = "(" + amount + ") || ' years'"; break;
                case "quarter": mod = "((" + amount + ") * 3) || ' months'"; break;
                case "month": mod = "(" + amount + ") || ' months'"; break;
                case "week": mod = "((" + amount + ") * 7) || ' days'"; break;
                case "hour": mod = "(" + amount + ") || ' hours'"; break;
                case "minute": mod = "(" + amount + ") || ' minutes'"; break;
                case "second": mod = "(" + amount + ") || ' seconds'"; break;
                case "millisecond": mod = "((" + amount + ") / 1000.0) || ' seconds'"; break;
                default: mod = "(" + amount + ") || ' days'"; break;
            }
            return "strftime('%Y-%m-%d %H:%M:%S', " + date + ", " + mod + ")";
        }

        static string Part(string fmt, string d) { return "CAST(strftime('" + fmt + "', " + d + ") AS INTEGER)"; }

        static string Floor(string fmt, string d) { return "julianday(strftime('" + fmt + "', " + d + "))"; }

        /// <summary>DATEDIFF counts unit boundaries crossed from a to b (SQL Server and Jet alike).</summary>
        string DateDiff(string unit, string a, string b)
        {
            switch (unit)
            {
                case "year":
                    return "(" + Part("%Y", b) + " - " + Part("%Y", a) + ")";
                case "quarter":
                    return "((" + Part("%Y", b) + " * 4 + (" + Part("%m", b) + " - 1) / 3) - (" + Part("%Y", a) + " * 4 + (" + Part("%m", a) + " - 1) / 3))";
                case "month":
                    return "((" + Part("%Y", b) + " * 12 + " + Part("%m", b) + ") - (" + Part("%Y", a) + " * 12 + " + Part("%m", a) + "))";
                case "week":
                    return "CAST(round((julianday(date(" + b + ")) - " + Part("%w", b) + ") - (julianday(date(" + a + ")) - " + Part("%w", a) + ")) / 7 AS INTEGER)";
                case "weekday":
                    if (_jet) return "CAST((julianday(date(" + b + ")) - julianday(date(" + a + "))) / 7 AS INTEGER)";
                    goto case "day";
                case "day": case "dayofyear":
                    return "CAST(round(julianday(date(" + b + ")) - julianday(date(" + a + "))) AS INTEGER)";
                case "hour":
                    return "CAST(round((" + Floor("%Y-%m-%d %H:00:00", b) + " - " + Floor("%Y-%m-%d %H:00:00", a) + ") * 24) AS INTEGER)";
                case "minute":
                    return "CAST(round((" + Floor("%Y-%m-%d %H:%M:00", b) + " - " + Floor("%Y-%m-%d %H:%M:00", a) + ") * 1440) AS INTEGER)";
                case "second":
                    return "CAST(round((" + Floor("%Y-%m-%d %H:%M:%S", b) + " - " + Floor("%Y-%m-%d %H:%M:%S", a) + ") * 86400) AS INTEGER)";
                default:
                    return "CAST(round((julianday(" + b + ") - julianday(" + a + ")) * 86400000) AS INTEGER)";
            }
        }

        static string DatePart(string unit, string d)
        {
            switch (unit)
            {
                case "year": return Part("%Y", d);
                case "quarter": return "((" + Part("%m", d) + " - 1) / 3 + 1)";
                case "month": return Part("%m", d);
                case "dayofyear": return Part("%j", d);
                case "day": return Part("%d", d);
                case "weekday": return "(" + Part("%w", d) + " + 1)";
                case "week": return "(" + Part("%W", d) + " + 1)";
                case "hour": return Part("%H", d);
                case "minute": return Part("%M", d);
                case "second": return Part("%S", d);
                default: return "0";
            }
        }

        static Node Cast(List<Node> kids)
        {
            int asAt = kids.FindIndex(x => x.Is("as"));
            if (asAt <= 0 || asAt + 1 >= kids.Count) return null;
            string expr = SqlTokens.Emit(kids, 0, asAt);
            string type = kids[asAt + 1].Name;
            return CastTo(type, expr);
        }

        static Node CastTo(string type, string expr)
        {
            switch ((type ?? "").ToLowerInvariant())
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "bit": case "long":
                    return Node.R("CAST(" + expr + " AS INTEGER)");
                case "float": case "real": case "double": case "single":
                    return Node.R("CAST(" + expr + " AS REAL)");
                case "decimal": case "numeric": case "money": case "smallmoney":
                    return Node.R("CAST(" + expr + " AS NUMERIC)");
                case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext": case "string":
                    return Node.R("CAST(" + expr + " AS TEXT)");
                case "datetime": case "smalldatetime": case "date": case "datetime2":
                    return Node.R("strftime('%Y-%m-%d %H:%M:%S', " + expr + ")");
                default:
                    return null;
            }
        }

        static Node Convert(List<List<Node>> args)
        {
            var typeNodes = args[0];
            if (typeNodes.Count == 0 || !typeNodes[0].IsName) return null;
            string type = typeNodes[0].Name.ToLowerInvariant();
            string len = typeNodes.Count > 1 && typeNodes[1].IsGroup ? SqlTokens.Emit(typeNodes[1].Kids) : null;
            string expr = SqlTokens.Emit(args[1]);
            bool isChar = type == "char" || type == "nchar" || type == "varchar" || type == "nvarchar";
            if (isChar && args.Count > 2)
            {
                string fmt = null;
                switch (SqlTokens.Emit(args[2]).Trim())
                {
                    case "20": case "120": case "21": case "121": fmt = "%Y-%m-%d %H:%M:%S"; break;
                    case "23": case "126": fmt = "%Y-%m-%d"; break;
                    case "102": fmt = "%Y.%m.%d"; break;
                    case "111": fmt = "%Y/%m/%d"; break;
                    case "112": fmt = "%Y%m%d"; break;
                    case "101": fmt = "%m/%d/%Y"; break;
                    case "103": fmt = "%d/%m/%Y"; break;
                    case "108": case "8": fmt = "%H:%M:%S"; break;
                }
                if (fmt != null)
                {
                    string s = "strftime('" + fmt + "', " + expr + ")";
                    int n;
                    if (len != null && int.TryParse(len, out n)) s = "substr(" + s + ", 1, " + n + ")";
                    return Node.R(s);
                }
            }
            if (isChar && len != null && !len.Trim().Equals("max", StringComparison.OrdinalIgnoreCase))
                return Node.R("substr(CAST(" + expr + " AS TEXT), 1, " + len + ")");
            return CastTo(type, expr);
        }
    }
}
