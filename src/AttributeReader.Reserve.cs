/*
 * Reserves space for tree records in Stream and writes their headers, with the byte layout picked
 * from mode: the low nibble picks the Neuron layout, mode&0xF000 the raw-attribute layout and
 * mode&0x0F00 the node layout. ReserveR and ReserveC first work out the exact byte count a record
 * needs, then go to the parent record at pParent, find an insertion point with Skip(), call
 * AddLen, open a gap of that size with Stream.Insert and call the matching Write method to fill
 * the header at the gap's start. The Write methods put a tag byte at the current position, add a
 * mode-specific length header, patch size bits back into the tag byte, and store the start offset
 * on the node. When a node's Value is a byte array, its first eight bytes are read as a length
 * count and are not copied as content. Any other Value makes len -1, which in several layouts
 * stands for a single byte slot.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;

public partial class TORRORIO
{
	public sealed partial class AttributeReader:IDisposable
	{
		/// <summary>
		/// Writes a Neuron record header at the current Stream position and stores that position in
		/// A.Position2. A zero tag byte comes first and is patched once the header's shape is
		/// known. Mode 0x000F leaves just that zero byte.
		/// </summary>
		public void WriteReserveA(TreeNode.Neuron A)
		{
			if(A==null) {throw new Exception("Error CKB.WriteReserveA(A) A==null");}
			Int64 len=-1;
			// Value is not payload here: its first eight bytes give the payload length in
			// BitConverter's byte order. Any non-array Value, null included, leaves len at -1,
			// which means one byte slot.
			if(A.Value is byte[]) {len=BitConverter.ToInt64((A.Value as byte[]),0);}
			// p is the tag byte's offset, and every later SetByte or SetUInt patch is made
			// relative to it.
			Int64 p=Stream.Position;
			Stream.WriteByte(0);
			if((mode&0x000F)==modeA0)
			{
				// Mode A0: tag bits 5..7 give the length field's size. 0 means no field and an
				// empty payload, 0x20 means one payload byte and no field, and 0x40, 0x60, 0x80,
				// 0xA0 and 0xC0 mean a length field of 1 to 5 bytes. For example, len = 300 takes
				// the UInt16 branch: tag 0x60, two length bytes, then 300 payload bytes stepped
				// over.
				byte lenBits=0;
				// len -1 and len 1 both get 0x20. For -1 the one byte is stepped over here, and
				// for 1 the len>0 skip below does it.
				if(len==-1) {lenBits=(1<<5);Stream.Skip(1);}
				else if(len==0) {}
				else if(len==1) {lenBits=(1<<5);}
				else if(len<0x100) {Stream.WriteByte((byte)len);lenBits=(1<<6);}
				else if(len<0x10000) {Stream.WriteUInt16((UInt16)len);lenBits=(3<<5);}
				else if(len<0x1000000) {Stream.WriteUInt24((UInt32)len);lenBits=(1<<7);}
				else if(len<0x100000000) {Stream.WriteUInt32((UInt32)len);lenBits=(5<<5);}
				else if(len<0x10000000000) {Stream.WriteUInt40((UInt64)len);lenBits=(3<<6);}
				else {throw new Exception("Error CKB.WriteReserveA(A) modeA0 too long lenb="+len.ToString());}
				// Payload bytes are stepped over, not written, so Position ends after the whole
				// record. The tag's low two bits stay 0.
				if(len>0) {Stream.Skip(len);}Stream.SetByte((byte)(0|lenBits),p);
			}
			else if((mode&0x000F)==modeA1)
			{
				// Mode A1: two placeholder bytes hold a 22-bit total, lenTag = 3 header bytes +
				// len. Position is left right after the header and the payload is not stepped over
				// here.
				Stream.WriteUInt16(0);
				Int64 lenTag=(Stream.Position-p)+len;
				if(lenTag>0x000000003FFFFF) {throw new Exception("Error CKB.WriteReserveA(A) modeA1 lenTag="+lenTag.ToString());}
				// The low 16 bits of lenTag go to p+1, and bits 16..21 shift into tag bits 2..7,
				// keeping the tag's low two bits 0. For lenTag = 0x12345, p+1 gets 0x2345 and the
				// tag byte gets 0x04.
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0xFC)|0),p);
			}
			else if((mode&0x000F)==modeA7)
			{
				// Mode A7: the total length has three bytes, so lenTag can reach 30 bits.
				Stream.WriteUInt24(0);
				// This mode accepts only len -1 or 1. Both mean one payload byte, and for -1 that
				// byte is skipped here and counted through Position.
				if(len==-1) {Stream.Skip(1);}
				else if(len==1) {}
				else {throw new Exception("Error CKB.WriteReserveA(A) modeA7 lenb="+len.ToString());}
				// Max clamps -1 to 0, so both accepted cases give lenTag = 4 header bytes + 1 = 5.
				Int64 lenTag=(Stream.Position-p)+Math.Max(len,0);
				if(lenTag>0x000000003FFFFFFF) {throw new Exception("Error CKB.WriteReserveA(A) modeA7 lenTag="+lenTag.ToString());}
				// The low 24 bits go to p+1..p+3, and bits 24..29 land in tag bits 2..7 through
				// the shift by 22.
				Stream.SetUInt24((UInt32)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>22)&0xFC)|0),p);
			}
			else if((mode&0x000F)==modeA9)
			{
				// Mode A9: a two-byte total length, then an explicit payload length of one or two
				// bytes. Tag bit 7 set means the field is two bytes.
				Stream.WriteUInt16(0);
				byte lenBits=0;
				if(len==-1) {throw new Exception("Error CKB.WriteReserveA(A) modeA9");}
				else if(len<0x100) {Stream.WriteByte((byte)len);}
				else if(len<0x10000) {Stream.WriteUInt16((UInt16)len);lenBits=(1<<7);}
				else {throw new Exception("Error CKB.WriteReserveA(A) modeA9 too long lenb="+len.ToString());}
				// Example: len = 300 needs a two-byte field, so lenTag = 1 + 2 + 2 + 300 = 305.
				Int64 lenTag=(Stream.Position-p)+len;
				if(lenTag>0x00000000001FFFFF) {throw new Exception("Error CKB.WriteReserveA(A) modeA9 lenTag="+lenTag.ToString());}
				// Only 21 bits fit because lenBits holds tag bit 7. Bits 16..20 go to tag bits
				// 2..6 through the 0x7C mask.
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0x7C)|0|lenBits),p);
			}
			else if((mode&0x000F)==modeA14)
			{
				// Mode A14: the same one-slot rule as A7 but with a two-byte total, so lenTag is 3
				// + 1 = 4 for both accepted values.
				Stream.WriteUInt16(0);
				if(len==-1) {Stream.Skip(1);}
				else if(len==1) {}
				else {throw new Exception("Error CKB.WriteReserveA(A) modeA14 lenb="+len.ToString());}
				Int64 lenTag=(Stream.Position-p)+Math.Max(len,0);
				if(lenTag>0x000000003FFFFF) {throw new Exception("Error CKB.WriteReserveA(A) modeA14 lenTag="+lenTag.ToString());}
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0xFC)|0),p);
			}
			else if((mode&0x000F)==0x000F) {}
			else {throw new Exception("Error CKB.WriteReserveA(A) mode="+Convert.ToString(mode,16));}
			// Position2 gets the tag byte's offset, not the payload start.
			A.Position2=p;
		}
		/// <summary>
		/// Opens room for a raw attribute inside the record at pParent, writes its header there and
		/// returns the new record's offset. The first part only computes lenb, the total byte count
		/// for the layout in mode&amp;0xF000. For each mode it must cover what WriteReserveR
		/// produces, because the gap is sized before the header is written, so a change to one
		/// layout must be made in both methods. Throws on a null R, on a Value type the mode cannot
		/// size, or on a length beyond the mode's field.
		/// </summary>
		public Int64 ReserveR(TreeNode.RawAttribute R,Int64 pParent)
		{
			if(R==null) {throw new Exception("Error CKB.ReserveR R==null");}
			Int64 p=0;Int64 lenb=0;
			// Mode R0: one tag byte, plus one byte when Value is null or a single byte; both match
			// the writer's one-slot case for len -1.
			if   ((mode&0xF000)==modeR0) {lenb=1;if(R.Value==null) {lenb+=1;} else {
				if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					// A length of 0 or 1 stores no length field, matching the writer. For
					// example, r = 300 gives 1 + 300 + 2 = 303 bytes.
					if(r>1) {if(r<0x000000000000100) {lenb+=1;}
					else if(r<0x000000000010000) {lenb+=2;}
					else if(r<0x000000001000000) {lenb+=3;}
					else if(r<0x000000100000000) {lenb+=4;}
					else if(r<0x000010000000000) {lenb+=5;}
					else {throw new Exception("Error CKB.ReserveR modeR0 too long lenb="+r.ToString());}}}
				else if(R.Value is byte) {lenb+=1;}
				else {throw new Exception("Error CKB.ReserveR modeR0 "+R.Value.GetType().ToString());}}}
			else if((mode&0xF000)==modeR1) {lenb=3;}
			else if((mode&0xF000)==modeR2) {lenb=3;if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);
					// Mode R2: a tag plus two bytes, with the payload length packed into 13 bits
					// (5 in the tag, 8 in the third byte), so r above 0x1FFF cannot be stored.
					if(r>0x000000000001FFF) {throw new Exception("Error CKB.ReserveR modeR2 too long lenb="+r.ToString());}
					lenb+=r;}
				else {throw new Exception("Error CKB.ReserveR modeR2 "+R.Value.GetType().ToString());}}
			else if((mode&0xF000)==modeR3) {lenb=1;if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					// Mode R3: a tag, an optional one-byte length, then the payload. A byte Value
					// takes one slot with no length byte, so the totals are 2 + r or 2.
					if(r<0x000000000000100) {lenb+=1;}
					else {throw new Exception("Error CKB.ReserveR modeR3 too long lenb="+r.ToString());}}
				else if(R.Value is byte) {lenb+=1;}
				else {throw new Exception("Error CKB.ReserveR modeR3 "+R.Value.GetType().ToString());}}
			else if((mode&0xF000)==modeR4) {lenb=3;if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);
					// Mode R4: like R2, but six length bits sit in the tag, which raises the limit
					// to 14 bits (0x3FFF).
					if(r>0x000000000003FFF) {throw new Exception("Error CKB.ReserveR modeR4 too long lenb="+r.ToString());}
					lenb+=r;}
				else {throw new Exception("Error CKB.ReserveR modeR4 "+R.Value.GetType().ToString());}}
			else if((mode&0xF000)==modeR5) {lenb=1;if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					// Mode R5: a tag, one length byte and the payload. The writer never patches
					// this tag, so it stays 0x03.
					if(r<0x000000000000100) {lenb+=1;}
					else {throw new Exception("Error CKB.ReserveR modeR5 too long lenb="+r.ToString());}}
				else {throw new Exception("Error CKB.ReserveR modeR5 "+R.Value.GetType().ToString());}}
			else if((mode&0xF000)==modeR6) {lenb=1;if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					// Mode R6: a tag, a one- or two-byte length and the payload.
					if(r<0x000000000000100) {lenb+=1;}
					else if(r<0x000000000010000) {lenb+=2;}
					else {throw new Exception("Error CKB.ReserveR modeR6 too long lenb="+r.ToString());}}
				else {throw new Exception("Error CKB.ReserveR modeR6 "+R.Value.GetType().ToString());}}
			else if((mode&0xF000)==modeR7) {lenb=4;if(R.Value!=null) {
				// Mode R7: a tag plus a three-byte total length, then a one- or two-byte payload
				// length and the payload. A null Value reserves only the four header bytes.
				if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					if(r<0x000000000000100) {lenb+=1;}
					else if(r<0x000000000010000) {lenb+=2;}
					else {throw new Exception("Error CKB.ReserveR modeR7 too long lenb="+r.ToString());}}
				else {throw new Exception("Error CKB.ReserveR modeR7 "+R.Value.GetType().ToString());}}}
			else if((mode&0xF000)==modeR8) {lenb=3;if(R.Value!=null) {
				// Mode R8: a tag plus a two-byte total length, one length byte and the payload.
				if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					if(r<0x000000000000100) {lenb+=1;}
					else {throw new Exception("Error CKB.ReserveR modeR8 too long lenb="+r.ToString());}}
				else {throw new Exception("Error CKB.ReserveR modeR8 "+R.Value.GetType().ToString());}}}
			else if((mode&0xF000)==modeR9) {lenb=3;if(R.Value!=null) {
				// Mode R9 is R8 but also allows a two-byte payload length.
				if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					if(r<0x000000000000100) {lenb+=1;}
					else if(r<0x000000000010000) {lenb+=2;}
					else {throw new Exception("Error CKB.ReserveR modeR9 too long lenb="+r.ToString());}}
				else {throw new Exception("Error CKB.ReserveR modeR9 "+R.Value.GetType().ToString());}}}
			else if((mode&0xF000)==modeR10) {lenb=3;if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					// Mode R10: r = 1 needs no length byte, because the writer marks that case by
					// leaving tag bit 7 clear. Example: r = 1 gives 4 and r = 10 gives 14.
					if(r!=1) {if(r<0x000000000000100) {lenb+=1;}
					else {throw new Exception("Error CKB.ReserveR modeR10 too long lenb="+r.ToString());}}}
				else {throw new Exception("Error CKB.ReserveR modeR10 "+R.Value.GetType().ToString());}}
			else if((mode&0xF000)==modeR11) {lenb=3;if(R.Value==null) {lenb+=1;} else {
				// Mode R11 extends R10 to length fields of up to three bytes, and a null Value
				// counts one byte slot.
				if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					if(r!=1) {if(r<0x000000000000100) {lenb+=1;}
					else if(r<0x000000000010000) {lenb+=2;}
					else if(r<0x000000001000000) {lenb+=3;}
					else {throw new Exception("Error CKB.ReserveR modeR11 too long lenb="+r.ToString());}}}
				else {throw new Exception("Error CKB.ReserveR modeR11 "+R.Value.GetType().ToString());}}}
			else if((mode&0xF000)==modeR12) {lenb=2;}
			else if((mode&0xF000)==modeR13) {lenb=3;}
			else if((mode&0xF000)==modeR14) {lenb=4;}
			else if((mode&0xF000)==modeR15) {lenb=4;if(R.Value==null) {lenb+=1;} else {
				// Mode R15 follows R11's rules with a three-byte total length, which gives a
				// four-byte header.
				if(R.Value is byte[]) {Int64 r=BitConverter.ToInt64((R.Value as byte[]),0);lenb+=r;
					if(r!=1) {if(r<0x000000000000100) {lenb+=1;}
					else if(r<0x000000000010000) {lenb+=2;}
					else if(r<0x000000001000000) {lenb+=3;}
					else {throw new Exception("Error CKB.ReserveR modeR15 too long lenb="+r.ToString());}}}
				else {throw new Exception("Error CKB.ReserveR modeR15 "+R.Value.GetType().ToString());}}}
			else {throw new Exception("Error CKB.ReserveR(R, pParent) mode="+Convert.ToString(mode,16));}

			// From here the steps are the same as in ReserveC: Skip() from pParent sets the
			// insertion point p, and AddLen(lenb,pParent) is called before the gap is opened. With
			// an empty Stream neither runs and p stays 0.
			Stream.Position=pParent;
			if(Stream.Length>0) {Skip();p=Stream.Position;AddLen(lenb,pParent);}
			Stream.Position=p;
			// After the gap is opened, Position is set to p again so that the header starts at the
			// gap's first byte.
			Stream.Insert(lenb);
			Stream.Position=p;
			// R's four lists are emptied, so a reserved record starts with no children,
			// attributes, references or leaves.
			R.Children.Clear();R.Attributes.Clear();R.References.Clear();R.Leaves.Clear();
			WriteReserveR(R);
			R.Position4=p;
			return p;
		}
		/// <summary>
		/// Writes a raw-attribute header at the current position. Tag byte 0x03 comes first, and
		/// its low two bits stay 0x03 in every layout because each patch ORs 0x03 back in. Size and
		/// length fields for the mode in mode&amp;0xF000 follow, and their bits are patched into
		/// the tag afterwards. Payload is never written here: some layouts step over it and others
		/// stop after their length fields.
		/// </summary>
		public void WriteReserveR(TreeNode.RawAttribute R)
		{
			if(R==null) {throw new Exception("Error CKB.WriteReserveR(R) R==null");}
			Int64 len=-1;
			if(R.Value is byte[]) {len=BitConverter.ToInt64((R.Value as byte[]),0);}
			Int64 p=Stream.Position;
			Stream.WriteByte(0x03);
			if((mode&0xF000)==modeR0)
			{
				// Mode R0 uses the same size codes as mode A0 in WriteReserveA.
				byte lenBits=0;
				if(len==-1) {lenBits=(1<<5);Stream.Skip(1);}
				else if(len==0) {}
				else if(len==1) {lenBits=(1<<5);}
				else if(len<0x100) {Stream.WriteByte((byte)len);lenBits=(1<<6);}
				else if(len<0x10000) {Stream.WriteUInt16((UInt16)len);lenBits=(3<<5);}
				else if(len<0x1000000) {Stream.WriteUInt24((UInt32)len);lenBits=(1<<7);}
				else if(len<0x100000000) {Stream.WriteUInt32((UInt32)len);lenBits=(5<<5);}
				else if(len<0x10000000000) {Stream.WriteUInt40((UInt64)len);lenBits=(3<<6);}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR0 too long lenb="+len.ToString());}
				if(len>0) {Stream.Skip(len);}Stream.SetByte((byte)(0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR1)
			{
				// Mode R1 mirrors mode A1, with tag low bits 0x03.
				Stream.WriteUInt16(0);
				Int64 lenTag=(Stream.Position-p)+len;
				if(lenTag>0x000000003FFFFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR1 lenTag="+lenTag.ToString());}
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0xFC)|0x03),p);
			}
			else if((mode&0xF000)==modeR2)
			{
				// Mode R2: the second byte is written as 0, the third holds len>>5, and tag bits
				// 3..7 hold len's low five bits. Example: len = 100 gives a third byte of 3 and
				// tag 0x23, since 3*32 + 4 = 100.
				byte lenBits=0;
				if(len==-1) {throw new Exception("Error CKB.WriteReserveR(R) modeR2");}
				else if(len<0x2000) {Stream.WriteByte(0);Stream.WriteByte((byte)(len>>5));lenBits=(byte)((len<<3)&0xF8);}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR2 too long lenb="+len.ToString());}
				Stream.Skip(len);;Stream.SetByte((byte)(0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR3)
			{
				// Mode R3: tag bit 7 marks that a one-byte length follows. Without it the record
				// holds a single payload byte.
				byte lenBits=0;
				if(len==-1) {Stream.Skip(1);}
				else
				{
					if(len<0x100) {Stream.WriteByte((byte)len);lenBits=(1<<7);}
					else {throw new Exception("Error CKB.WriteReserveR(R) modeR3 too long lenb="+len.ToString());}
					Stream.Skip(len);;
				}
				Stream.SetByte((byte)(0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR4)
			{
				// Mode R4: len's low six bits go in tag bits 2..7 and the rest in the third byte.
				// Example: len = 1000 gives a third byte of 15 and tag 0xA3, since 15*64 + 40 =
				// 1000.
				byte lenBits=0;
				if(len==-1) {throw new Exception("Error CKB.WriteReserveR(R) modeR4");}
				else if(len<0x4000) {Stream.WriteByte(0);Stream.WriteByte((byte)(len>>6));lenBits=(byte)((len<<2)&0xFC);}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR4 too long lenb="+len.ToString());}
				Stream.Skip(len);;Stream.SetByte((byte)(0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR5)
			{
				if(len==-1) {throw new Exception("Error CKB.WriteReserveR(R) modeR5");}
				else if(len<0x100) {Stream.WriteByte((byte)len);}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR5 too long lenb="+len.ToString());}
				Stream.Skip(len);
			}
			else if((mode&0xF000)==modeR6)
			{
				// Mode R6: tag bit 7 marks a two-byte length field.
				byte lenBits=0;
				if(len==-1) {throw new Exception("Error CKB.WriteReserveR(R) modeR6");}
				else if(len<0x100) {Stream.WriteByte((byte)len);}
				else if(len<0x10000) {Stream.WriteUInt16((UInt16)len);lenBits=(1<<7);}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR6 too long lenb="+len.ToString());}
				Stream.Skip(len);;Stream.SetByte((byte)(0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR8)
			{
				// Mode R8: two placeholder bytes hold a 22-bit total, followed by one length byte;
				// lenBits stays 0.
				Stream.WriteUInt16(0);;
				byte lenBits=0;
				if(len==-1) {throw new Exception("Error CKB.WriteReserveR(R) modeR8");}
				else if(len<0x100) {Stream.WriteByte((byte)len);}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR8 too long lenb="+len.ToString());}
				Int64 lenTag=(Stream.Position-p)+len;
				if(lenTag>0x000000003FFFFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR8 lenTag="+lenTag.ToString());}
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0xFC)|0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR7)
			{
				// Mode R7: a three-byte total. Tag bit 7 flags a two-byte length field, so only
				// bits 24..28 fit in tag bits 2..6, which gives the 29-bit limit.
				Stream.WriteUInt24(0);;
				byte lenBits=0;
				if(len==-1) {throw new Exception("Error CKB.WriteReserveR(R) modeR7");}
				else if(len<0x100) {Stream.WriteByte((byte)len);}
				else if(len<0x10000) {Stream.WriteUInt16((UInt16)len);lenBits=(1<<7);}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR7 too long lenb="+len.ToString());}
				Int64 lenTag=(Stream.Position-p)+len;
				if(lenTag>0x000000001FFFFFFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR7 lenTag="+lenTag.ToString());}
				Stream.SetUInt24((UInt32)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>22)&0x7C)|0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR9)
			{
				// Mode R9 mirrors mode A9, with tag low bits 0x03.
				Stream.WriteUInt16(0);;
				byte lenBits=0;
				if(len==-1) {throw new Exception("Error CKB.WriteReserveR(R) modeR9");}
				else if(len<0x100) {Stream.WriteByte((byte)len);}
				else if(len<0x10000) {Stream.WriteUInt16((UInt16)len);lenBits=(1<<7);}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR9 too long lenb="+len.ToString());}
				Int64 lenTag=(Stream.Position-p)+len;
				if(lenTag>0x00000000001FFFFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR9 lenTag="+lenTag.ToString());}
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0x7C)|0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR10)
			{
				// Mode R10: len 1 is stored with no length byte and tag bit 7 clear, while other
				// lengths get a length byte and set bit 7. Example: len = 10 gives lenTag = 3 + 1
				// + 10 = 14.
				Stream.WriteUInt16(0);;
				byte lenBits=0;
				if(len==-1) {Stream.Skip(1);}
				else if(len==1) {}
				else
				{
					if(len<0x100) {Stream.WriteByte((byte)len);lenBits=(1<<7);}
					else {throw new Exception("Error CKB.WriteReserveR(R) modeR10 too long lenb="+len.ToString());}
				}
				Int64 lenTag=(Stream.Position-p)+Math.Max(len,0);
				if(lenTag>0x00000000001FFFFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR10 lenTag="+lenTag.ToString());}
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0x7C)|0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR11)
			{
				// Mode R11: tag bits 6..7 give the length field's size (0x40 one byte, 0x80 two,
				// 0xC0 three, clear for len -1 or 1). That leaves bits 2..5 for lenTag bits
				// 16..19, so the limit is 20 bits.
				Stream.WriteUInt16(0);;
				byte lenBits=0;
				if(len==-1) {Stream.Skip(1);}
				else if(len==1) {}
				else
				{
					if(len<0x100) {Stream.WriteByte((byte)len);lenBits=(1<<6);}
					else if(len<0x10000) {Stream.WriteUInt16((UInt16)len);lenBits=(1<<7);}
					else if(len<0x1000000) {Stream.WriteUInt24((UInt32)len);lenBits=(3<<6);}
					else {throw new Exception("Error CKB.WriteReserveR(R) modeR11 too long lenb="+len.ToString());}
				}
				Int64 lenTag=(Stream.Position-p)+Math.Max(len,0);
				if(lenTag>0x00000000000FFFFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR11 lenTag="+lenTag.ToString());}
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0x3C)|0x03|lenBits),p);
			}
			else if((mode&0xF000)==modeR12)
			{
				// Mode R12: the record is only the tag and one byte, so lenTag is always 2.
				Stream.WriteByte(0);;
				Int64 lenTag=(Stream.Position-p);
				if(lenTag>0x000000000003FFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR12 lenTag="+lenTag.ToString());}
				Stream.SetByte((byte)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>6)&0xFC)|0x03),p);
			}
			else if((mode&0xF000)==modeR13)
			{
				// Mode R13: like R12 plus one payload slot, so lenTag is 3 for both accepted
				// values.
				Stream.WriteByte(0);;
				if(len==-1) {Stream.Skip(1);}
				else if(len==1) {}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR13 lenb="+len.ToString());}
				Int64 lenTag=(Stream.Position-p)+Math.Max(len,0);
				if(lenTag>0x0000000000003FFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR13 lenTag="+lenTag.ToString());}
				Stream.SetByte((byte)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>6)&0xFC)|0x03),p);
			}
			else if((mode&0xF000)==modeR14)
			{
				// Mode R14 mirrors mode A14, with tag low bits 0x03.
				Stream.WriteUInt16(0);;
				if(len==-1) {Stream.Skip(1);}
				else if(len==1) {}
				else {throw new Exception("Error CKB.WriteReserveR(R) modeR14 lenb="+len.ToString());}
				Int64 lenTag=(Stream.Position-p)+Math.Max(len,0);
				if(lenTag>0x00000000003FFFFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR14 lenTag="+lenTag.ToString());}
				Stream.SetUInt16((UInt16)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>14)&0xFC)|0x03),p);
			}
			else if((mode&0xF000)==modeR15)
			{
				// Mode R15 uses R11's size codes with a three-byte total, so lenTag bits 24..27 go
				// in tag bits 2..5, a 28-bit limit.
				Stream.WriteUInt24(0);;
				byte lenBits=0;
				if(len==-1) {Stream.Skip(1);}
				else if(len==1) {}
				else
				{
					if(len<0x100) {Stream.WriteByte((byte)len);lenBits=(1<<6);}
					else if(len<0x10000) {Stream.WriteUInt16((UInt16)len);lenBits=(1<<7);}
					else if(len<0x1000000) {Stream.WriteUInt24((UInt32)len);lenBits=(3<<6);}
					else {throw new Exception("Error CKB.WriteReserveR(R) modeR15 too long lenb="+len.ToString());}
				}
				Int64 lenTag=(Stream.Position-p)+Math.Max(len,0);
				if(lenTag>0x000000000FFFFFFF) {throw new Exception("Error CKB.WriteReserveR(R) modeR15 lenTag="+lenTag.ToString());}
				Stream.SetUInt24((UInt32)lenTag,p+1);Stream.SetByte((byte)(((lenTag>>22)&0x3C)|0x03|lenBits),p);
			}
			else {throw new Exception("Error CKB.WriteReserveR(R) mode="+Convert.ToString(mode,16));}
			R.Position4=p;
		}
		/// <summary>
		/// Runs the same reserve-then-write sequence as ReserveR for a TreeNode, keyed on
		/// mode&amp;0x0F00, and stores the offset in C.Id. The byte count is a fixed header per
		/// mode, plus the UTF-8 size of text and its length field. Each non-null Kind, Theme, Key2
		/// and Label2 adds one byte plus its UTF-8 size, and Data adds the length read from its
		/// first eight bytes plus that length's field.
		/// </summary>
		public Int64 ReserveC(TreeNode C,Int64 pParent)
		{
			if(C==null) {throw new Exception("Error CKB.ReserveC C==null");}
			Int64 p=0;Int64 lenb=0;
			if   ((mode&0x0F00)==modeC1)
			{
				// Mode C1 counts only text; Kind, Theme, Key2, Label2 and Data add nothing in this
				// mode.
				lenb=4;
				if(C.text!=null)
				{
					// The UTF-8 byte count, not the character count, picks the length field: 1
					// byte under 256, 2 under 65536, 3 under 2^24.
					Int64 lentext=Encoding.UTF8.GetByteCount(C.text);
					lenb+=lentext;
					if(lentext<0x000000000000100) {lenb+=1;}
					else if(lentext<0x000000000010000) {lenb+=2;}
					else if(lentext<0x000000001000000) {lenb+=3;}
					else {throw new Exception("Error CKB.ReserveC modeC1 too long lentext="+lentext.ToString());}
				}
			}
			else if((mode&0x0F00)==modeC11)
			{
				// Mode C11 has a five-byte fixed header. Example: a 6-byte text and Kind "ab" give
				// 5 + (6 + 1) + (1 + 2) = 15.
				lenb=5;
				if(C.text!=null)
				{
					Int64 lentext=Encoding.UTF8.GetByteCount(C.text);
					lenb+=lentext;
					if(lentext<0x000000000000100) {lenb+=1;}
					else if(lentext<0x000000000010000) {lenb+=2;}
					else if(lentext<0x000000001000000) {lenb+=3;}
					else {throw new Exception("Error CKB.ReserveC modeC11 too long lentext="+lentext.ToString());}
				}
				// Each of these four strings costs one byte beyond its UTF-8 bytes, whatever its
				// size.
				if(C.Kind!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Kind);}
				if(C.Theme!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Theme);}
				if(C.Key2!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Key2);}
				if(C.Label2!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Label2);}
				if(C.Data!=null)
				{
					// As with attribute values, Data's first eight bytes are read as a byte count,
					// and fewer than eight bytes makes BitConverter throw.
					Int64 lenb2=BitConverter.ToInt64((C.Data),0);
					lenb+=lenb2;
					if(lenb2<0x000000000000100) {lenb+=1;}
					else if(lenb2<0x000000000010000) {lenb+=2;}
					else if(lenb2<0x000000001000000) {lenb+=3;}
					else {throw new Exception("Error CKB.ReserveC modeC11 too long lenb="+lenb2.ToString());}
				}
			}
			else if((mode&0x0F00)==modeC12)
			{
				// Mode C12 has a two-byte fixed header and no three-byte length field, so lengths
				// from 65536 up to 2^32-1 take four bytes.
				lenb=2;
				if(C.text!=null)
				{
					Int64 lentext=Encoding.UTF8.GetByteCount(C.text);
					lenb+=lentext;
					if(lentext<0x000000000000100) {lenb+=1;}
					else if(lentext<0x000000000010000) {lenb+=2;}
					else if(lentext<0x000000100000000) {lenb+=4;}
					else {throw new Exception("Error CKB.ReserveC modeC12 too long lentext="+lentext.ToString());}
				}
				if(C.Kind!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Kind);}
				if(C.Theme!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Theme);}
				if(C.Key2!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Key2);}
				if(C.Label2!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Label2);}
				if(C.Data!=null)
				{
					Int64 lenb2=BitConverter.ToInt64((C.Data),0);
					lenb+=lenb2;
					if(lenb2<0x000000000000100) {lenb+=1;}
					else if(lenb2<0x000000000010000) {lenb+=2;}
					else if(lenb2<0x000000100000000) {lenb+=4;}
					else {throw new Exception("Error CKB.ReserveC modeC12 too long lenb="+lenb2.ToString());}
				}
			}
			else if((mode&0x0F00)==0x0D00)
			{
				// Mode 0x0D00 reserves a fixed three bytes and ignores the node's fields.
				lenb=3;
			}
			else if((mode&0x0F00)==modeC15)
			{
				// Mode C15 uses C12's size rules with a six-byte fixed header.
				lenb=6;
				if(C.text!=null)
				{
					Int64 lentext=Encoding.UTF8.GetByteCount(C.text);
					lenb+=lentext;
					if(lentext<0x000000000000100) {lenb+=1;}
					else if(lentext<0x000000000010000) {lenb+=2;}
					else if(lentext<0x000000100000000) {lenb+=4;}
					else {throw new Exception("Error CKB.ReserveC modeC15 too long lentext="+lentext.ToString());}
				}
				if(C.Kind!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Kind);}
				if(C.Theme!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Theme);}
				if(C.Key2!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Key2);}
				if(C.Label2!=null) {lenb+=1;lenb+=Encoding.UTF8.GetByteCount(C.Label2);}
				if(C.Data!=null)
				{
					Int64 lenb2=BitConverter.ToInt64((C.Data),0);
					lenb+=lenb2;
					if(lenb2<0x000000000000100) {lenb+=1;}
					else if(lenb2<0x000000000010000) {lenb+=2;}
					else if(lenb2<0x000000100000000) {lenb+=4;}
					else {throw new Exception("Error CKB.ReserveC modeC15 too long lenb="+lenb2.ToString());}
				}
			}
			else {throw new Exception("Error CKB.ReserveC(C, pParent) mode="+Convert.ToString(mode,16));}

			// The insertion point and the AddLen call work as in ReserveR; with an empty Stream, p
			// stays 0.
			Stream.Position=pParent;
			if(Stream.Length>0) {Skip();p=Stream.Position;AddLen(lenb,pParent);}
			Stream.Position=p;
			Stream.Insert(lenb);
			Stream.Position=p;
			// The node's four lists are emptied before WriteReserveC fills in the header at p.
			C.LstC.Clear();C.LstA.Clear();C.LstR.Clear();C.LstL.Clear();
			WriteReserveC(C);
			C.Id=p;
			return p;
		}
	}
}
