/*
 * Edits and walks a binary attribute stream in place. RewriteCb seeks to one attribute and checks
 * its type bits. It then walks the header fields of the layout chosen by mode & 0x0f00 and
 * overwrites the payload only when its stored length equals the new data's length. Delete shrinks
 * the parent's recorded length through AddLen and then removes the attribute's bytes; the ClearLst
 * methods feed it positions taken from the four lists GetLstPos returns. SkipAttr and its four
 * helpers step Stream past an attribute body whose layout depends on the type bits of its first
 * byte and on one nibble of mode, while Skip jumps using ReadLen.
 */
using System;

public partial class TORRORIO {
  public sealed partial class AttributeReader : IDisposable {
    /// <summary>
    /// Replaces the payload of the attribute at pos with b without changing any length, so b must
    /// be exactly as long as the attribute's final length field says; otherwise it throws before
    /// writing anything. Layouts C1, C13 and any unlisted layout throw, so only C11, C12 and C15
    /// attributes can be rewritten.
    /// </summary>
    public void RewriteCb(long pos, byte[] b) {
      Stream.Position = pos;
      // The low two bits of the first byte hold the attribute type; a mismatch with AttrTypeCode
      // throws before the header is walked.
      Byte c_N7 = Stream.ReadByte();
      if ((c_N7 & 3) != AttrTypeCode) {
        throw new Exception("Error RewriteCb c1N7_C_ != c_N7(" + (c_N7 & 3).ToString() + ")");
      }
      if ((mode & 0x0f00) == modeC1) {
        throw new Exception("Error CKB.RewriteCb(pos) modeC1");
      } else if ((mode & 0x0f00) == modeC11) {
        // C11 puts three fixed bytes between the type byte and the flag byte.
        Stream.Skip(3);
        Int64 i = 0;
        // The flag byte t describes up to six length-prefixed fields in order: bits 0-1 give the
        // width of the first length (1 = byte, 2 = UInt16, 3 = UInt24, 0 = field absent), bits 2
        // to 5 each add a field with a one-byte length, and bits 6-7 give the width of the payload
        // length. For example, t = 0x45 means a one-byte first length, a bit-2 field, and a
        // one-byte payload length.
        Byte t = Stream.ReadByte();
        Int32 k = t & 3;
        switch (k) {
          case 0x01:
            i = Stream.ReadByte();
            break;
          case 0x02:
            i = Stream.ReadUInt16();
            break;
          case 0x03:
            i = Stream.ReadUInt24();
            break;
        }
        // A zero length, whether absent or stored, skips nothing.
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 4;
        switch (k) {
          case 4:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 8;
        switch (k) {
          case 8:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 16;
        switch (k) {
          case 16:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 32;
        switch (k) {
          case 32:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 0xC0;
        switch (k) {
          case 64:
            i = Stream.ReadByte();
            break;
          case 128:
            i = Stream.ReadUInt16();
            break;
          case 192:
            i = Stream.ReadUInt24();
            break;
        }
        // The payload length is read but not skipped, so the stream now sits on the payload's
        // first byte and Write overwrites it in place. When bits 6-7 of t are 0, i stays 0 and
        // only an empty b is accepted.
        if (i == b.Length) {
          Stream.Write(b);
        } else {
          throw new Exception("Error RewriteCb modeC11 len=" + i.ToString());
        }
      } else if ((mode & 0x0f00) == modeC12) {
        // Mode C12 has no fixed prefix: the flag byte directly follows the type byte, and the
        // three-byte width code (3) reads four bytes via ReadUInt32 instead of three.
        Int64 i = 0;
        Byte t = Stream.ReadByte();
        Int32 k = t & 3;
        switch (k) {
          case 0x01:
            i = Stream.ReadByte();
            break;
          case 0x02:
            i = Stream.ReadUInt16();
            break;
          case 0x03:
            i = Stream.ReadUInt32();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 4;
        switch (k) {
          case 4:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 8;
        switch (k) {
          case 8:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 16;
        switch (k) {
          case 16:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 32;
        switch (k) {
          case 32:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 0xC0;
        switch (k) {
          case 64:
            i = Stream.ReadByte();
            break;
          case 128:
            i = Stream.ReadUInt16();
            break;
          case 192:
            i = Stream.ReadUInt32();
            break;
        }
        // Same acceptance rule as C11, but the payload length here can be four bytes wide.
        if (i == b.Length) {
          Stream.Write(b);
        } else {
          throw new Exception("Error RewriteCb modeC12 len=" + i.ToString());
        }
      } else if ((mode & 0x0f00) == modeC13) {
        throw new Exception("Error CKB.RewriteCb modeC13");
      } else if ((mode & 0x0f00) == modeC15) {
        // C15 has a four-byte fixed prefix before its flag byte, followed by the same field walk
        // as C12 with four-byte wide lengths.
        Stream.Skip(4);
        Int64 i = 0;
        Byte t = Stream.ReadByte();
        Int32 k = t & 3;
        switch (k) {
          case 0x01:
            i = Stream.ReadByte();
            break;
          case 0x02:
            i = Stream.ReadUInt16();
            break;
          case 0x03:
            i = Stream.ReadUInt32();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 4;
        switch (k) {
          case 4:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 8;
        switch (k) {
          case 8:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 0x10;
        switch (k) {
          case 0x10:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 0x20;
        switch (k) {
          case 0x20:
            i = Stream.ReadByte();
            break;
        }
        if (i != 0) {
          Stream.Skip(i);
        }
        i = 0;
        k = t & 0xC0;
        switch (k) {
          case 64:
            i = Stream.ReadByte();
            break;
          case 128:
            i = Stream.ReadUInt16();
            break;
          case 192:
            i = Stream.ReadUInt32();
            break;
        }
        if (i == b.Length) {
          Stream.Write(b);
        } else {
          throw new Exception("Error RewriteCb modeC15 len=" + i.ToString());
        }
      } else {
        // Any other layout value throws, with mode shown in hex.
        throw new Exception("Error CKB.RewriteCb mode=" + Convert.ToString(mode, 16));
      }
    }
    /// <summary>
    /// Clears the four child lists of posParent in the order A, L, C, R. Each helper calls
    /// GetLstPos again instead of sharing one result from before the earlier deletions.
    /// </summary>
    public void ClearLst(long pos) {
      ClearLstA(pos);
      ClearLstL(pos);
      ClearLstC(pos);
      ClearLstR(pos);
    }
    /// <summary>
    /// Deletes each L entry under posParent at its Position3. Reverse is called before the loop, so
    /// when the list is in stream order the deletions run back to front and never shift a position
    /// still waiting to be deleted.
    /// </summary>
    public void ClearLstL(long posParent) {
      TreeNode lstPos = GetLstPos(posParent);
      if (lstPos.LstL.Count > 0) {
        lstPos.LstL.Reverse();
        foreach (TreeNode.ListNode l in lstPos.LstL) {
          this.Delete(posParent, l.Position3);
        }
      }
    }
    /// <summary>
    /// Same as ClearLstL, but for the A list, using Position2 as each entry's offset.
    /// </summary>
    public void ClearLstA(long posParent) {
      TreeNode lstPos = GetLstPos(posParent);
      if (lstPos.LstA.Count > 0) {
        lstPos.LstA.Reverse();
        foreach (TreeNode.Neuron l in lstPos.LstA) {
          this.Delete(posParent, l.Position2);
        }
      }
    }
    /// <summary>
    /// Same pattern for the R list, using Position4.
    /// </summary>
    public void ClearLstR(long posParent) {
      TreeNode lstPos = GetLstPos(posParent);
      if (lstPos.LstR.Count > 0) {
        lstPos.LstR.Reverse();
        foreach (TreeNode.RawAttribute l in lstPos.LstR) {
          this.Delete(posParent, l.Position4);
        }
      }
    }
    /// <summary>
    /// Same pattern for the C list, where each child's Id is passed as its stream position.
    /// </summary>
    public void ClearLstC(long posParent) {
      TreeNode lstPos = GetLstPos(posParent);
      if (lstPos.LstC.Count > 0) {
        lstPos.LstC.Reverse();
        foreach (TreeNode l in lstPos.LstC) {
          this.Delete(posParent, l.Id);
        }
      }
    }
    /// <summary>
    /// Removes the whole attribute starting at posDel and returns its byte count. For example, if
    /// ReadLen reports 12, AddLen(-12, posParent) lowers the parent's recorded length by 12 and 12
    /// bytes are removed at posDel.
    /// </summary>
    public long Delete(long posParent, long posDel) {
      Stream.Position = posDel;
      long l = ReadLen(Stream.ReadByte());
      // Reading the length moved the stream, so it is set back to the attribute's first byte
      // before AddLen and the removal.
      Stream.Position = posDel;
      AddLen(-l, posParent);
      Stream.Delete(l);
      return l;
    }
    /// <summary>
    /// Dispatches on type bits 0-1 (0 = A, 1 = L, 2 = C, 3 = R). Each helper expects c_N7 to be
    /// already consumed and reads a different part of mode: A uses 0x0f, L uses 0xF0, C uses 0x0f00
    /// and R uses 0xF000.
    /// </summary>
    private void SkipAttr(byte c_N7) {
      switch (c_N7 & 3) {
        case 0x00:
          SkipAttrA(c_N7);
          break;
        case 0x01:
          SkipAttrL(c_N7);
          break;
        case 0x02:
          SkipAttrC(c_N7);
          break;
        case 0x03:
          SkipAttrR(c_N7);
          break;
      }
    }
    /// <summary>
    /// In mode 0, bits 5-7 of c_N7 pick the body: 0x20 is one byte, 0x40 to 0xC0 read a length of
    /// 1, 2, 3, 4 or 5 bytes and skip that many, and 0 or 0xE0 skip nothing. For example, c_N7 =
    /// 0x60 reads a UInt16 length and then skips that count.
    /// </summary>
    private void SkipAttrA(byte c_N7) {
      switch (mode & 0x0f) {
        case 0x00: {
            if ((c_N7 & 0xE0) != 0) {
              if ((c_N7 & 0xE0) == 0x20) {
                Stream.Skip(1);
              } else if ((c_N7 & 0xE0) == 0x40) {
                Stream.Skip(Stream.ReadByte());
              } else if ((c_N7 & 0xE0) == 0x60) {
                Stream.Skip(Stream.ReadUInt16());
              } else if ((c_N7 & 0xE0) == 0x80) {
                Stream.Skip(Stream.ReadUInt24());
              } else if ((c_N7 & 0xE0) == 0xA0) {
                Stream.Skip(Stream.ReadUInt32());
              } else if ((c_N7 & 0xE0) == 0xC0) {
                Stream.Skip((long)Stream.ReadUInt40());
              }
            }
            break;
          }
        // Modes 1 and 0x0F have no body, modes 7 and 0x0E have one byte, and mode 9 has a byte or
        // UInt16 length chosen by bit 7; any other low nibble throws.
        case 0x1: {
            break;
          }
        case 0x07: {
            Stream.Skip(1);
            break;
          }
        case 0x09: {
            if ((c_N7 & 0x80) == 0) {
              Stream.Skip(Stream.ReadByte());
            } else {
              Stream.Skip(Stream.ReadUInt16());
            }
            break;
          }
        case 0x0E: {
            Stream.Skip(1);
            break;
          }
        case 0x0F: {
            break;
          }
        default: {
            throw new Exception("Error CKB.SkipAttrA(c_N7) mode=" + Convert.ToString(mode, 16));
          }
      }
    }
    private void SkipAttrL(byte c_N7) {
      switch (mode & 0xF0) {
        // In mode 0x00, bit 2 selects a one-byte or two-byte body.
        case 0x00: {
            if ((c_N7 & 4) == 0) {
              Stream.Skip(1);
            } else {
              Stream.Skip(2);
            }
            break;
          }
        case 0x10: {
            // The count is bits 2-7 plus one, at four bytes per item; for example, c_N7 = 0x09
            // gives x = 2 + 1 = 3, so 12 bytes are skipped.
            Int64 x = (c_N7 >> 2) + 1;
            Stream.Skip(4 * x);
            break;
          }
        case 0x50: {
            int x = 0;
            // The item count comes from bits 3-6 plus one; when bit 7 is set, those bits move up
            // to bits 8-11 and the byte just before the current position supplies the low eight
            // bits, giving counts up to 4096. For example, c_N7 = 0x19 gives x = 3 + 1 = 4 and,
            // with bit 2 clear, skips 4 bytes.
            if ((c_N7 & 0x80) == 0x80) {
              x = (c_N7 & 0x78) << 5;
              x |= Stream.GetByte(Stream.Position - 1);
            } else {
              x = (c_N7 & 0x78) >> 3;
            }
            x += 1;
            int b = c_N7 & 4;
            if (b == 0) {
              Stream.Skip(x);
            } else {
              // With bit 2 set and more than two items, a map of DivRem(x, 8) bytes is read and
              // the skip is one byte per item plus CountBit1 of the map; two or fewer items take
              // two bytes each and have no map.
              if (x > 2) {
                Stream.Skip(x + TreeNode.CountBit1(Stream.Read(TreeNode.DivRem(x, 8))));
              } else {
                Stream.Skip(2 * x);
              }
            }
            break;
          }
        case 0x60: {
            int x = 0;
            // The same count scheme as mode 0x50, but using bits 4-6 (shifted up by 4 when bit 7
            // is set) and giving counts up to 2048; bits 2-3 then pick the item encoding.
            if ((c_N7 & 0x80) == 0x80) {
              x = (c_N7 & 0x70) << 4;
              x |= Stream.GetByte(Stream.Position - 1);
            } else {
              x = (c_N7 & 0x70) >> 4;//01110000B//xxxxx000 B
            }
            x += 1;
            int b = c_N7 & 12;
            switch (b) {
              case 0x04: { Stream.Skip(x); break; }
              case 0x08: {
                  if (x > 2) {
                    Stream.Skip(x + TreeNode.CountBit1(Stream.Read(TreeNode.DivRem(x, 8))));
                  } else {
                    Stream.Skip(2 * x);
                  }
                  break;
                }
              // The map has DivRem(x, 4) bytes here. One base byte per item plus weights 1, 2 and
              // 3 allows items of up to 4 bytes, which matches the 4 * x used when there are only
              // one or two items.
              case 0x0C: {
                  if (x > 2) {
                    byte[] map = Stream.Read(TreeNode.DivRem(x, 4));
                    Stream.Skip(x + TreeNode.CountDBit1(map) + TreeNode.CountDBit2(map) * 2 + TreeNode.CountDBit3(map) * 3);
                  } else {
                    Stream.Skip(4 * x);
                  }
                  break;
                }
              // Weights 1, 3 and 7 on top of one byte per item allow items of 1, 2, 4 or 8 bytes,
              // matching the 8 * x fallback for small counts.
              default: {
                  if (x > 2) {
                    byte[] map = Stream.Read(TreeNode.DivRem(x, 4));
                    Stream.Skip(x + TreeNode.CountDBit1(map) + TreeNode.CountDBit2(map) * 3 + TreeNode.CountDBit3(map) * 7);
                  } else {
                    Stream.Skip(8 * x);
                  }
                  break;
                }
            }
            break;
          }
        case 0x70: {
            int x = 0;
            // Counted exactly as in mode 0x50, but bit 2 only chooses one or two bytes per item
            // and no map is read.
            if ((c_N7 & 0x80) == 0x80) {
              x = (c_N7 & 0x78) << 5;
              x |= Stream.GetByte(Stream.Position - 1);
            } else {
              x = (c_N7 & 0x78) >> 3;
            }
            x += 1;
            int b = c_N7 & 0x04;
            if (b == 0) {
              Stream.Skip(x);
            } else {
              Stream.Skip(2 * x);
            }
            break;
          }
        case 0x80: {
            int x = 0;
            // Counted as in mode 0x60, with fixed widths taken from bits 2-3: 0x04 gives 1, 0x08
            // gives 2, 0x0C gives 4 and 0 gives 8 bytes per item.
            if ((c_N7 & 0x80) == 0x80) {
              x = (c_N7 & 0x70) << 4;
              x |= Stream.GetByte(Stream.Position - 1);
            } else {
              x = (c_N7 & 0x70) >> 4; //01110000B//xxxxx000 B
            }
            x += 1;
            int b = c_N7 & 0x0C;
            switch (b) {
              case 0x04: { Stream.Skip(x); break; }
              case 0x08: { Stream.Skip(2 * x); break; }
              case 0x0C: { Stream.Skip(4 * x); break; }
              default: { Stream.Skip(8 * x); break; }
            }
            break;
          }
        case 0x90: {
            // Two sizes of 1 to 8 bytes come from bits 2-4 and bits 5-7; for example, c_N7 = 0x25
            // gives x = 2 and y = 2, so 4 bytes are skipped.
            Int64 x = ((c_N7 >> 2) & 0x07) + 1;
            Int64 y = ((c_N7 >> 5) & 0x07) + 1;
            Stream.Skip(x + y);
            break;
          }
        case 0xa0: {
            // Three 2-bit sizes of 1 to 4 bytes each, so the body is between 3 and 12 bytes.
            Int64 x = ((c_N7 >> 2) & 0x03) + 1;
            Int64 y = ((c_N7 >> 4) & 0x03) + 1;
            Int64 z = ((c_N7 >> 6) & 0x03) + 1;
            Stream.Skip(x + y + z);
            break;
          }
        case 0xD0: {
            // The count is bits 3-7 plus one (1 to 32 items), with one or two bytes per item
            // chosen by bit 2.
            int x = (c_N7 >> 3) + 1;
            int b = c_N7 & 4;
            if (b == 0) {
              Stream.Skip(x);
            } else {
              Stream.Skip(2 * x);
            }
            break;
          }
        case 0xE0: {
            // The count is bits 4-7 plus one (1 to 16 items), with widths of 1, 2, 4 or 8 bytes
            // from bits 2-3; mode 0xF0 below uses the same rule.
            int x = (c_N7 >> 4) + 1;
            int b = c_N7 & 12;
            switch (b) {
              case 0x04: { Stream.Skip(x); break; }
              case 0x08: { Stream.Skip(2 * x); break; }
              case 0x0C: { Stream.Skip(4 * x); break; }
              default: { Stream.Skip(8 * x); break; }
            }
            break;
          }
        case 0xF0: {
            int x = (c_N7 >> 4) + 1;
            int b = c_N7 & 12;
            switch (b) {
              case 0x04: { Stream.Skip(x); break; }
              case 0x08: { Stream.Skip(2 * x); break; }
              case 0x0C: { Stream.Skip(4 * x); break; }
              default: { Stream.Skip(8 * x); break; }
            }
            break;
          }
        default: {
            throw new Exception("Error CKB.SkipAttrL(c_N7) mode=" + Convert.ToString(mode, 16));
          }
      }
    }
    private void SkipAttrR(byte c_N7) {
      // Mode 0x0000 uses the same bit 5-7 table as SkipAttrA mode 0.
      switch (mode & 0xF000) {
        case 0x0000: {
            if ((c_N7 & 0xE0) != 0) {
              if ((c_N7 & 0xE0) == 0x20) {
                Stream.Skip(1);
              } else if ((c_N7 & 0xE0) == 0x40) {
                Stream.Skip(Stream.ReadByte());
              } else if ((c_N7 & 0xE0) == 0x60) {
                Stream.Skip(Stream.ReadUInt16());
              } else if ((c_N7 & 0xE0) == 0x80) {
                Stream.Skip(Stream.ReadUInt24());
              } else if ((c_N7 & 0xE0) == 0xA0) {
                Stream.Skip(Stream.ReadUInt32());
              } else if ((c_N7 & 0xE0) == 0xC0) {
                Stream.Skip((long)Stream.ReadUInt40());
              }
            }
            break;
          }
        case 0x1000: {
            break;
          }
        case 0x2000: {
            // Builds a 13-bit length from the next byte as the high eight bits and c_N7 bits 3-7
            // as the low five; for example, t = 2 with those bits equal to 5 gives 2 << 5 | 5 = 69
            // bytes.
            byte t = Stream.ReadByte();
            Int64 x = ((Int64)t) << 5;
            x |= (c_N7 & 0xF8) >> 3;
            Stream.Skip(x);
            break;
          }
        // Bit 7 clear means a single-byte body; bit 7 set means a one-byte length followed by that
        // many bytes.
        case 0x3000: {
            if ((c_N7 & 0x80) == 0) {
              Stream.Skip(1);
            } else {
              Stream.Skip(Stream.ReadByte());
            }
            break;
          }
        case 0x4000: {
            // A 14-bit length made of the next byte shifted left by 6, with c_N7 bits 2-7 as the
            // low six bits.
            byte t = Stream.ReadByte();
            Int64 x = ((Int64)t) << 6;
            x |= (c_N7 & 0xFC) >> 2;
            Stream.Skip(x);
            break;
          }
        case 0x5000: {
            Stream.Skip(Stream.ReadByte());
            break;
          }
        case 0x6000: {
            if ((c_N7 & 0x80) == 0) {
              Stream.Skip(Stream.ReadByte());
            } else {
              Stream.Skip(Stream.ReadUInt16());
            }
            break;
          }
        case 0x7000: {
            if ((c_N7 & 0x80) == 0) {
              Stream.Skip(Stream.ReadByte());
            } else {
              Stream.Skip(Stream.ReadUInt16());
            }
            break;
          }
        case 0x8000: {
            Stream.Skip(Stream.ReadByte());
            break;
          }
        case 0x9000: {
            if ((c_N7 & 0x80) == 0) {
              Stream.Skip(Stream.ReadByte());
            } else {
              Stream.Skip(Stream.ReadUInt16());
            }
            break;
          }
        case 0xA000: {
            if ((c_N7 & 0x80) == 0) {
              Stream.Skip(1);
            } else {
              Stream.Skip(Stream.ReadByte());
            }
            break;
          }
        case 0xB000: {
            // Bits 6-7 pick either a single byte or a length prefix of 1, 2 or 3 bytes; mode
            // 0xF000 follows the same rule.
            if ((c_N7 & 0xC0) == 0) {
              Stream.Skip(1);
            } else if ((c_N7 & 0xC0) == 0x40) {
              Stream.Skip(Stream.ReadByte());
            } else if ((c_N7 & 0xC0) == 0x80) {
              Stream.Skip(Stream.ReadUInt16());
            } else {
              Stream.Skip(Stream.ReadUInt24());
            }
            break;
          }
        // Modes 0xC000 and 0x1000 have no body, while 0xD000 and 0xE000 have one byte.
        case 0xC000: {
            break;
          }
        case 0xD000: {
            Stream.Skip(1);
            break;
          }
        case 0xE000: {
            Stream.Skip(1);
            break;
          }
        case 0xF000: {
            if ((c_N7 & 0xC0) == 0) {
              Stream.Skip(1);
            } else if ((c_N7 & 0xC0) == 0x40) {
              Stream.Skip(Stream.ReadByte());
            } else if ((c_N7 & 0xC0) == 0x80) {
              Stream.Skip(Stream.ReadUInt16());
            } else {
              Stream.Skip(Stream.ReadUInt24());
            }
            break;
          }
        default: {
            throw new Exception("Error CKB.SkipAttrR(c_N7) mode=" + Convert.ToString(mode, 16));
          }
      }
    }
    private void SkipAttrC(byte c_N7) {
      // 3840 equals 0x0f00, the same mode nibble RewriteCb uses to choose its layout.
      switch (mode & 3840) {
        case 0x0100: {
            Int64 l = 0;
            // Bits 2-3 give the width of a length prefix (0 = none, then 1 to 3 bytes), and that
            // many payload bytes follow it.
            Int32 k = c_N7 & 12;
            switch (k) {
              case 4:
                l = Stream.ReadByte();
                break;
              case 8:
                l = Stream.ReadUInt16();
                break;
              case 12:
                l = Stream.ReadUInt24();
                break;
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            break;
          }
        case 0x0b00: {
            // Uses the same flag-byte walk as RewriteCb's C11 path, but with no fixed prefix, and
            // it also skips the final payload instead of stopping at it.
            Byte t = Stream.ReadByte();
            Int64 l = 0;
            Int32 k = t & 3;
            switch (k) {
              case 0x01:
                l = Stream.ReadByte();
                break;
              case 0x02:
                l = Stream.ReadUInt16();
                break;
              case 0x03:
                l = Stream.ReadUInt24();
                break;
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 4) == 4) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 8) == 8) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 16) == 16) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 32) == 32) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            k = t & 0xC0;
            switch (k) {
              case 0x40:
                l = Stream.ReadByte();
                break;
              case 0x80:
                l = Stream.ReadUInt16();
                break;
              case 0xC0:
                l = Stream.ReadUInt24();
                break;
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            break;
          }
        case 0x0c00: {
            // Same walk as layout 0x0b00, except that widths coded 3 read four-byte lengths.
            Byte t = Stream.ReadByte();
            Int64 l = 0;
            Int32 k = t & 3;
            switch (k) {
              case 0x01:
                l = Stream.ReadByte();
                break;
              case 0x02:
                l = Stream.ReadUInt16();
                break;
              case 0x03:
                l = Stream.ReadUInt32();
                break;
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((k = t & 4) == 4) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 8) == 8) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 16) == 16) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 32) == 32) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            k = t & 0xC0;
            switch (k) {
              case 0x40:
                l = Stream.ReadByte();
                break;
              case 0x80:
                l = Stream.ReadUInt16();
                break;
              case 0xC0:
                l = Stream.ReadUInt32();
                break;
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            break;
          }
        // Layout 0x0d00 has no body after the type byte.
        case 0x0d00: {
            break;
          }
        case 0x0f00: {
            // Same four-byte variant as layout 0x0c00.
            Byte t = Stream.ReadByte();
            Int64 l = 0;
            Int32 k = t & 3;
            switch (k) {
              case 0x01:
                l = Stream.ReadByte();
                break;
              case 0x02:
                l = Stream.ReadUInt16();
                break;
              case 0x03:
                l = Stream.ReadUInt32();
                break;
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 4) == 4) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 8) == 8) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 16) == 16) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            if ((t & 32) == 32) {
              l = Stream.ReadByte();
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            l = 0;
            k = t & 0xC0;
            switch (k) {
              case 0x40:
                l = Stream.ReadByte();
                break;
              case 0x80:
                l = Stream.ReadUInt16();
                break;
              case 0xC0:
                l = Stream.ReadUInt32();
                break;
            }
            if (l != 0) {
              Stream.Skip(l);
            }
            break;
          }
        default: {
            throw new Exception("Error CKB.SkipAttrC(c_N7) mode=" + Convert.ToString(mode, 16));
          }
      }
    }
    /// <summary>
    /// Jumps over one whole attribute, taking the ReadLen result as counted from the attribute's
    /// first byte; for example, an attribute at 100 with length 7 leaves Stream at 107.
    /// </summary>
    private void Skip() {
      Int64 pos = Stream.Position;
      long l = ReadLen(Stream.ReadByte());
      Stream.Position = pos + l;
    }
  }
}
