/*
 * Provides static helpers that walk a block store through an AttributeReader, and instance
 * wrappers that reach the same store through Blocks. The static helpers find a theme by its text,
 * collect (id, owning position) pairs from a subtree, and find, clear, delete or rename an
 * associate by tracing a path of positions from a start node. The instance wrappers put each
 * Blocks call between SetBusy and ResetBusy and rewrap any failure with a message tagged by method
 * name. The remaining static utilities convert between lists of long ids and ListNode payloads
 * stored as byte, ushort, uint or ulong lists, compare and deduplicate id groups, decode byte data
 * to text, and build a tree by splitting node text.
 */
using System;
using System.Text;
using System.Collections.Generic;

public partial class TORRORIO
{
    // ------------------------ AssociateIndex.cs --
    public sealed partial class AssociateIndex : IDisposable//---------------------------------------------------
    {
        //---------------------------------------- Fonctions internes -- Internal Functions
        public static long _PositionTheme(string theme, AttributeReader ckbAssociate)
        {
            // Scans the child list at position 0 and reads each child's text by its Id. The first
            // exact string match wins, so with duplicate theme names the earliest child is
            // returned; -1 means no child matched.
            foreach (TreeNode C in ckbAssociate.GetLstPosC(0L).LstC)
            {
                if (ckbAssociate.Read_text(C.Id) == theme) { return C.Id; }
            }
            return -1L;
        }
        private static void _CreateLstL(long pos, List<TreeNode.ListNode> LstL, AttributeReader ckb)
        {
            // Recursive depth-first walk; LstL is the caller's accumulator and is never cleared,
            // so repeated calls append. Each id found becomes a new ListNode whose Payload is a
            // boxed long and whose Position3 is the position that listed it. Utl_SortLstL and
            // Utl_SearchInLstL expect exactly that shape.
            TreeNode Cpos = ckb.GetLstPos(pos);
            foreach (TreeNode.ListNode L in Cpos.LstL)
            {
                // Each list entry only points to the stored ListNode; the ids are read from the
                // record at Position3 and widened to long.
                foreach (long id in Utl_LtoLstId((TreeNode.ListNode)ckb.Read(L.Position3)))
                {
                    LstL.Add(new TreeNode.ListNode() { Payload = id, Position3 = pos });
                }
            }
            // Neuron children are followed through Position2 and RawAttribute children through
            // Position4, so ids from the whole subtree below pos are gathered.
            foreach (TreeNode.Neuron A in Cpos.LstA)
            {
                _CreateLstL(A.Position2, LstL, ckb);
            }
            foreach (TreeNode.RawAttribute R in Cpos.LstR)
            {
                _CreateLstL(R.Position4, LstL, ckb);
            }
        }
        private static void _ClearAssociate(long p, byte[] associate, AttributeReader ckb)
        {
            // The parameter is reused to hold the found associate position. When nothing is found
            // the call does nothing.
            p = _SearchAssociate(p, associate, ckb);
            if (p != -1L) { ckb.ClearLstL(p); }
        }
        private static void _DeleteAssociate(long pStart, byte[] associate, AttributeReader ckb)
        {
            // The -1 test is how this file treats "associate not found"; in that case nothing is
            // deleted.
            long pAssociate = _SearchAssociate(pStart, associate, ckb);
            if (pAssociate != -1L)
            {
                TreeNode Cpath = new TreeNode();
                // The path is stored as child nodes whose text holds positions, which is why the
                // entries are read back with Convert.ToInt64.
                _GetPath(pStart, pAssociate, Cpath, ckb);
                Cpath.LstC.Reverse();
                // After the reversal, entry 0 is the associate and entry 1 is the position
                // recorded just before it. Example: start 10, child 40, associate 75 under 40
                // gives recorded positions 10, 40, 40, 75; reversed, this calls Delete(40, 75).
                ckb.Delete(Convert.ToInt64(Cpath.LstC[1].text), Convert.ToInt64(Cpath.LstC[0].text));
            }
        }
        private static void _RenameAssociate(long pRoot, byte[] associate_old, byte[] associate_new, AttributeReader ckb)
        {
            // Unlike delete and clear, renaming a missing associate throws rather than doing
            // nothing.
            long pAssociate = _SearchAssociate(pRoot, associate_old, ckb);
            if (pAssociate == -1L)
                throw new Exception("Error RCC._RenameAssociate associate_old not found");
            TreeNode Clst = ckb.GetLst(pAssociate);
            long pNew;
            // The list entries returned by GetLst are filled with the full stored content (Value,
            // Attributes, References, Leaves). The old associate is deleted below and these
            // in-memory copies are what gets re-added under the new one, so this copying must come
            // first.
            foreach (TreeNode.Neuron A in Clst.LstA)
            {
                TreeNode.Neuron rA = (TreeNode.Neuron)ckb.Read(A.Position2);
                A.Value = rA.Value;
                A.Attributes = rA.Attributes;
                A.References = rA.References;
                A.Leaves = rA.Leaves;
            }
            foreach (TreeNode.RawAttribute R in Clst.LstR)
            {
                TreeNode.RawAttribute rR = (TreeNode.RawAttribute)ckb.Read(R.Position4);
                R.Value = rR.Value;
                R.Attributes = rR.Attributes;
                R.References = rR.References;
                R.Leaves = rR.Leaves;
            }
            // Delete, then add: the new associate is created under the same root, and pNew is the
            // position that receives every copied entry.
            _DeleteAssociate(pRoot, associate_old, ckb);
            pNew = _AddAssociate(pRoot, associate_new, ckb);
            foreach (TreeNode.Neuron A in Clst.LstA)
            {
                // Entries are re-added in groups: Neurons, then RawAttributes, then ListNodes,
                // then the child nodes.
                ckb.Add(A, pNew);
            }
            foreach (TreeNode.RawAttribute R in Clst.LstR)
            {
                ckb.Add(R, pNew);
            }
            foreach (TreeNode.ListNode L in Clst.LstL)
            {
                ckb.Add(L, pNew);
            }
            // The end mark goes along too.
            foreach (TreeNode C in Clst.LstC)
            {
                ckb.Add(C, pNew);
            }
        }
        private static void _GetPath(long pStart, long pEnd, TreeNode Cpath, AttributeReader ckb)
        {
            // Records the current position first. A recursive call records its own start again, so
            // every intermediate position appears twice in Cpath.
            Cpath.AddAsLong(pStart);
            TreeNode Cpos = ckb.GetLstPos(pStart);
            long pNext = 0L;
            foreach (TreeNode.Neuron A in Cpos.LstA)
            {
                if (A.Position2 == pEnd)
                {
                    Cpath.AddAsLong(A.Position2);
                    return;
                }
                // Among the children, remembers the largest position that is still below pEnd as
                // the next step. Example: children at 40 and 90 with pEnd 75 gives pNext 40.
                if (A.Position2 > pNext && A.Position2 < pEnd) { pNext = A.Position2; }
            }
            foreach (TreeNode.RawAttribute R in Cpos.LstR)
            {
                if (R.Position4 == pEnd)
                {
                    Cpath.AddAsLong(R.Position4);
                    return;
                }
                if (R.Position4 > pNext && R.Position4 < pEnd) { pNext = R.Position4; }
            }
            // No child was pEnd itself, so the walk steps to pNext and repeats from there. pNext
            // starts at 0, so when no child position lies below pEnd the walk continues from
            // position 0.
            Cpath.AddAsLong(pNext);
            _GetPath(pNext, pEnd, Cpath, ckb);
        }

