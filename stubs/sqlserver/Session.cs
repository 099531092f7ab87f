// SQL Server's stand-in: one TDS connection, handed on to one MariaDB connection.
using System.Data;
using System.Data.Common;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStub;

class Session
{
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly int mariadbPort;
    int packetSize = 4096;
    string connString;
    MySqlConnection db;

    public Session(TcpClient client, int mariadbPort)
    {
        this.client = client;
        this.mariadbPort = mariadbPort;
        net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, data) = ReadMessage();
                if (data == null) break;
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: if (!Login(data)) return; break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x06: Reply(w => w.DoneToken(TdsWriter.Done, 0x20, 0, 0)); break;   // attention: acknowledge
                    case 0x0E: Reply(w => w.DoneToken(TdsWriter.Done, 0, 0, 0)); break;      // transaction manager: no-op
                    default: Console.Error.WriteLine($"unhandled TDS message type 0x{type:X2}"); return;
                }
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
        {
            // client went away
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("session ended: " + e);
        }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    // ---- packets ----

    /// Reads packets up to the end-of-message flag; data is null when the client has gone.
    (byte, byte[]) ReadMessage()
    {
        var ms = new MemoryStream();
        var header = new byte[8];
        byte type = 0;
        while (true)
        {
            if (!ReadFull(header)) return (0, null);
            type = header[0];
            int len = (header[2] << 8) | header[3];
            var body = new byte[Math.Max(0, len - 8)];
            if (!ReadFull(body)) return (0, null);
            ms.Write(body);
            if ((header[1] & 0x01) != 0) break;   // EOM; the reset-connection flag (0x08) needs nothing here
        }
        return (type, ms.ToArray());
    }

    bool ReadFull(byte[] buf)
    {
        int got = 0;
        while (got < buf.Length)
        {
            int n = net.Read(buf, got, buf.Length - got);
            if (n <= 0) return false;
            got += n;
        }
        return true;
    }

    void Send(byte type, byte[] payload)
    {
        int max = packetSize - 8;
        int off = 0;
        byte id = 1;
        var outBuf = new MemoryStream();
        do
        {
            int n = Math.Min(max, payload.Length - off);
            bool last = off + n >= payload.Length;
            int len = n + 8;
            outBuf.Write(new byte[] { type, (byte)(last ? 1 : 0), (byte)(len >> 8), (byte)len, 0, 0, id++, 0 });
            outBuf.Write(payload, off, n);
            off += n;
        } while (off < payload.Length);
        net.Write(outBuf.GetBuffer(), 0, (int)outBuf.Length);
    }

    void Reply(Action<TdsWriter> f)
    {
        var w = new TdsWriter();
        f(w);
        Send(0x04, w.Buf.ToArray());
    }

    // ---- login ----

    void PreLogin()
    {
        // options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, terminator
        var opts = new (byte tok, byte[] data)[]
        {
            (0, new byte[] { 16, 0, 0x10, 0x00, 0, 0 }),
            (1, new byte[] { 2 }),
            (2, new byte[] { 0 }),
            (3, new byte[0]),
            (4, new byte[] { 0 }),
        };
        // Encryption is answered as not supported, so no TLS is set up and the whole session,
        // login included, is plain TDS, whereas SQL Server can negotiate TLS at this step.
        var ms = new MemoryStream();
        int offset = opts.Length * 5 + 1;
        foreach (var (tok, d) in opts)
        {
            ms.Write(new byte[] { tok, (byte)(offset >> 8), (byte)offset, (byte)(d.Length >> 8), (byte)d.Length });
            offset += d.Length;
        }
        ms.WriteByte(0xFF);
        foreach (var (_, d) in opts) ms.Write(d);
        Send(0x04, ms.ToArray());
    }

    bool Login(byte[] data)
    {
        int requested = BitConverter.ToInt32(data, 8);
        string Field(int at)
        {
            int off = BitConverter.ToUInt16(data, at), len = BitConverter.ToUInt16(data, at + 2);
            return Encoding.Unicode.GetString(data, off, len * 2);
        }
        string user = Field(40);
        int pOff = BitConverter.ToUInt16(data, 44), pLen = BitConverter.ToUInt16(data, 46);
        var pw = new byte[pLen * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            byte x = (byte)(data[pOff + i] ^ 0xA5);
            pw[i] = (byte)((x << 4) | (x >> 4));
        }
        string password = Encoding.Unicode.GetString(pw);
        string database = Field(68);

        var csb = new MySqlConnectionStringBuilder
        {
            Server = "127.0.0.1",
            Port = (uint)mariadbPort,
            UserID = user,
            Password = password,
            Database = database,
            Pooling = false,
            AllowUserVariables = true,
            ConvertZeroDateTime = true,
            UseAffectedRows = false,   // UPDATE counts matched rows, as SQL Server does
            CharacterSet = "utf8mb4",
        };
        connString = csb.ConnectionString;
        try
        {
            db = new MySqlConnection(connString);
            db.Open();
            database = db.Database;
        }
        catch (Exception e)
        {
            Reply(w =>
            {
                w.Error(18456, 14, $"Login failed for user '{user}'. {e.Message}", "");
                w.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
            });
            return false;
        }
        packetSize = Math.Clamp(requested == 0 ? 4096 : requested, 512, 32767);
        Reply(w =>
        {
            w.EnvChange(1, database, "master");
            w.LengthToken(0xE3, x => { x.Byte(7); x.Byte(5); x.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); x.Byte(0); });
            w.EnvChange(2, "us_english", "");
            w.LengthToken(0xAD, x =>
            {
                x.Byte(1);                                   // SQL_TSQL
                x.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
                x.BVarChar("Microsoft SQL Server");
                x.Bytes(new byte[] { 16, 0, 0x10, 0x00 });
            });
            w.EnvChange(4, packetSize.ToString(), "4096");
            w.DoneToken(TdsWriter.Done, 0, 0, 0);
        });
        return true;
    }

    DateTime lastUse = DateTime.UtcNow;

    void EnsureOpen()
    {
        bool idle = DateTime.UtcNow - lastUse > TimeSpan.FromSeconds(60);
        lastUse = DateTime.UtcNow;
        if (db.State != ConnectionState.Open || (idle && !db.Ping()))
        {
            db.Dispose();
            db = new MySqlConnection(connString);
            db.Open();
        }
    }

    // ---- SQL batch ----

    void Batch(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        string sql = r.Ucs2((data.Length - r.Pos) / 2);
        var w = new TdsWriter();
        try
        {
            EnsureOpen();
            using var cmd = new MySqlCommand(sql, db);
            long affected = RunReader(cmd, w, TdsWriter.Done, true);
            if (affected >= 0) w.DoneToken(TdsWriter.Done, TdsWriter.DoneCount, TdsWriter.CmdInsert, affected);
            else w.DoneToken(TdsWriter.Done, 0, 0, 0);
        }
        catch (Exception e) when (e is not IOException && e is not SocketException)
        {
            w = ErrorReply(e, null, TdsWriter.Done);
        }
        Send(0x04, w.Buf.ToArray());
    }

    /// Runs cmd and writes every result set (COLMETADATA, ROWs, done token). Returns the rows changed
    /// as MariaDB reports them (-1 when no statement changed rows).
    long RunReader(MySqlCommand cmd, TdsWriter w, byte doneToken, bool selectCounts)
    {
        using var reader = cmd.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0) continue;
            var schema = reader.GetColumnSchema();
            int n = reader.FieldCount;
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    try { row[i] = reader.GetValue(i); }
                    catch (Exception e) when (e is not MySqlException) { row[i] = reader.IsDBNull(i) ? DBNull.Value : reader.GetString(i); }
                }
                rows.Add(row);
            }
            var types = new ColType[n];
            for (int i = 0; i < n; i++)
            {
                Type t = reader.GetFieldType(i);
                if (schema[i].DataTypeName == "BIT" && schema[i].ColumnSize == 1)
                {
                    t = typeof(bool);   // BIT(1) is SQL Server's bit
                    foreach (var row in rows) if (row[i] is ulong u) row[i] = u != 0;
                }
                int? scale = t == typeof(decimal) ? schema[i].NumericScale : null;
                types[i] = ColType.For(t, rows.Select(x => x[i]), scale);
            }
            w.Byte(0x81);
            w.UShort(n);
            for (int i = 0; i < n; i++)
            {
                w.Int(0);          // user type
                w.UShort(0x0001);  // nullable
                types[i].WriteTypeInfo(w);
                w.BVarChar(reader.GetName(i));
            }
            foreach (var row in rows)
            {
                w.Byte(0xD1);
                for (int i = 0; i < n; i++) types[i].WriteValue(w, row[i]);
            }
            w.DoneToken(doneToken, (ushort)(TdsWriter.DoneMore | (selectCounts ? TdsWriter.DoneCount : 0)), TdsWriter.CmdSelect, rows.Count);
        } while (reader.NextResult());
        reader.Close();
        return reader.RecordsAffected;
    }

    /// A reply holding only the error (result sets already read are dropped; the caller throws anyway).
    TdsWriter ErrorReply(Exception e, string proc, byte doneToken)
    {
        // MariaDB's own error numbers are passed on in place of SQL Server's, so only 2812 matches
        // what SQL Server raises in the same case.
        int number = e is MySqlException m && m.Number > 0 ? m.Number : e is StandInException s ? s.Number : 50000;
        Console.Error.WriteLine(e is MySqlException || e is StandInException ? $"error {number} in {proc ?? "batch"}: {e.Message}" : "request failed: " + e);
        var w = new TdsWriter();
        w.Error(number, 16, e.Message, proc);
        w.DoneToken(doneToken, TdsWriter.DoneError, 0, 0);
        return w;
    }

    // ---- RPC: stored procedure by name, or sp_executesql ----

    class Param { public string Name; public bool Output; public object Value; public byte Type, Scale; }

    void Rpc(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        ushort nameLen = r.UShort();
        string name = null;
        int procId = 0;
        if (nameLen == 0xFFFF) procId = r.UShort(); else name = r.Ucs2(nameLen);
        r.UShort();   // option flags
        string bare = name == null ? null : BareName(name);
        var w = new TdsWriter();
        try
        {
            var pars = new List<Param>();
            // SQL Server runs each RPC sent in one request in turn, but here parsing stops at the
            // first batch separator, and later calls in the same request are not run.
            while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0x80 && r.Peek() != 0xFE)   // only the first RPC of a batch
            {
                var p = new Param { Name = r.BVarChar() };
                p.Output = (r.Byte() & 0x01) != 0;
                p.Value = r.TypedValue();
                p.Type = r.LastType;
                p.Scale = r.LastScale;
                pars.Add(p);
            }
            EnsureOpen();
            // Of the procedure ids that SQL Server accepts in place of a name, only 10,
            // sp_executesql, is run here; sp_prepare, sp_execute and the others give error 2812.
            if (procId == 10 || string.Equals(bare, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                ExecuteSql(pars, w);
            else if (procId != 0)
                throw new StandInException(2812, $"Procedure id {procId} is not supported by the stand-in.");
            else
                CallProcedure(bare, pars, w);
        }
        catch (Exception e) when (e is not IOException && e is not SocketException)
        {
            w = ErrorReply(e, bare, TdsWriter.DoneProc);
        }
        Send(0x04, w.Buf.ToArray());
    }

    class StandInException : Exception
    {
        public int Number;
        public StandInException(int number, string message) : base(message) { Number = number; }
    }

    /// "dbo.[Name] " -> "Name"
    static string BareName(string name)
    {
        string s = name.Trim();
        int dot = s.LastIndexOf('.');
        if (dot >= 0) s = s[(dot + 1)..];
        return s.Trim().Trim('[', ']', '`').Trim();
    }

    static string ParamKey(string name) => name.Trim().TrimStart('@').Trim().ToLowerInvariant();

    void ExecuteSql(List<Param> pars, TdsWriter w)
    {
        // The second parameter, the declaration list, is skipped: values are bound by name with
        // the types the client sent, whereas SQL Server converts them to the declared types.
        string sql = Convert.ToString(pars.Count > 0 ? pars[0].Value : "");
        using var cmd = new MySqlCommand(sql, db);
        for (int i = 2; i < pars.Count; i++)
            cmd.Parameters.AddWithValue("@" + ParamKey(pars[i].Name), pars[i].Value);
        long affected = RunReader(cmd, w, TdsWriter.DoneInProc, true);
        if (affected >= 0) w.DoneToken(TdsWriter.DoneInProc, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdInsert, affected);
        w.Byte(0x79); w.Int(0);   // RETURNSTATUS
        w.DoneToken(TdsWriter.DoneProc, 0, TdsWriter.CmdExecute, 0);
    }

    void CallProcedure(string name, List<Param> pars, TdsWriter w)
    {
        // the procedure's declared parameters and its NOCOUNT mark, read fresh each call
        string realName = null, comment = null;
        using (var q = new MySqlCommand("SELECT ROUTINE_NAME, ROUTINE_COMMENT FROM information_schema.ROUTINES " +
                                        "WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_TYPE = 'PROCEDURE' AND ROUTINE_NAME = @n", db))
        {
            q.Parameters.AddWithValue("@n", name);
            using var rd = q.ExecuteReader();
            if (rd.Read()) { realName = rd.GetString(0); comment = rd.IsDBNull(1) ? "" : rd.GetString(1); }
        }
        if (realName == null) throw new StandInException(2812, $"Could not find stored procedure '{name}'.");
        var declared = new List<(string name, string mode)>();
        using (var q = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS " +
                                        "WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE' " +
                                        "AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", db))
        {
            q.Parameters.AddWithValue("@n", realName);
            using var rd = q.ExecuteReader();
            while (rd.Read()) declared.Add((rd.GetString(0), rd.GetString(1)));
        }
        // SQL Server takes NOCOUNT from SET NOCOUNT statements run inside the procedure; here only
        // a routine comment of exactly that text turns the row counts off.
        bool noCount = string.Equals(comment.Trim(), "SET NOCOUNT ON", StringComparison.OrdinalIgnoreCase);

        var given = new Dictionary<string, Param>();
        foreach (var p in pars) given[ParamKey(p.Name)] = p;

        // IN parameters are bound as @pN; OUT/INOUT go through session variables @__stubN
        var args = new List<string>();
        var outVars = new List<(string key, string var)>();
        using var call = new MySqlCommand { Connection = db };
        using var pre = new MySqlCommand { Connection = db };
        var sets = new List<string>();
        for (int i = 0; i < declared.Count; i++)
        {
            var (dname, mode) = declared[i];
            string key = ParamKey(dname);
            // An omitted parameter is bound as NULL, whereas SQL Server uses the procedure's
            // default or fails with an error when the parameter has none.
            object value = given.TryGetValue(key, out var gp) ? gp.Value : DBNull.Value;
            if (mode == "IN")
            {
                call.Parameters.AddWithValue("@p" + i, value);
                args.Add("@p" + i);
            }
            else
            {
                string v = "@__stub" + i;
                sets.Add($"{v} = @p{i}");
                pre.Parameters.AddWithValue("@p" + i, mode == "INOUT" ? value : DBNull.Value);
                args.Add(v);
                outVars.Add((key, v));
            }
        }
        if (sets.Count > 0)
        {
            pre.CommandText = "SET " + string.Join(", ", sets);
            pre.ExecuteNonQuery();
        }
        call.CommandText = $"CALL `{realName.Replace("`", "``")}`({string.Join(", ", args)})";
        long affected = RunReader(call, w, TdsWriter.DoneInProc, !noCount);
        if (!noCount && affected >= 0)
            w.DoneToken(TdsWriter.DoneInProc, TdsWriter.DoneMore | TdsWriter.DoneCount, TdsWriter.CmdInsert, affected);

        var outValues = new Dictionary<string, object>();
        if (outVars.Count > 0)
        {
            using var get = new MySqlCommand("SELECT " + string.Join(", ", outVars.Select(o => o.var)), db);
            using var rd = get.ExecuteReader();
            rd.Read();
            for (int i = 0; i < outVars.Count; i++) outValues[outVars[i].key] = rd.GetValue(i);
        }

        // The return status is always 0 here, whereas SQL Server sends the value of the
        // procedure's RETURN statement.
        w.Byte(0x79); w.Int(0);   // RETURNSTATUS
        for (int i = 0; i < pars.Count; i++)
        {
            var p = pars[i];
            if (!p.Output) continue;
            object v = outValues.TryGetValue(ParamKey(p.Name), out var ov) ? ov : p.Value;
            var type = ColType.ForParam(p.Type, p.Scale, v);
            w.Byte(0xAC);
            w.UShort(i);
            w.BVarChar(p.Name);
            w.Byte(0x01);
            w.Int(0);
            w.UShort(0x0001);
            type.WriteTypeInfo(w);
            type.WriteValue(w, v);
        }
        w.DoneToken(TdsWriter.DoneProc, 0, TdsWriter.CmdExecute, 0);
    }
}
