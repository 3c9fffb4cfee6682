// Stands in for SQL Server: writes the tokens of a TDS 7.4 answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    class TdsWriter : BinaryWriter
    {
        // Latin1_General_CI_AS
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Dictionary<string, byte> FixedTypes = new Dictionary<string, byte> { { "bigint", 0x26 }, { "bit", 0x68 }, { "datetime", 0x6F } };
        public static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        public TdsWriter() : base(new MemoryStream(), Encoding.Unicode)
        {
        }

        public byte[] ToArray()
        {
            return ((MemoryStream)BaseStream).ToArray();
        }

        public void BVarChar(string text)
        {
            Write((byte)text.Length);
            Write(Encoding.Unicode.GetBytes(text));
        }

        // A token whose body starts with its length
        public void Token(byte token, Action<TdsWriter> body)
        {
            TdsWriter content = new TdsWriter();
            body(content);
            byte[] bytes = content.ToArray();
            Write(token);
            Write((ushort)bytes.Length);
            Write(bytes);
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Write(token);
            Write(status);
            Write(command);
            Write(count);
        }

        public void Error(string message)
        {
            Token(0xAA, token =>
            {
                token.Write(50000);
                token.Write((byte)1);
                token.Write((byte)16);
                token.Write((ushort)message.Length);
                token.Write(Encoding.Unicode.GetBytes(message));
                token.BVarChar("SqlServerStandIn");
                token.BVarChar("");
                token.Write(1);
            });
        }

        public void TypeInfo(string type)
        {
            if (FixedTypes.ContainsKey(type))
            {
                Write(FixedTypes[type]);
                Write((byte)(type == "bit" ? 1 : 8));
            }
            else
            {
                // Every text column and parameter is announced as nvarchar with a maximum of 8000
                // bytes and the one fixed collation, whatever length it really has, whereas SQL
                // Server reports the declared length.
                Write((byte)0xE7);
                Write((ushort)8000);
                Write(Collation);
            }
        }

        public void Value(string type, object value)
        {
            if (value == null || value is DBNull)
            {
                if (type == "nvarchar")
                    Write((ushort)0xFFFF);
                else
                    Write((byte)0);
                return;
            }
            if (type == "bigint")
            {
                Write((byte)8);
                Write(Convert.ToInt64(value));
            }
            else if (type == "bit")
            {
                Write((byte)1);
                Write(Convert.ToBoolean(value));
            }
            else if (type == "datetime")
            {
                DateTime time = value is DateTime ? (DateTime)value : DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                Write((byte)8);
                Write((time.Date - SqlEpoch).Days);
                Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
            }
            else
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                Write((ushort)text.Length);
                Write(text);
            }
        }

        public void ColumnMetadata(string[] names, string[] types)
        {
            Write((byte)0x81);
            Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                Write(0u);
                // Every column is flagged nullable, whereas SQL Server reports each column's own
                // nullability.
                Write((ushort)0x0001);
                TypeInfo(types[i]);
                BVarChar(names[i]);
            }
        }

        public void ReturnValue(ushort ordinal, string name, string type, object value)
        {
            Write((byte)0xAC);
            Write(ordinal);
            BVarChar(name);
            Write((byte)0x01);
            Write(0u);
            Write((ushort)0x0001);
            TypeInfo(type);
            Value(type, value);
        }
    }
}
