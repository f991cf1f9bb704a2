// Stand-in for the SQL Server / Access (Jet) engine over SQLite: turns the T-SQL and Jet SQL
// that the forum sends into a SQLite statement (the step the command then runs). It knows what
// the installer's scripts and the data layers write, and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlStandIn
{
    internal enum StepKind { NoOp, Sql, If }

    internal sealed class Step
    {
        public StepKind Kind;
        public string Sql;
        public bool IsQuery;
        public bool IsDdl;
        /// <summary>Translated nodes of a query, used to type expression columns.</summary>
        public List<Node> Tree;

        // IF [NOT] EXISTS (catalog query) statement: the table or index it looks for
        public bool Negate;
        public string ObjName;
        public Step Then;

        public static Step NoOp() { return new Step { Kind = StepKind.NoOp }; }
        public static Step Ddl(string sql) { return new Step { Kind = StepKind.Sql, Sql = sql, IsDdl = true }; }
    }

    internal sealed class SqlTranslator
    {
        readonly bool _jet;
        readonly DateTime _now;

        public const string LocalNowDefault = "(strftime('%Y-%m-%d %H:%M:%S','now','localtime'))";

        public SqlTranslator(bool jet) : this(jet, DateTime.Now) { }

        public SqlTranslator(bool jet, DateTime now)
        {
            _jet = jet;
            _now = now;
        }

        string NowLiteral { get { return "'" + _now.ToString(SqlTokens.DateFormat, CultureInfo.InvariantCulture) + "'"; } }

        // ================================================================== statements

        public Step Translate(string sql)
        {
            return Statement(SqlTokens.BuildTree(FlatPass(SqlTokens.Tokenize(sql ?? ""))));
        }

        /// <summary>Token rewrites that need no structure.</summary>
        List<Node> FlatPass(List<Node> t)
        {
            var o = new List<Node>(t.Count);
            for (int i = 0; i < t.Count; i++)
            {
                var x = t[i];
                // [dbo].name -> name
                if (x.IsName && string.Equals(x.Name, "dbo", StringComparison.OrdinalIgnoreCase) && i + 1 < t.Count && t[i + 1].IsOp("."))
                {
                    i++;
                    continue;
                }
                if (_jet && x.IsOp("/"))
                {
                    // Jet divides as floating point; SQLite would divide integers as integers.
                    o.Add(Node.O("*"));
                    o.Add(Node.Tok(TokKind.Number, "1.0"));
                    o.Add(Node.O("/"));
                    continue;
                }
                if (x.Kind == TokKind.String)
                {
                    // dates the forum writes as '2006-1-2' or '1/2/2006 3:04:05' compare as 'yyyy-MM-dd HH:mm:ss'
                    string canon;
                    string v = x.StringValue;
                    if (v.Length >= 8 && char.IsDigit(v[0]) && !SqlTokens.IsCanonicalDate(v) && SqlTokens.TryCanonDate(v, out canon))
                        x = Node.S(canon);
                }
                o.Add(x);
            }
            return o;
        }

        Step Statement(List<Node> list)
        {
            // SET ANSI_NULLS ON / SET QUOTED_IDENTIFIER ON
            if (list.Count == 0 || list[0].Is("set")) return Step.NoOp();
            if (list[0].Is("if")) return If(list);
            if (list[0].Is("create"))
            {
                int k = 1;
                if (k < list.Count && list[k].Is("clustered")) k++;
                if (k < list.Count && list[k].Is("table")) return CreateTable(list, k + 1);
                if (k < list.Count && list[k].Is("index")) return CreateIndex(list, k + 1);
                throw new StandInException("The SQLite stand-in does not support this CREATE statement: " + SqlTokens.Emit(list));
            }
            TreePass(list);
            return new Step { Kind = StepKind.Sql, Sql = SqlTokens.Emit(list), IsQuery = list[0].Is("select"), Tree = list };
        }

        // ================================================================== IF

        /// <summary>IF [NOT] EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID('t') ...) or
        /// (... sysindexes WHERE ... name = 'ix'), then one statement, bare or in BEGIN ... END.</summary>
        Step If(List<Node> list)
        {
            var step = new Step { Kind = StepKind.If };
            int k = 1;
            if (k < list.Count && list[k].Is("not")) { step.Negate = true; k++; }
            if (k + 1 >= list.Count || !list[k].Is("exists") || !list[k + 1].IsGroup)
                throw new StandInException("The SQLite stand-in does not support this IF condition: " + SqlTokens.Emit(list));
            step.ObjName = CatalogName(list[k + 1].Kids);
            var body = list.GetRange(k + 2, list.Count - k - 2);
            if (body.Count > 1 && body[0].Is("begin") && body[body.Count - 1].Is("end")) body = body.GetRange(1, body.Count - 2);
            step.Then = Statement(body);
            return step;
        }

        /// <summary>The object a catalog query looks for: its name = '...', else its OBJECT_ID('...').</summary>
        static string CatalogName(List<Node> nodes)
        {
            string objectId = null;
            for (int i = 0; i + 1 < nodes.Count; i++)
            {
                if (nodes[i].Is("name") && nodes[i + 1].IsOp("=") && i + 2 < nodes.Count && nodes[i + 2].Kind == TokKind.String)
                    return StripName(nodes[i + 2].StringValue);
                if (objectId == null && nodes[i].Is("object_id") && nodes[i + 1].IsGroup && nodes[i + 1].Kids.Count == 1)
                    objectId = nodes[i + 1].Kids[0].StringValue;
            }
            if (objectId == null) throw new StandInException("The SQLite stand-in cannot read this catalog query: " + SqlTokens.Emit(nodes));
            return StripName(objectId);
        }

        /// <summary>'[dbo].[x]' -> x</summary>
        static string StripName(string s)
        {
            return s.Substring(s.LastIndexOf('.') + 1).Trim('[', ']');
        }

        // ================================================================== DDL

        static string Q(string name) { return "[" + name + "]"; }

        /// <summary>CREATE TABLE name (columns, [CONSTRAINT pk] PRIMARY KEY [CLUSTERED] (columns) [ON [PRIMARY]]) ...</summary>
        Step CreateTable(List<Node> list, int k)
        {
            string name = null;
            for (; k < list.Count && !list[k].IsGroup; k++)
                if (list[k].IsName) name = list[k].Name;
            if (name == null || k >= list.Count)
                throw new StandInException("The SQLite stand-in cannot read this CREATE TABLE: " + SqlTokens.Emit(list));

            var items = new List<string>();
            string identity = null;
            List<string> key = null;
            foreach (var item in SqlTokens.SplitCommas(list[k].Kids))
            {
                if (item[0].Is("constraint") || item[0].Is("primary"))
                    key = SqlTokens.SplitCommas(item.First(n => n.IsGroup).Kids).Select(c => c[0].Name).ToList();
                else
                    items.Add(Column(item, ref identity));
            }
            // the identity column already is SQLite's INTEGER PRIMARY KEY
            if (key != null && !(key.Count == 1 && string.Equals(key[0], identity, StringComparison.OrdinalIgnoreCase)))
                items.Add("PRIMARY KEY (" + string.Join(", ", key.Select(Q)) + ")");
            return Step.Ddl("CREATE TABLE IF NOT EXISTS " + Q(name) + " (\n  " + string.Join(",\n  ", items) + "\n)");
        }

        /// <summary>One column: T-SQL [c] [type](n) [IDENTITY(1,1)] [NOT] NULL [CONSTRAINT [df] DEFAULT (x)],
        /// or Jet [c] AutoIncrement | type(n) [NOT] NULL [DEFAULT x].</summary>
        string Column(List<Node> item, ref string identity)
        {
            string name = item[0].Name;
            string type = item[1].Name.ToLowerInvariant();
            int k = 2;
            string args = null;
            if (k < item.Count && item[k].IsGroup) args = SqlTokens.Emit(item[k++].Kids);
            bool isIdentity = type == "autoincrement";
            var parts = new List<string>();
            while (k < item.Count)
            {
                var n = item[k];
                if (n.Is("identity")) { isIdentity = true; k += 2; }
                else if (n.Is("constraint")) k += 2;
                else if (n.Is("not") && k + 1 < item.Count && item[k + 1].Is("null")) { parts.Add("NOT NULL"); k += 2; }
                else if (n.Is("null")) { parts.Add("NULL"); k++; }
                else if (n.Is("default")) { k++; parts.Add("DEFAULT " + DefaultValue(item, ref k)); }
                else throw new StandInException("The SQLite stand-in cannot read this column: " + SqlTokens.Emit(item));
            }
            string rest = string.Concat(parts.Select(p => " " + p));
            if (isIdentity)
            {
                identity = name;
                return Q(name) + " INTEGER PRIMARY KEY AUTOINCREMENT" + rest;
            }
            // declared types the reader maps back: int, bigint, bit, datetime, nvarchar(n), ntext
            if (type == "string" || type == "nvarchar") return Q(name) + " nvarchar(" + args + ") COLLATE NOCASE" + rest;
            if (type == "memo" || type == "ntext") return Q(name) + " ntext COLLATE NOCASE" + rest;
            return Q(name) + " " + type + rest;
        }

        /// <summary>Column default: getdate()/now() become the local time of the insert.</summary>
        static string DefaultValue(List<Node> item, ref int k)
        {
            var n = item[k++];
            if (n.IsGroup) // T-SQL: ((0)), (N'Unknow'), (getdate())
                return n.Kids.Count > 0 && IsNow(n.Kids[0]) ? LocalNowDefault : "(" + SqlTokens.Emit(n.Kids) + ")";
            if (IsNow(n)) // Jet: now()
            {
                k++;
                return LocalNowDefault;
            }
            if (n.IsOp("-")) return "-" + item[k++].Text;
            return n.Text;
        }

        static bool IsNow(Node n) { return n.Is("getdate") || n.Is("now"); }

        /// <summary>CREATE [CLUSTERED] INDEX ix ON table (column [ASC|DESC], ...) [ON [PRIMARY]]</summary>
        static Step CreateIndex(List<Node> list, int k)
        {
            string name = list[k].Name;
            int on = list.FindIndex(k, n => n.Is("on"));
            int group = on < 0 ? -1 : list.FindIndex(on, n => n.IsGroup);
            if (name == null || group < 0)
                throw new StandInException("The SQLite stand-in cannot read this CREATE INDEX: " + SqlTokens.Emit(list));
            var cols = SqlTokens.SplitCommas(list[group].Kids)
                .Select(p => Q(p[0].Name) + (p.Count > 1 ? " " + p[1].Text.ToUpperInvariant() : ""));
            return Step.Ddl("CREATE INDEX IF NOT EXISTS " + Q(name) + " ON " + Q(list[group - 1].Name) + " (" + string.Join(", ", cols) + ")");
        }

        // ================================================================== expressions

        /// <summary>Rewrites (nolock), @@IDENTITY, the date functions and TOP, inner groups first.</summary>
        void TreePass(List<Node> list)
        {
            foreach (var n in list)
                if (n.IsGroup) TreePass(n.Kids);

            for (int i = 0; i + 1 < list.Count; i++)
            {
                // @@IDENTITY, Jet's and SQL Server's alike: the id that this connection inserted last
                if (list[i].IsOp("@") && list[i + 1].IsOp("@") && i + 2 < list.Count && list[i + 2].Is("identity"))
                {
                    list[i] = Node.R("last_insert_rowid()");
                    list.RemoveRange(i + 1, 2);
                    continue;
                }
                var g = list[i + 1];
                if (!g.IsGroup) continue;
                // table hint: [t](nolock)
                if (list[i].IsName && g.Kids.Count == 1 && g.Kids[0].Is("nolock"))
                {
                    list.RemoveAt(i + 1);
                    continue;
                }
                if (list[i].Kind != TokKind.Word) continue;
                var rewritten = Function(list[i].Text.ToLowerInvariant(), g.Kids);
                if (rewritten == null) continue;
                list[i] = rewritten;
                list.RemoveAt(i + 1);
            }

            // SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n
            int top = list.Count > 3 && list[1].Is("distinct") ? 2 : 1;
            if (list.Count > top + 1 && list[0].Is("select") && list[top].Is("top"))
            {
                var limit = list[top + 1];
                list.RemoveRange(top, 2);
                list.Add(Node.W("LIMIT"));
                list.Add(limit);
            }
        }

        /// <summary>getdate()/now(), what IDataService.DateAdd/DateDiff write, and T-SQL len()/left().</summary>
        Node Function(string name, List<Node> kids)
        {
            var args = SqlTokens.SplitCommas(kids);
            switch (name)
            {
                case "getdate": case "now":
                    return args.Count == 0 ? Node.R(NowLiteral) : null;
                case "dateadd":
                    return args.Count == 3
                        ? Node.R("strftime('%Y-%m-%d %H:%M:%S', " + SqlTokens.Emit(args[2]) + ", (" + SqlTokens.Emit(args[1]) + ") || ' " + Unit(args[0]) + "s')")
                        : null;
                case "datediff":
                    return args.Count == 3 ? Node.R(DateDiff(Unit(args[0]), SqlTokens.Emit(args[1]), SqlTokens.Emit(args[2]))) : null;
                case "len":
                    return args.Count == 1 ? Node.R("length(" + SqlTokens.Emit(args[0]) + ")") : null;
                case "left":
                    return args.Count == 2 ? Node.R("substr(" + SqlTokens.Emit(args[0]) + ", 1, " + SqlTokens.Emit(args[1]) + ")") : null;
                default:
                    return null;
            }
        }

        /// <summary>The units the forum uses: d (T-SQL d, Jet 'd') and n (T-SQL N, Jet 'N').</summary>
        static string Unit(List<Node> arg)
        {
            string u = arg.Count == 1 ? (arg[0].Kind == TokKind.String ? arg[0].StringValue : arg[0].Name) : SqlTokens.Emit(arg);
            switch (u.Trim().ToLowerInvariant())
            {
                case "d": return "day";
                case "n": return "minute";
            }
            throw new StandInException("The SQLite stand-in does not know the date unit '" + u + "'");
        }

        /// <summary>DATEDIFF counts unit boundaries crossed from a to b (SQL Server and Jet alike).</summary>
        static string DateDiff(string unit, string a, string b)
        {
            if (unit == "day")
                return "CAST(round(julianday(date(" + b + ")) - julianday(date(" + a + "))) AS INTEGER)";
            return "CAST(round((julianday(strftime('%Y-%m-%d %H:%M:00', " + b + ")) - julianday(strftime('%Y-%m-%d %H:%M:00', " + a + "))) * 1440) AS INTEGER)";
        }
    }
}
