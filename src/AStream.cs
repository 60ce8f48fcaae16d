/*
 * Wraps an IAMemory byte store as a positioned stream and adds typed integer and float access on
 * top of it. Read and Write move the position. Get variants read and then put the position back.
 * Set variants write and then put the position back. Integers go through BitConverter, so their
 * byte order is the platform's. The 24-, 40-, 48- and 56-bit forms are cut from or padded to the
 * 32- or 64-bit BitConverter layout. Every operation reads or changes Memory's single position, so
 * the order of calls decides which bytes each one touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public partial class TORRORIO
{
    public sealed partial class AStream : IDisposable
    {
        string _name;
        string _type;
        public string name { get { return _name; } set { _name = value; } }
        public string type { get { return _type; } set { _type = value; } }

        /// <summary>
        /// The AStream keeps no offset of its own: Position, Length and all data access pass
        /// straight through to this object, so two AStreams built over the same IAMemory share one
        /// position and one buffer.
        /// </summary>
        public IAMemory Memory;

        public long Position { get { return Memory.Position; } set { Memory.Position = value; } }
        public long Length { get { return Memory.Length; } }

        public AStream() { Memory = new AMemory(); }
        public AStream(byte[] ba) { Memory = new AMemory(ba); }
        public AStream(byte[] ba, string n, string t) { Memory = new AMemory(ba); name = n; type = t; }
        public AStream(byte[] ba, long pos) { Memory = new AMemory(ba, pos); }
        public AStream(List<byte> LstByte) { Memory = new AMemory(LstByte); }
        public AStream(IAMemory Am) { Memory = Am; }

        public void Clear() { Memory.Clear(); }

        /// <summary>
        /// Returns the position after the write, which is the offset just past the byte that was
        /// written.
        /// </summary>
        public long WriteByte(byte b) { Memory.WriteByte(b); return Position; }//Update Length
        public long Write(byte[] ba) { Memory.Write(ba); return Position; }//Update Length
        public long Write(long len) { Memory.Write(len); return Position; }

        public byte ReadByte() { return Memory.ReadByte(); }
        public byte[] Read(long length) { return Memory.Read(length); }

        public void Insert(byte[] ba) { Memory.Insert(ba); }//Update Length
        public void Insert(long len) { Memory.Insert(len); }
        public void Delete(long count) { Memory.Delete(count); }//Update Length
        public void Skip(long length) { Memory.Skip(length); }

        public byte[] ToArray() { return Memory.ToArray(); }

        /// <summary>
        /// Writes at the current position and then restores it, so the caller's position is the
        /// same afterwards and the next read starts on the first byte just written.
        /// </summary>
        public void Set(byte[] ba)//not update Length
        {
            var l = this.Position;
            Write(ba);
            Position = l;
        }


        /// <summary>
        /// Saves the caller's position, writes the bytes at pos, then restores the saved position;
        /// pos does not have to be near the current position.
        /// </summary>
        public void Set(byte[] ba, long pos)//not update Length
        {
            var l = this.Position;
            Position = pos;
            Write(ba);
            Position = l;
        }
        #region Bytes and numbers
        /// <summary>
        /// Peeks one byte: it reads it and steps back one, which relies on ReadByte advancing the
        /// position by exactly one.
        /// </summary>
        public byte GetByte()
        {
            byte r = ReadByte();
            Position--;
            return r;
        }
        /// <summary>
        /// Reads the byte at an absolute offset and restores the previous position, so sequential
        /// reading elsewhere is not disturbed.
        /// </summary>
        public byte GetByte(long pos)
        {
            var l = this.Position;
            Position = pos;
            var r = ReadByte();
            Position = l;
            return r;
        }
        /// <summary>
        /// Overwrites the byte at the current position and steps back, leaving the position where
        /// it was before the call.
        /// </summary>
        public void SetByte(byte b)
        {
            WriteByte(b);//not update Length
            Position--;
        }
        public void SetByte(byte b, long pos)
        {
            var l = this.Position;
            Position = pos;
            WriteByte(b);//not update Length
            Position = l;
        }

        /// <summary>
        /// BitConverter decides the byte order, so on a little-endian platform the bytes 0x34 0x12
        /// read as 0x1234.
        /// </summary>
        public ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(this.Read(2), 0);
        }
        /// <summary>
        /// Same read as ReadUInt16, but the position is saved first and put back afterwards, so two
        /// calls in a row return the same value.
        /// </summary>
        public ushort GetUInt16()
        {
            var l = Position;
            var ui = BitConverter.ToUInt16(this.Read(2), 0);
            Position = l;
            return ui;
        }
        public ushort GetUInt16(long pos)
        {
            var l = Position;
            Position = pos;
            var ui = BitConverter.ToUInt16(this.Read(2), 0);
            Position = l;
            return ui;
        }
        public void WriteUInt16(ushort u)
        {
            this.Write(BitConverter.GetBytes(u));
        }
        public void SetUInt16(ushort u)
        {
            this.Set(BitConverter.GetBytes(u));
        }
        public void SetUInt16(ushort i, long pos)
        {
            this.Set(BitConverter.GetBytes(i), pos);
        }

        /// <summary>
        /// Pads the three bytes with a zero as the fourth byte before conversion; on a
        /// little-endian platform the bytes 01 02 03 become 0x030201, and the position advances by
        /// 3.
        /// </summary>
        public UInt32 ReadUInt24()
        {
            var ba = this.Read(3);
            return BitConverter.ToUInt32(new byte[] { ba[0], ba[1], ba[2], 0 }, 0);
        }
        public UInt32 GetUInt24()
        {
            var p = Position;
            var ba = Read(3);
            var ui = BitConverter.ToUInt32(new byte[] { ba[0], ba[1], ba[2], 0 }, 0);
            Position = p;
            return ui;
        }
        public UInt32 GetUInt24(long pos)
        {
            var p = Position;
            Position = pos;
            var ba = Read(3);
            var ui = BitConverter.ToUInt32(new byte[] { ba[0], ba[1], ba[2], 0 }, 0);
            Position = p;
            return ui;
        }
        /// <summary>
        /// Keeps only the first three bytes of the 32-bit layout. On a little-endian platform
        /// 0x01020304 is written as 04 03 02, the top byte is dropped, and ReadUInt24 later returns
        /// 0x020304.
        /// </summary>
        public void WriteUInt24(UInt32 u)
        {
            var ba = BitConverter.GetBytes(u);
            this.Write(new byte[] { ba[0], ba[1], ba[2] });
        }
        /// <summary>
        /// Same truncation as WriteUInt24, but it goes through Set, so the position is unchanged
        /// afterwards.
        /// </summary>
        public void SetUInt24(UInt32 u)
        {
            var ba = BitConverter.GetBytes(u);
            this.Set(new byte[] { ba[0], ba[1], ba[2] });
        }
        public void SetUInt24(UInt32 u, long pos)
        {
            var ba = BitConverter.GetBytes(u);
            this.Set(new byte[] { ba[0], ba[1], ba[2] }, pos);
        }

        public UInt32 ReadUInt32()
        {
            return BitConverter.ToUInt32(this.Read(4), 0);
        }
        public UInt32 GetUInt32()
        {
            var p = Position;
            var ui = BitConverter.ToUInt32(this.Read(4), 0);
            Position = p;
            return ui;
        }
        public UInt32 GetUInt32(long pos)
        {
            var p = Position;
            Position = pos;
            var ui = BitConverter.ToUInt32(this.Read(4), 0);
            Position = p;
            return ui;
        }
        public void WriteUInt32(UInt32 u)
        {
            this.Write(BitConverter.GetBytes(u));
        }
        public void SetUInt32(UInt32 u)
        {
            this.Set(BitConverter.GetBytes(u));
        }
        public void SetUInt32(UInt32 u, long pos)
        {
            this.Set(BitConverter.GetBytes(u), pos);
        }

        public UInt64 ReadUInt64()
        {
            return BitConverter.ToUInt64(this.Read(8), 0);
        }
        public UInt64 GetUInt64()
        {
            var p = Position;
            var ui = BitConverter.ToUInt64(this.Read(8), 0);
            Position = p;
            return ui;
        }
        public UInt64 GetUInt64(long pos)
        {
            var p = Position;
            Position = pos;
            var ui = BitConverter.ToUInt64(this.Read(8), 0);
            Position = p;
            return ui;
        }
        public void WriteUInt64(UInt64 u)
        {
            this.Write(BitConverter.GetBytes(u));
        }
        public void SetUInt64(UInt64 u)
        {
            this.Set(BitConverter.GetBytes(u));
        }
        public void SetUInt64(UInt64 u, long pos)
        {
            this.Set(BitConverter.GetBytes(u), pos);
        }
        /// <summary>
        /// Reads five bytes and fills the top three bytes of the 64-bit value with zeros, so the
        /// result is always below 2^40; the position advances by 5.
        /// </summary>
        public UInt64 ReadUInt40()
        {
            var ba = this.Read(5);
            return BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], 0, 0, 0 }, 0);
        }
        public UInt64 GetUInt40()
        {
            var p = Position;
            var ba = this.Read(5);
            var ui = BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], 0, 0, 0 }, 0);
            Position = p;
            return ui;
        }
        public UInt64 GetUInt40(long pos)
        {
            var p = Position;
            Position = pos;
            var ba = this.Read(5);
            var ui = BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], 0, 0, 0 }, 0);
            Position = p;
            return ui;
        }
        /// <summary>
        /// Writes only the first five bytes of the 64-bit layout, so on a little-endian platform
        /// any value at or above 2^40 loses its high bits.
        /// </summary>
        public void WriteUInt40(UInt64 u)
        {
            var ba = BitConverter.GetBytes(u);
            this.Write(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4] });
        }
        public void SetUInt40(UInt64 u)
        {
            var ba = BitConverter.GetBytes(u);
            this.Set(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4] });
        }
        public void SetUInt40(UInt64 u, long pos)
        {
            var ba = BitConverter.GetBytes(u);
            this.Set(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4] }, pos);
        }
        /// <summary>
        /// Six-byte form of the same pattern: two zero bytes pad the value, so the result is below
        /// 2^48.
        /// </summary>
        public UInt64 ReadUInt48()
        {
            var ba = this.Read(6);
            return BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], 0, 0 }, 0);
        }
        public UInt64 GetUInt48()
        {
            var p = Position;
            var ba = this.Read(6);
            var ui = BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], 0, 0 }, 0);
            Position = p;
            return ui;
        }
        public UInt64 GetUInt48(long pos)
        {
            var p = Position;
            Position = pos;
            var ba = this.Read(6);
            var ui = BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], 0, 0 }, 0);
            Position = p;
            return ui;
        }
        public void WriteUInt48(UInt64 u)
        {
            var ba = BitConverter.GetBytes(u);
            this.Write(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5] });
        }
        public void SetUInt48(UInt64 u)
        {
            var ba = BitConverter.GetBytes(u);
            this.Set(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5] });
        }
        public void SetUInt48(UInt64 u, long pos)
        {
            var ba = BitConverter.GetBytes(u);
            this.Set(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5] }, pos);
        }
        /// <summary>
        /// Seven-byte form: one zero pad byte, so the result is below 2^56.
        /// </summary>
        public UInt64 ReadUInt56()
        {
            var ba = this.Read(7);
            return BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], ba[6], 0 }, 0);
        }
        public UInt64 GetUInt56()
        {
            var p = Position;
            var ba = this.Read(7);
            var ui = BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], ba[6], 0 }, 0);
            Position = p;
            return ui;
        }
        public UInt64 GetUInt56(long pos)
        {
            var p = Position;
            Position = pos;
            var ba = this.Read(7);
            var ui = BitConverter.ToUInt64(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], ba[6], 0 }, 0);
            Position = p;
            return ui;
        }
        public void WriteUInt56(UInt64 u)
        {
            var ba = BitConverter.GetBytes(u);
            this.Write(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], ba[6] });
        }
        public void SetUInt56(UInt64 u)
        {
            var ba = BitConverter.GetBytes(u);
            this.Set(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], ba[6] });
        }
        public void SetUInt56(UInt64 u, long pos)
        {
            var ba = BitConverter.GetBytes(u);
            this.Set(new byte[] { ba[0], ba[1], ba[2], ba[3], ba[4], ba[5], ba[6] }, pos);
        }
        /// <summary>
        /// Reads four bytes as an IEEE single with the platform's byte order and advances the
        /// position by 4.
        /// </summary>
        public float ReadSingle()//4byte
        {
            return BitConverter.ToSingle(this.Read(4), 0);
        }

        #endregion
    }
}
