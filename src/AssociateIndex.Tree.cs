/*
 * Keeps a byte-keyed prefix tree inside an AttributeReader container. Each theme is a C record
 * under root position 0, and its keys ("associates") hang below it as edges: Neuron records hold
 * one byte and RawAttribute records hold a run of bytes, with the child position in Position2 or
 * Position4. _AddAssociate walks and splits these edges to insert a key, and _AddId, _AddGroupId
 * or an End mark then record what ends there in L lists or C records. The _Search methods walk the
 * same edges read-only and return -1 for no match, which each caller checks before reading lists.
 * The _All and _Lst methods walk whole subtrees depth-first, rebuilding each key from the edge
 * bytes and handing results to a caller-supplied TreeNode through its Child property, while the
 * last region finds tagged records under the root and replaces their payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public partial class TORRORIO
{   
    public sealed partial class AssociateIndex : IDisposable // https://learn.microsoft.com/fr-fr/dotnet/api/system.idisposable?view=net-9.0
    {   
        /// <summary>
        /// Pour les attributs de type Associate
        /// p : de recherche dans AssociateIndex
        /// associate : association à la recherche
        /// LstByteRem : liste pour enregistrer les octets qui doivent être déplacés vers le bas
        /// ckb : conteneur de recherche
        /// returns long : position de l'association ou -1 si rien
        /// </summary>
        private static long _SearchAssociate(long p, byte[] associate, List<byte> LstByteRem, TORRORIO.AttributeReader ckb)
        {   // Cheche seulement en descendant sans regarder en montant
            // si associate == null return p;
            if (associate == null || associate.Length == 0)
            {
                // An empty or null key stops the descent here, so the current position is the
                // match; an empty key therefore matches the starting node itself.
                return p;
            }            
            TreeNode.RawAttribute attrR;
            // Recheche dans les attributs byte des TreeNode.Neuron
            foreach (TreeNode.Neuron aa in ckb.GetLstA(p).LstA)
            {
                // Only the first Neuron whose byte equals the key's first byte is followed, and
                // its result, including -1, is returned without trying the RawAttribute edges
                // below.
                if ((byte)aa.Value == associate[0])
                {
                    if (associate.Length == 1) // la recherche est esactement attrA
                    {
                        return aa.Position2;
                    }
                    // Recherche du suivant
                    byte[] ba = new byte[associate.Length - 1];
                    // The rest of the key, one byte shorter, is searched from the edge's child
                    // position; for example, key "abc" matched on 'a' continues with "bc".
                    for (int i = 0; i < ba.Length; i++)
                    {
                        ba[i] = associate[i + 1];
                    }
                    return _SearchAssociate(aa.Position2, ba, LstByteRem, ckb);
                }
            }
            // Recheche dans les attributs byte[] des TreeNode.RawAttribute
            // la position des TreeNode.RawAttribute doit être remontée d'une position (l'attribut est le plus court possible)
            foreach (TreeNode.RawAttribute ar in ckb.GetLstRshort(p).LstR)
            {   // ne prends que les attributs r (GetLstR) les plus courts possibles
                // The short listing is used only to compare first bytes; the full edge bytes are
                // then read from the record at Position4 and compared.
                if ((ar.Value as byte[])[0] == associate[0])
                {
                    attrR = (TreeNode.RawAttribute)ckb.ReadAttr(ar.Position4);
                    byte[] attr = attrR.Value as byte[];
                    // La recherche commence par l'attribut R
                    if (attr.Length <= associate.Length)
                    {
                        // The whole edge must be a prefix of the remaining key, and one differing
                        // byte moves on to the next edge.
                        for (int n = 0; n < attr.Length; n++)
                        {
                            if (associate[n] != attr[n]) goto next;
                        }
                        if (attr.Length == associate.Length)
                        {
                            return attrR.Position4; // La recherche arrive exactement sur le byte de l'attribut
                        }
                        else // La recherche arrive après le byte de l'attribut
                        {
                            // When the key is longer than the edge, for example key "abcde" over
                            // edge "abc", the search resumes at the edge's end with "de".
                            byte[] ba = new byte[associate.Length - attr.Length];
                            for (int i = 0; i < ba.Length; i++)
                            {
                                ba[i] = associate[i + attr.Length];
                            }
                            return _SearchAssociate(attrR.Position4, ba, LstByteRem, ckb);
                        }                    
                    }
                    else // La recherche arrive avant le byte de l'attribut
                    {   // On enregistre les octets qui doivent être déplacés vers le bas avant
                        // The key ends inside the edge, as with key "ab" over edge "abcd", so the
                        // key must be a prefix of the edge.
                        for (int i = 0; i < associate.Length; i++)
                        {
                            if (associate[i] != attr[i]) goto next;
                        }
                        // The edge bytes past the key ("cd" in that example) are appended to
                        // LstByteRem, which is not cleared first, and the position returned is the
                        // end of the whole edge, not the point inside it where the key stopped.
                        LstByteRem.AddRange(attr);
                        LstByteRem.RemoveRange(0, associate.Length);
                        return attrR.Position4; // La recherche arrive exactement sur le byte de l'attribut
                    }
                }
                next: continue;
            }
            // -1 means no edge continues the key at this position.
            return -1;
        }

        /// <summary>
        /// Walks the children of p depth-first, Neuron children before RawAttribute ones, each
        /// branch extending its own copy of the key bytes. A branch stops at the first node that
        /// has L lists and records that node with its lists, so keys lying below a node with lists
        /// are not reported.
        /// </summary>
        private static void _NextLstAssociate(long p, List<byte> LstByteAssociate, TreeNode CLstAssociate, AttributeReader ckb)
        {
            foreach (TreeNode.Neuron attrA in ckb.GetLstA(p).LstA)
            {
                List<byte> LstByte = new List<byte>(LstByteAssociate);
                LstByte.Add((byte)attrA.Value);
                TreeNode clst = ckb.GetLstL(attrA.Position2);
                if (clst.LstL.Count > 0)
                {
                    CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByte.ToArray(), LstL = clst.LstL };
                }
                else
                {
                    // Only nodes without lists are passed through, and the bytes collected so far
                    // go down with them.
                    _NextLstAssociate(attrA.Position2, LstByte, CLstAssociate, ckb);
                }
            }
            foreach (TreeNode.RawAttribute attrR in ckb.GetLstR(p).LstR)
            {
                List<byte> LstByte = new List<byte>(LstByteAssociate);
                LstByte.AddRange(attrR.Value as byte[]);
                TreeNode clst = ckb.GetLstL(attrR.Position4);
                if (clst.LstL.Count > 0)
                {
                    CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByte.ToArray(), LstL = clst.LstL };
                }
                else
                {
                    _NextLstAssociate(attrR.Position4, LstByte, CLstAssociate, ckb);
                }
            }
        }

        /// <summary>
        /// Combines the group-id lists of several search keys at p. A key whose Theme is "mask"
        /// takes every list in the subtree under its prefix, and any other key takes only the lists
        /// at its exact node. A single group found is returned as it is. With more groups, a group
        /// is kept only when Utl_IsGroupId matches it against no group kept before, so the first of
        /// two matching groups stays; nothing found gives an empty list.
        /// </summary>
        private static List<List<long>> _SearchLstGroupId(long p, List<TreeNode> LstCAssociate, AttributeReader ckbAssociate)
        {
            List<List<long>> LstGroupId = new List<List<long>>();
            List<List<long>> LstGroupIdResult = new List<List<long>>();
            foreach (TreeNode cAssociate in LstCAssociate)
            {
                if (cAssociate.Theme == "mask")
                {
                    LstGroupId.AddRange(_SearchLstGroupIdByMaskAssociate(p, cAssociate.Data, ckbAssociate));
                }
                else
                {
                    LstGroupId.AddRange(_SearchLstGroupId(p, cAssociate.Data, ckbAssociate));
                }
            }
            if (LstGroupId.Count > 0)
            {
                // With exactly one group there is nothing to compare, so the duplicate pass is
                // skipped.
                if (LstGroupId.Count == 1)
                {
                    return LstGroupId;
                }
                foreach (List<long> GroupId in LstGroupId)
                {
                    foreach (List<long> GroupIdResult in LstGroupIdResult)
                    {
                        if (Utl_IsGroupId(GroupIdResult, GroupId)) goto next;
                    }
                    LstGroupIdResult.Add(GroupId);
                    next: continue;
                }
            }
            return LstGroupIdResult;
        }
        
        /// <summary>
        /// Looks up an exact key: no node (-1) gives an empty list, otherwise the node's L lists
        /// are converted by Utl_LstLtoLstGroupId.
        /// </summary>
        private static List<List<long>> _SearchLstGroupId(long p, byte[] associate, AttributeReader ckbAssociate)
        {
            List<List<long>> LstGroupId = new List<List<long>>();
            p = _SearchAssociate(p, associate,ckbAssociate);
            if (p != -1)
            {
                LstGroupId = Utl_LstLtoLstGroupId(ckbAssociate.GetLstL(p).LstL);
            }
            return LstGroupId;
        }

        /// <summary>
        /// Looks up a prefix: the mask search may stop at the end of an edge that runs past the
        /// given bytes, and _GetAllLgid then gathers lists from that node downward.
        /// </summary>
        private static List<List<long>> _SearchLstGroupIdByMaskAssociate(long p, byte[] associate, AttributeReader ckbAssociate)
        {
            List<List<long>> LstGroupId = new List<List<long>>();
            p = _SearchMaskAssociate(p, associate, ckbAssociate);
            if (p != -1)
            {
                List<TreeNode.ListNode> LstLgid = new List<TreeNode.ListNode>();
                _GetAllLgid(p, LstLgid, ckbAssociate);
                LstGroupId = Utl_LstLtoLstGroupId(LstLgid);
            }
            return LstGroupId;
        }

        /// <summary>
        /// Gathers the L lists at pos, then recurses into each entry that GetLstPosR lists for that
        /// position; lists are appended in visit order, a parent's before its descendants'.
        /// </summary>
        private static void _GetAllLgid(long pos, List<TreeNode.ListNode> LstLgid, AttributeReader ckbAssociate)
        {
            LstLgid.AddRange(ckbAssociate.GetLstL(pos).LstL);
            foreach (TreeNode.RawAttribute attrR in ckbAssociate.GetLstPosR(pos).LstR)
            {
                _GetAllLgid(attrR.Position4, LstLgid, ckbAssociate);
            }
        }

        /// <summary>
        /// Looks up the theme by exact text among the root's C records and creates it when missing,
        /// so the first id stored under a new theme also creates the theme. The key path is then
        /// inserted or reused, and the id is added to its lists, where a duplicate id is ignored.
        /// </summary>
        public static void _AssociateId(string theme, byte[] associate, long id, AttributeReader ckbAssociate)
        {
            long p = -1;
            foreach (TreeNode cTheme in ckbAssociate.GetLst(0).LstC)
            {
                if (cTheme.text == theme)
                {
                    // The theme's Id is the tree position its keys start from.
                    p = cTheme.Id;
                    goto found;
                }
            }
            // is new theme
            p = ckbAssociate.Add(new TreeNode { text = theme, Kind = "Theme" }, 0);
            found:
            _AddId(_AddAssociate(p, associate, ckbAssociate), id, ckbAssociate);
        }

        /// <summary>
        /// Reports every node in the subtree of p that has L lists, including p itself, with the
        /// full key built from the starting prefix LstByte. A node with lists is reported and its
        /// children are still visited.
        /// </summary>
        public static void _AllAssociate(long p, List<byte> LstByte, TreeNode CLstAssociate, AttributeReader ckb)
        {
            TreeNode lst = ckb.GetLst(p);
            if (lst.LstL.Count > 0)
            {
                CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByte.ToArray(), LstL = lst.LstL };
            }
            foreach (TreeNode.Neuron aa in lst.LstA)
            {
                // Each child gets its own copy so sibling branches never share appended bytes.
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                LstByteNext.Add((byte)aa.Value);
                _AllAssociate(aa.Position2, LstByteNext, CLstAssociate, ckb);
            }
            foreach (TreeNode.RawAttribute ar in lst.LstR)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                LstByteNext.AddRange(ar.Value as byte[]);
                _AllAssociate(ar.Position4, LstByteNext, CLstAssociate, ckb);
            }
        }

        /// <summary>
        /// Walks the same way as _AllAssociate but filters the results: a node with lists is
        /// reported only when its key is at least as long as contains and TreeNode.SearchBA finds
        /// contains in it. For example, with contains "ab", key "xabz" is reported and key "ba" is
        /// not.
        /// </summary>
        public static void _AllAssociateByContains(long p, byte[] contains, List<byte> LstByte, TreeNode CLstAssociate, AttributeReader ckb)
        {
            TreeNode lst = ckb.GetLst(p);
            if (lst.LstL.Count > 0)
            {
                byte[] baAssociate = LstByte.ToArray();
                // A key shorter than contains cannot hold it, so SearchBA is not called.
                if (baAssociate.Length >= contains.Length)
                {
                    if (TreeNode.SearchBA(baAssociate, contains) >= 0)
                    {
                        CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = baAssociate, LstL = lst.LstL };
                    }
                }
            }
            foreach (TreeNode.Neuron aa in lst.LstA)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                LstByteNext.Add((byte)aa.Value);
                _AllAssociateByContains(aa.Position2, contains, LstByteNext, CLstAssociate, ckb);
            }
            foreach (TreeNode.RawAttribute ar in lst.LstR)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                LstByteNext.AddRange(ar.Value as byte[]);
                _AllAssociateByContains(ar.Position4, contains, LstByteNext, CLstAssociate, ckb);
            }
        }

        /// <summary>
        /// Walks the same way, but the key bytes are turned into a string by TreeNode.ToStr, and
        /// the node is reported when TreeNode.CompareMask accepts that string for mask; the mask is
        /// tested only at nodes with lists.
        /// </summary>
        public static void _AllAssociateByMask(long p, string mask, List<byte> LstByte, TreeNode CLstAssociate, AttributeReader ckb)
        {
            TreeNode lst = ckb.GetLst(p);
            if (lst.LstL.Count > 0)
            {
                byte[] baAssociate = LstByte.ToArray();
                if (TreeNode.CompareMask(TreeNode.ToStr(baAssociate), mask))
                {
                    CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = baAssociate, LstL = lst.LstL };
                }
            }
            foreach (TreeNode.Neuron aa in lst.LstA)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                LstByteNext.Add((byte)aa.Value);
                _AllAssociateByMask(aa.Position2, mask, LstByteNext, CLstAssociate, ckb);
            }
            foreach (TreeNode.RawAttribute ar in lst.LstR)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                LstByteNext.AddRange(ar.Value as byte[]);
                _AllAssociateByMask(ar.Position4, mask, LstByteNext, CLstAssociate, ckb);
            }
        }

        /// <summary>
        /// This records both leaf nodes, which have no children, and inner nodes that carry lists
        /// or the end mark. A leaf is recorded even when its list is empty, but never at the
        /// starting position, where the prefix is empty.
        /// </summary>
        private static void _LstAllAssociate(long p, List<byte> LstByte, TreeNode CLstAssociate, AttributeReader ckb)
        {
            TreeNode lst = ckb.GetLst(p);
            // A leaf is recorded with whatever lists it has, and the LstByte.Count test keeps the
            // empty starting key out.
            if (lst.LstA.Count == 0 && lst.LstR.Count == 0 && LstByte.Count > 0)
            {
                CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByte.ToArray(), LstL = lst.LstL };
            }
            else if (lst.LstL.Count > 0 || lst.LstC.Count > 0)
            {
                CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByte.ToArray(), LstL = lst.LstL };
            }
            // Children are walked whatever was recorded above, so one key can be recorded and also
            // extended by longer ones.
            foreach (TreeNode.Neuron aa in lst.LstA)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                LstByteNext.Add((byte)aa.Value);
                _LstAllAssociate(aa.Position2, LstByteNext, CLstAssociate, ckb);
            }
            foreach (TreeNode.RawAttribute ar in lst.LstR)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                LstByteNext.AddRange(ar.Value as byte[]);
                _LstAllAssociate(ar.Position4, LstByteNext, CLstAssociate, ckb);
            }
        }

        /// <summary>
        /// Recherche les attributs d'association qui sont spécifiés par une association
        /// </summary>
        /// <param name="theme">Le thème de la recherche associative</param>
        /// <param name="associate">Une association</param>
        /// <param name="sep">Le séparateur pour le découpage de l'association</param>
        /// <param name="ckbAssociate">Le conteneur où se fait la recherche</param>
        public static TreeNode _LstAssociate(string theme, byte[] associate, byte[] sep, AttributeReader ckbAssociate)
        {
            // The result node carries the theme as text, and the search key and separator decoded
            // as UTF-8 in Theme and Label2, each null when its argument is null.
            TreeNode CLstAssociate = new TreeNode { text = theme, Kind = "LstAssociate",Theme= (associate==null? null: System.Text.Encoding.UTF8.GetString(associate)),Label2 = (sep==null? null : System.Text.Encoding.UTF8.GetString(sep)) };
            long p = -1;
            // Unlike _AddAssociate and _AssociateId, this method does not create a missing theme;
            // the loop falls through to an exception.
            foreach (TreeNode cTheme in ckbAssociate.GetLst(0).LstC)
            {
                if (cTheme.text == theme)
                {
                    p = cTheme.Id;
                    goto found;
                }
            }
            // is new theme
            throw new Exception("Error _LstAssociate(theme, associate, sep, rcc) theme="+theme);
            found:
            long pAssociate = _SearchAssociate(p, associate, ckbAssociate);
            // A key that is not found, including one that ends inside an edge, gives a result node
            // with no entries.
            if (pAssociate != -1)
            {
                // The walk starts with an empty byte list, so each recorded Data holds only the
                // bytes after the search key; for example, key "ab", stored key "abc/d" and
                // separator "/" give "c/".
                _LstAssociate(pAssociate, new List<byte>(), sep, CLstAssociate,ckbAssociate);
            }
            return CLstAssociate;
        }

        /// <summary>
        /// Lists the continuations below p, cut at the separator. A byte equal to sep[0] ends a
        /// branch, which is recorded with its lists and not descended further. Other nodes are
        /// recorded when they have L lists and are then descended, and leaves are recorded once.
        /// Only the first byte of sep is compared.
        /// </summary>
        private static void _LstAssociate(long p, List<byte> LstByte, byte[] sep, TreeNode CLstAssociate, AttributeReader ckb)
        {
            TreeNode lst = ckb.GetLstPos(p);
            // A leaf that has lists may already have been recorded by the step that descended into
            // it, so _IsAssociate checks the entries so far to avoid a second copy; a leaf without
            // lists is recorded here with an empty list.
            if (lst.LstA.Count == 0 && lst.LstR.Count == 0 && LstByte.Count > 0 && !_IsAssociate(CLstAssociate, LstByte.ToArray()))
            {
                CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByte.ToArray(), LstL = ckb.GetLstL(p).LstL };
            }

            foreach (TreeNode.Neuron aa in ckb.GetLstA(p).LstA)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                byte nb = 0;
                LstByteNext.Add(nb = (byte)aa.Value);
                // A single-byte edge equal to the separator records the key including the
                // separator and stops the branch, so "c/d" under key "ab" gives only "c/".
                if(sep != null && sep.Length > 0 && sep[0] == nb)
                {
                    CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByteNext.ToArray(), LstL = ckb.GetLstL(aa.Position2).LstL };
                }
                else
                {
                    if (ckb.GetLstPosL(aa.Position2).LstL.Count > 0)
                    {
                        CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByteNext.ToArray(), LstL = ckb.GetLstL(aa.Position2).LstL };
                    }
                    _LstAssociate(aa.Position2, LstByteNext, sep, CLstAssociate, ckb);
                }
            }

            // A raw edge tests only its last byte against the separator, so a separator in the
            // middle of an edge, as in "c/d" stored as one edge, does not cut the branch.
            foreach (TreeNode.RawAttribute ar in ckb.GetLstR(p).LstR)
            {
                List<byte> LstByteNext = new List<byte>(LstByte.ToArray());
                byte nbEnd = 0;
                // If the value is not a byte array, nothing is appended and nbEnd stays 0.
                if (ar.Value is byte[] ba)
                {
                    LstByteNext.AddRange(ba);
                    nbEnd = ba[ba.Length - 1];
                }
                if (sep != null && sep.Length > 0 && sep[0] == nbEnd)
                {
                    CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByteNext.ToArray(), LstL = ckb.GetLstL(ar.Position4).LstL };
                }
                else
                {
                    if (ckb.GetLstPosL(ar.Position4).LstL.Count > 0)
                    {
                        CLstAssociate.Child = new TreeNode { Kind = "Associate", Data = LstByteNext.ToArray(), LstL = ckb.GetLstL(ar.Position4).LstL };
                    }
                    _LstAssociate(ar.Position4, LstByteNext, sep, CLstAssociate, ckb);
                }
            }
        }

        /// <summary>
        /// Scans the entries already in CLstAssociate.LstC for one whose Data has the same length
        /// and the same bytes; the cost grows with the number of results recorded.
        /// </summary>
        private static bool _IsAssociate(TreeNode CLstAssociate, byte[] associate)
        {
            foreach (TreeNode C in CLstAssociate.LstC)
            {
                if (C.Data.Length == associate.Length)
                {
                    for (int i = 0; i < associate.Length; i++)
                    {
                        if (C.Data[i] != associate[i])
                        {
                            goto next;
                        }
                    }
                    return true;
                }
                next: continue;
            }
            return false;
        }

        #region Recherche dans AssociateIndex

        // returns list<id> where id belongs to the associate
        private static List<long> _SearchId(long p, byte[] associate, TORRORIO.AttributeReader ckb)
        {   // la prochaine position de l'association
            // A result of -1 leaves the id list empty, and an empty key reads the ids at p itself.
            p = _SearchAssociate(p, associate, ckb);
            List<long> LstId = new List<long>();
            if (p != -1)
            {
                foreach (TreeNode.ListNode l in ckb.GetLstL(p).LstL)
                {
                    // Each L list may hold several ids; the ids of all lists are joined in list
                    // order and repeats are not removed.
                    LstId.AddRange(Utl_LtoLstId(l));
                }
            }
            return LstId;
        }

        // retrun position of associate or -1 
        public static long _SearchAssociate(long p, byte[] associate, TORRORIO.AttributeReader ckb)
        {   // Cheche seulement en descendant sans regarder en montant
            // si associate == null return p;
            if (associate == null || associate.Length == 0)
            {
                // The descent is read-only, and an empty or null key returns p, so the empty key
                // matches the starting node.
                return p;
            }
            TreeNode.RawAttribute attrR;
            // Recheche dans les attributs byte des TreeNode.Neuron
            foreach (TreeNode.Neuron aa in ckb.GetLstA(p).LstA)
            {
                // The first Neuron with a matching byte decides the result, including -1;
                // RawAttribute edges are not tried after it.
                if ((byte)aa.Value == associate[0])
                {
                    if (associate.Length == 1) // la recherche est esactement attrA
                    {
                        return aa.Position2;
                    }
                    // Recherche du suivant
                    byte[] ba = new byte[associate.Length - 1];
                    for (int i = 0; i < ba.Length; i++)
                    {
                        ba[i] = associate[i + 1];
                    }
                    return _SearchAssociate(aa.Position2,ba,ckb);
                }
            }
            // Recheche dans les attributs byte[] des TreeNode.RawAttribute
            // la position des TreeNode.RawAttribute doit être remontée d'une position (l'attribut est le plus court possible)
            foreach (TreeNode.RawAttribute ar in ckb.GetLstRshort(p).LstR)
            {   // ne prends que les attributs r (GetLstR) les plus courts possibles
                // Unlike the overload that takes LstByteRem, this overload skips an edge longer
                // than the remaining key, so a key that ends inside an edge, such as "ab" against
                // a single edge "abcd", returns -1.
                if ((ar.Value as byte[])[0] == associate[0])
                {
                    attrR = (TreeNode.RawAttribute)ckb.ReadAttr(ar.Position4);
                    byte[] attr = attrR.Value as byte[];
                    // La recherche commence par l'attribut R
                    if (attr.Length <= associate.Length)
                    {
                        for (int n = 0; n < attr.Length; n++)
                        {
                            // Any differing byte moves on to the next edge.
                            if (associate[n] != attr[n]) goto next;
                        }
                        if (attr.Length == associate.Length)
                        {
                            return attrR.Position4; // La recherche arrive exactement sur le byte de l'attribut
                        }
                        else // La recherche arrive après le byte de l'attribut
                        {
                            // Key "abcde" over edge "abc" continues from the edge's end with "de".
                            byte[] ba = new byte[associate.Length - attr.Length];
                            for (int i = 0; i < ba.Length; i++)
                            {
                                ba[i] = associate[i + attr.Length];
                            }
                            return _SearchAssociate(attrR.Position4, ba, ckb);
                        }
                    }
                }
                next: continue;
            }
            // -1 also comes back when the key runs past a leaf.
            return -1;
        }

        /// <summary>
        /// Teste si un association est existe 
        /// </summary>
        public static bool _IsAssociate(long p, byte[] associate, TORRORIO.AttributeReader ckb)
        {
            // An empty key counts as present without looking at the tree.
            if (associate == null || associate.Length == 0)
            {
                return true;
            }
            long pAssociate = _SearchAssociate(p, associate, ckb);
            if (pAssociate != -1)
            {
                // An associate ends where it has ids or the end mark, or where nothing goes on.
                TreeNode lst = ckb.GetLst(pAssociate);
                // For example, when "abc" and "abd" are stored with ids but "ab" is not, the "ab"
                // node is a split point with no ids, no End mark and two children, so "ab" is
                // reported missing.
                return lst.LstL.Count > 0 || lst.LstC.Count > 0 || (lst.LstA.Count == 0 && lst.LstR.Count == 0);
            }
            return false;
        }

        /// <summary>
        /// Descends by prefix for the mask group search; bytes are compared exactly, and this
        /// method differs from _SearchAssociate only when the given bytes end inside an edge.
        /// </summary>
        private static long _SearchMaskAssociate(long p, byte[] mask_associate, TORRORIO.AttributeReader ckb)
        {   // Cheche seulement en descendant sans regarder en montant
            // si associate == null return p;
            if (mask_associate == null || mask_associate.Length == 0)
            {
                return p;
            }
            TreeNode.RawAttribute attrR;
            // Recheche dans les attributs byte des TreeNode.Neuron
            foreach (TreeNode.Neuron aa in ckb.GetLstA(p).LstA)
            {
                // As in the other searches, the first matching Neuron decides the result.
                if ((byte)aa.Value == mask_associate[0])
                {
                    if (mask_associate.Length == 1) // la recherche est esactement attrA
                    {
                        return aa.Position2;
                    }
                    // Recherche du suivant
                    byte[] ba = new byte[mask_associate.Length - 1];
                    for (int i = 0; i < ba.Length; i++)
                    {
                        ba[i] = mask_associate[i + 1];
                    }
                    return _SearchMaskAssociate(aa.Position2, ba, ckb);
                }
            }
            // Recheche dans les attributs byte[] des TreeNode.RawAttribute
            // la position des TreeNode.RawAttribute doit être remontée d'une position (l'attribut est le plus court possible)
            foreach (TreeNode.RawAttribute ar in ckb.GetLstRshort(p).LstR)
            {   // ne prends que les attributs r (GetLstR) les plus courts possibles
                if ((ar.Value as byte[])[0] == mask_associate[0])
                {
                    attrR = (TreeNode.RawAttribute)ckb.ReadAttr(ar.Position4);
                    byte[] attr = attrR.Value as byte[];
                    // La recherche commence par l'attribut R
                    if (attr.Length <= mask_associate.Length)
                    {
                        for (int n = 0; n < attr.Length; n++)
                        {
                            if (mask_associate[n] != attr[n]) goto next;
                        }
                        if (attr.Length == mask_associate.Length)
                        {
                            return attrR.Position4; // La recherche arrive exactement sur le byte de l'attribut
                        }
                        else // La recherche arrive après le byte de l'attribut
                        {
                            byte[] ba = new byte[mask_associate.Length - attr.Length];
                            for (int i = 0; i < ba.Length; i++)
                            {
                                ba[i] = mask_associate[i + attr.Length];
                            }
                            return _SearchMaskAssociate(attrR.Position4, ba, ckb);
                        }
                    }
                    else
                    {
                        // Bytes that end inside an edge match when they are a prefix of it, and
                        // the position returned is the end of that edge; for example, "ab" over
                        // edge "abcd" returns the node after "abcd", whose subtree holds the keys
                        // under that edge.
                        for (int n = 0; n < mask_associate.Length; n++)
                        {
                            if (mask_associate[n] != attr[n]) goto next;
                        }
                        return attrR.Position4;
                    }
                }
                next: continue;
            }
            // -1 means no edge starts with these bytes here.
            return -1;
        }

        /// <summary>
        /// Recherche les octets en montant de la position pSearch à la racine
        /// </summary>
        private static byte[] _SearchByPos(long p, long pSearch, List<byte> LstByte, TORRORIO.AttributeReader ckb)
        {   // An id on the searched node itself is empty content.
            if (p == pSearch) return LstByte.ToArray();
            // Recheche dans les attributs byte[] des TreeNode.RawAttribute
            // la position des TreeNode.RawAttribute doit être remontée d'une position (l'attribut est le plus court possible)
            List<long> LstPos = ckb.GetLstPosRA(p);
            // The walk reads the child positions of p and relies on them being in ascending order,
            // with each record's descendants placed after it and before its next sibling; pSearch
            // then lies under the last child whose position is below it. For example, with
            // children at 10, 40 and 90 and pSearch 55, reaching 90 goes back to 40, appends its
            // bytes and continues from 40. LstByte is one shared list along this single path.
            long pOld = -1;
            int i = 0;
            foreach (long pos in LstPos)
            {   // ne prends que les attributs r (GetLstR) les plus courts possibles
                if (pos == pSearch)
                {
                    // When pSearch is a direct child, its bytes end the key.
                    object record = ckb.ReadAttr(pos);
                    if (record is TreeNode.RawAttribute)
                    {
                        LstByte.AddRange((record as TreeNode.RawAttribute).Value as byte[]);
                    }
                    else
                    {   // attr type AA
                        LstByte.Add((byte)(record as TreeNode.Neuron).Value);
                    }
                    return LstByte.ToArray();
                }
                if (pos > pSearch)
                {   // on remonte
                    // The first child is already past pSearch, so pSearch is not in this subtree
                    // and null is returned.
                    if (pOld == -1) return null;
                    object record = ckb.ReadAttr(pOld);
                    if (record is TreeNode.RawAttribute)
                    {
                        LstByte.AddRange((record as TreeNode.RawAttribute).Value as byte[]);
                    }
                    else
                    {   // attr type AA
                        LstByte.Add((byte)(record as TreeNode.Neuron).Value);
                    }
                    return _SearchByPos(pOld, pSearch, LstByte, ckb);
                }
                // The last child is still below pSearch, so the search goes down into it.
                if (LstPos.Count == ++i)
                {   // on descend
                    object record = ckb.ReadAttr(pos);
                    if (record is TreeNode.RawAttribute)
                    {
                        LstByte.AddRange((record as TreeNode.RawAttribute).Value as byte[]);
                    }
                    else
                    {   // attr type AA
                        LstByte.Add((byte)(record as TreeNode.Neuron).Value);
                    }
                    return _SearchByPos(pos, pSearch, LstByte, ckb);
                }
                pOld = pos;
            }
            // An empty child list ends the search with null.
            return null;
        }        

        #endregion Recherche dans AssociateIndex

        #region Ajout dans AssociateIndex

        /// <summary>
        /// This is the same theme lookup or creation as _AssociateId, but only the path is inserted
        /// and no id is attached. Where the associate ends gets a mark, a C record of Kind "End", so
        /// that it is told from a point where a longer associate only splits.
        /// </summary>
        public static void _AddAssociate(string theme, byte[] associate, TORRORIO.AttributeReader ckbAssociate)
        {
            long p = -1;
            foreach (TreeNode cTheme in ckbAssociate.GetLst(0).LstC)
            {
                if (cTheme.text == theme)
                {
                    p = cTheme.Id;
                    goto found;
                }
            }
            // is new theme
            p = ckbAssociate.Add(new TreeNode { text = theme, Kind = "Theme" }, 0);
            found:
            long pAssociate = _AddAssociate(p, associate, ckbAssociate);
            // The theme node itself (empty key) gets no mark, and a node that already has C
            // records is not marked again, so adding the same key twice leaves one End record.
            if (pAssociate != p && ckbAssociate.GetLstC(pAssociate).LstC.Count == 0)
            {
                ckbAssociate.Add(new TreeNode { Kind = "End" }, pAssociate);
            }
        }

        // returns p of associate
        private static long _AddAssociate(long p, byte[] associate, TORRORIO.AttributeReader ckb)
        {
            // An empty key returns p, and callers then treat p as the key's node.
            if (associate == null || associate.Length == 0)
            {
                return p;
            }
            TreeNode.RawAttribute attrR;
            // Recheche dans les attributs byte des TreeNode.Neuron
            foreach (TreeNode.Neuron aa in ckb.GetLstA(p).LstA)
            {
                // A matching Neuron needs no split, since a single byte cannot be partly matched.
                if ((byte)aa.Value == associate[0])
                {
                    if (associate.Length == 1) // la recherche est esactement attrA
                    {
                        return aa.Position2;
                    }
                    // Recherche du suivant
                    byte[] ba = new byte[associate.Length - 1];
                    for (int i = 0; i < ba.Length; i++)
                    {
                        ba[i] = associate[i + 1];
                    }
                    return _AddAssociate(aa.Position2, ba, ckb);
                }
            }
            // Recheche dans les attributs byte[] des TreeNode.RawAttribute
            // la position des TreeNode.RawAttribute doit être remontée d'une position (l'attribut est le plus court possible)
            foreach (TreeNode.RawAttribute ar in ckb.GetLstRshort(p).LstR)
            {   // ne prends que les attributs r (GetLstR) les plus courts possibles
                if ((ar.Value as byte[])[0] == associate[0])
                {
                    attrR = (TreeNode.RawAttribute)ckb.ReadAttr(ar.Position4);
                    byte[] attr = attrR.Value as byte[];
                    // nLength counts the leading bytes the edge and the key share; if it stays 0,
                    // the loop moves on to the next edge.
                    int nLength = 0;
                    // La recherche commence par l'attribut R
                    if (attr.Length <= associate.Length)
                    {
                        foreach (byte b in attr)
                        {
                            if (associate[nLength] != b) goto split;
                            nLength++;
                        }
                        if (attr.Length == associate.Length)
                        {
                            return attrR.Position4; // La recherche arrive exactement sur le byte de l'attribut
                        }
                        else // La recherche arrive après le byte de l'attribut
                        {
                            byte[] ba = new byte[associate.Length - attr.Length];
                            for (int i = 0; i < ba.Length; i++)
                            {
                                ba[i] = associate[i + attr.Length];
                            }
                            return _AddAssociate(attrR.Position4, ba, ckb);
                        }
                    }
                    else // attr.Length > associate.Length
                    {
                        // The key is shorter than the edge, so at most associate.Length bytes are
                        // compared, and a full match leaves nLength equal to the key length.
                        foreach (byte b in associate)
                        {
                            if (associate[nLength] != attr[nLength]) break;
                            nLength++;
                        }
                    }
                    // Take edge "abcd" and key "abxy": nLength is 2, the shared part is "ab", the
                    // old tail is "cd" and the new tail is "xy". Key "ab" alone gives an empty new
                    // tail.
                    split:
                    if (nLength > 0)
                    {
                        byte[] ba = new byte[nLength];
                        for (int i = 0; i < ba.Length; i++)
                        {
                            ba[i] = attr[i];
                        }
                        byte[] baAttrR = new byte[attr.Length - nLength];
                        for (int i = 0; i < baAttrR.Length; i++)
                        {
                            baAttrR[i] = attr[i + nLength];
                        }
                        byte[] baNew = new byte[associate.Length - nLength];
                        for (int i = 0; i < baNew.Length; i++)
                        {
                            baNew[i] = associate[i + nLength];
                        }
                        // The old record is read in full before it is deleted, because its lists
                        // and children move onto the old tail below.
                        TreeNode.RawAttribute crAttrR = (TreeNode.RawAttribute)ckb.Read(attrR.Position4);
                        ckb.Delete(p, attrR.Position4);
                        // One-byte pieces become Neuron records and longer pieces RawAttribute
                        // records, matching the two lists the searches look in.
                        if (ba.Length == 1)
                        {
                            // From here p is the shared-part node, the parent of both tails.
                            p = ckb.Add(new TreeNode.Neuron { Value = ba[0] }, p);
                        }
                        else
                        {
                            p = ckb.Add(new TreeNode.RawAttribute { Value = ba }, p);
                        }
                        if (baAttrR.Length == 1)
                        {
                            // The old tail carries the old node's children, data and end mark, so
                            // anything that was under "abcd" stays reachable through "ab" then "cd".
                            ckb.Add(new TreeNode.Neuron { Value = baAttrR[0], References = crAttrR.References, Attributes = crAttrR.Attributes, Leaves = crAttrR.Leaves, Children = crAttrR.Children }, p);
                        }
                        else
                        {
                            ckb.Add(new TreeNode.RawAttribute { Value = baAttrR, References = crAttrR.References, Attributes = crAttrR.Attributes, Leaves = crAttrR.Leaves, Children = crAttrR.Children }, p);
                        }
                        // With an empty new tail the key ends at the split point, and the shared
                        // node is returned; it has no C records yet, so _AddAssociate(theme, ...)
                        // then gives it an End mark.
                        if (baNew == null || baNew.Length == 0)
                        {
                            return p;
                        }
                        else if (baNew.Length == 1)
                        {
                            // The new leaf's position is returned for the caller's id, group or
                            // mark.
                            return ckb.Add(new TreeNode.Neuron { Value = baNew[0] }, p);
                        }
                        else
                        {
                            return ckb.Add(new TreeNode.RawAttribute { Value = baNew }, p);
                        }
                    }
                }
            }
            // No edge shares the first byte, so the rest of the key becomes one new edge under p;
            // for example, "xyz" gives one RawAttribute and "x" one Neuron.
            if (associate.Length == 1)
            {
                return ckb.Add(new TreeNode.Neuron { Value = associate[0] }, p);
            }
            else
            {
                return ckb.Add(new TreeNode.RawAttribute { Value = associate }, p);
            }
        }

        // id
        private static void _AddId(long p, long id, TORRORIO.AttributeReader ckb)
        {
            // Ids are kept in L lists under p, and the first id creates a single list through
            // Utl_IdToL.
            TreeNode lst = ckb.GetLstL(p);
            if (lst.LstL.Count == 0)
            {
                ckb.Add(Utl_IdToL(id), p);
                return;
            }
            List<long> LstId = Utl_LstLtoLstId(lst.LstL);
            foreach (long l in LstId)
            {
                // An id that is already present changes nothing.
                if (l == id) return;
            }
            LstId.Add(id);
            // All ids, including the new one, are regrouped by SplitIdsByWidth; every old list is
            // then deleted and the new lists added, so the lists are rebuilt rather than extended.
            List<TreeNode.ListNode> LstL = SplitIdsByWidth(LstId);
            // Reverse reorders lst.LstL itself, so the old lists are deleted by Position3 from
            // last to first.
            lst.LstL.Reverse();
            foreach (TreeNode.ListNode l in lst.LstL)
            {
                ckb.Delete(p, l.Position3);
            }
            foreach (TreeNode.ListNode l in LstL)
            {
                ckb.Add(l, p);
            }
        }

        // extrait l'association du conteneur
        private static byte[] _ExtractAssociate(long p, byte firstByte, TORRORIO.AttributeReader ckb)
        {   // Attributs byte
            // Returns what ckb.Extract gives for the first child edge of p whose first byte is
            // firstByte, checking Neuron edges first; returns null when no edge starts with that
            // byte.
            foreach (TreeNode.Neuron attrA in ckb.GetLstA(p).LstA)
            {
                if ((byte)attrA.Value == firstByte)
                {
                    return ckb.Extract(p, attrA.Position2);
                }
            }
            // Attributs byte[]
            foreach (TreeNode.RawAttribute attrR in ckb.GetLstRshort(p).LstR)
            {
                if ((attrR.Value as byte[])[0] == firstByte)
                {
                    return ckb.Extract(p, attrR.Position4);
                }
            }
            return null;
        }

        // returns the associate position
        public static long _AssociateGroupId(long p, byte[] associate, List<long> GroupId, TORRORIO.AttributeReader ckb)
        {
            // Unlike _AddAssociate(theme, ...), this method leaves no End mark on the path and
            // takes the starting position directly instead of a theme name.
            p = _AddAssociate(p, associate, ckb);
            _AddGroupId(p, GroupId, ckb);
            return p;
        }

        private static void _AddGroupId(long p, List<long> GroupId, TORRORIO.AttributeReader ckb)
        {
            // A group already in the lists of p, as Utl_IsGroupId judges it, is not added again;
            // otherwise one list is appended.
            foreach (TreeNode.ListNode l in ckb.GetLstL(p).LstL)
            {
                if (Utl_IsGroupId(l, GroupId)) return;
            }
            ckb.Add(Utl_GroupIdToL(GroupId), p);
        }

        /// <summary>
        /// Retourne l'association de l'id 
        /// </summary>
        /// <param name="p">position de recherche</param>
        /// <param name="id">id à la recherche</param>
        /// <param name="LstByte">Liste de sauvegarde des octets</param>
        /// <param name="ckb">Le contenneur</param>
        private static byte[] _GetById(long p, long id, List<byte> LstByte, TORRORIO.AttributeReader ckb)
        {
            // Searches depth-first for the first node whose lists hold id, trying Neuron edges
            // before RawAttribute ones; the bytes collected on the way form the key. An id stored
            // at p itself returns an empty array, and an id not found returns null after the whole
            // subtree has been visited.
            TreeNode lst =ckb.GetLst(p);
            if (Utl_IsId(lst.LstL,id)) return LstByte.ToArray();
            // A leaf without the id ends this branch with null.
            if (lst.LstR.Count == 0 && lst.LstA.Count == 0) return null;
            foreach (TreeNode.Neuron attrA in lst.LstA)
            {
                List<byte> LstByteNext = new List<byte>(LstByte);
                LstByteNext.Add((byte)attrA.Value);
                byte[] ba = _GetById(attrA.Position2, id, LstByteNext, ckb);
                if (ba != null) return ba;
            }
            foreach (TreeNode.RawAttribute attrR in lst.LstR)
            {
                List<byte> LstByteNext = new List<byte>(LstByte);
                LstByteNext.AddRange(attrR.Value as byte[]);
                byte[] ba = _GetById(attrR.Position4, id, LstByteNext, ckb);
                if (ba != null) return ba;
            }
            return null;
        }

        #endregion Ajout dans AssociateIndex

        #region AssociateIndex Documents
        /// <summary>
        /// Reads the record at the crypt position, wraps it in a new AttributeReader with the same
        /// mode as ckbRCC and returns that reader's bytes.
        /// </summary>
        public static byte[] _GetCrypt(TORRORIO.AttributeReader ckbRCC) => new TORRORIO.AttributeReader(ckbRCC.Get(_PositionCrypt(ckbRCC)),(ushort)ckbRCC.GetMode()).ToByteArray();        

        public static void _SetCrypt(byte[] baCrypt, TORRORIO.AttributeReader ckbRCC)
        {
            // The old record is removed from the root and the new payload appended there;
            // positions are not cached, and _PositionCrypt finds the record by its tag on each
            // call.
            ckbRCC.Delete(0, _PositionCrypt(ckbRCC));
            ckbRCC.Add(new TORRORIO.AttributeReader(baCrypt).ToPayload(), 0);
        }

        public static byte[] _GetXYId(TORRORIO.AttributeReader ckbRCC) => ckbRCC.Read_b(_PositionXYId(ckbRCC));
        public static void _SetXYId(byte[] baXYId, TORRORIO.AttributeReader ckbRCC)
        {
            // The node is read without its b payload, given the new bytes as Data, and then
            // replaces the old record under the root; the read must come before Delete because the
            // node's other fields come from the old record.
            TreeNode node = (TreeNode)ckbRCC.ReadAttrWithout_b(_PositionXYId(ckbRCC));
            node.Data = baXYId;
            ckbRCC.Delete(0, _PositionXYId(ckbRCC));
            ckbRCC.Add(node, 0);
        }

        public static byte[] _GetIdPos(TORRORIO.AttributeReader ckbRCC) => ckbRCC.Read_b(_PositionIdPos(ckbRCC));
        public static void _SetIdPos(byte[] baIdPos, TORRORIO.AttributeReader ckbRCC)
        {
            // Replaces the record tagged "P" the same way as _SetXYId.
            TreeNode node = (TreeNode)ckbRCC.ReadAttrWithout_b(_PositionIdPos(ckbRCC));
            node.Data = baIdPos;
            ckbRCC.Delete(0, _PositionIdPos(ckbRCC));
            ckbRCC.Add(node, 0);
        }

        public static byte[] _GetAssociate(TORRORIO.AttributeReader ckbRCC) => ckbRCC.Read_b(_PositionAssociate(ckbRCC));
        public static void _SetAssociate(byte[] baAssociate, TORRORIO.AttributeReader ckbRCC)
        {
            // Replaces the record tagged "A" the same way as _SetXYId.
            TreeNode node = (TreeNode)ckbRCC.ReadAttrWithout_b(_PositionAssociate(ckbRCC));
            node.Data = baAssociate;
            ckbRCC.Delete(0, _PositionAssociate(ckbRCC));
            ckbRCC.Add(node, 0);
        }

        /// <summary>
        /// Scans the root's C records from GetLstPosC and returns the Id of the first one whose
        /// Read_t text is "C". It throws when there is none, so every crypt getter and setter needs
        /// that record under the root beforehand.
        /// </summary>
        public static long _PositionCrypt(TORRORIO.AttributeReader ckbRCC)
        {
            long p = -1;
            foreach (TreeNode attrC in ckbRCC.GetLstPosC(0).LstC)
            {
                if (ckbRCC.Read_t(attrC.Id) == "C")
                {
                    p = attrC.Id;
                    break;
                }
            }
            if (p == -1)
            {
                throw new Exception("Error _PositionCrypt(ckbRCC)");
            }
            return p;
        }

        /// <summary>
        /// Uses the same lookup for the tag "X" and throws when it is absent.
        /// </summary>
        public static long _PositionXYId(TORRORIO.AttributeReader ckbRCC)
        {
            long p = -1;
            foreach (TreeNode attrC in ckbRCC.GetLstPosC(0).LstC)
            {
                if (ckbRCC.Read_t(attrC.Id) == "X")
                {
                    p = attrC.Id;
                    break;
                }
            }
            if (p == -1)
            {
                throw new Exception("Error _PositionXYId(ckbRCC)");
            }
            return p;
        }

        /// <summary>
        /// Uses the same lookup for the tag "P" and throws when it is absent.
        /// </summary>
        public static long _PositionIdPos(TORRORIO.AttributeReader ckbRCC)
        {
            long p = -1;
            foreach (TreeNode attrC in ckbRCC.GetLstPosC(0).LstC)
            {
                if (ckbRCC.Read_t(attrC.Id) == "P")
                {
                    p = attrC.Id;
                    break;
                }
            }
            if (p == -1)
            {
                throw new Exception("Error _PositionIdPos(ckbRCC)");
            }
            return p;
        }

        /// <summary>
        /// Uses the same lookup for the tag "A" and throws when it is absent.
        /// </summary>
        public static long _PositionAssociate(TORRORIO.AttributeReader ckbRCC)
        {
            long p = -1;
            foreach (TreeNode attrC in ckbRCC.GetLstPosC(0).LstC)
            {
                if (ckbRCC.Read_t(attrC.Id) == "A")
                {
                    p = attrC.Id;
                    break;
                }
            }
            if (p == -1)
            {
                throw new Exception("Error _PositionAssociate(ckbRCC)");
            }
            return p;
        }
        #endregion AssociateIndex Documents        
    }

}
