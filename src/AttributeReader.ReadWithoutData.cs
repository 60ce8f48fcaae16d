/*
 * Decodes variable-layout records from Stream at a given position. The low two bits of each
 * record's first (flag) byte pick one of four kinds, and a four-bit field of mode picks that
 * kind's layout: bits 0-3 for kind 0, 4-7 for kind 1, 8-11 for kind 2 and 12-15 for kind 3.
 * ReadAttrWithout_b builds a Neuron, ListNode, TreeNode or RawAttribute from a record and then
 * seeks to the record's end. The Read_len and Read_pos pairs only report a payload length or
 * payload start without building objects, and the kind-2 accessors skip header bytes before
 * handing off to their parameterless overloads. Every pos-taking reader except GetAttrWithLst
 * seeks Stream to pos itself and leaves it moved, so the stream's position is shared state between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

public partial class TORRORIO
{
    public sealed partial class AttributeReader : IDisposable
    {
        /// <summary>
        /// Decodes the record at pos into an object whose type comes from the flag byte's low two
        /// bits: 0 gives a Neuron, 1 a ListNode, 2 a TreeNode and 3 a RawAttribute. Each kind reads
        /// its layout from its own nibble of mode. Kind 0 with layout 1 or 15, kind 2 with layout
        /// 3328, and kind 3 with layout 4096 or 49152 read nothing past the flag byte. Unlisted
        /// layouts of kinds 0, 1 and 2 throw.
        /// </summary>
        public object ReadAttrWithout_b(long pos)
		{
			Stream.Position = pos;
			byte flagByte = Stream.ReadByte();
			// end is fixed before any payload is read, and every kind finishes by seeking there,
			// so the stream lands on the byte after the record even when a layout reads fewer
			// bytes than the record holds.
			long end = ReadLen(flagByte) + pos;
			// bits is reused later to hold other bits of the flag byte. Only this first value
			// selects the record kind.
			int bits = flagByte & 3;
			if (bits == 0) // A
			{
				TreeNode.Neuron neuron = new TreeNode.Neuron
				{
					Position2 = pos
				};
				// Layout 0 takes the value's width from the top three flag bits (mask 224). 0 and
				// 32 stand for the constants 0 and 1 with no bytes read, 64 to 192 read 1, 2, 3, 4
				// or 5 bytes, and 224 stores null. Every non-null result is widened to long, so
				// Value is an 8-byte array. Example: flag 0x40 followed by byte 7 stores
				// GetBytes(7L).
				if ((mode & 15) == 0)
				{
					if ((flagByte & 224) == 0)
					{
						neuron.Value = System.BitConverter.GetBytes((long)0uL);
					}
					else if ((flagByte & 224) == 32)
					{
						neuron.Value = System.BitConverter.GetBytes(1uL);
					}
					else if ((flagByte & 224) == 64)
					{
						neuron.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
					}
					else if ((flagByte & 224) == 96)
					{
						neuron.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt16());
					}
					else if ((flagByte & 224) == 128)
					{
						neuron.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt24());
					}
					else if ((flagByte & 224) == 160)
					{
						neuron.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt32());
					}
					else if ((flagByte & 224) == 192)
					{
						neuron.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt40());
					}
					else
					{
						neuron.Value = null;
					}
				}
				else if ((mode & 15) != 1)
				{
					if ((mode & 15) == 7)
					{
						neuron.Value = Stream.ReadByte();
					}
					else if ((mode & 15) == 9)
					{
						// Flag bit 7 picks a one-byte or two-byte length prefix, and that many
						// bytes follow as the value.
						if ((flagByte & 128) == 0)
						{
							neuron.Value = Stream.Read(Stream.ReadByte());
						}
						else
						{
							neuron.Value = Stream.Read(Stream.ReadUInt16());
						}
					}
					else if ((mode & 15) == 14)
					{
						neuron.Value = Stream.ReadByte();
					}
					else if ((mode & 15) != 15)
					{
						throw new Exception("Error CKB.ReadAttr(pos) A mode=" + Convert.ToString(mode, 16));
					}
				}
				Stream.Position = end;
				return neuron;
			}
			if (bits == 1) // L
			{
				TreeNode.ListNode l = new TreeNode.ListNode
				{
					Position3 = pos
				};
				if ((mode & 240) == 0)
				{
					// Layout 0 of a list holds one element. With flag bit 2 clear, flag bits 3-7
					// become the element's high bits, placed above the next byte by shifting them
					// up 5. If those bits are all zero, the element stays a plain byte. Example:
					// flag 0x09 keeps 8, 8 << 5 is 256, and a next byte of 0x2A gives 298. With
					// bit 2 set, one full ushort is read instead.
					if ((flagByte & 4) == 0)
					{
						ushort high = (ushort)(flagByte & 248);
						if (high == 0)
                        {
							l.Payload = new List<byte>
							{
								Stream.ReadByte()
							};
                        }
						else
                        {
							l.Payload = new List<ushort>
							{
								(ushort)((int)Stream.ReadByte() | (int)high << 5)
							};
						}
					}
					else
                    {
						l.Payload = new List<ushort>
						{
							Stream.ReadUInt16()
						};
					}
				}
				else if ((mode & 240) == 16)
				{
					// Count is flag bits 2-7 plus one, so 1 to 64 floats follow directly with no
					// further header.
					int count = (flagByte >> 2) + 1;
					List<float> list = new List<float>(count);
					for (int i = 0; i < count; i++)
					{
						list.Add(Stream.ReadSingle());
					}
					l.Payload = list;
				}
				else if ((mode & 240) == 80)
				{
					// Count has a short and a long form. With flag bit 7 clear it is bits 3-6 (0
					// to 15). With bit 7 set, bits 3-6 move to bits 8-11 and the byte right after
					// the flag byte, read by absolute position pos + 1, supplies the low eight
					// bits. Example: flag 0x95 gives 0x10 << 5 = 512, a following byte of 3 gives
					// 515, and the increment below makes 516.
					int count = 0;
					if ((flagByte & 128) == 128)
					{
						count = (flagByte & 120) << 5;
						count |= (int)Stream.GetByte(pos + 1L);
					}
					else
					{
						count = (flagByte & 120) >> 3;
					}
					// The count is stored minus one, so it is always at least 1. The count == 0
					// branches below are never taken.
					count++;
					// Flag bit 2 picks the element type: clear gives raw bytes, set gives ushorts.
					bits = (flagByte & 4);
                    if (bits == 0)
                    {
                        if (count == 0)
                        {
							l.Payload = new List<byte>();
						}
                        else
                        {
							l.Payload = new List<byte>(Stream.Read(count));
                        }
                    }
                    else
                    {
						List<ushort> list = new List<ushort>(count);
						// With more than two ushort elements a bitmap comes first, with a byte
						// count that DivRem derives from count and 8. Bit j set means element j is
						// a full ushort; clear means it is stored as one byte and widened. One or
						// two elements have no bitmap and are all full ushorts.
						if (count > 2)
						{
							byte[] bitmap = Stream.Read(TORRORIO.TreeNode.DivRem(count, 8));
							int j = 0;
							while (j < count)
							{
								if (TORRORIO.TreeNode.ReadBit(bitmap, j) == 1)
								{
									list.Add(Stream.ReadUInt16());
								}
								else
								{
									list.Add(Stream.ReadByte());
								}
								j++;
							}
						}
						else
						{
							for (int j = 0; j < count; j++)
							{
								list.Add(Stream.ReadUInt16());
							}
						}
						l.Payload = list;
					}
				}
				else if ((mode & 240) == 96)
				{
					// Same short and long count scheme as layout 80, but with three count bits
					// (4-6). The short form gives 0 to 7, and the long form puts these bits at
					// 8-10 above the byte at pos + 1. Example: flag 0x2D is short form with bits
					// 4-6 equal to 2, so count is 3. Its bits 2-3 are 12, so three uints follow
					// behind a selector bitmap.
					int count = 0;
					if ((flagByte & 128) == 128)
					{
						count = (flagByte & 112) << 4;
						count |= (int)Stream.GetByte(pos + 1L);
					}
					else
					{
						count = (flagByte & 112) >> 4;
					}
					count++;
                    bits = (flagByte & 12);
                    // Flag bits 2-3 pick the element type: 4 bytes, 8 ushorts, 12 uints and 0
                    // ulongs.
                    switch (bits)
                    {
                        case 4:
							if (count == 0)
                            {
								l.Payload = new List<byte>();
							}
							else
                            {
								l.Payload = new List<byte>(Stream.Read(count));
							}
							break;
                        case 8:
							{
								List<ushort> list = new List<ushort>(count);
								if (count > 2)
								{
									// Same one-bit-per-element bitmap rule as the ushort lists of
									// layout 80.
									byte[] bitmap = Stream.Read(TORRORIO.TreeNode.DivRem(count, 8));
									int k = 0;
									while (k < count)
									{
										if (TORRORIO.TreeNode.ReadBit(bitmap, k) == 1)
										{
											list.Add(Stream.ReadUInt16());
										}
										else
										{
											list.Add(Stream.ReadByte());
										}
										k++;
									}
								}
								else
								{
									for (int k = 0; k < count; k++)
									{
										list.Add(Stream.ReadUInt16());
									}
								}
								l.Payload = list;
								break;
							}
                        case 12:
							{
								List<uint> list = new List<uint>(count);
								if (count > 2)
								{
									// Each uint element has a two-bit selector, read with ReadDBit
									// from a bitmap whose size DivRem derives from count and 4.
									// Selector 0 reads a byte, 1 a ushort, 2 a 24-bit value and 3
									// a full uint. Lists of up to two elements carry no bitmap and
									// are all full width.
									byte[] bitmap = Stream.Read(TORRORIO.TreeNode.DivRem(count, 4));
									for (int i = 0; i < count; i++)
									{
										if (TORRORIO.TreeNode.ReadDBit(bitmap, i) == 0)
										{
											list.Add(Stream.ReadByte());
										}
										else if (TORRORIO.TreeNode.ReadDBit(bitmap, i) == 1)
										{
											list.Add(Stream.ReadUInt16());
										}
										else if (TORRORIO.TreeNode.ReadDBit(bitmap, i) == 2)
										{
											list.Add(Stream.ReadUInt24());
										}
										else
										{
											list.Add(Stream.ReadUInt32());
										}
									}
								}
								else
								{
									for (int i = 0; i < count; i++)
									{
										list.Add(Stream.ReadUInt32());
									}
								}
								l.Payload = list;
								break;
							}
                        default:
							{
								List<ulong> list = new List<ulong>(count);
								if (count > 2)
								{
									// The ulong form uses the same two-bit selectors, but 2 reads
									// a full uint and 3 a full ulong.
									byte[] bitmap = Stream.Read(TORRORIO.TreeNode.DivRem(count, 4));
									int i = 0;
									while (i < count)
									{
										if (TORRORIO.TreeNode.ReadDBit(bitmap, i) == 0)
										{
											list.Add(Stream.ReadByte());
										}
										else if (TORRORIO.TreeNode.ReadDBit(bitmap, i) == 1)
										{
											list.Add(Stream.ReadUInt16());
										}
										else if (TORRORIO.TreeNode.ReadDBit(bitmap, i) == 2)
										{
											list.Add(Stream.ReadUInt32());
										}
										else
										{
											list.Add(Stream.ReadUInt64());
										}
										i++;
									}
								}
								else
								{
									for (int i = 0; i < count; i++)
									{
										list.Add(Stream.ReadUInt64());
									}
								}
								l.Payload = list;
								break;
							}
                    }
				}
				else if ((mode & 240) == 112)
				{
					// Count is built as in layout 80, but the elements have a fixed width and no
					// bitmap: bytes when flag bit 2 is clear, ushorts when it is set.
					int count = 0;
					if ((flagByte & 128) == 128)
					{
						count = (flagByte & 120) << 5;
						count |= (int)Stream.GetByte(pos + 1L);
					}
					else
					{
						count = (flagByte & 120) >> 3;
					}
					count++;
					bits = (flagByte & 4);
					if (bits == 0)
					{
						if (count == 0)
						{
							l.Payload = new List<byte>();
						}
						else
						{
							l.Payload = new List<byte>(Stream.Read(count));
						}
					}
					else
					{
						List<ushort> list = new List<ushort>(count);
						for (int n = 0; n < count; n++)
						{
							list.Add(Stream.ReadUInt16());
						}
						l.Payload = list;
					}
				}
				else if ((mode & 240) == 128)
				{
					// Count and element type are taken as in layout 96, but every element is read
					// at full width with no selector bitmap.
					int count = 0;
					if ((flagByte & 128) == 128)
					{
						count = (flagByte & 112) << 4;
						count |= (int)Stream.GetByte(pos + 1L);
					}
					else
					{
						count = (flagByte & 112) >> 4;
					}
					count++;
                    bits = (flagByte & 12);
                    switch (bits)
                    {
                        case 4:
							if (count == 0)
                            {
								l.Payload = new List<byte>();
							}
							else
                            {
								l.Payload = new List<byte>(Stream.Read(count));
							}
							break;
                        case 8:
							{
								List<ushort> list = new List<ushort>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadUInt16());
								}
								l.Payload = list;
								break;
							}
                        case 12:
							{
								List<uint> list = new List<uint>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadUInt32());
								}
								l.Payload = list;
								break;
							}
                        default:
							{
								List<ulong> list = new List<ulong>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadUInt64());
								}
								l.Payload = list;
								break;
							}
                    }
				}
				else if ((mode & 240) == 144)
				{
					// Two byte strings follow back to back. The first is 1 to 8 bytes long from
					// flag bits 2-4, the second 1 to 8 from bits 5-7. Example: flag 0x45 gives
					// lengths 2 and 3.
					l.Payload = new List<List<byte>>
					{
						new List<byte>(Stream.Read((int)((flagByte >> 2 & 7) + 1))),
						new List<byte>(Stream.Read((int)((flagByte >> 5 & 7) + 1)))
					};
				}
				else if ((mode & 240) == 160)
				{
					// Three byte strings follow, each 1 to 4 bytes long, taken from the flag bit
					// pairs 2-3, 4-5 and 6-7 in that order.
					l.Payload = new List<List<byte>>
					{
						new List<byte>(Stream.Read((int)((flagByte >> 2 & 3) + 1))),
						new List<byte>(Stream.Read((int)((flagByte >> 4 & 3) + 1))),
						new List<byte>(Stream.Read((int)((flagByte >> 6 & 3) + 1)))
					};
				}
				else if ((mode & 240) == 208)
				{
					// Count is flag bits 3-7 plus one (1 to 32) with no extra count byte; bit 2
					// picks bytes or ushorts.
					int count = (int)(flagByte >> 3) + 1;
					bits = (flagByte & 4);
					if (bits == 0)
					{
						if (count == 0)
						{
							l.Payload = new List<byte>();
						}
						else
						{
							l.Payload = new List<byte>(Stream.Read(count));
						}
					}
					else
					{
						List<ushort> list = new List<ushort>(count);
						for (int n = 0; n < count; n++)
						{
							list.Add(Stream.ReadUInt16());
						}
						l.Payload = list;
					}
				}
				else if ((mode & 240) == 224)
				{
					// Count is flag bits 4-7 plus one (1 to 16); bits 2-3 pick bytes (4), ushorts
					// (8), floats (12) or doubles (0).
					int count = (int)(flagByte >> 4) + 1;
                    bits = (flagByte & 12);
                    switch (bits)
                    {
                        case 4:
							if (count == 0)
                            {
								l.Payload = new List<byte>();
							}
							else
                            {
								l.Payload = new List<byte>(Stream.Read(count));
							}
							break;
                        case 8:
							{
								List<ushort> list = new List<ushort>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadUInt16());
								}
								l.Payload = list;
								break;
							}
                        case 12:
							{
								List<float> list = new List<float>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadSingle());
								}
								l.Payload = list;
								break;
							}
                        default:
							{
								List<double> list = new List<double>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadDouble());
								}
								l.Payload = list;
								break;
							}
                    }
				}
				else
				{
					// Only layout 240 is still valid here. It reads 1 to 16 elements like layout
					// 224, but with uint and ulong in place of float and double. Layouts 32, 48,
					// 64, 176 and 192 reach the throw.
					if ((mode & 240) != 240)
					{
						throw new Exception("Error CKB.ReadAttrWithout_b(pos) L mode=" + Convert.ToString(mode, 16));
					}
					int count = (int)(flagByte >> 4) + 1;
                    bits = (flagByte & 12);
                    switch (bits)
                    {
                        case 4:
							if (count == 0)
                            {
								l.Payload = new List<byte>();
							}
							else
                            {
								l.Payload = new List<byte>(Stream.Read(count));
							}
							break;
                        case 8:
							{
								List<ushort> list = new List<ushort>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadUInt16());
								}
								l.Payload = list;
								break;
							}
                        case 12:
							{
								List<uint> list = new List<uint>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadUInt32());
								}
								l.Payload = list;
								break;
							}
                        default:
							{
								List<ulong> list = new List<ulong>(count);
								for (int j = 0; j < count; j++)
								{
									list.Add(Stream.ReadUInt64());
								}
								l.Payload = list;
								break;
							}
                    }
				}
				Stream.Position = end;
				return l;
			}
			if (bits == 2)
			{
				TreeNode node = new TreeNode
				{
					Id = pos
				};
				// Layout 256 holds inline UTF-8 text. The width of its length field comes from
				// flag bits 2-3: 4 means one byte, 8 two and 12 three. If bits 2-3 are zero there
				// is no length field, and text stays unset, as it does for a stored length of 0.
				if ((mode & 3840) == 256)
				{
					long count = 0L;
					if ((flagByte & 12) == 4)
					{
						count = Stream.ReadByte();
					}
					else if ((flagByte & 12) == 8)
					{
						count = Stream.ReadUInt16();
					}
					else if ((flagByte & 12) == 12)
					{
						count = Stream.ReadUInt24();
					}
					if (count != 0L)
					{
						node.text = Encoding.UTF8.GetString(Stream.Read(count));
					}
				}
				else if ((mode & 3840) == 2816)
				{
					// Layouts 2816, 3072 and 3840 hand the node to the ReadAttrWithout_b(TreeNode)
					// overload, which reads from just past the flag byte. Layout 3328 reads
					// nothing, and any other layout throws.
					ReadAttrWithout_b(node);
				}
				else if ((mode & 3840) == 3072)
				{
					ReadAttrWithout_b(node);
				}
				else if ((mode & 3840) != 3328)
				{
					if ((mode & 3840) == 3840)
					{
						ReadAttrWithout_b(node);
					}
					else
					{
						throw new Exception("Error CKB.ReadAttrWithout_b(pos) C mode=" + Convert.ToString(mode, 16));
					}
				}
				Stream.Position = end;
				return node;
			}
			// Kind 3 takes its layout from the top nibble of mode (mask 61440).
			TreeNode.RawAttribute rule = new TreeNode.RawAttribute
			{
				Position4 = pos
			};
			// Layout 0 uses the same three-bit width table as kind 0's layout 0, widening every
			// value to an 8-byte long.
			if ((mode & 61440) == 0)
			{
				if ((flagByte & 224) == 0)
				{
					rule.Value = System.BitConverter.GetBytes((long)0uL);
				}
				else if ((flagByte & 224) == 32)
				{
					rule.Value = System.BitConverter.GetBytes(1uL);
				}
				else if ((flagByte & 224) == 64)
				{
					rule.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
				}
				else if ((flagByte & 224) == 96)
				{
					rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt16());
				}
				else if ((flagByte & 224) == 128)
				{
					rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt24());
				}
				else if ((flagByte & 224) == 160)
				{
					rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt32());
				}
				else if ((flagByte & 224) == 192)
				{
					rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt40());
				}
				else
				{
					rule.Value = null;
				}
			}
			else if ((mode & 61440) != 4096)
			{
				if ((mode & 61440) == 8192)
				{
					// Builds a 13-bit value: the next byte supplies bits 5-12 and flag bits 3-7
					// supply bits 0-4. Example: flag 0x2B has bits 3-7 equal to 5, so a next byte
					// of 2 gives 2 << 5 | 5 = 69, stored as an 8-byte long.
					long len = (long)(((int)Stream.ReadByte() << 5) | ((flagByte & 248) >> 3));
					rule.Value = System.BitConverter.GetBytes(len);
				}
				else if ((mode & 61440) == 12288)
				{
					// With flag bit 7 clear the next byte is stored as a byte; with it set the
					// byte is widened to an 8-byte long, so Value's shape depends on the flag.
					if ((flagByte & 128) == 0)
					{
						rule.Value = Stream.ReadByte();
					}
					else
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
					}
				}
				else if ((mode & 61440) == 16384)
				{
					// Builds a 14-bit value: the next byte gives bits 6-13 and flag bits 2-7 give
					// bits 0-5.
					long len = (long)(((int)Stream.ReadByte() << 6) | ((flagByte & 252) >> 2));
					rule.Value = System.BitConverter.GetBytes(len);
				}
				else if ((mode & 61440) == 20480)
				{
					rule.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
				}
				else if ((mode & 61440) == 24576)
				{
					// Flag bit 7 picks a one-byte or two-byte value, widened to long.
					if ((flagByte & 128) == 0)
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
					}
					else
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt16());
					}
				}
				else if ((mode & 61440) == 28672)
				{
					// Unlike the long-widened layouts, both branches yield a 2-byte array: the
					// byte goes through short, and the ushort is used as it is.
					if ((flagByte & 128) == 0)
					{
						rule.Value = System.BitConverter.GetBytes((short)Stream.ReadByte());
					}
					else
					{
						rule.Value = System.BitConverter.GetBytes(Stream.ReadUInt16());
					}
				}
				else if ((mode & 61440) == 32768)
				{
					// This also yields a 2-byte array, built from a single byte.
					rule.Value = System.BitConverter.GetBytes((short)Stream.ReadByte());
				}
				else if ((mode & 61440) == 36864)
				{
					if ((flagByte & 128) == 0)
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
					}
					else
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt16());
					}
				}
				else if ((mode & 61440) == 40960)
				{
					if ((flagByte & 128) == 0)
					{
						rule.Value = Stream.ReadByte();
					}
					else
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
					}
				}
				else if ((mode & 61440) == 45056)
				{
					// Flag bits 6-7 pick the value: 0 stores the next byte itself, while 64, 128
					// and 192 read one, two or three bytes and widen them to long.
					if ((flagByte & 192) == 0)
					{
						rule.Value = Stream.ReadByte();
					}
					else if ((flagByte & 192) == 64)
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
					}
					else if ((flagByte & 192) == 128)
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt16());
					}
					else
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt24());
					}
				}
				else if ((mode & 61440) == 49152)
				{
                }
				else if ((mode & 61440) == 53248)
				{
                    // Layout 49152 above reads nothing and leaves Value unset; layouts 53248 and
                    // 57344 each store one raw byte.
                    rule.Value = Stream.ReadByte();
				}
				else if ((mode & 61440) == 57344)
				{
                    rule.Value = Stream.ReadByte();
				}
				else if ((mode & 61440) == 61440)
				{
					// Flag bits 6-7 decide as in layout 45056: 0 stores the raw byte, the other
					// values read one, two or three bytes.
					if ((flagByte & 192) == 0)
					{
						rule.Value = Stream.ReadByte();
					}
					else if ((flagByte & 192) == 64)
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadByte());
					}
					else if ((flagByte & 192) == 128)
					{
						rule.Value = System.BitConverter.GetBytes((long)Stream.ReadUInt16());
					}
					else
					{
						rule.Value = System.BitConverter.GetBytes(Stream.ReadUInt24());
					}
				}
				else
				{
					throw new Exception("Error CKB.ReadAttrWithout_b(pos) R mode=" + Convert.ToString(mode, 16));
				}
			}
			Stream.Position = end;
			return rule;
		}

        /// <summary>
        /// Fills Cret from the record at pos and its list: the record goes into Cret's list of its
        /// kind (Child, Alias, Rule or Label), and a C, A or R record takes the lists that GetLst
        /// read under it.
        /// </summary>
        public void GetAttrWithLst(long pos, TreeNode Cret)
        {
            // Clearing first means the Count == 1 tests below see only what this call puts into
            // the lists.
            Cret.ClearLst();
            Cret.Id = pos;
            // ReadAttr, not ReadAttrWithout_b, supplies the record. Its runtime type picks which
            // setter receives it, and a result of any other type is not assigned.
            object attr = ReadAttr(pos);
            if (attr is TreeNode) { Cret.Child = (TreeNode)attr; } else if (attr is TreeNode.Neuron) { Cret.Alias = (TreeNode.Neuron)attr; } else if (attr is TreeNode.RawAttribute) { Cret.Rule = (TreeNode.RawAttribute)attr; } else if (attr is TreeNode.ListNode) { Cret.Label = (TreeNode.ListNode)attr; }
            TreeNode lst = GetLst(pos);
            // The lists are tested in the order C, A, R. The first one holding exactly one entry
            // receives lst, and the others are left alone.
            if (Cret.LstC.Count == 1)
            {
                Cret.LstC[0].Lst = lst;
            }
            else if (Cret.LstA.Count == 1)
            {
                Cret.LstA[0].ListSource = lst;
            }
            else if (Cret.LstR.Count == 1)
            {
                Cret.LstR[0].ListSource = lst;
            }
        }

        /// <summary>
        /// Returns the payload length of a kind-0 record under the current mode. It returns -1 when
        /// the record at pos is another kind or uses layout 15. Layout 0 defers to Read_lenbMode0,
        /// layout 1 has length 0, and layouts 7 and 14 report 1.
        /// </summary>
        public long Read_lena(long pos)
        {
            Stream.Position = pos;
            byte flagByte = Stream.ReadByte();
            if ((flagByte & 3) == 0)
            {
                if ((mode & 15) == 0)
                {
                    return Read_lenbMode0(flagByte);
                }
                if ((mode & 15) == 1)
                {
                    return 0L;
                }
                if ((mode & 15) == 7)
                {
                    return 1L;
                }
                if ((mode & 15) == 9)
                {
                    // In layout 9 the length prefix starts at pos + 3, two bytes past the flag
                    // byte, and flag bit 7 picks a one-byte or two-byte prefix. Read_posa returns
                    // the offset just past this same prefix.
                    Stream.Position += 2L;
                    if ((flagByte & 128) == 0)
                    {
                        return Stream.ReadByte();
                    }
                    return Stream.ReadUInt16();
                }
                else
                {
                    if ((mode & 15) == 14)
                    {
                        return 1L;
                    }
                    if ((mode & 15) == 15)
                    {
                        return -1L;
                    }
                    throw new Exception("Error CKB.Read_lena(pos) A mode=" + Convert.ToString(mode, 16));
                }
            }
            return -1L;
        }

        /// <summary>
        /// Returns the offset where a kind-0 record's payload begins, matching the length Read_lena
        /// gives. It returns -1 for other kinds and for layouts 1 and 15, which have no payload
        /// start to report.
        /// </summary>
        public long Read_posa(long pos)
        {
            Stream.Position = pos;
            byte flagByte = Stream.ReadByte();
            if ((flagByte & 3) == 0)
            {
                if ((mode & 15) == 0)
                {
                    return Read_posbMode0(flagByte);
                }
                if ((mode & 15) == 1)
                {
                    return -1L;
                }
                if ((mode & 15) == 7)
                {
                    // Layout 7's single-byte payload starts at pos + 4, and layout 14's at pos +
                    // 3.
                    Stream.Position += 3L;
                    return Stream.Position;
                }
                if ((mode & 15) == 9)
                {
                    // Example for layout 9: with pos 100 and flag bit 7 clear, the prefix is at
                    // 103 and the payload starts at 104; with bit 7 set, the payload starts at
                    // 105.
                    Stream.Position += 2L;
                    if ((flagByte & 128) == 0)
                    {
                        Stream.Skip(1L);
                    }
                    else
                    {
                        Stream.Skip(2L);
                    }
                    return Stream.Position;
                }
                else
                {
                    if ((mode & 15) == 14)
                    {
                        Stream.Position += 2L;
                        return Stream.Position;
                    }
                    if ((mode & 15) == 15)
                    {
                        return -1L;
                    }
                    throw new Exception("Error CKB.Read_posa(pos) A mode=" + Convert.ToString(mode, 16));
                }
            }
            return -1L;
        }

        /// <summary>
        /// Returns a kind-3 record's payload length under the mode's top nibble, or -1 for other
        /// kinds and for layout 49152. Several layouts skip a fixed number of header bytes after
        /// the flag byte before reading the length field. Layouts whose value is stored inline
        /// report a length of 1.
        /// </summary>
        public long Read_lenr(long pos)
        {
            Stream.Position = pos;
            byte flagByte = Stream.ReadByte();
            if ((flagByte & 3) == 3)
            {
                if ((mode & 61440) == 0)
                {
                    return Read_lenbMode0(flagByte);
                }
                if ((mode & 61440) == 4096)
                {
                    return 0L;
                }
                if ((mode & 61440) == 8192)
                {
                    // The same 13-bit packing that ReadAttrWithout_b uses for mode 8192, behind the
                    // child-count byte. Here the packed value is returned as the length.
                    Stream.Skip(1L);
                    return (long)((ulong)Stream.ReadByte() << 5 | (flagByte & 248UL) >> 3);
                }
                if ((mode & 61440) == 12288)
                {
                    if ((flagByte & 128) == 0)
                    {
                        return 1L;
                    }
                    return Stream.ReadByte();
                }
                else if ((mode & 61440) == 16384)
                {
                    // Example for layout 16384: flag 0x0F has bits 2-7 equal to 3, so a value of 1
                    // in the byte after the skipped one gives 1 << 6 | 3 = 67.
                    Stream.Skip(1L);
                    return (long)((ulong)Stream.ReadByte() << 6 | (flagByte & 252UL) >> 2);
                }
                else
                {
                    if ((mode & 61440) == 20480)
                    {
                        return Stream.ReadByte();
                    }
                    if ((mode & 61440) == 24576)
                    {
                        if ((flagByte & 128) == 0)
                        {
                            return Stream.ReadByte();
                        }
                        return Stream.ReadUInt16();
                    }
                    else if ((mode & 61440) == 28672)
                    {
                        // Layouts 28672 and 61440 place their length field three bytes past the
                        // flag byte, and 32768, 36864, 40960 and 45056 place it two bytes past.
                        // Read_posr skips the same counts, so the two methods stay in step.
                        Stream.Position += 3L;
                        if ((flagByte & 128) == 0)
                        {
                            return Stream.ReadByte();
                        }
                        return Stream.ReadUInt16();
                    }
                    else if ((mode & 61440) == 32768)
                    {
                        Stream.Position += 2L;
                        return Stream.ReadByte();
                    }
                    else if ((mode & 61440) == 36864)
                    {
                        Stream.Position += 2L;
                        if ((flagByte & 128) == 0)
                        {
                            return Stream.ReadByte();
                        }
                        return Stream.ReadUInt16();
                    }
                    else if ((mode & 61440) == 40960)
                    {
                        Stream.Position += 2L;
                        if ((flagByte & 128) != 0)
                        {
                            return Stream.ReadByte();
                        }
                        return 1L;
                    }
                    else if ((mode & 61440) == 45056)
                    {
                        // Flag bits 6-7 give the width of the length field: 0 means none (length
                        // 1), 64 one byte, 128 two bytes and 192 three bytes.
                        Stream.Position += 2L;
                        if ((flagByte & 192) == 0)
                        {
                            return 1L;
                        }
                        if ((flagByte & 192) == 64)
                        {
                            return Stream.ReadByte();
                        }
                        if ((flagByte & 192) == 128)
                        {
                            return Stream.ReadUInt16();
                        }
                        return Stream.ReadUInt24();
                    }
                    else if ((mode & 61440) == 49152)
                    {
                        return -1L;
                    }
                    else if ((mode & 61440) == 53248)
                    {
                        return 1L;
                    }
                    else if ((mode & 61440) == 57344)
                    {
                        return 1L;
                    }
                    else if ((mode & 61440) == 61440)
                    {
                        Stream.Position += 3L;
                        if ((flagByte & 192) == 0)
                        {
                            return 1L;
                        }
                        if ((flagByte & 192) == 64)
                        {
                            return Stream.ReadByte();
                        }
                        if ((flagByte & 192) == 128)
                        {
                            return Stream.ReadUInt16();
                        }
                        return Stream.ReadUInt24();
                    }
                    else
                    {
                        throw new Exception("Error CKB.Read_lenr(pos) R mode=" + Convert.ToString(mode, 16));
                    }
                }
            }
            return -1L;
        }

        /// <summary>
        /// Returns the offset of a kind-3 record's payload, as the counterpart of Read_lenr. It
        /// skips the same header bytes and then the length field Read_lenr reads, so the result is
        /// the first byte after that field. It returns -1 for other kinds and for layouts 4096 and
        /// 49152.
        /// </summary>
        public long Read_posr(long pos)
        {
            Stream.Position = pos;
            byte flagByte = Stream.ReadByte();
            if ((flagByte & 3) == 3)
            {
                if ((mode & 61440) == 0)
                {
                    return Read_posbMode0(flagByte);
                }
                if ((mode & 61440) == 4096)
                {
                    return -1L;
                }
                if ((mode & 61440) == 8192)
                {
                    Stream.Skip(2L);
                    return Stream.Position;
                }
                if ((mode & 61440) == 12288)
                {
                    // In layout 12288 with flag bit 7 clear there is no length field, so the
                    // payload starts right after the flag byte at pos + 1.
                    if ((flagByte & 128) != 0)
                    {
                        Stream.Skip(1L);
                    }
                    return Stream.Position;
                }
                else if ((mode & 61440) == 16384)
                {
                    Stream.Skip(2L);
                    return Stream.Position;
                }
                else if ((mode & 61440) == 20480)
                {
                    Stream.Skip(1L);
                    return Stream.Position;
                }
                else
                {
                    if ((mode & 61440) == 24576)
                    {
                        if ((flagByte & 128) == 0)
                        {
                            Stream.Skip(1L);
                        }
                        else
                        {
                            Stream.Skip(2L);
                        }
                        return Stream.Position;
                    }
                    if ((mode & 61440) == 28672)
                    {
                        Stream.Position += 3L;
                        if ((flagByte & 128) == 0)
                        {
                            Stream.Skip(1L);
                        }
                        else
                        {
                            Stream.Skip(2L);
                        }
                        return Stream.Position;
                    }
                    if ((mode & 61440) == 32768)
                    {
                        Stream.Position += 2L;
                        Stream.Skip(1L);
                        return Stream.Position;
                    }
                    if ((mode & 61440) == 36864)
                    {
                        Stream.Position += 2L;
                        if ((flagByte & 128) == 0)
                        {
                            Stream.Skip(1L);
                        }
                        else
                        {
                            Stream.Skip(2L);
                        }
                        return Stream.Position;
                    }
                    if ((mode & 61440) == 40960)
                    {
                        Stream.Position += 2L;
                        if ((flagByte & 128) != 0)
                        {
                            Stream.Skip(1L);
                        }
                        return Stream.Position;
                    }
                    if ((mode & 61440) == 45056)
                    {
                        Stream.Position += 2L;
                        if ((flagByte & 192) == 0)
                        {
                            return Stream.Position;
                        }
                        if ((flagByte & 192) == 64)
                        {
                            Stream.Skip(1L);
                        }
                        else if ((flagByte & 192) == 128)
                        {
                            Stream.Skip(2L);
                        }
                        else
                        {
                            Stream.Skip(3L);
                        }
                        return Stream.Position;
                    }
                    else
                    {
                        if ((mode & 61440) == 49152)
                        {
                            return -1L;
                        }
                        if ((mode & 61440) == 53248)
                        {
                            // Layouts 53248 and 57344 have a one-byte payload starting at pos + 2
                            // and pos + 3 respectively.
                            Stream.Position += 1L;
                            return Stream.Position;
                        }
                        if ((mode & 61440) == 57344)
                        {
                            Stream.Position += 2L;
                            return Stream.Position;
                        }
                        if ((mode & 61440) == 61440)
                        {
                            Stream.Position += 3L;
                            if ((flagByte & 192) == 0)
                            {
                                return Stream.Position;
                            }
                            if ((flagByte & 192) == 64)
                            {
                                Stream.Skip(1L);
                            }
                            else if ((flagByte & 192) == 128)
                            {
                                Stream.Skip(2L);
                            }
                            else
                            {
                                Stream.Skip(3L);
                            }
                            return Stream.Position;
                        }
                        else
                        {
                            throw new Exception("Error CKB.Read_posr(pos) R mode=" + Convert.ToString(mode, 16));
                        }
                    }
                }
            }
            return -1L;
        }

        /// <summary>
        /// For a kind-2 record, moves the stream past the layout's header bytes and lets the
        /// parameterless Read_lenb read from there. Layout 2816 skips three bytes after the flag
        /// byte, 3072 skips none and 3840 skips four. Layout 3328 or any other kind gives -1.
        /// </summary>
        public long Read_lenb(long pos)
        {
            Stream.Position = pos;
            if (((int)Stream.ReadByte() & 3) == 2)
            {
                if ((mode & 3840) == 256)
                {
                    // Layout 256 keeps its text inline with no header to skip, so these helpers
                    // throw for it; Read_text handles it instead.
                    throw new Exception("Error CKB.Read_lenb(pos) modeC1");
                }
                if ((mode & 3840) == 2816)
                {
                    Stream.Position += 3L;
                }
                else if ((mode & 3840) != 3072)
                {
                    if ((mode & 3840) == 3328)
                    {
                        return -1L;
                    }
                    if ((mode & 3840) == 3840)
                    {
                        Stream.Position += 4L;
                    }
                    else
                    {
                        throw new Exception("Error CKB.Read_lenb(pos) C mode=" + Convert.ToString(mode, 16));
                    }
                }
                return Read_lenb();
            }
            return -1L;
        }

        /// <summary>
        /// Seeks the same way as Read_lenb, then hands off to the parameterless Read_posb; returns
        /// -1 for layout 3328 or another kind.
        /// </summary>
        public long Read_posb(long pos)
        {
            Stream.Position = pos;
            if (((int)Stream.ReadByte() & 3) == 2)
            {
                if ((mode & 3840) == 256)
                {
                    throw new Exception("Error CKB.Read_posb(pos) modeC1");
                }
                if ((mode & 3840) == 2816)
                {
                    Stream.Position += 3L;
                }
                else if ((mode & 3840) != 3072)
                {
                    if ((mode & 3840) == 3328)
                    {
                        return -1L;
                    }
                    if ((mode & 3840) == 3840)
                    {
                        Stream.Position += 4L;
                    }
                    else
                    {
                        throw new Exception("Error CKB.Read_posb(pos) C mode=" + Convert.ToString(mode, 16));
                    }
                }
                return Read_posb();
            }
            return -1L;
        }

        /// <summary>
        /// Unlike its siblings, decodes layout 256 itself. Other layouts seek as in Read_lenb and
        /// hand off to the parameterless Read_text. Returns null for another kind or for layout
        /// 3328.
        /// </summary>
        public string Read_text(long pos)
        {
            Stream.Position = pos;
            byte flagByte = Stream.ReadByte();
            if ((flagByte & 3) == 2)
            {
                if ((mode & 3840) == 256)
                {
                    // For layout 256 the length field starts three bytes past the flag byte, and
                    // its width comes from flag bits 2-3. Bits 2-3 of zero, or a stored length of
                    // 0, leave @string null, so the method returns null rather than an empty
                    // string.
                    Stream.Position += 3L;
                    string @string = null;
                    long count = 0L;
                    if ((flagByte & 12) == 4)
                    {
                        count = Stream.ReadByte();
                    }
                    else if ((flagByte & 12) == 8)
                    {
                        count = Stream.ReadUInt16();
                    }
                    else if ((flagByte & 12) == 12)
                    {
                        count = Stream.ReadUInt24();
                    }
                    if (count != 0L)
                    {
                        @string = Encoding.UTF8.GetString(Stream.Read(count));
                    }
                    return @string;
                }
                if ((mode & 3840) == 2816)
                {
                    Stream.Position += 3L;
                }
                else if ((mode & 3840) != 3072)
                {
                    if ((mode & 3840) == 3328)
                    {
                        return null;
                    }
                    if ((mode & 3840) == 3840)
                    {
                        Stream.Position += 4L;
                    }
                    else
                    {
                        throw new Exception("Error CKB.Read_text(pos) C mode=" + Convert.ToString(mode, 16));
                    }
                }
                return Read_text();
            }
            return null;
        }

        /// <summary>
        /// Seeks the same way as Read_lenb and returns the parameterless Read_t's string, or null
        /// where Read_lenb would give -1.
        /// </summary>
        public string Read_t(long pos)
        {
            Stream.Position = pos;
            if (((int)Stream.ReadByte() & 3) == 2)
            {
                if ((mode & 3840) == 256)
                {
                    throw new Exception("Error CKB.Read_t(pos) modeC1");
                }
                if ((mode & 3840) == 2816)
                {
                    Stream.Position += 3L;
                }
                else if ((mode & 3840) != 3072)
                {
                    if ((mode & 3840) == 3328)
                    {
                        return null;
                    }
                    if ((mode & 3840) == 3840)
                    {
                        Stream.Position += 4L;
                    }
                    else
                    {
                        throw new Exception("Error CKB.Read_t(pos) C mode=" + Convert.ToString(mode, 16));
                    }
                }
                return Read_t();
            }
            return null;
        }

        /// <summary>
        /// Seeks the same way as Read_lenb and returns the parameterless Read_n's string, or null
        /// for layout 3328 or a record that is not kind 2.
        /// </summary>
        public string Read_n(long pos)
        {
            Stream.Position = pos;
            if (((int)Stream.ReadByte() & 3) == 2)
            {
                if ((mode & 3840) == 256)
                {
                    throw new Exception("Error CKB.Read_n(pos) modeC1");
                }
                if ((mode & 3840) == 2816)
                {
                    Stream.Position += 3L;
                }
                else if ((mode & 3840) != 3072)
                {
                    if ((mode & 3840) == 3328)
                    {
                        return null;
                    }
                    if ((mode & 3840) == 3840)
                    {
                        Stream.Position += 4L;
                    }
                    else
                    {
                        throw new Exception("Error CKB.Read_n(pos) C mode=" + Convert.ToString(mode, 16));
                    }
                }
                return Read_n();
            }
            return null;
        }
    }
}
