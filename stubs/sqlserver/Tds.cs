// Part of the SQL Server stand-in (see Program.cs): the TDS packets and tokens it reads and
// writes, in the forms SqlClient uses with TDS 7.4.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub
{
    public static class Tds
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3;
        /// <summary>
        /// The size is fixed and the packet size a client asks for at login is ignored, where SQL
        /// Server agrees to the requested size within its limits.
        /// </summary>
        public const int PacketSize = 4096;
        // Latin1_General_CI_AS.
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        /// <summary>
        /// Reads one whole message, of one or more packets; null when the client has gone. Status
        /// bits 0x08 and 0x10 ask for the session to be reset first.
        /// </summary>
        public static byte[] ReadMessage(NetworkStream stream, out byte type, out bool reset)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            reset = false;
            while (true)
            {
                if (!ReadExactly(stream, header, 8)) return null;
                type = header[0];
                reset |= (header[1] & 0x18) != 0;
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadExactly(stream, body, body.Length)) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private static bool ReadExactly(NetworkStream stream, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0) return false;
                done += n;
            }
            return true;
        }

        /// <summary>
        /// Sends a reply in packets of at most PacketSize bytes, the last marked end of message.
        /// </summary>
        public static void WriteMessage(NetworkStream stream, byte[] data)
        {
            int offset = 0, id = 1;
            do
            {
                int chunk = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = Reply;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                // Bytes 4 and 5, which carry the session id in SQL Server's replies, stay zero
                // here.
                packet[6] = (byte)id++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < data.Length);
        }
    }

    /// <summary>
    /// Builds the token stream of a reply.
    /// </summary>
    public class TokenWriter
    {
        public readonly BinaryWriter Out = new BinaryWriter(new MemoryStream(), Encoding.Unicode);

        public byte[] ToArray()
        {
            return ((MemoryStream)Out.BaseStream).ToArray();
        }

        public void BVarChar(string s)
        {
            Out.Write((byte)s.Length);
            Out.Write(Encoding.Unicode.GetBytes(s));
        }

        public void UsVarChar(string s)
        {
            Out.Write((ushort)s.Length);
            Out.Write(Encoding.Unicode.GetBytes(s));
        }

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Out.Write(token);
            Out.Write(status);
            Out.Write(command);
            Out.Write(count);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            Out.Write((byte)0xE3);
            Out.Write((ushort)(3 + newValue.Length + oldValue.Length));
            Out.Write(type);
            Out.Write((byte)newValue.Length);
            Out.Write(newValue);
            Out.Write((byte)oldValue.Length);
            Out.Write(oldValue);
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Out.Write((byte)0xE3);
            Out.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            Out.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void Error(int number, string message)
        {
            TokenWriter body = new TokenWriter();
            body.Out.Write(number);
            body.Out.Write((byte)1);
            body.Out.Write((byte)16);
            body.UsVarChar(message);
            body.BVarChar("SQLSTUB");
            body.BVarChar("");
            body.Out.Write(1);
            byte[] bytes = body.ToArray();
            Out.Write((byte)0xAA);
            Out.Write((ushort)bytes.Length);
            Out.Write(bytes);
        }
    }
}
