// A stand-in for SQL Server, for the tests and the example only: it speaks the part of the TDS 7.4
// protocol (Microsoft's MS-TDS documents) that System.Data.SqlClient uses for TBWebLib, on 127.0.0.1,
// and hands the SQL to SQLite, one connection a client, all on one database file.
// Not served: TLS, nvarchar(max) and parameter types other than nvarchar and int.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServerStub
{
    public class TdsServer : IDisposable
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] None = new byte[0];
        private readonly string connectionString;
        private TcpListener listener;
        private long lastTransaction;

        public int Port { get; private set; }

        public TdsServer(string dbFile)
        {
            connectionString = new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString();
        }

        // RunScript: the statements of an SQL file
        public void RunScript(string sql)
        {
            using (SqliteConnection db = Open())
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            {
                cmd.ExecuteNonQuery();
            }
        }

        // Start: listens on 127.0.0.1 at the port, or at a free one for 0
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Dispose()
        {
            listener?.Stop();
        }

        private SqliteConnection Open()
        {
            SqliteConnection db = new SqliteConnection(connectionString);
            db.Open();
            // In this stub, getdate() returns local time as text, where SQL Server returns a
            // datetime value. That text goes out as datetime only in columns whose declared type
            // names a date or time; otherwise it is sent as nvarchar.
            db.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            return db;
        }

        // Serve: one client's messages, each answered in full
        private void Serve(TcpClient client)
        {
            SqliteTransaction tx = null;
            using (client)
            using (SqliteConnection db = Open())
            {
                try
                {
                    Stream stream = client.GetStream();
                    while (true)
                    {
                        byte[] head = new byte[8];
                        MemoryStream message = new MemoryStream();
                        do
                        {
                            stream.ReadExactly(head);
                            byte[] part = new byte[(head[2] << 8 | head[3]) - 8];
                            stream.ReadExactly(part);
                            message.Write(part);
                            if (message.Length == part.Length && (head[1] & 0x18) != 0)
                            {
                                // This stub only rolls back the open transaction on either reset
                                // bit, even the one that asks to keep it. SQL Server resets the
                                // rest of the session state too, and keeps the transaction for
                                // that bit.
                                tx?.Rollback();   // the client's pool resets the connection
                                tx = null;
                            }
                        } while ((head[1] & 1) == 0);

                        BinaryReader r = new BinaryReader(new MemoryStream(message.ToArray()));
                        BinaryWriter w = new BinaryWriter(new MemoryStream());
                        if (head[0] == 0x12)
                        {
                            // PRELOGIN: VERSION, ENCRYPTION (not supported), INSTOPT, MARS; their data from offset 21
                            w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                                16, 0, 0x03, 0xE8, 0, 0, 2, 0, 0 });
                        }
                        else if (head[0] == 0x10)
                        {
                            // LOGIN7: ENVCHANGE database, collation, packet size; LOGINACK for TDS 7.4
                            Token(w, 0xE3, b => { b.Write((byte)1); BVarChar(b, "tbweblib"); BVarChar(b, "master"); });
                            Token(w, 0xE3, b => { b.Write((byte)7); VarByte(b, Collation); VarByte(b, None); });
                            Token(w, 0xE3, b => { b.Write((byte)4); BVarChar(b, "4096"); BVarChar(b, "4096"); });
                            Token(w, 0xAD, b =>
                            {
                                b.Write(new byte[] { 1, 0x74, 0, 0, 4 });
                                BVarChar(b, "SqlServerStub");
                                b.Write(new byte[] { 16, 0, 0x03, 0xE8 });
                            });
                            // Every login succeeds here with no check of user name, password or
                            // requested database, and tbweblib is always reported as the database.
                            // SQL Server checks the login and uses the database the client asks
                            // for.
                            Done(w, 0xFD, 0, 0, 0);
                        }
                        else if (head[0] == 0x0E)
                        {
                            tx = Transaction(r, w, db, tx);
                        }
                        else if (head[0] == 0x06)
                        {
                            Done(w, 0xFD, 0x20, 0, 0);   // attention acknowledged
                        }
                        else
                        {
                            // SQL batch (0x01) or RPC (0x03), each behind its ALL_HEADERS
                            List<SqliteParameter> parameters = head[0] == 0x03 ? new List<SqliteParameter>() : null;
                            r.ReadBytes(r.ReadInt32() - 4);
                            Execute(w, db, tx, () => parameters == null
                                ? Encoding.Unicode.GetString(r.ReadBytes((int)r.BaseStream.Length)) : ReadRpc(r, parameters), parameters);
                        }
                        Send(stream, ((MemoryStream)w.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                    // the client has gone
                }
                finally
                {
                    tx?.Dispose();
                }
            }
        }//Serve

        // Transaction: begin (5), commit (7) or rollback (8), on SQLite's own transaction
        private SqliteTransaction Transaction(BinaryReader r, BinaryWriter w, SqliteConnection db, SqliteTransaction tx)
        {
            r.ReadBytes(r.ReadInt32() - 4);
            ushort request = r.ReadUInt16();
            bool begin = request == 5;
            // Commit and rollback ignore the descriptor the client sends and act on this
            // connection's only SQLite transaction, where SQL Server matches the descriptor.
            byte[] descriptor = BitConverter.GetBytes(begin ? ++lastTransaction : lastTransaction);
            if (begin)
            {
                tx = db.BeginTransaction();
            }
            else if (request == 7)
            {
                tx?.Commit();
            }
            else
            {
                tx?.Rollback();
            }
            Token(w, 0xE3, b =>
            {
                b.Write((byte)(begin ? 8 : request == 7 ? 9 : 10));
                VarByte(b, begin ? descriptor : None);
                VarByte(b, begin ? None : descriptor);
            });
            Done(w, 0xFD, 0, 0, 0);
            return begin ? tx : null;
        }//Transaction

        // ReadRpc: sp_executesql (proc id 10): the statement, the parameters' declaration, the parameters
        private static string ReadRpc(BinaryReader r, List<SqliteParameter> parameters)
        {
            if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
            {
                throw new NotSupportedException("only sp_executesql is served");
            }
            r.ReadUInt16();
            string sql = null;
            for (int i = 0; r.BaseStream.Position < r.BaseStream.Length; i++)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                object value;
                byte type = r.ReadByte();
                if (type == 0x26)   // INTN
                {
                    r.ReadByte();
                    int length = r.ReadByte();
                    value = length == 0 ? null : length == 8 ? r.ReadInt64() : length == 4 ? r.ReadInt32() : length == 2 ? r.ReadInt16() : r.ReadByte();
                }
                else if ((type == 0xE7 || type == 0xEF) && r.ReadUInt16() != 0xFFFF)   // NVARCHAR, NCHAR
                {
                    r.ReadBytes(5);
                    ushort length = r.ReadUInt16();
                    value = length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                }
                else
                {
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
                }

                if (i == 0)
                {
                    sql = (string)value;
                }
                else if (i > 1)
                {
                    parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
                }
            }
            return sql;
        }//ReadRpc

        // Execute: the result sets and the rows affected, or the error as an ERROR token
        private static void Execute(BinaryWriter w, SqliteConnection db, SqliteTransaction tx,
            Func<string> readSql, List<SqliteParameter> parameters)
        {
            bool rpc = parameters != null;
            int affected = -1;
            int status = 0;
            try
            {
                using (SqliteCommand cmd = new SqliteCommand(DropNPrefix(readSql()), db, tx))
                {
                    cmd.Parameters.AddRange(parameters ?? new List<SqliteParameter>());
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                            {
                                Done(w, (byte)(rpc ? 0xFF : 0xFD), 0x11, 0xC1, ResultSet(w, reader));
                            }
                        } while (reader.NextResult());
                        affected = reader.RecordsAffected;
                    }
                }
            }
            catch (Exception ex)
            {
                Token(w, 0xAA, b =>
                {
                    // Every failure is sent as error number 50000, state 1, class 16, carrying the
                    // SQLite message. SQL Server sends the number and severity of the actual
                    // error.
                    b.Write(50000);
                    b.Write(new byte[] { 1, 16 });
                    b.Write((ushort)ex.Message.Length);
                    b.Write(Encoding.Unicode.GetBytes(ex.Message));
                    BVarChar(b, "SqlServerStub");
                    BVarChar(b, "");
                    b.Write(1);
                });
                status = 2;
            }
            if (rpc && affected >= 0)
            {
                Done(w, 0xFF, 0x11, 0xC3, affected);
            }
            Done(w, (byte)(rpc ? 0xFE : 0xFD), status | (!rpc && affected >= 0 ? 0x10 : 0), 0xC3, Math.Max(affected, 0));
        }//Execute

        // ResultSet: COLMETADATA and the ROWs, as int, bigint, float, datetime (by the declared type) or nvarchar
        private static int ResultSet(BinaryWriter output, SqliteDataReader reader)
        {
            int count = reader.FieldCount;
            char[] kinds = new char[count];
            for (int i = 0; i < count; i++)
            {
                string t = reader.GetDataTypeName(i).ToLowerInvariant();
                // Result types come only from the declared column type. For example, decimal(18,2)
                // contains none of the substrings, so decimal, money, bit and char columns all
                // come back as nvarchar text. SQL Server sends each column in its own type.
                kinds[i] = t.Contains("date") || t.Contains("time") ? 'd' : t.Contains("bigint") ? 'l' : t.Contains("int") ? 'i'
                    : t.Contains("real") || t.Contains("floa") || t.Contains("doub") ? 'f' : 's';
            }
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] values = new object[count];
                reader.GetValues(values);
                rows.Add(values);
            }

            // built apart, so that a value that does not convert leaves no half token behind
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write((byte)0x81);
            w.Write((ushort)count);
            for (int i = 0; i < count; i++)
            {
                w.Write(0);
                w.Write((ushort)1);   // nullable
                w.Write(kinds[i] == 'd' ? new byte[] { 0x6F, 8 } : kinds[i] == 'l' ? new byte[] { 0x26, 8 }
                    : kinds[i] == 'i' ? new byte[] { 0x26, 4 } : kinds[i] == 'f' ? new byte[] { 0x6D, 8 } : new byte[] { 0xE7, 0x40, 0x1F });
                w.Write(kinds[i] == 's' ? Collation : None);
                BVarChar(w, reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < count; i++)
                {
                    object value = row[i];
                    if (kinds[i] == 's')
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        w.Write((ushort)(value == DBNull.Value ? 0xFFFF : text.Length));
                        w.Write(text);
                    }
                    else if (value == DBNull.Value)
                    {
                        w.Write((byte)0);
                    }
                    else if (kinds[i] == 'd')
                    {
                        DateTime date = value is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDateTime(value);
                        w.Write((byte)8);
                        w.Write((date.Date - new DateTime(1900, 1, 1)).Days);
                        w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));   // 1/300 s
                    }
                    else
                    {
                        w.Write((byte)(kinds[i] == 'i' ? 4 : 8));
                        if (kinds[i] == 'i')
                        {
                            w.Write(Convert.ToInt32(value));
                        }
                        else if (kinds[i] == 'l')
                        {
                            w.Write(Convert.ToInt64(value));
                        }
                        else
                        {
                            w.Write(Convert.ToDouble(value));
                        }
                    }
                }
            }
            output.Write(((MemoryStream)w.BaseStream).ToArray());
            return rows.Count;
        }//ResultSet

        // DropNPrefix: the N of N'...' outside a string literal, which SQLite lacks
        private static string DropNPrefix(string sql)
        {
            StringBuilder result = new StringBuilder();
            bool inString = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                inString ^= c == '\'';
                if (inString || c != 'N' && c != 'n' || i + 1 == sql.Length || sql[i + 1] != '\''
                    || i > 0 && (char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_'))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }//DropNPrefix

        private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            BinaryWriter b = new BinaryWriter(new MemoryStream());
            body(b);
            byte[] data = ((MemoryStream)b.BaseStream).ToArray();
            w.Write(token);
            w.Write((ushort)data.Length);
            w.Write(data);
        }

        private static void Done(BinaryWriter w, byte token, int status, int command, long rows)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(rows);
        }

        private static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        private static void VarByte(BinaryWriter w, byte[] data)
        {
            w.Write((byte)data.Length);
            w.Write(data);
        }

        // Send: the answer in TDS packets of at most 4096 bytes
        private static void Send(Stream stream, byte[] data)
        {
            byte id = 1;
            for (int pos = 0; pos == 0 || pos < data.Length; pos += 4088)
            {
                int n = Math.Min(4088, data.Length - pos);
                stream.Write(new byte[] { 4, (byte)(pos + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
                stream.Write(data, pos, n);
            }
        }
    }//TdsServer
}
