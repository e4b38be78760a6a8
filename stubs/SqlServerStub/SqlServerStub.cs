// Stand-in for SQL Server, for the tests and the example: not SQL Server. It listens on
// 127.0.0.1 and speaks just the TDS that this library's calls need from System.Data.SqlClient
// (SQL login without encryption, plain batches, sp_executesql with nvarchar parameters, nvarchar
// results, affected-row counts, errors). Every statement goes, with its parameters bound by name,
// to one in-memory SQLite database; the only rewrite is "select top N ..." into "... limit N".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace Stubs
{
    public class SqlServerStub
    {
        const string ServerName = "SqlServerStub";
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Regex SelectTop = new Regex(@"^\s*select\s+top\s+(\d+)\s+(.*?)[\s;]*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");
        readonly TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono SqlServerStub.exe PORT SCRIPT.sql");
                Environment.Exit(2);
            }
            SqlServerStub server = new SqlServerStub(int.Parse(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Runs the script, then listens on the port (0: a free one, see Port).
        /// </summary>
        public SqlServerStub(int port, string scriptPath)
        {
            db.Open();
            using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(scriptPath), db))
            {
                cmd.ExecuteNonQuery();
            }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.Close();
                }
            }
            lock (db)
            {
                db.Close();
            }
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                byte type;
                byte[] message;
                while (null != (message = ReadMessage(stream, out type)))
                {
                    MemoryStream reply = new MemoryStream();
                    BinaryWriter w = new BinaryWriter(reply);
                    try
                    {
                        Answer(w, type, message);
                    }
                    catch (Exception e)
                    {
                        reply.SetLength(0);
                        Error(w, e.Message);
                        Done(w, type == 0x03 ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                    }
                    Send(stream, reply.ToArray());
                }
            }
            catch (IOException)
            {
                // The client went away or the server was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        void Answer(BinaryWriter w, byte type, byte[] message)
        {
            if (type == 0x12)
            {
                // PRELOGIN: VERSION and ENCRYPTION (0x02: not supported), then the terminator.
                w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 1, 0, 0, 0, 0, 0, 0x02 });
            }
            else if (type == 0x10)
            {
                // LOGIN7 is taken as it comes: ENVCHANGE of the collation, LOGINACK (TDS 7.4), DONE.
                w.Write((byte)0xE3);
                w.Write((ushort)8);
                w.Write((byte)7);
                w.Write((byte)5);
                w.Write(Collation);
                w.Write((byte)0);
                w.Write((byte)0xAD);
                w.Write((ushort)(10 + 2 * ServerName.Length));
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(w, ServerName);
                w.Write(new byte[] { 1, 0, 0, 0 });
                Done(w, 0xFD, 0, 0, 0);
            }
            else if (type == 0x01)
            {
                // SQL batch: ALL_HEADERS (its first 4 bytes are its length), then the text.
                int start = BitConverter.ToInt32(message, 0);
                Execute(w, Encoding.Unicode.GetString(message, start, message.Length - start), new List<SqliteParameter>(), false);
            }
            else if (type == 0x03)
            {
                Execute(w, ReadExecuteSql(message, out List<SqliteParameter> parameters), parameters, true);
            }
            else
            {
                // Packet types other than these four, such as the attention a client sends to
                // cancel a query, get an error reply in this stub; SQL Server acknowledges an
                // attention instead.
                throw new NotSupportedException("packet type " + type + " is not served");
            }
        }

        /// <summary>
        /// Reads an RPC request of sp_executesql: @stmt, @params (not needed) and the named values.
        /// </summary>
        static string ReadExecuteSql(byte[] message, out List<SqliteParameter> parameters)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message));
            r.BaseStream.Position = r.ReadInt32();
            if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10)
            {
                throw new NotSupportedException("only sp_executesql is served");
            }
            r.ReadUInt16(); // option flags
            string statement = null;
            parameters = new List<SqliteParameter>();
            for (int i = 0; r.BaseStream.Position < message.Length; i++)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte()));
                r.ReadByte(); // status flags
                if (r.ReadByte() != 0xE7)
                {
                    throw new NotSupportedException("only nvarchar parameters are served");
                }
                r.ReadBytes(7); // max length and collation
                int length = r.ReadUInt16();
                string value = length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
                if (i == 0)
                {
                    statement = value;
                }
                else if (i > 1)
                {
                    parameters.Add(new SqliteParameter(name, (object)value ?? DBNull.Value));
                }
            }
            return statement;
        }

        void Execute(BinaryWriter w, string sql, List<SqliteParameter> parameters, bool rpc)
        {
            Match top = SelectTop.Match(sql);
            if (top.Success)
            {
                sql = "select " + top.Groups[2].Value + " limit " + top.Groups[1].Value;
            }
            int affected;
            lock (db)
            {
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    cmd.Parameters.AddRange(parameters.ToArray());
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (r.FieldCount > 0)
                            {
                                WriteResult(w, r, rpc);
                            }
                        } while (r.NextResult());
                        affected = r.RecordsAffected;
                    }
                }
            }
            Done(w, rpc ? (byte)0xFE : (byte)0xFD, affected >= 0 ? 0x10 : 0, 0, Math.Max(affected, 0));
        }

        /// <summary>
        /// Sends one result set with every column as nvarchar.
        /// </summary>
        static void WriteResult(BinaryWriter w, SqliteDataReader r, bool rpc)
        {
            w.Write((byte)0x81);
            w.Write((ushort)r.FieldCount);
            for (int i = 0; i < r.FieldCount; i++)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
                BVarChar(w, r.GetName(i));
            }
            long rows = 0;
            for (; r.Read(); rows++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < r.FieldCount; i++)
                {
                    if (r.IsDBNull(i))
                    {
                        w.Write((ushort)0xFFFF);
                        continue;
                    }
                    byte[] value = Encoding.Unicode.GetBytes(Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture));
                    w.Write((ushort)value.Length);
                    w.Write(value);
                }
            }
            Done(w, rpc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, rows);
        }

        static void Error(BinaryWriter w, string text)
        {
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + 2 * text.Length + 2 * ServerName.Length));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
            BVarChar(w, ServerName);
            w.Write((byte)0);
            w.Write(0);
        }

        static void Done(BinaryWriter w, byte token, int status, int curCmd, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)curCmd);
            w.Write(count);
        }

        static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// Joins the packets of one request until the end-of-message bit; null when the client
        /// has gone.
        /// </summary>
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header))
                {
                    return null;
                }
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int done = 0, got; done < buffer.Length; done += got)
            {
                if (0 == (got = stream.Read(buffer, done, buffer.Length - done)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a reply as tabular-result packets of at most 4096 bytes.
        /// </summary>
        static void Send(Stream stream, byte[] data)
        {
            int position = 0;
            do
            {
                int length = Math.Min(4088, data.Length - position);
                bool last = position + length == data.Length;
                byte[] header = { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 };
                stream.Write(header, 0, header.Length);
                stream.Write(data, position, length);
                position += length;
            } while (position < data.Length);
        }
    }
}