        //---------------------------------------- Fonctions de Base -- Basic Functions
        //---------------------------------------- ExportBytes()
        public byte[] ExportBytes()
        {
            // Every wrapper in this section follows one pattern. SetBusy runs inside the try,
            // ResetBusy runs in finally even when the call throws, and the rethrown Exception
            // keeps only the original message text behind a method tag; the original exception
            // type and stack trace are not attached.
            try
            {
                SetBusy();
                // Returns Blocks' serialized form as a byte array, read while the busy state is
                // set.
                return Blocks.ToByteArray();
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_toCKB " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- CKB_Read()
        public object CKB_Read(long pos)
        {
            try
            {
                SetBusy();
                // Returns the stored record as object; the typed variants below cast that same
                // result.
                return Blocks.Read(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode CKB_ReadC(long pos)
        {
            try
            {
                SetBusy();
                // A record of another kind makes the cast throw InvalidCastException. The catch
                // wraps it, so callers see a plain Exception tagged CKB_ReadC.
                return (TreeNode)Blocks.Read(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadC " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode.Neuron CKB_ReadA(long pos)
        {
            try
            {
                SetBusy();
                // Same cast pattern as CKB_ReadC, for a Neuron record.
                return (TreeNode.Neuron)Blocks.Read(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadA(pos) " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode.RawAttribute CKB_ReadR(long pos)
        {
            try
            {
                SetBusy();
                // Same cast pattern, for a RawAttribute record.
                return (TreeNode.RawAttribute)Blocks.Read(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadR(pos) " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode.ListNode CKB_ReadL(long pos)
        {
            try
            {
                SetBusy();
                // Same cast pattern, for a ListNode record.
                return (TreeNode.ListNode)Blocks.Read(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadL " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- CKB_ReadAttr()
        public TreeNode CKB_ReadAttrC(long pos)
        {
            try
            {
                SetBusy();
                // Uses Blocks.ReadAttr rather than Blocks.Read, and casts the result the same way
                // as the Read variants.
                return (TreeNode)Blocks.ReadAttr(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadAttrC " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode.Neuron CKB_ReadAttrA(long pos)
        {
            try
            {
                SetBusy();
                return (TreeNode.Neuron)Blocks.ReadAttr(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadAttrA " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode.RawAttribute CKB_ReadAttrR(long pos)
        {
            try
            {
                SetBusy();
                return (TreeNode.RawAttribute)Blocks.ReadAttr(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadAttrR " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode.ListNode CKB_ReadAttrL(long pos)
        {
            try
            {
                SetBusy();
                return (TreeNode.ListNode)Blocks.ReadAttr(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadAttrL " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode CKB_ReadAttrWithout_b(long pos)
        {
            try
            {
                SetBusy();
                // Calls Blocks.ReadAttrWithout_b and casts the result to TreeNode, throwing on any
                // other kind.
                return (TreeNode)Blocks.ReadAttrWithout_b(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_ReadAttrWithout_b " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- CKB_Read_text()
        public string CKB_Read_text(long pos)
        {
            try
            {
                SetBusy();
                // Each string reader in this group returns one field of the record at pos, as
                // given by the matching Blocks method.
                return Blocks.Read_text(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_text " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public string CKB_Read_t(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_t(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_t " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public string CKB_Read_n(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_n(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_n " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public string CKB_Read_k(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_k(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_k " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public string CKB_Read_l(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_l(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_l " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public byte[] CKB_Read_b(long pos)
        {
            try
            {
                SetBusy();
                // Returns the raw bytes that Blocks.Read_b yields for the record at pos.
                return Blocks.Read_b(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_b " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Read_lenb(long pos)
        {
            try
            {
                SetBusy();
                // The length and position readers below each return a single long that Blocks
                // reads from the record at pos.
                return Blocks.Read_lenb(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_lenb " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Read_posb(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_posb(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_posb " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Read_lenr(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_lenr(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_lenr " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Read_posr(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_posr(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_posr " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Read_lena(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_lena(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_lena " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Read_posa(long pos)
        {
            try
            {
                SetBusy();
                return Blocks.Read_posa(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Read_posa " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- CKB_Set()
        public void CKB_Set(byte[] ba, long pos)
        {
            try
            {
                SetBusy();
                // Two overloads: this one passes a byte array to Blocks.Set at pos, the next
                // passes a length.
                Blocks.Set(ba, pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Set " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public void CKB_Set(long len, long pos)
        {
            try
            {
                SetBusy();
                // Passes a length instead of bytes to Blocks.Set at pos.
                Blocks.Set(len, pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Set " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- CKB_Get()
        public byte[] CKB_Get(long pos)
        {
            try
            {
                SetBusy();
                // Single-argument form: Blocks.Get decides how much to return from pos.
                return Blocks.Get(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Get " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public byte[] CKB_Get(long pos, long len)
        {
            try
            {
                SetBusy();
                // Two-argument form: asks Blocks for len bytes starting at pos.
                return Blocks.Get(pos, len);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Get " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- CKB_GetLst()
        public TreeNode CKB_GetLst(long pos)
        {
            try
            {
                SetBusy();
                // Returns the TreeNode built by Blocks.GetLst; _RenameAssociate uses the same kind
                // of list through its reader.
                return Blocks.GetLst(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_GetLst " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public void CKB_GetAttrWithLst(long pos, TreeNode Cret)
        {
            try
            {
                SetBusy();
                // Fills the caller's Cret in place instead of returning a new node, so the caller
                // owns and creates the target.
                Blocks.GetAttrWithLst(pos, Cret);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_GetAttrWithLst " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public TreeNode CKB_GetLstPos(long pos)
        {
            try
            {
                SetBusy();
                // Same call that the static helpers make through their reader to list the children
                // at a position.
                return Blocks.GetLstPos(pos);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_GetLstPos " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- CKB_Add()
        //---------------------------------------- Add TreeNode
        public long CKB_Add(TreeNode C, long pParent)
        {
            try
            {
                SetBusy();
                // Each Add overload returns the long produced by Blocks.Add for the new entry
                // under pParent. _RenameAssociate uses such a returned position as the new parent.
                return Blocks.Add(C, pParent);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Add " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Add(TreeNode.Neuron A, long pParent)
        {
            try
            {
                SetBusy();
                return Blocks.Add(A, pParent);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Add " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Add(TreeNode.RawAttribute R, long pParent)
        {
            try
            {
                SetBusy();
                return Blocks.Add(R, pParent);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Add " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public long CKB_Add(TreeNode.ListNode L, long pParent)
        {
            try
            {
                SetBusy();
                return Blocks.Add(L, pParent);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Add " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- Add Byte
        public long CKB_Add(byte[] ba, long pParent)
        {
            try
            {
                SetBusy();
                // Byte-array form of Add, placed under pParent like the node forms.
                return Blocks.Add(ba, pParent);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.CKB_Add " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        //---------------------------------------- Fonctions Stream -- Stream Functions
        public long As_write(byte[] ba, long pos)
        {
            try
            {
                SetBusy();
                // Seek and write run inside one busy bracket, so the caller does not position the
                // stream first. The stream is left wherever the write ends.
                Blocks.Stream.Position = pos;
                return Blocks.Stream.Write(ba);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.As_write " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public byte[] As_read(long pos, long len)
        {
            try
            {
                SetBusy();
                // Seek and read run together, as in As_write; len is handed to the stream's Read
                // unchanged.
                Blocks.Stream.Position = pos;
                return Blocks.Stream.Read(len);
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.As_read " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public byte[] As_toArray()
        {
            try
            {
                SetBusy();
                // Returns the stream's whole content through its ToArray.
                return Blocks.Stream.ToArray();
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.As_toArray " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public void As_position(long p)
        {
            try
            {
                SetBusy();
                // Only moves the stream position; a later As_write or As_read sets its own
                // position anyway.
                Blocks.Stream.Position = p;
            }
            catch (Exception e)
            {
                throw new Exception("Error RCC.As_position " + e.Message);
            }
            finally
            {
                ResetBusy();
            }
        }
        public string As_name()
        {
            // No busy bracket and no try here, so any exception reaches the caller unwrapped.
            return Blocks.Stream.name;
        }
        public long As_length()
        {
            // Same as As_name: read directly, without SetBusy or the error rewrap.
            return Blocks.Stream.Length;
        }
        //---------------------------------------- Fonctions en plus de l'api -- Addition to the api
        //---------------------------------------- Utilitaires Lst - Tools Lst
        public static List<TreeNode.ListNode> Utl_SortLstL(List<TreeNode.ListNode> LstL)
        {
            // Lists of 0 or 1 entries are returned without reading any Payload.
            if (LstL.Count < 2) { return LstL; }
            // Sorts in place and returns the same list, ascending by Payload. Every Payload must
            // be a boxed long, as _CreateLstL builds them; a typed id list as Payload fails the
            // unboxing with InvalidCastException.
            LstL.Sort(delegate (TreeNode.ListNode L1, TreeNode.ListNode L2)
            { return ((long)L1.Payload).CompareTo((long)L2.Payload); });
            return LstL;
        }
        public static long Utl_SearchInLstL(long id, List<TreeNode.ListNode> LstL)
        {
            // Expects LstL sorted ascending by a boxed long Payload, as Utl_SortLstL leaves it. It
            // returns the Position3 of a matching entry.
            if (LstL.Count > 50)
            {
                // For more than 50 entries the list is cut into ten buckets of Count/10 entries,
                // with the last bucket taking the rest. The boundary tests pick one bucket, which
                // is then scanned. Example: Count 57 gives i = 5 and boundaries at 5, 10, …, 45.
                // An id with LstL[5] ≤ id < LstL[10] scans indices 5 to 9, and the last bucket
                // covers 45 to 56.
                int i = LstL.Count / 10;
                if ((long)LstL[i].Payload > id)
                {
                    for (int j = 0; j < i; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
                else if ((long)LstL[i * 2].Payload > id)
                {
                    for (int j = i; j < i * 2; ++j)
                    {
                        if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                        else if (id < (long)LstL[j].Payload) { break; }
                    }
                }
                else if ((long)LstL[i * 3].Payload > id)
                {
                    for (int j = i * 2; j < i * 3; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
                else if ((long)LstL[i * 4].Payload > id)
                {
                    for (int j = i * 3; j < i * 4; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
                else if ((long)LstL[i * 5].Payload > id)
                    {
                    for (int j = i * 4; j < i * 5; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
                else if ((long)LstL[i * 6].Payload > id)
                    {
                    for (int j = i * 5; j < i * 6; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
                else if ((long)LstL[i * 7].Payload > id)
                    {
                    for (int j = i * 6; j < i * 7; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
                else if ((long)LstL[i * 8].Payload > id)
                    {
                    for (int j = i * 7; j < i * 8; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
                else if ((long)LstL[i * 9].Payload > id)
                    {
                    for (int j = i * 8; j < i * 9; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
                else
                    {
                    for (int j = i * 9; j < LstL.Count; ++j)
                        {
                            if (id == (long)LstL[j].Payload) { return LstL[j].Position3; }
                            else if (id < (long)LstL[j].Payload) { break; }
                        }
                }
            }
            else
            {
                // Small lists use a plain linear scan with the same early stop.
                foreach (TreeNode.ListNode L in LstL)
                {
                    if (id == (long)L.Payload) { return L.Position3; }
                    else if (id < (long)L.Payload) { break; }
                }
            }
            return -1L; //id not found
        }

        public static TreeNode Utl_ConvertAssociate(TreeNode CLstAssociate)
        {
            // Works in place on the nodes returned by LstContent("Associate") and returns the same
            // root.
            foreach (TreeNode C in CLstAssociate.LstContent("Associate"))
            {
                // Existing Data is kept; only nodes without Data get it built from their text by
                // TreeNode.ToBA. The text is then cleared in every case.
                if (C.Data == null) C.Data = TreeNode.ToBA(C.text);
                C.text = null;
            }
            return CLstAssociate;
        }

        //---------------------------------------- Utilitaires Id - Tools Id
        public static TreeNode.ListNode Utl_IdToL(long id)
        {
            // Stores the id in the narrowest unsigned list type that holds it. Examples: 200 gives
            // List<byte>, 300 gives List<ushort>, 70000 gives List<uint>. A negative id also
            // passes the first test, and the cast keeps only its low 8 bits, so -1 becomes 255.
            if (id <= 255) { return new TreeNode.ListNode() { Payload = new List<byte>() { (byte)id } }; }
            if (id <= 65535) { return new TreeNode.ListNode() { Payload = new List<ushort>() { (ushort)id } }; }
            if (id <= 4294967295) { return new TreeNode.ListNode() { Payload = new List<uint>() { (uint)id } }; }
            return new TreeNode.ListNode() { Payload = new List<ulong>() { (ulong)id } };
        }
        public static List<long> Utl_LtoLstId(TreeNode.ListNode L)
        {
            // Widens each element of a typed id list to long. Any other Payload kind, including
            // the boxed long that _CreateLstL stores or null, yields an empty list.
            List<long> LstId = new List<long>();
            if (L.Payload is List<byte>)
            {
                foreach (byte b in L.Payload as List<byte>)
                {
                    LstId.Add(b);
                }
            }
            else if (L.Payload is List<ushort>)
            {
                foreach (ushort us in L.Payload as List<ushort>)
                {
                    LstId.Add(us);
                }
            }
            else if (L.Payload is List<uint>)
            {
                foreach (uint ui in L.Payload as List<uint>)
                {
                    LstId.Add(ui);
                }
            }
            else if (L.Payload is List<ulong>)
            {
                foreach (ulong ul in L.Payload as List<ulong>)
                {
                    // In the default unchecked context, ulong values above long.MaxValue come back
                    // negative.
                    LstId.Add((long)ul);
                }
            }
            return LstId;
        }
        public static List<long> Utl_LstLtoLstId(List<TreeNode.ListNode> LstL)
        {
            // Flattens the ids of all nodes into one list, losing the grouping that
            // Utl_LstLtoLstGroupId keeps.
            List<long> LstId = new List<long>();
            foreach (TreeNode.ListNode L in LstL)
            {
                LstId.AddRange(Utl_LtoLstId(L));
            }
            return LstId;
        }
        public static List<List<long>> Utl_LstLtoLstGroupId(List<TreeNode.ListNode> LstL)
        {
            // Keeps one id list per node, in node order.
            List<List<long>> LstGroupId = new List<List<long>>();
            foreach (TreeNode.ListNode L in LstL)
            {
                LstGroupId.Add(Utl_LtoLstId(L));
            }
            return LstGroupId;
        }
        public static bool Utl_IsId(TreeNode.ListNode L, long id) // True if L contains id.
        {
            // Same test as Utl_ContainsId(L, id).
            foreach (long L_id in Utl_LtoLstId(L))
            {
                if (L_id == id) return true;
            }
            return false;
        }
        public static bool Utl_IsId(List<TreeNode.ListNode> LstL, long id)
        {
            foreach (TreeNode.ListNode L in LstL)
            {
                if (Utl_IsId(L, id)) { return true; }
            }
            return false;
        }
        public static bool Utl_IsId(TreeNode.Neuron A, long id)
        {
            // Checks the id lists held in the Neuron's Leaves, not the Neuron's own fields.
            foreach (TreeNode.ListNode L in A.Leaves)
            {
                if (Utl_IsId(L, id)) { return true; }
            }
            return false;
        }
        public static List<long> Utl_OptimizationLstId(List<long> LstId) // Without doublon.
        {
            // Keeps the first occurrence of each id and preserves order; the nested scan costs
            // O(n²). Example: [3, 1, 3, 2, 1] gives [3, 1, 2].
            List<long> NLstId = new List<long>();
            foreach (long id in LstId)
            {
                bool doublon = false;
                foreach (long Nid in NLstId)
                {
                    if (id == Nid) { doublon = true; break; }
                }
                if (!doublon) NLstId.Add(id);
            }
            return NLstId;
        }
        public static List<List<long>> Utl_OptimizationLstGroupId(List<List<long>> LstGroupId) // Without doublon.
        {
            // Groups count as duplicates only when equal element by element in order, so [1, 2]
            // and [2, 1] are both kept.
            List<List<long>> NLstGroupId = new List<List<long>>();
            foreach (List<long> GroupId in LstGroupId)
            {
                bool doublon = false;
                foreach (List<long> NGroupId in NLstGroupId)
                {
                    if (Utl_CmpGroupId(GroupId, NGroupId)) { doublon = true; break; }
                }
                if (!doublon) NLstGroupId.Add(GroupId);
            }
            return NLstGroupId;
        }
        public static bool Utl_ContainsId(TreeNode.ListNode L, long id) // True if L contains id.
        {
            foreach (long L_id in Utl_LtoLstId(L))
            {
                if (id == L_id) return true;
            }
            return false;
        }
        public static bool Utl_ContainsId(TreeNode.ListNode L, List<long> LstId) // True if L contains LstId.
        {
            // True when every id in LstId occurs somewhere in L, ignoring order and repeats. An
            // empty LstId is always contained.
            List<long> LstId_L = Utl_LtoLstId(L);
            foreach (long id in LstId)
            {
                bool found = false;
                foreach (long L_id in LstId_L)
                {
                    if (id == L_id) { found = true; break; }
                }
                if (!found) return false;
            }
            return true;
        }
        public static bool Utl_IsGroupId(TreeNode.ListNode L, List<long> GroupId)  // True if L and GroupId are identicals.
        {
            // Order-sensitive equality of L's ids with GroupId; this gives the same result as
            // Utl_CmpGroupId(L, GroupId).
            List<long> LstId_L = Utl_LtoLstId(L);
            if (LstId_L.Count == GroupId.Count)
            {
                for (int i = 0; i < LstId_L.Count; ++i)
                {
                    if (LstId_L[i] != GroupId[i]) return false;
                }
                return true;
            }
            return false;
        }
        public static bool Utl_IsGroupId(List<long> GroupId1, List<long> GroupId2) // True if GroupId1 and GroupId2 are identicals.
        {
            // Same check as Utl_CmpGroupId(List, List): equal counts and equal values at every
            // index.
            if (GroupId1.Count == GroupId2.Count)
            {
                for (int i = 0; i < GroupId1.Count; ++i)
                {
                    if (GroupId2[i] != GroupId1[i]) return false;
                }
                return true;
            }
            return false;
        }
        public static bool Utl_IsGroupId(List<TreeNode.ListNode> LstLgid, List<long> GroupId) // True if GroupId is contain in LstLgid. [lgid,lgid...]
        {
            // True when any node in the list holds exactly GroupId, in order.
            foreach (TreeNode.ListNode Lgid in LstLgid)
            {
                if (Utl_IsGroupId(Lgid, GroupId)) return true;
            }
            return false;
        }
        public static bool Utl_IsGroupId(List<TreeNode.ListNode> LstLgid, TreeNode.ListNode Lgid) // True if Lgid is contain in LstLgid. [lgid,lgid...]
        {
            try
            {
                // Compares stored ids, so nodes with different payload widths but equal values
                // still match.
                foreach (TreeNode.ListNode rLgid in LstLgid)
                {
                    if (Utl_CmpGroupId(rLgid, Lgid)) return true;
                }
            }
            catch (Exception e) { throw new Exception("Error Utl_IsGroupId\n" + e.Message); }
            return false;
        }
        public static bool Utl_CmpGroupId(List<long> GroupId1, List<long> GroupId2) // True if GroupId1 and GroupId2 are identicals.
        {
            // A count mismatch settles the result before any element is compared.
            if (GroupId1.Count != GroupId2.Count) return false;
            for (int i = 0; i < GroupId1.Count; ++i)
            {
                if (GroupId1[i] != GroupId2[i]) return false;
            }
            return true;
        }
        public static bool Utl_CmpGroupId(TreeNode.ListNode L1, TreeNode.ListNode L2) // True if L1 and L2 hold the same group id.
        {
            // Both nodes are widened to long first, so a byte list [3] equals a ushort list [3].
            return Utl_CmpGroupId(Utl_LtoLstId(L1), Utl_LtoLstId(L2));
        }
        public static bool Utl_CmpGroupId(TreeNode.ListNode L1, List<long> GroupId2) // True if L1 equal GroupId2.
        {
            // Widens L to long and compares it in order with GroupId.
            return Utl_CmpGroupId(Utl_LtoLstId(L1), GroupId2);
        }

        //---------------------------------------- Utilitaires Ba - Tools Ba
        public static TreeNode Utl_BAtoText(TreeNode C)
        {
            // Decodes Data as UTF-8 into text and then drops Data, recursing through all children;
            // the tree is changed in place.
            if (C.Data != null)
            {
                C.text = Encoding.UTF8.GetString(C.Data);
                C.Data = null;
            }
            foreach (TreeNode c in C.LstC)
            {
                Utl_BAtoText(c);
            }
            return C;
        }
        public static TreeNode Utl_BAtoText(TreeNode C, string mask)
        {
            if (C.Data != null)
            {
                // Removes every occurrence of mask from the decoded text. Unlike the unmasked
                // version, Data is left set. A null or empty mask makes String.Replace throw.
                C.text = Encoding.UTF8.GetString(C.Data).Replace(mask, null);
            }
            foreach (TreeNode c in C.LstC)
            {
                Utl_BAtoText(c, mask);
            }
            return C;
        }

        //---------------------------------------- Utilitaires String - Tools String
        public static TreeNode Utl_Group(string sep, TreeNode Croot)
        {
            // Builds a new root that copies the identifying fields of Croot; its children are
            // rebuilt from scratch below.
            TreeNode C = new TreeNode() { text = Croot.text, Kind = Croot.Kind, Theme = Croot.Theme, Key2 = Croot.Key2, Label2 = Croot.Label2, Id = Croot.Id };
            foreach (TreeNode Ct in Croot.LstC)
            {
                // Children with null text are left out of the result.
                if (Ct.text != null)
                {
                    string[] str = null;
                    // Convert.ToChar needs sep to be a one-character string, otherwise it throws
                    // FormatException. With a null sep, every UTF-16 character of the text becomes
                    // its own segment.
                    if (sep != null) { str = Ct.text.Split(Convert.ToChar(sep)); }
                    else
                    {
                        StringBuilder sb = new StringBuilder(Ct.text);
                        List<string> lst = new List<string>();
                        for (int i = 0; i < sb.Length; i += 1) { lst.Add(Convert.ToString(sb[i])); }
                        str = lst.ToArray();
                    }
                    // Walks down from the new root one segment at a time, reusing a child whose
                    // text equals the segment and creating one otherwise. Shared prefixes
                    // therefore merge: with sep "/", "a/b" and "a/c" give a → {b, c}. With a null
                    // sep an empty text yields no segments, so the child's list is attached to the
                    // new root itself.
                    TreeNode t = C;
                    foreach (string s in str)
                    {
                        TreeNode found = null;
                        foreach (TreeNode t_lst in t.LstC)
                        {
                            if (t_lst.text == s) { found = t_lst; break; }
                        }
                        if (found != null) { t = found; }
                        else
                        {
                            TreeNode grp = new TreeNode() { text = s, Kind = Ct.Kind };
                            t.LstC.Add(grp);
                            t = grp;
                        }
                    }
                    // The last node takes the original child's list object, which is shared rather
                    // than copied. A second child ending at the same node replaces it.
                    t.LstC = Ct.LstC;
                }
            }
            return C;
        }

        //---------------------------------------- Utilitaires Inter TreeNode.ListNode et TreeNode.ListNode.Payload - Tools Inter TreeNode.ListNode and TreeNode.ListNode.Payload
        public static TreeNode.ListNode Utl_GroupIdToL(List<long> GroupId)
        {
            // An empty GroupId returns a ListNode whose Payload was never set.
            TreeNode.ListNode L = new TreeNode.ListNode();
            if (GroupId.Count > 0)
            {
                // Uses the largest value to choose one width for the whole group. Example: [3,
                // 300] gives List<ushort> { 3, 300 }. The search starts at 0, so an all-negative
                // group takes the byte branch and each value is truncated by the cast.
                long id = 0;
                foreach (long iv in GroupId)
                {
                    if (iv > id) { id = iv; }
                }
                if (id <= 255)
                {
                    List<byte> Lid = new List<byte>();
                    foreach (long iv in GroupId)
                    {
                        Lid.Add((byte)iv);
                    }
                    if (Lid.Count > 0) { L = new TreeNode.ListNode() { Payload = new List<byte>(Lid.ToArray()) }; }
                }
                else if (id <= 65535)
                {
                    List<ushort> Lid = new List<ushort>();
                    foreach (long iv in GroupId)
                    {
                        Lid.Add((ushort)iv);
                    }
                    if (Lid.Count > 0) { L = new TreeNode.ListNode() { Payload = new List<ushort>(Lid.ToArray()) }; }
                }
                else if (id <= 4294967295)
                {
                    List<uint> Lid = new List<uint>();
                    foreach (long iv in GroupId)
                    {
                        Lid.Add((uint)iv);
                    }
                    if (Lid.Count > 0) { L = new TreeNode.ListNode() { Payload = new List<uint>(Lid.ToArray()) }; }
                }
                else
                {
                    List<ulong> Lid = new List<ulong>();
                    foreach (long iv in GroupId)
                    {
                        Lid.Add((ulong)iv);
                    }
                    if (Lid.Count > 0) { L = new TreeNode.ListNode() { Payload = new List<ulong>(Lid.ToArray()) }; }
                }
            }
            return L;
        }
        public static List<TreeNode.ListNode> Utl_LstGroupIdToLstL(List<List<long>> LstGroupId)
        {
            // Converts each group separately, so different groups in the result can use different
            // widths.
            List<TreeNode.ListNode> LstL = new List<TreeNode.ListNode>();
            foreach (List<long> GroupId in LstGroupId)
            {
                LstL.Add(Utl_GroupIdToL(GroupId));
            }
            return LstL;
        }
    }
}
