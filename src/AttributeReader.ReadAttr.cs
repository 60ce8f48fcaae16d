/*
 * Decodes a single tagged entry from Stream at a given byte offset into a TreeNode,
 * TreeNode.ListNode, TreeNode.Neuron or TreeNode.RawAttribute. The low two bits of the tag byte
 * pick the node kind, and one nibble of the reader's mode field picks the byte layout for that
 * kind. ReadAttr decodes the whole payload and then seeks Stream to the entry's end.
 * ReadAttrRshort and ReadAttrAshort decode only one kind each and return null for any other tag.
 * In their prefixed cases they skip the length prefix and read just the first payload byte. Every
 * method moves Stream.Position, so callers must not rely on the position they had before the call.
 */
using System;
using System.Text;
using System.Collections.Generic;

public partial class TORRORIO{

	public sealed partial class AttributeReader : IDisposable{
		
		/// <summary>
		/// Returns a node whose concrete type depends on tag &amp; 3: 1 gives a ListNode, 0 a
		/// Neuron, 3 a RawAttribute, and 2 (the default case) a plain TreeNode. The start offset is
		/// stored on whichever node is built.
		/// </summary>
		public object ReadAttr(long pos){
			// Each call seeks first, so entries can be read in any order from absolute offsets.
			Stream.Position = pos;
			byte tag = Stream.ReadByte();
			// End offset of the entry: ReadLen's result for this tag plus pos. For example, pos
			// 100 and a ReadLen of 5 give an end of 105. Every successful branch seeks here before
			// returning.
			long end = ReadLen(tag)+pos;
			switch(tag&3){
				case 1:{
					TreeNode.ListNode o = new TreeNode.ListNode();
					o.Position3 = pos;
					int count;
					// Mode nibble 0x00 stores one value. With tag bit 2 clear, tag bits 3-7 extend
					// the following byte into a 13-bit value. With bit 2 set, the value is a full
					// ushort.
					if((mode&0xF0)==0){
						if((tag&4)==0){
							// For tag 0x09 and a next byte of 0x23, high is 0x08. 0x08<<5 is
							// 0x100, so the value is 0x123. A zero high part keeps the value as a
							// plain byte list.
							ushort high = (ushort)(tag & 0xF8);
							if(high==0){
								o.Payload = new List<byte>(){Stream.ReadByte()};
							}else{
								o.Payload = new List<ushort>(){(ushort)(Stream.ReadByte()|high<<5)};
							}
						}else{
							o.Payload = new List<ushort>(){Stream.ReadUInt16()};
						}
					}else if((mode&0xF0)==0x10){
						// Tag bits 2-7 hold the count minus one. Tag 0x0D gives (0x0D>>2)+1 = 4
						// floats, and the range is 1 to 64.
						count = (tag>>2)+1;
						List<float> values = new List<float>(count);
						for(int i=0; i<count; i++){
							values.Add(Stream.ReadSingle());
						}
						o.Payload = values;
					}else if((mode&0xF0)==0x50){
						count = 0;
						// With tag bit 7 set, tag bits 3-6 become the high bits of a 12-bit count
						// and the byte at pos+1 supplies the low eight bits. Tag 0x95 and a next
						// byte of 0x03 give (0x10<<5)|0x03 = 0x203, plus one, so 516 elements.
						// With bit 7 clear, the count is bits 3-6 plus one, so 1 to 16.
						if((tag&0x80)==0x80){
							count = (tag&0x78)<<5;
							count |= Stream.GetByte(pos+1);
						}else{
							count = (tag&0x78)>>3;
						}
						count++;
						// Tag bit 2 chooses between raw bytes and ushort elements.
						if((tag&4)==0){
							if(count==0){
								o.Payload = new List<byte>();
							}else{
								o.Payload = new List<byte>(Stream.Read(count));
							}
						}else{
							List<ushort> values = new List<ushort>(count);
							if(count>2){
								// When there are more than two elements, a bitmap comes first,
								// sized by TreeNode.DivRem from count and 8. A 1 bit for element i
								// means the element is stored in two bytes, and a 0 bit means one
								// byte widened to ushort.
								byte[] bitmap = Stream.Read(TreeNode.DivRem(count,8));
								for(int i=0; i<count; i++){
									if(TreeNode.ReadBit(bitmap, i)==1){
										values.Add(Stream.ReadUInt16());
									}else{
										values.Add(Stream.ReadByte());
									}
								}
							}else{
								// Lists of one or two elements carry no bitmap, and every element
								// is a full ushort.
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadUInt16());
								}
							}
							o.Payload = values;
						}
					}else if((mode&0xF0)==0x60){
						count = 0;
						if((tag&0x80)==0x80){
							// Same count scheme as mode 0x50 but one bit narrower. Tag bits 4-6
							// are used, so the short form gives 1 to 8 elements and the long form
							// up to 0x7FF+1.
							count = (tag&0x70)<<4;
							count |= Stream.GetByte(pos+1);
						}else{
							count = (tag&0x70)>>4;
						}
						count++;
						// Tag bits 2-3 choose the element type: 0x4 bytes, 0x8 ushort, 0xC uint,
						// and 0 (the default case) ulong.
						switch(tag&0xC){
							case 0x4:{
								if(count==0){
									o.Payload = new List<byte>();
								}else{
									o.Payload = new List<byte>(Stream.Read(count));
								}
								break;
							}
							case 0x8:{
								List<ushort> values = new List<ushort>(count);
								if(count>2){
									byte[] bitmap = Stream.Read(TreeNode.DivRem(count,8));
									for(int i=0; i<count; i++){
										if(TreeNode.ReadBit(bitmap, i)==1){
											values.Add(Stream.ReadUInt16());
										}else{
											values.Add(Stream.ReadByte());
										}
									}
								}else{
									for(int i=0; i<count; i++){
										values.Add(Stream.ReadUInt16());
									}
								}
								o.Payload = values;
								break;
							}
							case 0xC:{
								List<uint> values = new List<uint>(count);
								if(count>2){
									// For uint lists longer than two, the bitmap holds a two-bit
									// code per element, sized by TreeNode.DivRem from count and 4.
									// Code 0 means one byte, 1 two bytes, 2 three bytes, and any
									// other code four bytes.
									byte[] bitmap = Stream.Read(TreeNode.DivRem(count,4));
									for(int i=0; i<count; i++){
										if(TreeNode.ReadDBit(bitmap, i)==0){
											values.Add(Stream.ReadByte());
										}else if(TreeNode.ReadDBit(bitmap, i)==1){
											values.Add(Stream.ReadUInt16());
										}else if(TreeNode.ReadDBit(bitmap, i)==2){
											values.Add(Stream.ReadUInt24());
										}else{
											values.Add(Stream.ReadUInt32());
										}
									}
								}else{
									for(int i=0; i<count; i++){
										values.Add(Stream.ReadUInt32());
									}
								}
								o.Payload = values;
								break;
							}
							default:{
								// The ulong variant uses the same two-bit codes, except that code
								// 2 means four bytes and the last code means eight.
								List<ulong> values = new List<ulong>(count);
								if(count>2){
									byte[] bitmap = Stream.Read(TreeNode.DivRem(count,4));
									for(int i=0; i<count; i++){
										if(TreeNode.ReadDBit(bitmap, i)==0){
											values.Add(Stream.ReadByte());
										}else if(TreeNode.ReadDBit(bitmap, i)==1){
											values.Add(Stream.ReadUInt16());
										}else if(TreeNode.ReadDBit(bitmap, i)==2){
											values.Add(Stream.ReadUInt32());
										}else{
											values.Add(Stream.ReadUInt64());
										}
									}
								}else{
									for(int i=0; i<count; i++){
										values.Add(Stream.ReadUInt64());
									}
								}
								o.Payload = values;
								break;
							}
						}
					}else if((mode&0xF0)==0x70){
						// Count and element choice match mode 0x50, but ushort elements are always
						// read at full width with no bitmap.
						count = 0;
						if((tag&0x80)==0x80){
							count = (tag&0x78)<<5;
							count |= Stream.GetByte(pos+1);
						}else{
							count = (tag&0x78)>>3;
						}
						count++;
						if((tag&4)==0){
							if(count==0){
								o.Payload = new List<byte>();
							}else{
								o.Payload = new List<byte>(Stream.Read(count));
							}
						}else{
							List<ushort> values = new List<ushort>(count);
							for(int i=0; i<count; i++){
								values.Add(Stream.ReadUInt16());
							}
							o.Payload = values;
						}
					}else if((mode&0xF0)==0x80){
						// Count and type selection match mode 0x60, but every element is read at
						// its full fixed width.
						count = 0;
						if((tag&0x80)==0x80){
							count = (tag&0x70)<<4;
							count |= Stream.GetByte(pos+1);
						}else{
							count = (tag&0x70)>>4;
						}
						count++;
						switch(tag&0xC){
							case 0x4:{
								if(count==0){
									o.Payload = new List<byte>();
								}else{
									o.Payload = new List<byte>(Stream.Read(count));
								}
								break;
							}
							case 0x8:{
								List<ushort> values = new List<ushort>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadUInt16());
								}
								o.Payload = values;
								break;
							}
							case 0xC:{
								List<uint> values = new List<uint>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadUInt32());
								}
								o.Payload = values;
								break;
							}
							default:{
								List<ulong> values = new List<ulong>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadUInt64());
								}
								o.Payload = values;
								break;
							}
						}
					}else if((mode&0xF0)==0x90){
						// Produces two byte runs whose lengths are tag bits 2-4 plus one and tag
						// bits 5-7 plus one, each from 1 to 8. Tag 0x29 gives lengths 3 and 2.
						o.Payload = new List<List<byte>>(){
							new List<byte>(Stream.Read(((tag>>2)&0x7)+1)),
							new List<byte>(Stream.Read(((tag>>5)&0x7)+1))
						};
					}else if((mode&0xF0)==0xA0){
						// Produces three byte runs with lengths from two-bit tag fields at bits 2,
						// 4 and 6, each plus one, so each run is 1 to 4 bytes.
						o.Payload = new List<List<byte>>(){
							new List<byte>(Stream.Read(((tag>>2)&0x3)+1)),
							new List<byte>(Stream.Read(((tag>>4)&0x3)+1)),
							new List<byte>(Stream.Read(((tag>>6)&0x3)+1))
						};
					}else if((mode&0xF0)==0xD0){
						// Tag bits 3-7 give a count from 1 to 32, and bit 2 picks bytes or
						// ushorts.
						count = (tag>>3)+1;
						if((tag&4)==0){
							if(count==0){
								o.Payload = new List<byte>();
							}else{
								o.Payload = new List<byte>(Stream.Read(count));
							}
						}else{
							List<ushort> values = new List<ushort>(count);
							for(int i=0; i<count; i++){
								values.Add(Stream.ReadUInt16());
							}
							o.Payload = values;
						}
					}else if((mode&0xF0)==0xE0){
						// Tag bits 4-7 give a count from 1 to 16. Bits 2-3 pick bytes, ushort,
						// float or double.
						count = (tag>>4)+1;
						switch(tag&0xC){
							case 0x4:{
								if(count==0){
									o.Payload = new List<byte>();
								}else{
									o.Payload = new List<byte>(Stream.Read(count));
								}
								break;
							}
							case 0x8:{
								List<ushort> values = new List<ushort>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadUInt16());
								}
								o.Payload = values;
								break;
							}
							case 0xC:{
								List<float> values = new List<float>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadSingle());
								}
								o.Payload = values;
								break;
							}
							default:{
								List<double> values = new List<double>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadDouble());
								}
								o.Payload = values;
								break;
							}
						}
					}else if((mode&0xF0)==0xF0){
						// Same count as mode 0xE0, but bits 2-3 select unsigned integer widths of
						// 1, 2, 4 or 8 bytes instead of floats.
						count = (tag>>4)+1;
						switch(tag&0xC){
							case 0x4:{
								if(count==0){
									o.Payload = new List<byte>();
								}else{
									o.Payload = new List<byte>(Stream.Read(count));
								}
								break;
							}
							case 0x8:{
								List<ushort> values = new List<ushort>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadUInt16());
								}
								o.Payload = values;
								break;
							}
							case 0xC:{
								List<uint> values = new List<uint>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadUInt32());
								}
								o.Payload = values;
								break;
							}
							default:{
								List<ulong> values = new List<ulong>(count);
								for(int i=0; i<count; i++){
									values.Add(Stream.ReadUInt64());
								}
								o.Payload = values;
								break;
							}
						}
					}else{
						// Modes 0x20, 0x30, 0x40, 0xB0 and 0xC0 have no list layout and stop
						// decoding with an exception.
						throw new System.Exception("Error CKB.ReadAttr(pos) L mode="+Convert.ToString(mode,16));
					}
					// Seeking to end makes the next read start at the following entry, regardless
					// of how many bytes this branch consumed.
					Stream.Position = end;
					return o;
				}
				case 0:{
					TreeNode.Neuron o = new TreeNode.Neuron();
					o.Position2 = pos;
					// Tag bits 5-7 pick the value form. 0 gives an empty array and 1 gives a
					// single byte, stored as a byte rather than an array. Codes 2 to 6 read a
					// length prefix of 1, 2, 3, 4 or 5 bytes, then that many bytes. Code 7 stores
					// null.
					if((mode&0xF)==0x0){
						if((tag&0xE0)==0x0){
							o.Value = new byte[0];
						}else if((tag&0xE0)==0x20){
							o.Value = Stream.ReadByte();
						}else if((tag&0xE0)==0x40){
							o.Value = Stream.Read(Stream.ReadByte());
						}else if((tag&0xE0)==0x60){
							o.Value = Stream.Read(Stream.ReadUInt16());
						}else if((tag&0xE0)==0x80){
							o.Value = Stream.Read(Stream.ReadUInt24());
						}else if((tag&0xE0)==0xA0){
							o.Value = Stream.Read(Stream.ReadUInt32());
						}else if((tag&0xE0)==0xC0){
							o.Value = Stream.Read((long)Stream.ReadUInt40());
						}else{
							o.Value = null;
						}
					}else if((mode&0xF)==0x1){
					}else if((mode&0xF)==0x7){
						o.Value = Stream.ReadByte();
					}else if((mode&0xF)==0x9){
						// Tag bit 7 selects a one-byte or two-byte length prefix before the byte
						// run.
						if((tag&0x80)==0x0){
							o.Value = Stream.Read(Stream.ReadByte());
						}else{
							o.Value = Stream.Read(Stream.ReadUInt16());
						}
					}else if((mode&0xF)==0xE){
						o.Value = Stream.ReadByte();
					}else if((mode&0xF)==0xF){
					}else{
						throw new System.Exception("Error CKB.ReadAttr(pos) A mode="+Convert.ToString(mode,16));
					}
					// Modes 0x1 and 0xF read nothing after the tag, so Value keeps its default,
					// and this seek still skips whatever ReadLen counted.
					Stream.Position = end;
					return o;
				}
				case 3:{
					TreeNode.RawAttribute o = new TreeNode.RawAttribute();
					o.Position4 = pos;
					long count;
					// Mode nibble 0x0000 uses the same eight-way tag table as the Neuron mode 0x0.
					if((mode&0xF000)==0){
						if((tag&0xE0)==0x0){
							o.Value = new byte[0];
						}else if((tag&0xE0)==0x20){
							o.Value = Stream.ReadByte();
						}else if((tag&0xE0)==0x40){
							o.Value = Stream.Read(Stream.ReadByte());
						}else if((tag&0xE0)==0x60){
							o.Value = Stream.Read(Stream.ReadUInt16());
						}else if((tag&0xE0)==0x80){
							o.Value = Stream.Read(Stream.ReadUInt24());
						}else if((tag&0xE0)==0xA0){
							o.Value = Stream.Read(Stream.ReadUInt32());
						}else if((tag&0xE0)==0xC0){
							o.Value = Stream.Read((long)Stream.ReadUInt40());
						}else{
							o.Value = null;
						}
					}else if((mode&0xF000)==0x1000){
					}else if((mode&0xF000)==0x2000){
						// The length is the next byte shifted left by five, ORed with tag bits
						// 3-7. Tag 0x1B and a next byte of 2 give (2<<5)|3 = 67 bytes.
						count = ((long)Stream.ReadByte())<<5;
						count |= (tag&0xF8)>>3;
						o.Value = Stream.Read(count);
					}else if((mode&0xF000)==0x3000){
						// With tag bit 7 clear, the value is one byte; with it set, it is a byte
						// run with a one-byte length prefix.
						if((tag&0x80)==0x0){
							o.Value = Stream.ReadByte();
						}else{
							o.Value = Stream.Read(Stream.ReadByte());
						}
					}else if((mode&0xF000)==0x4000){
						// As above but with six tag bits. Tag 0x0F and a next byte of 1 give
						// (1<<6)|3 = 67 bytes.
						count = ((long)Stream.ReadByte())<<6;
						count |= (tag&0xFC)>>2;
						o.Value = Stream.Read(count);
					}else if((mode&0xF000)==0x5000){
						o.Value = Stream.Read(Stream.ReadByte());
					}else if((mode&0xF000)==0x6000){
						if((tag&0x80)==0x0){
							o.Value = Stream.Read(Stream.ReadByte());
						}else{
							o.Value = Stream.Read(Stream.ReadUInt16());
						}
					}else if((mode&0xF000)==0x7000){
						if((tag&0x80)==0x0){
							o.Value = Stream.Read(Stream.ReadByte());
						}else{
							o.Value = Stream.Read(Stream.ReadUInt16());
						}
					}else if((mode&0xF000)==0x8000){
						o.Value = Stream.Read(Stream.ReadByte());
					}else if((mode&0xF000)==0x9000){
						if((tag&0x80)==0x0){
							o.Value = Stream.Read(Stream.ReadByte());
						}else{
							o.Value = Stream.Read(Stream.ReadUInt16());
						}
					}else if((mode&0xF000)==0xA000){
						if((tag&0x80)==0x0){
							o.Value = Stream.ReadByte();
						}else{
							o.Value = Stream.Read(Stream.ReadByte());
						}
					}else if((mode&0xF000)==0xB000){
						// Tag bits 6-7 select one of four forms: a single byte, or a byte run with
						// a 1-, 2- or 3-byte length prefix.
						if((tag&0xC0)==0x0){
							o.Value = Stream.ReadByte();
						}else if((tag&0xC0)==0x40){
							o.Value = Stream.Read(Stream.ReadByte());
						}else if((tag&0xC0)==0x80){
							o.Value = Stream.Read(Stream.ReadUInt16());
						}else{
							o.Value = Stream.Read(Stream.ReadUInt24());
						}
					}else if((mode&0xF000)==0xC000){
					}else if((mode&0xF000)==0xD000){
						o.Value = Stream.ReadByte();
					}else if((mode&0xF000)==0xE000){
						o.Value = Stream.ReadByte();
					}else if((mode&0xF000)==0xF000){
						if((tag&0xC0)==0x0){
							o.Value = Stream.ReadByte();
						}else if((tag&0xC0)==0x40){
							o.Value = Stream.Read(Stream.ReadByte());
						}else if((tag&0xC0)==0x80){
							o.Value = Stream.Read(Stream.ReadUInt16());
						}else{
							o.Value = Stream.Read(Stream.ReadUInt24());
						}
					}else{
						throw new System.Exception("Error CKB.ReadAttr(pos) R mode="+Convert.ToString(mode,16));
					}
					// Modes 0x1000 and 0xC000 read no value, and this seek still moves past the
					// whole entry.
					Stream.Position = end;
					return o;
				}
				default:{
					TreeNode o = new TreeNode();
					o.Id = pos;
					// Tag bits 2-3 give the width of the text length prefix: 0, 1, 2 or 3 bytes. A
					// width of 0 or a zero length leaves text unset. Otherwise that many bytes are
					// decoded as UTF-8.
					if((mode&0xF00)==0x100){
						long len = 0;
						if((tag&0xC)==0x4){
							len = Stream.ReadByte();
						}else if((tag&0xC)==0x8){
							len = Stream.ReadUInt16();
						}else if((tag&0xC)==0xC){
							len = Stream.ReadUInt24();
						}
						if(len!=0){
							o.text = Encoding.UTF8.GetString(Stream.Read(len));
						}
					}else if((mode&0xF00)==0xB00){
						// Hands the node to the ReadAttr(TreeNode) overload, with the stream just
						// past the tag byte.
						ReadAttr(o);
					}else if((mode&0xF00)==0xC00){
						ReadAttr(o);
					}else if((mode&0xF00)==0xD00){
					}else if((mode&0xF00)==0xF00){
						ReadAttr(o);
					}else{
						throw new System.Exception("Error CKB.ReadAttr(pos) C mode="+Convert.ToString(mode,16));
					}
					// This seek limits the entry to its ReadLen span, whatever the overload
					// consumed.
					Stream.Position = end;
					return o;
				}
			}
		}
		/// <summary>
		/// Returns null unless tag &amp; 3 is 3. It follows ReadAttr's RawAttribute layouts, but
		/// for prefixed byte runs it skips the prefix and keeps only the first payload byte as a
		/// one-element array. Mode 0x2000, for example, skips the single high-length byte and reads
		/// one byte. Branches that set Position to end leave the stream at the next entry; the
		/// others leave it just after the byte read.
		/// </summary>
		public TreeNode.RawAttribute ReadAttrRshort(long pos){
			Stream.Position = pos;
			byte tag = Stream.ReadByte();
			long end = ReadLen(tag)+pos;
			if((tag&3)==3){
				TreeNode.RawAttribute o = new TreeNode.RawAttribute();
				o.Position4 = pos;
				// For tag code 0x60, the two-byte length prefix is skipped and one byte is
				// returned. Codes 0 and 1 and the null case match ReadAttr.
				if((mode&0xF000)==0){
					if((tag&0xE0)==0x0){
						o.Value = new byte[0];
					}else if((tag&0xE0)==0x20){
						o.Value = Stream.ReadByte();
					}else if((tag&0xE0)==0x40){
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}else if((tag&0xE0)==0x60){
						Stream.Skip(2);
						o.Value = Stream.Read(1);
					}else if((tag&0xE0)==0x80){
						Stream.Skip(3);
						o.Value = Stream.Read(1);
					}else if((tag&0xE0)==0xA0){
						Stream.Skip(4);
						o.Value = Stream.Read(1);
					}else if((tag&0xE0)==0xC0){
						Stream.Skip(5);
						o.Value = Stream.Read(1);
					}else{
						o.Value = null;
					}
				}else if((mode&0xF000)==0x1000){
					
				}else if((mode&0xF000)==0x2000){
					Stream.Skip(1);
					o.Value = Stream.Read(1);
				}else if((mode&0xF000)==0x3000){
					if((tag&0x80)==0x00){
						o.Value = Stream.ReadByte();
					}else{
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}
				}else if((mode&0xF000)==0x4000){
					Stream.Skip(1);
					o.Value = Stream.Read(1);
				}else if((mode&0xF000)==0x5000){
					Stream.Skip(1);
					o.Value = Stream.Read(1);
				}else if((mode&0xF000)==0x6000){
					if((tag&0x80)==0x00){
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}else{
						Stream.Skip(2);
						o.Value = Stream.Read(1);
					}
				}else if((mode&0xF000)==0x7000){
					if((tag&0x80)==0x00){
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}else{
						Stream.Skip(2);
						o.Value = Stream.Read(1);
					}
				}else if((mode&0xF000)==0x8000){
					Stream.Skip(1);
					o.Value = Stream.Read(1);
				}else if((mode&0xF000)==0x9000){
					if((tag&0x80)==0x00){
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}else{
						Stream.Skip(2);
						o.Value = Stream.Read(1);
					}
				}else if((mode&0xF000)==0xA000){
					if((tag&0x80)==0x00){
						o.Value = Stream.ReadByte();
					}else{
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}
					// From this mode on, the stream is moved to the entry's end after the byte is
					// taken.
					Stream.Position = end;
				}else if((mode&0xF000)==0xB000){
					if((tag&0xC0)==0x00){
						o.Value = Stream.ReadByte();
					}else if((tag&0xC0)==0x40){
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}else if((tag&0xC0)==0x80){
						Stream.Skip(2);
						o.Value = Stream.Read(1);
					}else{
						Stream.Skip(3);
						o.Value = Stream.Read(1);
					}
					Stream.Position = end;
				}else if((mode&0xF000)==0xC000){
					
				}else if((mode&0xF000)==0xD000){
					o.Value = Stream.ReadByte();
					Stream.Position = end;
				}else if((mode&0xF000)==0xE000){
					o.Value = Stream.ReadByte();
					Stream.Position = end;
				}else if((mode&0xF000)==0xF000){
					if((tag&0xC0)==0x00){
						o.Value = Stream.ReadByte();
					}else if((tag&0xC0)==0x40){
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}else if((tag&0xC0)==0x80){
						Stream.Skip(2);
						o.Value = Stream.Read(1);
					}else{
						Stream.Skip(3);
						o.Value = Stream.Read(1);
					}
					Stream.Position = end;
				}else{
					throw new System.Exception("Error CKB.ReadAttrRshort(pos) mode="+Convert.ToString(mode,16));
				}
				return o;
			}else{
				return null;
			}
		}
		/// <summary>
		/// Returns null unless tag &amp; 3 is 0. It mirrors ReadAttr's Neuron layouts but keeps
		/// only the first payload byte after any length prefix. For mode 0x9 with tag bit 7 set,
		/// the two-byte prefix is skipped and one byte is read.
		/// </summary>
		public TreeNode.Neuron ReadAttrAshort(long pos){
			Stream.Position = pos;
			byte tag = Stream.ReadByte();
			long end = ReadLen(tag)+pos;
			if((tag&3)==0){
				TreeNode.Neuron o = new TreeNode.Neuron();
				o.Position2 = pos;
				if((mode&0xF)==0x0){
					if((tag&0xE0)==0x0){
						o.Value = new byte[0];
					}else if((tag&0xE0)==0x20){
						o.Value = Stream.ReadByte();
					}else if((tag&0xE0)==0x40){
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}else if((tag&0xE0)==0x60){
						Stream.Skip(2);
						o.Value = Stream.Read(1);
					}else if((tag&0xE0)==0x80){
						Stream.Skip(3);
						o.Value = Stream.Read(1);
					}else if((tag&0xE0)==0xA0){
						Stream.Skip(4);
						o.Value = Stream.Read(1);
					}else if((tag&0xE0)==0xC0){
						Stream.Skip(5);
						o.Value = Stream.Read(1);
					}else{
						o.Value = null;
					}
				}else if((mode&0xF)==0x1){
					
				}else if((mode&0xF)==0x7){
					o.Value = Stream.ReadByte();
					Stream.Position = end;
				}else if((mode&0xF)==0x9){
					if((tag&0x80)==0x0){
						Stream.Skip(1);
						o.Value = Stream.Read(1);
					}else{
						Stream.Skip(2);
						o.Value = Stream.Read(1);
					}
				}else if((mode&0xF)==0xE){
					o.Value = Stream.ReadByte();
					Stream.Position = end;
				}else if((mode&0xF)==0xF){
					// Unlike ReadAttr, mode 0xF here sets Value to null explicitly before seeking
					// to the entry's end.
					o.Value = null;
					Stream.Position = end;
				}else{
					throw new System.Exception("Error CKB.ReadAttrAshort(pos) mode="+Convert.ToString(mode,16));
				}
				return o;
			}else{
				return null;
			}
		}


	}

}
