// Stand-in for SQL Server, which can't be had on this machine: a TDS 7.4 server on 127.0.0.1 that
// hands each statement to PostgreSQL. It speaks what System.Data.SqlClient uses: pre-login (no
// encryption), LOGIN7 checked against the login and password it is started with, SQL batches,
// RPC sp_executesql with typed parameters, result sets, row counts and errors.
//   SqlServer --port N --login L --password P --postgres "Npgsql connection string"
//   SqlServer --postgres "..." --load file.sql     (runs T-SQL files through the same translation)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Npgsql;

namespace SqlServer;

internal static class Program
{
    private static readonly Dictionary<string, string> Options = new();

    private static async Task<int> Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i += 2)
            Options[args[i].TrimStart('-')] = args[i + 1];

        using (var setup = new NpgsqlConnection(Options["postgres"]))
        {
            setup.Open();
            using var command = new NpgsqlCommand(Translator.Setup, setup);
            command.ExecuteNonQuery();
            if (Options.TryGetValue("load", out string file))
            {
                using var load = new NpgsqlCommand(Translator.Translate(File.ReadAllText(file)), setup);
                load.ExecuteNonQuery();
                Console.WriteLine("loaded " + file);
                return 0;
            }
        }

        var listener = new TcpListener(IPAddress.Loopback, int.Parse(Options["port"]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + Options["port"]);
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => new Session(client, Options["login"], Options["password"], Options["postgres"]).Run());
        }
    }
}

/// <summary>Rewrites the T-SQL forms PostgreSQL does not take; the rest is set up in the database.</summary>
internal static class Translator
{
    public const string Setup = @"
CREATE SCHEMA IF NOT EXISTS dbo;
DO $$ BEGIN
  CREATE COLLATION ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);
EXCEPTION WHEN duplicate_object THEN NULL; END $$;
CREATE OR REPLACE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE OR REPLACE FUNCTION isnull(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2 <> 0)';
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp(3)';
CREATE OR REPLACE FUNCTION bool_eq_int(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION text_plus(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT $1 || $2';
DO $$ BEGIN
  CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bool_eq_int);
  CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = text_plus);
