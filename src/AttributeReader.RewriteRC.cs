public partial class TORRORIO
{
	public sealed partial class AttributeReader : System.IDisposable
	{
		/// <summary>
		/// Overwrites the single-byte value of the record whose header byte is at pos, leaving the
		/// record's layout untouched. The instance's mode field, masked with 0xF000, selects one of
		/// sixteen layouts. Each layout either rejects a single-byte value outright, or checks the
		/// header flags that mark the stored value as one byte, then steps past a fixed number of
		/// bytes and writes r there. All checks run before the write, so a thrown exception leaves
		/// the stored bytes unchanged, although the stream position will have moved past what was
		/// read.
		/// </summary>
		public void RewriteR(long pos, byte r)
		{
			// Each call seeks to pos itself, so callers need not leave Stream.Position anywhere in
			// particular; on success it ends just past the written data.
			Stream.Position = pos;
			byte header = Stream.ReadByte();
			// The low two bits of the header tag the record kind: 3 here, while the string
			// rewriters below require 2.
			if (((int)header & 3) != 3)
			{
				throw new System.Exception("Error CKB.RewriteR c1N7_R_ != c_N7(" + (header & 3) + ")");
			}
			// Layout 0x0000: header bits 5 to 7 must equal 0x20, the single-byte form, and the
			// value sits directly after the header at pos+1. The other values of those bits
			// (empty, null, length-prefixed) are handled by the byte[] overload.
			if ((mode & 61440) == 0)
			{
				if (((int)header & 224) != 32)
				{
					throw new System.Exception("Error CKB.RewriteR byte modeR0");
				}
				Stream.WriteByte(r);
			}
			else
			{
				// Layouts 0x1000 and 0x2000 have no single-byte form, so any attempt throws.
				if ((mode & 61440) == 4096)
				{
					throw new System.Exception("Error CKB.RewriteR byte modeR1");
				}
				if ((mode & 61440) == 8192)
				{
					throw new System.Exception("Error CKB.RewriteR byte modeR2");
				}
				// In layout 0x3000, a clear header bit 0x80 marks a single byte stored at pos+1. A
				// set bit means a length-prefixed array, which the byte[] overload handles.
				if ((mode & 61440) == 12288)
				{
					if (((int)header & 128) != 0)
					{
						throw new System.Exception("Error CKB.RewriteR byte modeR3");
					}
					Stream.WriteByte(r);
				}
				else
				{
					// Layouts 0x4000 through 0x9000 store only arrays.
					if ((mode & 61440) == 16384)
					{
						throw new System.Exception("Error CKB.RewriteR byte modeR4");
					}
					if ((mode & 61440) == 20480)
					{
						throw new System.Exception("Error CKB.RewriteR byte modeR5");
					}
					if ((mode & 61440) == 24576)
					{
						throw new System.Exception("Error CKB.RewriteR byte modeR6");
					}
					if ((mode & 61440) == 28672)
					{
						throw new System.Exception("Error CKB.RewriteR byte modeR7");
					}
					if ((mode & 61440) == 32768)
					{
						throw new System.Exception("Error CKB.RewriteR byte modeR8");
					}
					if ((mode & 61440) == 36864)
					{
						throw new System.Exception("Error CKB.RewriteR byte modeR9");
					}
					// Layout 0xA000 uses the same bit 0x80 test as 0x3000, but the value lies two
					// bytes further on.
					if ((mode & 61440) == 40960)
					{
						if (((int)header & 128) != 0)
						{
							throw new System.Exception("Error CKB.RewriteR byte to byte[] modeR10");
						}
						// Stepping over pos+1 and pos+2 puts the write at pos+3.
						Stream.Skip(2L);
						Stream.WriteByte(r);
					}
					else if ((mode & 61440) == 45056)
					{
						// Layout 0xB000 reads both top header bits. 00 means a single byte, while
						// 01, 10 and 11 give the width of an array length field.
						if (((int)header & 192) != 0)
						{
							throw new System.Exception("Error CKB.RewriteR byte to byte[] modeR11");
						}
						Stream.Skip(2L);
						Stream.WriteByte(r);
					}
					else
					{
						if ((mode & 61440) == 49152)
						{
							throw new System.Exception("Error CKB.RewriteR byte modeR12");
						}
						// Layouts 0xD000 and 0xE000 check no header flags; the byte goes to pos+2
						// or pos+3 respectively.
						if ((mode & 61440) == 53248)
						{
							Stream.Skip(1L);
							Stream.WriteByte(r);
						}
						else if ((mode & 61440) == 57344)
						{
							Stream.Skip(2L);
							Stream.WriteByte(r);
						}
						else
						{
							if ((mode & 61440) != 61440)
							{
								throw new System.Exception("Error CKB.RewriteR(pos, byte) mode=" + System.Convert.ToString(mode, 16));
							}
							// Layout 0xF000 tests the same two bits as 0xB000 and skips one more
							// byte, so the value is written at pos+4.
							if (((int)header & 192) != 0)
							{
								throw new System.Exception("Error CKB.RewriteR byte to byte[] modeR15");
							}
							Stream.Skip(3L);
							Stream.WriteByte(r);
						}
					}
				}
			}
		}
		/// <summary>
		/// Overwrites the array payload of the record at pos without changing its size. For each
		/// layout the method decodes the length already stored and throws unless it equals
		/// r.Length, so a rewrite can replace bytes but never grow or shrink the record. Layouts
		/// come from mode &amp; 0xF000 as in the byte overload. Where a layout stores both forms,
		/// the header bits that mean single byte are rejected here. Every check precedes the single
		/// write.
		/// </summary>
		public void RewriteR(long pos, byte[] r)
		{
			Stream.Position = pos;
			byte header = Stream.ReadByte();
			if (((int)header & 3) != 3)
			{
				throw new System.Exception("Error CKB.RewriteR c1N7_R_ != c_N7(" + (header & 3) + ")");
			}
			// Layout 0x0000 encodes the form in header bits 5 to 7: 0x20 for a single byte, 0x00
			// for empty, 0xE0 for null, and 0x40, 0x60, 0x80 or 0xA0 for a length field of 1, 2, 3
			// or 4 bytes after the header.
			if ((mode & 61440) == 0)
			{
				if (((int)header & 224) == 32)
				{
					throw new System.Exception("Error CKB.RewriteR byte[] to byte modeR0");
				}
				// A null array is accepted only when the record already stores null. There is
				// nothing to write, so the method returns with the stream just past the header.
				if (r == null)
				{
					if (((int)header & 224) != 224)
					{
						throw new System.Exception("Error CKB.RewriteR null modeR0");
					}
					return;
				}
				// An empty array likewise needs a stored empty form and writes nothing.
				if (r.Length == 0)
				{
					if (((int)header & 224) != 0)
					{
						throw new System.Exception("Error CKB.RewriteR byte[0] modeR0");
					}
					return;
				}
				// The branch is chosen from r.Length, and the stored header code and length must
				// both agree with it. Example: r.Length 300 requires bits 0x60 and a UInt16 at
				// pos+1 equal to 300, and the data is then written from pos+3.
				if (r.Length < 256)
				{
					if (((int)header & 224) != 64)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
					if (Stream.ReadByte() != (byte)r.Length)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
				}
				else if (r.Length < 65536)
				{
					if (((int)header & 224) != 96)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
					if (Stream.ReadUInt16() != (ushort)r.Length)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
				}
				else if (r.Length < 16777216)
				{
					if (((int)header & 224) != 128)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
					if ((int)Stream.ReadUInt24() != r.Length)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
				}
				else if (r.Length < 4294967296L)
				{
					if (((int)header & 224) != 160)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
					if ((int)Stream.ReadUInt32() != r.Length)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
				}
				else
				{
					if (r.Length >= 1099511627776L)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 too long");
					}
					if (((int)header & 224) != 192)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
					if ((long)Stream.ReadUInt40() != r.Length)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR0 r.Length=" + r.Length);
					}
				}
				// The payload goes straight after the length field, over the old payload of the
				// same size.
				Stream.Write(r);
			}
			else
			{
				if ((mode & 61440) == 4096)
				{
					throw new System.Exception("Error CKB.RewriteR byte[] modeR1");
				}
				if ((mode & 61440) == 8192)
				{
					// Layout 0x2000 packs a 13-bit length: the low five bits sit in header bits 3
					// to 7 and the high eight in the byte at pos+2. Example: length 300 is stored
					// as header bits 0x60 (300 & 31 = 12, shifted left by 3) and byte 9 (300 >>
					// 5); 9 << 5 | 12 gives back 300. Lengths of 8192 or more cannot be
					// represented and throw.
					if (r.Length < 8192)
					{
						// The byte at pos+1 is not part of the length and is stepped over.
						Stream.Skip(1L);
						if (((long)((ulong)Stream.ReadByte() << 5) | ((long)header & 0xF8L) >> 3) != r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR2 r.Length=" + r.Length);
						}
					}
					else
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR2 too long");
					}
					// Data starts at pos+3.
					Stream.Write(r);
				}
				else if ((mode & 61440) == 12288)
				{
					// A set bit 0x80 marks the array form in layout 0x3000; a clear bit means a
					// single byte, which is rejected here.
					if (((int)header & 128) == 0)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] to byte modeR3");
					}
					// This layout has only a one-byte length at pos+1, so arrays of 256 bytes or
					// more throw.
					if (r.Length < 256)
					{
						if (((int)header & 128) != 128)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR3 r.Length=" + r.Length);
						}
						if (Stream.ReadByte() != (byte)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR3 r.Length=" + r.Length);
						}
					}
					else
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR3 too long");
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 16384)
				{
					// Layout 0x4000 is the 14-bit variant: six low bits sit in header bits 2 to 7
					// and eight high bits at pos+2. Example: length 1000 gives header bits 0xA0
					// (1000 & 63 = 40, shifted by 2) and byte 15 (1000 >> 6); 15 << 6 | 40 = 1000.
					if (r.Length < 16384)
					{
						Stream.Skip(1L);
						if (((long)((ulong)Stream.ReadByte() << 6) | ((long)header & 0xFCL) >> 2) != r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR4 r.Length=" + r.Length);
						}
					}
					else
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR4 too long");
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 20480)
				{
					// Layout 0x5000 keeps a one-byte length at pos+1 with no header flag to check,
					// which limits arrays to 255 bytes.
					if (r.Length < 256)
					{
						if (Stream.ReadByte() != (byte)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR5 r.Length=" + r.Length);
						}
					}
					else
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR5 too long");
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 24576)
				{
					// Layout 0x6000 selects the length width with header bit 0x80: clear for one
					// byte, set for a UInt16, both at pos+1. Arrays of 65536 bytes or more throw.
					if (r.Length < 256)
					{
						if (((int)header & 128) != 0)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR6 r.Length=" + r.Length);
						}
						if (Stream.ReadByte() != (byte)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR6 r.Length=" + r.Length);
						}
					}
					else if (r.Length < 65536)
					{
						if (((int)header & 128) != 128)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR6 r.Length=" + r.Length);
						}
						if (Stream.ReadUInt16() != (ushort)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR6 r.Length=" + r.Length);
						}
					}
					else
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR6 too long");
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 28672)
				{
					// Layout 0x7000 places the same bit-0x80-selected length field after three
					// skipped bytes, at pos+4.
					Stream.Skip(3L);
					// Arrays shorter than 256 need the one-byte form; a longer one is compared
					// against a UInt16.
					if (r.Length < 256)
					{
						if (((int)header & 128) != 0)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR7 r.Length=" + r.Length);
						}
						if (Stream.ReadByte() != (byte)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR7 r.Length=" + r.Length);
						}
					}
					else
					{
						if (((int)header & 128) != 128)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR7 r.Length=" + r.Length);
						}
						if (Stream.ReadUInt16() != (ushort)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR7 r.Length=" + r.Length);
						}
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 32768)
				{
					// Layout 0x8000 has only a one-byte length, at pos+3, with no header flag.
					Stream.Skip(2L);
					if (Stream.ReadByte() != (byte)r.Length)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR8 r.Length=" + r.Length);
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 36864)
				{
					// Layout 0x9000 matches 0x7000 but skips two bytes, so the length field is at
					// pos+3.
					Stream.Skip(2L);
					if (r.Length < 256)
					{
						if (((int)header & 128) != 0)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR9 r.Length=" + r.Length);
						}
						if (Stream.ReadByte() != (byte)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR9 r.Length=" + r.Length);
						}
					}
					else
					{
						if (((int)header & 128) != 128)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR9 r.Length=" + r.Length);
						}
						if (Stream.ReadUInt16() != (ushort)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR9 r.Length=" + r.Length);
						}
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 40960)
				{
					// Layout 0xA000 needs bit 0x80 set for the array form and then bit 0x40 clear.
					// The top two bits must therefore read 10, which gives a one-byte length at
					// pos+3.
					if (((int)header & 128) == 0)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] to byte modeR10");
					}
					Stream.Skip(2L);
					if (((int)header & 192) != 128)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR10 r.Length=" + r.Length);
					}
					if (Stream.ReadByte() != (byte)r.Length)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] modeR10 r.Length=" + r.Length);
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 45056)
				{
					// Layout 0xB000 reads the top two header bits as a width code: 01 for one
					// byte, 10 for a UInt16, 11 for a UInt24, with the length field at pos+3. Code
					// 00 is the single-byte form and is rejected here.
					if (((int)header & 192) == 0)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] to byte modeR11");
					}
					Stream.Skip(2L);
					// The required code is chosen from r.Length, so a length stored wider than
					// needed still throws. For example, 200 stored under code 10 fails.
					if (r.Length < 256)
					{
						if (((int)header & 192) != 64)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR11 r.Length=" + r.Length);
						}
						if (Stream.ReadByte() != (byte)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR11 r.Length=" + r.Length);
						}
					}
					else if (r.Length < 65536)
					{
						if (((int)header & 192) != 128)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR11 r.Length=" + r.Length);
						}
						if (Stream.ReadUInt16() != (ushort)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR11 r.Length=" + r.Length);
						}
					}
					else
					{
						if (((int)header & 192) != 192)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR11 r.Length=" + r.Length);
						}
						if ((int)Stream.ReadUInt24() != r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR11 r.Length=" + r.Length);
						}
					}
					Stream.Write(r);
				}
				else if ((mode & 61440) == 49152)
				{
					// Layouts 0xC000, 0xD000 and 0xE000 have no array form.
					throw new System.Exception("Error CKB.RewriteR byte[] modeR12");
				}
				else if ((mode & 61440) == 53248)
				{
					throw new System.Exception("Error CKB.RewriteR byte[] modeR13");
				}
				else if ((mode & 61440) == 57344)
				{
					throw new System.Exception("Error CKB.RewriteR byte[] modeR14");
				}
				else if ((mode & 61440) == 61440)
				{
					// Layout 0xF000 follows 0xB000 with one more skipped byte. Example: a
					// 70000-byte array needs top bits 11 and a UInt24 of 70000 at pos+4 to pos+6,
					// and the data is written from pos+7.
					if (((int)header & 192) == 0)
					{
						throw new System.Exception("Error CKB.RewriteR byte[] to byte modeR15");
					}
					Stream.Skip(3L);
					if (r.Length < 256)
					{
						if (((int)header & 192) != 64)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR15 r.Length=" + r.Length);
						}
						if (Stream.ReadByte() != (byte)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR15 r.Length=" + r.Length);
						}
					}
					else if (r.Length < 65536)
					{
						if (((int)header & 192) != 128)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR15 r.Length=" + r.Length);
						}
						if (Stream.ReadUInt16() != (ushort)r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR15 r.Length=" + r.Length);
						}
					}
					else
					{
						if (((int)header & 192) != 192)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR15 r.Length=" + r.Length);
						}
						if ((int)Stream.ReadUInt24() != r.Length)
						{
							throw new System.Exception("Error CKB.RewriteR byte[] modeR15 r.Length=" + r.Length);
						}
					}
					Stream.Write(r);
				}
				else
				{
					throw new System.Exception("Error CKB.RewriteR(pos, byte[]) mode=" + System.Convert.ToString(mode, 16));
				}
			}
		}
		/// <summary>
		/// Replaces the main text of a C record (header low bits 2) with text of the same UTF-8
		/// byte length. The layout comes from mode &amp; 0x0F00. Each accepted layout locates a
		/// size code, reads a length field of the width that code gives, and throws unless the
		/// stored length equals the encoded text length, so the record size never changes.
		/// </summary>
		public void RewriteCtext(long pos, string text)
		{
			Stream.Position = pos;
			byte header = Stream.ReadByte();
			if (((int)header & 3) != 2)
			{
				throw new System.Exception("Error CKB.RewriteCtext c1N7_C_ != c_N7(" + (header & 3) + ")");
			}
			// Layout 0x100 keeps the size code in header bits 2 and 3, with the length field after
			// three skipped bytes at pos+4. Code 4 means one byte, 8 a UInt16 and 12 a UInt24.
			if ((mode & 3840) == 256)
			{
				Stream.Skip(3L);
				long length = 0L;
				int sizeCode = (int)header & 0xC;
				// A size code of 0 leaves length at 0, so only text that encodes to zero bytes
				// passes, and the write then writes nothing.
				if (sizeCode == 4)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 8)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 12)
				{
					length = (long)Stream.ReadUInt24();
				}
				// The comparison counts UTF-8 bytes, not characters. For example, "héllo" has five
				// characters but encodes to six bytes, so it can only replace a stored text of
				// length 6.
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCtext modeC1 len=" + length);
				}
				Stream.Write(bytes);
			}
			else if ((mode & 3840) == 2816)
			{
				// Layouts 0xB00, 0xC00 and 0xF00 move the size code into the low two bits of a
				// flags byte that follows a fixed prefix. Here the prefix is three bytes, so the
				// flags byte is at pos+4, and code 3 means a UInt24.
				Stream.Skip(3L);
				long length = 0L;
				int sizeCode = Stream.ReadByte() & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt24();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCtext modeC11 len=" + length);
				}
				Stream.Write(bytes);
			}
			else if ((mode & 3840) == 3072)
			{
				// Layout 0xC00 has no prefix: the flags byte is at pos+1, and code 3 means a
				// UInt32 rather than a UInt24.
				long length = 0L;
				int sizeCode = Stream.ReadByte() & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCtext modeC12 len=" + length);
				}
				Stream.Write(bytes);
			}
			else
			{
				// Layout 0xD00 holds no rewritable text, and every layout other than 0xF00 also
				// throws.
				if ((mode & 3840) == 3328)
				{
					throw new System.Exception("Error CKB.RewriteCtext modeC13");
				}
				if ((mode & 3840) != 3840)
				{
					throw new System.Exception("Error CKB.RewriteCtext mode=" + System.Convert.ToString(mode, 16));
				}
				// Layout 0xF00 has a four-byte prefix, which puts the flags byte at pos+5; its
				// widths follow 0xC00.
				Stream.Skip(4L);
				long length = 0L;
				int sizeCode = Stream.ReadByte() & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCtext modeC15 len=" + length);
				}
				Stream.Write(bytes);
			}
		}
		/// <summary>
		/// Replaces the t field of a C record, which lies after the main text. The method walks the
		/// record as RewriteCtext does up to the text length, steps over the text itself, then
		/// reads t's own one-byte length. The new value must encode to exactly that many UTF-8
		/// bytes.
		/// </summary>
		public void RewriteCt(long pos, string t)
		{
			Stream.Position = pos;
			byte header = Stream.ReadByte();
			if (((int)header & 3) != 2)
			{
				throw new System.Exception("Error RewriteCt c1N7_C_ != c_N7(" + (header & 3) + ")");
			}
			// Layout 0x100 has no flags byte and so no t field.
			if ((mode & 3840) == 256)
			{
				throw new System.Exception("Error CKB.RewriteCt(pos) modeC1");
			}
			if ((mode & 3840) == 2816)
			{
				Stream.Skip(3L);
				long length = 0L;
				// In the flags byte, bits 0 and 1 give the width of the text length field, and bit
				// 0x04 marks that a t field is present.
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt24();
				}
				// Stepping over the text bytes lands on the t length byte. A text size code of 0
				// means there is no length field and no text bytes.
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				// With bit 0x04 clear, length stays 0, so only an empty string passes and nothing
				// is written. Example for this layout: flags 0x05 at pos+4, text length 4 at
				// pos+5, text at pos+6 to pos+9, t length at pos+10, and t written from pos+11.
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				// Because t's length is a single byte, a matching value is at most 255 UTF-8
				// bytes.
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(t);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCt modeC11 len=" + length);
				}
				Stream.Write(bytes);
			}
			else if ((mode & 3840) == 3072)
			{
				// Layout 0xC00 performs the same walk starting from a flags byte at pos+1; its
				// text length field may be a UInt32.
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(t);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCt modeC12 len=" + length);
				}
				Stream.Write(bytes);
			}
			else
			{
				// Layout 0xD00 and any unlisted layout throw. Layout 0xF00 walks from a flags byte
				// at pos+5.
				if ((mode & 3840) == 3328)
				{
					throw new System.Exception("Error CKB.RewriteCt modeC13");
				}
				if ((mode & 3840) != 3840)
				{
					throw new System.Exception("Error CKB.RewriteCt mode=" + System.Convert.ToString(mode, 16));
				}
				Stream.Skip(4L);
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(t);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCt modeC15 len=" + length);
				}
				Stream.Write(bytes);
			}
		}
		/// <summary>
		/// Replaces the n field, which follows the text and the optional t field. The walk skips
		/// each earlier field in order, and flag bit 0x08 marks n as present with its own one-byte
		/// length.
		/// </summary>
		public void RewriteCn(long pos, string n)
		{
			Stream.Position = pos;
			byte header = Stream.ReadByte();
			if (((int)header & 3) != 2)
			{
				throw new System.Exception("Error RewriteCn c1N7_C_ != c_N7(" + (header & 3) + ")");
			}
			// As with t, layout 0x100 carries no optional fields.
			if ((mode & 3840) == 256)
			{
				throw new System.Exception("Error CKB.RewriteCn(pos) modeC1");
			}
			if ((mode & 3840) == 2816)
			{
				Stream.Skip(3L);
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt24();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				// An absent t field occupies no bytes: length stays 0 and nothing is skipped, so n
				// then starts right after the text.
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				// Example: flags 0x09 has size code 1, bit 0x04 clear and bit 0x08 set, so the n
				// length byte directly follows the text.
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(n);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCn modeC11 len=" + length);
				}
				Stream.Write(bytes);
			}
			else if ((mode & 3840) == 3072)
			{
				// Layout 0xC00 walks the same fields from a flags byte at pos+1.
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(n);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCn modeC12 len=" + length);
				}
				Stream.Write(bytes);
			}
			else
			{
				// Layout 0xF00 is reached after 0xD00 and unknown layouts are rejected, and it
				// walks from pos+5.
				if ((mode & 3840) == 3328)
				{
					throw new System.Exception("Error CKB.RewriteCn modeC13");
				}
				if ((mode & 3840) != 3840)
				{
					throw new System.Exception("Error CKB.RewriteCn mode=" + System.Convert.ToString(mode, 16));
				}
				Stream.Skip(4L);
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				// The stored n length is compared with the UTF-8 byte count of n, so a different
				// size throws rather than shifting the later fields.
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(n);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCn modeC15 len=" + length);
				}
				Stream.Write(bytes);
			}
		}
		/// <summary>
		/// Replaces the k field, fourth in the fixed order text, t, n, k, with presence flag bit
		/// 0x10. Text, t and n are skipped in turn, and an absent field takes no bytes.
		/// </summary>
		public void RewriteCk(long pos, string k)
		{
			Stream.Position = pos;
			byte header = Stream.ReadByte();
			if (((int)header & 3) != 2)
			{
				throw new System.Exception("Error RewriteCk c1N7_C_ != c_N7(" + (header & 3) + ")");
			}
			// Layout 0x100 has no k field.
			if ((mode & 3840) == 256)
			{
				throw new System.Exception("Error CKB.RewriteCk(pos) modeC1");
			}
			if ((mode & 3840) == 2816)
			{
				Stream.Skip(3L);
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt24();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				// Each optional field before k is one length byte followed by that many bytes, so
				// each holds at most 255 bytes.
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				// Example: flags 0x12 gives a UInt16 text length with t and n absent, so after the
				// UInt16 and the text, the next byte is k's length.
				if ((flags & 0x10) == 0x10)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(k);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCk modeC11 len=" + length);
				}
				Stream.Write(bytes);
			}
			else if ((mode & 3840) == 3072)
			{
				// Layout 0xC00 starts the walk from a flags byte at pos+1.
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 0x10) == 0x10)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(k);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCk modeC12 len=" + length);
				}
				Stream.Write(bytes);
			}
			else
			{
				// Layout 0xD00 and unknown layouts throw. Layout 0xF00 walks from pos+5.
				if ((mode & 3840) == 3328)
				{
					throw new System.Exception("Error CKB.RewriteCk modeC13");
				}
				if ((mode & 3840) != 3840)
				{
					throw new System.Exception("Error CKB.RewriteCk mode=" + System.Convert.ToString(mode, 16));
				}
				Stream.Skip(4L);
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 0x10) == 0x10)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(k);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCk modeC15 len=" + length);
				}
				Stream.Write(bytes);
			}
		}
		/// <summary>
		/// Replaces the l field, last in the chain text, t, n, k, l, under flag bit 0x20. The walk
		/// steps over all four earlier fields, so every preceding length byte must be intact for
		/// the method to land on l's length.
		/// </summary>
		public void RewriteCl(long pos, string l)
		{
			Stream.Position = pos;
			byte header = Stream.ReadByte();
			if (((int)header & 3) != 2)
			{
				throw new System.Exception("Error RewriteCl c1N7_C_ != c_N7(" + (header & 3) + ")");
			}
			// Layout 0x100 has no l field.
			if ((mode & 3840) == 256)
			{
				throw new System.Exception("Error CKB.RewriteCl(pos) modeC1");
			}
			if ((mode & 3840) == 2816)
			{
				Stream.Skip(3L);
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt24();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 0x10) == 0x10)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				// With bit 0x20 clear, only an empty l passes. Example for layout 0xB00: flags
				// 0x3D at pos+4 gives size code 1 and all of t, n, k and l present. With text 2
				// bytes, t 1, n 0 and k 3, the l length byte sits at pos+15 and l is written from
				// pos+16.
				if ((flags & 0x20) == 0x20)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(l);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCl modeC11 len=" + length);
				}
				Stream.Write(bytes);
			}
			else if ((mode & 3840) == 3072)
			{
				// Layout 0xC00 starts the same walk at pos+1.
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 0x10) == 0x10)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 0x20) == 0x20)
				{
					length = (long)Stream.ReadByte();
				}
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(l);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCl modeC12 len=" + length);
				}
				Stream.Write(bytes);
			}
			else
			{
				// Layout 0xD00 and unknown layouts throw. Layout 0xF00 starts the walk at pos+5.
				if ((mode & 3840) == 3328)
				{
					throw new System.Exception("Error CKB.RewriteCl modeC13");
				}
				if ((mode & 3840) != 3840)
				{
					throw new System.Exception("Error CKB.RewriteCl mode=" + System.Convert.ToString(mode, 16));
				}
				Stream.Skip(4L);
				long length = 0L;
				int flags = (int)Stream.ReadByte();
				int sizeCode = flags & 3;
				if (sizeCode == 1)
				{
					length = (long)Stream.ReadByte();
				}
				else if (sizeCode == 2)
				{
					length = (long)Stream.ReadUInt16();
				}
				else if (sizeCode == 3)
				{
					length = (long)Stream.ReadUInt32();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 4) == 4)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 8) == 8)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 0x10) == 0x10)
				{
					length = (long)Stream.ReadByte();
				}
				if (length != 0L)
				{
					Stream.Skip(length);
				}
				length = 0L;
				if ((flags & 0x20) == 0x20)
				{
					length = (long)Stream.ReadByte();
				}
				// Since the lengths matched, the write covers exactly the old l bytes.
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(l);
				if (length != bytes.Length)
				{
					throw new System.Exception("Error RewriteCl modeC15 len=" + length);
				}
				Stream.Write(bytes);
			}
		}
	}
}
