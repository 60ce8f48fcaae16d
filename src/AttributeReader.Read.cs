public partial class TORRORIO {
public sealed partial class AttributeReader : System.IDisposable {
/// <summary>
/// Decodes one record starting at pos and returns a TreeNode.ListNode, TreeNode.Neuron,
/// TreeNode.RawAttribute or TreeNode. The low two bits of the header byte choose the kind, and a
/// nibble of the reader's mode chooses the layout within that kind. Neuron, raw-attribute and node
/// records call Read again for nested records until the computed end position is reached.
/// </summary>
public object Read(long pos) {
Stream.Position = pos;
byte opt=Stream.ReadByte () ;
// next marks where this record's nested content ends, and it bounds the child loops below. List
// records never read it, so a list ends wherever its payload ends.
long next=ReadLen (opt) +pos;
int type=opt&3;
switch(type){
// A list's layout comes from the high nibble of mode, and its count and element width come from
// the header byte itself.
case 1://TORRORIO.TreeNode.ListNode
TORRORIO.TreeNode.ListNode list= new TORRORIO.TreeNode.ListNode(){ Position3=pos } ;
switch (mode & 0xF0){
case 0x00:
switch (opt&4){
case 0:{
// If bits 3-7 are all clear, the payload is one byte; otherwise those bits become the high part of
// a ushort, e.g. opt 0x09 with next byte 0x34 gives 0x08<<5 | 0x34 = 0x134.
ushort high = (ushort) (opt & 0xf8);
if (high==0) list.Payload = new System.Collections.Generic.List<byte> { Stream.ReadByte () };
else list.Payload = new System.Collections.Generic.List<ushort> { (ushort) ((Stream.ReadByte ()) |((high!=0)?(high<<5):0))};
break;
}
case 4:
list.Payload = new System.Collections.Generic.List<ushort> { Stream.ReadUInt16() } ;
break;
}
break;
case 0x10:{
// Because opt&3 is 1 here, opt>>2 is bits 2-7, so opt 0x0D gives 3+1 = 4 floats.
int count=(opt>>2)+1;
var l=new System.Collections.Generic.List<float>(count);
for(int i=0;i<count;i++)l.Add(Stream.ReadSingle());
list.Payload= l;
break;
}
case 0x50:{
int count =0;
// With bit 7 set, bits 3-6 are shifted up as high bits and the byte at pos+1 fills the low 8; e.g.
// opt 0x8D with 0x20 there gives 0x100|0x20 = 0x120, then 289 after the increment. Without bit 7,
// opt 0x19 gives 3, so 4 items.
if ((opt&0x80)==0x80){
count=(opt & 0x78) <<5;
count|=Stream.GetByte(pos+1);
}else{
count=(opt & 0x78)>>3;
}
count++;
switch (opt&4){
case 0:
list.Payload= count==0?new System.Collections.Generic.List<byte>():new System.Collections.Generic.List<byte>(Stream.Read(count));
break;
default:
var l= new System.Collections.Generic.List<ushort>(count);
// For more than two items, a bitmap of TreeNode.DivRem(count, 8) bytes comes first, and each
// item's bit picks a ushort (1) or a single byte (0); two or fewer items are always full ushorts.
if (count>2){
byte[] bit = Stream.Read(TreeNode.DivRem(count , 8));
for (int i=0;i<count;i++){
if (TreeNode.ReadBit(bit,i)==1)l.Add(Stream.ReadUInt16());
else l.Add(Stream.ReadByte());
}
}else{
for (int i=0;i<count;i++) l.Add(Stream.ReadUInt16());
}
list.Payload=l;
break;
}
break;
}
case 0x60:{
int count =0;
if ((opt&0x80)==0x80){
// Same scheme as mode 0x50 but with count bits 4-6, because bits 2-3 are kept for the element
// width.
count=(opt & 0x70)<<4;
count|=Stream.GetByte(pos+1);
}else{
count=(opt & 0x70)>>4;
}
count++;
// Bits 2-3 choose the width: 4 bytes, 8 ushorts, 12 uints, 0 ulongs.
switch (opt&12)
{
case 4:
list.Payload= count==0?new System.Collections.Generic.List<byte>():new System.Collections.Generic.List<byte>(Stream.Read(count));
break;
case 8:
var l= new System.Collections.Generic.List<ushort>(count);
if (count>2){
byte[] bit = Stream.Read(TreeNode.DivRem(count , 8));
for (int i=0;i<count;i++){
if (TreeNode.ReadBit(bit,i)==1)l.Add(Stream.ReadUInt16());
else l.Add(Stream.ReadByte());
}
}else{
for (int i=0;i<count;i++) l.Add(Stream.ReadUInt16());
}
list.Payload=l;
break;
case 12:
var l2= new System.Collections.Generic.List<uint>(count);
if (count>2){
// ReadDBit gives a 2-bit code per item, four to a bitmap byte, hence DivRem(count, 4): 0 byte, 1
// ushort, 2 24-bit, 3 32-bit.
byte[] bit = Stream.Read(TreeNode.DivRem(count , 4));
for (int i=0;i<count;i++){
if (TreeNode.ReadDBit(bit,i)==0)l2.Add(Stream.ReadByte());
else if(TreeNode.ReadDBit(bit,i)==1)l2.Add(Stream.ReadUInt16());
else if(TreeNode.ReadDBit(bit,i)==2)l2.Add(Stream.ReadUInt24());
else l2.Add(Stream.ReadUInt32());
}
}else{
for (int i=0;i<count;i++) l2.Add(Stream.ReadUInt32());
}
list.Payload=l2;
break;
default:
var l3= new System.Collections.Generic.List<ulong>(count);
if (count>2){
byte[] bit = Stream.Read(TreeNode.DivRem(count , 4));
for (int i=0;i<count;i++){
// In the ulong variant, codes 2 and 3 mean 32-bit and 64-bit values, not 24-bit and 32-bit.
if (TreeNode.ReadDBit(bit,i)==0)l3.Add(Stream.ReadByte());
else if(TreeNode.ReadDBit(bit,i)==1)l3.Add(Stream.ReadUInt16());
else if(TreeNode.ReadDBit(bit,i)==2)l3.Add(Stream.ReadUInt32());
else l3.Add(Stream.ReadUInt64());
}
}else{
for (int i=0;i<count;i++) l3.Add(Stream.ReadUInt64());
}
list.Payload=l3;
break;
}
break;
}
case 0x70:{
int count =0;
if ((opt&0x80)==0x80){
// Count encoding matches mode 0x50, but items here are always full width, with no bitmap.
count=(opt & 0x78)<<5;
count|=Stream.GetByte(pos+1);
}else{
count=(opt & 0x78)>>3;
}
count++;
switch (opt&4){
case 0:
list.Payload = (count==0)?new System.Collections.Generic.List<byte>():new System.Collections.Generic.List<byte>(Stream.Read(count));
break;
default:
var l= new System.Collections.Generic.List<ushort>(count);
for (int i=0;i<count;i++)l.Add(Stream.ReadUInt16());
list.Payload = l;
break;
}
break;
}
case 0x80:{
int count =0;
if ((opt&0x80)==0x80){
// Count encoding matches mode 0x60, with fixed widths per bits 2-3.
count=(opt & 0x70)<<4;
count|=Stream.GetByte(pos+1);
}else{
count=(opt & 0x70)>>4;
}
count++;
switch (opt&12)
{
case 4:
list.Payload = (count==0)?new System.Collections.Generic.List<byte>():new System.Collections.Generic.List<byte>(Stream.Read(count));
break;
case 8:
var l= new System.Collections.Generic.List<ushort>(count);
for (int i=0;i<count;i++)l.Add(Stream.ReadUInt16());
list.Payload = l;
break;
case 12:
var l2= new System.Collections.Generic.List<uint>(count);
for (int i=0;i<count;i++)l2.Add(Stream.ReadUInt32());
list.Payload = l2;
break;
default:
var l3= new System.Collections.Generic.List<ulong>(count);
for (int i=0;i<count;i++)l3.Add(Stream.ReadUInt64());
list.Payload = l3;
break;
}
break;
}
case 0x90:
// Two byte groups with lengths 1-8 from bits 2-4 and 5-7; e.g. opt 0xE5 reads 2 bytes, then 8.
list.Payload = new System.Collections.Generic.List<System.Collections.Generic.List<byte>> { new System.Collections.Generic.List<byte>(Stream.Read(((opt>>2)&7)+1)),new System.Collections.Generic.List<byte>(Stream.Read(((opt>>5)&7)+1)) };
break;
case 0xA0:
// Three byte groups, each 1-4 bytes long, from bit pairs 2-3, 4-5 and 6-7.
list.Payload = new System.Collections.Generic.List<System.Collections.Generic.List<byte>> { new System.Collections.Generic.List<byte>(Stream.Read(((opt>>2)&3)+1)),new System.Collections.Generic.List<byte>(Stream.Read(((opt>>4)&3)+1)),new System.Collections.Generic.List<byte>(Stream.Read(((opt>>6)&3)+1)) };
break;
case 0xD0:{
// Bits 3-7 give 1-32 items, and bit 2 picks bytes or ushorts.
int count =(opt>>3)+1;
switch (opt&4){
case 0:
list.Payload = (count==0)?new System.Collections.Generic.List<byte>():new System.Collections.Generic.List<byte>(Stream.Read(count));
break;
default:
var l= new System.Collections.Generic.List<ushort>(count);
for (int i=0;i<count;i++)l.Add(Stream.ReadUInt16());
list.Payload = l;
break;
}
break;
}
case 0xE0:{
// Bits 4-7 give 1-16 items; the width code maps to bytes, ushorts, floats or doubles.
int count =(opt>>4)+1;
switch (opt&12)
{
case 4:
list.Payload = (count==0)?new System.Collections.Generic.List<byte>():new System.Collections.Generic.List<byte>(Stream.Read(count));
break;
case 8:
var l= new System.Collections.Generic.List<ushort>(count);
for (int i=0;i<count;i++)l.Add(Stream.ReadUInt16());
list.Payload = l;
break;
case 12:
var l2= new System.Collections.Generic.List<float>(count);
for (int i=0;i<count;i++)l2.Add(Stream.ReadSingle());
list.Payload = l2;
break;
default:
var l3= new System.Collections.Generic.List<double>(count);
for (int i=0;i<count;i++)l3.Add(Stream.ReadDouble());
list.Payload = l3;
break;
}
break;
}
case 0xF0:{
// Same count as mode 0xE0, but the width code maps to unsigned integers of 1, 2, 4 or 8 bytes.
int count =(opt>>4)+1;
switch (opt&12)
{
case 4:
list.Payload = (count==0)?new System.Collections.Generic.List<byte>():new System.Collections.Generic.List<byte>(Stream.Read(count));
break;
case 8:
var l= new System.Collections.Generic.List<ushort>(count);
for (int i=0;i<count;i++)l.Add(Stream.ReadUInt16());
list.Payload = l;
break;
case 12:
var l2= new System.Collections.Generic.List<uint>(count);
for (int i=0;i<count;i++)l2.Add(Stream.ReadUInt32());
list.Payload = l2;
break;
default:
var l3= new System.Collections.Generic.List<ulong>(count);
for (int i=0;i<count;i++)l3.Add(Stream.ReadUInt64());
list.Payload = l3;
break;
}
break;
}
// An unlisted list mode throws, with mode shown in hex.
default:throw new System.Exception("Error CKB.Read(pos) L mode="+System.Convert.ToString(mode,16));
}
return list;
case 0:
TORRORIO.TreeNode.Neuron neuron= new TORRORIO.TreeNode.Neuron(){ Position2=pos } ;
switch (mode & 0x0F){
case 0:
// Bits 5-7 choose an empty array, one byte, or a 1-5 byte length prefix followed by that many
// bytes; code 0xE0 yields null.
switch (opt&0xE0){
case 0x00:neuron.Value = new byte[0];break;
case 0x20:neuron.Value = Stream.ReadByte();break;
case 0x40:neuron.Value = Stream.Read(Stream.ReadByte());break;
case 0x60:neuron.Value = Stream.Read(Stream.ReadUInt16());break;
case 0x80:neuron.Value = Stream.Read(Stream.ReadUInt24());break;
case 0xA0:neuron.Value = Stream.Read(Stream.ReadUInt32());break;
case 0xC0:neuron.Value = Stream.Read((long)Stream.ReadUInt40());break;
default:neuron.Value = null;break;
}
break;
case 1:
// Modes 1 and 0xF store no value, so only nested records follow the header.
break;
case 7:
neuron.Value=Stream.ReadByte();break;
case 9:
// Bit 7 selects a two-byte length prefix instead of a one-byte one.
neuron.Value=(opt & 0x80)==0?Stream.Read(Stream.ReadByte()):Stream.Read(Stream.ReadUInt16());break;
case 0xE:
neuron.Value=Stream.ReadByte();break;
case 0xF:
break;
default:throw new System.Exception("Error CKB.Read(pos) A mode="+System.Convert.ToString(mode,16));
}
// Each nested Read must leave Stream.Position just past its record; a record that stops short or
// overruns shifts every later sibling. A result that matches no branch is dropped.
while (Stream.Position<next ){
object o=Read(Stream.Position);
if (o is TreeNode)neuron.AddChild=o as TreeNode;
else if (o is TreeNode.Neuron)neuron.AddAttribute=o as TreeNode.Neuron;
else if (o is TreeNode.RawAttribute)neuron.AddReference=o as TreeNode.RawAttribute;
else if (o is TreeNode.ListNode)neuron.AddLeaf=o as TreeNode.ListNode;
}return neuron;
case 3://TORRORIO.TreeNode.RawAttribute
TORRORIO.TreeNode.RawAttribute raw= new TORRORIO.TreeNode.RawAttribute(){ Position4=pos } ;
// Raw attributes take their layout from the top nibble of mode.
switch (mode & 0xF000){
case 0x0000:
switch (opt&0xE0){
case 0x00:raw.Value = new byte[0];break;
case 0x20:raw.Value = Stream.ReadByte();break;
case 0x40:raw.Value = Stream.Read(Stream.ReadByte());break;
case 0x60:raw.Value = Stream.Read(Stream.ReadUInt16());break;
case 0x80:raw.Value = Stream.Read(Stream.ReadUInt24());break;
case 0xA0:raw.Value = Stream.Read(Stream.ReadUInt32());break;
case 0xC0:raw.Value = Stream.Read((long)Stream.ReadUInt40());break;
default:raw.Value = null;break;
}
break;
case 0x1000:
break;
case 0x2000:{
// The length has the next byte as high part and opt bits 3-7 as low part; e.g. opt 0x1B with byte
// 2 gives 2<<5 | 3 = 67 bytes.
long len=((long)Stream.ReadByte())<<5;
len|=((opt&0xF8)>>3);
raw.Value = Stream.Read(len);
break;
}
case 0x3000:
// With bit 7 clear the value is one byte; with it set, a one-byte length then that many bytes.
if ((opt&0x80)==0)raw.Value = Stream.ReadByte();
else raw.Value = Stream.Read(Stream.ReadByte());
break;
case 0x4000:{
// Like mode 0x2000, but opt contributes six low bits; e.g. opt 0x0B with byte 1 gives 64 | 2 = 66
// bytes.
long len=((long)Stream.ReadByte())<<6;
len|=((opt&0xFC)>>2);
raw.Value = Stream.Read(len);
break;
}
case 0x5000:
raw.Value = Stream.Read(Stream.ReadByte());
break;
case 0x6000:
if ((opt&0x80)==0)raw.Value = Stream.Read(Stream.ReadByte());
else raw.Value = Stream.Read(Stream.ReadUInt16());
break;
case 0x7000:
if ((opt&0x80)==0)raw.Value = Stream.Read(Stream.ReadByte());
else raw.Value = Stream.Read(Stream.ReadUInt16());
break;
case 0x8000:
raw.Value = Stream.Read(Stream.ReadByte());
break;
case 0x9000:
if ((opt&0x80)==0)raw.Value = Stream.Read(Stream.ReadByte());
else raw.Value = Stream.Read(Stream.ReadUInt16());
break;
case 0xA000:
if ((opt&0x80)==0)raw.Value = Stream.ReadByte();
else raw.Value = Stream.Read(Stream.ReadByte());
break;
case 0xB000:
// Bits 6-7 choose a single byte or a 1-, 2- or 3-byte length prefix.
switch(opt&0xC0){
case 0x00:raw.Value = Stream.ReadByte();break;
case 0x40:raw.Value = Stream.Read(Stream.ReadByte());break;
case 0x80:raw.Value = Stream.Read(Stream.ReadUInt16());break;
default:raw.Value = Stream.Read(Stream.ReadUInt24());break;
}
break;
case 0xC000:
// Modes 0x1000 and 0xC000 read no value before the nested records.
break;
case 0xD000:
raw.Value = Stream.ReadByte();
break;
case 0xE000:
raw.Value = Stream.ReadByte();
break;
case 0xF000:
switch(opt&0xC0){
case 0x00:raw.Value = Stream.ReadByte();break;
case 0x40:raw.Value = Stream.Read(Stream.ReadByte());break;
case 0x80:raw.Value = Stream.Read(Stream.ReadUInt16());break;
default:raw.Value = Stream.Read(Stream.ReadUInt24());break;
}
break;
default:throw new System.Exception("Error CKB.Read(pos) R mode="+System.Convert.ToString(mode,16));
}
while (Stream.Position<next ){
object o=Read(Stream.Position);
if (o is TreeNode)raw.AddChild=o as TreeNode;
else if (o is TreeNode.Neuron)raw.AddAttribute=o as TreeNode.Neuron;
else if (o is TreeNode.RawAttribute)raw.AddReference=o as TreeNode.RawAttribute;
else if (o is TreeNode.ListNode)raw.AddLeaf=o as TreeNode.ListNode;
}return raw;
default:
TORRORIO.TreeNode node= new TORRORIO.TreeNode(){ Id=pos } ;
// Nodes take their layout from the third nibble of mode.
switch (mode & 0xF00){
case 0x100:
long s=0;
// Bits 2-3 give the width of the text length; 0 leaves s at zero, so no text is read.
switch(opt&0xC){
case 4:s=Stream.ReadByte();break;
case 8:s=Stream.ReadUInt16();break;
case 12:s=Stream.ReadUInt24();break;
}
if (s!=0)node.text = System.Text.Encoding.UTF8.GetString(Stream.Read(s));
break;
// Modes 0xB00, 0xC00 and 0xF00 leave the header content to ReadAttr; 0xD00 reads none.
case 0xB00:ReadAttr(node);break;
case 0xC00:ReadAttr(node);break;
case 0xD00:break;
case 0xF00:ReadAttr(node);break;
default:throw new System.Exception("Error CKB.Read(pos) C mode="+System.Convert.ToString(mode,16));
}
// Nested records are routed by type to the Child, Alias, Rule and Label setters.
while (Stream.Position<next ){
object o=Read(Stream.Position);
if (o is TreeNode)node.Child=o as TreeNode;
else if (o is TreeNode.Neuron)node.Alias=o as TreeNode.Neuron;
else if (o is TreeNode.RawAttribute)node.Rule=o as TreeNode.RawAttribute;
else if (o is TreeNode.ListNode)node.Label=o as TreeNode.ListNode;
}return node;
}
}
}
}