EXCEPTION WHEN duplicate_function OR duplicate_object THEN NULL; END $$;
-- An integer goes into a bit (boolean) column, as in SQL Server.
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;
CREATE OR REPLACE FUNCTION object_id(text) RETURNS integer LANGUAGE sql STABLE AS
  'SELECT c.oid::integer FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
   WHERE n.nspname = ''public'' AND c.relname = lower(btrim(regexp_replace($1, ''^.*\.'', ''''), ''[]''))';
CREATE OR REPLACE VIEW dbo.syscolumns AS
  SELECT a.attrelid::integer AS id, a.attname::text COLLATE ci AS name,
    CASE a.atttypid WHEN 'varchar'::regtype THEN 167 WHEN 'text'::regtype THEN 35 WHEN 'bpchar'::regtype THEN 175
      WHEN 'bool'::regtype THEN 104 WHEN 'int2'::regtype THEN 52 WHEN 'int4'::regtype THEN 56 WHEN 'int8'::regtype THEN 127
      WHEN 'timestamp'::regtype THEN 61 WHEN 'float8'::regtype THEN 62 WHEN 'numeric'::regtype THEN 108 END AS xtype
  FROM pg_attribute a WHERE a.attnum > 0 AND NOT a.attisdropped;";

    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Multiline;

    public static string Translate(string sql)
    {
        // Only CONVERT(VARCHAR, x, 101) and style 108 are rewritten, to to_char with MM/DD/YYYY or
        // HH24:MI:SS. SQL Server takes many more styles, and those pass to PostgreSQL unchanged.
        sql = Regex.Replace(sql, @"CONVERT\s*\(\s*VARCHAR\s*,\s*([^,()]+?)\s*,\s*(101|108)\s*\)",
            m => "to_char(" + m.Groups[1].Value + ", '" + (m.Groups[2].Value == "108" ? "HH24:MI:SS" : "MM/DD/YYYY") + "')", Options);
        sql = Regex.Replace(sql, @"^(\s*)INSERT\s+(?!INTO\b)", "$1INSERT INTO ", Options);
        sql = Regex.Replace(sql, @"\bN'", "'");
        if (Regex.IsMatch(sql, @"\bCREATE\s+TABLE\b", Options))
        {
            sql = Regex.Replace(sql, @"\bbit\b", "boolean", Options);
            sql = Regex.Replace(sql, @"\bdatetime\b", "timestamp(3)", Options);
            sql = Regex.Replace(sql, @"\bvarchar\s*\(\s*(\d+)\s*\)", "varchar($1) COLLATE ci", Options);
        }
        return sql;
    }
}

/// <summary>One client connection: TDS messages in, PostgreSQL commands out.</summary>
internal sealed class Session
{
    private const int PacketSize = 4096;
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private readonly TcpClient client;
    private readonly NetworkStream stream;
    private readonly string login, password, postgres;
    private NpgsqlConnection db;

    public Session(TcpClient client, string login, string password, string postgres)
    {
        this.client = client;
        stream = client.GetStream();
        this.login = login;
        this.password = password;
        this.postgres = postgres;
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte[] data))
            {
                var reply = new Tokens();
                switch (type)
                {
                    case 0x12: PreLogin(reply); break;
                    case 0x10: if (!Login(data, reply)) { Send(reply); return; } break;
                    case 0x01: Batch(data, reply); break;
                    case 0x03: Rpc(data, reply); break;
                    default: reply.Error(0, "TDS message type " + type + " not supported"); reply.Done(0xFD, 0x02, 0); break;
                }
                Send(reply);
            }
        }
        catch (IOException) { }
        finally
        {
            db?.Dispose();
            client.Dispose();
        }
    }

    private bool ReadMessage(out byte type, out byte[] data)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        while (true)
        {
            if (!ReadExactly(header)) { data = null; return false; }
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(body)) { data = null; return false; }
            message.Write(body);
            if ((header[1] & 0x01) != 0) break;
        }
        data = message.ToArray();
        return true;
    }

    private bool ReadExactly(byte[] buffer)
    {
        for (int read = 0, n; read < buffer.Length; read += n)
            if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
        return true;
    }

    private void Send(Tokens reply)
    {
        byte[] data = reply.ToArray();
        int offset = 0;
        byte packetId = 1;
        do
        {
            int size = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + size == data.Length;
            int length = size + 8;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 });
            stream.Write(data, offset, size);
            offset += size;
        } while (offset < data.Length);
    }

    private static void PreLogin(Tokens reply)
    {
        // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
        byte[] values = { 12, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0, 0, 0, 0, 0x00 };
        int[] lengths = { 6, 1, 1, 4, 1 };
        int offset = 5 * 5 + 1;
        for (int i = 0; i < lengths.Length; i++)
        {
            reply.Byte((byte)i).Byte((byte)(offset >> 8)).Byte((byte)offset).Byte(0).Byte((byte)lengths[i]);
            offset += lengths[i];
        }
        reply.Byte(0xFF).Bytes(values);
    }

    private bool Login(byte[] data, Tokens reply)
    {
        string Field(int at, bool secret = false)
        {
            int offset = BitConverter.ToUInt16(data, at), length = BitConverter.ToUInt16(data, at + 2) * 2;
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            if (secret)
                for (int i = 0; i < length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)((b & 0x0F) << 4 | b >> 4);
                }
            return Encoding.Unicode.GetString(bytes);
        }

        string user = Field(40), pass = Field(44, true), database = Field(68);
        if (user != login || pass != password)
        {
            reply.Error(18456, "Login failed for user '" + user + "'.", 14);
            reply.Done(0xFD, 0x02, 0);
            return false;
        }
        db = new NpgsqlConnection(postgres);
        db.Open();
        // The requested database is accepted as it stands and reported with "master" as the
        // previous one, whereas SQL Server refuses a login to a database that does not exist.
        reply.EnvChange(1, database, "master").EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
        reply.Byte(0xE3).UShort(1 + 1 + Collation.Length + 1).Byte(7).Byte((byte)Collation.Length).Bytes(Collation).Byte(0);
        string program = "Microsoft SQL Server";
        reply.Byte(0xAD).UShort(1 + 4 + 1 + program.Length * 2 + 4).Byte(1).Bytes(new byte[] { 0x74, 0, 0, 0x04 })
            .BVarChar(program).Bytes(new byte[] { 12, 0, 0x07, 0xD0 });
        reply.Done(0xFD, 0, 0);
        return true;
    }

    private void Batch(byte[] data, Tokens reply)
    {
        int headers = BitConverter.ToInt32(data, 0);
        Execute(Encoding.Unicode.GetString(data, headers, data.Length - headers), new List<NpgsqlParameter>(), reply, false);
    }

    private void Rpc(byte[] data, Tokens reply)
    {
        var reader = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
        reader.ReadBytes(reader.ReadInt32() - 4);
        // The procedure name or number is skipped, so every RPC runs as sp_executesql: the first
        // value is the statement, the second the declarations (dropped) and the rest the
        // parameters. SQL Server runs whichever procedure is named.
        ushort nameLength = reader.ReadUInt16();
        if (nameLength == 0xFFFF) reader.ReadUInt16();
        else reader.ReadBytes(nameLength * 2);
        reader.ReadUInt16();

        // sp_executesql: the statement, the parameter declarations, then the parameters.
        var values = new List<NpgsqlParameter>();
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
            reader.ReadByte();
            values.Add(new NpgsqlParameter(name.TrimStart('@'), ReadValue(reader) ?? DBNull.Value));
        }
        string sql = (string)values[0].Value;
        Execute(sql, values.GetRange(2, values.Count - 2), reply, true);
    }

    private static object ReadValue(BinaryReader reader)
    {
        byte type = reader.ReadByte();
        // SqlClient sends int, bit and datetime values as INTN, BITN and DATETIMN, and strings as NVARCHAR.
        switch (type)
        {
            case 0x26: case 0x68: case 0x6F:
                reader.ReadByte();
                int length = reader.ReadByte();
                if (length == 0) return null;
                if (type == 0x68) return reader.ReadByte() != 0;
                if (type == 0x6F)
                {
                    int days = reader.ReadInt32();
                    uint ticks = reader.ReadUInt32();
                    return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
                }
                return length == 4 ? reader.ReadInt32() : reader.ReadInt64();
            case 0xE7:
                reader.ReadBytes(2 + 5);
                ushort bytes = reader.ReadUInt16();
                return bytes == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(bytes));
            default:
                // Any other type throws from Rpc, outside Execute's handler; Run does not catch
                // it, so the connection closes. SQL Server accepts every TDS parameter type.
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }

    private void Execute(string sql, List<NpgsqlParameter> parameters, Tokens reply, bool procedure)
    {
        byte done = procedure ? (byte)0xFF : (byte)0xFD;
        try
        {
            using var command = new NpgsqlCommand(Translator.Translate(sql), db);
            command.Parameters.AddRange(parameters.ToArray());
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                WriteMetadata(reader, reply);
                long rows = 0;
                for (; reader.Read(); rows++)
                    WriteRow(reader, reply);
                reply.Done(done, 0x11, rows);
            } while (reader.NextResult());
            reader.Close();
            if (reader.RecordsAffected >= 0) reply.Done(done, 0x11, reader.RecordsAffected);
            if (procedure) reply.Byte(0x79).Int(0);
            reply.Done(procedure ? (byte)0xFE : (byte)0xFD, 0, 0);
        }
        catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is NotSupportedException)
        {
            // Every PostgreSQL failure comes back as error 50000 at severity 16 with PostgreSQL's
            // message, not the number and text SQL Server would give.
            reply.Error(50000, ex.Message);
            reply.Done(procedure ? (byte)0xFE : (byte)0xFD, 0x02, 0);
        }
    }

    private static void WriteMetadata(NpgsqlDataReader reader, Tokens reply)
    {
        reply.Byte(0x81).UShort(reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            reply.Int(0).UShort(0x0001);
            Type type = reader.GetFieldType(i);
            // Smallint, int and bigint columns all go out as a 4-byte int, and decimal, double and
            // every other type not tested here go out as text in invariant culture. SQL Server
            // sends each column in its own type.
            if (type == typeof(int) || type == typeof(short) || type == typeof(long)) reply.Byte(0x26).Byte(4);
            else if (type == typeof(bool)) reply.Byte(0x68).Byte(1);
            else if (type == typeof(DateTime)) reply.Byte(0x6F).Byte(8);
            else reply.Byte(0xE7).UShort(8000).Bytes(Collation);
            reply.BVarChar(reader.GetName(i));
        }
    }

    private static void WriteRow(NpgsqlDataReader reader, Tokens reply)
    {
        reply.Byte(0xD1);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            Type type = reader.GetFieldType(i);
            bool isNull = reader.IsDBNull(i);
            object value = isNull ? null : reader.GetValue(i);
            if (type == typeof(int) || type == typeof(short) || type == typeof(long))
            {
                if (isNull) reply.Byte(0); else reply.Byte(4).Int(Convert.ToInt32(value));
            }
            else if (type == typeof(bool))
            {
                if (isNull) reply.Byte(0); else reply.Byte(1).Byte((bool)value ? (byte)1 : (byte)0);
            }
            else if (type == typeof(DateTime))
            {
                if (isNull) reply.Byte(0);
                else
                {
                    var time = (DateTime)value;
                    reply.Byte(8).Int((time.Date - new DateTime(1900, 1, 1)).Days).Int((int)Math.Round(time.TimeOfDay.TotalMilliseconds * 3 / 10));
                }
            }
            else if (isNull) reply.UShort(0xFFFF);
            else
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                reply.UShort(text.Length).Bytes(text);
            }
        }
    }
}

/// <summary>A TDS token stream being written.</summary>
internal sealed class Tokens
{
    private readonly MemoryStream data = new();

    public Tokens Byte(byte value) { data.WriteByte(value); return this; }
    public Tokens Bytes(byte[] value) { data.Write(value); return this; }
    public Tokens UShort(int value) => Bytes(BitConverter.GetBytes((ushort)value));
    public Tokens Int(int value) => Bytes(BitConverter.GetBytes(value));
    public Tokens BVarChar(string value) => Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value));
    public byte[] ToArray() => data.ToArray();

    public Tokens Done(byte token, ushort status, long rows) =>
        Byte(token).UShort(status).UShort(0).Bytes(BitConverter.GetBytes(rows));

    public Tokens EnvChange(byte type, string newValue, string oldValue) =>
        Byte(0xE3).UShort(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2).Byte(type).BVarChar(newValue).BVarChar(oldValue);

    public Tokens Error(int number, string message, byte severity = 16)
    {
        string server = "SqlServer stand-in";
        // The server name in every error is this fixed text, whereas SQL Server gives its own
        // instance name.
        Byte(0xAA).UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        Int(number).Byte(1).Byte(severity).UShort(message.Length).Bytes(Encoding.Unicode.GetBytes(message));
        return BVarChar(server).Byte(0).Int(1);
    }
}
