/*
 * Keeps an index inside the block store Blocks, split into sections: Crypt holds content entries,
 * XYId maps an (X, Y) pair to an id, IdPos maps an id to the entry's position in Crypt, and
 * Associate holds named themes with their grouped entries. Most helpers copy a section's bytes
 * into an AttributeReader, edit that reader, then write its bytes back through the matching _Set
 * method. Overloads that take readers as arguments edit only those readers and leave the
 * write-back to the caller. MapRCC walks every section to build a descriptive TreeNode tree, and
 * ids come from a hex counter kept at position 0 of Blocks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

public partial class TORRORIO
{
	public sealed partial class AssociateIndex : IDisposable
	{
		/// <summary>
		/// Builds a report tree: a root with name, note, key and length, then one node each for the
		/// Crypt, XYId, IdPos and Associate sections, giving each section's position, formatted
		/// length, mode and entry listing. Child is assigned once per entry, in the order the
		/// entries should appear.
		/// </summary>
		public TORRORIO.TreeNode MapRCC()
		{
			// SetBusy comes before any work and ResetBusy sits in finally, so the busy state is
			// cleared on success and on failure alike.
			try
			{
				SetBusy();
				TORRORIO.TreeNode CRCC =
					new TORRORIO.TreeNode
					{
						text = _Name(),
						Kind = "MapRCC",
						Theme = _Note(),
						Key2 = _Key(),
						Label2 = _Length()
					};
				// Position 0 is the root of Blocks, so this is the length of the whole store.
				CRCC.Child = new TORRORIO.TreeNode { text = TORRORIO.TreeNode.FormattedNumber(Blocks.Len(0)), Kind = "LenRCC" };
				CRCC.Child = new TORRORIO.TreeNode { text = Blocks.Stream.Memory.ToString(), Kind = "As._Am" };
				CRCC.Child = new TORRORIO.TreeNode { text = CRCC.text, Kind = "Name" };
				CRCC.Child = new TORRORIO.TreeNode { text = CRCC.Kind, Kind = "Type" };
				CRCC.Child = new TORRORIO.TreeNode { text = CRCC.Theme, Kind = "Note" };
				CRCC.Child = new TORRORIO.TreeNode { text = CRCC.Key2, Kind = "Key" };
				CRCC.Child = new TORRORIO.TreeNode { text = CRCC.Label2, Kind = "Length" };
				// LstMode starts as null and the section modes are appended to it below. In C#,
				// null plus a string gives the string, so the result reads like "0012 0001 0001
				// 0003", with a space after each of the first three.
				CRCC.Child = new TORRORIO.TreeNode { text = null, Kind = "LstMode" };
				// The Crypt node's text is the attribute stored at the Crypt section's position,
				// read with ReadAttrWithout_b.
				TORRORIO.TreeNode CCrypt =
					new TORRORIO.TreeNode
					{
						text = ((TORRORIO.TreeNode)Blocks.ReadAttrWithout_b(_PositionCrypt(Blocks))).text,
						Kind = "Crypt"
					};
				CCrypt.Child = new TORRORIO.TreeNode { text = _PositionCrypt(Blocks).ToString(), Kind = "PositionCrypt" };
				CCrypt.Child = new TORRORIO.TreeNode { text = TORRORIO.TreeNode.FormattedNumber(Blocks.Len(_PositionCrypt(Blocks))), Kind = "LenCrypt" };
				// The Crypt mode comes from Blocks itself, while the other three sections take
				// their mode from a reader built over that section's own bytes. The value is shown
				// as hex padded to four digits, so mode 0x1a becomes "001a".
				string sModeCrypt = System.Convert.ToString(Blocks.GetMode(), 16).PadLeft(4, '0');
				CCrypt.Child = new TORRORIO.TreeNode { text = sModeCrypt, Kind = "ModeCrypt" };
				CRCC.Content("LstMode").text += sModeCrypt + " ";
				CRCC.Child = CCrypt;
				// GetLstShort gives the entries directly under Crypt: raw attributes in LstR and
				// child nodes in LstC.
				TORRORIO.TreeNode CLstCrypt = Blocks.GetLstShort(_PositionCrypt(Blocks));
				// MapCrypt stays null, and is never attached, when Crypt has neither kind of
				// entry.
				TORRORIO.TreeNode CMapCrypt = null;
				if (CLstCrypt.LstR.Count > 0)
				{
					CMapCrypt = new TORRORIO.TreeNode { Kind = "MapCrypt" };
					foreach (TORRORIO.TreeNode.RawAttribute R in CLstCrypt.LstR)
					{
						string base16 = null;
						// A raw value is either a byte array or a single byte, and only its first
						// byte is shown, in hex without padding (0x0a shows as "a"). An empty
						// array throws here, and the catch below rethrows it as a MapRCC error.
						if (R.Value is byte[])
						{
							base16 = System.Convert.ToString((R.Value as byte[])[0], 16);
						}
						else
						{
							base16 = System.Convert.ToString((byte)R.Value, 16);
						}
						// Theme holds the length of the entry at that raw attribute's position, so
						// each R line reads as first byte plus size.
						CMapCrypt.Child = new TORRORIO.TreeNode { text = base16, Kind = "R", Theme = Blocks.Len(R.Position4).ToString() };
					}
				}
				if (CLstCrypt.LstC.Count > 0)
				{
					if (CMapCrypt == null)
					{
						CMapCrypt = new TORRORIO.TreeNode { Kind = "MapCrypt" };
					}
					foreach (TORRORIO.TreeNode C in CLstCrypt.LstC)
					{
						CMapCrypt.Child = new TORRORIO.TreeNode { text = System.Convert.ToString(C.Data[0], 16), Kind = "C", Theme = Blocks.Len(C.Id).ToString() };
					}
				}
				if (CMapCrypt != null)
				{
					// Raw and child entries are added to one node and then put in order with
					// SortLstC before the node is attached.
					CCrypt.Child = CMapCrypt.SortLstC();
				}
				TORRORIO.TreeNode CXYId =
					new TORRORIO.TreeNode { text = ((TORRORIO.TreeNode)Blocks.ReadAttrWithout_b(_PositionXYId(Blocks))).text, Kind = "XYId" };
				CXYId.Child = new TORRORIO.TreeNode { text = _PositionXYId(Blocks).ToString(), Kind = "PositionXYId" };
				CXYId.Child = new TORRORIO.TreeNode { text = TORRORIO.TreeNode.FormattedNumber(Blocks.Len(_PositionXYId(Blocks))), Kind = "LenXYId" };
				// The XYId bytes are read back out of Blocks and wrapped in a new reader only to
				// learn their mode.
				string sModeXYId = System.Convert.ToString(new TORRORIO.AttributeReader(_GetXYId(Blocks)).GetMode(), 16).PadLeft(4, '0');
				CXYId.Child = new TORRORIO.TreeNode { text = sModeXYId, Kind = "ModeXYId" };
				CRCC.Content("LstMode").text += sModeXYId + " ";
				CRCC.Child = CXYId;
				TORRORIO.TreeNode CIdPos =
					new TORRORIO.TreeNode
					{
						text = ((TORRORIO.TreeNode)Blocks.ReadAttrWithout_b(_PositionIdPos(Blocks))).text,
						Kind = "IdPos"
					};
				CIdPos.Child = new TORRORIO.TreeNode { text = _PositionIdPos(Blocks).ToString(), Kind = "PositionIdPos" };
				CIdPos.Child = new TORRORIO.TreeNode { text = TORRORIO.TreeNode.FormattedNumber(Blocks.Len(_PositionIdPos(Blocks))), Kind = "LenIdPos" };
				string sModeIdPos = System.Convert.ToString(new TORRORIO.AttributeReader(_GetIdPos(Blocks)).GetMode(), 16).PadLeft(4, '0');
				CIdPos.Child = new TORRORIO.TreeNode { text = sModeIdPos, Kind = "ModeIdPos" };
				CRCC.Content("LstMode").text += sModeIdPos + " ";
				CRCC.Child = CIdPos;
				TORRORIO.TreeNode CAssociate =
					new TORRORIO.TreeNode
					{
						text = ((TORRORIO.TreeNode)Blocks.ReadAttrWithout_b(_PositionAssociate(Blocks))).text,
						Kind = "Associate"
					};
				CAssociate.Child = new TORRORIO.TreeNode { text = _PositionAssociate(Blocks).ToString(), Kind = "PositionAssociate" };
				CAssociate.Child = new TORRORIO.TreeNode { text = TORRORIO.TreeNode.FormattedNumber(Blocks.Len(_PositionAssociate(Blocks))), Kind = "LenAssociate" };
				string sModeAssociate = System.Convert.ToString(new TORRORIO.AttributeReader(_GetAssociate(Blocks)).GetMode(), 16).PadLeft(4, '0');
				CAssociate.Child = new TORRORIO.TreeNode { text = sModeAssociate, Kind = "ModeAssociate" };
				// Adds the tally of visited entries and L list sizes for the Associate section
				// (see _CountL_Associate).
				CAssociate.Child = _CountL_Associate(this);
				// No trailing space is added after the last mode.
				CRCC.Content("LstMode").text += sModeAssociate;
				CRCC.Child = CAssociate;
				// GetLst is used here, unlike GetLstShort for Crypt. Each child in LstC is a
				// theme.
				TORRORIO.TreeNode CLstAssociate = Blocks.GetLst(_PositionAssociate(Blocks));
				if (CLstAssociate.LstC.Count > 0)
				{
					TORRORIO.TreeNode CMapAssociate = new TORRORIO.TreeNode { Kind = "MapAssociate" };
					foreach (TORRORIO.TreeNode CTheme in CLstAssociate.LstC)
					{
						// A theme line shows its name followed by the length of its subtree, for
						// example "colors 812".
						TORRORIO.TreeNode CMapTheme = new TORRORIO.TreeNode { text = CTheme.text + " " + Blocks.Len(CTheme.Id).ToString(), Kind = "Theme" };
						// For each theme, its raw entries and child entries are listed the same
						// way as in the Crypt map, then sorted.
						foreach (TORRORIO.TreeNode.RawAttribute R in Blocks.GetLstRshort(CTheme.Id).LstR)
						{
							string base16 = null;
							if (R.Value is byte[])
							{
								base16 = System.Convert.ToString((R.Value as byte[])[0], 16);
							}
							else
							{
								base16 = System.Convert.ToString((byte)R.Value, 16);
							}
							CMapTheme.Child = new TORRORIO.TreeNode { text = base16, Kind = "R", Theme = Blocks.Len(R.Position4).ToString() };
						}
						foreach (TORRORIO.TreeNode C in Blocks.GetLstCbshort(CTheme.Id).LstC)
						{
							CMapTheme.Child = new TORRORIO.TreeNode { text = System.Convert.ToString(C.Data[0], 16), Kind = "C", Theme = Blocks.Len(C.Id).ToString() };
						}
						CMapAssociate.Child = CMapTheme.SortLstC();
					}
					CAssociate.Child = CMapAssociate;
				}
				return CRCC;
			}
			catch (Exception ex)
			{
				// Only the message of the caught exception is kept; its type and stack trace are
				// not passed on.
				throw new Exception("Error RCC.MapRCC " + ex.Message);
			}
			finally
			{
				ResetBusy();
			}
		}

		/// <summary>
		/// Tallies the Associate tree reached from position 0 of the reader returned by
		/// _CkbAssociate. Theme is a decimal counter of visited A and R entries, and AddAsInt
		/// records each nonzero count of L entries. C children are descended into but not counted.
		/// For example, two top-level A entries with 3 and 0 L entries and nothing below them give
		/// Theme "2" and a single AddAsInt(3).
		/// </summary>
		private static TORRORIO.TreeNode _CountL_Associate(TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbRcc = _CkbAssociate(rcc);
			TORRORIO.TreeNode CLstCount = new TORRORIO.TreeNode { text = "Associate", Kind = "LstCountL", Theme = "0" };
			TORRORIO.TreeNode CLstAssociate = ckbRcc.GetLstPos(0);
			foreach (TORRORIO.TreeNode.Neuron A in CLstAssociate.LstA)
			{
				int L = ckbRcc.GetLstPosL(A.Position2).LstL.Count;
				if (L > 0)
				{
					CLstCount.AddAsInt(L);
				}
				// The counter is kept as text, so each visit parses it, adds one, and writes it
				// back as a string.
				CLstCount.Theme = System.Convert.ToString((System.Convert.ToInt32(CLstCount.Theme) + 1));
				_CountL(CLstCount, ckbRcc, A.Position2);
			}
			foreach (TORRORIO.TreeNode.RawAttribute R in CLstAssociate.LstR)
			{
				int L = ckbRcc.GetLstPosL(R.Position4).LstL.Count;
				if (L > 0)
				{
					CLstCount.AddAsInt(L);
				}
				CLstCount.Theme = System.Convert.ToString((System.Convert.ToInt32(CLstCount.Theme) + 1));
				_CountL(CLstCount, ckbRcc, R.Position4);
			}
			foreach (TORRORIO.TreeNode C in CLstAssociate.LstC)
			{
				// C entries only lead deeper. They add nothing to Theme and have no L count taken.
				_CountL(CLstCount, ckbRcc, C.Id);
			}
			return CLstCount.SortLstCAsInt();
		}

		/// <summary>
		/// Recursive step of _CountL_Associate that applies the same counting rules below position
		/// p. It adds to the same CLstCountL, so the totals cover the whole subtree.
		/// </summary>
		private static void _CountL(TORRORIO.TreeNode CLstCountL, TORRORIO.AttributeReader ckb, long p)
		{
			TORRORIO.TreeNode CLstAssociate = ckb.GetLstPos(p);
			foreach (TORRORIO.TreeNode.Neuron A in CLstAssociate.LstA)
			{
				int L = ckb.GetLstPosL(A.Position2).LstL.Count;
				if (L > 0)
				{
					CLstCountL.AddAsInt(L);
				}
				CLstCountL.Theme = System.Convert.ToString((System.Convert.ToInt32(CLstCountL.Theme) + 1));
				_CountL(CLstCountL, ckb, A.Position2);
			}
			foreach (TORRORIO.TreeNode.RawAttribute R in CLstAssociate.LstR)
			{
				int L = ckb.GetLstPosL(R.Position4).LstL.Count;
				if (L > 0)
				{
					CLstCountL.AddAsInt(L);
				}
				CLstCountL.Theme = System.Convert.ToString((System.Convert.ToInt32(CLstCountL.Theme) + 1));
				_CountL(CLstCountL, ckb, R.Position4);
			}
			foreach (TORRORIO.TreeNode C in CLstAssociate.LstC)
			{
				_CountL(CLstCountL, ckb, C.Id);
			}
		}

		/// <summary>
		/// Returns a new AssociateIndex built from the byte form of this store's Blocks, under the
		/// same busy bracket and error wrapping as MapRCC.
		/// </summary>
		public TORRORIO.AssociateIndex GetRCC()
		{
			try
			{
				SetBusy();
				return new TORRORIO.AssociateIndex(Blocks.ToByteArray());
			}
			catch (Exception ex)
			{
				throw new Exception("Error RCC.GetRCC " + ex.Message);
			}
			finally
			{
				ResetBusy();
			}
		}

		/// <summary>
		/// Overwrites this store's Blocks, from offset 0, with the byte form of rcc's Blocks. A
		/// null rcc fails inside the try and comes out as a SetRCC error.
		/// </summary>
		public void SetRCC(AssociateIndex rcc)
		{
			try
			{
				SetBusy();
				Blocks.Set(rcc.Blocks.ToByteArray(), 0);
			}
			catch (Exception ex)
			{
				throw new Exception("Error RCC.SetRCC " + ex.Message);
			}
			finally
			{
				ResetBusy();
			}
		}

		// Theme
		private static long _AddTheme(string theme, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			TORRORIO.TreeNode CLstTheme = ckbAssociate.GetLst(0);
			foreach (TORRORIO.TreeNode CTheme in CLstTheme.LstC)
			{
				if (CTheme.text == theme)
				{
					return CTheme.Id;
				}
			}
			long pTheme = ckbAssociate.Add(new TORRORIO.TreeNode { text = theme, Kind = "Theme" }, 0);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
			return pTheme;
		}

		/// <summary>
		/// Same as the one-argument version, but stores note in the new theme's Theme field. When
		/// the theme already exists, its note is left unchanged.
		/// </summary>
		private static long _AddTheme(string theme, string note, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			TORRORIO.TreeNode CLstTheme = ckbAssociate.GetLst(0);
			foreach (TORRORIO.TreeNode CTheme in CLstTheme.LstC)
			{
				if (CTheme.text == theme)
				{
					return CTheme.Id;
				}
			}
			long pTheme = ckbAssociate.Add(new TORRORIO.TreeNode { text = theme, Kind = "Theme", Theme = note }, 0);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
			return pTheme;
		}

		/// <summary>
		/// Deletes every theme whose text equals theme, writing the section back after each
		/// deletion. The loop runs over the list read before any deletion, and a missing name does
		/// nothing.
		/// </summary>
		private static void _DeleteTheme(string theme, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			TORRORIO.TreeNode CLstTheme = ckbAssociate.GetLst(0);
			foreach (TORRORIO.TreeNode CTheme in CLstTheme.LstC)
			{
				if (CTheme.text == theme)
				{
					ckbAssociate.Delete(0, CTheme.Id);
					_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
				}
			}
		}

		/// <summary>
		/// Renames by reading the whole theme node, changing its text, deleting the old node and
		/// adding the copy back under position 0. The theme's Id afterward is whatever position Add
		/// assigns, not the old CTheme.Id. new_theme is not checked against existing names.
		/// </summary>
		private static void _RenameTheme(string old_theme, string new_theme, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			TORRORIO.TreeNode CLstTheme = ckbAssociate.GetLst(0);
			foreach (TORRORIO.TreeNode CTheme in CLstTheme.LstC)
			{
				if (CTheme.text == old_theme)
				{
					TORRORIO.TreeNode CThemeNew = (TORRORIO.TreeNode)ckbAssociate.Read(CTheme.Id);
					CThemeNew.text = new_theme;
					ckbAssociate.Delete(0, CTheme.Id);
					ckbAssociate.Add(CThemeNew, 0);
					_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
				}
			}
		}

		/// <summary>
		/// Same delete-and-add rename, but also replaces the theme's note with new_note.
		/// </summary>
		private static void _RenameTheme(string old_theme, string new_theme, string new_note, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			TORRORIO.TreeNode CLstTheme = ckbAssociate.GetLst(0);
			foreach (TORRORIO.TreeNode CTheme in CLstTheme.LstC)
			{
				if (CTheme.text == old_theme)
				{
					TORRORIO.TreeNode CThemeNew = (TORRORIO.TreeNode)ckbAssociate.Read(CTheme.Id);
					CThemeNew.text = new_theme;
					CThemeNew.Theme = new_note;
					ckbAssociate.Delete(0, CTheme.Id);
					ckbAssociate.Add(CThemeNew, 0);
					_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
				}
			}
		}

		/// <summary>
		/// Returns the list at position 0 of the Associate section, whose LstC children are the
		/// themes.
		/// </summary>
		private static TORRORIO.TreeNode _LstTheme(TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			return ckbAssociate.GetLst(0);
		}

		/// <summary>
		/// Returns a theme's whole subtree as a standalone byte form, built with the Associate
		/// section's mode, or null if no theme has that text. _AddTheme(byte[], rcc) accepts the
		/// same byte form.
		/// </summary>
		private static byte[] _GetTheme(string theme, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			TORRORIO.TreeNode CLstTheme = ckbAssociate.GetLst(0);
			foreach (TORRORIO.TreeNode CTheme in CLstTheme.LstC)
			{
				if (CTheme.text == theme)
				{
					return new TORRORIO.AttributeReader(ckbAssociate.Get(CTheme.Id), (ushort)ckbAssociate.GetMode()).ToByteArray();
				}
			}
			return null;
		}

		/// <summary>
		/// Adds the payload of a byte-form theme under position 0 and writes the section back. No
		/// name check is done, so adding a theme whose name already exists gives two themes with
		/// that name.
		/// </summary>
		private static void _AddTheme(byte[] baTheme, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			TORRORIO.AttributeReader ckbTheme = new TORRORIO.AttributeReader(baTheme);
			ckbAssociate.Add(ckbTheme.ToPayload(), 0);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}

		/// <summary>
		/// Returns the id for (X, Y), creating it when needed. If XYId already has the pair, the
		/// stored id is returned and nothing is added; pos then holds that id, not a position.
		/// Otherwise R is added under Crypt, the next id is taken, and IdPos and then XYId are
		/// updated, each of them written back to Blocks.
		/// </summary>
		private static long _AddToCrypt(TORRORIO.TreeNode.RawAttribute R, long X, long Y, TORRORIO.AssociateIndex rcc)
		{
			long pos = _SearchXYId(X, Y, rcc);
			if (pos != -1)
			{
				return pos;
			}
			pos = rcc.Blocks.Add(R, _PositionCrypt(rcc.Blocks));
			long id = _NextId(rcc);
			_SetIdPos(id, pos, rcc);
			_SetXYId(X, Y, id, rcc);
			return id;
		}

		/// <summary>
		/// Same as the RawAttribute version, but stores a Neuron entry under Crypt.
		/// </summary>
		private static long _AddToCrypt(TORRORIO.TreeNode.Neuron A, long X, long Y, TORRORIO.AssociateIndex rcc)
		{
			long pos = _SearchXYId(X, Y, rcc);
			if (pos != -1)
			{
				return pos;
			}
			pos = rcc.Blocks.Add(A, _PositionCrypt(rcc.Blocks));
			long id = _NextId(rcc);
			_SetIdPos(id, pos, rcc);
			_SetXYId(X, Y, id, rcc);
			return id;
		}

		/// <summary>
		/// Reserves space for R with ReserveR instead of adding it. The variable names are swapped
		/// compared with _AddToCrypt: id holds the position ReserveR returns and pos holds the new
		/// id, which is what gets returned.
		/// </summary>
		private static long _ReserveToCrypt(TORRORIO.TreeNode.RawAttribute R, long X, long Y, TORRORIO.AssociateIndex rcc)
		{
			long pos = _SearchXYId(X, Y, rcc);
			if (pos != -1)
			{
				return pos;
			}
			long id = rcc.Blocks.ReserveR(R, _PositionCrypt(rcc.Blocks));
			pos = _NextId(rcc);
			_SetIdPos(pos, id, rcc);
			_SetXYId(X, Y, pos, rcc);
			return pos;
		}

		/// <summary>
		/// Reader-based form of _AddToCrypt. The Crypt entry and the id counter still go straight
		/// into Blocks, but the IdPos and XYId changes stay in the readers passed in until the
		/// caller writes them back, for example with the byte-array _SetIdPos and _SetXYId
		/// overloads.
		/// </summary>
		public static long _AddToCrypt(TORRORIO.TreeNode.RawAttribute R, long X, long Y, TORRORIO.AttributeReader ckbIdPos, TORRORIO.AttributeReader ckbXYId, TORRORIO.AssociateIndex rcc)
		{
			long pos = _SearchXYId(X, Y, ckbXYId);
			if (pos != -1)
			{
				return pos;
			}
			pos = rcc.Blocks.Add(R, _PositionCrypt(rcc.Blocks));
			long id = _NextId(rcc);
			_SetIdPos(id, pos, ckbIdPos);
			_SetXYId(X, Y, id, ckbXYId);
			return id;
		}

		/// <summary>
		/// Reader-based Neuron form; the same write-back duty falls on the caller.
		/// </summary>
		public static long _AddToCrypt(TORRORIO.TreeNode.Neuron A, long X, long Y, TORRORIO.AttributeReader ckbIdPos, TORRORIO.AttributeReader ckbXYId, TORRORIO.AssociateIndex rcc)
		{
			long pos = _SearchXYId(X, Y, ckbXYId);
			if (pos != -1)
			{
				return pos;
			}
			pos = rcc.Blocks.Add(A, _PositionCrypt(rcc.Blocks));
			long id = _NextId(rcc);
			_SetIdPos(id, pos, ckbIdPos);
			_SetXYId(X, Y, id, ckbXYId);
			return id;
		}

		/// <summary>
		/// Reader-based form of _ReserveToCrypt, with the same swapped use of id and pos.
		/// </summary>
		public static long _ReserveToCrypt(TORRORIO.TreeNode.RawAttribute R, long X, long Y, TORRORIO.AttributeReader ckbIdPos, TORRORIO.AttributeReader ckbXYId, TORRORIO.AssociateIndex rcc)
		{
			long pos = _SearchXYId(X, Y, ckbXYId);
			if (pos != -1)
			{
				return pos;
			}
			long id = rcc.Blocks.ReserveR(R, _PositionCrypt(rcc.Blocks));
			pos = _NextId(rcc);
			_SetIdPos(pos, id, ckbIdPos);
			_SetXYId(X, Y, pos, ckbXYId);
			return pos;
		}

		/// <summary>
		/// Looks up the id's position in IdPos and reads the full entry there. Returns null when
		/// the id has no recorded position.
		/// </summary>
		private static object _ReadFromCrypt(long id, TORRORIO.AssociateIndex rcc)
		{
			long pos = _GetIdPos(id, rcc);
			if (pos == -1)
			{
				return null;
			}
			return rcc.Blocks.Read(pos);
		}

		/// <summary>
		/// Same id lookup as _ReadFromCrypt, but reads the entry with ReadAttrWithout_b.
		/// </summary>
		private static object _ReadAttrWithout_bFromCrypt(long id, TORRORIO.AssociateIndex rcc)
		{
			long pos = _GetIdPos(id, rcc);
			if (pos == -1)
			{
				return null;
			}
			return rcc.Blocks.ReadAttrWithout_b(pos);
		}

		/// <summary>
		/// Same lookup done against a caller-held IdPos reader, so it sees changes to that reader
		/// that have not been written back yet.
		/// </summary>
		public static object _ReadAttrWithout_bFromCrypt(long id, TORRORIO.AttributeReader ckbIdPos, TORRORIO.AssociateIndex rcc)
		{
			long pos = _GetIdPos(id, ckbIdPos);
			if (pos == -1)
			{
				return null;
			}
			return rcc.Blocks.ReadAttrWithout_b(pos);
		}

		/// <summary>
		/// Finds the associate path that matches mask_content under Crypt and collects everything
		/// below it into a fresh node. If no path matches, the node is returned empty.
		/// </summary>
		private static TORRORIO.TreeNode _GetLstCryptByMask(byte[] mask_content, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.TreeNode CLstAssociate = new TORRORIO.TreeNode();
			long lA_Id = _SearchAssociate(_PositionCrypt(rcc.Blocks), mask_content, rcc.Blocks);
			if (lA_Id != -1)
			{
				_AllAssociate(lA_Id, new List<byte>(), CLstAssociate, rcc.Blocks);
			}
			return CLstAssociate;
		}

		// IdPos
		private static void _SetIdPos(long id, long pos, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbIdPos = new TORRORIO.AttributeReader(_GetIdPos(rcc.Blocks));
			long p_Id = _AddAssociate(0, TORRORIO.TreeNode.LongToBA(id), ckbIdPos);
			TORRORIO.TreeNode CLstAssociate = ckbIdPos.GetLst(p_Id);
			if (CLstAssociate.LstL.Count > 0)
			{
				if (TORRORIO.TreeNode.LstByteToLong(CLstAssociate.LstL[0].Payload as List<byte>) == pos)
				{
					return;
				}
				if (CLstAssociate.LstL.Count > 0)
				{
					CLstAssociate.LstL.Reverse();
					foreach (TORRORIO.TreeNode.ListNode L in CLstAssociate.LstL)
					{
						ckbIdPos.Delete(p_Id, L.Position3);
					}
				}
			}
			ckbIdPos.Add(new TORRORIO.TreeNode.ListNode { Payload = TORRORIO.TreeNode.LongToLstByte(pos) }, p_Id);
			_SetIdPos(ckbIdPos.ToByteArray(), rcc.Blocks);
		}

		/// <summary>
		/// Returns the position held in the first L entry under the id's key. Returns -1 when the
		/// key is missing or has no L entry.
		/// </summary>
		private static long _GetIdPos(long id, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbIdPos = new TORRORIO.AttributeReader(_GetIdPos(rcc.Blocks));
			long p_Id = _SearchAssociate(0, TORRORIO.TreeNode.LongToBA(id), ckbIdPos);
			if (p_Id == -1)
			{
				return -1;
			}
			TORRORIO.TreeNode CLstAssociate = ckbIdPos.GetLst(p_Id);
			if (CLstAssociate.LstL.Count > 0)
			{
				return TORRORIO.TreeNode.LstByteToLong(CLstAssociate.LstL[0].Payload as List<byte>);
			}
			return -1;
		}

		// IdPos, Without RCC
		private static void _SetIdPos(long id, long pos, TORRORIO.AttributeReader ckbIdPos)
		{
			long p_Id = _AddAssociate(0, TORRORIO.TreeNode.LongToBA(id), ckbIdPos);
			TORRORIO.TreeNode CLstAssociate = ckbIdPos.GetLst(p_Id);
			if (CLstAssociate.LstL.Count > 0)
			{
				if (TORRORIO.TreeNode.LstByteToLong(CLstAssociate.LstL[0].Payload as List<byte>) == pos)
				{
					return;
				}
				if (CLstAssociate.LstL.Count > 0)
				{
					CLstAssociate.LstL.Reverse();
					foreach (TORRORIO.TreeNode.ListNode L in CLstAssociate.LstL)
					{
						ckbIdPos.Delete(p_Id, L.Position3);
					}
				}
			}
			ckbIdPos.Add(new TORRORIO.TreeNode.ListNode { Payload = TORRORIO.TreeNode.LongToLstByte(pos) }, p_Id);
		}

		/// <summary>
		/// Reader-based lookup. It sees pending edits in ckbIdPos and returns -1 in the same cases
		/// as the store-based version.
		/// </summary>
		private static long _GetIdPos(long id, TORRORIO.AttributeReader ckbIdPos)
		{
			long p_Id = _SearchAssociate(0, TORRORIO.TreeNode.LongToBA(id), ckbIdPos);
			if (p_Id == -1)
			{
				return -1;
			}
			TORRORIO.TreeNode CLstAssociate = ckbIdPos.GetLst(p_Id);
			if (CLstAssociate.LstL.Count > 0)
			{
				return TORRORIO.TreeNode.LstByteToLong(CLstAssociate.LstL[0].Payload as List<byte>);
			}
			return -1;
		}

		// XYId
		private static void _SetXYId(long X, long Y, long id, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbXYId = new TORRORIO.AttributeReader(_GetXYId(rcc.Blocks));
			List<byte> lb_Y = TORRORIO.TreeNode.LongToLstByte(Y);
			List<byte> lb_Id = TORRORIO.TreeNode.LongToLstByte(id);
			ckbXYId.Add(
					new TORRORIO.TreeNode.ListNode
					{
						Payload =
							new List<List<byte>> { lb_Y, lb_Id }
					}
					,
					_AddAssociate(0, TORRORIO.TreeNode.LongToBA(X), ckbXYId)
			);
			_SetXYId(ckbXYId.ToByteArray(), rcc.Blocks);
		}

		/// <summary>
		/// Returns the L entries under key X, read from either a RawAttribute or a Neuron node.
		/// Returns an empty list when X has no key.
		/// </summary>
		private static List<TORRORIO.TreeNode.ListNode> _GetXYId(long X, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbXYId = new TORRORIO.AttributeReader(_GetXYId(rcc.Blocks));
			long p_A_X = _SearchAssociate(0, TORRORIO.TreeNode.LongToBA(X), ckbXYId);
			if (p_A_X == -1)
			{
				return new List<TORRORIO.TreeNode.ListNode> { };
			}
			if (ckbXYId.Read(p_A_X) is TORRORIO.TreeNode.RawAttribute)
			{
				return (ckbXYId.Read(p_A_X) as TORRORIO.TreeNode.RawAttribute).Leaves;
			}
			return (ckbXYId.Read(p_A_X) as TORRORIO.TreeNode.Neuron).Leaves;
		}

		// XYId, Without RCC
		private static void _SetXYId(long X, long Y, long id, TORRORIO.AttributeReader ckbXYId)
		{
			List<byte> lb_Y = TORRORIO.TreeNode.LongToLstByte(Y);
			List<byte> lb_Id = TORRORIO.TreeNode.LongToLstByte(id);
			ckbXYId.Add(
					new TORRORIO.TreeNode.ListNode
					{
						Payload =
							new List<List<byte>> { lb_Y, lb_Id }
					}
					,
					_AddAssociate(0, TORRORIO.TreeNode.LongToBA(X), ckbXYId)
			);
		}

		private static List<TORRORIO.TreeNode.ListNode> _GetXYId(long X, TORRORIO.AttributeReader ckbXYId)
		{
			long p_A_X = _SearchAssociate(0, TORRORIO.TreeNode.LongToBA(X), ckbXYId);
			if (p_A_X == -1)
			{
				return new List<TORRORIO.TreeNode.ListNode> { };
			}
			if (ckbXYId.Read(p_A_X) is TORRORIO.TreeNode.RawAttribute)
			{
				return (ckbXYId.Read(p_A_X) as TORRORIO.TreeNode.RawAttribute).Leaves;
			}
			return (ckbXYId.Read(p_A_X) as TORRORIO.TreeNode.Neuron).Leaves;
		}

		/// <summary>
		/// Scans the pairs under X in stored order and returns the id of the first one whose Y
		/// matches. Returns -1 when none does.
		/// </summary>
		private static long _SearchXYId(long X, long Y, TORRORIO.AssociateIndex rcc)
		{
			List<TORRORIO.TreeNode.ListNode> lstXY = _GetXYId(X, rcc);
			foreach (TORRORIO.TreeNode.ListNode L in lstXY)
			{
				if (TORRORIO.TreeNode.LstByteToLong((L.Payload as List<List<byte>>)[0]) == Y)
				{
					return TORRORIO.TreeNode.LstByteToLong((L.Payload as List<List<byte>>)[1]);
				}
			}
			return -1;
		}

		/// <summary>
		/// Same scan against a caller-held XYId reader.
		/// </summary>
		public static long _SearchXYId(long X, long Y, TORRORIO.AttributeReader ckbXYId)
		{
			List<TORRORIO.TreeNode.ListNode> lstXY = _GetXYId(X, ckbXYId);
			foreach (TORRORIO.TreeNode.ListNode L in lstXY)
			{
				if (TORRORIO.TreeNode.LstByteToLong((L.Payload as List<List<byte>>)[0]) == Y)
				{
					return TORRORIO.TreeNode.LstByteToLong((L.Payload as List<List<byte>>)[1]);
				}
			}
			return -1;
		}

		/// <summary>
		/// The id counter is stored as text at position 0 of Blocks and read as hex. The method
		/// returns the current value and stores the value plus one as 16 zero-padded hex digits, so
		/// "00000000000000ff" returns 255 and leaves "0000000000000100".
		/// </summary>
		private static long _NextId(TORRORIO.AssociateIndex rcc)
		{
			long n = Convert.ToInt64(rcc.Blocks.Read_l(0), 16);
			rcc.Blocks.RewriteCl(0, Convert.ToString((n + 1), 16).PadLeft(16, '0'));
			return n;
		}

		// Associate
		private static TORRORIO.TreeNode _AllAssociate(string theme, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.TreeNode CLstAssociate = new TORRORIO.TreeNode { text = theme, Kind = "LstAssociate" };
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			long p = -1;
			foreach (TORRORIO.TreeNode CTheme in ckbAssociate.GetLst(0).LstC)
			{
				if (CTheme.text == theme)
				{
					p = CTheme.Id;
					break;
				}
			}
			if (p == -1)
			{
				throw new Exception("Error _AllAssociate(theme, rcc) theme=" + theme);
			}
			_AllAssociate(p, new List<byte> { }, CLstAssociate, ckbAssociate);
			return CLstAssociate;
		}

		/// <summary>
		/// Same theme lookup, but keeps only associates that pass the contains filter of the
		/// recursive overload.
		/// </summary>
		private static TORRORIO.TreeNode _AllAssociateByContains(string theme, byte[] contains, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.TreeNode CLstAssociate = new TORRORIO.TreeNode { text = theme, Kind = "LstAssociate" };
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			long p = -1;
			foreach (TORRORIO.TreeNode CTheme in ckbAssociate.GetLst(0).LstC)
			{
				if (CTheme.text == theme)
				{
					p = CTheme.Id;
					break;
				}
			}
			if (p == -1)
			{
				throw new Exception("Error _AllAssociate(theme, rcc) theme=" + theme);
			}
			_AllAssociateByContains(p, contains, new List<byte> { }, CLstAssociate, ckbAssociate);
			return CLstAssociate;
		}

		/// <summary>
		/// Same theme lookup, with the mask filter of the recursive overload.
		/// </summary>
		private static TORRORIO.TreeNode _AllAssociateByMask(string theme, string mask, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.TreeNode CLstAssociate = new TORRORIO.TreeNode { text = theme, Kind = "LstAssociate" };
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			long p = -1;
			foreach (TORRORIO.TreeNode CTheme in ckbAssociate.GetLst(0).LstC)
			{
				if (CTheme.text == theme)
				{
					p = CTheme.Id;
					break;
				}
			}
			if (p == -1)
			{
				throw new Exception("Error _AllAssociate(theme, rcc) theme=" + theme);
			}
			_AllAssociateByMask(p, mask, new List<byte> { }, CLstAssociate, ckbAssociate);
			return CLstAssociate;
		}

		/// <summary>
		/// Same theme lookup, gathering results through the recursive _LstAllAssociate.
		/// </summary>
		private static TORRORIO.TreeNode _LstAllAssociate(string theme, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.TreeNode CLstAssociate = new TORRORIO.TreeNode { text = theme, Kind = "LstAssociate" };
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			long p = -1;
			foreach (TORRORIO.TreeNode CTheme in ckbAssociate.GetLst(0).LstC)
			{
				if (CTheme.text == theme)
				{
					p = CTheme.Id;
					break;
				}
			}
			if (p == -1)
			{
				throw new Exception("Error _LstAllAssociate(theme, rcc) theme=" + theme);
			}
			_LstAllAssociate(p, new List<byte> { }, CLstAssociate, ckbAssociate);
			return CLstAssociate;
		}

		/// <summary>
		/// Looks up associate under the theme and lists what lies below it. A missing theme throws,
		/// but a missing associate just returns the node empty. The node's Data holds the associate
		/// that was asked for.
		/// </summary>
		private static TORRORIO.TreeNode _LstAllAssociate(string theme, byte[] associate, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.TreeNode CLstAssociate = new TORRORIO.TreeNode { text = theme, Kind = "LstAssociate", Data = associate };
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			long p = -1;
			foreach (TORRORIO.TreeNode CTheme in ckbAssociate.GetLst(0).LstC)
			{
				if (CTheme.text == theme)
				{
					p = CTheme.Id;
					break;
				}
			}
			if (p == -1)
			{
				throw new Exception("Error _LstAllAssociate(theme, associate, rcc) theme=" + theme);
			}
			long lst_p = _SearchAssociate(p, associate, ckbAssociate);
			if (lst_p != -1)
			{
				_LstAllAssociate(lst_p, new List<byte> { }, CLstAssociate, ckbAssociate);
			}
			return CLstAssociate;
		}

		// _Associate
		private static List<long> _AssociateToCrypt(TORRORIO.TreeNode CLstContent, TORRORIO.AssociateIndex rcc)
		{
			List<long> LstLId = new List<long> { };
			// LstLCrypt is set to null at the start, and again whenever a new id is stored.
			rcc.LstLCrypt = null;
			long p_Crypt = _PositionCrypt(rcc.Blocks);
			long lId = 0;
			foreach (TORRORIO.TreeNode CContent in CLstContent.LstContent("Content"))
			{
				long p_Cnt = _AddAssociate(p_Crypt, CContent.Data, rcc.Blocks);
				TORRORIO.TreeNode CLstCntL = rcc.Blocks.GetLstL(p_Cnt);
				if (CLstCntL.LstL.Count == 0)
				{
					rcc.LstLCrypt = null;
					rcc.Blocks.Add(Utl_IdToL(lId = _NextId(rcc)), p_Cnt);
				}
				else
				{
					lId = Utl_LtoLstId(CLstCntL.LstL[0])[0];
				}
				LstLId.Add(lId);
			}
			return LstLId;
		}

		/// <summary>
		/// Assigns ids to the contents under Crypt, then records them as one group under theme and
		/// associate through the theme-name overload of _AssociateGroupId.
		/// </summary>
		private static void _Associate(string theme, byte[] associate, TORRORIO.TreeNode CGroupContent, TORRORIO.AssociateIndex rcc)
		{
			List<long> LstLId = _AssociateToCrypt(CGroupContent, rcc);
			_AssociateGroupId(theme, associate, LstLId, rcc);
		}

		/// <summary>
		/// Replaces the group stored under theme and associate. Unlike _IsAssociate and
		/// _ClearAssociate, a missing theme is created. The old group is cleared before the new ids
		/// are grouped, so no old members remain. Crypt and id-counter changes go straight into
		/// Blocks, while the theme add, the clear and the regrouping stay in the reader until the
		/// single write-back at the end.
		/// </summary>
		private static void _ReAssociate(string theme, byte[] associate, TORRORIO.TreeNode CGroupContent, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			long p = -1;
			foreach (TORRORIO.TreeNode CTheme in ckbAssociate.GetLst(0).LstC)
			{
				if (CTheme.text == theme)
				{
					p = CTheme.Id;
					break;
				}
			}
			if (p == -1)
			{
				p = ckbAssociate.Add(new TORRORIO.TreeNode { text = theme, Kind = "Theme" }, 0);
			}
			_ClearAssociate(p, associate, ckbAssociate);
			List<long> LstLId = new List<long> { };
			rcc.LstLCrypt = null;
			long p_Crypt = _PositionCrypt(rcc.Blocks);
			long lId = 0;
			foreach (TORRORIO.TreeNode CContent in CGroupContent.LstContent("Content"))
			{
				long p_Cnt = _AddAssociate(p_Crypt, CContent.Data, rcc.Blocks);
				TORRORIO.TreeNode CLstCntL = rcc.Blocks.GetLstL(p_Cnt);
				if (CLstCntL.LstL.Count == 0)
				{
					rcc.LstLCrypt = null;
					rcc.Blocks.Add(Utl_IdToL(lId = _NextId(rcc)), p_Cnt);
				}
				else
				{
					lId = Utl_LtoLstId(CLstCntL.LstL[0])[0];
				}
				LstLId.Add(lId);
			}
			_AssociateGroupId(p, associate, LstLId, ckbAssociate);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}

		/// <summary>
		/// Tells whether associate is recorded under the named theme. Throws if the theme does not
		/// exist.
		/// </summary>
		private static bool _IsAssociate(string theme, byte[] associate, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			long p = -1;
			foreach (TORRORIO.TreeNode CTheme in ckbAssociate.GetLst(0).LstC)
			{
				if (CTheme.text == theme)
				{
					p = CTheme.Id;
					break;
				}
			}
			if (p == -1)
			{
				throw new Exception("Error _IsAssociate(theme, associate, rcc) theme=" + theme);
			}
			return _IsAssociate(p, associate, ckbAssociate);
		}

		/// <summary>
		/// Removes the associate entry under the named theme and writes the section back. Throws if
		/// the theme does not exist.
		/// </summary>
		private static void _ClearAssociate(string theme, byte[] associate, TORRORIO.AssociateIndex rcc)
		{
			TORRORIO.AttributeReader ckbAssociate = new TORRORIO.AttributeReader(_GetAssociate(rcc.Blocks));
			long p = -1;
			foreach (TORRORIO.TreeNode CTheme in ckbAssociate.GetLst(0).LstC)
			{
				if (CTheme.text == theme)
				{
					p = CTheme.Id;
					break;
				}
			}
			if (p == -1)
			{
				throw new Exception("Error _ClearAssociate(theme, associate, rcc) theme=" + theme);
			}
			_ClearAssociate(p, associate, ckbAssociate);
			_SetAssociate(ckbAssociate.ToByteArray(), rcc.Blocks);
		}
	}
}
