using System;
using System.Collections.Generic;

public partial class TORRORIO{
	public sealed partial class AssociateIndex : IDisposable{
		
		static void _DeleteAssociate(string theme, byte[] associate, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			long p=-1;
			// Themes are the child nodes of node 0; the first one whose text equals theme gives
			// the position, and -1 remains when none matches.
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					p=associateOfTheme.Id;
					break;
				}
			// An unknown theme throws before anything is changed or saved.
			if(p==-1)
				throw new Exception("Error _DeleteAssociate(theme, associate, rcc) theme="+theme);
			
			_DeleteAssociate(p, associate, ckbAssociate);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}
		
		/// <summary>
		/// Uses the same theme lookup as _DeleteAssociate; the rename itself is done by the
		/// position overload, and it applies only within this theme.
		/// </summary>
		static void _RenameAssociate(string theme, byte[] associate_old, byte[] associate_new, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			long p=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					p=associateOfTheme.Id;
					break;
				}
			if(p==-1)
				throw new Exception("Error RCC._RenameAssociate theme="+theme);
			
			_RenameAssociate(p, associate_old, associate_new, ckbAssociate);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}
		
		/// <summary>
		/// Removes a key and the content that only it points to. Associate, IdPos and XYId are
		/// loaded, changed together by the position overload, then all three are saved; if that
		/// overload throws, nothing is saved, because every write comes after it.
		/// </summary>
		static void _DeleteByAssociate(string theme, byte[] associate, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			long p=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					p=associateOfTheme.Id;
					break;
				}
			if(p==-1)
				throw new Exception("Error _DeleteByAssociate(theme, associate, rcc) theme="+theme);
			
			AttributeReader ckbIdPos=new AttributeReader(_GetIdPos(rcc.Blocks));
			AttributeReader ckbXYId=new AttributeReader(_GetXYId(rcc.Blocks));
			_DeleteByAssociate(p, associate, ckbXYId, ckbIdPos, ckbAssociate, rcc);
			_SetXYId(ckbXYId.ToByteArray(), rcc.Blocks);
			_SetIdPos(ckbIdPos.ToByteArray(), rcc.Blocks);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}
		
		/// <summary>
		/// Removes the key's subtree from the Associate tree. Then each id listed under that
		/// subtree and no longer listed anywhere else loses its crypt content, its IdPos entry and
		/// its XYId leaf, in that order, and emptied nodes are pruned last.
		/// </summary>
		static void _DeleteByAssociate(long pTheme, byte[] associate, AttributeReader ckbXYId, AttributeReader ckbIdPos, AttributeReader ckbAssociate, AssociateIndex rcc){
			// The pair is [parent, node]; a node of -1 means the key is not stored under pTheme.
			List<long> LstPosPos=_SearchAssociateLstPos(pTheme, associate, ckbAssociate);
			if(LstPosPos==null || LstPosPos[1]==-1)
				throw new Exception("Error RCC._DeleteByAssociate (_SearchAssociateLstPos)");
			long pGroupId_forDelete=LstPosPos[1];
			// Lists are gathered from the whole subtree before the delete, because the subtree is
			// gone afterwards.
			TreeNode ClstL_for_delete=new TreeNode{Kind="LstL"}; _GetAllLstL(pGroupId_forDelete, ClstL_for_delete, ckbAssociate);
			ckbAssociate.Delete(LstPosPos[0], LstPosPos[1]);
			if(ClstL_for_delete.LstL.Count<=0)
				return;
			List<long> LstId=new List<long>();
			// Each id is kept once, and only if no theme's subtree still lists it. Example: ids 5
			// and 7 sit under the deleted key, and 7 is also under another key; only 5 is deleted.
			foreach(long id in Utl_LstLtoLstId(ClstL_for_delete.LstL)){
				bool IdInLstId=false;
				foreach(long id_allready in LstId)
					if(id_allready==id){
						IdInLstId=true;
						break;
					}
				if(IdInLstId)
					continue;
				foreach(TreeNode positionOf_id in ckbAssociate.GetLstPosC(0).LstC)
					if(PosHoldsId(positionOf_id.Id, id, ckbAssociate)){
						IdInLstId=true;
						break;
					}
				if(IdInLstId)
					continue;
				LstId.Add(id);
			}
			// Content added through AddContent has no IdPos entry: it is freed from the crypt tree.
			foreach(long id in LstId)
				if(_GetIdPos(id, ckbIdPos)==-1)
					_DeleteFromCrypt(id, ckbIdPos, rcc);
			// Each id that has a crypt offset in IdPos becomes a node whose text is that offset,
			// so the nodes can be sorted by it.
			TreeNode Cnode_forDelete=new TreeNode{Kind="LstPos"};
			foreach(long id in LstId){
				long posCrypt=_GetIdPos(id, ckbIdPos);
				if(posCrypt!=-1)
					Cnode_forDelete.Child=new TreeNode{text=posCrypt.ToString(), Kind="Pos", Theme=id.ToString()}; // Theme=id - it is not id in Associate!!! it is id in XYId and IdPos
			}
			// Highest offset first: removing bytes only shifts what lies after them, so offsets
			// still waiting to be removed stay valid. Example: content at 100 (10 bytes) and 300
			// (20 bytes), other content at 500; correcting for 300 then for 100 gives 500→480→470.
			Cnode_forDelete.SortLstCAsLong().LstC.Reverse();
			long posCrypt_ofCrypt=_PositionCrypt(rcc.Blocks);
			// Label2 keeps the byte count each delete removed, which is used below to lower later
			// offsets.
			foreach(TreeNode Cnode in Cnode_forDelete.LstC)
				Cnode.Label2=rcc.Blocks.Delete(posCrypt_ofCrypt, Convert.ToInt64(Cnode.text)).ToString();
			// Crypt positions have changed, so the cached id lookup is dropped and rebuilt on the
			// next search.
			rcc.LstLCrypt=null;
			// The IdPos key is the id's bytes. Its offset list is cleared before offsets are
			// corrected, so the removed content's own offset is not shifted.
			foreach(TreeNode Cnode in Cnode_forDelete.LstC)
				ckbIdPos.ClearLstL(_SearchAssociate(0, TreeNode.LongToBA(Convert.ToInt64(Cnode.Theme)), ckbIdPos));
			foreach(TreeNode Cnode in Cnode_forDelete.LstC)
				_CorrIdPos(0, Convert.ToInt64(Cnode.text), Convert.ToInt64(Cnode.Label2), ckbIdPos);
			foreach(TreeNode Cnode in Cnode_forDelete.LstC)
				_CorrXYId(0, Convert.ToInt64(Cnode.Theme), ckbXYId);
			// _Clear removes one empty node per call, so it repeats until it finds none; parents
			// left empty become removable on later passes.
			while(_Clear(0, ckbIdPos))
				;
			while(_Clear(0, ckbXYId))
				;
		}
		
		/// <summary>
		/// Creates the theme node when it is missing, unlike the lookups that throw, and then links
		/// the key to the group ids.
		/// </summary>
		static void _AssociateGroupId(string theme, byte[] associate, List<long> GroupId, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				pTheme=ckbAssociate.Add(new TreeNode{text=theme, Kind="Theme"}, 0);

			_AssociateGroupId(pTheme, associate, GroupId, ckbAssociate);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}
		
		/// <summary>
		/// Loads the Associate section, changes it through the reader overload, and saves it;
		/// _AddAssociate below follows the same steps.
		/// </summary>
		static void _AssociateId(string theme, byte[] associate, long id, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			_AssociateId(theme, associate, id, ckbAssociate);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}
		
		static void _AddAssociate(string theme, byte[] associate, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			_AddAssociate(theme, associate, ckbAssociate);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}
		
		/// <summary>
		/// Gives one entry per id found for the key, in _SearchId's order; an id with no crypt
		/// content gives a null entry.
		/// </summary>
		static List<byte[]> _SearchFromCrypt(string theme, byte[] associate, AssociateIndex rcc){
			List<byte[]> LstContent=new List<byte[]>();
			foreach(long id in _SearchId(theme, associate, rcc))
				LstContent.Add(_SearchFromCrypt(id, rcc));
			return LstContent;
		}
		
		static byte[] _SearchFromCrypt(long id, AssociateIndex rcc){
			return _SearchFromCrypt(_PositionCrypt(rcc.Blocks), id, rcc);
		}
		
		/// <summary>
		/// The first search after the cache is dropped builds and sorts the list of every id list
		/// under the crypt section, and later searches reuse it until a delete sets rcc.LstLCrypt
		/// to null. pCrypt is used only for the read; the cache is built from _PositionCrypt.
		/// </summary>
		static byte[] _SearchFromCrypt(long pCrypt, long id, AssociateIndex rcc){
			if(rcc.LstLCrypt==null){
				rcc.LstLCrypt=new List<TreeNode.ListNode>();
				_CreateLstL(_PositionCrypt(rcc.Blocks), rcc.LstLCrypt, rcc.Blocks);
				Utl_SortLstL(rcc.LstLCrypt);
			}
			
			long pos=Utl_SearchInLstL(id, rcc.LstLCrypt);
			if(pos==-1)
				return null;

			return _SearchByPos(pCrypt, pos, new List<byte>(), rcc.Blocks);
		}
		
		/// <summary>
		/// An instance method that reads only through rcc; missing ids give null entries, in the
		/// same order as LstId.
		/// </summary>
		public List<byte[]> SearchFromCrypt(List<long> LstId, AssociateIndex rcc){
			List<byte[]> LstContent=new List<byte[]>();
			foreach(long id in LstId)
				LstContent.Add(_SearchFromCrypt(id, rcc));
			return LstContent;
		}

		static List<long> _SearchId(string theme, byte[] associate, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error _SearchId(theme, associate, rcc) theme="+theme);
			
			return _SearchId(pTheme, associate, ckbAssociate);
		}
		
		static List<List<long>> _SearchLstGroupId(string theme, byte[] associate, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error _SearchLstGroupId(theme, associate, rcc) theme="+theme);
			
			return _SearchLstGroupId(pTheme, associate, ckbAssociate);
		}
		
		/// <summary>
		/// Each child's Theme holds the id as text, so each content can be matched to its id; Data
		/// is null for an id with no crypt content.
		/// </summary>
		static TreeNode _SearchGroupFromCrypt(List<long> GroupId, AssociateIndex rcc){
			TreeNode CLstContent=new TreeNode{Kind="GroupContent"};
			foreach(long gid in GroupId)
				CLstContent.Child=new TreeNode{Data=_SearchFromCrypt(gid, rcc), Theme=gid.ToString()};
			return CLstContent;
		}
		
		/// <summary>
		/// The result echoes theme and associate, then holds one child per group list at the key,
		/// each with one child per id's content. An unknown key gives no children; an unknown theme
		/// throws.
		/// </summary>
		static TreeNode GetByTheme(string theme, byte[] associate, AssociateIndex rcc){
			TreeNode C=new TreeNode{Kind="Get", Theme=theme, Data=associate};
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error _Get(theme, associate, rcc) theme="+theme);
			long pGroupContent=_SearchAssociate(pTheme, associate, ckbAssociate);
			if(pGroupContent!=-1){
				long posCrypt=_PositionCrypt(rcc.Blocks);
				foreach(TreeNode.ListNode groupContent in ckbAssociate.GetLstL(pGroupContent).LstL){
					TreeNode CGroupContent=new TreeNode();
					foreach(long gid in Utl_LtoLstId(groupContent))
						CGroupContent.Child=new TreeNode{Data=_SearchFromCrypt(posCrypt, gid, rcc)};
					C.Child=CGroupContent;
				}
			}
			return C;
		}
		
		static TreeNode _LstAssociate(string theme, byte[] associate, byte[] sep, AssociateIndex rcc){
			return _LstAssociate(theme, associate, sep, new AttributeReader(_GetAssociate(rcc.Blocks)));
		}
		
		/// <summary>
		/// Load and save pairs: changes made on the returned reader reach rcc.Blocks only when the
		/// matching save overload is called with it.
		/// </summary>
		static AttributeReader _CkbAssociate(AssociateIndex rcc){
			return new AttributeReader(_GetAssociate(rcc.Blocks));
		}
		
		static void _CkbAssociate(AttributeReader ckbAssociate, AssociateIndex rcc){
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}
		
		static AttributeReader _CkbIdPos(AssociateIndex rcc){
			return new AttributeReader(_GetIdPos(rcc.Blocks));
		}
		
		static void _CkbIdPos(AttributeReader ckbIdPos, AssociateIndex rcc){
			_SetIdPos(ckbIdPos.ToByteArray(), rcc.Blocks);
		}
		
		static AttributeReader OpenXYIdBlock(AssociateIndex rcc){
			return new AttributeReader(_GetXYId(rcc.Blocks));
		}
				
		static void SaveXYIdBlock(AttributeReader ckbXYId, AssociateIndex rcc){
			_SetXYId(ckbXYId.ToByteArray(), rcc.Blocks);
		}
		
		static List<long> _Associate(TreeNode Cpar, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			List<long> GroupId=_Associate(Cpar, ckbAssociate, rcc);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
			return GroupId;
		}
		/// <summary>
		/// Content is written to the crypt section before the Associate tree is touched. The
		/// returned ids are linked to every Associate child of Cpar, and the theme is created when
		/// missing.
		/// </summary>
		public static List<long> _Associate(TreeNode Cpar, AttributeReader ckbAssociate, AssociateIndex rcc){
			List<long> GroupId=_AssociateToCrypt(Cpar, rcc);
			string theme=Cpar.Text("Theme");
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				pTheme=ckbAssociate.Add(new TreeNode{text=theme, Kind="Theme"}, 0);
			
			foreach(TreeNode associate in Cpar.LstContent("Associate"))
				_AssociateGroupId(pTheme, associate.Data, GroupId, ckbAssociate);
			return GroupId;
		}
		
		static List<long> AddGroupIds(TreeNode Cpar, List<long> GroupId, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			GroupId=AddGroupIdsInBlock(Cpar, GroupId, ckbAssociate, rcc);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
			return GroupId;
		}
		/// <summary>
		/// Replaces a stored group with itself plus new content. The list equal to GroupId is
		/// removed from each of Cpar's keys, Cpar's content is stored, and the extended list is
		/// added back under each key. The theme and every key must already exist, or it throws.
		/// </summary>
		public static List<long> AddGroupIdsInBlock (TreeNode Cpar, List<long> GroupId, AttributeReader ckbAssociate, AssociateIndex rcc){
			string theme=Cpar.Text("Theme");
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error RCC._Add theme="+theme);
			
			List<long> LstPosL=new List<long>();
			foreach(TreeNode associate in Cpar.LstContent("Associate")){
				long LgroupPos=_SearchAssociate(pTheme, associate.Data, ckbAssociate);
				if(LgroupPos==-1)
					throw new Exception("Error associate "+(associate.Data==null ? "null" : System.Text.Encoding.UTF8.GetString(associate.Data)));
				LstPosL.Add(LgroupPos);
			}

			// Each match records its own position in Id and text, and the position of its owning
			// node in Theme.
			TreeNode deleteInfo=new TreeNode{Kind="LstPositionLgid"};
			foreach(long posL in LstPosL)
					foreach(TreeNode.ListNode L in ckbAssociate.GetLstL(posL).LstL)
						if(Utl_CmpGroupId(L, GroupId))
							deleteInfo.Child=new TreeNode{text=L.Position3.ToString(), Kind="Position", Theme=posL.ToString(), Id=L.Position3};
			// Entries are deleted from the highest position down, so positions recorded earlier
			// are not shifted by later deletes.
			deleteInfo.SortLstCAsLong().LstC.Reverse();
			foreach(TreeNode Cnode in deleteInfo.LstC){
				var posBytesL=ckbAssociate.Delete(Convert.ToInt64(Cnode.Theme), Cnode.Id);
				Cnode.Label2=posBytesL.ToString();
			}

			// GroupId is extended in place, so the caller's list also gains the new ids.
			GroupId.AddRange(_AssociateToCrypt(Cpar, rcc));
			TreeNode.ListNode updatedLgid=Utl_GroupIdToL(GroupId);
			// The deletes above shift positions in the section, so the theme and each key are
			// looked up again rather than reused.
			pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error RCC._Add theme="+theme);
			
			foreach(TreeNode associate in Cpar.LstContent("Associate")){
				long LgroupPos=_SearchAssociate(pTheme, associate.Data, ckbAssociate);
				if(LgroupPos==-1)
					throw new Exception("Error associate "+(associate.Data==null ? "null" : System.Text.Encoding.UTF8.GetString(associate.Data))+" (for new Lgid)");
				ckbAssociate.Add(updatedLgid, LgroupPos);
			}
			
			return GroupId;
		}
		
		static List<List<long>> _SearchLstGroupId(TreeNode CLstAssociate, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			string theme=CLstAssociate.Text("Theme");
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error RCC._SearchLstGroupId theme="+theme);
			
			return _SearchLstGroupId(pTheme, CLstAssociate.LstContent("Associate"), ckbAssociate);
		}
		
		static TreeNode _SearchLstAssociate(TreeNode CLstAssociateInput, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			string theme=CLstAssociateInput.Text("Theme");
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error RCC._SearchLstAssociate theme="+theme);
			
			TreeNode CLstAssociateOutput=new TreeNode{Kind="LstAssociate"};
			_SearchLstAssociate(pTheme, CLstAssociateInput.Content("Associate").Data, CLstAssociateOutput, ckbAssociate);
			return CLstAssociateOutput;
		}
		
		static TreeNode _NextLstAssociate(TreeNode CLstAssociateInput, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			string theme=CLstAssociateInput.Text("Theme");
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error RCC._NextLstAssociate theme="+theme);
			
			TreeNode CLstAssociateOutput=new TreeNode{Kind="NextLstAssociate"};
			_NextLstAssociate(pTheme, CLstAssociateInput.Content("Associate").Data, CLstAssociateOutput, ckbAssociate);
			return CLstAssociateOutput;
		}
	
		static TreeNode _GetLstAssociate(string theme, TreeNode.ListNode Lgid, AssociateIndex rcc){
			AttributeReader ckbAssociate=new AttributeReader(_GetAssociate(rcc.Blocks));
			long pTheme=-1;
			foreach(TreeNode associateOfTheme in ckbAssociate.GetLst(0).LstC)
				if(associateOfTheme.text==theme){
					pTheme=associateOfTheme.Id;
					break;
				}
			if(pTheme==-1)
				throw new Exception("Error RCC._GetLstAssociate theme="+theme);
			
			TreeNode CLstAssociateOutput=new TreeNode{Kind="LstAssociate"};
			_GetLstAssociate(pTheme, Lgid, new List<byte>(), CLstAssociateOutput, ckbAssociate);
			return CLstAssociateOutput;
		}
	
		/// <summary>
		/// Returns true after removing one empty node below p. p itself is never removed, since a
		/// match at p comes back with parent -1.
		/// </summary>
		static bool _Clear(long p, AttributeReader ckb){
			List<long> PosPos=new List<long>();
			PosPos.Add(-1);
			PosPos.Add(p);
			List<long> PosPosOut=_GetPosForClear(PosPos, ckb);
			if(PosPosOut!=null && PosPosOut[0]!=-1 && PosPosOut[1]!=-1){
				ckb.Delete(PosPosOut[0], PosPosOut[1]);
				return true;
			}
			return false;
		}
		
		// Рекурсивная функция. Ищет первую запись, которую можно удалить. Потом она будет удалена. Но можно продолжить искать следующую для удаления
		static List<long> _GetPosForClear(List<long> PosPos, AttributeReader ckb){
			TreeNode C=ckb.GetLstPos(PosPos[1]);
			if(C.LstR.Count==0 && C.LstA.Count==0 && C.LstL.Count==0){ // эту позиция можно удалить;
				List<long> PosPosOut=new List<long>();
				PosPosOut.Add(PosPos[0]);
				PosPosOut.Add(PosPos[1]);
				return PosPosOut;
			}
			// Neuron children are searched before RawAttribute children, depth first, and the
			// search stops at the first empty node; LstC children are not part of the emptiness
			// test.
			foreach(TreeNode.Neuron a in C.LstA){
				List<long> PosOut=new List<long>();
				PosOut.Add(PosPos[1]);
				PosOut.Add(a.Position2);
				List<long> PosPosOut=_GetPosForClear(PosOut, ckb);
				if(PosPosOut!=null)
					return PosPosOut;
			}
			foreach(TreeNode.RawAttribute r in C.LstR){
				List<long> PosOut=new List<long>();
				PosOut.Add(PosPos[1]);
				PosOut.Add(r.Position4);
				List<long> PosPosOut=_GetPosForClear(PosOut, ckb);
				if(PosPosOut!=null)
					return PosPosOut;
			}
			return null;
		}
		
		/// <summary>
		/// Content added through AddContent is a path under the crypt section with its id on the
		/// node where the content ends: that id's list goes, then each node on the path that is left
		/// with nothing under it, and the IdPos offsets behind the bytes cut move down with them.
		/// </summary>
		static void _DeleteFromCrypt(long id, AttributeReader ckbIdPos, AssociateIndex rcc){
			AttributeReader ckb=rcc.Blocks;
			long pCrypt=_PositionCrypt(ckb);
			List<TreeNode.ListNode> LstL=new List<TreeNode.ListNode>();
			_CreateLstL(pCrypt, LstL, ckb);
			// The id is matched against each list's payload read as a long; no match means there
			// is nothing to free.
			TreeNode.ListNode Lid=LstL.Find(L => (long)L.Payload==id);
			if(Lid==null)
				return;
			// Cpath holds node positions from pCrypt down to the node that holds the list.
			TreeNode Cpath=new TreeNode();
			if(Lid.Position3==pCrypt)
				Cpath.AddAsLong(pCrypt);
			else
				_GetPath(pCrypt, Lid.Position3, Cpath, ckb);
			foreach(TreeNode.ListNode L in ckb.GetLstL(Lid.Position3).LstL)
				if(Utl_IsId(L, id)){
					_CorrIdPos(0, L.Position3, ckb.Delete(Lid.Position3, L.Position3), ckbIdPos);
					break;
				}
			// Walks the path bottom up and stops at the first node that still has anything under
			// it. Index 0, the crypt section itself, is never removed.
			for(int i=Cpath.LstC.Count-1; i>0; i--){
				long p=Convert.ToInt64(Cpath.LstC[i].text);
				TreeNode lst=ckb.GetLst(p);
				if(lst.LstA.Count+lst.LstR.Count+lst.LstL.Count+lst.LstC.Count>0)
					break;
				_CorrIdPos(0, p, ckb.Delete(Convert.ToInt64(Cpath.LstC[i-1].text), p), ckbIdPos);
			}
			rcc.LstLCrypt=null;
		}
		
		/// <summary>
		/// Looks only at lists on the descendants of p reached through Neuron and RawAttribute
		/// edges, not at lists on p itself.
		/// </summary>
		static bool PosHoldsId(long p, long id, AttributeReader ckb){
			TreeNode C=ckb.GetLstPos(p);
			foreach(TreeNode.Neuron a in C.LstA){
				foreach(TreeNode.ListNode L in ckb.GetLstL(a.Position2).LstL)
					if(Utl_IsId(L, id))
						return true;
				if(PosHoldsId(a.Position2, id, ckb))
					return true;
			}
			foreach(TreeNode.RawAttribute r in C.LstR){
				foreach(TreeNode.ListNode L in ckb.GetLstL(r.Position4).LstL)
					if(Utl_IsId(L, id))
						return true;
				if(PosHoldsId(r.Position4, id, ckb))
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Walks the whole IdPos tree from p. At each node, the offset in the first list entry is
		/// lowered by lenDelete when it lies past posDelete. Example: with posDelete 300 and
		/// lenDelete 20, 480 becomes 460 and 250 stays.
		/// </summary>
		static void _CorrIdPos(long p, long posDelete, long lenDelete, AttributeReader ckbIdPos){
			TreeNode CLstL=ckbIdPos.GetLstL(p);
			if(CLstL.LstL.Count>0){
				long value=TreeNode.LstByteToLong(CLstL.LstL[0].Payload as List<byte>);
				if(value>posDelete){
					value=value-lenDelete;
					// When the new value cannot be rewritten in place, the node's lists are
					// cleared and the value is added as a new entry.
					try{
						ckbIdPos.RewriteL(CLstL.LstL[0].Position3, TreeNode.LongToLstByte(value) );
					}catch{
						ckbIdPos.ClearLstL(p);
						ckbIdPos.Add(new TreeNode.ListNode{Payload=TreeNode.LongToLstByte(value)}, p);
					}
				}
			}
			
			TreeNode CLstPos=new TreeNode();
			TreeNode C=ckbIdPos.GetLstPos(p);
			foreach(TreeNode.Neuron a in C.LstA)
				CLstPos.Child=new TreeNode{text=a.Position2.ToString(), Id=a.Position2};
			foreach(TreeNode.RawAttribute r in C.LstR)
				CLstPos.Child=new TreeNode{text=r.Position4.ToString(), Id=r.Position4};
			// Children are collected with their positions and visited from the highest position
			// down.
			if(CLstPos.LstC.Count>0){
				CLstPos.SortLstCAsLong();
				CLstPos.LstC.Reverse();
				foreach(TreeNode Cnode in CLstPos.LstC)
					_CorrIdPos(Cnode.Id, posDelete, lenDelete, ckbIdPos);
			}
		}
		
		/// <summary>
		/// Removes only the first leaf under p whose payload carries id, searching depth first, and
		/// returns true once one is found.
		/// </summary>
		static bool _CorrXYId(long p, long id, AttributeReader ckbXYId){
			TreeNode CLstL=ckbXYId.GetLstL(p);
			foreach(TreeNode.ListNode L in CLstL.LstL)
				if(LeafHoldsId(L, id)){ // это наш id
					ckbXYId.Delete(p, L.Position3);
					return true;
				}
			TreeNode CLstPos=ckbXYId.GetLstPos(p);
			foreach(TreeNode.Neuron a in CLstPos.LstA)
				if(_CorrXYId(a.Position2, id, ckbXYId))
					return true;
			foreach(TreeNode.RawAttribute r in CLstPos.LstR)
				if(_CorrXYId(r.Position4, id, ckbXYId))
					return true;
			return false;
		}
		
		/// <summary>
		/// A leaf matches when its payload is a two-part byte list whose second part decodes to id;
		/// any other payload shape never matches.
		/// </summary>
		public static bool LeafHoldsId(TreeNode.ListNode Ly_id, long id){
			if( (Ly_id.Payload is List<List<byte>>) && (Ly_id.Payload as List<List<byte>>).Count==2 && TreeNode.LstByteToLong((Ly_id.Payload as List<List<byte>>)[1])==id )
				return true;
			return false;
		}
		
		/// <summary>
		/// Appends the list entries of pos, and of every node below it through Neuron and
		/// RawAttribute edges, to ClstL.LstL.
		/// </summary>
		static void _GetAllLstL(long pos, TreeNode ClstL, AttributeReader ckb){
			TreeNode CLstL=ckb.GetLstL(pos);
			if(CLstL.LstL.Count>0)
				ClstL.LstL.AddRange(CLstL.LstL);// take all id
			TreeNode C=ckb.GetLstPos(pos);
			foreach(TreeNode.Neuron a in C.LstA)
				_GetAllLstL(a.Position2, ClstL, ckb); // find all id
			foreach(TreeNode.RawAttribute r in C.LstR)
				_GetAllLstL(r.Position4, ClstL, ckb); // find all id
		}

		/// <summary>
		/// Walks the key from p and returns [parent, node] for the node where the key ends, or
		/// [last node reached, -1] when the key is not stored. A null or empty key returns [p, p].
		/// </summary>
		static List<long> _SearchAssociateLstPos(long p, byte[] associate, AttributeReader ckb){
			if(associate==null || associate.Length==0){
				List<long> LstPosPos=new List<long>();
				LstPosPos.Add(p);
				LstPosPos.Add(p);
				return LstPosPos;
			}
			// Single-byte edges are tried first. A matching first byte commits to that edge, and
			// the search does not fall back to raw edges.
			foreach(TreeNode.Neuron a in ckb.GetLstA(p).LstA)
				if( (byte)a.Value==associate[0] ){
					if(associate.Length==1){
						List<long> LstPosPos=new List<long>();
						LstPosPos.Add(p);
						LstPosPos.Add(a.Position2);
						return LstPosPos;
					}
					byte[] associate_rest=new byte[associate.Length-1];
					for(int i=0; i<associate_rest.Length; i++)
						associate_rest[i]=associate[i+1];
					return _SearchAssociateLstPos(a.Position2, associate_rest, ckb);
				}
			// The short read is matched on its first byte only; the full edge bytes are then read
			// from Position4 and must be a prefix of the key. Example: edge "bcd" with key "bcdx"
			// recurses on "x"; with key "bc" the edge is longer than the key and is skipped.
			foreach(TreeNode.RawAttribute r in ckb.GetLstRshort(p).LstR)
				if( (r.Value as byte[])[0]==associate[0] ){
					TreeNode.RawAttribute R=(TreeNode.RawAttribute)ckb.ReadAttr(r.Position4);
					byte[] rBytes=R.Value as byte[];
					if( rBytes.Length<=associate.Length ){
						bool prefixMatches=true;
						for(int i=0; i<rBytes.Length; i++)
							if( associate[i]!=rBytes[i] ){
								prefixMatches=false;
								break;
							}
						if(!prefixMatches)
							continue;
						if( rBytes.Length==associate.Length ){
							List<long> LstPosPos=new List<long>();
							LstPosPos.Add(p);
							LstPosPos.Add(R.Position4);
							return LstPosPos;
						}
						byte[] associate_rest=new byte[associate.Length-rBytes.Length];
						for(int i=0; i<associate_rest.Length; i++)
							associate_rest[i]=associate[i+rBytes.Length];
						return _SearchAssociateLstPos(R.Position4, associate_rest, ckb);
					}
				}
			List<long> LstPosNotFind=new List<long>();
			LstPosNotFind.Add(p);
			LstPosNotFind.Add(-1);
			return LstPosNotFind;
		}
		
		/// <summary>
		/// Finds the node for the key, appending to it the bytes that _SearchAssociate places in
		/// remainder. If that node has lists it is the single result; otherwise the nearest keys
		/// with lists below it are listed.
		/// </summary>
		static void _SearchLstAssociate(long p, byte[] associate, TreeNode CLstAssociate, AttributeReader ckb){
			List<byte> remainder=new List<byte>();
			p=_SearchAssociate(p, associate, remainder, ckb);
			if(p!=-1){
				List<byte> Lassociate=new List<byte>();
				if(associate!=null)
					Lassociate=new List<byte>(associate);
				Lassociate.AddRange(remainder);
				TreeNode CLstL=ckb.GetLstL(p);
				if(CLstL.LstL.Count>0)
					CLstAssociate.Child=new TreeNode{Kind="Associate", Data=Lassociate.ToArray(), LstL=CLstL.LstL};
				else
					_NextLstAssociate(p, Lassociate, CLstAssociate, ckb);
			}
		}
		
		/// <summary>
		/// For each child edge, the extended key is emitted when its node has lists, and that
		/// branch stops there; otherwise the walk continues below through _NextLstAssociate.
		/// Example: with keys "ab" and "abc" stored, query "a" emits "ab", and "abc" is not reached
		/// through it.
		/// </summary>
		static void _NextLstAssociate(long p, byte[] associate, TreeNode CLstAssociate, AttributeReader ckb){
			List<byte> remainder=new List<byte>();
			p=_SearchAssociate(p, associate, remainder, ckb);
			if(p!=-1){
				TreeNode CLstA=ckb.GetLstA(p);
				foreach(TreeNode.Neuron a in CLstA.LstA){
					List<byte> LstByte=new List<byte>();
					if(associate!=null)
						LstByte=new List<byte>(associate);
					LstByte.AddRange(remainder);
					LstByte.Add((byte)a.Value);
					TreeNode CLstL=ckb.GetLstL(a.Position2);
					if(CLstL.LstL.Count>0)
						CLstAssociate.Child=new TreeNode{Kind="Associate", Data=LstByte.ToArray(), LstL=CLstL.LstL};
					else
						_NextLstAssociate(a.Position2, LstByte, CLstAssociate, ckb);
				}
				TreeNode CLstR=ckb.GetLstR(p);
				foreach(TreeNode.RawAttribute r in CLstR.LstR){
					List<byte> LstByte=new List<byte>();
					if(associate!=null)
						LstByte=new List<byte>(associate);
					LstByte.AddRange(remainder);
					LstByte.AddRange(r.Value as byte[]);
					TreeNode CLstL=ckb.GetLstL(r.Position4);
					if(CLstL.LstL.Count>0)
						CLstAssociate.Child=new TreeNode{Kind="Associate", Data=LstByte.ToArray(), LstL=CLstL.LstL};
					else
						_NextLstAssociate(r.Position4, LstByte, CLstAssociate, ckb);
				}
			}
		}
		
		/// <summary>
		/// Reverse lookup: walks every edge below p, building each key from the edge bytes, and
		/// emits every key whose lists match Lgid. Unlike _NextLstAssociate it keeps descending
		/// after a match, so nested keys that carry the same group are all found.
		/// </summary>
		static void _GetLstAssociate(long p, TreeNode.ListNode Lgid, List<byte> LstByte, TreeNode CLstAssociate, AttributeReader ckb){
			TreeNode CLstA=ckb.GetLstA(p);
			foreach(TreeNode.Neuron a in CLstA.LstA){
				List<byte> LstByte_new=new List<byte>(LstByte);
				LstByte_new.Add((byte)a.Value);
				TreeNode CLstL=ckb.GetLstL(a.Position2);
				if(CLstL.LstL.Count>0){
					if(Utl_IsGroupId(CLstL.LstL, Lgid)){
						CLstAssociate.Child=new TreeNode{Kind="Associate", Data=LstByte_new.ToArray()};
					}
				}
				_GetLstAssociate(a.Position2, Lgid, LstByte_new, CLstAssociate, ckb);
			}
			TreeNode CLstR=ckb.GetLstR(p);
			foreach(TreeNode.RawAttribute r in CLstR.LstR){
				List<byte> LstByte_new=new List<byte>(LstByte);
				LstByte_new.AddRange(r.Value as byte[]);
				TreeNode CLstL=ckb.GetLstL(r.Position4);
				if(CLstL.LstL.Count>0){
					if(Utl_IsGroupId(CLstL.LstL, Lgid)){
						CLstAssociate.Child=new TreeNode{Kind="Associate", Data=LstByte_new.ToArray()};
					}
				}
				_GetLstAssociate(r.Position4, Lgid, LstByte_new, CLstAssociate, ckb);
			}
		}
	}
}
