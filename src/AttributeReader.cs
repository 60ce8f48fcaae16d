/*
 * Serializes a tree node as one binary record at the current stream position, with a layout picked
 * by the 0xF00 bits of mode (modeC1, modeC11, modeC12, 0xD00 or modeC15). Each record starts with
 * a marker byte whose low two bits are 0b10. Most modes put a placeholder total length next to the
 * marker. Optional fields follow, and once the real size is known the length, and any tag byte,
 * are written back over the placeholders. WriteReserveC writes only a header and counts a declared
 * data length that it does not write. Write writes the data bytes and then recurses into the
 * node's four child lists; the Add overloads insert an already serialized payload relative to a
 * parent position.
 */
using System;
using System.Text;

public partial class TORRORIO {
    public sealed partial class AttributeReader : IDisposable {
        /// <summary>
        /// Writes only the header of C's record; the data bytes are not written, but their count
        /// lenb is included in the stored total length. In every mode C.Id ends up as the record's
        /// start offset p. C must not be null, and C.Data must hold at least 8 bytes, because the
        /// length is read from it before any mode check.
        /// </summary>
        public void WriteReserveC(TreeNode C) {//ReserveC约等于Write短字段模式
            if (C == null) throw new Exception("Error CKB.WriteReserveC(C) C==null");
            // The first 8 bytes of C.Data are read as an Int64 giving the number of data bytes the
            // record reserves; BitConverter throws if Data is null or shorter than 8 bytes.
            long lenb = BitConverter.ToInt64(C.Data, 0);
            long p = Stream.Position;
            // Placeholder first byte; its low bits 0b10 are the record marker that every mode
            // keeps when it later ORs length bits into this byte.
            Stream.WriteByte(2);
            // modeC1 layout: the marker byte also carries the text-width code and the top 4 length
            // bits, followed by a 24-bit length and optional text; Kind, Theme, Key2, Label2 and
            // the data length are not stored.
            if ((mode & 0xF00) == modeC1) {
                byte[] text = null;
                // Reserve 3 bytes for the low 24 bits of the total length; they are filled in once
                // the header size is known.
                Stream.WriteUInt24(0);//len -16 -16                     
                // Bit 1 is the 0b10 marker; bits 2-3 will hold the text length width code: 01 = 1
                // byte, 10 = 2 bytes, 11 = 3 bytes.
                byte tagB = 0b_0000_0010;//len -16 -16
                if (C.text != null) {
                    text = Encoding.UTF8.GetBytes(C.text);//UTF8 writeLen
                    // The smallest length prefix that fits is chosen; for example, 300 UTF-8 bytes
                    // need the 2-byte prefix and code 10, so tagB becomes 0b1010.
                    if (text.Length < 256) {//8		                        
                        tagB |= 0b_0000_0100;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16	                        
                        tagB |= 0b_0000_1000;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 16777216) {//24	                        
                        tagB |= 0b_0000_1100;
                        Stream.WriteUInt24((uint)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.ReserveC modeC1 too longtext=" + text.Length);
                }
                // The total length counts the header bytes written so far plus the reserved data.
                // For example, text "hello" and lenb 100 give 1+3+1+5+100 = 110.
                long lenTag = Stream.Position - p + lenb;
                if (lenTag > 268435455) throw new Exception("Error CKB.WriteReserveC(C) modeC1 lenTag=" + lenTag);
                // The total is split into a 28-bit value: bits 24-27 go into the high nibble of
                // the first byte beside tagB, and the low 24 bits fill the placeholder at p+1.
                Stream.SetByte((byte)((lenTag >> 20 & 0b_1111_0000) | tagB), p); Stream.SetUInt24((uint)lenTag, p + 1);
            } else if ((mode & 0xF00) == modeC11) {
                // modeC11 layout: marker byte, 24-bit length, a tag byte at p+4, then text, the
                // four short strings and the data length, each present only when its tag bits are
                // set.
                byte[] text = null;
                Stream.WriteUInt24(0);//len -16 -16                     
                // Placeholder for tagA. Its bits 0-1 hold the text width code, bits 2-5 flag Kind,
                // Theme, Key2 and Label2, and bits 6-7 hold the data length width code.
                Stream.WriteByte(0);
                byte tagA = 0;
                if (C.text != null) {
                    text = Encoding.UTF8.GetBytes(C.text);//UTF8 writeLen
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0001;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_0000_0010;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 16777216) {//24
                        tagA |= 0b_0000_0011;
                        Stream.WriteUInt24((uint)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.ReserveC modeC11 too longtext=" + text.Length);
                }
                // Kind, Theme, Key2 and Label2 all use a single-byte length prefix, so each one is
                // limited to 255 UTF-8 bytes, and they are always written in this fixed order.
                if (C.Kind != null) {
                    text = Encoding.UTF8.GetBytes(C.Kind);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0100;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.t  modeC11 length=" + text.Length);
                }
                if (C.Theme != null) {
                    text = Encoding.UTF8.GetBytes(C.Theme);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_1000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.n  modeC11 length=" + text.Length);
                }
                if (C.Key2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Key2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0001_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.k  modeC11 length=" + text.Length);
                }
                if (C.Label2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Label2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0010_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.l  modeC11 length=" + text.Length);
                }
                // Only the width-coded data length is written; the lenb data bytes follow later
                // outside this method, yet they are already counted in lenTag.
                if (C.Data != null) {//8 16 24 32  11 12 13 15
                    if (lenb < 256) {//8
                        tagA |= 0b_0100_0000;
                        Stream.WriteByte((byte)lenb);
                    } else if (lenb < 65536) {//16
                        tagA |= 0b_1000_0000;
                        Stream.WriteUInt16((ushort)lenb);
                    } else if (lenb < 16777216) {//24
                        tagA |= 0b_1100_0000;
                        Stream.WriteUInt24((uint)lenb);
                    } else throw new Exception("Error CKB.ReserveC modeC11 too long lenb=" + lenb);
                }
                // For example, with no strings and lenb 1000, the header is 1+3+1+2 = 7 bytes, so
                // lenTag = 1007.
                long lenTag = Stream.Position - p + lenb;
                if (lenTag > 1073741823) throw new Exception("Error CKB.WriteReserveC(C) modeC11 lenTag=" + lenTag);
                // 30-bit length: bits 24-29 occupy bits 2-7 of the first byte, above the 0b10
                // marker, and the low 24 bits go to p+1. For example, 20,000,000 gives first byte
                // 6 and low part 3,222,784.
                Stream.SetByte((byte)(lenTag >> 22 & 0b_1111_1100 | 0b_0000_0010), p); Stream.SetUInt24((uint)lenTag, p + 1); Stream.SetByte(tagA, p + 4);
            } else if ((mode & 0xF00) == modeC12) {
                // modeC12 layout stores no total length: the byte at p is meant for a child count,
                // and tagA follows directly at p+1. Text and data lengths may use a 4-byte prefix
                // here.
                byte[] text = null;
                // This byte at p+1 is the tagA placeholder; it uses the same bit meanings as in
                // modeC11.
                Stream.WriteByte(0);//len -12                    
                byte tagA = 0;
                if (C.text != null) {
                    text = Encoding.UTF8.GetBytes(C.text);//UTF8 writeLen                    
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0001;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_0000_0010;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 4294967296) {//32                        
                        tagA |= 0b_0000_0011;
                        Stream.WriteUInt32((uint)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.WriteReserveC(C) modeC12 too long lentext=" + text.Length);
                }
                if (C.Kind != null) {
                    text = Encoding.UTF8.GetBytes(C.Kind);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0100;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.t modeC12 length=" + text.Length);
                }
                if (C.Theme != null) {
                    text = Encoding.UTF8.GetBytes(C.Theme);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_1000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.n modeC12 length=" + text.Length);
                }
                if (C.Key2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Key2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0001_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.k modeC12 length=" + text.Length);
                }
                if (C.Label2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Label2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0010_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.l modeC12 length=" + text.Length);
                }
                // The data length uses a prefix of 1, 2 or 4 bytes here; the reserved bytes are
                // not counted anywhere, because this mode has no length field.
                if (C.Data != null) {//8 16 32  11 12 15
                    if (lenb < 256) {//8
                        tagA |= 0b_0100_0000;
                        Stream.WriteByte((byte)lenb);
                    } else if (lenb < 65536) {//16
                        tagA |= 0b_1000_0000;
                        Stream.WriteUInt16((ushort)lenb);
                    } else if (lenb < 4294967296) {//32
                        tagA |= 0b_1100_0000;
                        Stream.WriteUInt32((uint)lenb);
                    } else throw new Exception("Error CKB.WriteReserveC(C) modeC12 too long lenb=" + lenb);
                }
                // Only the tag is written back, so the first byte stays 2, which means the marker
                // with a child count of zero.
                Stream.SetByte(tagA, p + 1);
            } else if ((mode & 0xF00) == 0xD00) {
                // Mode 0xD00 writes no strings and no tag, only the marker byte and a 16-bit
                // length placeholder.
                Stream.WriteUInt16(0);//len -14                    
                // The length counts only the 3 header bytes written here; lenb is not added in
                // this branch.
                long lenTag = Stream.Position - p;
                if (lenTag > 4194303) throw new Exception("Error CKB.Write(C) modeR13 lenTag=" + lenTag);
                // 22-bit length: the low 16 bits go to p+1, and bits 16-21 go to bits 2-7 of the
                // first byte. For example, 70000 stores 4464 and first byte 6.
                Stream.SetUInt16((ushort)lenTag, p + 1); Stream.SetByte((byte)((lenTag >> 14 & 0b_11_1111_00) | 0b_10), p);
            } else if ((mode & 0xF00) == modeC15) {
                // modeC15 layout: marker byte, 32-bit length at p+1, tagA at p+5, then the same
                // optional fields as modeC11, with 4-byte prefixes for long text and data.
                byte[] text = null;
                Stream.WriteUInt32(0);//len -20
                Stream.WriteByte(0);//tagA //8 16 32//11 12 13 15//
                byte tagA = 0;
                if (C.text != null) {
                    text = Encoding.UTF8.GetBytes(C.text);//UTF8 writeLen
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0001;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_0000_0010;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 4294967296) {//32
                        tagA |= 0b_0000_0011;
                        Stream.WriteUInt32((uint)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.ReserveC modeC15 too longtext=" + text.Length);
                }
                if (C.Kind != null) {
                    text = Encoding.UTF8.GetBytes(C.Kind);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0100;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.t modeC15 length=" + text.Length);
                }
                if (C.Theme != null) {
                    text = Encoding.UTF8.GetBytes(C.Theme);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_1000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.n modeC15 length=" + text.Length);
                }
                if (C.Key2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Key2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0001_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.k modeC15 length=" + text.Length);
                }
                if (C.Label2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Label2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0010_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.l modeC15 length=" + text.Length);
                }
                if (C.Data != null) {//8 16 32  11 12 15
                    if (lenb < 256) {//8
                        tagA |= 0b_0100_0000;
                        Stream.WriteByte((byte)lenb);//-1
                    } else if (lenb < 65536) {//16
                        tagA |= 0b_1000_0000;
                        Stream.WriteUInt16((ushort)lenb);//-2
                    } else if (lenb < 4294967296) {//32
                        tagA |= 0b_1100_0000;
                        Stream.WriteUInt32((uint)lenb);//-4
                    } else throw new Exception("Error CKB.ReserveC modeC15 too long lenb=" + lenb);
                }
                // The total again includes the reserved lenb bytes, up to 38 bits in all.
                long lenTag = Stream.Position - p + lenb;
                if (lenTag > 274877906943) throw new Exception("Error CKB.WriteReserveC(C) lenTag=" + lenTag);
                // Bits 32-37 go into the first byte above the marker, and the low 32 bits go to
                // p+1. For example, 2^32+5 stores first byte 6 and low part 5.
                Stream.SetByte((byte)(lenTag >> 30 & 0b_1111_11_00 | 0b_10), p); Stream.SetUInt32((uint)lenTag, p + 1); Stream.SetByte(tagA, p + 5);
            } else throw new Exception("Error CKB.WriteReserveC(C) mode=" + Convert.ToString(this.mode, 16));
            // The record's start offset becomes the node's Id, which later lookups by position can
            // use.
            C.Id = p;
        }
        /// <summary>
        /// Each overload serializes the item with the current mode through SerializePayload,
        /// inserts the bytes under pParent, and stores the returned offset in that item's own
        /// position field.
        /// </summary>
        public long Add(TreeNode C, long pParent) { C.Id = Add(SerializePayload(C, (ushort)mode), pParent); return C.Id; }
        public long Add(TreeNode.Neuron A, long pParent) { A.Position2 = Add(SerializePayload(A, (ushort)mode), pParent); return A.Position2; }
        public long Add(TreeNode.RawAttribute R, long pParent) { R.Position4 = Add(SerializePayload(R, (ushort)mode), pParent); return R.Position4; }
        public long Add(TreeNode.ListNode L, long pParent) { L.Position3 = Add(SerializePayload(L, (ushort)mode), pParent); return L.Position3; }

        /// <summary>
        /// Returns 0 when the stream is empty; the payload is then inserted at pParent itself.
        /// Otherwise the insert offset is wherever Skip leaves the stream after it starts at
        /// pParent, and AddLen receives the payload size and the parent offset before the insert.
        /// </summary>
        public long Add(byte[] ba, long pParent) {
            long res = 0;
            Stream.Position = pParent;
            if (Stream.Length > 0) {
                Skip();
                res = Stream.Position;
                AddLen(ba.Length, pParent);
            }
            Stream.Insert(ba);
            return res;
        }
        /// <summary>
        /// Writes C's complete record recursively: the header, the data bytes inline, and then
        /// every child record, so the children lie inside the parent's length span. The header
        /// layout for each mode matches WriteReserveC, and C.Id is set to the start offset.
        /// </summary>
        public void Write(TreeNode C) {
            if (C == null) throw new Exception("Error CKB.Write C==null");
            long p = Stream.Position;
            Stream.WriteByte(2);
            if ((mode & 0xF00) == modeC1) {
                byte[] text = null;
                Stream.WriteUInt24(0);//len -16 -16                     
                byte tagB = 0b_0000_0010;//len -16 -16
                if (C.text != null) {
                    text = Encoding.UTF8.GetBytes(C.text);//UTF8 writeLen
                    if (text.Length < 256) {//8		                        
                        tagB |= 0b_0000_0100;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16	                        
                        tagB |= 0b_0000_1000;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 16777216) {//24	                        
                        tagB |= 0b_0000_1100;
                        Stream.WriteUInt24((uint)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.text modeC1 length=" + text.Length);
                }

                // Children are written in a fixed group order (list nodes, neurons, raw
                // attributes, child nodes) after the parent's own fields, so a reader finds them
                // only after the header and data.
                foreach (TreeNode.ListNode L in C.LstL) Write(L);
                foreach (TreeNode.Neuron A in C.LstA) Write(A);
                foreach (TreeNode.RawAttribute R in C.LstR) Write(R);
                foreach (TreeNode O in C.LstC) Write(O);

                // Here the length covers the whole subtree written since p, including every nested
                // child record, so it is known only after the recursion returns.
                long lenTag = Stream.Position - p;
                if (lenTag > 268435455) throw new Exception("Error CKB.Write(C) modeC1 lenTag=" + lenTag);
                Stream.SetByte((byte)((lenTag >> 20 & 0b_1111_0000) | tagB), p); Stream.SetUInt24((uint)lenTag, p + 1);
            } else if ((mode & 0xF00) == modeC11) {
                byte[] text = null;
                Stream.WriteUInt24(0);//len -16 -16                     
                Stream.WriteByte(0);
                byte tagA = 0;
                if (C.text != null) {
                    text = Encoding.UTF8.GetBytes(C.text);//UTF8 writeLen
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0001;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_0000_0010;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 16777216) {//24
                        tagA |= 0b_0000_0011;
                        Stream.WriteUInt24((uint)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.text modeC11 length=" + text.Length);
                }
                if (C.Kind != null) {
                    text = Encoding.UTF8.GetBytes(C.Kind);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0100;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.t modeC11 length=" + text.Length);
                }
                if (C.Theme != null) {
                    text = Encoding.UTF8.GetBytes(C.Theme);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_1000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.n modeC11 length=" + text.Length);
                }
                if (C.Key2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Key2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0001_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.k modeC11 length=" + text.Length);
                }
                if (C.Label2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Label2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0010_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.l modeC11 length=" + text.Length);
                }
                // Unlike WriteReserveC, the data bytes themselves follow the width-coded length
                // here.
                if (C.Data != null) {//8 16 24 32  11 12 13 15
                    text = C.Data;
                    if (text.Length < 256) {//8
                        tagA |= 0b_0100_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_1000_0000;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 16777216) {//24
                        tagA |= 0b_1100_0000;
                        Stream.WriteUInt24((uint)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.b modeC11 length=" + text.Length);
                }

                foreach (TreeNode.ListNode L in C.LstL) Write(L);
                foreach (TreeNode.Neuron A in C.LstA) Write(A);
                foreach (TreeNode.RawAttribute R in C.LstR) Write(R);
                foreach (TreeNode O in C.LstC) Write(O);

                // The same 30-bit split as in WriteReserveC; a subtree larger than 1,073,741,823
                // bytes throws, but only after all of its bytes have been written.
                long lenTag = Stream.Position - p;
                if (lenTag > 1073741823) throw new Exception("Error CKB.Write(C) modeC11 lenTag=" + lenTag);
                Stream.SetByte((byte)(lenTag >> 22 & 0b_1111_1100 | 0b_0000_0010), p); Stream.SetUInt24((uint)lenTag, p + 1); Stream.SetByte(tagA, p + 4);
            } else if ((mode & 0xF00) == modeC12) {
                byte[] text = null;
                // modeC12 stores the number of direct children in place of a byte length, so it
                // must fit in 6 bits; the check runs before anything past the marker is written.
                long len = C.LstL.Count + C.LstA.Count + C.LstR.Count + C.LstC.Count;
                if (len > 63) throw new Exception("Error CKB.Write(C) mode12 countTag=" + len);
                Stream.WriteByte(0);//len -12
                byte tagA = 0;
                if (C.text != null) {
                    text = Encoding.UTF8.GetBytes(C.text);//UTF8 writeLen
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0001;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_0000_0010;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else {
                        tagA |= 0b_0000_0011;
                        Stream.WriteUInt32((uint)text.Length);
                        Stream.Write(text);
                    }
                }
                if (C.Kind != null) {
                    text = Encoding.UTF8.GetBytes(C.Kind);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0100;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.t modeC12 length=" + text.Length);
                }
                if (C.Theme != null) {
                    text = Encoding.UTF8.GetBytes(C.Theme);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_1000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.n modeC12 length=" + text.Length);
                }
                if (C.Key2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Key2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0001_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.k modeC12 length=" + text.Length);
                }
                if (C.Label2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Label2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0010_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.l modeC12 length=" + text.Length);
                }
                if (C.Data != null) {//8 16 32  11 12 15
                    text = C.Data;
                    if (text.Length < 256) {//8
                        tagA |= 0b_0100_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_1000_0000;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else {//32
                        tagA |= 0b_1100_0000;
                        Stream.WriteUInt32((uint)text.Length);
                        Stream.Write(text);
                    }
                }
                foreach (TreeNode.ListNode L in C.LstL) Write(L);
                foreach (TreeNode.Neuron A in C.LstA) Write(A);
                foreach (TreeNode.RawAttribute R in C.LstR) Write(R);
                foreach (TreeNode O in C.LstC) Write(O);

                // The child count goes into bits 2-7 of the first byte above the 0b10 marker. For
                // example, 5 children give (5<<2)|2 = 22. tagA goes to p+1.
                Stream.SetByte((byte)(len << 2 & 0b_1111_1100 | 0b_0000_0010), p); Stream.SetByte(tagA, p + 1);
            } else if ((mode & 0xF00) == 0xD00) {
                Stream.WriteUInt16(0);//len -14
                foreach (TreeNode.ListNode L in C.LstL) Write(L);
                foreach (TreeNode.Neuron A in C.LstA) Write(A);
                foreach (TreeNode.RawAttribute R in C.LstR) Write(R);
                foreach (TreeNode O in C.LstC) Write(O);
                // In Write the 0xD00 length includes all child records, which is not the case in
                // WriteReserveC.
                long lenTag = Stream.Position - p;
                if (lenTag > 4194303) throw new Exception("Error CKB.Write(C) modeR13 lenTag=" + lenTag);
                Stream.SetUInt16((ushort)lenTag, p + 1); Stream.SetByte((byte)((lenTag >> 14 & 0b_11_1111_00) | 0b_10), p);
            } else if ((mode & 0xF00) == modeC15) {
                byte[] text = null;
                Stream.WriteUInt32(0);//len -20
                Stream.WriteByte(0);//tagA //8 16 32//11 12 13 15//
                byte tagA = 0;
                if (C.text != null) {
                    text = Encoding.UTF8.GetBytes(C.text);//UTF8 writeLen
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0001;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_0000_0010;
                        Stream.WriteUInt16((ushort)text.Length);
                        Stream.Write(text);
                    } else {//32
                        tagA |= 0b_0000_0011;
                        Stream.WriteUInt32((uint)text.Length);
                        Stream.Write(text);
                    }
                }
                if (C.Kind != null) {
                    text = Encoding.UTF8.GetBytes(C.Kind);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_0100;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.t modeC15 length=" + text.Length);
                }
                if (C.Theme != null) {
                    text = Encoding.UTF8.GetBytes(C.Theme);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0000_1000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.n modeC15 length=" + text.Length);
                }
                if (C.Key2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Key2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0001_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.k modeC15 length=" + text.Length);
                }
                if (C.Label2 != null) {
                    text = Encoding.UTF8.GetBytes(C.Label2);
                    if (text.Length < 256) {//8
                        tagA |= 0b_0010_0000;
                        Stream.WriteByte((byte)text.Length);
                        Stream.Write(text);
                    } else throw new Exception("Error CKB.Write(C) C.l modeC15 length=" + text.Length);
                }
                if (C.Data != null) {//8 16 32  11 12 15
                    text = C.Data;
                    if (text.Length < 256) {//8
                        tagA |= 0b_0100_0000;
                        Stream.WriteByte((byte)text.Length);//-1
                        Stream.Write(text);
                    } else if (text.Length < 65536) {//16
                        tagA |= 0b_1000_0000;
                        Stream.WriteUInt16((ushort)text.Length);//-2
                        Stream.Write(text);
                    } else {//32
                        tagA |= 0b_1100_0000;
                        Stream.WriteUInt32((uint)text.Length);//-4
                        Stream.Write(text);
                    }
                }
                foreach (TreeNode.ListNode L in C.LstL) Write(L);
                foreach (TreeNode.Neuron A in C.LstA) Write(A);
                foreach (TreeNode.RawAttribute R in C.LstR) Write(R);
                foreach (TreeNode O in C.LstC) Write(O);
                // The length spans the header, the strings, the data and every child record;
                // 274,877,906,943 is 2^38-1, the most that 6 high bits plus 32 low bits can hold.
                long lenTag = Stream.Position - p;
                if (lenTag > 274877906943) throw new Exception("Error CKB.Write(C) lenTag=" + lenTag);
                Stream.SetByte((byte)(lenTag >> 30 & 0b_1111_11_00 | 0b_10), p); Stream.SetUInt32((uint)lenTag, p + 1); Stream.SetByte(tagA, p + 5);
            } else throw new Exception("Error CKB.Write(C) mode=" + Convert.ToString(mode, 16));
            // The Id is assigned only after the whole subtree has been written, so each child's Id
            // is set before its parent's Id.
            C.Id = p;
        }
    }
}
