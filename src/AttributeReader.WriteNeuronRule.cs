/*
 * Serializes a node tree into Stream in a compact binary form. Write(Neuron) and
 * Write(RawAttribute) each do the same steps: reserve a header at the current position, pick a
 * layout from bits of mode, write an optional value, then recurse into the node's Leaves,
 * Attributes, References and Children in that order, and finally patch the header. The low four
 * bits of mode select the Neuron layout and bits 12 to 15 select the RawAttribute layout, so the
 * two node kinds can use different layouts in one pass. Every header byte ends in 00 for a Neuron
 * and 11 for a RawAttribute. The header's upper six bits hold a child count, a value-kind tag or
 * the high bits of the record length. Each node keeps the offset of its own header.
 */
using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using Debug=UnityEngine.Debug;
using UnityEngine;using System.Linq;

public partial class TORRORIO{
public sealed partial class AttributeReader:IDisposable{
/// <summary>
/// Writes one Neuron record and, recursively, its whole subtree. Attributes come back into this
/// method, References go to Write(RawAttribute), and Leaves and Children go to their own overloads.
/// If a check throws partway, the bytes already written stay in Stream and the header at p is left
/// unpatched.
/// </summary>
public void Write(TreeNode.Neuron A){
if(A==null){throw new Exception("Error CKB.Write A==null");}
// p marks the header byte. The 0 written here only reserves that byte, and each branch overwrites
// it at the end. Length-based layouts also measure the record from p, so the length includes this
// header.
long p=Stream.Position;Stream.WriteByte(0);
// The branches are tested in order and the first match wins.
if((mode&0b0000_0000_0000_1111)==modeA0){
// The count covers all four child lists together, so the header does not record how the children
// split between the lists.
long countTag=(A.Leaves.Count+A.Attributes.Count+A.References.Count+A.Children.Count);
// The count must fit in three bits, because it goes into header bits 2 to 4.
if(countTag>0b111){throw new Exception("Error CKB.Write(A) modeA0 countTag="+countTag.ToString());}
byte loadSwitchTag=0;
// The value-kind tag takes header bits 5 to 7: 111 means no value, 001 a single byte, 000 an empty
// array, and 010 to 110 an array whose length prefix is 1 to 5 bytes wide.
if(A.Value==null){
loadSwitchTag=0b111_00000;
}else if(A.Value is byte){
Stream.WriteByte((byte)A.Value);
loadSwitchTag=0b001_00000;
}else if(A.Value is byte[] && (A.Value as byte[]).Length==0){
}else if(A.Value is byte[]){
// Uses the narrowest length prefix that fits. For example, a 300-byte array fails the check
// against 0x100 and passes the check against 0x1_0000, so it gets a 2-byte prefix and tag 011.
long len=(A.Value as byte[]).Length;
if(len>0xFF_FF_FF_FF_FFL){throw new Exception("Error CKB.Write(A) modeA0 len="+len.ToString());}
if(len<0x100L){
Stream.WriteByte((byte)len);
loadSwitchTag=0b010_00000;
}else if(len<0x1_0000L){
Stream.WriteUInt16((ushort)len);
loadSwitchTag=0b011_00000;
}else if(len<0x100_0000L){
Stream.WriteUInt24((uint)len);
loadSwitchTag=0b100_00000;
}else if(len<0x1_0000_0000L){
Stream.WriteUInt32((uint)len);
loadSwitchTag=0b101_00000;
}else if(len<0x100_0000_0000L){
Stream.WriteUInt40((ulong)len);
loadSwitchTag=0b110_00000;
}else{throw new Exception("Error CKB.Write(A) modeA0 too long len="+len.ToString());}
// The raw bytes follow the length prefix directly.
Stream.Write(A.Value as byte[]);
}else{throw new Exception("Error CKB.Write(A) modeA0 "+A.Value.GetType().ToString());}
// Children are written after the value, so the subtree sits right behind this record's payload.
foreach(TreeNode.ListNode L in A.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in A.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in A.References){Write(VR);}
foreach(TreeNode VC in A.Children){Write(VC);}
// The header is count in bits 2 to 4, 00 in bits 0 and 1, and the value tag on top. For example, 3
// children and a 5-byte array give 0b01100 | 0b010_00000 = 0x4C.
Stream.SetByte((byte)(((countTag<<2)&0b0001_1100)|(0b00_00&0b0000_0011)|loadSwitchTag),p);
}else if((mode&0b0000_0000_0000_1111)==modeA1){
// Two placeholder bytes are reserved after the header for the low 16 bits of the record length.
// This layout writes no value, only the children.
Stream.WriteUInt16(0);
foreach(TreeNode.ListNode L in A.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in A.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in A.References){Write(VR);}
foreach(TreeNode VC in A.Children){Write(VC);}
// lenTag is the full byte size of the record: header, length field and every descendant.
long lenTag=Stream.Position-p;
// 22 bits are available: 16 in the length field and 6 in the header.
if(lenTag>0b11_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(A) modeA1 lenTag="+lenTag.ToString());}
Stream.SetUInt16((ushort)lenTag,p+1);
// Bits 16 to 21 of the length go into header bits 2 to 7. For example, lenTag 0x12345 stores
// 0x2345 at p+1, and (0x12345>>14)&0xFC = 4 puts the 1 from bit 16 into header bit 2.
Stream.SetByte((byte)(((lenTag>>14)&0b1111_1100)|(0b00_00&0b0000_0011)),p);
}else if((mode&0b0000_0000_0000_1111)==modeA7){
// A three-byte length field is reserved, followed by exactly one value byte.
Stream.WriteUInt24(0);
// A missing value is written as 0, so the record keeps its fixed one-byte value slot.
if(A.Value==null){
Stream.WriteByte(0);
}else if(A.Value is byte){
Stream.WriteByte((byte)A.Value);
}else{
// Any other value type goes through Convert.ToByte. An out-of-range or unconvertible value is
// rethrown with this mode's name.
try{Stream.WriteByte(Convert.ToByte(A.Value));}
catch(Exception e){throw new Exception("Error CKB.Write(A) modeA7 "+e.Message);}
}
foreach(TreeNode.ListNode L in A.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in A.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in A.References){Write(VR);}
foreach(TreeNode VC in A.Children){Write(VC);}
// The record length includes the 3-byte field, the value byte and all descendants.
long lenTag=Stream.Position-p;
if(lenTag>0b11_1111_1111_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(A) modeA7 lenTag="+lenTag.ToString());}
Stream.SetUInt24((uint)lenTag,p+1);
// The low 24 bits of the length sit in the field at p+1, and bits 24 to 29 go into header bits 2
// to 7, giving a 30-bit limit.
Stream.SetByte((byte)(((lenTag>>22)&0b1111_1100)|(0b00_00&0b0000_0011)),p);
}else if((mode&0b0000_0000_0000_1111)==modeA9){
// In this layout the value must be a byte array of at most 65535 bytes, written after a 2-byte
// length field.
Stream.WriteUInt16(0);
byte loadLenTag=0;
if(A.Value is byte[]){
int len=(A.Value as byte[]).Length;
if(len>0x00_00_FF_FF){throw new Exception("Error CKB.Write(A) modeA9 len="+len.ToString());}
// Arrays shorter than 256 bytes get a 1-byte length prefix and leave header bit 7 clear. Longer
// arrays get a 2-byte prefix and set bit 7, so the prefix width can be recovered from the header.
if(len<0x100){
Stream.WriteByte((byte)len);
}else{
Stream.WriteUInt16((ushort)len);
loadLenTag=0b100_00000;
}
Stream.Write(A.Value as byte[]);
}else{throw new Exception("Error CKB.Write(A) modeA9 "+A.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in A.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in A.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in A.References){Write(VR);}
foreach(TreeNode VC in A.Children){Write(VC);}
long lenTag=Stream.Position-p;
// Header bit 7 is taken by the prefix flag, which leaves only bits 2 to 6 for the length's high
// bits, so the limit is 21 bits.
if(lenTag>0b1_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(A) modeA9 lenTag="+lenTag.ToString());}
Stream.SetUInt16((ushort)lenTag,p+1);
// Bits 16 to 20 of the length are masked into header bits 2 to 6, and the prefix flag is ORed into
// bit 7.
Stream.SetByte((byte)(((lenTag>>14)&0b0111_1100)|(0b000_00&0b1110_0011)|loadLenTag),p);
}else if((mode&0b0000_0000_0000_1111)==modeA14){
// Same as the three-byte variant above, but with a 16-bit length field, so the record is limited
// to 22 bits.
Stream.WriteUInt16(0);
if(A.Value==null){
Stream.WriteByte(0);
}else if(A.Value is byte){
Stream.WriteByte((byte)A.Value);
}else{
try{Stream.WriteByte(Convert.ToByte(A.Value));}
catch(Exception e){throw new Exception("Error CKB.Write(A) modeA14 "+e.Message);}
}
foreach(TreeNode.ListNode L in A.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in A.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in A.References){Write(VR);}
foreach(TreeNode VC in A.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b11_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(A) modeA14 lenTag="+lenTag.ToString());}
Stream.SetUInt16((ushort)lenTag,p+1);
Stream.SetByte((byte)(((lenTag>>14)&0b1111_1100)|(0b00_00&0b0000_0011)),p);
}else if((mode&0b0000_0000_0000_1111)==modeA0+0b1111){
// This layout holds only a count of up to 63 in header bits 2 to 7. It writes no value and no
// length, so the header is the only byte before the children.
long countTag=(A.Leaves.Count+A.Attributes.Count+A.References.Count+A.Children.Count);
if(countTag>0b0011_1111){throw new Exception("Error CKB.Write(A) countTag="+countTag.ToString());}
foreach(TreeNode.ListNode L in A.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in A.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in A.References){Write(VR);}
foreach(TreeNode VC in A.Children){Write(VC);}
// 63<<2 = 252 still fits the byte. The low two bits stay 00 to mark a Neuron.
Stream.SetByte((byte)(((countTag<<2)&0b1111_1100)|(0b000000&0b0000_0011)),p);
}else{throw new Exception("Error CKB.Write(A) mode="+Convert.ToString(mode,16));}
// Stores where this record's header begins in the output.
A.Position2=p;
}
/// <summary>
/// Writes one RawAttribute record and its subtree. Every layout ORs 0b11 into the header's low
/// bits, which is what sets these records apart from Neuron records. The mode bits checked here are
/// 12 to 15, not the low nibble.
/// </summary>
public void Write(TreeNode.RawAttribute R){
if(R==null){throw new Exception("Error CKB.Write R==null");}
// Reserves the header byte. The 3 written here is overwritten by every branch at the end.
long p=Stream.Position;Stream.WriteByte(3);
if((mode&0b1111_0000_0000_0000)==modeR0){
// Same layout as the Neuron count layout, apart from the 11 marker in bits 0 and 1.
long countTag=(R.Leaves.Count+R.Attributes.Count+R.References.Count+R.Children.Count);
if(countTag>0b111){throw new Exception("Error CKB.Write(R) modeR0 countTag="+countTag.ToString());}
byte loadSwitchTag=0;
if(R.Value==null){
loadSwitchTag=0b111_00000;
}else if(R.Value is byte){
Stream.WriteByte((byte)R.Value);
loadSwitchTag=0b001_00000;
}else if(R.Value is byte[] && (R.Value as byte[]).Length==0){
}else if(R.Value is byte[]){
long len=(R.Value as byte[]).Length;
if(len>0xFF_FF_FF_FF_FFL){throw new Exception("Error CKB.Write(R) modeR0 len="+len.ToString());}
if(len<0x100L){
Stream.WriteByte((byte)len);
loadSwitchTag=0b010_00000;
}else if(len<0x1_0000L){
Stream.WriteUInt16((ushort)len);
loadSwitchTag=0b011_00000;
}else if(len<0x100_0000L){
Stream.WriteUInt24((uint)len);
loadSwitchTag=0b100_00000;
}else if(len<0x1_0000_0000L){
Stream.WriteUInt32((uint)len);
loadSwitchTag=0b101_00000;
}else if(len<0x100_0000_0000L){
Stream.WriteUInt40((ulong)len);
loadSwitchTag=0b110_00000;
}else{throw new Exception("Error CKB.Write(R) modeR0 too long len="+len.ToString());}
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR0 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
Stream.SetByte((byte)(((countTag<<2)&0b0001_1100)|0b11|loadSwitchTag),p);
}else if((mode&0b1111_0000_0000_0000)==0b0001_0000_0000_0000){
// This branch compares against the literal 0x1000 rather than a named constant. Because it is
// tested before modeR2 and the rest, it takes precedence if any of them share that value. The
// layout is the 22-bit length layout with no value.
Stream.WriteUInt16(0);
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b11_1111_1111_1111_1111_1111L)throw new Exception("Error CKB.Write(R) modeR14 lenTag="+lenTag.ToString());
Stream.SetUInt16((ushort)lenTag,p+1);
Stream.SetByte((byte)(((lenTag>>14)&0b1111_1100)|0b11),p);
}else if((mode&0b1111_0000_0000_0000)==modeR2){
// Allows a 9-bit count and a 13-bit array length. Both are split between the header and two
// separate bytes.
int countTag=R.Attributes.Count+R.Children.Count+R.Leaves.Count+R.References.Count;
if(countTag>0x1FF){throw new Exception("Error CKB.Write(R) modeR2 countTag="+countTag.ToString());}
// Count bit 0 goes into header bit 2, and the next byte holds count bits 1 to 8.
byte lenTag0=(byte)((countTag<<2)&0b100);
Stream.WriteByte((byte)(countTag>>1));
if(R.Value is byte[]){
long len=(R.Value as byte[]).Length;
if(len>0x1FFF){throw new Exception("Error CKB.Write(R) modeR2 len="+len.ToString());}
// This byte holds length bits 5 to 12, and length bits 0 to 4 go into header bits 3 to 7. For
// example, count 5 and length 100 write 2 and then 3, and the header is 0b0010_0111 = 0x27.
Stream.WriteByte((byte)(len>>(0+5)));
lenTag0|=(byte)((len<<3)&0b1111_1000);
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR2 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves)Write(L);
foreach(TreeNode.Neuron VA in R.Attributes)Write(VA);
foreach(TreeNode.RawAttribute VR in R.References)Write(VR);
foreach(TreeNode VC in R.Children)Write(VC);
Stream.SetByte((byte)(3|lenTag0),p);
}else if((mode&0b1111_0000_0000_0000)==modeR3){
// A 5-bit count goes in header bits 2 to 6. Header bit 7 tells an array value (set) from a
// single-byte value (clear).
long countTag=R.Leaves.Count+R.Attributes.Count+R.References.Count+R.Children.Count;
if(countTag>0x1F){throw new Exception("Error CKB.Write(R) modeR3 countTag="+countTag.ToString());}
byte loadLenTag=0;
if(R.Value is byte){
Stream.WriteByte((byte)R.Value);
}else if(R.Value is byte[]){
long len=(R.Value as byte[]).Length;
// Arrays are limited to 255 bytes, so the length prefix is always one byte.
if(len>0xFF){throw new Exception("Error CKB.Write(R) modeR3 len="+len.ToString());}
if(len<0x100){
Stream.WriteByte((byte)len);
loadLenTag=0b100_00000;
}else{throw new Exception("Error CKB.Write(R) modeR3 too long len="+len.ToString());}
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR3 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves)Write(L);
foreach(TreeNode.Neuron VA in R.Attributes)Write(VA);
foreach(TreeNode.RawAttribute VR in R.References)Write(VR);
foreach(TreeNode VC in R.Children)Write(VC);
Stream.SetByte((byte)(((countTag<<2)&0b0111_1100)|0b11|loadLenTag),p);
}else if((mode&0b1111_0000_0000_0000)==modeR4){
// The count is written as its own byte, up to 255. The array length is split: bits 6 to 13 go in
// the next byte and bits 0 to 5 go in header bits 2 to 7.
byte lenTag0=0;
int countTag=R.Attributes.Count+R.Children.Count+R.Leaves.Count+R.References.Count;
if(countTag>0xFF){throw new Exception("Error CKB.Write(R) modeR4 countTag="+countTag.ToString());}
Stream.WriteByte((byte)(countTag));
if(R.Value is byte[]){
long len=(R.Value as byte[]).Length;
if(len>0x3FFF){throw new Exception("Error CKB.Write(R) modeR4 len="+len.ToString());}
// For example, a 1000-byte array writes 15 here, and 1000&63 = 40 gives header (40<<2)|3 = 0xA3.
Stream.WriteByte((byte)(len>>6));
lenTag0|=(byte)((len<<2)&0b1111_1100);
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR4 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves)Write(L);
foreach(TreeNode.Neuron VA in R.Attributes)Write(VA);
foreach(TreeNode.RawAttribute VR in R.References)Write(VR);
foreach(TreeNode VC in R.Children)Write(VC);
Stream.SetByte((byte)(3|lenTag0),p);
}else if((mode&0b1111_0000_0000_0000)==modeR5){
// A 6-bit count goes in the header, and the value is an array of at most 255 bytes with a 1-byte
// length.
int countTag=R.Leaves.Count+R.Attributes.Count+R.References.Count+R.Children.Count;
if(countTag>0b0011_1111){throw new Exception("Error CKB.Write(R) modeR5 countTag="+countTag.ToString());}
if(R.Value is byte[]){
int len=(R.Value as byte[]).Length;
if(len>0xFF){throw new Exception("Error CKB.Write(R) modeR5 len="+len.ToString());}
Stream.WriteByte((byte)len);
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR5 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
Stream.SetByte((byte)(((countTag<<2)&0b1111_1100)|0b11),p);
}else if((mode&0b1111_0000_0000_0000)==modeR6){
// Like the single-byte/array layout with a 5-bit count, but the value must be an array. Header bit
// 7 set means its length prefix is two bytes instead of one.
long countTag=R.Leaves.Count+R.Attributes.Count+R.References.Count+R.Children.Count;
if(countTag>0x1F){throw new Exception("Error CKB.Write(R) modeR6 countTag="+countTag.ToString());}
byte loadLenTag=0;
if(R.Value is byte[]){
long len=(R.Value as byte[]).Length;
if(len>0xFFFF){throw new Exception("Error CKB.Write(R) modeR6 len="+len.ToString());}
if(len<0x100){
Stream.WriteByte((byte)len);
}else if(len<0x1_0000){
Stream.WriteUInt16((ushort)len);
loadLenTag=0b100_00000;
}else{throw new Exception("Error CKB.Write(R) modeR6 too long len="+len.ToString());}
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR6 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
Stream.SetByte((byte)(((countTag<<2)&0b0111_1100)|0b11|loadLenTag),p);
}else if((mode&0b1111_0000_0000_0000)==modeR8){
// A 22-bit record length is split between 2 reserved bytes and header bits 2 to 7. The value is an
// array of at most 255 bytes with a 1-byte length.
Stream.WriteUInt16(0);
byte loadLenTag=0;
if(R.Value is byte[]){
int len=(R.Value as byte[]).Length;
if(len>0xFF){throw new Exception("Error CKB.Write(R) modeR8 len="+len.ToString());}
Stream.WriteByte((byte)len);
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR8 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b11_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(R) modeR8 lenTag="+lenTag.ToString());}
Stream.SetUInt16((ushort)lenTag,p+1);
Stream.SetByte((byte)(((lenTag>>14)&0b1111_1100)|0b11|loadLenTag),p);
}else if((mode&0b1111_0000_0000_0000)==modeR7){
// A 3-byte length field is reserved, so the record length can reach 29 bits. Length bits 24 to 28
// go into header bits 2 to 6, and bit 7 flags a 2-byte array length prefix.
Stream.WriteUInt24(0);
byte loadLenTag=0;
if(R.Value is byte[]){
int len=(R.Value as byte[]).Length;
if(len>0x00_00_FF_FF){throw new Exception("Error CKB.Write(R) modeR7 len="+len.ToString());}
if(len<0x100){
Stream.WriteByte((byte)len);
}else{
Stream.WriteUInt16((ushort)len);
loadLenTag=0b100_00000;
}
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR7 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b1_1111_1111_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(R) modeR7 lenTag="+lenTag.ToString());}
Stream.SetUInt24((uint)lenTag,p+1);
Stream.SetByte((byte)(((lenTag>>22)&0b0111_1100)|0b11|loadLenTag),p);
}else if((mode&0b1111_0000_0000_0000)==modeR9){
// Mirrors the Neuron layout with a 1- or 2-byte array prefix, using the 11 marker instead of 00.
Stream.WriteUInt16(0);
byte loadLenTag=0;
if(R.Value is byte[]){
int len=(R.Value as byte[]).Length;
if(len>0x00_00_FF_FF){throw new Exception("Error CKB.Write(R) modeR9 len="+len.ToString());}
if(len<0x100){
Stream.WriteByte((byte)len);
}else{
Stream.WriteUInt16((ushort)len);
loadLenTag=0b100_00000;
}
Stream.Write(R.Value as byte[]);
}else{throw new Exception("Error CKB.Write(R) modeR9 "+R.Value.GetType().ToString());}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b1_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(R) modeR9 lenTag="+lenTag.ToString());}
Stream.SetUInt16((ushort)lenTag,p+1);
Stream.SetByte((byte)(((lenTag>>14)&0b0111_1100)|0b11|loadLenTag),p);
}else if((mode&0b1111_0000_0000_0000)==modeR10){
// The value slot holds either one byte (0 for null) or a length-prefixed array of up to 255 bytes.
// Header bit 7 marks the array case.
Stream.WriteUInt16(0);
byte loadLenTag=0;
if(R.Value==null){
Stream.WriteByte(0);
}else if(R.Value is byte){
Stream.WriteByte((byte)R.Value);
}else if(R.Value is byte[]){
int len=(R.Value as byte[]).Length;
if(len>0xFF){throw new Exception("Error CKB.Write(R) modeR10 len="+len.ToString());}
Stream.WriteByte((byte)len);
loadLenTag=0b1000_0000;
Stream.Write(R.Value as byte[]);
}else{
try{Stream.WriteByte(Convert.ToByte(R.Value));}
catch(Exception e){throw new Exception("Error CKB.Write(R) modeR10 "+e.Message);}
}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
// With bit 7 used for the value kind, only length bits 16 to 20 fit in the header, so the limit is
// 21 bits.
if(lenTag>0b1_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(R) modeR10 lenTag="+lenTag.ToString());}
Stream.SetUInt16((ushort)lenTag,p+1);
Stream.SetByte((byte)(((lenTag>>14)&0b0111_1100)|0b11|loadLenTag),p);
}else if((mode&0b1111_0000_0000_0000)==modeR11){
// Header bits 6 and 7 encode the value kind: 00 for a single byte, and 01, 10 or 11 for an array
// with a 1-, 2- or 3-byte length prefix.
Stream.WriteUInt16(0);
byte loadLenTag=0;
if(R.Value==null){
Stream.WriteByte(0);
}else if(R.Value is byte){
Stream.WriteByte((byte)R.Value);
}else if(R.Value is byte[]){
int len=(R.Value as byte[]).Length;
if(len>0x00_FF_FF_FF){throw new Exception("Error CKB.Write(R) modeR11 len="+len.ToString());}
if(len<0x100){
Stream.WriteByte((byte)len);
// For example, a 70000-byte array is too long for a 2-byte prefix and takes the 3-byte branch with
// tag 11.
loadLenTag=0b01_00_0000;
}else if(len<0x1_0000){
Stream.WriteUInt16((ushort)len);
loadLenTag=0b10_00_0000;
}else{
Stream.WriteUInt24((uint)len);
loadLenTag=0b11_00_0000;
}
Stream.Write(R.Value as byte[]);
}else{
try{Stream.WriteByte(Convert.ToByte(R.Value));}
catch(Exception e){throw new Exception("Error CKB.Write(R) modeR11 "+e.Message);}
}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(R) modeR11 lenTag="+lenTag.ToString());}
Stream.SetUInt16((ushort)lenTag,p+1);
// Only header bits 2 to 5 remain for length bits 16 to 19, so the record is limited to 20 bits.
Stream.SetByte((byte)(((lenTag>>14)&0b0011_1100)|0b11|loadLenTag),p);
}else if((mode&0b1111_0000_0000_0000)==modeR12){
// The smallest length layout: one reserved byte holds length bits 0 to 7, and header bits 2 to 7
// hold bits 8 to 13. It writes no value.
Stream.WriteByte(0);
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b11_1111_1111_1111)throw new Exception("Error CKB.Write(R) modeR12 lenTag="+lenTag.ToString());
// For example, lenTag 1000 (0x3E8) stores 0xE8 at p+1 and (1000>>6)&0xFC = 12 in the header, which
// gives 0x0F.
Stream.SetByte((byte)(lenTag),p+1);Stream.SetByte((byte)(((lenTag>>6)&0b1111_1100)|0b11),p);
}else if((mode&0b1111_0000_0000_0000)==modeR13){
// Same 14-bit layout as the one above, with one value byte added after the length byte.
Stream.WriteByte(0);
if(R.Value==null){
Stream.WriteByte(0);
}else if(R.Value is byte){
Stream.WriteByte((byte)R.Value);
}else{
try{Stream.WriteByte(Convert.ToByte(R.Value));}catch(Exception e){throw new Exception("Error CKB.Write(R) mode13 "+e.Message);}
}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b11_1111_1111_1111)throw new Exception("Error CKB.Write(R) modeR13 lenTag="+lenTag.ToString());
Stream.SetByte((byte)(lenTag),p+1);Stream.SetByte((byte)(((lenTag>>6)&0b1111_1100)|0b11),p);
}else if((mode&0b1111_0000_0000_0000)==modeR14){
// A 16-bit length field, one value byte and the children. The record is limited to 22 bits.
Stream.WriteUInt16(0);
if(R.Value==null){
Stream.WriteByte(0);
}else if(R.Value is byte){
Stream.WriteByte((byte)R.Value);
}else{
try{Stream.WriteByte(Convert.ToByte(R.Value));}catch(Exception e){throw new Exception("Error CKB.Write(R) modeR14 "+e.Message);}
}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b11_1111_1111_1111_1111_1111L)throw new Exception("Error CKB.Write(R) modeR14 lenTag="+lenTag.ToString());
Stream.SetUInt16((ushort)lenTag,p+1);
Stream.SetByte((byte)(((lenTag>>14)&0b1111_1100)|0b11),p);
}else if((mode&0b1111_0000_0000_0000)==modeR15){
// Combines the 3-byte length field with the value kinds of the layout that uses a 1-, 2- or 3-byte
// array prefix.
Stream.WriteUInt24(0);
byte loadLenTag=0;
if(R.Value==null){
Stream.WriteByte(0);
}else if(R.Value is byte){
Stream.WriteByte((byte)R.Value);
}else if(R.Value is byte[]){
int len=(R.Value as byte[]).Length;
if(len>0xFF_FF_FF){throw new Exception("Error CKB.Write(R) modeR15 len="+len.ToString());}
if(len<256){
Stream.WriteByte((byte)len);
loadLenTag=0b01_00_0000;
}else if(len<65536){
Stream.WriteUInt16((ushort)len);
loadLenTag=0b10_00_0000;
}else{
Stream.WriteUInt24((uint)len);
loadLenTag=0b11_00_0000;
}
Stream.Write(R.Value as byte[]);
}else{
try{Stream.WriteByte(Convert.ToByte(R.Value));}
catch(Exception e){throw new Exception("Error CKB.Write(R) modeR15 "+e.Message);}
}
foreach(TreeNode.ListNode L in R.Leaves){Write(L);}
foreach(TreeNode.Neuron VA in R.Attributes){Write(VA);}
foreach(TreeNode.RawAttribute VR in R.References){Write(VR);}
foreach(TreeNode VC in R.Children){Write(VC);}
long lenTag=Stream.Position-p;
if(lenTag>0b1111_1111_1111_1111_1111_1111_1111L){throw new Exception("Error CKB.Write(R) modeR15 lenTag="+lenTag.ToString());}
Stream.SetUInt24((uint)lenTag,p+1);
// Length bits 24 to 27 go into header bits 2 to 5 and the value kind into bits 6 and 7, which caps
// the record at 28 bits.
Stream.SetByte((byte)(((lenTag>>22)&0b0011_1100)|0b11|loadLenTag),p);
}else{throw new Exception("Error CKB.Write(R) mode="+Convert.ToString(mode,16));}
// Stores where this record's header begins in the output.
R.Position4=p;
}
}
}
