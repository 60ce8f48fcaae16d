public partial class TORRORIO
{
    public sealed partial class AttributeReader : System.IDisposable
    {
        /// <summary>
        /// Overwrites, in place, the payload of the leaf whose header byte K sits at pos with the
        /// bytes in l. Bits 4..7 of mode decide how the header's type bits and length field are
        /// laid out. l.Count must equal the length that is already encoded, either in K alone or in
        /// K plus one extra length byte. The header itself is never rewritten here, so it stays in
        /// agreement with the new data. Any mismatch throws before a single byte is written.
        /// </summary>
        public void RewriteL(long pos, System.Collections.Generic.List<byte> l)
        {
            {
                // The writes below start wherever reading K leaves the stream. In the long forms,
                // the extra length byte is also read first. So these reads must come first, and
                // nothing may move Stream.Position between them and the write.
                Stream.Position = pos;
                // K is the header byte. Bits 0..1 are checked against KindLeaf below, and the
                // remaining bits carry the type marker and length, which each mode lays out
                // differently.
                byte K = Stream.ReadByte();
                // The two low bits of the header give the node kind. Only a leaf can be rewritten,
                // and the exception reports the kind that was found instead.
                if ((K & 0b11) != KindLeaf)
                    throw new System.Exception(
                        "Error CKB.RewriteL ListByte c1N7_L_ != c_N7(" + (K & 0b11) + ")");
                // Only bits 4..7 of mode select the branch, so its other bits have no effect here.
                // Modes 1, 9 and 10 do not accept a plain byte list and always throw.
                if ((mode & 0x00F0U) == modeL0)
                {
                    // In this mode a byte list is marked by header bit 2 being clear.
                    if ((K & 0b100) == 0)
                        // [0][C1][NULL]
                    {
                        // Exactly one element is allowed, so an empty list or a longer one throws.
                        if (l.Count == 1)
                        {
                            // Header bits 3..7 must all be zero. In the 16-bit overload those same
                            // bits carry the top five bits of a value. A non-zero field therefore
                            // cannot be replaced by a single byte without changing the header,
                            // which this method never does.
                            if ((K & 0xF8U) == 0)
                                Stream.Write(l.ToArray());
                            else
                                throw new System.Exception(
                                    "Error CKB.RewriteL ListByte modeL0");
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListByte modeL0 len=1/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListByte modeL0");
                }
                else if ((mode & 0x00F0U) == modeL1)
                {
                    // Byte lists are not rewritable in mode 1, so the call always throws.
                    throw new System.Exception(
                        "Error CKB.RewriteL ListByte modeL1");
                }
                else if ((mode & 0x00F0U) == modeL5)
                {
                    // Bit 2 must be clear for a byte list here, whereas the 16-bit overload of
                    // this mode expects it set.
                    if ((K & 0b100) == 0)
                        // [00001]111  [01]111112  [01]111.11
                    {
                        // The length is stored minus one. With bit 7 clear, bits 3..6 hold it
                        // directly, giving 1..16 bytes. With bit 7 set, those four bits become
                        // bits 8..11 and the next stream byte supplies bits 0..7, giving 1..4096.
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            // Example: bits 3..6 = 0b0010 give 0x10 << 5 = 0x200. A following byte
                            // of 0x2C makes 0x22C = 556, so the list must hold 557 bytes.
                            len = (K & 0x78/*0f-0f*/) << 5;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            // Example: bits 3..6 = 0b0101 give 0x28 >> 3 = 5, so the list must
                            // hold 6 bytes.
                            len = (K & 0x78/*0f-0f*/) >> 3;
                        }
                        // The stored field is one less than the count, so a field of zero still
                        // means one byte and an empty list can never match.
                        len += 1;
                        // A list of a different size throws without writing, because the new bytes
                        // overwrite the old ones in place and the header's length is not updated.
                        if (l.Count == len)
                        {
                            // The bytes are written as one block of len bytes, right after the
                            // header or, in the long form, right after the extra length byte.
                            Stream.Write(l.ToArray());
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListByte modeL7 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListByte modeL7 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL6)
                {
                    // Here bits 2..3 must read 01 (bit 2 set, bit 3 clear) for a byte list. The
                    // other overloads use 10 for 16-bit values and 11 for 32- and 64-bit values in
                    // this mode.
                    if ((K & 0b1100) == 0b100)
                        // [00]1...1  [00]1...2  [00]1...
                    {
                        // Only bits 4..6 hold the short length, so it ranges 1..8. In the long
                        // form those bits become bits 8..10 above the next stream byte, giving
                        // 1..2048.
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            // Example: bits 4..6 = 0b011 give 0x30 << 4 = 0x300. A next byte of
                            // 0x0A makes 0x30A = 778, so 779 bytes are expected.
                            len = (K & 0x70/*7f-0f*/) << 4;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            // Example: bits 4..6 = 0b010 give 0x20 >> 4 = 2, so 3 bytes are
                            // expected.
                            len = (K & 0x70/*7f-0f*/) >> 4;
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            // Bytes are copied unchanged, one per element, over the old payload.
                            Stream.Write(l.ToArray());
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListByte modeL6 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListByte modeL6 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL7)
                {
                    // Mode 7 reads a byte list exactly as mode 5 does. Bit 2 is clear, the length
                    // sits in bits 3..6, and bit 7 selects the extra length byte.
                    if ((K & 0b100) == 0)
                        // [00001]111  [01]111112  [01]111.11
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            len = (K & 0x78/*0f-0f*/) << 5;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x78/*0f-0f*/) >> 3;
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            Stream.Write(l.ToArray());
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListByte modeL7 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListByte modeL7 " + (K & 0b1100));
                }
                //mode 8
                else if ((mode & 0x00F0U) == modeL8)
                {
                    // Mode 8 reads a byte list exactly as mode 6 does. Bits 2..3 equal 01, the
                    // length sits in bits 4..6, and bit 7 selects the extra length byte.
                    if ((K & 0b1100) == 0b100)
                        // [10]  [11]1...1  [11]1..2 [11]1...
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            len = (K & 0x70/*7f-0f*/) << 4;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x70/*7f-0f*/) >> 4;
                            
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            Stream.Write(l.ToArray());
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListByte modeL8 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListByte modeL8 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL9)
                {
                    // Modes 9 and 10 are accepted only by the nested-list overload, so a flat byte
                    // list always throws in both.
                    throw new System.Exception(
                        "Error CKB.RewriteL ListByte modeL9 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL10)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListByte modeL10 " + (K & 0b1100));
                }
                // mode 13
                else if ((mode & 0x00F0U) == modeL13)
                {
                    // [11]01111
                    // [11010]11
                    //   [00]000  [00]001 .. [00]111  1 2b .. 128
                    //  [01]000  [01]001 .. [01]111  1 2b .. 128
                    //  [10]000  [10]001 .. [10]111  1 2b .. 16384
                    //  [11]000  [11]001 .. [11]111 
                    if ((K & 0b100) == 0)
                    {
                        // Bits 3..7 hold the length minus one, so 1..32 bytes, with no extra
                        // length byte in this mode. Example: K >> 3 = 9 means 10 bytes.
                        int len = (K >> 3) + 1;
                        if (l.Count == len)
                        {
                            Stream.Write(l.ToArray());
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListByte modeL13 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListByte modeL13");
                }
                // mode 14
                else if ((mode & 0x00F0U) == modeL14)
                {
                    // Bits 2..3 must be 01 for bytes. The length is bits 4..7 plus one, so 1..16,
                    // with no extra length byte. Example: K >> 4 = 3 means 4 bytes.
                    if ((K & 0b1100) == 0b100)
                    {
                        /*[0000]00[01]  c14_1VirBit c14_17VirBit
                         * [0001]00[01]  c14_129VirBit c14_145VirBit
                         * [0010]00[01]  c14_2049VirBit c14_2064VirBit
                         * [0011]00[01]  c14_32769VirBit c14_32784VirBit
                         * [0100]00[01]  c14_524289VirBit c14_524304VirBit
                         * [0101]00[01]  c14_8388609VirBit c14_8388624VirBit
                         * [0110]00[01]  c14_134217729VirBit c14_134217744VirBit */
                        int len = (K >> 4) + 1;
                        if (l.Count == len)
                        {
                            Stream.Write(l.ToArray());
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListByte modeL14 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListByte modeL14 " + (K & 0b1100));
                }
                // mode 15
                else if ((mode & 0x00F0U) == modeL15)
                {
                    if ((K & 0b1100) == 0b100)
                    {
                        // Mode 15 uses the same header layout as mode 14 for byte lists.
                        int len = (K >> 4) + 1;
                        if (l.Count == len)
                        {
                            Stream.Write(l.ToArray());
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListByte modeL15 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListByte modeL15 " + (K & 0b1100));
                }
                else
                    throw new System.Exception(
                        "Error CKB.RewriteL ListByte mode=" + System.Convert.ToString(mode, 16));
            }
        }
        /// <summary>
        /// Overwrites, in place, the 16-bit values of the leaf whose header is at pos. Unlike the
        /// byte overload, some modes here choose a narrower width per element. Mode 0 can rewrite
        /// the header itself to pack a small value. Modes 5 and 6 store each element of a longer
        /// list in one or two bytes, recorded in a bitmap. The other accepted modes write two bytes
        /// per element. l.Count must match the stored length, and every check runs before anything
        /// is written.
        /// </summary>
        public void RewriteL(long pos, System.Collections.Generic.List<ushort> l)
        {
            {
                Stream.Position = pos;
                // As in the byte overload, the writes below begin where these reads leave the
                // stream.
                byte K = Stream.ReadByte();
                if ((K & 0b11) != KindLeaf)
                    throw new System.Exception(
                        "Error CKB.RewriteL c1N7_L_ != c_N7(" + (K & 0b11) + ")");
                //mode 0
                if ((mode & 0x00F0U) == modeL0)
                {
                    // [1...]  [0]0...
                    if (l.Count == 1)
                    {
                        // With bit 2 set, the value is stored as two full bytes after the header
                        // and can be any ushort. The header is left as it is.
                        if ((K & 0b100) == 0b100)
                            Stream.WriteUInt16(l[0]);
                        else
                        {
                            // With bit 2 clear, only 13 bits fit: 5 in header bits 3..7 and 8 in
                            // the next byte. That makes the largest value 8191 (0x1FFF).
                            if (l[0] > 8191)
                                throw new System.Exception(
                                    "Error CKB.RewriteL ListUInt16 modeL0");
                            else
                            {
                                // Bits 8..12 of the value move into header bits 3..7. For example,
                                // 5000 = 0x1388: 0x1388 >> 5 = 0x9C, masked to 0x98 and ORed into
                                // K, with 0x88 written as the next byte. The old value's bits 3..7
                                // are cleared first.
                                K = (byte)((K & 0x07) | ((l[0] >> 5) & 0xF8));
                                // The updated header goes back at pos through SetByte. The low
                                // byte is then written at the current stream position, which the
                                // code expects to still be just past the header after the read of
                                // K.
                                Stream.SetByte(K, pos);
                                // The cast keeps only the low 8 bits, which for 5000 is 0x88.
                                Stream.WriteByte((byte)l[0]);
                            }
                        }
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt16 modeL0 len=1/" + l.Count);
                }
                else if ((mode & 0x00F0U) == modeL1)
                {
                    // 16-bit lists are not rewritable in mode 1.
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt16 modeL1");
                }
                else if ((mode & 0x00F0U) == modeL5)
                {
                    // For 16-bit values this mode needs bit 2 set. The length field reads as in
                    // the byte overload's mode 5.
                    if ((K & 0b100) == 0b100)
                        // [00001]111  [01]111112  [01]111.11
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            // Example: bit 7 set, bits 3..6 = 0b0001 and a next byte of 0xFF give
                            // (0x08 << 5) | 0xFF = 0x1FF = 511, so 512 values are expected.
                            len = (K & 0x78/*0f-0f*/) << 5;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x78/*0f-0f*/) >> 3;
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            // Lists of three or more elements are stored as a width bitmap
                            // followed by each value in one or two bytes. Lists of one or two
                            // elements always use two bytes per value and have no bitmap.
                            if (len > 2)
                            {
                                // mode-5

                                long first_byte_pos = Stream.Position;
                                // The existing bitmap, one bit per value, is read into HasByte,
                                // which also moves Stream past it to the first value. Each bit is
                                // then set to match the width actually written, and the whole
                                // array is written back at first_byte_pos afterwards.
                                byte[] HasByte
                                    = Stream.Read(TreeNode.DivRem(len, 8));
                                // Each element picks its width from its own value. Example: [10,
                                // 300, 7] writes 0x0A, then 300 as two bytes, then 0x07, four
                                // bytes in all, and leaves bitmap bits 0, 1, 0.
                                for (int i = 0; i < len; i++)
                                {
                                    if (l[i] < 256)
                                    {
                                        Stream.WriteByte((byte)(l[i] & 255));
                                        // The bit is written even when it is 0, because HasByte
                                        // still holds the bits read from the old payload. Without
                                        // this, a stale 1 would remain.
                                        TreeNode.WriteBit(HasByte, i, (byte)0);
                                    }
                                    else
                                    {
                                        // Values from 256 up take two bytes and set their bit to
                                        // 1. The mask with 65535 leaves a ushort unchanged.
                                        Stream.WriteUInt16((ushort)(l[i] & 65535));
                                        TreeNode.WriteBit(HasByte, i, (byte)1);
                                    }
                                }
                                // The bitmap is written back only after the loop, once every bit
                                // is known. first_byte_pos points at its start, just before the
                                // first value.
                                Stream.Set(HasByte, first_byte_pos);
                            }
                            else
                                for (int i = 0; i < len; i++)
                                {
                                    Stream.WriteUInt16((ushort)(l[i] & 65535));
                                }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt16 modeL7 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt16 modeL5 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL6)
                {
                    // In mode 6 a 16-bit list is marked by bits 2..3 = 10. The length field reads
                    // as in the byte overload's mode 6: bits 4..6, with bit 7 selecting the long
                    // form.
                    if ((K & 0b1100) == 0b1000)
                        // [00]1...1  [00]1...2  [00]1...
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            // Example: bits 4..6 = 0b001 with bit 7 set give 0x10 << 4 = 0x100. A
                            // next byte of 0x02 yields 258, so 259 values are expected, far past
                            // the short form's limit of 8.
                            len = (K & 0x70/*7f-0f*/) << 4;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x70/*7f-0f*/) >> 4;
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            // Three or more elements use a width bitmap, as in mode 5, but here
                            // the bitmap is built from zeros instead of being read back from the
                            // stream.
                            if (len > 2)
                            {
                                // mode-6

                                byte[] HasByte
                                    = new byte[
                                        TreeNode.DivRem(len, 8)];
                                    // The bitmap position is taken before the placeholder is
                                    // written, so Stream.Set can fill it in once the widths are
                                    // known.
                                    long first_byte_pos = Stream.Position;
                                // Writing the all-zero array moves the stream past the bitmap
                                // space, so the values land after it. Its content is replaced at
                                // the end.
                                Stream.Write(HasByte);
                                for (int i = 0; i < len; i++)
                                {
                                    if (l[i] < 256)
                                    {
                                        Stream.WriteByte((byte)(l[i] & 255));
                                        // HasByte started as zeros, so writing 0 only keeps the
                                        // bit clear.
                                        TreeNode.WriteBit(HasByte, i, (byte)0);
                                    }
                                    else
                                    {
                                        Stream.WriteUInt16((ushort)(l[i] & 65535));
                                        TreeNode.WriteBit(HasByte, i, (byte)1);
                                    }
                                }
                                Stream.Set(HasByte, first_byte_pos);
                                return;
                            }
                            else
                                for (int i = 0; i < len; i++)
                                {
                                    // One or two elements are always written as two bytes each,
                                    // without a bitmap.
                                    Stream.WriteUInt16((ushort)(l[i] & 65535));
                                }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt16 modeL6 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error RewriteL ListUInt16 modeL6 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL7)
                {
                    // Mode 7 needs bit 2 set for 16-bit values and reads the length as mode 5
                    // does. It writes every element as two bytes, with no bitmap.
                    if ((K & 0b100) == 0b100)
                        // [00001]111  [01]111112  [01]111.11
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            len = (K & 0x78/*0f-0f*/) << 5;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x78/*0f-0f*/) >> 3;
                        }
                        len += 1;
                        // Example: a length field of 3 requires exactly 4 values, written as 8
                        // bytes.
                        if (l.Count == len)
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteUInt16((ushort)(l[i] & 65535));
                            }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt16 modeL7 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt16 modeL7 " + (K & 0b1100));
                }
                //mode 8
                else if ((mode & 0x00F0U) == modeL8)
                {
                    // Mode 8 uses mode 6's header check (bits 2..3 = 10) and length field, but
                    // always writes two bytes per element.
                    if ((K & 0b1100) == 0b1000)
                        // [10]  [11]1...1  [11]1..2 [11]1...
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            len = (K & 0x70/*7f-0f*/) << 4;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x70/*7f-0f*/) >> 4;
                        }
                        len += 1;
                        if (l.Count == len)
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteUInt16((ushort)(l[i] & 65535));
                            }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt16 modeL8 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception("Error RewriteL ListUInt16 modeL8 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL9)
                {
                    // Modes 9 and 10 are accepted only by the nested-list overload, so 16-bit
                    // lists always throw here.
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt16 modeL9 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL10)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt16 modeL10 " + (K & 0b1100));
                }
                // mode 13
                else if ((mode & 0x00F0U) == modeL13)
                {
                    // [11]01111
                    // [11010]11
                    //   [00]000  [00]001 .. [00]111  1 2b .. 128
                    //  [01]000  [01]001 .. [01]111  1 2b .. 128
                    //  [10]000  [10]001 .. [10]111  1 2b .. 16384
                    //  [11]000  [11]001 .. [11]111 
                    if ((K & 0b100) == 0b100)
                    {
                        // Bit 2 is set for 16-bit lists in this mode, yet K >> 3 drops it. Bits
                        // 3..7 therefore give 1..32 elements, each written as two bytes.
                        int len = (K >> 3) + 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteUInt16((ushort)(l[i] & 65535));
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt16 modeL13 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt16 modeL13");
                }
                // mode 14
                else if ((mode & 0x00F0U) == modeL14)
                {
                    // Bits 2..3 must be 10 for 16-bit values. Bits 4..7 give the element count
                    // minus one, so 1..16.
                    if ((K & 0b1100) == 0b1000)
                    {
                        /*[0000]00[01]  c14_1VirBit c14_17VirBit
                         * [0001]00[01]  c14_129VirBit c14_145VirBit
                         * [0010]00[01]  c14_2049VirBit c14_2064VirBit
                         * [0011]00[01]  c14_32769VirBit c14_32784VirBit
                         * [0100]00[01]  c14_524289VirBit c14_524304VirBit
                         * [0101]00[01]  c14_8388609VirBit c14_8388624VirBit
                         * [0110]00[01]  c14_134217729VirBit c14_134217744VirBit */
                        int len = (K >> 4) + 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteUInt16((ushort)(l[i] & 65535));
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt16 modeL14 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt16 modeL14 " + (K & 0b1100));
                }
                // mode 15
                else if ((mode & 0x00F0U) == modeL15)
                {
                    // Mode 15 checks and counts a 16-bit list the same way as mode 14.
                    if ((K & 0b1100) == 0b1000)
                    {
                        int len = (K >> 4) + 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteUInt16((ushort)(l[i] & 65535));
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt16 modeL15 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error RewriteL ListUInt16 modeL15 " + (K & 0b1100));
                }
                else
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt16 mode=" + System.Convert.ToString(mode, 16));
            }
        }
        /// <summary>
        /// Overwrites the 32-bit values of the leaf at pos. Only modes 6, 8 and 15 accept them, and
        /// each requires header bits 2..3 to be 11. Mode 6 may store each element in one to four
        /// bytes, using a two-bit width code per element. Modes 8 and 15 always write four bytes
        /// per value.
        /// </summary>
        public void RewriteL(long pos, System.Collections.Generic.List<uint> l)
        {
            {
                Stream.Position = pos;
                byte K = Stream.ReadByte();
                if ((K & 0b11) != KindLeaf)
                    throw new System.Exception(
                        "Error CKB.RewriteL c1N7_L_ != c_N7(" + (K & 0b11) + ")");
                //mode 0
                if ((mode & 0x00F0U) == modeL0)
                {
                    // Modes 0, 1 and 5 reject 32-bit lists, and so do modes 7, 9, 10, 13 and 14
                    // further down.
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL0");
                }
                else if ((mode & 0x00F0U) == modeL1)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL1");
                }
                else if ((mode & 0x00F0U) == modeL5)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL5 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL6)
                {
                    // The length field is read as in the other overloads' mode 6: bits 4..6
                    // directly, or as bits 8..10 above one extra byte when bit 7 is set.
                    if ((K & 0b1100) == 0b1100)
                        // [00]1...1  [00]1...2  [00]1...
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            len = (K & 0x70/*7f-0f*/) << 4;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x70/*7f-0f*/) >> 4;
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            // For three or more values each element gets a two-bit width code. So
                            // the bitmap is sized with TreeNode.DivRem(len, 4), where the one-bit
                            // bitmaps use 8.
                            if (len > 2)
                            {
                                // mode-6

                                byte[] HasByte
                                    = new byte[ 
                                        TreeNode.DivRem(
                                            len, 4)];
                                // This is the position of the placeholder bitmap, which Stream.Set
                                // fills in after the loop.
                                long first_byte_pos = Stream.Position;
                                Stream.Write(HasByte);
                                for (int i = 0; i < len; i++)
                                {
                                    // Width codes are 0 for one byte (below 256), 1 for two (below
                                    // 65536), 2 for three (below 16777216) and 3 for four.
                                    // Example: [5, 70000, 20000000] writes 1 + 3 + 4 = 8 bytes
                                    // with codes 0, 2, 3.
                                    if (l[i] < 256)
                                    {
                                        Stream.WriteByte((byte)(l[i] & 255U));
                                        TreeNode.WriteDBit(HasByte, i, (byte)0);
                                    }
                                    else if (l[i] < 65536)
                                    {
                                        // The mask with 65535U cannot change a value already below
                                        // 65536. It only narrows the type for the cast.
                                        Stream.WriteUInt16((ushort)(l[i] & 65535U));
                                        TreeNode.WriteDBit(HasByte, i, (byte)1);
                                    }
                                    else if (l[i] < 16777216)
                                    {
                                        // WriteUInt24 gets the value masked to its low 24 bits,
                                        // which for values below 16777216 is the value itself.
                                        Stream.WriteUInt24(l[i] & 16777215U);
                                        TreeNode.WriteDBit(HasByte, i, (byte)2);
                                    }
                                    else
                                    {
                                        Stream.WriteUInt32(l[i]);
                                        TreeNode.WriteDBit(HasByte, i, (byte)3);
                                    }
                                }
                                // The codes are complete only after the loop, so the bitmap is
                                // written last, back at first_byte_pos.
                                Stream.Set(HasByte, first_byte_pos);
                                return;
                            }
                            else
                                for (int i = 0; i < len; i++)
                                {
                                    // With one or two elements no bitmap is used and each value
                                    // takes four bytes.
                                    Stream.WriteUInt32(l[i]);
                                }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt32 modeL6 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt32 modeL6 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL7)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL7 " + (K & 0b1100));
                }
                //mode 8
                else if ((mode & 0x00F0U) == modeL8)
                {
                    // Mode 8 checks the same header bits and length field as mode 6, but writes
                    // each value as four bytes.
                    if ((K & 0b1100) == 0b1100)
                        // [10]  [11]1...1  [11]1..2 [11]1...
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            len = (K & 0x70/*7f-0f*/) << 4;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x70/*7f-0f*/) >> 4;
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                // There is no bitmap in this mode, so the payload is exactly 4 ×
                                // len bytes; for len = 5 that is 20.
                                Stream.WriteUInt32(l[i]);
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt32 modeL8 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt32 modeL8 " + (K & 0b1100));
                }
                //mode 9 
                else if ((mode & 0x00F0U) == modeL9)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL9 " + (K & 0b1100));
                }
                //mode 10
                else if ((mode & 0x00F0U) == modeL10)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL10 " + (K & 0b1100));
                }
                // mode 13
                else if ((mode & 0x00F0U) == modeL13)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL13");
                }
                // mode 14
                else if ((mode & 0x00F0U) == modeL14)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL14 " + (K & 0b1100));
                }
                // mode 15
                else if ((mode & 0x00F0U) == modeL15)
                {
                    // Mode 15 takes the count from bits 4..7 alone, 1..16 values, with no extra
                    // length byte. Example: K >> 4 = 7 means 8 values, 32 bytes.
                    if ((K & 0b1100) == 0b1100)
                    {
                        int len = (K >> 4) + 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteUInt32(l[i]);
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt32 modeL15 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt32 modeL15 " + (K & 0b1100));
                }
                else
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 mode=" + System.Convert.ToString(mode, 16));
            }
        }
        /// <summary>
        /// Overwrites the float values of the leaf at pos. Only modes 1 and 14 accept a float list,
        /// and both write four bytes per value with WriteSingle. Every other mode throws.
        /// </summary>
        public void RewriteL(long pos, System.Collections.Generic.List<float> l)
        {
            {
                Stream.Position = pos;
                byte K = Stream.ReadByte();
                if ((K & 0b11) != KindLeaf)
                    throw new System.Exception(
                        "Error CKB.RewriteL c1N7_L_ != c_N7(" + (K & 0b11) + ")");
                //mode 0
                if ((mode & 0x00F0U) == modeL0)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL0");
                }
                else if ((mode & 0x00F0U) == modeL1)
                {
                    // [00XXXX00]
                    int len = (K >> 2) + 1;
                    // In mode 1 no type bits are checked, and bits 2..7 together hold the count
                    // minus one, so 1..64 values. Example: K >> 2 = 5 means 6 floats.
                    if (l.Count == len)
                    {
                        for (int i = 0; i < len; i++)
                        {
                            // Each float takes four bytes, so a list of n values overwrites 4n
                            // bytes after the header; 6 floats cover 24.
                            Stream.WriteSingle(l[i]);
                        }
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL Listfloat modeL1 len=" + len + "/" + l.Count);
                }
                else if ((mode & 0x00F0U) == modeL5)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL5 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL6)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL6 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL7)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL7 " + (K & 0b1100));
                }
                //mode 8
                else if ((mode & 0x00F0U) == modeL8)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL8 " + (K & 0b1100));
                }
                //mode 9 
                else if ((mode & 0x00F0U) == modeL9)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL9 " + (K & 0b1100));
                }
                //mode 10
                else if ((mode & 0x00F0U) == modeL10)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL10 " + (K & 0b1100));
                }
                // mode 13
                else if ((mode & 0x00F0U) == modeL13)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL13");
                }
                // mode 14
                else if ((mode & 0x00F0U) == modeL14)
                {
                    // [0000][0011]
                    if ((K & 0b1100) == 0b1100)
                    {
                        // Mode 14 needs bits 2..3 = 11, and bits 4..7 give 1..16 floats.
                        int len = (K >> 4) + 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteSingle(l[i]);
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL Listfloat modeL14 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL Listfloat modeL14 " + (K & 0b1100));
                }
                // mode 15
                else if ((mode & 0x00F0U) == modeL15)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat modeL15 " + (K & 0b1100));
                }
                else
                    throw new System.Exception(
                        "Error CKB.RewriteL Listfloat mode=" + System.Convert.ToString(mode, 16));
            }
        }
        /// <summary>
        /// Overwrites the 64-bit values of the leaf at pos. Modes 6, 8 and 15 accept them, each
        /// with header bits 2..3 = 11. Mode 6 may shrink each element to one, two, four or eight
        /// bytes under a two-bit code. Modes 8 and 15 always write eight bytes.
        /// </summary>
        public void RewriteL(long pos, System.Collections.Generic.List<ulong> l)
        {
            {
                Stream.Position = pos;
                byte K = Stream.ReadByte();
                if ((K & 0b11) != KindLeaf)
                    throw new System.Exception(
                        "Error CKB.RewriteL c1N7_L_ != c_N7(" + (K & 0b11) + ")");
                //mode 0
                if ((mode & 0x00F0U) == modeL0)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt64 modeL0");
                }
                else if ((mode & 0x00F0U) == modeL1)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt64 modeL1");
                }
                else if ((mode & 0x00F0U) == modeL5)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt64 modeL5 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL6)
                {
                    // The length field is read as in mode 6 of the other overloads: bits 4..6,
                    // with bit 7 adding one more length byte as the low 8 bits.
                    if ((K & 0b1100) == 0b1100)
                        // [00]1...1  [00]1...2  [00]1...
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            len = (K & 0x70/*7f-0f*/) << 4;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x70/*7f-0f*/) >> 4;
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            // Three or more values get a two-bit width code each, packed into a
                            // bitmap that precedes them. One or two values are written as eight
                            // bytes each, with no bitmap.
                            if (len > 2)
                            {
                                // mode-6
                                byte[] HasByte
                                    = new byte[ 
                                        TreeNode.DivRem(
                                            len, 4)];
                                long first_byte_pos = Stream.Position;
                                Stream.Write(HasByte);
                                // The codes differ from the 32-bit overload: 2 now means four
                                // bytes, 3 means eight, and there is no three-byte width. Example:
                                // [1, 1000, 5000000000] writes 1 + 2 + 8 = 11 bytes with codes 0,
                                // 1, 3.
                                for (int i = 0; i < len; i++)
                                {
                                    if (l[i] < 256)
                                    {
                                        Stream.WriteByte((byte)(l[i] & 255UL));
                                        TreeNode.WriteDBit(HasByte, i, (byte)0);
                                    }
                                    else if (l[i] < 65536)
                                    {
                                        Stream.WriteUInt16((ushort)(l[i] & 65535UL));
                                        TreeNode.WriteDBit(HasByte, i, (byte)1);
                                    }
                                    else if (l[i] < 4294967296)
                                    {
                                        // Values from 65536 up to 4294967295 take four bytes;
                                        // 4294967296 is 2^32, the first value needing eight.
                                        Stream.WriteUInt32((uint)(l[i] & 4294967295UL));
                                        TreeNode.WriteDBit(HasByte, i, (byte)2);
                                    }
                                    else
                                    {
                                        Stream.WriteUInt64(l[i]);
                                        TreeNode.WriteDBit(HasByte, i, (byte)3);
                                    }
                                }
                                // The finished codes replace the zero placeholder at
                                // first_byte_pos.
                                Stream.Set(HasByte, first_byte_pos);
                                return;
                            }
                            else
                                for (int i = 0; i < len; i++)
                                {
                                    Stream.WriteUInt64(l[i]);
                                }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt64 modeL6 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt64 modeL6 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL7)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt64 modeL7 " + (K & 0b1100));
                }
                //mode 8
                else if ((mode & 0x00F0U) == modeL8)
                {
                    // Mode 8 checks the header as mode 6 does and always writes eight bytes per
                    // value.
                    if ((K & 0b1100) == 0b1100)
                        // [10]  [11]1...1  [11]1..2 [11]1...
                    {
                        int len = 0;
                        if ((K & 0x80) == 0x80)
                        {
                            len = (K & 0x70/*7f-0f*/) << 4;
                            len |= Stream.ReadByte();
                        }
                        else
                        {
                            len = (K & 0x70/*7f-0f*/) >> 4;
                        }
                        len += 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                // Each value takes eight bytes, so len = 3 overwrites 24 bytes.
                                Stream.WriteUInt64(l[i]);
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt64 modeL8 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt64 modeL8 " + (K & 0b1100));
                }
                //mode 9 
                else if ((mode & 0x00F0U) == modeL9)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL9 " + (K & 0b1100));
                }
                //mode 10
                else if ((mode & 0x00F0U) == modeL10)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt32 modeL10 " + (K & 0b1100));
                }
                // mode 13
                else if ((mode & 0x00F0U) == modeL13)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt64 modeL13");
                }
                // mode 14
                else if ((mode & 0x00F0U) == modeL14)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt64 modeL14 " + (K & 0b1100));
                }
                // mode 15
                else if ((mode & 0x00F0U) == modeL15)
                {
                    // Bits 4..7 give 1..16 values, each written as eight bytes.
                    if ((K & 0b1100) == 0b1100)
                    {
                        int len = (K >> 4) + 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteUInt64(l[i]);
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListUInt64 modeL15 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListUInt64 modeL15 " + (K & 0b1100));
                }
                else
                    throw new System.Exception(
                        "Error CKB.RewriteL ListUInt64 mode=" + System.Convert.ToString(mode, 16));
            }
        }
        /// <summary>
        /// Overwrites the double values of the leaf at pos. Only mode 14 accepts them, requiring
        /// header bits 2..3 = 11 and writing eight bytes per value with WriteDouble.
        /// </summary>
        public void RewriteL(long pos, System.Collections.Generic.List<double> l)
        {
            {
                Stream.Position = pos;
                byte K = Stream.ReadByte();
                if ((K & 0b11) != KindLeaf)
                    throw new System.Exception(
                        "Error CKB.RewriteL c1N7_L_ != c_N7(" + (K & 0b11) + ")");
                //mode 0
                if ((mode & 0x00F0U) == modeL0)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL0");
                }
                else if ((mode & 0x00F0U) == modeL1)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL1");
                }
                else if ((mode & 0x00F0U) == modeL5)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL5 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL6)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL6 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL7)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL7 " + (K & 0b1100));
                }
                //mode 8
                else if ((mode & 0x00F0U) == modeL8)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL8 " + (K & 0b1100));
                }
                //mode 9 
                else if ((mode & 0x00F0U) == modeL9)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL9 " + (K & 0b1100));
                }
                //mode 10
                else if ((mode & 0x00F0U) == modeL10)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL10 " + (K & 0b1100));
                }
                // mode 13
                else if ((mode & 0x00F0U) == modeL13)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL13");
                }
                // mode 14
                else if ((mode & 0x00F0U) == modeL14)
                {
                    // [0000][0011]
                    if ((K & 0b1100) == 0b1100)
                    {
                        // Example: K >> 4 = 2 means 3 doubles, so 24 bytes are written.
                        int len = (K >> 4) + 1;
                        if (l.Count == len)
                        {
                            for (int i = 0; i < len; i++)
                            {
                                Stream.WriteDouble(l[i]);
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL ListDouble modeL14 len=" + len + "/" + l.Count);
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL ListDouble modeL14 " + (K & 0b1100));
                }
                // mode 15
                else if ((mode & 0x00F0U) == modeL15)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble modeL15 " + (K & 0b1100));
                }
                else
                    throw new System.Exception(
                        "Error CKB.RewriteL ListDouble mode=" + System.Convert.ToString(mode, 16));
            }
        }
        /// <summary>
        /// Overwrites a leaf that holds several short byte lists, each with its own length stored
        /// in the header. Mode 9 takes exactly two lists and mode 10 exactly three; every other
        /// mode throws. All lengths are checked before any bytes are written. The lists are then
        /// written back to back in order, with no separator.
        /// </summary>
        public void RewriteL(long pos, System.Collections.Generic.List<System.Collections.Generic.List<byte>> l)
        {
            {
                Stream.Position = pos;
                byte K = Stream.ReadByte();
                if ((K & 0b11) != KindLeaf)
                    throw new System.Exception(
                        "Error CKB.RewriteL c1N7_L_ != c_N7(" + (K & 0b11) + ")");
                //mode 0
                if ((mode & 0x00F0U) == modeL0)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL0");
                }
                else if ((mode & 0x00F0U) == modeL1)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL1");
                }
                else if ((mode & 0x00F0U) == modeL5)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL5 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL6)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL6 " + (K & 0b1100));
                }
                else if ((mode & 0x00F0U) == modeL7)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL7 " + (K & 0b1100));
                }
                //mode 8
                else if ((mode & 0x00F0U) == modeL8)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL8 " + (K & 0b1100));
                }
                //mode 9 
                else if ((mode & 0x00F0U) == modeL9)
                {
                    // Only l itself is checked for null. A null inner list would throw a
                    // NullReferenceException at its Count.
                    if (l != null)
                    {
                        // An empty outer list, or one with more than two entries, is rejected
                        // before any header field is compared.
                        if (l.Count == 2)
                        {
                            var L0 = l[0];
                            var L1 = l[1];
                            {
                                // Bits 2..4 give the first list's length minus one (1..8), and
                                // bits 5..7 give the second's. Example: bits 2..4 = 010 and bits
                                // 5..7 = 100 require 3 and 5 bytes, 8 written in total.
                                int L0Count = ((K >> 2) & 0b111) + 1;
                                if (L0.Count != L0Count)
                                {
                                    throw new System.Exception(
                                        "Error CKB.RewriteL ListListByte modeL9 len0=" + L0Count);
                                }
                                int L1Count = ((K >> 5) & 0b111) + 1;
                                if (L1.Count != L1Count)
                                {
                                    throw new System.Exception(
                                        "Error CKB.RewriteL ListListByte modeL9 len1=" + L1Count);
                                }
                                // Both lists go directly after the header, first then second,
                                // since their lengths are already known from K.
                                Stream.Write(L0.ToArray());
                                Stream.Write(L1.ToArray());
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL(L) modeL9 List<List<byte>>.Count != 2");
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL(L) modeL9 L.l=null");
                }
                //mode 10
                else if ((mode & 0x00F0U) == modeL10)
                {
                    // The same null and count rules as mode 9 apply, but with three inner lists.
                    if (l != null)
                    {
                        if (l.Count == 3)
                        {
                            var L0 = l[0];
                            var L1 = l[1];
                            var L2 = l[2];
                            {
                                // Mode 10 packs three 2-bit lengths, each minus one, into bits
                                // 2..3, 4..5 and 6..7, so each inner list has 1..4 bytes. Example:
                                // bits 2..3 = 01, 4..5 = 00 and 6..7 = 11 mean lengths 2, 1 and 4.
                                int L0Count = ((K >> 2) & 0b11) + 1;
                                if (L0.Count != L0Count)
                                {
                                    throw new System.Exception(
                                        "Error CKB.RewriteL ListListByte modeL10 len0=" + L0Count);
                                }
                                int L1Count = ((K >> 4) & 0b11) + 1;
                                if (L1.Count != L1Count)
                                {
                                    throw new System.Exception(
                                        "Error CKB.RewriteL ListListByte modeL10 len1=" + L1Count);
                                }
                                int L2Count = ((K >> 6) & 0b11) + 1;
                                if (L2.Count != L2Count)
                                {
                                    throw new System.Exception(
                                        "Error CKB.RewriteL ListListByte modeL10 len2=" + L2Count);
                                }
                                // Only after all three checks pass are the lists written, in
                                // order, immediately after the header.
                                Stream.Write(L0.ToArray());
                                Stream.Write(L1.ToArray());
                                Stream.Write(L2.ToArray());
                            }
                        }
                        else
                            throw new System.Exception(
                                "Error CKB.RewriteL(L) modeL10 List<List<byte>>.Count != 3");
                    }
                    else
                        throw new System.Exception(
                            "Error CKB.RewriteL(L) modeL10 L.l=null");
                }
                // mode 13
                else if ((mode & 0x00F0U) == modeL13)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL13");
                }
                // mode 14
                else if ((mode & 0x00F0U) == modeL14)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL14 " + (K & 0b1100));
                }
                // mode 15
                else if ((mode & 0x00F0U) == modeL15)
                {
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte modeL15 " + (K & 0b1100));
                }
                else
                    throw new System.Exception(
                        "Error CKB.RewriteL ListListByte mode=" + System.Convert.ToString(mode, 16));
            }
        }
    }
}
