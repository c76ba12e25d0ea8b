// Stand-in for SQL Server's T-SQL dialect: splits a batch into statements (IF/ELSE, BEGIN/END kept
// as a tree for the session to run) and rewrites each statement into MariaDB's SQL. It covers the
// forms that this program sends, not T-SQL as a whole.
using System.Text;

namespace SqlServerStandIn;

enum K { Word, Ident, Str, Num, Var, Op, Group }

class Tok
{
    public K Kind;
    public string Text;
    public List<Tok> Kids;

    public Tok(K kind, string text, List<Tok> kids = null) { Kind = kind; Text = text; Kids = kids; }
    public bool Is(string w) => Kind == K.Word && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
    public bool IsAny(params string[] ws) => Kind == K.Word && ws.Any(w => Is(w));
    public bool IsOp(string o) => Kind == K.Op && Text == o;
    public bool IsName => Kind == K.Word || Kind == K.Ident;
    public string Upper => Text?.ToUpperInvariant();
    public override string ToString() => TSql.Render(new List<Tok> { this });
}

abstract class Stmt { }
class Simple : Stmt { public List<Tok> Toks; }
class IfStmt : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
class Block : Stmt { public List<Stmt> Body = new(); }

/// <summary>What the translation needs to know: the parameters' values and which columns hold text.</summary>
class Ctx
{
    public Dictionary<string, object> Values = new(StringComparer.OrdinalIgnoreCase);
    public Func<string, int> ColumnKind = _ => 0;   // 1 text, 2 number, 0 unknown
    public int TranCount;
}

static class TSql
{
    // ---------- tokens ----------

    public static List<Tok> Parse(string sql) => Nest(Lex(sql), 0, out _);

