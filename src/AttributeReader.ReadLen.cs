/*
 * Works out how many bytes an encoded item takes, starting from its header byte. The low two bits
 * of the header pick a family (0, 2, 3, or 1 through the default branch). A nibble of the mode
 * field then picks that family's layout: bits 0-3 for the first, 8-11 for the second, 12-15 for
 * the third and 4-7 for the default. Some layouts pack the length into spare header bits plus one
 * to four extra bytes. Others walk the item: ReadLenAttr helpers skip a length-prefixed attribute
 * block, ReadLen is called again on each child, and the stream is then reset to a saved position.
 * GetType builds an empty node object from the same header bits, and the last two bytes of the
 * stream hold a 16-bit value that GetMode returns.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public partial class TORRORIO
{
    public sealed partial class AttributeReader : IDisposable
    {
        #region ReadLen(byte c_N7)
        /// <summary>
        /// Called with a header byte that has already been read, so Stream.Position is just past
        /// it. Fixed-width branches leave the position after the extra bytes they read. Walking
        /// branches restore it to the saved lstart. An unrecognised mode nibble throws.
        /// </summary>
        private long ReadLen(byte c_N7)
        {
            switch (c_N7 & 0x3)
            {
                case 0:
                    //A
                    if ((mode & 15) == 0)
                    {
                        // The walking layout saves its start, counts the header byte (+1) plus the
                        // attribute block, whose selector sits in header bits 5-7, and then takes
                        // the child count N from header bits 2-4, so N is 0 to 7.
                        long lstart = Stream.Position;
                        long l = ReadLenAttrA(c_N7) + 1;
                        long pos = Stream.Position;

                        var N = (c_N7 & 0x1c) >> 2;
                        for (int i = 0; i < N; i++)
                        {
                            // Each child begins at pos with its own header byte, and ReadLen's
                            // result includes that header. Adding d to pos gives the next child's
                            // start, and setting Position explicitly undoes whatever position the
                            // nested call left behind.
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        // Puts the stream back just after this item's header, so the caller still
                        // moves past the whole item by using the returned length.
                        Stream.Position = lstart;
                        return l;
                    }
                    else if ((mode & 15) == 1)
                    {//read 16bit because of 3bit patch
                        // The 16-bit value is combined with header bits 2-7 shifted left 14
                        // without first being shifted down, so header bit 2 lands at value bit 16.
                        // For example, header 0x04 with a stored 0x0010 gives 0x10010.
                        return Stream.ReadUInt16() | (((long)c_N7 & 0xfc) << 14);
                    }
                    else if ((mode & 15) == 7)
                    {
                        // Header bits 2-7 are placed at value bits 24-29 above the 24-bit read.
                        return Stream.ReadUInt24() | (((long)c_N7 & 0xfc) << 22);
                    }
                    else if ((mode & 15) == 9)
                    {//read 16bit because of 3bit patch
                        // Only header bits 2-6 are used here, which leaves bit 7 out of the
                        // length.
                        return Stream.ReadUInt16() | (((long)c_N7 & 0x7c) << 14);
                    }
                    else if ((mode & 15) == 14)
                    {//read 16bit because of 2bit patch
                        return Stream.ReadUInt16() | (((long)c_N7 & 0xfc) << 14);
                    }
                    else if ((mode & 15) == 15)
                    {
                        long lstart = Stream.Position;
                        long pos = Stream.Position;

                        // This layout has no attribute block: all of header bits 2-7 are the child
                        // count (0 to 63), and l starts at 1 for the header byte alone.
                        var N = (c_N7 & 0xfc) >> 2;
                        long l = 1;
                        for (int i = 0; i < N; i++)
                        {
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        Stream.Position = lstart;
                        return l;
                    }
                    else
                    {
                        throw new Exception("Error CKB.ReadLen(byte c_N7) A mode=" + Convert.ToString(mode, 16));
                    }
                case 2:
                    //C
                    if ((mode & 0xf00) == 0x100)
                    {
                        // Only header bits 4-7 are used, and they land at value bits 24-27; header
                        // bits 2-3 do not count toward the length.
                        return Stream.ReadUInt24() | (((long)c_N7 & 0xf0) << 20);
                    }
                    else if ((mode & 0xf00) == 0xb00)
                    {
                        return Stream.ReadUInt24() | (((long)c_N7 & 0xfc) << 22);
                    }
                    else if ((mode & 0xf00) == 0xc00)
                    {
                        long lstart = Stream.Position;
                        // A second byte acts as the attribute map for ReadLenAttrC, and +2 counts
                        // the header and that map byte. Header bits 2-7 then give up to 63
                        // children.
                        long l = ReadLenAttrC(Stream.ReadByte()) + 2;
                        long pos = Stream.Position;
                        var N = (c_N7 & 0xfc) >> 2;
                        for (int i = 0; i < N; i++)
                        {
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        Stream.Position = lstart;
                        return l;
                    }
                    else if ((mode & 0xf00) == 0xd00)
                    {
                        return Stream.ReadUInt16() | (((long)c_N7 & 0xfc) << 14);
                    }
                    else if ((mode & 0xf00) == 0xf00)
                    {
                        // The 32-bit read uses header bits 2-7 at value bits 32-37, so the result
                        // can exceed 32 bits.
                        return Stream.ReadUInt32() | (((long)c_N7 & 0xfc) << 30);
                    }
                    else
                    {
                        throw new Exception("Error CKB.ReadLen(byte c_N7) C mode=" + Convert.ToString(mode, 16));
                    }
                case 3:
                    //R
                    if ((mode & 0xf000) == 0x0000)
                    {
                        long lstart = Stream.Position;
                        long l = ReadLenAttrR(c_N7) + 1;
                        long pos = Stream.Position;
                        // Same walk as the mode-0 first-family layout: attribute selector in
                        // header bits 5-7 and child count in bits 2-4.
                        var N = (c_N7 & 0x1c) >> 2;
                        for (int i = 0; i < N; i++)
                        {
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        Stream.Position = lstart;
                        return l;
                    }
                    else if ((mode & 0xf000) == 0x1000)
                    {
                        return Stream.ReadUInt16() | (((long)c_N7 & 0xfc) << 14);
                    }
                    else if ((mode & 0xf000) == 0x2000)
                    {
                        // lstart is one byte past the current position, so the restore at the end
                        // lands after the first count byte, not right after the header.
                        long lstart = Stream.Position + 1;
                        // The child count takes the next byte shifted left one, plus header bit 2
                        // as its lowest bit. The byte length takes the following byte shifted left
                        // five, plus header bits 3-7. For example, header 0x0F and bytes 02, 00
                        // give 5 children and a 1-byte block, so l starts at 4.
                        int countI16 = Stream.ReadByte() << 1;
                        countI16 |= (c_N7 & 0x4) >> 2;

                        long bytelength = Stream.ReadByte() << 5;
                        bytelength |= (c_N7 & 0xf8) >> 3;
                        // The +3 counts the header and the two count bytes. The block of
                        // bytelength bytes is skipped unparsed before the children are walked.
                        long l = bytelength + 3;
                        Stream.Skip(bytelength); //jump I16 data

                        long pos = Stream.Position;
                        for (int i = 0; i < countI16; i++)
                        {
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        Stream.Position = lstart;
                        return l;
                    }
                    else if ((mode & 0xf000) == 0x3000)
                    {
                        long lstart = Stream.Position;
                        // The attribute selector is header bit 7, read by ReadLenAttr3, and the
                        // child count is bits 2-6, so N is 0 to 31.
                        long l = ReadLenAttrR(c_N7) + 1;
                        long pos = Stream.Position;
                        var N = (c_N7 & 0x7c) >> 2;
                        for (int i = 0; i < N; i++)
                        {
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        Stream.Position = lstart;
                        return l;
                    }
                    else if ((mode & 0xf000) == 0x4000)
                    {
                        long lstart = Stream.Position + 1;
                        // Here the whole next byte is the child count, and the byte length is the
                        // following byte shifted left six plus header bits 2-7; lstart again lands
                        // after the first extra byte.
                        int countI16 = Stream.ReadByte();

                        long bytelength = Stream.ReadByte() << 6;
                        bytelength |= (c_N7 & 0xfc) >> 2;
                        long l = bytelength + 3;
                        Stream.Skip(bytelength); //jump I16 data

                        long pos = Stream.Position;
                        for (int i = 0; i < countI16; i++)
                        {
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        Stream.Position = lstart;
                        return l;
                    }
                    else if ((mode & 0xf000) == 0x5000)
                    {
                        long lstart = Stream.Position;
                        // ReadLenAttr5 ignores the map and always reads a one-byte-prefixed block,
                        // so all of header bits 2-7 are free for the child count.
                        long l = ReadLenAttrR(c_N7) + 1;
                        long pos = Stream.Position;
                        var N = (c_N7 & 0xfc) >> 2;
                        for (int i = 0; i < N; i++)
                        {
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        Stream.Position = lstart;
                        return l;
                    }
                    else if ((mode & 0xf000) == 0x6000)
                    {
                        long lstart = Stream.Position;
                        // The attribute prefix width comes from header bit 7 through
                        // ReadLenAttrR6, and the child count comes from bits 2-6.
                        long l = ReadLenAttrR6(c_N7) + 1;
                        long pos = Stream.Position;
                        var N = (c_N7 & 0x7c) >> 2;
                        for (int i = 0; i < N; i++)
                        {
                            long d = ReadLen(Stream.ReadByte());
                            l += d;
                            pos += d;
                            Stream.Position = pos;
                        }
                        Stream.Position = lstart;
                        return l;
                    }
                    else if ((mode & 0xf000) == 0x7000)
                    {
                        return Stream.ReadUInt24() | (((long)c_N7 & 0x7c) << 22);
                    }
                    else if ((mode & 0xf000) == 0x8000)
                    {
                        return Stream.ReadUInt16() | (((long)c_N7 & 0xfc) << 14);
                    }
                    else if ((mode & 0xf000) == 0x9000)
                    {
                        return Stream.ReadUInt16() | (((long)c_N7 & 0x7c) << 14);
                    }
                    else if ((mode & 0xf000) == 0xa000)
                    {
                        return Stream.ReadUInt16() | (((long)c_N7 & 0x7c) << 14); //0x7e+1bit
                    }
                    else if ((mode & 0xf000) == 0xb000)
                    {
                        // Only header bits 2-5 are used, so bits 6 and 7 do not contribute to the
                        // length.
                        return Stream.ReadUInt16() | (((long)c_N7 & 0x3c) << 14);
                    }
                    else if ((mode & 0xf000) == 0xc000)
                    {
                        // One extra byte forms the low 8 bits, and header bits 2-7 land at value
                        // bits 8-13. For example, header 0x07 followed by 0x05 gives 5 | 0x100 =
                        // 261.
                        return Stream.ReadByte() | (((long)c_N7 & 0xfc) << 6);
                    }
                    else if ((mode & 0xf000) == 0xd000)
                    {
                        return Stream.ReadByte() | (((long)c_N7 & 0xfc) << 6);
                    }
                    else if ((mode & 0xf000) == 0xe000)
                    {
                        return Stream.ReadUInt16() | (((long)c_N7 & 0xfc) << 14);
                    }
                    else if ((mode & 0xf000) == 0xf000)
                    {
                        return Stream.ReadUInt24() | (((long)c_N7 & 0x3c) << 22);
                    }
                    else
                    {
                        throw new Exception("Error CKB.ReadLen(byte c_N7) R mode=" + Convert.ToString(mode, 16));
                    }
                default:
                    //L
                    if ((mode & 0xf0) == 0x00)
                    {
                        // In this layout the length is 2 or 3 bytes depending only on header bit
                        // 2; no further bytes are read.
                        int l = 1;
                        if ((c_N7 & 0x4) == 0)
                            l += 1;
                        else
                            l += 2;
                        return l;
                    }
                    else if ((mode & 0xf0) == 0x10)
                    {
                        // The count is header bits 2-7 plus one, multiplied by 4 bytes, plus the
                        // header. For example, header 0x05 gives (1+1)*4+1 = 9.
                        int l = (((c_N7 >> 2) + 1) * 4) + 1;
                        return l;
                    }

                    else if ((mode & 0xf0) == 0x50)
                    {
                        // When header bit 7 is set, the count takes header bits 3-6 as its bits
                        // 8-11 and the next byte as its low bits, then adds one, and the final +2
                        // counts the header and the extra byte. Without bit 7 the count is bits
                        // 3-6 plus one (1 to 16) and only the header is added.
                        int u = 0;
                        if ((c_N7 & 0x80) == 0x80)
                        {
                            u = (c_N7 & 0x78) << 5;
                            u |= Stream.ReadByte();
                            u++;

                            if ((c_N7 & 4) == 4)
                            {//mulit byte
                                // For counts above 2, the next TreeNode.DivRem(u, 8) bytes are
                                // read without consuming them, and their TreeNode.CountBit1 total
                                // plus that same byte count is added to u; counts of 1 or 2 are
                                // simply doubled.
                                if (u > 2)
                                {
                                    long pos = Stream.Position;
                                    u += TreeNode.CountBit1(Stream.Read(TreeNode.DivRem(u, 8))) + TreeNode.DivRem(u, 8);
                                    Stream.Position = pos;
                                }
                                else u *= 2;
                            }
                            return u + 2;
                        }
                        else
                        {
                            u = ((c_N7 & 0x78) >> 3) + 1;

                            if ((c_N7 & 4) == 4)
                            {//mulit byte
                                if (u > 2)
                                {
                                    long pos = Stream.Position;
                                    u += TreeNode.CountBit1(Stream.Read(TreeNode.DivRem(u, 8))) + TreeNode.DivRem(u, 8);
                                    Stream.Position = pos;
                                }
                                else u *= 2;
                            }
                            return u + 1;
                        }
                    }
                    else if ((mode & 0xf0) == 0x60)
                    {
                        int u = 0;
                        if ((c_N7 & 0x80) == 0x80)
                        {
                            // This layout uses only header bits 4-6 for the count's high part
                            // (value bits 8-10), because bits 2-3 now choose the element width
                            // instead of a single flag.
                            u = (c_N7 & 0x70) << 4;
                            u |= Stream.ReadByte();
                            u++;

                            // Header bits 2-3 select the width: 0x8 doubles, 0xC quadruples, 0x0
                            // multiplies by eight, and 0x4 leaves the count unchanged. These are
                            // the same pairs GetType maps to ushort, uint, ulong and byte
                            // payloads.
                            if ((c_N7 & 0xC) == 0x8)
                            {//mulit byte
                                if (u > 2)
                                {
                                    long pos = Stream.Position;
                                    u += TreeNode.CountBit1(Stream.Read(TreeNode.DivRem(u, 8))) + TreeNode.DivRem(u, 8);
                                    Stream.Position = pos;
                                }
                                else u *= 2;
                            }
                            else if ((c_N7 & 0xC) == 0xC)
                            {//mulit byte
                                if (u > 2)
                                {
                                    long pos = Stream.Position;
                                    // For large counts, TreeNode.DivRem(u, 4) bytes are peeked,
                                    // and the added size is weighted by the CountDBit1/2/3 results
                                    // (factors 1, 2, 3 here); the position is restored afterwards.
                                    var bytes = Stream.Read(TreeNode.DivRem(u, 4));
                                    u += bytes.Length + TreeNode.CountDBit1(bytes) + TreeNode.CountDBit2(bytes) * 2 + TreeNode.CountDBit3(bytes) * 3;
                                    Stream.Position = pos;
                                }
                                else u *= 4;
                            }
                            else if ((c_N7 & 0xC) == 0x0)
                            {//mulit byte
                                if (u > 2)
                                {
                                    long pos = Stream.Position;
                                    var bytes = Stream.Read(TreeNode.DivRem(u, 4));
                                    // The eight-byte form weights the same three counts by 1, 3
                                    // and 7 instead.
                                    u += bytes.Length + TreeNode.CountDBit1(bytes) + TreeNode.CountDBit2(bytes) * 3 + TreeNode.CountDBit3(bytes) * 7;
                                    Stream.Position = pos;
                                }
                                else u *= 8;
                            }
                            return u + 2;
                        }
                        else
                        {
                            // Without header bit 7 the count is header bits 4-6 plus one (1 to 8),
                            // and only the header byte is added at the end.
                            u = ((c_N7 & 0x70) >> 4) + 1;
                            if ((c_N7 & 0xC) == 0x8)
                            {//mulit byte
                                if (u > 2)
                                {
                                    long pos = Stream.Position;
                                    u += TreeNode.CountBit1(Stream.Read(TreeNode.DivRem(u, 8))) + TreeNode.DivRem(u, 8);
                                    Stream.Position = pos;
                                }
                                else u *= 2;
                            }
                            else if ((c_N7 & 0xC) == 0xC)
                            {//mulit byte
                                if (u > 2)
                                {
                                    long pos = Stream.Position;
                                    var bytes = Stream.Read(TreeNode.DivRem(u, 4));
                                    u += bytes.Length + TreeNode.CountDBit1(bytes) + TreeNode.CountDBit2(bytes) * 2 + TreeNode.CountDBit3(bytes) * 3;
                                    Stream.Position = pos;
                                }
                                else u *= 4;
                            }
                            else if ((c_N7 & 0xC) == 0x0)
                            {//mulit byte
                                if (u > 2)
                                {
                                    long pos = Stream.Position;
                                    var bytes = Stream.Read(TreeNode.DivRem(u, 4));
                                    u += bytes.Length + TreeNode.CountDBit1(bytes) + TreeNode.CountDBit2(bytes) * 3 + TreeNode.CountDBit3(bytes) * 7;
                                    Stream.Position = pos;
                                }
                                else u *= 8;
                            }
                            return u + 1;
                        }
                    }
                    else if ((mode & 0xf0) == 0x70)
                    {
                        int u = 0;
                        if ((c_N7 & 0x80) == 0x80)
                        {
                            u = (c_N7 & 0x78) << 5;
                            u |= Stream.ReadByte();
                            u++;

                            if ((c_N7 & 4) == 4)
                            {//mulit byte
                                // Unlike the 0x50 layout, this one scales by a fixed factor of two
                                // and peeks no extra bytes.
                                u *= 2;
                            }
                            return u + 2;
                        }
                        else
                        {
                            u = ((c_N7 & 0x78) >> 3) + 1;

                            if ((c_N7 & 4) == 4)
                            {//mulit byte
                                u *= 2;
                            }
                            return u + 1;
                        }
                    }
                    else if ((mode & 0xf0) == 0x80)
                    {
                        // The fixed-factor form of the 0x60 layout: the same count and width bits,
                        // but the size is always count times width plus the header, with no peeked
                        // bytes.
                        int u = 0;
                        if ((c_N7 & 0x80) == 0x80)
                        {
                            u = (c_N7 & 0x70) << 4;
                            u |= Stream.ReadByte();
                            u++;

                            if ((c_N7 & 0xC) == 0x8)
                            {//mulit byte
                                u *= 2;
                            }
                            else if ((c_N7 & 0xC) == 0xC)
                            {//mulit byte
                                u *= 4;
                            }
                            else if ((c_N7 & 0xC) == 0x0)
                            {//mulit byte
                                u *= 8;
                            }
                            return u + 2;
                        }
                        else
                        {
                            u = ((c_N7 & 0x70) >> 4) + 1;
                            if ((c_N7 & 0xC) == 0x8)
                            {//mulit byte
                                u *= 2;
                            }
                            else if ((c_N7 & 0xC) == 0xC)
                            {//mulit byte
                                u *= 4;
                            }
                            else if ((c_N7 & 0xC) == 0x0)
                            {//mulit byte
                                u *= 8;
                            }
                            return u + 1;
                        }
                    }
                    else if ((mode & 0xf0) == 0x90)
                    {
                        // Two 3-bit fields give two sizes of 1 to 8 each. For example, header 0x25
                        // gives a = 2 and b = 2, so the item is 5 bytes including the header.
                        long a = ((c_N7 >> 2) & 0x7) + 1;
                        long b = ((c_N7 >> 5) & 0x7) + 1;
                        return a + b + 1;
                    }
                    else if ((mode & 0xf0) == 0xa0)
                    {
                        // Three 2-bit fields (bits 2-3, 4-5, 6-7) each give 1 to 4 bytes, plus the
                        // header.
                        long a = ((c_N7 >> 2) & 0x3) + 1;
                        long b = ((c_N7 >> 4) & 0x3) + 1;
                        long c = ((c_N7 >> 6) & 0x3) + 1;
                        return a + b + c + 1;
                    }
                    else if ((mode & 0xf0) == 0xd0)
                    {
                        // The count is header bits 3-7 plus one (1 to 32), doubled when bit 2 is
                        // set.
                        int u = (c_N7 >> 3) + 1;

                        if ((c_N7 & 4) == 4)
                        {//mulit byte
                            u *= 2;
                        }
                        return u + 1;
                    }
                    else if ((mode & 0xf0) == 0xe0)
                    {
                        // The count is header bits 4-7 plus one (1 to 16), scaled by the width
                        // pair in bits 2-3 in the same way as the 0x80 layout.
                        int u = ((c_N7 >> 4) & 0xf) + 1;
                        if ((c_N7 & 0xC) == 0x8)
                        {//mulit byte
                            u *= 2;
                        }
                        else if ((c_N7 & 0xC) == 0xC)
                        {//mulit byte
                            u *= 4;
                        }
                        else if ((c_N7 & 0xC) == 0x0)
                        {//mulit byte
                            u *= 8;
                        }
                        return u + 1;
                    }
                    else if ((mode & 0xf0) == 0xf0)
                    {
                        // Computes exactly the same result as the 0xe0 branch.
                        int u = ((c_N7 >> 4) & 0xf) + 1;
                        if ((c_N7 & 0xC) == 0x8)
                        {//mulit byte
                            u *= 2;
                        }
                        else if ((c_N7 & 0xC) == 0xC)
                        {//mulit byte
                            u *= 4;
                        }
                        else if ((c_N7 & 0xC) == 0x0)
                        {//mulit byte
                            u *= 8;
                        }
                        return u + 1;
                    }
                    else
                    {
                        throw new Exception("Error CKB.ReadLen(byte c_N7) L mode=" + Convert.ToString(mode, 16));
                    }
            }
        }
        #endregion

        #region ReadLenAttrX attr+len
        /// <summary>
        /// Reads and skips the attribute blocks described by a map byte and returns the bytes
        /// consumed, counting both prefixes and payloads; the stream is left after the last block.
        /// Any mode other than 0xc00 in bits 8-11 returns 0 and reads nothing.
        /// </summary>
        private long ReadLenAttrC(byte map)
        {
            long l = 0;
            if ((mode & 0xf00) == 0xc00)
            {
                long subl = 0;
                //1.110X,XX00
                int a = (map & 0x3);
                if (a == 1)
                {
                    subl = Stream.ReadByte();
                    l += 1;
                }
                else if (a == 2)
                {
                    subl = Stream.ReadUInt16();
                    l += 2;
                }
                else if (a == 3)
                {
                    subl = Stream.ReadUInt32();
                    l += 4;
                }
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }

                //2.1110,X100
                subl = 0;
                // Map bits 2, 3, 4 and 5 each add one block with a one-byte length prefix, read in
                // that order; a prefix of 0 adds just the prefix byte.
                if ((map & 0x4) == 0x4)
                {
                    subl = Stream.ReadByte();
                    l += 1;
                }
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }

                //3.1111,0X10
                subl = 0;
                if ((map & 0x8) == 0x8)
                {
                    subl = Stream.ReadByte();
                    l += 1;
                }
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }

                //4.1111,X010
                subl = 0;
                if ((map & 0x10) == 0x10)
                {
                    subl = Stream.ReadByte();
                    l += 1;
                }
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }

                //5.1111,XX10
                subl = 0;
                if ((map & 0x20) == 0x20)
                {
                    subl = Stream.ReadByte();
                    l += 1;
                }
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }

                //6.1111,10X1
                subl = 0;
                // Map bits 6-7 select a final prefix of 1, 2 or 4 bytes, in the same way as bits
                // 0-1.
                a = (map & 0xc0);
                if (a == 0x40)
                {
                    subl = Stream.ReadByte();
                    l += 1;
                }
                else if (a == 0x80)
                {
                    subl = Stream.ReadUInt16();
                    l += 2;
                }
                else if (a == 0xc0)
                {
                    subl = Stream.ReadUInt32();
                    l += 4;
                }
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            return l;
        }

        /// <summary>
        /// Picks the attribute reader for the third family's layout. Layouts without a matching
        /// case return 0 and read nothing.
        /// </summary>
        private long ReadLenAttrR(byte map)
        {
            long l = 0;
            if ((mode & 0xf000) == 0x0000)
                l = ReadLenAttr0(map);
            else if ((mode & 0xf000) == 0x1000)
                l = ReadLenAttr1(map);
            else if ((mode & 0xf000) == 0x3000)
                l = ReadLenAttr3(map);
            else if ((mode & 0xf000) == 0x5000)
                l = ReadLenAttr5();
            return l;
        }

        /// <summary>
        /// Only mode 0 of the first family has an attribute block; every other mode returns 0.
        /// </summary>
        private long ReadLenAttrA(byte map)
        {
            long l = 0;
            if ((mode & 0x0f) == 0x00)
                l = ReadLenAttr0(map);
            return l;
        }

        /// <summary>
        /// Map bits 5-7 select the block. 0x20 is one fixed byte, and 0x40 through 0xc0 use a
        /// length prefix of 1 to 5 bytes followed by that many payload bytes. A value of 0 or 0xe0
        /// matches no branch, so nothing is read and 0 is returned.
        /// </summary>
        private long ReadLenAttr0(byte map)
        {
            long l = 0;
            long subl = 0;

            if ((map & 0xe0) != 0)
            {
                if ((map & 0xe0) == 0x20)
                {
                    Stream.Skip(1);
                    l += 1;
                }
                else if ((map & 0xe0) == 0x40)
                {
                    // For example, map 0x40 followed by the byte 03 skips three payload bytes and
                    // returns 4.
                    subl = Stream.ReadByte();
                    l += 1;
                    if (subl != 0)
                    {
                        Stream.Skip(subl);
                        l += subl;
                    }
                }
                else if ((map & 0xe0) == 0x60)
                {
                    subl = Stream.ReadUInt16();
                    l += 2;
                    if (subl != 0)
                    {
                        Stream.Skip(subl);
                        l += subl;
                    }
                }
                else if ((map & 0xe0) == 0x80)
                {
                    subl = Stream.ReadUInt24();
                    l += 3;
                    if (subl != 0)
                    {
                        Stream.Skip(subl);
                        l += subl;
                    }
                }
                else if ((map & 0xe0) == 0xa0)
                {
                    subl = Stream.ReadUInt32();
                    l += 4;
                    if (subl != 0)
                    {
                        Stream.Skip(subl);
                        l += subl;
                    }
                }
                else if ((map & 0xe0) == 0xc0)
                {
                    subl = (long)Stream.ReadUInt40();
                    l += 5;
                    if (subl != 0)
                    {
                        Stream.Skip(subl);
                        l += subl;
                    }
                }
            }

            return l;
        }
        /// <summary>
        /// Map bits 6-7 select the block: 0 is one fixed byte, and 0x40, 0x80 and 0xc0 use 1-, 2-
        /// and 3-byte length prefixes.
        /// </summary>
        private long ReadLenAttr1(byte map)
        {
            long l = 0;
            long subl = 0;
            if ((map & 0xc0) == 0)
            {
                Stream.Skip(1);
                l += 1;
            }
            else if ((map & 0xc0) == 0x40)
            {
                subl = Stream.ReadByte();
                l += 1;
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            else if ((map & 0xc0) == 0x80)
            {
                subl = Stream.ReadUInt16();
                l += 2;
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            else
            {
                subl = Stream.ReadUInt24();
                l += 3;
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            return l;
        }
        /// <summary>
        /// Map bit 7 clear means one fixed byte; set means a one-byte length prefix followed by
        /// that many bytes.
        /// </summary>
        private long ReadLenAttr3(byte map)
        {
            long l = 0;
            long subl = 0;
            if ((map & 0x80) == 0)
            {
                Stream.Skip(1);
                l += 1;
            }
            else
            {
                subl = Stream.ReadByte();
                l += 1;
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            return l;
        }
        /// <summary>
        /// Always one length byte followed by that many bytes, so the result ranges from 1 to 256.
        /// </summary>
        private long ReadLenAttr5()
        {
            long l = 0;
            long subl = 0;

            subl = Stream.ReadByte();
            l += 1;
            if (subl != 0)
            {
                Stream.Skip(subl);
                l += subl;
            }

            return l;
        }
        /// <summary>
        /// Map bit 7 chooses between a one-byte and a two-byte length prefix; each adds its prefix
        /// width plus the payload.
        /// </summary>
        private long ReadLenAttrR6(byte map)
        {
            long l = 0;

            long subl = 0;
            if ((map & 0x80) == 0)
            {
                subl = Stream.ReadByte();
                l += 1;
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            else
            {
                subl = Stream.ReadUInt16();
                l += 2;
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            return l;
        }
        /// <summary>
        /// The same as ReadLenAttrR6, but the choice is made by map bit 6.
        /// </summary>
        private long ReadLenAttrR7(byte map)
        {
            long l = 0;

            long subl = 0;
            if ((map & 0x40) == 0)
            {
                subl = Stream.ReadByte();
                l += 1;
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            else
            {
                subl = Stream.ReadUInt16();
                l += 2;
                if (subl != 0)
                {
                    Stream.Skip(subl);
                    l += subl;
                }
            }
            return l;
        }
        #endregion

        /// <summary>
        /// Setting Stream to null after disposing it makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (Stream != null)
            {
                Stream.Dispose();
                Stream = null;
            }
        }
        /// <summary>
        /// Peeks the header byte at p through GetByte, which leaves Stream.Position unchanged.
        /// </summary>
        public object GetType(long p)
        {
            return GetType(Stream.GetByte(p));
        }

        /// <summary>
        /// Builds an empty node whose kind follows the header's low two bits. For the low-bits-1
        /// case, header bits 2-3 choose the list element type: 0 for ulong, 4 for byte, 8 for
        /// ushort, and 12 for uint through the final return. For the low-bits-3 case, bit 7 chooses
        /// between a single byte value and an empty byte array.
        /// </summary>
        public static object GetType(byte b)
        {
            switch (b & 3)
            {
                case 2:
                    return new TreeNode();
                case 0:
                    return new TreeNode.Neuron();
                case 3:
                    if ((b & 128) == 0)
                        return new TreeNode.RawAttribute() { Value = (byte)0 };
                    return new TreeNode.RawAttribute() { Value = new byte[0] };

                default:
                    if ((b & 12) == 0)
                        return new TreeNode.ListNode() { Payload = new List<ulong>() };
                    else if ((b & 12) == 4)
                        return new TreeNode.ListNode() { Payload = new List<byte>() };
                    else if ((b & 12) == 8)
                        return new TreeNode.ListNode() { Payload = new List<ushort>() };
                    return new TreeNode.ListNode() { Payload = new List<uint>() };
            }
        }

        #region AttributeReader
        /// <summary>
        /// The stream must hold at least two bytes. The last two are read as a 16-bit value at
        /// Length - 2 without moving the position; for example, a 10-byte stream reads offsets 8
        /// and 9.
        /// </summary>
        public int GetMode()
        {
            if (Stream.Length == 0)
                throw new Exception("Error CKB.GetMode As.Length == 0");
            if (Stream.Length == 1)
                throw new Exception("Error CKB.GetMode As.Length == 1");
            return Stream.GetUInt16(Stream.Length - 2);
        }

        //ver.0.5
        //Neuron Layer
        public TreeNode GetLstLayer()
        {
            return GetLstC(0);
        }
        public TreeNode GetLstReceptorAneuron()
        {
            // Uses the Id of the first entry in the LstC list of the node that GetLstC(0) returns,
            // so that list needs at least one entry.
            return GetLstA(GetLstLayer().LstC[0].Id);
        }
        public TreeNode GetLstEffectorAneuron()
        {
            // The list is fetched once and reused, and its last entry's Id is passed to GetLstA.
            var lstlayer = GetLstLayer();
            return GetLstA(lstlayer.LstC[lstlayer.LstC.Count - 1].Id);
        }
        public TreeNode GetLstAneuron(int layer)
        {
            // layer indexes straight into LstC, so it must be between 0 and LstC.Count - 1.
            return GetLstA(GetLstLayer().LstC[layer].Id);
        }
        #endregion
    }
}
