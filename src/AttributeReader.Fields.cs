using System;
using System.Collections.Generic;
using System.Text;

public partial class TORRORIO {
    public sealed partial class AttributeReader : IDisposable {
        /// <summary>
        /// The field area of a C record in modes C11, C12 and C15: a flag byte, then text (length
        /// width in bits 0-1), Kind, Theme, Key2 and Label2 (a 1-byte length each, present by bits
        /// 2-5), then Data (length width in bits 6-7). Width code 3 is 3 bytes in C11, 4 in C12/C15.
        /// </summary>
        private long ReadFieldLen(int code) {
            if (code == 1) return Stream.ReadByte();
            if (code == 2) return Stream.ReadUInt16();
            if (code == 3) return (mode & 0xF00) == modeC11 ? Stream.ReadUInt24() : Stream.ReadUInt32();
            return -1;
        }
        // Reads the flag byte at Position and moves past the fields before field n (0 text, 1 Kind,
        // 2 Theme, 3 Key2, 4 Label2, 5 Data); returns that field's length, Position on its bytes,
        // or -1 when it is absent.
        private long SeekField(int n) {
            byte tag = Stream.ReadByte();
            for (int i = 0; ; i++) {
                long len = ReadFieldLen(FieldCode(tag, i));
                if (i == n) return len;
                if (len > 0) Stream.Skip(len);
            }
        }
        // The length width code of field i in the flag byte: bits 0-1, one bit each from bit 2, bits 6-7.
        private static int FieldCode(byte tag, int i) {
            return i == 0 ? tag & 3 : i == 5 ? tag >> 6 : (tag >> (i + 1)) & 1;
        }
        private string ReadText(long len) {
            return len < 0 ? null : Encoding.UTF8.GetString(Stream.Read(len));
        }
        private string ReadFieldText(int n) {
            return ReadText(SeekField(n));
        }
        // Moves from the C record at pos onto its flag byte, as Read_t(pos) does; false when the
        // record is not C or its mode has no fields.
        private bool SeekFlag(long pos) {
            Stream.Position = pos;
            if ((Stream.ReadByte() & 3) != 2) return false;
            if ((mode & 0xF00) == modeC1) throw new Exception("Error CKB.SeekFlag(pos) modeC1");
            if ((mode & 0xF00) == modeC11) Stream.Position += 3;
            else if ((mode & 0xF00) == modeC15) Stream.Position += 4;
            else if ((mode & 0xF00) != modeC12) {
                if ((mode & 0xF00) == modeC13) return false;
                throw new Exception("Error CKB.SeekFlag(pos) C mode=" + Convert.ToString(mode, 16));
            }
            return true;
        }

        // The fields read from the flag byte at the current Position.
        public string Read_text() { return ReadFieldText(0); }
        public string Read_t() { return ReadFieldText(1); }
        public string Read_n() { return ReadFieldText(2); }
        public long Read_lenb() { return SeekField(5); }
        public long Read_posb() { return SeekField(5) < 0 ? -1 : Stream.Position; }

        public string Read_k(long pos) { return SeekFlag(pos) ? ReadFieldText(3) : null; }
        public string Read_l(long pos) { return SeekFlag(pos) ? ReadFieldText(4) : null; }
        /// <summary>The Data bytes of the C record at pos, null when it has none.</summary>
        public byte[] Read_b(long pos) {
            if (!SeekFlag(pos)) return null;
            long len = SeekField(5);
            return len < 0 ? null : Stream.Read(len);
        }
        /// <summary>The first Data byte only: byte[0] for empty Data, null for none.</summary>
        public byte[] Read_shortb(long pos) {
            if (!SeekFlag(pos)) return null;
            long len = SeekField(5);
            return len < 0 ? null : Stream.Read(Math.Min(len, 1));
        }

        /// <summary>
        /// In mode 0 the value form sits in bits 5-7 of the type byte, read already: 000 empty, 001
        /// one byte, 010 to 110 a 1 to 5 byte length then the bytes, 111 null (-1).
        /// </summary>
        private long Read_lenbMode0(byte tag) {
            int form = tag >> 5;
            if (form == 0) return 0;
            if (form == 1) return 1;
            if (form == 2) return Stream.ReadByte();
            if (form == 3) return Stream.ReadUInt16();
            if (form == 4) return Stream.ReadUInt24();
            if (form == 5) return Stream.ReadUInt32();
            if (form == 6) return (long)Stream.ReadUInt40();
            return -1;
        }
        private long Read_posbMode0(byte tag) {
            return Read_lenbMode0(tag) < 0 ? -1 : Stream.Position;
        }

        /// <summary>
        /// Reads the C field area at Position into C, leaving Position on the first child.
        /// </summary>
        public void ReadAttr(TreeNode C) { ReadAttr(C, true); }
        /// <summary>
        /// As ReadAttr(C), but skips the Data bytes and puts their length into Data as an Int64.
        /// </summary>
        public void ReadAttrWithout_b(TreeNode C) { ReadAttr(C, false); }
        private void ReadAttr(TreeNode C, bool withData) {
            byte tag = Stream.ReadByte();
            C.text = ReadText(ReadFieldLen(FieldCode(tag, 0)));
            C.Kind = ReadText(ReadFieldLen(FieldCode(tag, 1)));
            C.Theme = ReadText(ReadFieldLen(FieldCode(tag, 2)));
            C.Key2 = ReadText(ReadFieldLen(FieldCode(tag, 3)));
            C.Label2 = ReadText(ReadFieldLen(FieldCode(tag, 4)));
            long len = ReadFieldLen(FieldCode(tag, 5));
            C.Data = len < 0 ? null : withData ? Stream.Read(len) : BitConverter.GetBytes(len);
            if (!withData && len > 0) Stream.Skip(len);
        }

