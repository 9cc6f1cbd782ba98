// Part of the SQL Server stand-in (see Program.cs): the typed values of RPC parameters, and the
// columns and rows of results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    public static class ParameterReader
    {
        /// <summary>
        /// Reads a parameter's TYPE_INFO and value; null stands for NULL.
        /// </summary>
        public static object Read(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x1F: return null;
                case 0x30: return (long)r.ReadByte();
                case 0x32: return r.ReadByte() != 0 ? 1L : 0L;
                case 0x34: return (long)r.ReadInt16();
                case 0x38: return (long)r.ReadInt32();
                case 0x7F: return r.ReadInt64();
                case 0x3B: return (double)r.ReadSingle();
                case 0x3E: return r.ReadDouble();
                case 0x3D: return DateTimeValue(r.ReadBytes(8));
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                {
                    r.ReadByte();
                    byte length = r.ReadByte();
                    if (length == 0) return null;
                    byte[] b = r.ReadBytes(length);
                    if (type == 0x68) return b[0] != 0 ? 1L : 0L;
                    if (type == 0x6D) return length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                    if (type == 0x6F) return DateTimeValue(b);
                    if (type == 0x24) return new Guid(b).ToString();
                    return length == 1 ? b[0] : length == 2 ? BitConverter.ToInt16(b, 0) : length == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
                }
                case 0x6A: case 0x6C:
                {
                    r.ReadByte();
                    r.ReadByte();
                    byte scale = r.ReadByte();
                    byte length = r.ReadByte();
                    if (length == 0) return null;
                    bool positive = r.ReadByte() == 1;
                    byte[] b = new byte[16];
                    r.Read(b, 0, length - 1);
                    // Only the first 12 magnitude bytes count, and the result is a double, so
                    // digits past about 15 are lost. SQL Server keeps the decimal exact.
                    return (double)new decimal(BitConverter.ToInt32(b, 0), BitConverter.ToInt32(b, 4), BitConverter.ToInt32(b, 8), !positive, scale);
                }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                {
                    ushort max = r.ReadUInt16();
                    bool chars = type != 0xA5 && type != 0xAD;
                    if (chars) r.ReadBytes(5);
                    byte[] data;
                    if (max == 0xFFFF)
                    {
                        if (r.ReadUInt64() == ulong.MaxValue) return null;
                        MemoryStream plp = new MemoryStream();
                        for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
                            plp.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
                        data = plp.ToArray();
                    }
                    else
                    {
                        ushort length = r.ReadUInt16();
                        if (length == 0xFFFF) return null;
                        data = r.ReadBytes(length);
                    }
                    // Varchar bytes are decoded as Latin-1 whatever the skipped collation says,
                    // where SQL Server uses that collation's code page.
                    return !chars ? (object)data : type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(28591).GetString(data);
                }
                case 0x23: case 0x63: case 0x22:
                {
                    r.ReadInt32();
                    if (type != 0x22) r.ReadBytes(5);
                    int length = r.ReadInt32();
                    if (length == -1) return null;
                    byte[] data = r.ReadBytes(length);
                    return type == 0x63 ? Encoding.Unicode.GetString(data) : type == 0x23 ? Encoding.GetEncoding(28591).GetString(data) : (object)data;
                }
                default:
                    // Types such as datetime2, date, time and money are refused here, though SQL
                    // Server accepts them.
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            }
        }

        private static string DateTimeValue(byte[] b)
        {
            DateTime d = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0));
            if (b.Length == 8) d = d.AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10 / 3.0);
            return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A result read whole from SQLite, with a SQL Server type for each column: bit, int, bigint
    /// or float when the declared type (or, for an expression, every value) is one, else
    /// nvarchar.
    /// </summary>
    public class ResultWriter
    {
        private enum Kind { Text, Int, Long, Bit, Float }

        private readonly string[] names;
        private readonly Kind[] kinds;
        public readonly List<object[]> Rows = new List<object[]>();

        public ResultWriter(SqliteDataReader reader)
        {
            names = new string[reader.FieldCount];
            kinds = new Kind[reader.FieldCount];
            string[] declared = new string[reader.FieldCount];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = reader.GetName(i);
                declared[i] = (reader.GetDataTypeName(i) ?? "").ToLowerInvariant();
            }
            while (reader.Read())
            {
                object[] row = new object[names.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    try { row[i] = reader.GetValue(i); }
                    catch (FormatException) { row[i] = reader.GetString(i); }
                }
                Rows.Add(row);
            }
            for (int i = 0; i < names.Length; i++)
                kinds[i] = KindOf(declared[i], i);
        }

        private Kind KindOf(string declared, int column)
        {
            Kind kind = declared.Contains("bit") ? Kind.Bit : declared.Contains("bigint") ? Kind.Long : declared.Contains("int") ? Kind.Int
                : declared.Contains("float") || declared.Contains("real") || declared.Contains("double") || declared.Contains("decimal") || declared.Contains("numeric") ? Kind.Float
                : declared.Length > 0 ? Kind.Text : Kind.Int;
            bool any = false;
            foreach (object[] row in Rows)
            {
                object v = row[column];
                if (v == null || v is DBNull) continue;
                any = true;
                bool integral = v is long || v is int || v is short || v is byte || v is bool;
                if (kind == Kind.Int && (!integral || Convert.ToInt64(v) > int.MaxValue || Convert.ToInt64(v) < int.MinValue))
                    kind = integral ? Kind.Long : v is double && declared.Length == 0 ? Kind.Float : Kind.Text;
                else if ((kind == Kind.Long || kind == Kind.Bit) && !integral) kind = Kind.Text;
                else if (kind == Kind.Float && !(integral || v is double || v is float || v is decimal)) kind = Kind.Text;
            }
            return declared.Length == 0 && !any ? Kind.Text : kind;
        }

        /// <summary>
        /// Writes COLMETADATA, in browse mode TABNAME and COLINFO naming the table, then the rows
        /// unless only the format is asked for.
        /// </summary>
        public void Write(TokenWriter w, bool formatOnly, string browseTable)
        {
            w.Out.Write((byte)0x81);
            w.Out.Write((ushort)names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                w.Out.Write(0);
                // Every column is flagged nullable, NOT NULL ones included, where SQL Server
                // reports each column's real nullability.
                w.Out.Write((ushort)0x0009);
                switch (kinds[i])
                {
                    case Kind.Bit: w.Out.Write((byte)0x68); w.Out.Write((byte)1); break;
                    case Kind.Int: w.Out.Write((byte)0x26); w.Out.Write((byte)4); break;
                    case Kind.Long: w.Out.Write((byte)0x26); w.Out.Write((byte)8); break;
                    // Decimal and numeric columns come back as float, not as the exact decimal
                    // type SQL Server would send.
                    case Kind.Float: w.Out.Write((byte)0x6D); w.Out.Write((byte)8); break;
                    // Any other column, dates and binary data included, is sent as nvarchar(4000),
                    // where SQL Server sends the column's real type.
                    default: w.Out.Write((byte)0xE7); w.Out.Write((ushort)8000); w.Out.Write(Tds.Collation); break;
                }
                w.BVarChar(names[i]);
            }
            if (browseTable != null)
            {
                w.Out.Write((byte)0xA4);
                w.Out.Write((ushort)(3 + 2 * browseTable.Length));
                w.Out.Write((byte)1);
                w.UsVarChar(browseTable);
                w.Out.Write((byte)0xA5);
                w.Out.Write((ushort)(3 * names.Length));
                // No column is flagged as a key or an expression, where SQL Server's browse-mode
                // COLINFO marks the key columns.
                for (int i = 0; i < names.Length; i++)
                    w.Out.Write(new byte[] { (byte)(i + 1), 1, 0 });
            }
            if (formatOnly) return;
            foreach (object[] row in Rows)
            {
                w.Out.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    object v = row[i] is DBNull ? null : row[i];
                    switch (kinds[i])
                    {
                        case Kind.Bit: WriteBytes(w, v == null ? null : new[] { (byte)(Convert.ToInt64(v) != 0 ? 1 : 0) }); break;
                        case Kind.Int: WriteBytes(w, v == null ? null : BitConverter.GetBytes(Convert.ToInt32(v))); break;
                        case Kind.Long: WriteBytes(w, v == null ? null : BitConverter.GetBytes(Convert.ToInt64(v))); break;
                        case Kind.Float: WriteBytes(w, v == null ? null : BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture))); break;
                        default:
                            if (v == null) { w.Out.Write((ushort)0xFFFF); break; }
                            // Binary values are sent as UTF-8 text, and text longer than 4000
                            // characters is cut off, where SQL Server returns both whole.
                            string s = v is byte[] ? Encoding.UTF8.GetString((byte[])v) : Convert.ToString(v, CultureInfo.InvariantCulture);
                            byte[] b = Encoding.Unicode.GetBytes(s.Length > 4000 ? s.Substring(0, 4000) : s);
                            w.Out.Write((ushort)b.Length);
                            w.Out.Write(b);
                            break;
                    }
                }
            }
        }

        private static void WriteBytes(TokenWriter w, byte[] b)
        {
            w.Out.Write((byte)(b == null ? 0 : b.Length));
            if (b != null) w.Out.Write(b);
        }
    }
}
