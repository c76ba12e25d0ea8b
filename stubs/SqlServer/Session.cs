// Stand-in for one SQL Server client connection: the TDS requests of System.Data.SqlClient
// (pre-login, login, SQL batches, RPC sp_executesql, transaction requests, bulk load, attention)
// run on one MariaDB connection of its own, through MySqlConnector.
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace SqlServerStandIn;

class Session
{
    readonly Stream net;
    readonly string mariaDb;
    MySqlConnection db;
    string database = "master";
    int packetSize = 4096;
    bool inTran;
    long tranId;
    string bulkTable;
    bool bulkKeepNulls;
    Ctx ctx;
    volatile MySqlCommand current;
    // an attention cancels the statement of the request it came during (running), never a later one's,
    // however late its reader sees it; the next statement starts only once that cancel is done
    readonly object cancelGate = new();
    int requests, running;

    static readonly bool Trace = Environment.GetEnvironmentVariable("TDS_TRACE") == "1";
    static readonly Dictionary<string, Dictionary<string, int>> columnKinds = new(StringComparer.OrdinalIgnoreCase);

    public Session(TcpClient client, string mariaDb)
    {
        net = client.GetStream();
        this.mariaDb = mariaDb;
    }

    public void Run()
    {
        try
        {
            Task<TdsMessage> next = null;
            while (true)
            {
                var m = next != null ? next.GetAwaiter().GetResult() : TdsMessage.Read(net);
                if (m == null) break;
                var w = new TdsWriter();
                if (m.Type == 0x06)
                {
                    // attention when nothing runs (the answer to the request went out first)
                    next = null;
                    w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_ATTN, 0, 0);
                    TdsMessage.Write(net, 4, w.Ms.ToArray(), packetSize);
                    continue;
                }
                // while a request runs, the client may only send an attention: it cancels the query
                next = m.Type == 0x12 ? null : Task.Run(() => TdsMessage.Read(net));
                int request = ++requests;
                lock (cancelGate) running = request;
                next?.ContinueWith(t => { if (t.Result?.Type == 0x06) lock (cancelGate) if (running == request) current?.Cancel(); }, TaskContinuationOptions.OnlyOnRanToCompletion);
                if ((m.Status & 0x18) != 0 && db != null) Reset((m.Status & 0x10) != 0, w);
                try
                {
                    switch (m.Type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(m.Data, w); break;
                        case 0x01: Batch(m.Data, w); break;
                        case 0x03: Rpc(m.Data, w); break;
                        case 0x0E: Transaction(m.Data, w); break;
                        case 0x07: BulkLoad(m.Data, w); break;
                        default: throw new NotSupportedException("TDS packet type " + m.Type + " is not supported");
                    }
                }
                catch (Exception ex) when (ex is not IOException)
                {
                    Console.Error.WriteLine(ex);
                    w = new TdsWriter();
                    w.Error(50000, ex.Message);
                    w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_ERROR, 0, 0);
                }
                lock (cancelGate) running = 0;
                if (next != null && next.IsCompleted && next.Result?.Type == 0x06)
                {
                    next = null;
                    w = new TdsWriter();
                    w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_ATTN, 0, 0);
                }
                TdsMessage.Write(net, 4, w.Ms.ToArray(), packetSize);
            }
        }
        catch (Exception ex) when (ex is IOException || ex.InnerException is IOException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally { db?.Dispose(); net.Dispose(); }
    }

    void PreLogin(TdsWriter w)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, MARS
        byte[] head = { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF };
        w.Bytes(head);
        w.Bytes(new byte[] { 11, 0, 0x0B, 0xB8, 0, 0, 2, 0, 0 });
    }

    void Login(byte[] b, TdsWriter w)
    {
        // Only the packet size and the database name are read from the login record. The user name
        // and password are never checked, so any credentials log in, whereas SQL Server refuses a
        // bad login with error 18456.
        var r = new TdsReader(b);
        r.Pos = 8;
        packetSize = Math.Clamp(r.Int(), 512, 32767);
        r.Pos = 68;
        int off = r.UShort(), len = r.UShort();
        string dbName = len > 0 ? Encoding.Unicode.GetString(b, off, len * 2) : "";
        try
        {
            db = new MySqlConnection(mariaDb + ";AllowUserVariables=true;ConvertZeroDateTime=true;Pooling=false;DefaultCommandTimeout=0;IgnoreCommandTransaction=true;CharacterSet=utf8mb4");
            db.Open();
            if (dbName != "") Sql("USE `" + dbName.Replace("`", "``") + "`");
            Sql("SET SESSION TRANSACTION ISOLATION LEVEL READ COMMITTED");
            database = dbName != "" ? dbName : database;
        }
        catch (MySqlException ex)
        {
            w.Error(4060, "Cannot open database \"" + dbName + "\" requested by the login. " + ex.Message, 11);
            w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_ERROR, 0, 0);
            return;
        }
        w.EnvChange(1, database, "master");
        w.EnvChange(7, TdsWriter.Collation, Array.Empty<byte>());
        w.EnvChange(2, "us_english", "");
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.LoginAck();
        w.Done(TdsWriter.TOKEN_DONE, 0, 0, 0);
    }

    void Reset(bool keepTran, TdsWriter w)
    {
        if (!keepTran)
        {
            db.ResetConnectionAsync().GetAwaiter().GetResult();
            Sql("USE `" + database.Replace("`", "``") + "`");
            Sql("SET SESSION TRANSACTION ISOLATION LEVEL READ COMMITTED");
            inTran = false;
        }
        w.EnvChange(18, Array.Empty<byte>(), Array.Empty<byte>());
    }

    int Sql(string sql)
    {
        using var cmd = new MySqlCommand(sql, db);
        return cmd.ExecuteNonQuery();
    }

    // ---------- requests ----------

    void Batch(byte[] b, TdsWriter w)
    {
        var r = new TdsReader(b);
        r.SkipAllHeaders();
        string sql = Encoding.Unicode.GetString(b, r.Pos, b.Length - r.Pos);
        Run(sql, new Ctx(), w, false);
        w.EndReply();
    }

    void Rpc(byte[] b, TdsWriter w)
    {
        var r = new TdsReader(b);
        r.SkipAllHeaders();
        int nameLen = r.UShort();
        // Of the procedure ids only 10 (sp_executesql) gets its name. Any other id, such as 11 for
        // sp_prepare, becomes a name like sp_11 that no stored procedure has.
        string proc = nameLen == 0xFFFF ? ProcName(r.UShort()) : r.Ucs2(nameLen);
        r.UShort(); // option flags
        var values = new List<(string Name, object Value)>();
        while (!r.End && r.B[r.Pos] < 0x80)
        {
            string name = r.BVarChar();
            r.Byte(); // status
            var t = TdsType.Read(r);
            values.Add((name, t.ReadValue(r)));
        }
        var ctx = new Ctx();
        string sql;
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            sql = values[0].Value as string ?? "";
            values.RemoveRange(0, Math.Min(2, values.Count));
        }
        else
        {
            // a stored procedure by name (CommandType.StoredProcedure)
            sql = "EXEC " + proc + " " + string.Join(", ", values.Select(v => v.Name + "=" + v.Name));
        }
        foreach (var v in values) ctx.Values[v.Name] = v.Value;
        Run(sql, ctx, w, true);
        // The return status sent is always 0, and no output parameter values go back. SQL Server
        // sends the procedure's RETURN value and its OUTPUT parameters.
        w.ReturnStatus(0);
        w.Done(TdsWriter.TOKEN_DONEPROC, 0, 0, 0);
    }

    static string ProcName(int id) => id switch { 10 => "sp_executesql", _ => "sp_" + id };

    void Transaction(byte[] b, TdsWriter w)
    {
        var r = new TdsReader(b);
        r.SkipAllHeaders();
        int type = r.UShort();
        var none = Array.Empty<byte>();
        try
        {
            switch (type)
            {
                case 5: // begin
                    {
                        int iso = r.Byte();
                        Begin(iso, w);
                        break;
                    }
                case 7: // commit
                case 8: // rollback
                    {
                        string name = r.BVarChar();
                        int flags = r.End ? 0 : r.Byte();
                        if (type == 8 && name != "" && inTran) { Sql("ROLLBACK TO SAVEPOINT `" + name + "`"); break; }
                        Sql(type == 7 ? "COMMIT" : "ROLLBACK");
                        inTran = false;
                        w.EnvChange((byte)(type == 7 ? 9 : 10), none, BitConverter.GetBytes(tranId));
                        if ((flags & 1) != 0) Begin(r.End ? 0 : r.Byte(), w);
                        break;
                    }
                case 9: // save
                    Sql("SAVEPOINT `" + r.BVarChar() + "`");
                    break;
                default:
                    w.Error(8509, "Distributed transactions are not supported by this server");
                    w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_ERROR, 0, 0);
                    return;
            }
            w.Done(TdsWriter.TOKEN_DONE, 0, 0, 0);
        }
        catch (MySqlException ex)
        {
            Error(ex, w, TdsWriter.TOKEN_DONE);
            w.EndReply();
        }
    }

    void Begin(int iso, TdsWriter w)
    {
        // Level 5, which is snapshot isolation in SQL Server, runs here as REPEATABLE READ.
        string level = iso switch { 1 => "READ UNCOMMITTED", 2 => "READ COMMITTED", 3 => "REPEATABLE READ", 4 => "SERIALIZABLE", 5 => "REPEATABLE READ", _ => null };
        if (level != null) Sql("SET TRANSACTION ISOLATION LEVEL " + level);
        Sql("START TRANSACTION");
        inTran = true;
        w.EnvChange(8, BitConverter.GetBytes(++tranId), Array.Empty<byte>());
    }

    // ---------- running T-SQL ----------

    static readonly Regex BulkInit = new(@"^select @@trancount; SET FMTONLY ON select \* from (.+?) SET FMTONLY OFF ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex BulkInsert = new(@"^\s*insert\s+bulk\s+(.+?)\s*\((.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    void Run(string sql, Ctx ctx, TdsWriter w, bool rpc)
    {
        byte done = rpc ? TdsWriter.TOKEN_DONEINPROC : TdsWriter.TOKEN_DONE;
        ctx.ColumnKind = ColumnKind;
        // @@trancount is only ever 0 or 1 here. A nested BEGIN TRANSACTION does not count up, and
        // one COMMIT or ROLLBACK ends the transaction, whereas SQL Server counts each nesting
        // level and a COMMIT only lowers the count by one.
        ctx.TranCount = inTran ? 1 : 0;
        this.ctx = ctx;
        var m = BulkInit.Match(sql);
        if (m.Success) { BulkMetadata(m.Groups[1].Value, w); return; }
        m = BulkInsert.Match(sql);
        if (m.Success)
        {
            bulkTable = TSql.Render(TSql.Expr(TSql.Parse(m.Groups[1].Value), ctx));
            bulkKeepNulls = Regex.IsMatch(m.Groups[2].Value, @"\bKEEP_NULLS\b", RegexOptions.IgnoreCase);
            w.Done(done, TdsWriter.DONE_MORE, 0, 0);
            return;
        }
        List<Stmt> stmts;
        try { stmts = TSql.Statements(TSql.Parse(sql)); }
        catch (Exception ex)
        {
            w.Error(102, "Incorrect syntax: " + ex.Message);
            w.Done(done, TdsWriter.DONE_ERROR | TdsWriter.DONE_MORE, 0, 0);
            return;
        }
        foreach (var st in stmts) Run(st, w, done);
    }

    void Run(Stmt st, TdsWriter w, byte done)
    {
        switch (st)
        {
            case Block b:
                foreach (var x in b.Body) Run(x, w, done);
                break;
            case IfStmt f:
                bool c;
                try { c = Condition(f.Cond); }
                catch (MySqlException ex) { Error(ex, w, done); break; }
                if (c) Run(f.Then, w, done);
                else if (f.Else != null) Run(f.Else, w, done);
                break;
            case Simple s:
                string first = s.Toks[0].Upper;
                string second = s.Toks.Count > 1 ? s.Toks[1].Upper : "";
                if (first is "EXEC" or "EXECUTE" || (first is "CREATE" or "ALTER" && second is "PROCEDURE" or "PROC") || (first == "DROP" && second is "PROCEDURE" or "PROC"))
                {
                    try { Procedure(s.Toks, w, done); }
                    catch (MySqlException ex) { Error(ex, w, done); }
                    break;
                }
                List<string> sqls;
                try { sqls = TSql.Translate(s.Toks, ctx); }
                catch (Exception ex)
                {
                    w.Error(102, "Incorrect syntax near '" + TSql.Render(s.Toks) + "': " + ex.Message);
                    w.Done(done, TdsWriter.DONE_ERROR | TdsWriter.DONE_MORE, 0, 0);
                    break;
                }
                int curCmd = first switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, _ => 0 };
                foreach (var sql in sqls) Execute(sql, curCmd, w, done);
                if (first is "BEGIN" or "COMMIT" or "ROLLBACK") inTran = first == "BEGIN";
                if (first == "USE" && s.Toks.Count > 1) database = s.Toks[1].Text;
                if (first is "CREATE" or "ALTER" or "DROP") lock (columnKinds) columnKinds.Remove(database);
                break;
        }
    }

    // ---------- stored procedures ----------
    // CREATE PROCEDURE keeps the T-SQL body in the table tds_procedures of the database; EXEC (and an
    // RPC by procedure name) runs that body here with the arguments as its parameters.

    void Procedure(List<Tok> s, TdsWriter w, byte done)
    {
        int at = 1;
        if (s[0].IsAny("CREATE", "ALTER", "DROP")) at = 2;
        string name = "";
        while (at < s.Count && (s[at].IsName || s[at].IsOp(".")) && !s[at].IsAny("AS", "WITH"))
        {
            if (s[at].IsName) name = s[at].Text.ToLowerInvariant();
            at++;
        }
        if (s[0].Is("DROP"))
        {
            Sql("CREATE TABLE IF NOT EXISTS tds_procedures (name VARCHAR(128) PRIMARY KEY, params TEXT, body LONGTEXT)");
            Sql("DELETE FROM tds_procedures WHERE name = " + TSql.Literal(name));
            w.Done(done, TdsWriter.DONE_MORE, 0, 0);
            return;
        }
        if (!s[0].IsAny("EXEC", "EXECUTE"))
        {
            int asAt = s.FindIndex(at, t => t.Is("AS"));
            var decl = s.GetRange(at, asAt - at);
            if (decl.Count == 1 && decl[0].Kind == K.Group) decl = decl[0].Kids;
            var names = decl.Where((t, i) => t.Kind == K.Var && (i == 0 || decl[i - 1].IsOp(","))).Select(t => t.Text);
            Sql("CREATE TABLE IF NOT EXISTS tds_procedures (name VARCHAR(128) PRIMARY KEY, params TEXT, body LONGTEXT)");
            Sql("REPLACE INTO tds_procedures VALUES (" + TSql.Literal(name) + ", " + TSql.Literal(string.Join(",", names)) + ", "
                + TSql.Literal(TSql.Render(s.GetRange(asAt + 1, s.Count - asAt - 1))) + ")");
            w.Done(done, TdsWriter.DONE_MORE, 0, 0);
            return;
        }
        string[] declared;
        string body;
        using (var cmd = new MySqlCommand("SELECT params, body FROM tds_procedures WHERE name = " + TSql.Literal(name), db))
        {
            List<object[]> found = new();
            try
            {
                using var r = cmd.ExecuteReader();
                while (r.Read()) found.Add(new object[] { r.GetString(0), r.GetString(1) });
            }
            catch (MySqlException ex) when (ex.Number == 1146) { }
            if (found.Count == 0)
            {
                w.Error(2812, "Could not find stored procedure '" + name + "'.");
                w.Done(done, TdsWriter.DONE_ERROR | TdsWriter.DONE_MORE, 0, 0);
                return;
            }
            declared = ((string)found[0][0]).Split(',', StringSplitOptions.RemoveEmptyEntries);
            body = (string)found[0][1];
        }
        var inner = new Ctx { ColumnKind = ColumnKind, TranCount = ctx.TranCount };
        var args = s.GetRange(at, s.Count - at);
        int pos = 0;
        foreach (var a in args.Count == 0 ? new List<List<Tok>>() : TSql.SplitComma(args))
        {
            bool named = a.Count > 2 && a[0].Kind == K.Var && a[1].IsOp("=");
            string pname = named ? a[0].Text : pos < declared.Length ? declared[pos] : "@" + pos;
            using var cmd = new MySqlCommand(TSql.Render(TSql.Expr(TSql.Parse("SELECT " + TSql.Render(named ? a.GetRange(2, a.Count - 2) : a)), ctx)), db);
            inner.Values[pname] = cmd.ExecuteScalar() ?? DBNull.Value;
            pos++;
        }
        var outer = ctx;
        ctx = inner;
        try { foreach (var st in TSql.Statements(TSql.Parse(body))) Run(st, w, done); }
        finally { ctx = outer; }
    }

    bool Condition(List<Tok> cond)
    {
        // object_id('tempdb..#t') checks: a temporary table is there when a query on it runs
        var temp = cond.SelectMany(Flatten).FirstOrDefault(t => t.Kind == K.Str && t.Text.Contains("tempdb", StringComparison.OrdinalIgnoreCase));
        if (temp != null)
        {
            // The rest of the condition is not evaluated. The result is whether a query on the
            // named table runs, turned around only when the condition starts with NOT.
            string name = temp.Text.Substring(temp.Text.LastIndexOf('.') + 1);
            bool exists;
            try { Sql("SELECT 1 FROM `" + name.Replace("`", "``") + "` LIMIT 0"); exists = true; }
            catch (MySqlException) { exists = false; }
            bool not = cond.Count > 0 && cond[0].Is("NOT");
            return exists != not;
        }
        var q = new List<Tok> { new Tok(K.Word, "SELECT"), new Tok(K.Word, "CASE"), new Tok(K.Word, "WHEN") };
        q.AddRange(cond);
        q.AddRange(TSql.Parse("THEN 1 ELSE 0 END"));
        string sql = TSql.Translate(q, ctx)[0];
        if (Trace) Console.WriteLine(sql);
        using var cmd = new MySqlCommand(sql, db);
        return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
    }

    static IEnumerable<Tok> Flatten(Tok t) => t.Kind == K.Group ? t.Kids.SelectMany(Flatten) : new[] { t };

    void Execute(string sql, int curCmd, TdsWriter w, byte done)
    {
        if (Trace) Console.WriteLine(sql.Length > 500 ? sql.Substring(0, 500) + " …" : sql);
        try
        {
            using var cmd = new MySqlCommand(sql, db);
            lock (cancelGate) current = cmd;
            using var r = cmd.ExecuteReader();
            do
            {
                if (r.FieldCount == 0)
                {
                    bool counted = curCmd != 0 && r.RecordsAffected >= 0;
                    w.Done(done, TdsWriter.DONE_MORE | (counted ? TdsWriter.DONE_COUNT : 0), curCmd, Math.Max(0, r.RecordsAffected));
                    continue;
                }
                var rows = new List<object[]>();
                while (r.Read())
                {
                    var v = new object[r.FieldCount];
                    r.GetValues(v);
                    rows.Add(v);
                }
                var cols = Columns(r, rows);
                var part = new TdsWriter();
                part.ColMetadata(cols);
                foreach (var row in rows) part.Row(cols, row);
                w.Bytes(part.Ms.ToArray());
                w.Done(done, TdsWriter.DONE_MORE | TdsWriter.DONE_COUNT, 0xC1, rows.Count);
            } while (r.NextResult());
        }
        catch (MySqlException ex)
        {
            Console.Error.WriteLine("MariaDB error " + ex.Number + ": " + ex.Message + "\n  " + sql);
            Error(ex, w, done);
        }
        catch (Exception ex) when (ex is InvalidCastException or OverflowException or FormatException)
        {
            w.Error(50000, ex.Message);
            w.Done(done, TdsWriter.DONE_ERROR | TdsWriter.DONE_MORE, 0, 0);
        }
        finally { lock (cancelGate) current = null; }
    }

    static void Error(MySqlException ex, TdsWriter w, byte done)
    {
        // Only the MariaDB errors listed here get a SQL Server number: a duplicate key becomes
        // 2627, a missing table 208, a missing column 207, and a deadlock 1205. Any other error
        // keeps its MariaDB number, which SQL Server would not send.
        int n = ex.Number switch { 1062 => 2627, 1146 => 208, 1054 => 207, 1064 => 102, 1048 => 515, 1451 or 1452 => 547, 1213 => 1205, 1205 => 1222, var x => x };
        w.Error(n, ex.Message);
        w.Done(done, TdsWriter.DONE_ERROR | TdsWriter.DONE_MORE, 0, 0);
    }

    /// <summary>The TDS type of each result column, as SQL Server would give it to .NET.</summary>
    static List<Column> Columns(MySqlDataReader r, List<object[]> rows)
    {
        var schema = r.GetColumnSchema();
        var cols = new List<Column>();
        for (int i = 0; i < r.FieldCount; i++)
        {
            var s = schema[i];
            var c = new Column { Name = r.GetName(i), Identity = s.IsAutoIncrement ?? false };
            var type = r.GetFieldType(i);
            bool computed = string.IsNullOrEmpty(s.BaseColumnName);
            var vals = rows.Select(x => x[i]).Where(x => x is not DBNull).ToList();
            // MariaDB gives COUNT and other integer expressions as BIGINT or DECIMAL, where SQL
            // Server types COUNT(*) as int. So a computed column whose returned values all fit in
            // an int is sent as int. This is judged from the rows, not from the expression, so the
            // same query can give int or bigint depending on its data.
            bool fitsInt = vals.All(x => { try { var d = Convert.ToDecimal(x); return d == decimal.Truncate(d) && d >= int.MinValue && d <= int.MaxValue; } catch { return false; } });
            if (type == typeof(bool)) { c.Code = TdsType.BITN; c.Length = 1; }
            else if (type == typeof(byte)) { c.Code = TdsType.INTN; c.Length = 1; }
            else if (type == typeof(sbyte) || type == typeof(short)) { c.Code = TdsType.INTN; c.Length = 2; }
            else if (type == typeof(ushort) || type == typeof(int)) { c.Code = TdsType.INTN; c.Length = 4; }
            else if ((type == typeof(long) || type == typeof(ulong) || type == typeof(uint) || (type == typeof(decimal) && (s.NumericScale ?? 0) == 0)) && computed && fitsInt)
            { c.Code = TdsType.INTN; c.Length = 4; }
            else if (type == typeof(long) || type == typeof(uint) || type == typeof(ulong)) { c.Code = TdsType.INTN; c.Length = 8; }
            else if (type == typeof(decimal)) { c.Code = TdsType.DECIMALN; c.Scale = (byte)Math.Min(s.NumericScale ?? 0, 28); }
            else if (type == typeof(float)) { c.Code = TdsType.FLTN; c.Length = 4; }
            else if (type == typeof(double)) { c.Code = TdsType.FLTN; c.Length = 8; }
            else if (type == typeof(DateTime)) { c.Code = s.DataTypeName?.ToUpperInvariant() == "DATE" ? TdsType.DATEN : TdsType.DATETIMN; c.Length = 8; }
            else if (type == typeof(TimeSpan)) c.Code = TdsType.TIMEN;
            else if (type == typeof(Guid)) { c.Code = TdsType.GUIDN; c.Length = 16; }
            else if (type == typeof(byte[]))
            {
                c.Code = TdsType.BIGVARBIN;
                int size = s.ColumnSize ?? int.MaxValue;
                c.Length = size <= 8000 && vals.All(x => ((byte[])x).Length <= size) ? Math.Max(size, 1) : 0xFFFF;
            }
            else if (vals.Count == 0 && type == typeof(object)) { c.Code = TdsType.INTN; c.Length = 4; }
            else
            {
                // Every text column is sent as nvarchar. SQL Server sends char and varchar columns
                // as their own non-Unicode types.
                c.Code = TdsType.NVARCHAR;
                int size = s.ColumnSize ?? int.MaxValue;
                c.Length = size <= 4000 && vals.All(x => Column.Text(x).Length <= size) ? Math.Max(size, 1) * 2 : 0xFFFF;
            }
            cols.Add(c);
        }
        return cols;
    }

    /// <summary>1 when a column of that name holds text in every table of the database, 2 when a number.</summary>
    int ColumnKind(string name)
    {
        Dictionary<string, int> kinds;
        lock (columnKinds)
        {
            if (!columnKinds.TryGetValue(database, out kinds))
            {
                kinds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                using var cmd = new MySqlCommand("SELECT column_name, data_type FROM information_schema.columns WHERE table_schema = DATABASE()", db);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    string t = r.GetString(1).ToLowerInvariant();
                    int k = t.Contains("char") || t.Contains("text") ? 1 : t.Contains("int") || t is "decimal" or "double" or "float" ? 2 : 3;
                    string n = r.GetString(0);
                    kinds[n] = kinds.TryGetValue(n, out var old) && old != k ? 3 : k;
                }
                columnKinds[database] = kinds;
            }
        }
        return kinds.TryGetValue(name, out var v) && v < 3 ? v : 0;
    }

    // ---------- SqlBulkCopy ----------

    /// <summary>Answers SqlBulkCopy's first query: @@trancount, the table's columns, their collations.</summary>
    void BulkMetadata(string table, TdsWriter w)
    {
        var trancountColumns = new List<Column> { new Column { Name = "", Code = TdsType.INTN, Length = 4 } };
        w.ColMetadata(trancountColumns);
        w.Row(trancountColumns, new object[] { inTran ? 1 : 0 });
        w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_MORE | TdsWriter.DONE_COUNT, 0xC1, 1);
        string name = TSql.Render(TSql.Expr(TSql.Parse(table), ctx));
        List<Column> cols;
        try
        {
            using var cmd = new MySqlCommand("SELECT * FROM " + name + " LIMIT 0", db);
            using var r = cmd.ExecuteReader();
            cols = Columns(r, new List<object[]>());
        }
        catch (MySqlException ex)
        {
            Error(ex, w, TdsWriter.TOKEN_DONE);
            return;
        }
        w.ColMetadata(cols);
        w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_MORE | TdsWriter.DONE_COUNT, 0xC1, 0);
        var collationColumns = new List<Column>
        {
            new Column { Name = "colid", Code = TdsType.INTN, Length = 4 },
            new Column { Name = "name", Code = TdsType.NVARCHAR, Length = 256 },
            new Column { Name = "tds_collation", Code = TdsType.BIGVARBIN, Length = 5 },
            new Column { Name = "collation_name", Code = TdsType.NVARCHAR, Length = 256 },
        };
        w.ColMetadata(collationColumns);
        // The collation columns are sent as NULL for every column. SQL Server fills them in with
        // the collation of each text column.
        for (int i = 0; i < cols.Count; i++) w.Row(collationColumns, new object[] { i + 1, cols[i].Name, DBNull.Value, DBNull.Value });
        w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_MORE | TdsWriter.DONE_COUNT, 0xC1, cols.Count);
    }

    /// <summary>The rows of a bulk load (COLMETADATA and ROW tokens) go in as multi-row INSERTs.</summary>
    void BulkLoad(byte[] b, TdsWriter w)
    {
        var r = new TdsReader(b);
        var names = new List<string>();
        var types = new List<TdsType>();
        long count = 0;
        try
        {
            if (r.Byte() != 0x81) throw new InvalidDataException("COLMETADATA expected");
            int n = r.UShort();
            for (int i = 0; i < n; i++)
            {
                r.UInt(); r.UShort();
                types.Add(TdsType.Read(r));
                names.Add(r.BVarChar());
            }
            var rows = new List<object[]>();
            while (!r.End)
            {
                byte tok = r.Byte();
                if (tok != 0xD1) break;
                rows.Add(types.Select(t => t.ReadValue(r)).ToArray());
            }
            string cols = string.Join(", ", names.Select(x => "`" + x.Replace("`", "``") + "`"));
            for (int at = 0; at < rows.Count; at += 500)
            {
                var part = rows.Skip(at).Take(500).ToList();
                var sb = new StringBuilder("INSERT INTO " + bulkTable + " (" + cols + ") VALUES ");
                for (int i = 0; i < part.Count; i++)
                {
                    var vals = part[i].Select(v => v is DBNull && !bulkKeepNulls ? "DEFAULT" : TSql.Literal(v).ToString());
                    sb.Append(i > 0 ? ", (" : "(").Append(string.Join(", ", vals)).Append(')');
                }
                count += Sql(sb.ToString());
            }
            w.Done(TdsWriter.TOKEN_DONE, TdsWriter.DONE_COUNT, 0xF0, count);
        }
        catch (MySqlException ex)
        {
            Error(ex, w, TdsWriter.TOKEN_DONE);
            w.EndReply();
        }
    }
}