        /// <summary>
        /// After delta bytes are inserted (or cut, delta below 0) under the record at posParent,
        /// every enclosing record from the root down to posParent that stores its length grows by
        /// delta; a direct parent that stores a child count instead counts one more (or one fewer).
        /// Call it before the bytes move. Position is left as it was.
        /// </summary>
        private void AddLen(long delta, long posParent) {
            long keep = Stream.Position;
            List<long> path = new List<long>();
            long pos = 0;
            while (true) {
                path.Add(pos);
                if (pos == posParent) break;
                Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
                SkipAttr(b);
                long child = -1;
                while (Stream.Position < to) {
                    long pcur = Stream.Position; long to2 = ReadLen(Stream.ReadByte()) + pcur;
                    if (pcur <= posParent && posParent < to2) { child = pcur; break; }
                    Stream.Position = to2;
                }
                if (child < 0) throw new Exception("Error CKB.AddLen posParent=" + posParent);
                pos = child;
            }
            foreach (long p in path) AddLenAt(p, delta, p == posParent);
            Stream.Position = keep;
        }
        // Where the record at p keeps its length or child count depends on its kind and the mode:
        // countMask, the bits of the type byte that hold a child count; or lenMask, the bits of the
        // type byte that hold the length's high bits from bit shift up, under width low bytes.
        private void AddLenAt(long p, long delta, bool direct) {
            byte c = Stream.GetByte(p);
            int countMask = 0, lenMask = 0, shift = 0, width = 0;
            switch (c & 3) {
                case 0:
                    switch (mode & 0x0F) {
                        case modeA0: countMask = 0x1C; break;
                        case modeA15: countMask = 0xFC; break;
                        case modeA1: case modeA14: lenMask = 0xFC; shift = 14; width = 2; break;
                        case modeA7: lenMask = 0xFC; shift = 22; width = 3; break;
                        case modeA9: lenMask = 0x7C; shift = 14; width = 2; break;
                    }
                    break;
                case 2:
                    switch (mode & 0xF00) {
                        case modeC12: countMask = 0xFC; break;
                        case modeC1: lenMask = 0xF0; shift = 20; width = 3; break;
                        case modeC11: lenMask = 0xFC; shift = 22; width = 3; break;
                        case modeC13: lenMask = 0xFC; shift = 14; width = 2; break;
                        case modeC15: lenMask = 0xFC; shift = 30; width = 4; break;
                    }
                    break;
                case 3:
                    switch (mode & 0xF000) {
                        case modeR0: countMask = 0x1C; break;
                        case modeR3: case modeR6: countMask = 0x7C; break;
                        case modeR5: countMask = 0xFC; break;
                        case modeR2:
                            // Nine bits of count: the next byte above bit 2 of the type byte.
                            if (direct) {
                                int n = (Stream.GetByte(p + 1) << 1 | (c & 4) >> 2) + Math.Sign(delta);
                                Stream.SetByte((byte)(n >> 1), p + 1); Stream.SetByte((byte)(c & ~4 | (n & 1) << 2), p);
                            }
                            return;
                        case modeR4:
                            if (direct) Stream.SetByte((byte)(Stream.GetByte(p + 1) + Math.Sign(delta)), p + 1);
                            return;
                        case modeR1: case modeR8: case modeR14: lenMask = 0xFC; shift = 14; width = 2; break;
                        case modeR7: lenMask = 0x7C; shift = 22; width = 3; break;
                        case modeR9: case modeR10: lenMask = 0x7C; shift = 14; width = 2; break;
                        case modeR11: lenMask = 0x3C; shift = 14; width = 2; break;
                        case modeR12: case modeR13: lenMask = 0xFC; shift = 6; width = 1; break;
                        case modeR15: lenMask = 0x3C; shift = 22; width = 3; break;
                    }
                    break;
            }
            if (countMask != 0) {
                if (!direct) return;
                int n = ((c & countMask) >> 2) + Math.Sign(delta);
                Stream.SetByte((byte)(c & ~countMask | (n << 2) & countMask), p);
                return;
            }
            if (lenMask == 0) throw new Exception("Error CKB.AddLen mode=" + Convert.ToString(mode, 16));
            long low = width == 1 ? Stream.GetByte(p + 1) : width == 2 ? Stream.GetUInt16(p + 1) : width == 3 ? Stream.GetUInt24(p + 1) : Stream.GetUInt32(p + 1);
            long len = (low | ((long)(c & lenMask) << shift)) + delta;
            Stream.SetByte((byte)(c & ~lenMask | (int)(len >> shift) & lenMask), p);
            if (width == 1) Stream.SetByte((byte)len, p + 1);
            else if (width == 2) Stream.SetUInt16((ushort)len, p + 1);
            else if (width == 3) Stream.SetUInt24((uint)len, p + 1);
            else Stream.SetUInt32((uint)len, p + 1);
        }
    }
}