    static List<Tok> Lex(string s)
    {
        var l = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = e < 0 ? n : e + 2;
                continue;
            }
            // The N prefix is dropped, so N'…' becomes a plain string token, whereas SQL Server
            // types such a literal as nvarchar.
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'' || c == '[' || c == '"' || c == '`')
            {
                char close = c == '[' ? ']' : c;
                var sb = new StringBuilder();
                i++;
                while (i < n)
                {
                    if (s[i] == close)
                    {
                        if (i + 1 < n && s[i + 1] == close) { sb.Append(close == '\'' ? "''" : close.ToString()); i += 2; continue; }
                        break;
                    }
                    sb.Append(s[i++]);
                }
                i++;
                l.Add(new Tok(c == '\'' ? K.Str : K.Ident, sb.ToString()));
                continue;
            }
            int st = i;
            if (c == '@' || c == '#' || c == '$' || char.IsLetter(c) || c == '_')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '$' || s[i] == '@' || s[i] == '#')) i++;
                string w = s.Substring(st, i - st);
                l.Add(new Tok(c == '@' ? K.Var : c == '#' ? K.Ident : K.Word, w));
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                }
                l.Add(new Tok(K.Num, s.Substring(st, i - st)));
                continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<=" or ">=" or "<>" or "!=" or "+=" or "-=" or "*=" or "/=" or "!<" or "!>")
            {
                l.Add(new Tok(K.Op, two));
                i += 2;
                continue;
            }
            l.Add(new Tok(K.Op, c.ToString()));
            i++;
        }
        return l;
    }

    static List<Tok> Nest(List<Tok> flat, int start, out int end)
    {
        var l = new List<Tok>();
        int i = start;
        for (; i < flat.Count; i++)
        {
            var t = flat[i];
            if (t.IsOp("(")) { l.Add(new Tok(K.Group, null, Nest(flat, i + 1, out i))); continue; }
            if (t.IsOp(")")) { end = i; return l; }
            l.Add(t);
        }
        end = i;
        return l;
    }

    public static string Render(List<Tok> l)
    {
        var sb = new StringBuilder();
        Tok prev = null;
        foreach (var t in l)
        {
            bool tight = prev == null || t.IsOp(".") || prev.IsOp(".") || t.IsOp(",")
                || (t.Kind == K.Group && prev.IsName && !prev.IsAny("INTERVAL", "AND", "OR", "IN", "AS", "NOT", "THEN", "ELSE", "WHEN"));
            if (!tight) sb.Append(' ');
            switch (t.Kind)
            {
                case K.Str: sb.Append('\'').Append(t.Text).Append('\''); break;
                case K.Ident: sb.Append('`').Append(t.Text.Replace("`", "``")).Append('`'); break;
                case K.Group: sb.Append('(').Append(Render(t.Kids)).Append(')'); break;
                default: sb.Append(t.Text); break;
            }
            prev = t;
        }
        return sb.ToString();
    }

    static Tok W(string w) => new Tok(K.Word, w);
    static Tok G(List<Tok> kids) => new Tok(K.Group, null, kids);

    /// <summary>Tokens of a template in which $0, $1 … stand for the given token lists.</summary>
    static List<Tok> T(string template, params List<Tok>[] args)
    {
        List<Tok> Sub(List<Tok> l)
        {
            var r = new List<Tok>();
            foreach (var t in l)
            {
                if (t.Kind == K.Word && t.Text.StartsWith('$')) r.AddRange(args[int.Parse(t.Text.Substring(1))]);
                else if (t.Kind == K.Group) r.Add(G(Sub(t.Kids)));
                else r.Add(t);
            }
            return r;
        }
        return Sub(Parse(template));
    }

    public static List<List<Tok>> SplitComma(List<Tok> l)
    {
        var r = new List<List<Tok>> { new() };
        foreach (var t in l)
            if (t.IsOp(",")) r.Add(new()); else r[^1].Add(t);
        return r;
    }

    static List<Tok> JoinComma(IEnumerable<List<Tok>> parts)
    {
        var r = new List<Tok>();
        foreach (var p in parts)
        {
            if (r.Count > 0) r.Add(new Tok(K.Op, ","));
            r.AddRange(p);
        }
        return r;
    }

    static int Find(List<Tok> l, int from, params string[] words)
    {
        for (int i = from; i < l.Count; i++) if (l[i].IsAny(words)) return i;
        return -1;
    }

    // ---------- statements ----------

    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "BEGIN", "CREATE", "ALTER", "DROP", "DECLARE", "SET", "EXEC", "EXECUTE",
        "TRUNCATE", "WHILE", "PRINT", "RETURN", "USE", "COMMIT", "ROLLBACK", "GO", "DBCC", "BACKUP", "DUMP", "SAVE",
    };

    public static List<Stmt> Statements(List<Tok> l)
    {
        var r = new List<Stmt>();
        int i = 0;
        while (i < l.Count)
        {
            if (l[i].IsOp(";")) { i++; continue; }
            r.Add(One(l, ref i));
        }
        return r;
    }

    static Stmt One(List<Tok> l, ref int i)
    {
        var t = l[i];
        if (t.Is("IF"))
        {
            int s = ++i;
            while (i < l.Count && !(l[i].Kind == K.Word && Starts.Contains(l[i].Text))) i++;
            var st = new IfStmt { Cond = l.GetRange(s, i - s) };
            st.Then = i < l.Count ? One(l, ref i) : new Block();
            while (i < l.Count && l[i].IsOp(";")) i++;
            if (i < l.Count && l[i].Is("ELSE")) { i++; st.Else = One(l, ref i); }
            return st;
        }
        if (t.Is("BEGIN") && !(i + 1 < l.Count && l[i + 1].IsAny("TRAN", "TRANSACTION", "DISTRIBUTED")))
        {
            var b = new Block();
            i++;
            while (i < l.Count && !l[i].Is("END"))
            {
                if (l[i].IsOp(";")) { i++; continue; }
                b.Body.Add(One(l, ref i));
            }
            i++;
            return b;
        }
        int start = i++;
        string first = t.Upper;
        bool whole = (first == "CREATE" || first == "ALTER") && i < l.Count && l[i].IsAny("PROCEDURE", "PROC", "FUNCTION", "TRIGGER", "VIEW");
        bool seenSet = false, seenSource = false;
        int caseDepth = 0;
        for (; i < l.Count && !whole; i++)
        {
            var x = l[i];
            var prev = l[i - 1];
            if (x.IsOp(";")) break;
            if (x.Kind != K.Word) continue;
            string w = x.Upper;
            if (w == "CASE") { caseDepth++; continue; }
            if (w == "END") { if (caseDepth == 0) break; caseDepth--; continue; }
            if (w == "ELSE") { if (caseDepth == 0) break; continue; }
            if (w == "VALUES") seenSource = true;
            if (!Starts.Contains(w)) continue;
            if (w == "SELECT")
            {
                if (prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT", "AS")) continue;
                if (first == "INSERT" && !seenSource) { seenSource = true; continue; }
            }
            else if (w is "INSERT" or "UPDATE" or "DELETE")
            {
                if (prev.IsAny("ON", "FOR")) continue;
            }
            else if (w == "SET")
            {
                if (first == "UPDATE" && !seenSet) { seenSet = true; continue; }
                if (first == "ALTER" || prev.IsAny("DELETE", "UPDATE")) continue;
            }
            else if (w == "IF")
            {
                if (prev.IsAny("TABLE", "VIEW", "PROCEDURE", "PROC", "INDEX", "FUNCTION", "TRIGGER", "DATABASE", "COLUMN", "CONSTRAINT")) continue;
            }
            else if (w is "DROP" or "ALTER" && first == "ALTER") continue;
            break;
        }
        if (whole) i = l.Count;
        return new Simple { Toks = l.GetRange(start, i - start) };
    }

    // ---------- expressions ----------

    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "READUNCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "READCOMMITTED", "SERIALIZABLE" };

    static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "WHEN", "THEN", "ELSE", "END", "CASE", "SET", "BY", "AS", "IN", "LIKE",
        "IS", "BETWEEN", "VALUES", "HAVING", "DISTINCT", "LIMIT", "UNION", "ALL", "JOIN", "INNER", "OUTER", "CROSS", "ORDER", "GROUP",
        "RETURN", "INTO", "EXISTS", "ASC", "DESC", "TOP", "WITH", "UPDATE", "INSERT", "DELETE", "NULL", "ESCAPE", "OUTPUT", "FOR",
    };

    static readonly HashSet<string> TextFuncs = new(StringComparer.OrdinalIgnoreCase)
        { "CONCAT", "SUBSTRING", "LEFT", "RIGHT", "REPLACE", "LOWER", "UPPER", "LTRIM", "RTRIM", "TRIM", "DATE_FORMAT", "SPACE", "REVERSE", "UUID" };
    static readonly HashSet<string> NumFuncs = new(StringComparer.OrdinalIgnoreCase)
        { "COUNT", "SUM", "AVG", "CHAR_LENGTH", "LENGTH", "LOCATE", "ABS", "ROUND", "FLOOR", "CEILING", "LAST_INSERT_ID", "DATEDIFF", "TIMESTAMPDIFF", "EXTRACT", "YEAR", "MONTH", "DAY" };

    static readonly Dictionary<string, string> Units = new(StringComparer.OrdinalIgnoreCase)
    {
        ["year"] = "YEAR", ["yy"] = "YEAR", ["yyyy"] = "YEAR", ["quarter"] = "QUARTER", ["qq"] = "QUARTER", ["q"] = "QUARTER",
        ["month"] = "MONTH", ["mm"] = "MONTH", ["m"] = "MONTH", ["dayofyear"] = "DAY", ["dy"] = "DAY", ["y"] = "DAY",
        ["day"] = "DAY", ["dd"] = "DAY", ["d"] = "DAY", ["week"] = "WEEK", ["wk"] = "WEEK", ["ww"] = "WEEK",
        ["hour"] = "HOUR", ["hh"] = "HOUR", ["minute"] = "MINUTE", ["mi"] = "MINUTE", ["n"] = "MINUTE",
        ["second"] = "SECOND", ["ss"] = "SECOND", ["s"] = "SECOND",
        ["weekday"] = "WEEKDAY", ["dw"] = "WEEKDAY",
    };

    static readonly Dictionary<int, string> DateStyles = new()
    {
        [20] = "%Y-%m-%d %H:%i:%s", [120] = "%Y-%m-%d %H:%i:%s", [21] = "%Y-%m-%d %H:%i:%s.%f", [121] = "%Y-%m-%d %H:%i:%s.%f",
        [23] = "%Y-%m-%d", [112] = "%Y%m%d", [111] = "%Y/%m/%d", [102] = "%Y.%m.%d", [101] = "%m/%d/%Y", [108] = "%H:%i:%s", [8] = "%H:%i:%s",
    };

    /// <summary>Rewrites an expression list (and the groups in it) from T-SQL into MariaDB's SQL.</summary>
    public static List<Tok> Expr(List<Tok> l, Ctx ctx)
    {
        l = new List<Tok>(l);
        for (int i = 0; i < l.Count; i++)
            if (l[i].Kind == K.Group) l[i] = G(Expr(l[i].Kids, ctx));
        for (int i = l.Count - 1; i > 0; i--)
            if (l[i].IsOp(".") && l[i - 1].IsOp(".")) l.RemoveAt(i);  // db..table
        for (int i = 0; i < l.Count; i++)
        {
            var t = l[i];
            var next = i + 1 < l.Count ? l[i + 1] : null;
            // dbo. and db..table
            if (t.IsName && t.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase) && next != null && next.IsOp(".")) { l.RemoveRange(i, 2); i--; continue; }
            if (t.IsName && t.Text.Equals("tempdb", StringComparison.OrdinalIgnoreCase) && next != null && next.IsOp(".")) { l.RemoveRange(i, 2); i--; continue; }
            // table hints: WITH (NOLOCK) and (NOLOCK)
            if (t.Kind == K.Group && t.Kids.Count > 0 && t.Kids[0].Kind == K.Word && Hints.Contains(t.Kids[0].Text) && i > 0 && (l[i - 1].IsName || l[i - 1].Is("WITH")))
            {
                if (l[i - 1].Is("WITH")) { l.RemoveRange(i - 1, 2); i -= 2; } else { l.RemoveAt(i); i--; }
                continue;
            }
            if (t.Kind == K.Var)
            {
                // Only variables found in ctx.Values are replaced. A variable that SQL Server
                // would have set through DECLARE or SET earlier in the batch stays in the text as
                // written, because Translate emits nothing for those statements.
                if (ctx.Values.TryGetValue(t.Text, out var value)) { l[i] = Literal(value); continue; }
                string v = t.Upper;
                if (v == "@@IDENTITY") l[i] = G(T("LAST_INSERT_ID()"));
                else if (v == "@@ROWCOUNT") l[i] = G(T("ROW_COUNT()"));
                else if (v == "@@TRANCOUNT") l[i] = new Tok(K.Num, ctx.TranCount.ToString());
                else if (v == "@@VERSION") l[i] = G(T("VERSION()"));
                continue;
            }
            if (t.Kind == K.Word && next?.Kind == K.Group)
            {
                var rep = Function(t, next.Kids, ctx, i > 0 ? l[i - 1] : null);
                if (rep != null)
                {
                    l.RemoveRange(i, 2);
                    l.InsertRange(i, rep);
                    // GETDATE() - 7 means seven days back
                    if (t.Is("GETDATE") && i + rep.Count + 1 < l.Count && (l[i + rep.Count].IsOp("-") || l[i + rep.Count].IsOp("+")) && l[i + rep.Count + 1].Kind == K.Num)
                    {
                        var days = T("$0 " + l[i + rep.Count].Text + " INTERVAL " + l[i + rep.Count + 1].Text + " DAY", rep);
                        l.RemoveRange(i, rep.Count + 2);
                        l.Insert(i, G(days));
                    }
                }
                continue;
            }
            // sysobjects / syscolumns / sys.xxx
            string sys = t.IsName ? t.Text.ToLowerInvariant() : null;
            if (sys == "sys" && next != null && next.IsOp(".") && i + 2 < l.Count && l[i + 2].IsName)
            {
                sys = "sys." + l[i + 2].Text.ToLowerInvariant();
                if (SysViews.ContainsKey(sys)) { l.RemoveRange(i + 1, 2); next = i + 1 < l.Count ? l[i + 1] : null; }
            }
            if (sys != null && SysViews.TryGetValue(sys, out var view) && i > 0 && (l[i - 1].IsAny("FROM", "JOIN") || l[i - 1].IsOp(",")))
            {
                l[i] = G(T(view));
                if (next == null || next.IsOp(",") || Keywords.Contains(next.Text ?? "") || next.IsAny("LEFT", "RIGHT"))
                    l.Insert(i + 1, W(sys.Replace("sys.", "sys_")));
                continue;
            }
        }
        SelectAlias(l);
        PlusAssign(l);
        Top(l);
        Concat(l, ctx);
        OuterInDerived(l);
        return l;
    }

    /// <summary>
    /// SELECT … FROM (SELECT a FROM t WHERE c = o.x UNION SELECT …) AS d: T-SQL lets a derived table
    /// name the outer query's columns, MariaDB doesn't. Such conditions move out of the union's
    /// branches: each branch also selects c, and the derived table is filtered on d.c = o.x.
    /// </summary>
    static void OuterInDerived(List<Tok> l)
    {
        if (l.Count < 4 || !l[0].Is("SELECT")) return;
        int from = Find(l, 0, "FROM");
        if (from < 0 || from + 2 >= l.Count || l[from + 1].Kind != K.Group) return;
        var inner = l[from + 1].Kids;
        if (inner.Count == 0 || !inner[0].Is("SELECT") || Find(inner, 0, "UNION") < 0) return;
        int aliasAt = from + 2 + (l[from + 2].Is("AS") ? 1 : 0);
        if (aliasAt >= l.Count || !l[aliasAt].IsName) return;
        var branches = new List<List<Tok>> { new() };
        var joins = new List<List<Tok>>();
        foreach (var t in inner)
            if (t.Is("UNION")) { joins.Add(new() { t }); branches.Add(new()); }
            else if (t.Is("ALL") && branches[^1].Count == 0 && joins.Count > 0) joins[^1].Add(t);
            else branches[^1].Add(t);
        var outer = new List<List<Tok>>();
        for (int branchIndex = 0; branchIndex < branches.Count; branchIndex++)
        {
            var branch = branches[branchIndex];
            int branchFrom = Find(branch, 0, "FROM"), branchWhere = Find(branch, 0, "WHERE");
            if (branchFrom < 0 || branchWhere < 0) return;
            var local = new HashSet<string>(branch.Skip(branchFrom).Take(branchWhere - branchFrom).Where(t => t.IsName).Select(t => t.Text), StringComparer.OrdinalIgnoreCase);
            var conds = new List<List<Tok>> { new() };
            foreach (var t in branch.Skip(branchWhere + 1)) if (t.Is("AND")) conds.Add(new()); else conds[^1].Add(t);
            var keep = new List<List<Tok>>();
            var moved = new List<(List<Tok> col, List<Tok> other)>();
            foreach (var c in conds)
            {
                int eq = c.FindIndex(t => t.IsOp("="));
                bool Outer(List<Tok> side) => side.Count == 3 && side[1].IsOp(".") && side[0].IsName && !local.Contains(side[0].Text);
                List<Tok> left = eq > 0 ? c.GetRange(0, eq) : null, right = eq > 0 ? c.GetRange(eq + 1, c.Count - eq - 1) : null;
                if (eq > 0 && Outer(right) && !Outer(left)) moved.Add((left, right));
                else if (eq > 0 && Outer(left) && !Outer(right)) moved.Add((right, left));
                else keep.Add(c);
            }
            if (moved.Count == 0) return;
            if (outer.Count == 0) outer.AddRange(moved.Select(m => m.other));
            var newBranch = branch.GetRange(0, branchFrom);
            for (int k = 0; k < moved.Count; k++) newBranch.AddRange(T(", $0 AS outer_" + k, moved[k].col));
            newBranch.AddRange(branch.GetRange(branchFrom, branchWhere - branchFrom));
            if (keep.Count > 0) { newBranch.Add(W("WHERE")); newBranch.AddRange(keep.SelectMany((c, k) => k == 0 ? c : T("AND $0", c))); }
            branches[branchIndex] = newBranch;
        }
        var newInner = new List<Tok>(branches[0]);
        for (int k = 1; k < branches.Count; k++) { newInner.AddRange(joins[k - 1]); newInner.AddRange(branches[k]); }
        l[from + 1] = G(newInner);
        var filter = new List<Tok>();
        for (int k = 0; k < outer.Count; k++) filter.AddRange(T((k == 0 ? "" : "AND ") + l[aliasAt].Text + ".outer_" + k + " = $0", outer[k]));
        int outerWhere = Find(l, aliasAt, "WHERE");
        if (outerWhere > 0) l.InsertRange(outerWhere + 1, T("$0 AND", filter));
        else { filter.Insert(0, W("WHERE")); l.InsertRange(aliasAt + 1, filter); }
    }

    /// <summary>A parameter's value written into the statement (strings escaped by doubling quotes,
    /// as the server runs with NO_BACKSLASH_ESCAPES).</summary>
    public static Tok Literal(object v)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        return v switch
        {
            null or DBNull => W("NULL"),
            string s => new Tok(K.Str, s.Replace("'", "''")),
            bool b => new Tok(K.Num, b ? "1" : "0"),
            DateTime d => new Tok(K.Str, d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", inv)),
            TimeSpan ts => new Tok(K.Str, ts.ToString("c", inv)),
            Guid g => new Tok(K.Str, g.ToString()),
            byte[] b => b.Length == 0 ? new Tok(K.Str, "") : new Tok(K.Num, "0x" + Convert.ToHexString(b)),
            double d => new Tok(K.Num, d.ToString("R", inv)),
            float f => new Tok(K.Num, f.ToString("R", inv)),
            IFormattable f => new Tok(K.Num, f.ToString(null, inv)),
            _ => new Tok(K.Str, v.ToString().Replace("'", "''")),
        };
    }

    /// <summary>
    /// SQL Server's catalog views list every kind of object under integer ids. These rows come from
    /// information_schema instead, use the lowercased table or constraint name as the id, and mark
    /// every row in sysobjects and sys.objects as type 'U'.
    /// </summary>
    static readonly Dictionary<string, string> SysViews = new()
    {
        ["sysobjects"] = "SELECT LOWER(table_name) AS id, table_name AS name, 'U' AS xtype, 'U' AS type FROM information_schema.tables WHERE table_schema = DATABASE()",
        ["sys.objects"] = "SELECT LOWER(table_name) AS object_id, table_name AS name, 'U' AS type FROM information_schema.tables WHERE table_schema = DATABASE()",
        ["sys.tables"] = "SELECT LOWER(table_name) AS object_id, table_name AS name FROM information_schema.tables WHERE table_schema = DATABASE()",
        ["syscolumns"] = "SELECT LOWER(table_name) AS id, column_name AS name FROM information_schema.columns WHERE table_schema = DATABASE()",
        ["sys.columns"] = "SELECT LOWER(table_name) AS object_id, column_name AS name FROM information_schema.columns WHERE table_schema = DATABASE()",
        ["sysindexes"] = "SELECT DISTINCT LOWER(table_name) AS id, index_name AS name FROM information_schema.statistics WHERE table_schema = DATABASE()",
        ["sys.indexes"] = "SELECT DISTINCT LOWER(table_name) AS object_id, index_name AS name FROM information_schema.statistics WHERE table_schema = DATABASE()",
        ["sys.foreign_keys"] = "SELECT LOWER(constraint_name) AS object_id, LOWER(table_name) AS parent_object_id, constraint_name AS name FROM information_schema.table_constraints WHERE constraint_schema = DATABASE() AND constraint_type = 'FOREIGN KEY'",
    };

    /// <summary>A T-SQL function call rewritten, or null when MariaDB has it as it is.</summary>
    static List<Tok> Function(Tok name, List<Tok> args, Ctx ctx, Tok prev)
    {
        var a = SplitComma(args);
        string Unit(int k) => Units.TryGetValue(a[k].Count == 1 ? a[k][0].Text.Trim('\'') : "", out var u) ? u : a[k].Count == 1 ? a[k][0].Upper : "DAY";
        switch (name.Upper)
        {
            case "ISNULL": return T("IFNULL($0)", args);
            case "LEN": return T("CHAR_LENGTH($0)", args);
            case "CHARINDEX": return T("LOCATE($0)", args);
            case "DATALENGTH": return T("LENGTH($0)", args);
            case "GETDATE": return T("NOW(3)");
            case "GETUTCDATE": return T("UTC_TIMESTAMP(3)");
            case "NEWID": return prev != null && prev.Is("BY") ? T("RAND()") : T("UUID()");
            case "SCOPE_IDENTITY": return T("LAST_INSERT_ID()");
            case "DATEADD" when a.Count == 3:
                return T("DATE_ADD($0, INTERVAL ($1) " + Unit(0) + ")", a[2], a[1]);
            case "DATEDIFF" when a.Count == 3:
                // The DAY, MONTH and YEAR arms count calendar boundaries crossed, as SQL Server
                // does. Any other unit goes to TIMESTAMPDIFF, which counts whole units elapsed.
                // For example, hours from 10:59 to 11:01 give 1 in SQL Server but 0 here.
                return Unit(0) switch
                {
                    "DAY" => T("DATEDIFF($0, $1)", a[2], a[1]),
                    "MONTH" => T("((YEAR($0) - YEAR($1)) * 12 + MONTH($0) - MONTH($1))", a[2], a[1]),
                    "YEAR" => T("(YEAR($0) - YEAR($1))", a[2], a[1]),
                    var u => T("TIMESTAMPDIFF(" + u + ", $0, $1)", a[1], a[2]),
                };
            case "DATEPART" when a.Count == 2:
                return Unit(0) == "WEEKDAY" ? T("DAYOFWEEK($0)", a[1]) : T("EXTRACT(" + Unit(0) + " FROM $0)", a[1]);
            case "CONVERT" when a.Count >= 2:
                {
                    var type = CastType(a[0]);
                    if (a.Count == 3 && a[2].Count == 1 && int.TryParse(a[2][0].Text, out int style) && DateStyles.TryGetValue(style, out var fmt) && type.StartsWith("CHAR"))
                    {
                        var f = T("DATE_FORMAT($0, '" + fmt + "')", a[1]);
                        int n = a[0].Count > 1 && a[0][1].Kind == K.Group && int.TryParse(a[0][1].Kids.FirstOrDefault()?.Text, out int len) ? len : 0;
                        return n > 0 ? T("LEFT($0, " + n + ")", f) : f;
                    }
                    return T("CAST($0 AS " + type + ")", a[1]);
                }
            case "CAST":
                {
                    int asAt = args.FindLastIndex(t => t.Is("AS"));
                    if (asAt < 0) return null;
                    return T("CAST($0 AS " + CastType(args.GetRange(asAt + 1, args.Count - asAt - 1)) + ")", args.GetRange(0, asAt));
                }
            case "OBJECT_ID":
                // SQL Server returns an integer id, or NULL when no such object exists. Here a
                // quoted name becomes its own lowercased last part, for example '[dbo].[UserRole]'
                // gives 'userrole'. That result is never NULL, whether or not the object exists.
                return args.Count == 1 && args[0].Kind == K.Str ? new List<Tok> { new Tok(K.Str, ObjectName(args[0].Text)) } : T("LOWER($0)", args);
            case "OBJECTPROPERTY" when a.Count == 2:
                // The second argument, the property SQL Server would be asked for, is ignored. The
                // result only says whether the first argument names a table in the current
                // database.
                return T("($0 IN (SELECT LOWER(table_name) FROM information_schema.tables WHERE table_schema = DATABASE()))", a[0]);
        }
        return null;
    }

    /// <summary>'[dbo].[UserRole]' → 'userrole': the name as MariaDB keeps it.</summary>
    static string ObjectName(string s)
    {
        var parts = Parse(s.Replace("''", "'"));
        var last = parts.LastOrDefault(t => t.IsName);
        return (last?.Text ?? s).ToLowerInvariant().Replace("'", "''");
    }

    static string CastType(List<Tok> type)
    {
        string name = type.Count > 0 ? type[0].Text.ToLowerInvariant() : "";
        var args = type.Count > 1 && type[1].Kind == K.Group ? SplitComma(type[1].Kids) : null;
        switch (name)
        {
            case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname": return "CHAR";
            case "int": case "bigint": case "smallint": case "tinyint": case "bit": return "SIGNED";
            case "decimal": case "numeric":
                return args == null ? "DECIMAL(18,0)" : "DECIMAL(" + Render(JoinComma(args)) + ")";
            case "money": return "DECIMAL(19,4)";
            case "float": case "real": return "DOUBLE";
            case "date": return "DATE";
            case "time": return "TIME";
            case "datetime": case "datetime2": case "smalldatetime": return "DATETIME(3)";
            case "uniqueidentifier": return "CHAR(36)";
            case "varbinary": case "binary": case "image": return "BINARY";
        }
        return name.ToUpperInvariant();
    }

    /// <summary>SELECT name = expr → SELECT expr AS name</summary>
    static void SelectAlias(List<Tok> l)
    {
        int sel = Find(l, 0, "SELECT");
        if (sel < 0) return;
        int end = Find(l, sel, "FROM", "INTO", "WHERE", "UNION");
        if (end < 0) end = l.Count;
        var items = SplitComma(l.GetRange(sel + 1, end - sel - 1));
        if (!items.Any(x => x.Count > 2 && x[0].IsName && x[1].IsOp("="))) return;
        var fixedItems = items.Select(x => x.Count > 2 && x[0].IsName && x[1].IsOp("=")
            ? x.GetRange(2, x.Count - 2).Append(W("AS")).Append(x[0]).ToList() : x);
        l.RemoveRange(sel + 1, end - sel - 1);
        l.InsertRange(sel + 1, JoinComma(fixedItems));
    }

    /// <summary>col += x → col = col + (x)</summary>
    static void PlusAssign(List<Tok> l)
    {
        for (int i = 1; i < l.Count; i++)
        {
            if (!(l[i].Kind == K.Op && l[i].Text is "+=" or "-=" or "*=" or "/=")) continue;
            int s = i - 1;
            while (s >= 2 && l[s - 1].IsOp(".")) s -= 2;
            int e = i + 1;
            while (e < l.Count && !l[e].IsOp(",") && !l[e].IsAny("WHERE", "FROM", "OUTPUT")) e++;
            var target = l.GetRange(s, i - s);
            var rhs = new List<Tok>(target) { new Tok(K.Op, l[i].Text.Substring(0, 1)), G(l.GetRange(i + 1, e - i - 1)) };
            l.RemoveRange(i, e - i);
            l.Insert(i, new Tok(K.Op, "="));
            l.InsertRange(i + 1, rhs);
        }
    }

    /// <summary>SELECT TOP n … → SELECT … LIMIT n (also UPDATE/DELETE TOP); a limited subquery inside IN (…) is wrapped.</summary>
    static void Top(List<Tok> l)
    {
        for (int i = 1; i < l.Count; i++)
        {
            if (!l[i].Is("TOP") || !(l[i - 1].IsAny("SELECT", "DISTINCT", "ALL", "UPDATE", "DELETE")) || i + 1 >= l.Count) continue;
            var n = l[i + 1];
            if (n.Kind == K.Group && n.Kids.Count == 1) n = n.Kids[0];
            int len = 2;
            // With PERCENT, the TOP clause is removed and no LIMIT is added, so every row comes
            // back, unlike SQL Server. WITH TIES is also removed, so rows that tie with the last
            // one are cut at n.
            bool percent = i + 2 < l.Count && l[i + 2].Is("PERCENT");
            if (percent) len++;
            if (i + len + 1 < l.Count && l[i + len].Is("WITH") && l[i + len + 1].Is("TIES")) len += 2;
            l.RemoveRange(i, len);
            if (percent) continue;
            int e = i;
            while (e < l.Count && !l[e].IsAny("UNION", "EXCEPT", "INTERSECT", "FOR")) e++;
            l.InsertRange(e, new[] { W("LIMIT"), n });
        }
    }

    /// <summary>Wraps a subquery that ends with LIMIT, as MariaDB takes no LIMIT inside IN (…).</summary>
    public static void WrapLimitedIn(List<Tok> l)
    {
        for (int i = 0; i < l.Count; i++)
        {
            if (l[i].Kind != K.Group) continue;
            WrapLimitedIn(l[i].Kids);
            var k = l[i].Kids;
            if (i > 0 && l[i - 1].Is("IN") && k.Count > 0 && k[0].Is("SELECT") && k.Any(t => t.Is("LIMIT")))
                l[i] = G(T("SELECT * FROM ($0) AS in_limit", k));
        }
    }

    static bool IsOperandTok(Tok t) =>
        t.Kind is K.Str or K.Num or K.Var or K.Ident or K.Group
        || (t.Kind == K.Op && t.Text is "." or "*" or "/" or "%" or "-")
        || (t.Kind == K.Word && !Keywords.Contains(t.Text));

    /// <summary>a + 'x' + b → CONCAT(a, 'x', b) where an operand is text and none is a number.</summary>
    static void Concat(List<Tok> l, Ctx ctx)
    {
        for (int i = 1; i < l.Count; i++)
        {
            if (!l[i].IsOp("+")) continue;
            int s = i - 1;
            while (s >= 0 && IsOperandTok(l[s])) s--;
            s++;
            if (s == i) continue;
            var ops = new List<List<Tok>> { l.GetRange(s, i - s) };
            int j = i;
            while (j < l.Count && l[j].IsOp("+"))
            {
                int k = j + 1;
                while (k < l.Count && IsOperandTok(l[k])) k++;
                ops.Add(l.GetRange(j + 1, k - j - 1));
                j = k;
            }
            var kinds = ops.Select(o => Kind(o, ctx)).ToList();
            if (ops.Any(o => o.Count == 0) || !kinds.Contains(1) || kinds.Contains(2)) { i = j; continue; }
            l.RemoveRange(s, j - s);
            l.InsertRange(s, new[] { W("CONCAT"), G(JoinComma(ops)) });
            i = s + 1;
        }
    }

    /// <summary>1 when an operand is text, 2 when it is a number, 0 when not known.</summary>
    static int Kind(List<Tok> o, Ctx ctx)
    {
        if (o.Count == 1)
        {
            var t = o[0];
            switch (t.Kind)
            {
                case K.Str: return 1;
                case K.Num: return 2;
                case K.Word: case K.Ident: return ctx.ColumnKind(t.Text);
                case K.Group: return Kind(t.Kids, ctx);
            }
            return 0;
        }
        if (o.Count == 3 && o[1].IsOp(".") && o[2].IsName) return ctx.ColumnKind(o[2].Text);
        if (o.Count == 2 && o[0].Kind == K.Word && o[1].Kind == K.Group)
        {
            if (TextFuncs.Contains(o[0].Text)) return 1;
            if (NumFuncs.Contains(o[0].Text)) return 2;
            if (o[0].Is("CAST"))
            {
                int asAt = o[1].Kids.FindLastIndex(t => t.Is("AS"));
                return asAt >= 0 && asAt + 1 < o[1].Kids.Count ? (o[1].Kids[asAt + 1].Is("CHAR") ? 1 : 2) : 0;
            }
            if (o[0].Is("IFNULL")) return Kind(SplitComma(o[1].Kids)[0], ctx);
        }
        return 0;
    }

    // ---------- statements into MariaDB's SQL ----------

    /// <summary>One simple statement → MariaDB statements (none for a statement that only sets a
    /// SQL Server option).</summary>
    public static List<string> Translate(List<Tok> s, Ctx ctx)
    {
        var r = new List<string>();
        if (s.Count == 0) return r;
        string first = s[0].Upper;
        string second = s.Count > 1 ? s[1].Upper : "";
        switch (first)
        {
            // SET options, DECLARE, PRINT, RETURN, GO, DBCC, BACKUP and DUMP yield no MariaDB
            // statement. In SQL Server, SET @v = … and DECLARE … = … assign variables and PRINT
            // sends a message; none of that happens here.
            case "SET": case "PRINT": case "GO": case "DBCC": case "BACKUP": case "DUMP": case "DECLARE": case "RETURN":
                return r;
            case "BEGIN": r.Add("START TRANSACTION"); return r;
            case "COMMIT": r.Add("COMMIT"); return r;
            case "ROLLBACK": r.Add("ROLLBACK"); return r;
            case "SAVE": r.Add("SAVEPOINT " + Render(s.GetRange(2, 1))); return r;
            case "USE": r.Add(Render(s)); return r;
        }
        s = Expr(QuoteReserved(s), ctx);
        if (first == "CREATE" && (second == "TABLE")) s = CreateTable(s);
        else if (first == "CREATE" && (second is "INDEX" or "UNIQUE" or "CLUSTERED" or "NONCLUSTERED")) s = CreateIndex(s);
        else if (first == "ALTER" && second == "TABLE") { s = AlterTable(s); if (s == null) return r; }
        else if (first == "DROP" && second == "INDEX") s = DropIndex(s);
        else if (first == "DROP" && second == "TABLE" && s.Count > 2 && s[2].Kind == K.Ident && s[2].Text.StartsWith('#')) s.Insert(1, W("TEMPORARY"));
        else if (first == "UPDATE") s = UpdateFrom(s);
        else if (first == "DELETE") s = DeleteFrom(s);
        else if (first == "SELECT") s = SelectInto(s);
        else if (first == "INSERT" && Find(s, 0, "DEFAULT") is int d && d > 0 && d + 1 < s.Count && s[d + 1].Is("VALUES"))
            s.InsertRange(d, T("() VALUES ()")); // INSERT t DEFAULT VALUES
        if (first == "INSERT" && Find(s, 0, "DEFAULT") is int d2 && d2 > 0 && d2 + 1 < s.Count && s[d2 + 1].Is("VALUES") && s[d2 - 1].Is("VALUES")) s.RemoveRange(d2, 2);
        if (first == "SELECT") UnionOrderBy(s);
        WrapLimitedIn(s);
        r.Add(Render(s));
        return r;
    }

    // After a UNION, ORDER BY names the result's columns: T-SQL takes `u.userid` there, MariaDB only `userid`.
    static void UnionOrderBy(List<Tok> l)
    {
        int union = Find(l, 0, "UNION");
        int orderBy = union < 0 ? -1 : Find(l, union, "ORDER");
        if (orderBy < 0) return;
        for (int i = orderBy; i + 2 < l.Count; i++)
            if (l[i].IsName && l[i + 1].IsOp(".") && l[i + 2].IsName) l.RemoveRange(i, 2);
    }

    // Words that MariaDB reserves and T-SQL does not: in T-SQL they can only be names.
    static readonly HashSet<string> MariaReserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "ACCESSIBLE", "ANALYZE", "BEFORE", "BOTH", "CALL", "CHANGE", "CONDITION", "DIV", "DUAL", "EACH", "ELSEIF", "EXPLAIN", "FORCE",
        "IGNORE", "INOUT", "INTERVAL", "ITERATE", "KEYS", "LEADING", "LEAVE", "LIMIT", "LINES", "LOCK", "LONG", "LOOP", "MATCH", "MOD",
        "OUT", "RANGE", "READ", "READS", "RECURSIVE", "REGEXP", "RELEASE", "REPEAT", "RLIKE", "ROWS", "SEPARATOR", "SHOW", "SIGNAL",
        "SPATIAL", "SQL", "STARTING", "TRAILING", "UNDO", "UNLOCK", "UNSIGNED", "USAGE", "WRITE", "XOR", "ZEROFILL",
    };

    static List<Tok> QuoteReserved(List<Tok> l) => l.Select((t, i) =>
        t.Kind == K.Group ? G(QuoteReserved(t.Kids))
        : t.Kind == K.Word && MariaReserved.Contains(t.Text) && !(i + 1 < l.Count && l[i + 1].Kind == K.Group) ? new Tok(K.Ident, t.Text)
        : t).ToList();

    static List<Tok> SelectInto(List<Tok> s)
    {
        int into = Find(s, 0, "INTO");
        int from = Find(s, 0, "FROM");
        if (into < 0 || (from >= 0 && from < into)) return s;
        var target = s[into + 1];
        s.RemoveRange(into, 2);
        bool temp = target.Kind == K.Ident && target.Text.StartsWith('#');
        s.InsertRange(0, new[] { W("CREATE"), W(temp ? "TEMPORARY TABLE" : "TABLE"), target, W("AS") });
        return s;
    }

    static List<Tok> UpdateFrom(List<Tok> s)
    {
        int set = Find(s, 1, "SET");
        int from = set < 0 ? -1 : Find(s, set, "FROM");
        if (from < 0) return s;
        int where = Find(s, from, "WHERE", "LIMIT");
        if (where < 0) where = s.Count;
        var target = s.GetRange(1, set - 1);
        var assigns = s.GetRange(set + 1, from - set - 1);
        var src = s.GetRange(from + 1, where - from - 1);
        var tail = s.GetRange(where, s.Count - where);
        string tname = target.Last().Text;
        bool single = !src.Any(t => t.IsOp(",") || t.Is("JOIN"));
        string alias = null;
        for (int i = 0; i < src.Count; i++)
        {
            if (!src[i].IsName || !string.Equals(src[i].Text, tname, StringComparison.OrdinalIgnoreCase)) continue;
            int aliasAt = i + 1 < src.Count && src[i + 1].Is("AS") ? i + 2 : i + 1;
            alias = aliasAt < src.Count && src[aliasAt].IsName && !Keywords.Contains(src[aliasAt].Text) && !src[aliasAt].IsAny("LEFT", "RIGHT", "FULL") ? src[aliasAt].Text : tname;
            break;
        }
        var r = new List<Tok> { W("UPDATE") };
        if (alias == null) { r.AddRange(target); r.Add(new Tok(K.Op, ",")); alias = tname; }
        r.AddRange(src);
        r.Add(W("SET"));
        if (!single)
            assigns = JoinComma(SplitComma(assigns).Select(p => p.Count > 1 && p[0].IsName && p[1].IsOp("=") ? T(Render(new List<Tok> { new Tok(K.Ident, alias) }) + ".$0", p) : p));
        r.AddRange(assigns);
        r.AddRange(tail);
        return r;
    }

    static List<Tok> DeleteFrom(List<Tok> s)
    {
        if (s.Count < 2 || s[1].Is("FROM")) return s;
        int from = Find(s, 1, "FROM");
        if (from < 0) { s.Insert(1, W("FROM")); return s; }
        var target = s.GetRange(1, from - 1);
        int where = Find(s, from, "WHERE");
        if (where < 0) where = s.Count;
        var src = s.GetRange(from + 1, where - from - 1);
        if (target.Count != 1) return s;
        if (src.Count == 1 && string.Equals(target[0].Text, src[0].Text, StringComparison.OrdinalIgnoreCase))
            s.RemoveRange(1, from - 1);
        else
        {
            // DELETE t FROM t a … → DELETE a FROM t a …
            int at = src.FindIndex(t => t.IsName && string.Equals(t.Text, target[0].Text, StringComparison.OrdinalIgnoreCase));
            if (at >= 0 && at + 1 < src.Count && src[at + 1].IsName && !Keywords.Contains(src[at + 1].Text) && !src[at + 1].IsAny("LEFT", "RIGHT", "FULL"))
                s[1] = src[at + 1];
        }
        return s;
    }

    // ---------- DDL ----------

    static string ColumnType(List<Tok> type)
    {
        string name = type[0].Text.ToLowerInvariant();
        var args = type.Count > 1 && type[1].Kind == K.Group ? type[1].Kids : null;
        string a0 = args?.FirstOrDefault()?.Text?.ToLowerInvariant();
        int n = int.TryParse(a0, out var v) ? v : a0 == "max" ? int.MaxValue : 1;
        switch (name)
        {
            case "nvarchar": case "varchar": return n > 1000 ? "LONGTEXT" : "VARCHAR(" + n + ")";
            case "nchar": case "char": return n > 255 ? "VARCHAR(" + n + ")" : "CHAR(" + n + ")";
            case "ntext": case "text": case "xml": case "sql_variant": return "LONGTEXT";
            case "image": return "LONGBLOB";
            case "varbinary": return n > 8000 ? "LONGBLOB" : "VARBINARY(" + n + ")";
            case "binary": return "BINARY(" + n + ")";
            case "timestamp": case "rowversion": return "BINARY(8)";
            case "tinyint": return "TINYINT UNSIGNED";
            case "bit": return "TINYINT(1)";
            case "float": return args != null && n <= 24 ? "FLOAT" : "DOUBLE";
            case "real": return "FLOAT";
            case "decimal": case "numeric": return args == null ? "DECIMAL(18,0)" : "DECIMAL(" + Render(args) + ")";
            case "money": return "DECIMAL(19,4)";
            case "smallmoney": return "DECIMAL(10,4)";
            case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset": return "DATETIME(3)";
            case "time": return "TIME(3)";
            case "uniqueidentifier": return "UUID";
            case "sysname": return "VARCHAR(128)";
        }
        return name.ToUpperInvariant() + (args != null ? "(" + Render(args) + ")" : "");
    }

    /// <summary>One column definition; autoInc tells whether it became AUTO_INCREMENT.</summary>
    static List<Tok> ColumnDef(List<Tok> d, out bool autoInc, out bool primary)
    {
        autoInc = primary = false;
        int typeLength = d.Count > 2 && d[2].Kind == K.Group ? 2 : 1;
        var r = new List<Tok> { d[0] };
        r.AddRange(Parse(ColumnType(d.GetRange(1, typeLength))));
        for (int i = 1 + typeLength; i < d.Count; i++)
        {
            var t = d[i];
            // The IDENTITY group holding the seed and increment is skipped. AUTO_INCREMENT
            // therefore numbers rows by the server's own rules, where SQL Server's IDENTITY(100,
            // 5) would start at 100 and step by 5.
            if (t.Is("IDENTITY")) { autoInc = true; r.Add(W("AUTO_INCREMENT")); if (i + 1 < d.Count && d[i + 1].Kind == K.Group) i++; }
            else if (t.Is("CONSTRAINT")) i++;
            else if (t.IsAny("CLUSTERED", "NONCLUSTERED", "ROWGUIDCOL", "SPARSE")) { }
            else if (t.Is("COLLATE")) i++;
            else if (t.Is("NOT") && i + 1 < d.Count && d[i + 1].Is("FOR")) i += 2;
            else { if (t.Is("PRIMARY")) primary = true; r.Add(t); }
        }
        return r;
    }

    /// <summary>PRIMARY KEY CLUSTERED (…) WITH (…) ON [PRIMARY] → PRIMARY KEY (…)</summary>
    static List<Tok> Constraint(List<Tok> d)
    {
        var r = new List<Tok>();
        for (int i = 0; i < d.Count; i++)
        {
            var t = d[i];
            if (t.IsAny("CLUSTERED", "NONCLUSTERED")) continue;
            if (t.Is("WITH") && i + 1 < d.Count && d[i + 1].Kind == K.Group) { i++; continue; }
            if (t.IsAny("ON") && i + 1 < d.Count && d[i + 1].IsName && !d[i + 1].IsAny("DELETE", "UPDATE")) { i++; continue; }
            r.Add(t);
        }
        return r;
    }

    static List<Tok> CreateTable(List<Tok> s)
    {
        int columnsAt = s.FindIndex(t => t.Kind == K.Group);
        if (columnsAt < 0) return s;
        var head = s.GetRange(0, columnsAt);
        if (head.Any(t => t.Kind == K.Ident && t.Text.StartsWith('#'))) head.Insert(1, W("TEMPORARY"));
        var defs = new List<List<Tok>>();
        var keyed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        string autoCol = null;
        foreach (var d in SplitComma(s[columnsAt].Kids))
        {
            if (d.Count == 0) continue;
            if (d[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX"))
            {
                var c = Constraint(d);
                var cols = c.FirstOrDefault(t => t.Kind == K.Group);
                if (cols != null && cols.Kids.Count > 0) keyed.Add(cols.Kids[0].Text);
                defs.Add(c);
                continue;
            }
            defs.Add(ColumnDef(d, out bool ai, out bool pk));
            if (ai) autoCol = d[0].Text;
            if (pk) keyed.Add(d[0].Text);
        }
        if (autoCol != null && !keyed.Contains(autoCol)) defs.Add(T("KEY ($0)", new List<Tok> { new Tok(K.Ident, autoCol) }));
        var r = new List<Tok>(head) { G(JoinComma(defs)) };
        return r;
    }

    static List<Tok> CreateIndex(List<Tok> s)
    {
        var r = new List<Tok>();
        for (int i = 0; i < s.Count; i++)
        {
            var t = s[i];
            if (t.IsAny("CLUSTERED", "NONCLUSTERED")) continue;
            if (t.IsAny("INCLUDE", "WITH") && i + 1 < s.Count && s[i + 1].Kind == K.Group) { i++; continue; }
            // A filtered index loses its WHERE clause, and INCLUDE columns are dropped. The
            // MariaDB index therefore covers every row, so a UNIQUE filtered index enforces
            // uniqueness across all rows, which SQL Server does not.
            if (t.Is("WHERE")) break;
            if (t.Is("ON") && r.Any(x => x.Kind == K.Group)) break;
            r.Add(t);
        }
        return r;
    }

    static List<Tok> DropIndex(List<Tok> s)
    {
        // DROP INDEX t.ix → DROP INDEX ix ON t
        if (s.Count == 5 && s[3].IsOp(".")) return new List<Tok> { s[0], s[1], s[4], W("ON"), s[2] };
        return s;
    }

    /// <summary>ALTER TABLE t ADD …/ALTER COLUMN …/DROP …; null when there is nothing to do in MariaDB.</summary>
    static List<Tok> AlterTable(List<Tok> s)
    {
        int i = 2;
        while (i < s.Count && (s[i].IsName || s[i].IsOp(".")) && !s[i].IsAny("ADD", "ALTER", "DROP", "WITH", "SET", "CHECK", "NOCHECK")) i++;
        var head = s.GetRange(0, i);
        if (i < s.Count && s[i].Is("WITH")) i += 2; // WITH CHECK / WITH NOCHECK
        // ALTER TABLE … CHECK/NOCHECK CONSTRAINT and ALTER TABLE … SET give null, so nothing is
        // sent. SQL Server would turn constraint checking on or off, or change the table option.
        if (i >= s.Count || s[i].IsAny("SET", "CHECK", "NOCHECK")) return null;
        var rest = s.GetRange(i + 1, s.Count - i - 1);
        var parts = new List<List<Tok>>();
        if (s[i].Is("ADD"))
        {
            foreach (var d in SplitComma(rest))
            {
                if (d.Count == 0) continue;
                int def = Find(d, 0, "DEFAULT");
                int forAt = Find(d, 0, "FOR");
                if (d[0].Is("CONSTRAINT") && def >= 0 && forAt > def)
                    parts.Add(T("ALTER COLUMN $0 SET DEFAULT $1", d.GetRange(forAt + 1, d.Count - forAt - 1), d.GetRange(def + 1, forAt - def - 1)));
                else if (d[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK"))
                    parts.Add(T("ADD $0", Constraint(d)));
                else
                {
                    var col = ColumnDef(d[0].Is("COLUMN") ? d.GetRange(1, d.Count - 1) : d, out bool ai, out bool pk);
                    parts.Add(T("ADD COLUMN $0", col));
                    if (ai && !pk) parts.Add(T("ADD KEY ($0)", col.GetRange(0, 1)));
                }
            }
        }
        else if (s[i].Is("ALTER") && rest.Count > 1 && rest[0].Is("COLUMN"))
            parts.Add(T("MODIFY COLUMN $0", ColumnDef(rest.GetRange(1, rest.Count - 1), out _, out _)));
        else if (s[i].Is("DROP"))
        {
            string what = rest.Count > 0 && rest[0].IsAny("COLUMN", "CONSTRAINT") ? rest[0].Upper : "COLUMN";
            if (rest.Count > 0 && rest[0].IsAny("COLUMN", "CONSTRAINT")) rest = rest.GetRange(1, rest.Count - 1);
            foreach (var d in SplitComma(rest))
                parts.Add(T("DROP " + what + (what == "CONSTRAINT" ? " IF EXISTS" : "") + " $0", d));
        }
        else return s;
        var r = new List<Tok>(head);
        r.AddRange(JoinComma(parts));
        return r;
    }
}
