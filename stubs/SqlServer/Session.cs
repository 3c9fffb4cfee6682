// Stands in for SQL Server: one client connection, its TDS requests and their answers from SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    class Session
    {
        #region "Variables"
        const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        readonly TcpClient _client;
        readonly NetworkStream _stream;
        readonly SqliteConnection _db;
        readonly string _schemaFolder;
        long _transaction;

        class Parameter
        {
            public string Name;
            public bool Output;
            public string Type;
            public object Value;
        }
        #endregion

        public Session(TcpClient client, string connectionString, string schemaFolder)
        {
            _client = client;
            _stream = client.GetStream();
            _db = new SqliteConnection(connectionString);
            _schemaFolder = schemaFolder;
        }

        public void Run()
        {
            using (_client)
            using (_db)
            {
                _db.Open();
                try
                {
                    while (true)
                    {
                        byte type;
                        BinaryReader request = new BinaryReader(new MemoryStream(ReadMessage(out type)), Encoding.Unicode);
                        TdsWriter response = new TdsWriter();
                        try
                        {
                            // Only prelogin, login, RPC and transaction-manager messages get an
                            // answer with content; a SQL batch or any other message is not run and
                            // gets an empty reply, unlike SQL Server.
                            if (type == 0x12)
                                Prelogin(response);
                            else if (type == 0x10)
                                Login(response);
                            else if (type == 0x03)
                                Rpc(request, response);
                            else if (type == 0x0E)
                                TransactionManager(request, response);
                        }
                        catch (Exception e)
                        {
                            // A failed statement: the caller gets a SqlException
                            response.Error(e.Message);
                            response.Done(DoneProc, DoneError, 0, 0);
                        }
                        Send(response.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        #region "Packets"
        byte[] ReadMessage(out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                _stream.ReadExactly(header);
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                _stream.ReadExactly(payload);
                message.Write(payload);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        void Send(byte[] message)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int length = Math.Min(4088, message.Length - offset);
                byte status = (byte)(offset + length == message.Length ? 0x01 : 0x00);
                _stream.Write(new byte[] { 0x04, status, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                _stream.Write(message, offset, length);
                offset += length;
            } while (offset < message.Length);
        }

        static void SkipAllHeaders(BinaryReader request)
        {
            request.BaseStream.Position = request.ReadUInt32();
        }
        #endregion

        #region "Login"
        static void Prelogin(TdsWriter response)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off)
            byte[][] options = { new byte[] { 10, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                response.Write(new byte[] { (byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            response.Write((byte)0xFF);
            foreach (byte[] option in options)
                response.Write(option);
        }

        /// <summary>
        /// The login record is never read: every client is accepted whatever its credentials, and
        /// aspnetdb is always reported as the database, whereas SQL Server checks the login and
        /// opens the database the client requested.
        /// </summary>
        static void Login(TdsWriter response)
        {
            response.Token(0xE3, token => { token.Write((byte)1); token.BVarChar("aspnetdb"); token.BVarChar("master"); });
            response.Token(0xE3, token => { token.Write((byte)7); token.Write((byte)5); token.Write(TdsWriter.Collation); token.Write((byte)0); });
            response.Token(0xAD, token =>
            {
                token.Write((byte)1);
                token.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                token.BVarChar("Microsoft SQL Server");
                token.Write(new byte[] { 10, 0, 0, 0 });
            });
            response.Done(Done, 0, 0, 0);
        }
        #endregion

        #region "Requests"
        void Rpc(BinaryReader request, TdsWriter response)
        {
            SkipAllHeaders(request);
            ushort nameLength = request.ReadUInt16();
            string procedure = nameLength == 0xFFFF ? "#" + request.ReadUInt16() : new string(request.ReadChars(nameLength));
            request.ReadUInt16();
            List<Parameter> parameters = new List<Parameter>();
            while (request.BaseStream.Position < request.BaseStream.Length)
                parameters.Add(ReadParameter(request));
            // Of the numbered system procedures only 10, sp_executesql, is handled; any other
            // number or name is read as a .sql file under StoredProcedures and run on SQLite, so
            // its text must be SQLite SQL, not T-SQL.
            if (procedure == "#10" || procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                // @stmt, @params, then the statement's own parameters
                Execute((string)parameters[0].Value, parameters.Skip(2).ToList(), response);
            }
            else
            {
                Execute(File.ReadAllText(Path.Combine(_schemaFolder, "StoredProcedures", procedure + ".sql")), parameters, response);
            }
        }

        void TransactionManager(BinaryReader request, TdsWriter response)
        {
            SkipAllHeaders(request);
            ushort requestType = request.ReadUInt16();
            // TM_BEGIN_XACT 5, TM_COMMIT_XACT 7, TM_ROLLBACK_XACT 8: ENVCHANGE begin 8, commit 9, rollback 10
            if (requestType == 5 || requestType == 7 || requestType == 8)
            {
                new SqliteCommand(requestType == 5 ? "BEGIN IMMEDIATE" : requestType == 7 ? "COMMIT" : "ROLLBACK", _db).ExecuteNonQuery();
                if (requestType == 5)
                    _transaction++;
                response.Token(0xE3, token =>
                {
                    token.Write((byte)(requestType == 5 ? 8 : requestType + 2));
                    if (requestType != 5)
                        token.Write((byte)0);
                    token.Write((byte)8);
                    token.Write(_transaction);
                    if (requestType == 5)
                        token.Write((byte)0);
                });
            }
            response.Done(Done, 0, 0, 0);
        }

        static Parameter ReadParameter(BinaryReader request)
        {
            Parameter parameter = new Parameter();
            parameter.Name = new string(request.ReadChars(request.ReadByte()));
            parameter.Output = (request.ReadByte() & 0x01) != 0;
            byte type = request.ReadByte();
            // Only nvarchar, bit and datetime keep their own types; a value with precision and
            // scale becomes a double, and any other type byte is read as a little-endian signed
            // integer, whereas SQL Server accepts many more types.
            if (type == 0xE7)
            {
                request.ReadBytes(7);
                ushort length = request.ReadUInt16();
                parameter.Type = "nvarchar";
                parameter.Value = length == 0xFFFF ? null : Encoding.Unicode.GetString(request.ReadBytes(length));
                return parameter;
            }
            byte scale = 0;
            request.ReadByte();
            if (type == 0x6A || type == 0x6C)
            {
                request.ReadByte();
                scale = request.ReadByte();
            }
            byte[] value = request.ReadBytes(request.ReadByte());
            parameter.Type = type == 0x68 ? "bit" : type == 0x6F ? "datetime" : "bigint";
            if (value.Length == 0)
                return parameter;
            if (type == 0x68)
                parameter.Value = value[0] != 0;
            else if (type == 0x6F)
                parameter.Value = TdsWriter.SqlEpoch.AddDays(BitConverter.ToInt32(value, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(value, 4) / 0.3));
            else if (type == 0x6A || type == 0x6C)
            {
                int[] bits = new int[4];
                Buffer.BlockCopy(value, 1, bits, 0, Math.Min(value.Length - 1, 12));
                parameter.Value = (double)new decimal(bits[0], bits[1], bits[2], value[0] == 0, scale);
            }
            else
            {
                long integer = 0;
                for (int i = value.Length - 1; i >= 0; i--)
                    integer = integer << 8 | value[i];
                int shift = 64 - 8 * value.Length;
                parameter.Value = integer << shift >> shift;
            }
            return parameter;
        }
        #endregion

        #region "Execute"
        void Execute(string sql, List<Parameter> parameters, TdsWriter response)
        {
            object[] lastRow = null;
            string[] lastColumns = new string[0];
            using (SqliteCommand command = new SqliteCommand(sql, _db))
            {
                foreach (Parameter parameter in parameters)
                    command.Parameters.AddWithValue(parameter.Name, parameter.Value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss.FFF") : parameter.Value ?? DBNull.Value);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0)
                            continue;
                        List<object[]> rows = new List<object[]>();
                        string[] types = null;
                        while (true)
                        {
                            bool read = reader.Read();
                            types = types ?? Enumerable.Range(0, reader.FieldCount).Select(i => SqlType(reader.GetDataTypeName(i))).ToArray();
                            if (!read)
                                break;
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        lastColumns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        lastRow = rows.LastOrDefault() ?? lastRow;
                        response.ColumnMetadata(lastColumns, types);
                        foreach (object[] row in rows)
                        {
                            response.Write((byte)0xD1);
                            for (int i = 0; i < row.Length; i++)
                                response.Value(types[i], row[i]);
                        }
                        response.Done(DoneInProc, DoneMore | DoneCount, 0xC1, rows.Count);
                    } while (reader.NextResult());
                    if (reader.RecordsAffected >= 0)
                        response.Done(DoneInProc, DoneMore | DoneCount, 0xC5, reader.RecordsAffected);
                }
            }
            // The return status is always 0 here.
            response.Write((byte)0x79);
            response.Write(0);
            ushort ordinal = 0;
            // Output parameters are not set by the SQL as they are in SQL Server: each takes the
            // value of the same-named column, without @ and ignoring case, from the last row
            // returned, or null.
            foreach (Parameter parameter in parameters.Where(p => p.Output))
            {
                int column = Array.FindIndex(lastColumns, name => name.Equals(parameter.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                response.ReturnValue(ordinal++, parameter.Name, parameter.Type, column < 0 || lastRow == null ? null : lastRow[column]);
            }
            response.Done(DoneProc, 0, 0, 0);
        }

        // The TDS type of a column, from its declared type (or, without one, from its value's type).
        static string SqlType(string declared)
        {
            declared = declared.ToLowerInvariant();
            if (declared.Contains("int"))
                return "bigint";
            if (declared.StartsWith("bit"))
                return "bit";
            if (declared.StartsWith("datetime"))
                return "datetime";
            return "nvarchar";
        }
        #endregion
    }
}
