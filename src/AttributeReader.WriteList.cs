/*
 * Writes a list node's payload to the reader's Stream as one header byte followed by packed
 * element data, and overwrites values already written in attribute records without changing their
 * size. Write reserves the header byte first. The branch picked by the high nibble of mode then
 * writes the elements and ORs type and length bits into the header value. Write then puts the
 * finished header back at the saved position and records that position on the node. The two
 * RewriteA overloads use the low nibble of mode instead. Each seeks to a record, checks its header
 * kind bits and length fields against the new value, and overwrites the value bytes in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public partial class TORRORIO
{
    public sealed partial class AttributeReader : IDisposable
    {
        /// <summary>
        /// Encodes L.Payload according to the list mode in the high nibble of mode. The payload
        /// must be a List of an element type that mode accepts, and its element count must be
        /// between one and that mode's limit. Any other type, an empty list or a list over the
        /// limit throws. The header byte keeps 01 in bits 0–1, and bits 2–7 carry the element type
        /// code and the element count minus one. Counts too large to fit there use a long form: bit
        /// 7 is set and a low count byte follows the header.
        /// </summary>
        public void Write(TORRORIO.TreeNode.ListNode L)
        {
            if (L == null)
            {
                throw new System.Exception("Error CKB.Write L==null");
            }
            if (L.Payload == null)
            {
                throw new System.Exception("Error CKB.Write L.l==null");
            }
            // The header's final value is known only after the branch below has chosen its type
            // and length bits, so its position is saved for patching.
            long headerPos = Stream.Position;
            // Placeholder for the header. Every throw below happens after this byte, and possibly
            // some data, has already gone into the stream.
            Stream.WriteByte((byte)1);
            // The header value starts as 01 in bits 0–1. Every branch below ORs only into bits
            // 2–7, so these two bits reach the stream unchanged.
            byte a = (byte)1;

            // modeL0 carries exactly one element, either a byte or a ushort. A count of zero or
            // more than one throws.
            if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL0)
            {
                // For a single byte, header bits 2–7 stay zero and the value follows as one byte.
                if (L.Payload is List<byte>)
                {
                    List<byte> l = (List<byte>)L.Payload;
                    if (l.Count > 1 || l.Count == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL0 ListByte len=" + l.Count.ToString());
                    }
                    else
                    {
                        Stream.WriteByte(l[0]);
                    }
                }
                else if (L.Payload is List<ushort>)
                {
                    List<ushort> l = (List<ushort>)L.Payload;
                    if (l.Count > 1 || l.Count == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL0 ListUInt16 len=" + l.Count.ToString());
                    }
                    else
                    {
                        // A value of 8192 or more does not fit in 13 bits. It sets bit 2 and is
                        // written as a full two-byte UInt16.
                        if (l[0] >= (1 << 13))
                        {
                            a |= (byte)(1 << 2);
                            Stream.WriteUInt16(l[0]);
                        }
                        else
                        {
                            // Bits 8–12 of the value move into header bits 3–7, and only its low
                            // byte is written. For example, 1000 gives (1000 >> 5) & 0xf8 = 24, so
                            // the header is 25, followed by the byte 232 (1000 & 255).
                            a |= (byte)((l[0] >> 5) & 0xf8);
                            Stream.WriteByte((byte)l[0]);
                        }
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL0 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL1)
            {
                // modeL1 accepts only float lists of 1 to 64 elements. Each element is written as
                // a four-byte Single.
                if (L.Payload is List<Single>)
                {
                    List<Single> l = (List<Single>)L.Payload;
                    int len = l.Count;
                    if (len > 64 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListFloat len=" + len.ToString());
                    }
                    // The count minus one fills bits 2–7, up to 63 for 64 floats. For example, 3
                    // floats give 2 << 2 = 8, so the header is 9, followed by 12 bytes.
                    a |= (byte)((len - 1) << 2);
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteSingle(l[i]);
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL1 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL5)
            {
                // In modeL5, byte lists leave bit 2 clear and may hold up to 4096 elements. 4095
                // is the largest count-minus-one that fits in the 12 bits the two header forms
                // provide.
                if (L.Payload is List<byte>)
                {
                    List<byte> l = (List<byte>)L.Payload;
                    int len = l.Count;
                    if (len > 4096 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL7 ListByte len=" + len.ToString());
                    }
                    // Short form for 1 to 16 elements: the count minus one goes in bits 3–6 and
                    // bit 7 stays clear. For example, 16 elements give 15 << 3 = 120.
                    if (len <= 16)
                    {
                        a |= (byte)((len - 1) << 3);
                    }
                    else
                    {
                        // Long form: bits 8–11 of the count minus one go into header bits 3–6, bit
                        // 7 is set, and the low eight bits follow as one byte. For example, 300
                        // elements give 299 >> 5 = 9 and 9 & 120 = 8, so 136 is ORed into the
                        // header, followed by the byte 43.
                        a |= (byte)((((len - 1) >> 5) & 120) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    // The bytes follow the header and any count byte as they are.
                    Stream.Write(l.ToArray());
                }
                else if (L.Payload is List<ushort>)
                {
                    // Bit 2 marks ushort elements. The count uses the same short and long forms as
                    // byte lists.
                    a |= (byte)(1 << 2);
                    List<ushort> l = (List<ushort>)L.Payload;
                    int len = l.Count;
                    if (len > 4096 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL7 ListUInt16 len=" + len.ToString());
                    }
                    if (len <= 16)
                    {
                        a |= (byte)((len - 1) << 3);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 5) & 120) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    // Lists of three or more elements get a flag bitmap so that small values can
                    // take a single byte. Shorter lists write every value as two bytes.
                    if (len > 2)
                    {
                        // The flag buffer is sized with DivRem(len, 8) and holds one bit per
                        // element, set through WriteBit.
                        byte[] fbit = new byte[TORRORIO.TreeNode.DivRem(len, 8)];
                        // The bitmap's slot is reserved as zeros ahead of the values, and its
                        // position is kept so the flags can be filled in once every value has been
                        // classified.
                        long fpos = Stream.Position;
                        Stream.Write(fbit);
                        for (int i = 0; i < len; ++i)
                        {
                            // A value below 256 is written as one byte with flag 0, and any other
                            // value as two bytes with flag 1. For example, [5, 300, 7] writes
                            // flags 0,1,0 and then the values as 1, 2 and 1 bytes.
                            if (l[i] < (1 << 8))
                            {
                                Stream.WriteByte((byte)(l[i] & 255));
                                TORRORIO.TreeNode.WriteBit(fbit, i, 0);
                            }
                            else
                            {
                                Stream.WriteUInt16(l[i]);
                                TORRORIO.TreeNode.WriteBit(fbit, i, 1);
                            }
                        }
                        // Puts the completed bitmap over the zero placeholder written before the
                        // values.
                        Stream.Set(fbit, fpos);
                    }
                    else
                    {
                        // With one or two elements no bitmap is written, and each value takes its
                        // full two bytes.
                        for(int i = 0; i < len; ++i)
                        {
                            Stream.WriteUInt16(l[i]);
                        }
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL5 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL6)
            {
                // In modeL6, header bits 2–3 give the element type: 01 byte, 10 ushort, 11 uint,
                // 00 ulong. Counts may reach 2048, which is the 11 bits the two forms provide.
                if (L.Payload is List<byte>)
                {
                    a |= (byte)(4);
                    List<byte> l = (List<byte>)L.Payload;
                    int len = l.Count;
                    if (len > 2048 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL6 ListByte len=" + len.ToString());
                    }
                    // Short form for 1 to 8 elements: the count minus one goes in bits 4–6 and bit
                    // 7 stays clear.
                    if (len <= 8)
                    {
                        a |= (byte)((len - 1) << 4);
                    }
                    else
                    {
                        // Long form: bits 8–10 of the count minus one go into bits 4–6, bit 7 is
                        // set, and the low byte follows. For example, 2048 bytes give 2047 >> 4 =
                        // 127 and 127 & 112 = 112, so the header is 1 | 4 | 240 = 245, followed by
                        // the byte 255.
                        a |= (byte)((((len - 1) >> 4) & 112) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    Stream.Write(l.ToArray());
                }
                else if (L.Payload is List<ushort>)
                {
                    // Type code 10 marks ushort elements. Values are stored with the same
                    // one-bit-per-element bitmap as in modeL5.
                    a |= (byte)(1 << 3);
                    List<ushort> l = (List<ushort>)L.Payload;
                    int len = l.Count;
                    if (len > 2048 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL6 ListUInt16 len=" + len.ToString());
                    }
                    if (len <= 8)
                    {
                        a |= (byte)((len - 1) << 4);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 4) & 112) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    if (len > 2)
                    {
                        byte[] fbit = new byte[TORRORIO.TreeNode.DivRem(len, 8)];
                        long fpos = Stream.Position;
                        Stream.Write(fbit);
                        for (int i = 0; i < len; ++i)
                        {
                            if (l[i] < (1 << 8))
                            {
                                Stream.WriteByte((byte)(l[i] & 255));
                                TORRORIO.TreeNode.WriteBit(fbit, i, 0);
                            }
                            else
                            {
                                Stream.WriteUInt16(l[i]);
                                TORRORIO.TreeNode.WriteBit(fbit, i, 1);
                            }
                        }
                        Stream.Set(fbit, fpos);
                    }
                    else
                    {
                        for (int i = 0; i < len; ++i)
                        {
                            Stream.WriteUInt16(l[i]);
                        }
                    }
                }
                else if (L.Payload is List<UInt32>)
                {
                    // Type code 11 marks uint elements. These use a two-bit size code per element
                    // instead of a single flag.
                    a |= (byte)((1 << 3) | (1 << 2));
                    List<UInt32> l = (List<UInt32>)L.Payload;
                    int len = l.Count;
                    if (len > 2048 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL6 ListUInt32 len=" + len.ToString());
                    }
                    if (len <= 8)
                    {
                        a |= (byte)((len - 1) << 4);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 4) & 112) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    if (len > 2)
                    {
                        // The size buffer is sized with DivRem(len, 4) and holds two bits per
                        // element, set through WriteDBit.
                        byte[] fbit = new byte[TORRORIO.TreeNode.DivRem(len, 4)];
                        long fpos = Stream.Position;
                        Stream.Write(fbit);
                        for (int i = 0; i < len; ++i)
                        {
                            // Size codes 0, 1, 2 and 3 mean 1, 2, 3 and 4 bytes. For example,
                            // 70000 is at least 65536 but below 16777216, so it is written as a
                            // three-byte UInt24 with code 2.
                            if (l[i] < (1 << 8))
                            {
                                Stream.WriteByte((byte)((l[i]) & 0xff));
                                TORRORIO.TreeNode.WriteDBit(fbit, i, 0);
                            }
                            else if (l[i] < (1 << 16))
                            {
                                Stream.WriteUInt16((ushort)((l[i]) & 0xffff));
                                TORRORIO.TreeNode.WriteDBit(fbit, i, 1);
                            }
                            else if (l[i] < (1 << 24))
                            {
                                Stream.WriteUInt24((l[i]) & 0xffffff);
                                TORRORIO.TreeNode.WriteDBit(fbit, i, 2);
                            }
                            else
                            {
                                Stream.WriteUInt32(l[i]);
                                TORRORIO.TreeNode.WriteDBit(fbit, i, 3);
                            }
                        }
                        Stream.Set(fbit, fpos);
                    }
                    else
                    {
                        // With one or two elements there are no size codes, and each value is a
                        // full four-byte UInt32.
                        for (int i = 0; i < len; ++i)
                        {
                            Stream.WriteUInt32(l[i]);
                        }
                    }
                }
                else if (L.Payload is List<UInt64>)
                {
                    // ulong lists leave type bits 2–3 at 00.
                    List<UInt64> l = (List<UInt64>)L.Payload;
                    int len = l.Count;
                    if (len > 2048 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL6 ListUInt64 len=" + len.ToString());
                    }
                    if (len <= 8)
                    {
                        a |= (byte)((len - 1) << 4);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 4) & 112) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    if (len > 2)
                    {
                        byte[] fbit = new byte[TORRORIO.TreeNode.DivRem(len, 4)];
                        long fpos = Stream.Position;
                        Stream.Write(fbit);
                        for (int i = 0; i < len; ++i)
                        {
                            // Here the size codes mean 1, 2, 4 and 8 bytes, not the 3-byte step
                            // used for uint. For example, 5000000000 needs code 3 and eight bytes.
                            if (l[i] < (1 << 8))
                            {
                                Stream.WriteByte((byte)((l[i]) & 0xff));
                                TORRORIO.TreeNode.WriteDBit(fbit, i, 0);
                            }
                            else if (l[i] < (1 << 16))
                            {
                                Stream.WriteUInt16((ushort)((l[i]) & 0xffff));
                                TORRORIO.TreeNode.WriteDBit(fbit, i, 1);
                            }
                            else if (l[i] < (1UL << 32))
                            {
                                Stream.WriteUInt32((uint)((l[i]) & 0xffffffff));
                                TORRORIO.TreeNode.WriteDBit(fbit, i, 2);
                            }
                            else
                            {
                                Stream.WriteUInt64(l[i]);
                                TORRORIO.TreeNode.WriteDBit(fbit, i, 3);
                            }
                        }
                        Stream.Set(fbit, fpos);
                    }
                    else
                    {
                        // With one or two elements every value is written as a full eight-byte
                        // UInt64.
                        for (int i = 0; i < len; ++i)
                        {
                            Stream.WriteUInt64(l[i]);
                        }
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL6 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL7)
            {
                // modeL7 uses the same header layout as modeL5, including bit 2 for ushort and the
                // 16-element short form, but it writes no bitmap.
                if (L.Payload is List<byte>)
                {
                    List<byte> l = (List<byte>)L.Payload;
                    int len = l.Count;
                    if (len > 4096 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL7 ListByte len=" + len.ToString());
                    }
                    if (len <= 16)
                    {
                        a |= (byte)((len - 1) << 3);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 5) & 120) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    Stream.Write(l.ToArray());
                }
                else if (L.Payload is List<ushort>)
                {
                    a |= (byte)(1 << 2);
                    List<ushort> l = (List<ushort>)L.Payload;
                    int len = l.Count;
                    if (len > 4096 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL7 ListUInt16 len=" + len.ToString());
                    }
                    if (len <= 16)
                    {
                        a |= (byte)((len - 1) << 3);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 5) & 120) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    // Every ushort takes a fixed two bytes whatever its value.
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt16(l[i]);
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL7 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL8)
            {
                // modeL8 uses the same type codes and count forms as modeL6, but every element is
                // fixed width and no size bitmap is written.
                if (L.Payload is List<byte>)
                {
                    a |= (byte)(1 << 2);
                    List<byte> l = (List<byte>)L.Payload;
                    int len = l.Count;
                    if (len > 2048 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL8 ListByte len=" + len.ToString());
                    }
                    if (len <= 8)
                    {
                        a |= (byte)((len - 1) << 4);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 4) & 112) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    Stream.Write(l.ToArray());
                }
                else if (L.Payload is List<ushort>)
                {
                    a |= (byte)(1 << 3);
                    List<ushort> l = (List<ushort>)L.Payload;
                    int len = l.Count;
                    if (len > 2048 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL8 ListUInt16 len=" + len.ToString());
                    }
                    if (len <= 8)
                    {
                        a |= (byte)((len - 1) << 4);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 4) & 112) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt16(l[i]);
                    }
                }
                else if (L.Payload is List<UInt32>)
                {
                    a |= (byte)((1 << 3) | (1 << 2));
                    List<UInt32> l = (List<UInt32>)L.Payload;
                    int len = l.Count;
                    if (len > 2048 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL8 ListUInt32 len=" + len.ToString());
                    }
                    if (len <= 8)
                    {
                        a |= (byte)((len - 1) << 4);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 4) & 112) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    // Each uint takes four bytes, so the data after the header and any count byte
                    // is exactly 4 × len bytes.
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt32(l[i]);
                    }
                }
                else if (L.Payload is List<UInt64>)
                {
                    List<UInt64> l = (List<UInt64>)L.Payload;
                    int len = l.Count;
                    if (len > 2048 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL8 ListUInt64 len=" + len.ToString());
                    }
                    if (len <= 8)
                    {
                        a |= (byte)((len - 1) << 4);
                    }
                    else
                    {
                        a |= (byte)((((len - 1) >> 4) & 112) | 128);
                        Stream.WriteByte((byte)((len - 1) & 255));
                    }
                    // Each ulong takes eight bytes, with no per-element size codes.
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt64(l[i]);
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL8 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL9)
            {
                // modeL9 packs exactly two byte sub-lists of 1 to 8 bytes each. Both counts fit in
                // the header, so no count bytes follow it.
                if (L.Payload is List<List<byte>>)
                {
                    if ((L.Payload as List<List<byte>>).Count == 2)
                    {
                        List<byte> l0 = (L.Payload as List<List<byte>>)[0];
                        List<byte> l1 = (L.Payload as List<List<byte>>)[1];
                        int len0 = l0.Count;
                        if (len0 > 8 || len0 == 0)
                        {
                            throw new System.Exception("Error CKB.Write(L) modeL9 ListByte len0=" + len0.ToString());
                        }
                        int len1 = l1.Count;
                        if (len1 > 8 || len1 == 0)
                        {
                            throw new System.Exception("Error CKB.Write(L) modeL9 ListByte len1=" + len1.ToString());
                        }
                        // The first count minus one goes in bits 2–4 and the second in bits 5–7.
                        // For example, lengths 3 and 8 give 8 | 224, so the header is 233,
                        // followed by 11 bytes, first list first.
                        a |= (byte)((len0 - 1) << 2);
                        a |= (byte)((len1 - 1) << 5);
                        Stream.Write(l0.ToArray());
                        Stream.Write(l1.ToArray());
                    }
                    else
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL9 List<List<byte>>.Count != 2");
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL9 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL10)
            {
                // modeL10 packs exactly three byte sub-lists of 1 to 4 bytes each, with all three
                // counts in the header.
                if (L.Payload is List<List<byte>>)
                {
                    if ((L.Payload as List<List<byte>>).Count == 3)
                    {
                        List<byte> l0 = (L.Payload as List<List<byte>>)[0];
                        List<byte> l1 = (L.Payload as List<List<byte>>)[1];
                        List<byte> l2 = (L.Payload as List<List<byte>>)[2];
                        int len0 = l0.Count;
                        if (len0 > 4 || len0 == 0)
                        {
                            throw new System.Exception("Error CKB.Write(L) modeL10 ListByte len0=" + len0.ToString());
                        }
                        int len1 = l1.Count;
                        if (len1 > 4 || len1 == 0)
                        {
                            throw new System.Exception("Error CKB.Write(L) modeL10 ListByte len1=" + len1.ToString());
                        }
                        int len2 = l2.Count;
                        if (len2 > 4 || len2 == 0)
                        {
                            throw new System.Exception("Error CKB.Write(L) modeL10 ListByte len2=" + len2.ToString());
                        }
                        // The counts minus one take two bits each, in bits 2–3, 4–5 and 6–7. For
                        // example, lengths 1, 4 and 2 give 0 | 48 | 64, so the header is 113,
                        // followed by 7 bytes.
                        a |= (byte)((len0 - 1) << 2);
                        a |= (byte)((len1 - 1) << 4);
                        a |= (byte)((len2 - 1) << 6);
                        Stream.Write(l0.ToArray());
                        Stream.Write(l1.ToArray());
                        Stream.Write(l2.ToArray());
                    }
                    else
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL10 List<List<byte>>.Count != 3");
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL10 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL13)
            {
                // modeL13 holds 1 to 32 bytes or ushorts. Bit 2 selects ushort, and the count
                // minus one fills bits 3–7, up to 31 << 3 = 248.
                if (L.Payload is List<byte>)
                {
                    List<byte> l = (List<byte>)L.Payload;
                    int len = l.Count;
                    if (len > 32 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL13 ListByte len=" + len.ToString());
                    }
                    // For example, 5 bytes give 4 << 3 = 32, so the header is 33 with bit 2 clear.
                    a |= (byte)((len - 1) << 3);
                    Stream.Write(l.ToArray());
                }
                else if (L.Payload is List<ushort>)
                {
                    a |= (byte)(1 << 2);
                    List<ushort> l = (List<ushort>)L.Payload;
                    int len = l.Count;
                    if (len > 32 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) modeL13 ListUInt16 len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 3);
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt16(l[i]);
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL13 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL14)
            {
                // modeL14 holds up to 16 elements, with type codes in bits 2–3: 01 byte, 10
                // ushort, 11 float, 00 double. The count minus one fills bits 4–7.
                if (L.Payload is List<byte>)
                {
                    a |= (byte)(1 << 2);
                    List<byte> l = (List<byte>)L.Payload;
                    int len = l.Count;
                    if (len > 16 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListByte len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 4);
                    Stream.Write(l.ToArray());
                }
                else if (L.Payload is List<ushort>)
                {
                    a |= (byte)(1 << 3);
                    List<ushort> l = (List<ushort>)L.Payload;
                    int len = l.Count;
                    if (len > 16 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListUInt16 len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 4);
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt16(l[i]);
                    }
                }
                else if (L.Payload is List<float>)
                {
                    a |= (byte)((1 << 3) | (1 << 2));
                    List<float> l = (List<float>)L.Payload;
                    int len = l.Count;
                    if (len > 16 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListFloat len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 4);
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteSingle(l[i]);
                    }
                }
                else if (L.Payload is List<Double>)
                {
                    // Doubles leave bits 2–3 at 00 and take eight bytes each.
                    List<Double> l = (List<Double>)L.Payload;
                    int len = l.Count;
                    if (len > 16 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListDouble len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 4);
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteDouble(l[i]);
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL14 L.l=" + L.Payload.GetType());
                }
            }
            else if ((mode & 0xf0) == TORRORIO.AttributeReader.modeL15)
            {
                // modeL15 has the same header as modeL14, but code 11 means uint and 00 means
                // ulong. Every element is fixed width.
                if (L.Payload is List<byte>)
                {
                    a |= (byte)(1 << 2);
                    List<byte> l = (List<byte>)L.Payload;
                    int len = l.Count;
                    if (len > 16 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListByte len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 4);
                    Stream.Write(l.ToArray());
                }
                else if (L.Payload is List<ushort>)
                {
                    a |= (byte)(1 << 3);
                    List<ushort> l = (List<ushort>)L.Payload;
                    int len = l.Count;
                    if (len > 16 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListUInt16 len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 4);
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt16(l[i]);
                    }
                }
                else if (L.Payload is List<UInt32>)
                {
                    a |= (byte)((1 << 3) | (1 << 2));
                    List<UInt32> l = (List<UInt32>)L.Payload;
                    int len = l.Count;
                    if (len > 16 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListUInt32 len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 4);
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt32(l[i]);
                    }
                }
                else if (L.Payload is List<UInt64>)
                {
                    List<UInt64> l = (List<UInt64>)L.Payload;
                    int len = l.Count;
                    if (len > 16 || len == 0)
                    {
                        throw new System.Exception("Error CKB.Write(L) ListUInt64 len=" + len.ToString());
                    }
                    a |= (byte)((len - 1) << 4);
                    for (int i = 0; i < len; ++i)
                    {
                        Stream.WriteUInt64(l[i]);
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.Write(L) modeL15 L.l=" + L.Payload.GetType());
                }
            }
            else
            {
                // A high nibble of mode that names no list layout throws, after the placeholder
                // header byte has already been written.
                throw new System.Exception("Error CKB.Write(L) mode=" + Convert.ToString(mode,16));
            }

            // Writes the completed header value over the placeholder saved at headerPos.
            Stream.SetByte(a,headerPos);

            // Records on the node the stream position of its header byte.
            L.Position3 = headerPos;

            return;
        }

        /// <summary>
        /// Overwrites a one-byte value inside an attribute record at pos, where the offset from the
        /// header depends on the attribute mode in the low nibble of mode. Modes with no such slot
        /// throw. The header is read and checked first, so the write lands only inside a record
        /// whose header matches.
        /// </summary>
        public void RewriteA(long pos, byte a)
        {
            Stream.Position = pos;
            // Reading the header moves the stream past it, so the Skip and Write calls below count
            // from the byte after it.
            byte A = Stream.ReadByte();
            // Bits 0–1 of the header must hold KindAttribute. Any other kind throws before
            // anything is written.
            if((A & 0x3) != KindAttribute)
            {
                throw new System.Exception("Error CKB.RewriteA c1N7_A_ != c_N7(" + (A & 0x3).ToString() + ")");
            }

            if ((mode & 0xf) == modeA0)
            {
                // In modeA0, header bits 5–7 must be 001, the tag for a one-byte value. The byte[]
                // overload rejects that same tag.
                if ((A & ((byte)7 << 5)) != ((byte)1 << 5))
                {
                    throw new System.Exception("Error CKB.RewriteA byte modeA0");
                }
                // The value byte comes directly after the header in this layout.
                Stream.WriteByte(a);
                return;
            }
            else if ((mode & 0xf) == modeA1)
            {
                // modeA1 has no one-byte value slot to rewrite.
                throw new System.Exception("Error CKB.RewriteA byte modeA1");
            }
            else if ((mode & 0xf) == modeA7)
            {
                // In modeA7 the value byte lies three bytes past the header.
                Stream.Skip(3);
                Stream.WriteByte(a);
                return;
            }
            else if ((mode & 0xf) == modeA9)
            {
                throw new System.Exception("Error CKB.RewriteA byte modeA9");
            }
            else if ((mode & 0xf) == modeA14)
            {
                // In modeA14 the value byte lies two bytes past the header.
                Stream.Skip(2);
                Stream.WriteByte(a);
                return;
            }
            else if ((mode & 0xf) == modeA15)
            {
                throw new System.Exception("Error CKB.RewriteA byte modeA15");
            }
            else
            {
                throw new System.Exception("Error CKB.RewriteA(pos, byte) mode=" + Convert.ToString(mode, 16));
            }
        }
        
        /// <summary>
        /// Overwrites a byte array inside an attribute record without changing its size. The stored
        /// length must equal a.Length, so the bytes that follow the record stay where they are.
        /// Only modeA0 and modeA9 support this, and every other mode throws.
        /// </summary>
        public void RewriteA(long pos, byte[] a)
        {
            Stream.Position = pos;
            byte A = Stream.ReadByte();
            if ((A & 0x3) != KindAttribute)
            {
                throw new System.Exception("Error CKB.RewriteA c1N7_A_ != c_N7(" + (A & 0x3).ToString() + ")");
            }

            if ((mode & 0xf) == modeA0)
            {
                // Tag 1 marks a one-byte value, which an array cannot replace.
                if ((A & ((byte)7 << 5)) == ((byte)1 << 5))
                {
                    throw new System.Exception("Error CKB.RewriteA byte[] to byte modeA0");
                }
                // A null array matches only tag 7, which has no payload, so nothing is written.
                if (a == null)
                {
                    if ((A & ((byte)7 << 5)) != ((byte)7 << 5))
                    {
                        throw new System.Exception("Error CKB.RewriteA null modeA0");
                    }
                    return;
                }
                else if (a.Length == 0)
                {
                    // An empty array must match tag 0, and there are no bytes to write.
                    if ((A & ((byte)7 << 5)) != ((byte)0 << 5))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[0] modeA0");
                    }
                    return;
                }
                else if (a.Length < (1 << 8))
                {
                    // Tags 2 to 6 give length fields of 1 to 5 bytes. Each step checks the tag and
                    // then reads the stored length, which must equal a.Length. For example, a
                    // 300-byte array needs tag 3 and a UInt16 holding 300.
                    if ((A & ((byte)7 << 5)) != ((byte)2 << 5))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                    if ((((byte)a.Length) != (Stream.ReadByte())))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                }
                else if (a.Length < (1 << 16))
                {
                    if ((A & ((byte)7 << 5)) != ((byte)3 << 5))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                    if (((ushort)a.Length) != (Stream.ReadUInt16()))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                }
                else if (a.Length < (1 << 24))
                {
                    if ((A & ((byte)7 << 5)) != ((byte)4 << 5))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                    if (((int)a.Length) != (int)Stream.ReadUInt24())
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                }
                else if (a.Length < (1L << 32))
                {
                    if ((A & ((byte)7 << 5)) != ((byte)5 << 5))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                    if (((int)a.Length) != (int)Stream.ReadUInt32())
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                }
                else if (a.Length < (1L << 40))
                {
                    if ((A & ((byte)7 << 5)) != ((byte)6 << 5))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                    if (((long)a.Length) != (long)Stream.ReadUInt40())
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA0 a.Length=" + a.Length.ToString());
                    }
                }
                else
                {
                    throw new System.Exception("Error CKB.RewriteA byte[] modeA0 too long");
                }
                // The length read has left the stream at the start of the old payload, which the
                // new bytes now overwrite.
                Stream.Write(a);
                return;
            }
            else if ((mode & 0xf) == modeA1)
            {
                // modeA1 and modeA7 records have no array payload to overwrite.
                throw new System.Exception("Error CKB.RewriteA byte[] modeA1");
            }
            else if ((mode & 0xf) == modeA7)
            {
                throw new System.Exception("Error CKB.RewriteA byte[] modeA7");
            }
            else if ((mode & 0xf) == modeA9)
            {
                // Bit 7 marks a two-byte length, so a clear bit 7 is wrong only for a long array.
                if ((A & ((byte)1 << 7)) == 0 && a.Length >= (1 << 8))
                {
                    throw new System.Exception("Error CKB.RewriteA byte[] to byte modeA9");
                }
                // Two bytes lie between the header and the length field in this layout.
                Stream.Skip(2);
                // Arrays shorter than 256 bytes need bit 7 clear and a one-byte length. For
                // example, a 40-byte array needs the byte after the skipped pair to read 40.
                if (a.Length < (1 << 8))
                {
                    if ((A & ((byte)1 << 7)) != 0)
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA9 a.Length=" + a.Length.ToString());
                    }
                    if (((byte)a.Length) != (Stream.ReadByte()))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA9 a.Length=" + a.Length.ToString());
                    }
                }
                else
                {
                    // Longer arrays need bit 7 set and a UInt16 length equal to a.Length.
                    if ((A & ((byte)1 << 7)) != ((byte)1 << 7))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA9 a.Length=" + a.Length.ToString());
                    }
                    if (((ushort)a.Length) != (Stream.ReadUInt16()))
                    {
                        throw new System.Exception("Error CKB.RewriteA byte[] modeA9 a.Length=" + a.Length.ToString());
                    }
                }
                // Overwrites the old payload that follows the checked length field.
                Stream.Write(a);
                return;
            }
            else if ((mode & 0xf) == modeA14)
            {
                // modeA14 and modeA15 have no array slot here and throw.
                throw new System.Exception("Error CKB.RewriteA byte[] modeA14");
            }
            else if ((mode & 0xf) == modeA15)
            {
                throw new System.Exception("Error CKB.RewriteA byte[] modeA15");
            }
            else
            {
                // Any other attribute mode throws, with the mode shown in hexadecimal.
                throw new System.Exception("Error CKB.RewriteA(pos, byte[]) mode=" + Convert.ToString(mode, 16));
            }

        }
    }
}
