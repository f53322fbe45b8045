// Stand-in for the multiplayer mod's packet: a real byte buffer written and read in order (ints
// little-endian, a string as its UTF-8 byte count then the bytes, byte arrays raw).
using System;
using System.Collections.Generic;
using System.Text;

namespace H3MP.Networking
{
    public class Packet : IDisposable
    {
        List<byte> buffer = new List<byte>();
        int readPos;

        /// <summary>A packet to send, starting with its id.</summary>
        public Packet(int id) { Write(id); }

        internal Packet(byte[] data) { buffer.AddRange(data); }

        internal byte[] ToArray() { return buffer.ToArray(); }

        public void Write(int value) { buffer.AddRange(BitConverter.GetBytes(value)); }
        public void Write(byte[] value) { buffer.AddRange(value); }
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            Write(bytes);
        }

        public int UnreadLength() { return buffer.Count - readPos; }

        public byte[] ReadBytes(int length, bool moveReadPos)
        {
            if (length < 0 || length > UnreadLength()) throw new Exception("Could not read value of type 'byte[]'!");
            byte[] value = buffer.GetRange(readPos, length).ToArray();
            if (moveReadPos) readPos += length;
            return value;
        }
        public int ReadInt(bool moveReadPos)
        {
            if (UnreadLength() < 4) throw new Exception("Could not read value of type 'int'!");
            int value = BitConverter.ToInt32(buffer.ToArray(), readPos);
            if (moveReadPos) readPos += 4;
            return value;
        }
        public string ReadString(bool moveReadPos)
        {
            int start = readPos, length = ReadInt(true);
            string value = Encoding.UTF8.GetString(ReadBytes(length, true));
            if (!moveReadPos) readPos = start;
            return value;
        }

        public void Dispose()
        {
            buffer = new List<byte>();
            readPos = 0;
        }
    }
}
