/*
 * Converts trees of TreeNode, Neuron, RawAttribute and ListNode values to and from a byte layout
 * held in an AStream, and reads single records from that layout by byte position. Each record
 * starts with a header byte: ReadLen turns it into the record's total length, and SkipAttr moves
 * past the header's own attributes to the first child. The low two bits of a child's header select
 * its class: 00 alias (Neuron), 01 label (ListNode), 10 child (TreeNode), 11 rule (RawAttribute).
 * Building from a tree writes the tree and then a two-byte mode trailer, and the payload helpers
 * remove that trailer. The Get methods all share Stream.Position, so each call moves it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
public partial class TORRORIO {
/*
AttrB 2 bits is class type(00 AttrA, 01 AttrL, 10 AttrC, 11 AttrR)
*/
 
 public sealed partial class AttributeReader : IDisposable
    {
        /// <summary>
        /// The tree is written first and the mode last, so the mode always fills the final two
        /// bytes; ToPayload and SerializePayload strip exactly those two bytes. Overloads without a
        /// mode argument append the current value of the mode field.
        /// </summary>
        public AttributeReader(TreeNode.RawAttribute Rroot) { Write(Rroot); Stream.WriteUInt16((ushort)mode); }
        public AttributeReader(TreeNode.RawAttribute Rroot, ushort mode) { this.mode = mode; Write(Rroot); Stream.WriteUInt16(mode); }
        public AttributeReader(TreeNode.ListNode Lroot) { Write(Lroot); Stream.WriteUInt16((ushort)mode); }
        public AttributeReader(TreeNode.ListNode Lroot, ushort mode) { this.mode = mode; Write(Lroot); Stream.WriteUInt16(mode); }
        /// <summary>
        /// Wraps an existing stream without changing it, and takes the mode from GetMode on that
        /// stream.
        /// </summary>
        public AttributeReader(AStream As) { if (As == null) { throw new Exception("Error CKB(As) As==null"); } this.Stream = As; mode = GetMode(); }
        /// <summary>
        /// Does not clear the stream: it moves to the end and appends the given mode after whatever
        /// the stream already holds.
        /// </summary>
        public AttributeReader(AStream As, ushort mode) { if (As == null) { throw new Exception("Error CKB(As, mode) As==null"); } this.Stream = As; this.mode = mode; this.Stream.Position = As.Length; this.Stream.WriteUInt16(mode); }
        /// <summary>
        /// GetMode runs before Clear, so the stream's previous mode is kept and written again after
        /// the new tree.
        /// </summary>
        public AttributeReader(TreeNode Croot, AStream As) { if (As == null) { throw new Exception("Error CKB(Croot,As) As==null"); } this.Stream = As; mode = GetMode(); this.Stream.Clear(); Write(Croot); this.Stream.WriteUInt16((ushort)mode); }
        /// <summary>
        /// Replaces the stream's contents with Croot and ends them with the given mode instead of
        /// the previous one.
        /// </summary>
        public AttributeReader(TreeNode Croot, AStream As, ushort mode) { if (As == null) { throw new Exception("Error CKB(Croot,As,mode) As==null"); } this.Stream = As; this.Stream.Clear(); this.mode = mode; Write(Croot); this.Stream.WriteUInt16(mode); }
        /// <summary>
        /// Wraps the array as it is, with no trailer added, so the array is expected to already end
        /// with its mode.
        /// </summary>
        public AttributeReader(byte[] ba) { if (ba == null) { throw new Exception("Error CKB(ba) ba==null"); }
            Stream = new AStream(ba); mode = GetMode(); }

        /// <summary>
        /// Appends the given mode after the array's existing bytes.
        /// </summary>
        public AttributeReader(byte[] ba, ushort mode) { if (ba == null) { throw new Exception("Error CKB(ba, mode) ba==null"); }
            Stream = new AStream(ba); this.mode = mode; Stream.Position = Stream.Length; Stream.WriteUInt16(mode); }

        /// <summary>
        /// Returns the whole stream, trailer included.
        /// </summary>
        public byte[] ToByteArray() { return Stream.ToArray(); }
        /// <summary>
        /// Each SerializeTree overload returns null for a null root, and otherwise returns the
        /// bytes of a new reader with the mode trailer included.
        /// </summary>
        public static byte[] SerializeTree(TreeNode C) { if (C == null) { return null; } return new AttributeReader(C).Stream.ToArray(); }
        public static byte[] SerializeTree(TreeNode C, ushort mode) { if (C == null) { return null; } return new AttributeReader(C, mode).Stream.ToArray(); }
        public static byte[] SerializeTree(TreeNode.Neuron A) { if (A == null) { return null; } return new AttributeReader(A).Stream.ToArray(); }
        public static byte[] SerializeTree(TreeNode.Neuron A, ushort mode) { if (A == null) { return null; } return new AttributeReader(A, mode).Stream.ToArray(); }
        public static byte[] SerializeTree(TreeNode.RawAttribute R) { if (R == null) { return null; } return new AttributeReader(R).Stream.ToArray(); }
        public static byte[] SerializeTree(TreeNode.RawAttribute R, ushort mode) { if (R == null) { return null; } return new AttributeReader(R, mode).Stream.ToArray(); }
        public static byte[] SerializeTree(TreeNode.ListNode L) { if (L == null) { return null; } return new AttributeReader(L).Stream.ToArray(); }
        public static byte[] SerializeTree(TreeNode.ListNode L, ushort mode) { if (L == null) { return null; } return new AttributeReader(L, mode).Stream.ToArray(); }


        /// <summary>
        /// Returns null when fewer than two bytes exist, since there would be no whole mode trailer
        /// to strip. Otherwise it reads from offset 0 up to the trailer, so a 10-byte stream yields
        /// 8 bytes.
        /// </summary>
        public byte[] ToPayload() { if (Stream.Length == 0 || Stream.Length == 1) { return null; } Stream.Position = 0; return Stream.Read(Stream.Length - 2); }
        /// <summary>
        /// Same result as ToPayload on a newly built reader; the null check is on the root, not on
        /// the stream length.
        /// </summary>
        public static byte[] SerializePayload(TreeNode C) { if (C == null) { return null; } var ckb = new AttributeReader(C); ckb.Stream.Position = 0; return ckb.Stream.Read(ckb.Stream.Length - 2); }
        public static byte[] SerializePayload(TreeNode C, ushort mode) { if (C == null) { return null; } var ckb = new AttributeReader(C, mode); ckb.Stream.Position = 0; return ckb.Stream.Read(ckb.Stream.Length - 2); }
        public static byte[] SerializePayload(TreeNode.Neuron A) { if (A == null) { return null; } var ckb = new AttributeReader(A); ckb.Stream.Position = 0; return ckb.Stream.Read(ckb.Stream.Length - 2); }
        public static byte[] SerializePayload(TreeNode.Neuron A, ushort mode) { if (A == null) { return null; } var ckb = new AttributeReader(A, mode); ckb.Stream.Position = 0; return ckb.Stream.Read(ckb.Stream.Length - 2); }
        public static byte[] SerializePayload(TreeNode.RawAttribute R) { if (R == null) { return null; } var ckb = new AttributeReader(R); ckb.Stream.Position = 0; return ckb.Stream.Read(ckb.Stream.Length - 2); }
        public static byte[] SerializePayload(TreeNode.RawAttribute R, ushort mode) { if (R == null) { return null; } var ckb = new AttributeReader(R, mode); ckb.Stream.Position = 0; return ckb.Stream.Read(ckb.Stream.Length - 2); }
        public static byte[] SerializePayload(TreeNode.ListNode L) { if (L == null) { return null; } var ckb = new AttributeReader(L); ckb.Stream.Position = 0; return ckb.Stream.Read(ckb.Stream.Length - 2); }
        public static byte[] SerializePayload(TreeNode.ListNode L, ushort mode) { if (L == null) { return null; } var ckb = new AttributeReader(L, mode); ckb.Stream.Position = 0; return ckb.Stream.Read(ckb.Stream.Length - 2); }


        /// <summary>
        /// Decodes the record at offset 0 and throws if the root is not a TreeNode.
        /// </summary>
        public TreeNode ReadTree() { object o = Read(0); if (o is TreeNode) { return (TreeNode)o; } throw new Exception("Error ToAC"); }
        /// <summary>
        /// Clears the stream before writing, so earlier contents and the earlier trailer are
        /// dropped.
        /// </summary>
        public void FromAC(TreeNode Croot) { Stream.Clear(); Write(Croot); Stream.WriteUInt16((ushort)mode); }
        public void FromAC(TreeNode Croot, ushort mode) { this.mode = mode; Stream.Clear(); Write(Croot); Stream.WriteUInt16(mode); }
        /// <summary>
        /// Returns null for a null array and throws when the decoded root is not a TreeNode.
        /// FromCKBo returns any decoded type without checking it.
        /// </summary>
        public static TreeNode FromCKB(byte[] ba) { if (ba == null) { return null; } object o = new AttributeReader(ba).Read(0); if (o is TreeNode) { return (TreeNode)o; } throw new Exception("Error FromCKB"); }
        public static object FromCKBo(byte[] ba) { if (ba == null) { return null; } return new AttributeReader(ba).Read(0); }

        /// <summary>
        /// Leaves Stream.Position one byte past pos, just after the header byte it read.
        /// </summary>
        public long Len(long pos) { Stream.Position = pos; return ReadLen(Stream.ReadByte()); }
        /// <summary>
        /// Reads the bytes before calling Delete, because Delete changes the bytes at pos.
        /// </summary>
        public byte[] Extract(long pparent, long pos) { byte[] ba = Get(pos); Delete(pparent, pos); return ba; }
        /// <summary>
        /// Returns the whole record including its header byte. Len moves the position, so it is set
        /// back to pos before the read.
        /// </summary>
        public byte[] Get(long pos) { var len = Len(pos); Stream.Position = pos; return Stream.Read(len); }
        /// <summary>
        /// Reads len raw bytes from pos without checking record bounds.
        /// </summary>
        public byte[] Get(long pos, long len) { Stream.Position = pos; return Stream.Read(len); }
        /// <summary>
        /// Writes at pos over the existing bytes; the length field is not updated.
        /// </summary>
        public void Set(byte[] ba, long pos) { Stream.Position = pos; Stream.Write(ba); }
        /// <summary>
        /// Writes the value at pos through Stream.Write, with no bounds or header check.
        /// </summary>
        public void Set(long len, long pos) { Stream.Position = pos; Stream.Write(len); }

        /// <summary>
        /// Decodes every direct child of the record at pos into the list that matches its type, so
        /// duplicates of a type are all kept.
        /// </summary>
        public TreeNode GetLst(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            // to is the offset just past this record. For example, if the header sits at 40 and
            // ReadLen gives 12, children are read until position 52.
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            // Moves past the parent's own header attributes so the loop starts at the first child.
            SkipAttr(b);
            // Ends when the position reaches the end of the record; a record with no children
            // leaves all lists empty.
            while (Stream.Position < to)
            {
                // No position reset follows, so the loop advances only if ReadAttr leaves
                // Stream.Position after the child it decoded.
                var v = ReadAttr(Stream.Position);
                // A value of a type not listed here is dropped without notice.
                if (v is TreeNode) { o.LstC.Add(v as TreeNode); } else if (v is TreeNode.Neuron) { o.LstA.Add(v as TreeNode.Neuron); } else if (v is TreeNode.RawAttribute) { o.LstR.Add(v as TreeNode.RawAttribute); } else if (v is TreeNode.ListNode) { o.LstL.Add(v as TreeNode.ListNode); }
            }
            return o;
        }
        /// <summary>
        /// Each child is decoded only if its class bits are 01. Every non-matching child is skipped
        /// by jumping to its end, and a later label replaces an earlier one.
        /// </summary>
        public TreeNode GetLstL(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                // to2 is the child's end. A child at 52 whose header gives length 6 ends at 58,
                // which is where the next child starts.
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                // Masking with 0b11 keeps the two class bits. A header byte of 0b0101 gives 01, so
                // it is read as a label.
                if ((b2 & 0b_0_11) == 0b_0_01) { o.Label = (TreeNode.ListNode)ReadAttr(pcur); }
                // Jumping to to2 ignores how far ReadAttr moved, so skipping does not depend on
                // that decoder.
                Stream.Position = to2;
            }
            return o;
        }
        /// <summary>
        /// Same scan as GetLstL, but it keeps class 00 as Alias, and the last alias wins.
        /// </summary>
        public TreeNode GetLstA(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_00) { o.Alias = (TreeNode.Neuron)ReadAttr(pcur); }
                Stream.Position = to2;
            }
            return o;
        }
        /// <summary>
        /// Same scan, but it keeps class 10 as Child, decoded in full.
        /// </summary>
        public TreeNode GetLstC(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_10) { o.Child = (TreeNode)ReadAttr(pcur); }
                Stream.Position = to2;
            }
            return o;
        }
        /// <summary>
        /// Same scan, but it keeps class 11 as Rule, decoded in full.
        /// </summary>
        public TreeNode GetLstR(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_11) { o.Rule = (TreeNode.RawAttribute)ReadAttr(pcur); }
                Stream.Position = to2;
            }
            return o;
        }
        /// <summary>
        /// Like GetLstR, but the rule is built through ReadAttrRshort instead of ReadAttr.
        /// </summary>
        public TreeNode GetLstRshort(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_11) { o.Rule = ReadAttrRshort(pcur); }
                Stream.Position = to2;
            }
            return o;
        }
        /// <summary>
        /// The child is not decoded in full: only Read_shortb's result is stored as Data, with the
        /// child's offset as Id.
        /// </summary>
        public TreeNode GetLstCbshort(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_10) { o.Child = new TreeNode() { Data = Read_shortb(pcur), Id = pcur }; }
                Stream.Position = to2;
            }
            return o;
        }
        /// <summary>
        /// Fills Child, Rule and Alias in one pass through the short readers. Class 01 children
        /// match no branch and are skipped.
        /// </summary>
        public TreeNode GetLstShort(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_10) { o.Child = new TreeNode() { Data = Read_shortb(pcur), Id = pcur }; }
                else if ((b2 & 0b_0_11) == 0b_0_11) { o.Rule = ReadAttrRshort(pcur); }
                else if ((b2 & 0b_0_11) == 0b_0_00) { o.Alias = ReadAttrAshort(pcur); }
                Stream.Position = to2;
            }
            return o;
        }
        /// <summary>
        /// Decodes no content: each field holds only the offset of the last child of its class,
        /// ready for later Get or ReadAttr calls.
        /// </summary>
        public TreeNode GetLstPos(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                // The masked value can only be 0 to 3, so default catches exactly class 01, the
                // label.
                switch (b2 & 0b_0_11)
                {
                    case 0b_0_10: o.Child = new TreeNode() { Id = pcur }; break;
                    case 0b_0_00: o.Alias = new TreeNode.Neuron() { Position2 = pcur }; break;
                    case 0b_0_11: o.Rule = new TreeNode.RawAttribute() { Position4 = pcur }; break;
                    default: o.Label = new TreeNode.ListNode() { Position3 = pcur }; break;
                }
                Stream.Position = to2;
            }
            return o;
        }
        /// <summary>
        /// Collects the offsets of all children of class 10 or 11, in stream order, with duplicates
        /// kept.
        /// </summary>
        public List<long> GetLstPosRC(long pos)
        {
            List<long> o = new List<long>();
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                // The position jumps straight to the child's end before the test, so no child
                // content is read.
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); Stream.Position = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_10 || (b2 & 0b_0_11) == 0b_0_11) { o.Add(pcur); }
            }
            return o;
        }
        /// <summary>
        /// Same as GetLstPosRC, but it collects class 00 and 11 offsets.
        /// </summary>
        public List<long> GetLstPosRA(long pos)
        {
            List<long> o = new List<long>();
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); Stream.Position = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_00 || (b2 & 0b_0_11) == 0b_0_11) { o.Add(pcur); }
            }
            return o;
        }
        /// <summary>
        /// These single-class offset scans (L, A, C, R) each keep only the offset of the last
        /// matching child and leave the other fields unset.
        /// </summary>
        public TreeNode GetLstPosL(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_01) { o.Label = new TreeNode.ListNode() { Position3 = pcur }; } Stream.Position = to2;
            }
            return o;
        }
        public TreeNode GetLstPosA(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_00) { o.Alias = new TreeNode.Neuron() { Position2 = pcur }; }
                Stream.Position = to2;
            }
            return o;
        }
        public TreeNode GetLstPosC(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_10) { o.Child = new TreeNode() { Id = pcur }; }
                Stream.Position = to2;
            }
            return o;
        }
        public TreeNode GetLstPosR(long pos)
        {
            TreeNode o = new TreeNode() { Id = pos };
            Stream.Position = pos; byte b = Stream.ReadByte(); long to = ReadLen(b) + pos;
            SkipAttr(b);
            while (Stream.Position < to)
            {
                long pcur = Stream.Position; byte b2 = Stream.ReadByte(); long to2 = ReadLen(b2) + pcur;
                if ((b2 & 0b_0_11) == 0b_0_11) { o.Rule = new TreeNode.RawAttribute() { Position4 = pcur }; }
                Stream.Position = to2;
            }
            return o;
        }
    }
}
