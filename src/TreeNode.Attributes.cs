/*
 * Builds the element types that hang under a TreeNode, a set of static byte, bit, number and
 * string helpers, and the layout of the AttributeReader mode word. Neuron and RawAttribute each
 * own four lists: child TreeNodes, Neurons, RawAttributes and ListNodes. These lists can be
 * replaced, appended to, aliased from another node through ListSource, or deep-copied, while a
 * ListNode carries a single payload object. The layer accessors read fixed slots of a List<float>
 * payload: a Neuron keeps input, output, sigma and Temperature in its first leaf, and a
 * RawAttribute keeps one weight and delta per leaf. AttributeReader packs four 4-bit fields into a
 * ushort mode and writes that word to its stream after any root it is given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.IO;

public partial class TORRORIO
{
			public sealed partial class TreeNode
			{
						/// <summary>
						/// A tree element with a free Value, a Position2 number and four lists; its
						/// layer accessors treat Leaves[0] as a List&lt;float&gt; with at least
						/// four slots.
						/// </summary>
						public sealed class Neuron
						{
									/// <summary>
									/// Starts at -1 and is carried over by Copy; nothing else in
									/// this class reads or changes it.
									/// </summary>
									public long Position2 = -1;
									/// <summary>
									/// Each list starts empty and the public setters refuse null,
									/// so a fresh Neuron can be appended to at once.
									/// </summary>
									private List<TreeNode> childList = new List<TreeNode> ();
									private List<TreeNode.Neuron> attributeList = new List<TreeNode.Neuron> ();
									private List<TreeNode.RawAttribute> referenceList = new List<TreeNode.RawAttribute> ();
									private List<TreeNode.ListNode> leafList = new List<TreeNode.ListNode> ();
				
									public Neuron ()
									{
				
									}
				
									public object Value { set; get; }

									/// <summary>
									/// Write-only: points all four fields at the very list objects
									/// of the given TreeNode, Neuron or RawAttribute rather than
									/// copying them, so later additions through either node are
									/// seen by both. A null value or any other type leaves the
									/// lists untouched.
									/// </summary>
									public object ListSource {
												set { 
															if (value != null) {
																		if (value is TreeNode) {
																					childList = (value as TreeNode).LstC;
																					attributeList = (value as TreeNode).LstA;
																					referenceList = (value as TreeNode).LstR;
																					leafList = (value as TreeNode).LstL;
																		}
																		if (value is TreeNode.Neuron) {
																					childList = (value as TreeNode.Neuron).Children;
																					attributeList = (value as TreeNode.Neuron).Attributes;
																					referenceList = (value as TreeNode.Neuron).References;
																					leafList = (value as TreeNode.Neuron).Leaves;
																		}
																		if (value is TreeNode.RawAttribute) {
																					childList = (value as TreeNode.RawAttribute).Children;
																					attributeList = (value as TreeNode.RawAttribute).Attributes;
																					referenceList = (value as TreeNode.RawAttribute).References;
																					leafList = (value as TreeNode.RawAttribute).Leaves;
																		}
															}
												}
									}
			
									/// <summary>
									/// A non-null list replaces the field and is shared with the
									/// caller, not copied; null is ignored, so the field keeps its
									/// current list.
									/// </summary>
									public List<TORRORIO.TreeNode> Children {
												get {
															return childList;
												}
												set { 
															if (value != null) {
																		childList = value;
															}
												}
									}
									/// <summary>
									/// Write-only append: `n.AddChild = c` adds c to Children, and
									/// a null c is skipped. AddAttribute, AddReference and AddLeaf
									/// below follow the same pattern for their lists.
									/// </summary>
									public TORRORIO.TreeNode AddChild {
												set { 
															if (value != null) {
																		Children.Add (value);
															}
												}
									}
									public List<TORRORIO.TreeNode.Neuron> Attributes {
												get {
															return attributeList;
												}
												set { 
															if (value != null) {
																		attributeList = value;
															}
												}
									}
									public TORRORIO.TreeNode.Neuron AddAttribute {
												set { 
															if (value != null) {
																		Attributes.Add (value);
															}
												}
									}
									public List<TORRORIO.TreeNode.RawAttribute> References {
												get {
															return referenceList;
												}
												set { 
															if (value != null) {
																		referenceList = value;
															}
												}
									}
									public TORRORIO.TreeNode.RawAttribute AddReference {
												set { 
															if (value != null) {
																		References.Add (value);
															}
												}
									}
									public List<TORRORIO.TreeNode.ListNode> Leaves {
												get {
															return leafList;
												}
												set { 
															if (value != null) {
																		leafList = value;
															}
												}
									}
									public TORRORIO.TreeNode.ListNode AddLeaf {
												set { 
															if (value != null) {
																		Leaves.Add (value);
															}
												}
									}

			
									/// <summary>
									/// Unsigned integers print as lowercase hex with no prefix,
									/// e.g. a byte 255 gives "ff". Byte arrays and strings longer
									/// than 100 print only their length, so a 300-byte array gives
									/// "300"; shorter arrays use the BitConverter form such as
									/// "0A-FF". Any other type prints its type name.
									/// </summary>
									public override string ToString ()
									{
												if (Value == null) {
															return "null";
												}
												if (Value is byte) {
															return Convert.ToString ((byte)Value, 16);
												}
												if (Value is ushort) {
															return Convert.ToString ((ushort)Value, 16);
												}
												if (Value is uint) {
															return Convert.ToString ((uint)Value, 16);
												}
												if (Value is ulong) {
															// The ulong is reinterpreted as long;
															// Convert.ToString on a negative long emits its
															// 64-bit two's complement in hex, so ulong.MaxValue
															// still prints as sixteen 'f' digits.
															return Convert.ToString ((long)(ulong)Value, 16);
												}
												if (Value is byte[]) {
															if ((Value as byte[]).Length > 100) {
																		return (Value as byte[]).Length.ToString ();
															}
															return BitConverter.ToString ((byte[])Value);
												}
												if (Value is string) {
															if ((Value as string).Length > 100) {
																		return (Value as string).Length.ToString ();
															}
															return Value as string;
												}
												return Value.GetType ().ToString ();
									}

									/// <summary>
									/// Clears the lists in place, so when they are shared through
									/// ListSource or a list setter, every holder sees them emptied.
									/// </summary>
									public void ClearLst ()
									{
												Children.Clear ();
												Attributes.Clear ();
												References.Clear ();
												Leaves.Clear ();
									}

									/// <summary>
									/// Builds a new Neuron with fresh lists and fills them with
									/// each element's own Copy, so the tree shape is duplicated.
									/// Value is assigned as is, so a reference-type Value such as a
									/// byte[] ends up shared by both nodes. Lists aliased through
									/// ListSource are not aliased in the copy.
									/// </summary>
									public Neuron Copy ()
									{
												Neuron aa = new Neuron ();
												aa.Value = this.Value;
												aa.Position2 = this.Position2;
												foreach (TreeNode C in Children) {
															aa.AddChild = C.Copy ();
												}
												foreach (TreeNode.Neuron A in Attributes) {
															aa.AddAttribute = A.Copy ();
												}
												foreach (TreeNode.RawAttribute R in References) {
															aa.AddReference = R.Copy ();
												}
												foreach (TreeNode.ListNode L in Leaves) {
															aa.AddLeaf = L.Copy ();
												}
												return aa;
									}

									/// <summary>
									/// Follows the first attribute at each level and returns the
									/// Neuron that has none; with A, B and C linked through
									/// Attributes[0], A.Last() returns C. Only the first attribute
									/// is followed, and a chain that loops back recurses without
									/// end.
									/// </summary>
									public Neuron Last ()
									{
												if (Attributes.Count == 0) {
															return this;
												} else {
															return Attributes [0].Last ();
												}
									}

			
									//
									// Layer l 
									//
			
									public float input {
												// input, output, sigma and Temperature read and
												// write slots 0 to 3 of the first leaf's payload.
												// They need at least one leaf whose Payload is a
												// List<float> with four entries; otherwise a
												// non-list payload gives a null reference and a
												// short list an out-of-range index.
												get { 
															return (Leaves [0].Payload as List<float>) [0];
												}
												set {
															(Leaves [0].Payload as List<float>) [0] = value;
												}
									}

									/// <summary>
									/// Slot 1 of the same Leaves[0] payload list that input uses.
									/// </summary>
									public float output {
												get { 
															return (Leaves [0].Payload as List<float>) [1];
												}
												set {
															(Leaves [0].Payload as List<float>) [1] = value;
												}
									}

									/// <summary>
									/// Slot 2; a leaf payload laid out as {input, output, sigma,
									/// Temperature}, e.g. {0.5, 0.62, 0.1, 1}, gives sigma 0.1.
									/// </summary>
									public float sigma {
												get { 
															return (Leaves [0].Payload as List<float>) [2];
												}
												set {
															(Leaves [0].Payload as List<float>) [2] = value;
												}
									}

									/// <summary>
									/// Slot 3 is the highest slot these accessors use, so a payload
									/// of exactly four floats is enough.
									/// </summary>
									public float Temperature {
												get { 
															return (Leaves [0].Payload as List<float>) [3];
												}
												set {
															(Leaves [0].Payload as List<float>) [3] = value;
												}
									}
						}

						/// <summary>
						/// Has the same four-list shape as Neuron, with Position4 in place of
						/// Position2. It also sorts its references by a byte Value and gives
						/// per-leaf weight and delta access.
						/// </summary>
						public sealed class RawAttribute
						{  //  Assembling Weights/Intermediate/Deltas/Modification
									/// <summary>
									/// Starts at -1 and is carried over by Copy only.
									/// </summary>
									public long Position4 = -1;
									private List<TreeNode> childList = new List<TreeNode> ();
									private List<TreeNode.Neuron> attributeList = new List<TreeNode.Neuron> ();
									private List<TreeNode.RawAttribute> referenceList = new List<TreeNode.RawAttribute> ();
									private List<TreeNode.ListNode> leafList = new List<TreeNode.ListNode> ();

									public RawAttribute ()
									{
									}
			
									public object Value { set; get; }

									/// <summary>
									/// Aliases the four lists of a TreeNode, Neuron or RawAttribute
									/// exactly as Neuron.ListSource does; null and other types are
									/// ignored.
									/// </summary>
									public object ListSource {
												set { 
															if (value != null) {
																		if (value is TreeNode) {
																					childList = (value as TreeNode).LstC;
																					attributeList = (value as TreeNode).LstA;
																					referenceList = (value as TreeNode).LstR;
																					leafList = (value as TreeNode).LstL;
																		}
																		if (value is TreeNode.Neuron) {
																					childList = (value as TreeNode.Neuron).Children;
																					attributeList = (value as TreeNode.Neuron).Attributes;
																					referenceList = (value as TreeNode.Neuron).References;
																					leafList = (value as TreeNode.Neuron).Leaves;
																		}
																		if (value is TreeNode.RawAttribute) {
																					childList = (value as TreeNode.RawAttribute).Children;
																					attributeList = (value as TreeNode.RawAttribute).Attributes;
																					referenceList = (value as TreeNode.RawAttribute).References;
																					leafList = (value as TreeNode.RawAttribute).Leaves;
																		}
															}
												}
									}
			
									/// <summary>
									/// Null is ignored, so each list property keeps a list once one
									/// is set; a non-null list is shared, not copied.
									/// </summary>
									public List<TORRORIO.TreeNode> Children {
												get {
															return childList;
												}
												set { 
															if (value != null) {
																		childList = value;
															}
												}
									}
									public TORRORIO.TreeNode AddChild {
												set { 
															if (value != null) {
																		Children.Add (value);
															}
												}
									}
									public List<TORRORIO.TreeNode.Neuron> Attributes {
												get {
															return attributeList;
												}
												set { 
															if (value != null) {
																		attributeList = value;
															}
												}
									}
									public TORRORIO.TreeNode.Neuron AddAttribute {
												set { 
															if (value != null) {
																		Attributes.Add (value);
															}
												}
									}
									public List<TORRORIO.TreeNode.RawAttribute> References {
												get {
															return referenceList;
												}
												set { 
															if (value != null) {
																		referenceList = value;
															}
												}
									}
									public TORRORIO.TreeNode.RawAttribute AddReference {
												set { 
															if (value != null) {
																		References.Add (value);
															}
												}
									}
									public List<TORRORIO.TreeNode.ListNode> Leaves {
												get {
															return leafList;
												}
												set { 
															if (value != null) {
																		leafList = value;
															}
												}
									}
									public TORRORIO.TreeNode.ListNode AddLeaf {
												set { 
															if (value != null) {
																		Leaves.Add (value);
															}
												}
									}
			
									/// <summary>
									/// Formats exactly as Neuron.ToString: hex for unsigned
									/// integers, length only for byte arrays or strings over 100,
									/// otherwise the type name.
									/// </summary>
									public override string ToString ()
									{
												if (Value == null) {
															return "null";
												}
												if (Value is byte) {
															return Convert.ToString ((byte)Value, 16);
												}
												if (Value is ushort) {
															return Convert.ToString ((ushort)Value, 16);
												}
												if (Value is uint) {
															return Convert.ToString ((uint)Value, 16);
												}
												if (Value is ulong) {
															return Convert.ToString ((long)(ulong)Value, 16);
												}
												if (Value is byte[]) {
															if ((Value as byte[]).Length > 100) {
																		return (Value as byte[]).Length.ToString ();
															}
															return BitConverter.ToString ((byte[])Value);
												}
												if (Value is string) {
															if ((Value as string).Length > 100) {
																		return (Value as string).Length.ToString ();
															}
															return Value as string;
												}
												return Value.GetType ().ToString ();
									}

									/// <summary>
									/// Empties the list objects in place; any node aliasing them
									/// through ListSource loses its entries as well.
									/// </summary>
									public void ClearLst ()
									{
												Children.Clear ();
												Attributes.Clear ();
												References.Clear ();
												Leaves.Clear ();
									}

									/// <summary>
									/// Deep-copies the four lists through each element's Copy.
									/// Value and Position4 are assigned directly, so a
									/// reference-type Value is shared between the original and the
									/// copy.
									/// </summary>
									public RawAttribute Copy ()
									{
												RawAttribute rr = new RawAttribute ();
												rr.Value = this.Value;
												rr.Position4 = this.Position4;
												foreach (TreeNode C in Children) {
															rr.AddChild = C.Copy ();
												}
												foreach (TreeNode.Neuron A in Attributes) {
															rr.AddAttribute = A.Copy ();
												}
												foreach (TreeNode.RawAttribute R in References) {
															rr.AddReference = R.Copy ();
												}
												foreach (TreeNode.ListNode L in Leaves) {
															rr.AddLeaf = L.Copy ();
												}
												return rr;
									}

									/// <summary>
									/// Sorts References in place by ascending Value and returns
									/// this for chaining. Every reference's Value must be a boxed
									/// byte, or the cast throws InvalidCastException; with fewer
									/// than two references nothing is cast. List.Sort is not
									/// stable, so two references with equal bytes may change order.
									/// </summary>
									public RawAttribute SortLstR ()
									{
												if (References.Count < 2) {
															return this;
												}
												References.Sort (delegate(TreeNode.RawAttribute R1, TreeNode.RawAttribute R2) {
															return ((byte)R1.Value).CompareTo ((byte)R2.Value);
												});
												return this;
									}
			
									/// <summary>
									/// Walks References[0] down to the first RawAttribute with no
									/// references and returns it; if every level was sorted with
									/// SortLstR, this path takes the smallest byte at each level.
									/// </summary>
									public RawAttribute Last ()
									{
												if (References.Count == 0) {
															return this;
												} else {
															return References [0].Last ();
												}
									}
			
									//
									// Layer l
									//
			
									public float Weight (int n)
									{
												// Leaf n's weight is slot 0 of its List<float>
												// payload; n must be a valid index into Leaves, and
												// that leaf needs at least one float.
												return Leaves [n].weight;
									}
			
									public void SetWeight (int n, float w)
									{
												Leaves [n].weight = w;
									}

									public void AddWeight (int n, float w)
									{
												// Adds w to the stored weight, e.g. 0.5 with w =
												// -0.2 becomes 0.3. RawAttribute.Copy shares leaf
												// payload lists through ListNode.Copy, so a copy
												// sees this change too.
												Leaves [n].weight += w;
									}

									public float Delta (int n)
									{
												// Leaf n's delta is slot 1 of its payload, so delta
												// needs at least two floats.
												return Leaves [n].delta;
									}

									public void SetDelta (int n, float d)
									{
												Leaves [n].delta = d;
									}

									public void AddDelta (int n, float d)
									{
												// Accumulates into slot 1, e.g. a delta of 0.1 plus
												// d = 0.05 gives 0.15.
												Leaves [n].delta += d;
									}
						}

						/// <summary>
						/// A leaf holding one Payload object and a Position3 number; its float
						/// accessors index that payload as a List&lt;float&gt;.
						/// </summary>
						public sealed class ListNode
						{  // Assembling in Layer
									public long Position3 = -1;

									public ListNode ()
									{

									}

									/// <summary>
									/// No type is enforced here; ToString recognises several list
									/// types, and the accessors below expect a List&lt;float&gt;.
									/// </summary>
									public object Payload { set; get; }

			
									/// <summary>
									/// Renders typed lists with a type prefix: a List&lt;byte&gt;
									/// {10, 255} gives "List&lt;byte&gt;:a;ff", an empty list gives
									/// only the prefix, and a List&lt;List&lt;byte&gt;&gt;
									/// {{1,2},{3}} gives "List&lt;List&lt;byte&gt;&gt;:1,2;3".
									/// Floats and doubles use Convert.ToString under the current
									/// culture. Strings get a "string:" prefix, and other types
									/// give their type name.
									/// </summary>
									public override string ToString ()
									{
												if (this == null) {
															return null;
												}
												if (Payload == null) {
															return "null";
												}
			
												string str = null;
												if (Payload is List<byte>) {
															str = "List<byte>:";
															foreach (byte b in (Payload as List<byte>)) {
																		str += Convert.ToString (b, 16) + ";";
															}
															// Removes the separator after the last item; each
															// list branch ends with the same trim.
															str = str.TrimEnd (';');
												} else if (Payload is List<ushort>) {
															str = "List<UInt16>:";
															foreach (ushort us in (Payload as List<ushort>)) {
																		str += Convert.ToString ((ushort)us, 16) + ";";
															}
															str = str.TrimEnd (';');
												} else if (Payload is List<uint>) {
															str = "List<UInt32>:";
															foreach (uint ui in (Payload as List<uint>)) {
																		str += Convert.ToString (ui, 16) + ";";
															}
															str = str.TrimEnd (';');
												} else if (Payload is List<ulong>) {
															str = "List<UInt64>:";
															foreach (ulong ul in (Payload as List<ulong>)) {
																		// Casting to long keeps the same 64-bit pattern, so
																		// values above long.MaxValue still print as their
																		// unsigned hex digits.
																		str += Convert.ToString ((long)ul, 16) + ";";
															}
															str = str.TrimEnd (';');
												} else if (Payload is List<float>) {
															str = "List<float>:";
															foreach (float f in (Payload as List<float>)) {
																		str += Convert.ToString (f) + ";";
															}
															str = str.TrimEnd (';');
												} else if (Payload is List<double>) {
															str = "List<double>:";
															foreach (double d in (Payload as List<double>)) {
																		str += Convert.ToString (d) + ";";
															}
															str = str.TrimEnd (';');
												} else if (Payload is List<List<byte>>) {
															str = "List<List<byte>>:";
															foreach (List<byte> Lb in (Payload as List<List<byte>>)) {
																		foreach (byte b in Lb) {
																					str += Convert.ToString (b, 16) + ",";
																		}
																		// Inner bytes are joined with commas, and each inner
																		// list then ends with a semicolon.
																		str = str.TrimEnd (',');
																		str += ";";
															}
															str = str.TrimEnd (';');
												} else if (Payload is string) {
															str = "string:" + (Payload as string);
												} else {
															str = Payload.GetType ().ToString ();
												}
			
												if (str != null) {
															str = str.TrimEnd (';');
												}
												return str;
									}

									/// <summary>
									/// Shallow: the new ListNode holds the same Payload object, so
									/// writing weight or input on the copy changes the original
									/// too. Neuron.Copy and RawAttribute.Copy therefore duplicate
									/// leaves but share their payload lists.
									/// </summary>
									public ListNode Copy ()
									{
												ListNode LL = new ListNode ();
												LL.Payload = this.Payload;
												LL.Position3 = this.Position3;
												return LL;
									}
			
									//
									// Layer l
									//
			
									public float input {
												// These accessors index Payload directly and need it
												// to be a List<float> long enough for the slot.
												get { 
															return (Payload as List<float>) [0];
												}
												set {
															(Payload as List<float>) [0] = value;
												}
									}

									public float output {
												get { 
															return (Payload as List<float>) [1];
												}
												set {
															(Payload as List<float>) [1] = value;
												}
									}
			
									public float sigma {
												get { 
															return (Payload as List<float>) [2];
												}
												set {
															(Payload as List<float>) [2] = value;
												}
									}
			
									public float Temperature {
												get { 
															return (Payload as List<float>) [3];
												}
												set {
															(Payload as List<float>) [3] = value;
												}
									}

									/// <summary>
									/// weight shares slot 0 with input, and delta shares slot 1
									/// with output, so on one leaf writing weight overwrites input.
									/// </summary>
									public float weight {
												get { 
															return (Payload as List<float>) [0];
												}
												set {
															(Payload as List<float>) [0] = value;
												}
									}

									/// <summary>
									/// Slot 1, the same value that output reads.
									/// </summary>
									public float delta {
												get { 
															return (Payload as List<float>) [1];
												}
												set {
															(Payload as List<float>) [1] = value;
												}
									}
						}

				// Static functions
	
						public static bool CompareMask (string str, string mask)
						{
									// A null mask matches only a null str.
									if (mask == null & str == null) {
												return true;
									} else if (mask == null) {
												return false; 
									}
									// "*" alone matches anything, a null str included; any other
									// mask never matches a null str.
									if (String.Compare (mask, "*") == 0) {
												return true;
									} else if (str == null) {
												return false;
									} else if (String.Compare (str, mask, StringComparison.CurrentCultureIgnoreCase) == 0) {
												return true;
									} else if (mask.Contains (";")) {
												foreach (string s in mask.Split (';')) {
															if (CompareMask (str, s)) {
																		return true;
															}
												}
									} else if (mask.Contains ("#")) {
												// '#' splits alternatives the same way and is used
												// only when the mask has no ';'.
												foreach (string s in mask.Split ('#')) {
															if (CompareMask (str, s)) {
																		return true;
															}
												}
									} else if (mask.Length <= str.Length & mask.Length > 1) {
												// Reached only when the mask is no longer than str.
												// A leading '*' tests whether the rest appears
												// anywhere in str, case-sensitively: "*BC" matches
												// "ABC" and "XBCY" but not "abc".
												if (mask.Length > 1 & mask.Substring (0, 1) == "*") {
															return str.Contains (mask.Remove (0, 1)); // "AC":"*C" => true for "ABC" string
												} else if (String.Compare (mask, mask.Length - 1, "*", 0, 1, StringComparison.Ordinal) == 0) {
															// A trailing '*' compares the mask without it to the
															// same-length prefix of str, ignoring case, so "AB*"
															// matches "abX".
															string s = mask.Remove (mask.Length - 1);
															string n = str.Substring (0, mask.Length - 1);
															if (s != null & n != null) {
																		if (String.Compare (s, n, StringComparison.CurrentCultureIgnoreCase) == 0) {
																					return true; 	// "ABC":"AB*" => true for "ABC" string
																		}
															} else {
																		if (s == n) // null
																					return true;
															}
												}
									} else if (mask.Length > str.Length) {
												// Here the mask is longer than str, so only a
												// trailing '*' can match, and the rest of the mask
												// must equal str; "AB*" matches "AB" because the '*'
												// may stand for nothing.
												if (String.Compare (mask, mask.Length - 1, "*", 0, 1, StringComparison.Ordinal) == 0) {
															string s = mask.Remove (mask.Length - 1);
															if (s != null & String.Compare (s, str, StringComparison.CurrentCultureIgnoreCase) == 0) {
																		return true; // "ABC":"ABC*" => true for "AB" string
															}
												}
									}
									// Reached when no rule matched, including any single-character
									// mask other than "*" that differs from str.
									return false;
						}

						public static int SearchBA (byte[] ba_src, byte[] ba_search)
						{// -1 not found
									if (ba_src == null || ba_src.Length == 0) {
												return -1;
									}
									if (ba_search == null || ba_search.Length == 0) {
												return -1;
									}
									if (ba_src.Length < ba_search.Length) {
												return -1;
									}
			
									// Tries each start i and compares forward; the first full
									// match returns i, so {3,4} in {1,2,3,4} gives 2. When a
									// partial match reaches the end of the source, the search
									// stops with -1, since no later start can fit either: {3,4} in
									// {1,2,3} runs off at i = 2.
									for (int i = 0; i < ba_src.Length; i++) {
												for (int j = 0; j < ba_search.Length; j++) {
															if (i + j >= ba_src.Length) {
																		return -1;
															}
															if (ba_src [i + j] != ba_search [j]) {
																		break;
															} else {
																		if (j == ba_search.Length - 1) {
																					return i;
																		}
															}
												}
									}
									return -1;
						}
			
						/// <summary>
						/// Keeps the little-endian bytes of l and drops zero bytes from the high
						/// end, but never the lowest byte. So 300 gives {0x2C, 0x01} and 0 gives
						/// {0}, while a negative value keeps all 8 bytes because its top byte is
						/// nonzero.
						/// </summary>
						public static List<byte> LongToLstByte (long l)
						{
									List<byte> LstB = new List<byte> (BitConverter.GetBytes (l));
									// The nested checks stop at the first nonzero byte from the
									// top, so interior zeros stay: 0x010000 gives {0, 0, 1}.
									if (LstB [7] == 0) {
												LstB.RemoveAt (7);
												if (LstB [6] == 0) {
															LstB.RemoveAt (6);
															if (LstB [5] == 0) {
																		LstB.RemoveAt (5);
																		if (LstB [4] == 0) {
																					LstB.RemoveAt (4);
																					if (LstB [3] == 0) {
																								LstB.RemoveAt (3);
																								if (LstB [2] == 0) {
																											LstB.RemoveAt (2);
																											if (LstB [1] == 0) {
																														LstB.RemoveAt (1); 
																											}
																								}
																					}
																		}
															}
												}
									}
									return LstB;
						}
			
						/// <summary>
						/// Array form of LongToLstByte, decoded by BAtoLong.
						/// </summary>
						public static byte[] LongToBA (long l)
						{
									return LongToLstByte (l).ToArray ();
						}
			
						/// <summary>
						/// Rebuilds a long from 1 to 8 little-endian bytes, the inverse of
						/// LongToLstByte, so {0x2C, 0x01} gives 300. An empty list or more than 8
						/// bytes yields 0. Each byte is widened to long before shifting, since an
						/// int shift by 32 or more would wrap.
						/// </summary>
						public static long LstByteToLong (List<byte> LstByte)
						{
									long val = 0;
									if (LstByte.Count == 1) {
												val = LstByte [0];
									} else if (LstByte.Count == 2) {
												val = LstByte [0] | ((long)LstByte [1] << 8);
									} else if (LstByte.Count == 3) {
												val = LstByte [0] | ((long)LstByte [1] << 8) | ((long)LstByte [2] << 16);
									} else if (LstByte.Count == 4) {
												val = LstByte [0] | ((long)LstByte [1] << 8) | ((long)LstByte [2] << 16) | ((long)LstByte [3] << 24);
									} else if (LstByte.Count == 5) {
												val = LstByte [0] | ((long)LstByte [1] << 8) | ((long)LstByte [2] << 16) | ((long)LstByte [3] << 24) | ((long)LstByte [4] << 32);
									} else if (LstByte.Count == 6) {
												val = LstByte [0] | ((long)LstByte [1] << 8) | ((long)LstByte [2] << 16) | ((long)LstByte [3] << 24) | ((long)LstByte [4] << 32) | ((long)LstByte [5] << 40);
									} else if (LstByte.Count == 7) {
												val = LstByte [0] | ((long)LstByte [1] << 8) | ((long)LstByte [2] << 16) | ((long)LstByte [3] << 24) | ((long)LstByte [4] << 32) | ((long)LstByte [5] << 40) | ((long)LstByte [6] << 48);
									} else if (LstByte.Count == 8) {
												val = LstByte [0] | ((long)LstByte [1] << 8) | ((long)LstByte [2] << 16) | ((long)LstByte [3] << 24) | ((long)LstByte [4] << 32) | ((long)LstByte [5] << 40) | ((long)LstByte [6] << 48) | ((long)LstByte [7] << 56);
									}
									return val;
						}
			
						/// <summary>
						/// Decodes an array the same way as LstByteToLong; the 8 bytes LongToBA
						/// gives for a negative value restore it, because byte 7 lands in the sign
						/// bits.
						/// </summary>
						public static long BAtoLong (byte[] ba)
						{
									long val = 0;
									if (ba.Length == 1) {
												val = ba [0];
									} else if (ba.Length == 2) {
												val = ba [0] | ((long)ba [1] << 8);
									} else if (ba.Length == 3) {
												val = ba [0] | ((long)ba [1] << 8) | ((long)ba [2] << 16);
									} else if (ba.Length == 4) {
												val = ba [0] | ((long)ba [1] << 8) | ((long)ba [2] << 16) | ((long)ba [3] << 24);
									} else if (ba.Length == 5) {
												val = ba [0] | ((long)ba [1] << 8) | ((long)ba [2] << 16) | ((long)ba [3] << 24) | ((long)ba [4] << 32);
									} else if (ba.Length == 6) {
												val = ba [0] | ((long)ba [1] << 8) | ((long)ba [2] << 16) | ((long)ba [3] << 24) | ((long)ba [4] << 32) | ((long)ba [5] << 40);
									} else if (ba.Length == 7) {
												val = ba [0] | ((long)ba [1] << 8) | ((long)ba [2] << 16) | ((long)ba [3] << 24) | ((long)ba [4] << 32) | ((long)ba [5] << 40) | ((long)ba [6] << 48);
									} else if (ba.Length == 8) {
												val = ba [0] | ((long)ba [1] << 8) | ((long)ba [2] << 16) | ((long)ba [3] << 24) | ((long)ba [4] << 32) | ((long)ba [5] << 40) | ((long)ba [6] << 48) | ((long)ba [7] << 56);
									}
									return val;
						}
			
						/// <summary>
						/// Digits are walked from the right with a space after every third one but the last, and
						/// the result is reversed back, so 1234567 becomes "1 234 567".
						/// </summary>
						public static string FormattedNumber (long number)
						{
										string str = null;
										StringBuilder sb = new StringBuilder (number.ToString ());
										int j = 0;
										for (int i=sb.Length-1; i>=0; i--) {
													str += sb [i].ToString ();
													j++;
													// The i > 0 test keeps a space from landing before
													// the leading digit: 123456 walks to "654 321", not
													// "654 321 ".
													if (j == 3 && i > 0) {
																str += ' ';
																j = 0;
													}
										}
			
										// The first pass built the digits backwards, so a second
										// reversal restores reading order.
										sb = new StringBuilder (str);
										str = null;
										for (int i=sb.Length-1; i>=0; i--) {
													str += sb [i].ToString ();
										}
										return str;
						}
			
						/// <summary>
						/// Divides with rounding up for a positive remainder: 10 and 4 give 2
						/// remainder 2, so 3, while 8 and 4 stay 2. With a negative dividend the
						/// remainder is zero or negative, so the truncated quotient is returned,
						/// e.g. -10 and 4 give -2. A b of 0 throws DivideByZeroException.
						/// </summary>
						public static int DivRem (int a, int b)
						{
									int r = 0;
									int div = Math.DivRem (a, b, out r);
									if (r > 0) {
												div++;
									}
									return div;
						}
			
						/// <summary>
						/// Bit i lives in byte i / 8 at position i % 8, counted from the least
						/// significant bit, so i = 10 touches byte 1 with mask 4. A bit of 0 clears
						/// it and any other value sets it, and the other bits of the byte are kept.
						/// i must be non-negative and below ba.Length * 8.
						/// </summary>
						public static void WriteBit (byte[] ba, int i, int bit)
						{
									int r = 0;
									int c = Math.DivRem (i, 8, out r);
									if (r == 0) {
												if (bit == 0)
															ba [c] = (byte)(ba [c] & ~1);
												else
															ba [c] = (byte)(ba [c] | 1);
									} else if (r == 1) {
												if (bit == 0)
															ba [c] = (byte)(ba [c] & ~2);
												else
															ba [c] = (byte)(ba [c] | 2);
									} else if (r == 2) {
												if (bit == 0)
															ba [c] = (byte)(ba [c] & ~4);
												else
															ba [c] = (byte)(ba [c] | 4);
									} else if (r == 3) {
												if (bit == 0)
															ba [c] = (byte)(ba [c] & ~8);
												else
															ba [c] = (byte)(ba [c] | 8);
									} else if (r == 4) {
												if (bit == 0)
															ba [c] = (byte)(ba [c] & ~16);
												else
															ba [c] = (byte)(ba [c] | 16);
									} else if (r == 5) {
												if (bit == 0)
															ba [c] = (byte)(ba [c] & ~32);
												else
															ba [c] = (byte)(ba [c] | 32);
									} else if (r == 6) {
												if (bit == 0)
															ba [c] = (byte)(ba [c] & ~64);
												else
															ba [c] = (byte)(ba [c] | 64);
									} else {// 7
												if (bit == 0)
															ba [c] = (byte)(ba [c] & ~128);
												else
															ba [c] = (byte)(ba [c] | 128);
									}
						}
						/// <summary>
						/// Reads bit i in the same layout as WriteBit and returns 0 or 1; for ba =
						/// {0x00, 0x04}, ReadBit(ba, 10) is 1.
						/// </summary>
						public static int ReadBit (byte[] ba, int i)
						{
									int r = 0;
									byte b = ba [Math.DivRem (i, 8, out r)];
									if (r == 0) {
												return b & 1; 
									}
									if (r == 1) {
												return (b & 2) >> 1;
									}
									if (r == 2) {
												return (b & 4) >> 2;
									}
									if (r == 3) {
												return (b & 8) >> 3;
									}
									if (r == 4) {
												return (b & 16) >> 4;
									}
									if (r == 5) {
												return (b & 32) >> 5;
									}
									if (r == 6) {
												return (b & 64) >> 6;
									}
									return (b & 128) >> 7;	// 7
						}
						/// <summary>
						/// Counts set bits over all ba.Length * 8 positions, e.g. {0x03, 0x80}
						/// gives 3.
						/// </summary>
						public static int CountBit1 (byte[] ba)
						{
									int Nb = 0;
									for (int i=0; i<ba.Length*8; i++) {
												if (ReadBit (ba, i) == 1) {
															Nb++;
												}
									}
									return Nb;
						}
			
						/// <summary>
						/// Packs 2-bit fields four to a byte, field i in byte i / 4 starting at bit
						/// 2 * (i % 4), so i = 5 uses bits 2 and 3 of byte 1. The field is cleared
						/// and then set to dbit, so dbit 1, 2 or 3 is stored as is and any other
						/// value leaves 0.
						/// </summary>
						public static void WriteDBit (byte[] ba, int i, int dbit)
						{
									int r=0;
									int c=Math.DivRem (i, 4, out r);
			
									if (r == 0) {
												// Clearing before the OR lets a field go from 3 to 1
												// instead of staying 3.
												ba [c] = (byte)(ba [c] & ~3);
												if (dbit == 1) {
															ba [c] = (byte)(ba [c] | 1);
												} else if (dbit == 2) {
															ba [c] = (byte)(ba [c] | 2);
												} else if (dbit == 3) {
															// '|' binds looser than '+', so this ORs the value 3
															// into the byte.
															ba [c] = (byte)(ba [c] | 1 + 2);
												}
									} else if (r == 1) {
												ba [c] = (byte)(ba [c] & ~12);
												if (dbit == 1) {
															ba [c] = (byte)(ba [c] | 4);
												} else if (dbit == 2) {
															ba [c] = (byte)(ba [c] | 8);
												} else if (dbit == 3) {
															ba [c] = (byte)(ba [c] | 4 + 8);
												}
									} else if (r == 2) {
												ba [c] = (byte)(ba [c] & ~48);
												if (dbit == 1) {
															ba [c] = (byte)(ba [c] | 16);
												} else if (dbit == 2) {
															ba [c] = (byte)(ba [c] | 32);
												} else if (dbit == 3) {
															ba [c] = (byte)(ba [c] | 16 + 32);
												}
									} else {// 3
												ba [c] = (byte)(ba [c] & ~192);
												if (dbit == 1) {
															ba [c] = (byte)(ba [c] | 64);
												} else if (dbit == 2) {
															ba [c] = (byte)(ba [c] | 128);
												} else if (dbit == 3) {
															ba [c] = (byte)(ba [c] | 64 + 128);
												}
									}
						}
						/// <summary>
						/// Returns field i, 0 to 3, in WriteDBit's layout; for the byte 0xE4,
						/// fields 0 to 3 read 0, 1, 2 and 3.
						/// </summary>
						public static int ReadDBit (byte[] ba, int i)
						{
									int r=0;
									byte b=ba [Math.DivRem (i, 4, out r)];
									if (r == 0) {
												return b & 3;
									}
									if (r == 1) {
												return (b & 12) >> 2;
									}
									if (r == 2) {
												return (b & 48) >> 4;
									}
									return (b & 192) >> 6;// 3
						}
						/// <summary>
						/// Counts fields holding exactly 1; CountDBit2 and CountDBit3 do the same
						/// for 2 and 3, so for {0xE4} each of the three returns 1.
						/// </summary>
						public static int CountDBit1 (byte[] ba)
						{
									int Nb = 0;
									for (int i=0; i<ba.Length*4; i++) {
												if (ReadDBit (ba, i) == 1) {
															Nb++;
												}
									}
									return Nb;
						}
						public static int CountDBit2 (byte[] ba)
						{
									int Nb = 0;
									for (int i=0; i<ba.Length*4; i++) {
												if (ReadDBit (ba, i) == 2) {
															Nb++;
												}
									}
									return Nb;
						}
						public static int CountDBit3 (byte[] ba)
						{
									int Nb = 0;
									for (int i=0; i<ba.Length*4; i++) {
												if (ReadDBit (ba, i) == 3) {
															Nb++;
												}
									}
									return Nb;
						}
			
						/// <summary>
						/// Gives the UTF-8 bytes of str; null or empty input gives null, not an
						/// empty array, and ToStr mirrors that, so "" round-trips to null.
						/// </summary>
						public static byte[] ToBA (string str)
						{
									if (str == null || str.Length == 0)
												return null;
									
									var s = System.Text.Encoding.UTF8.GetBytes (str);
									return s;
						}
						public static string ToStr (byte[] ba)
						{
									if (ba == null || ba.Length == 0)
												return null;
									
									var s = System.Text.Encoding.UTF8.GetString (ba);
									return s;
						}
			
						/// <summary>
						/// Parses under the current culture, then retries with ',' changed to '.',
						/// then with '.' changed to ','; each fallback runs only when the previous
						/// parse throws. Only leading spaces are trimmed. A null str gives 0, and a
						/// failure of the last attempt is rethrown as an Exception carrying str and
						/// the inner message.
						/// </summary>
						public static float ToSingle (string str)
						{
									try {
												float f=0;
												if (str == null) {
															return f;
												}
												try {
															f = System.Convert.ToSingle (str.TrimStart (' '));
												} catch {
															try {
																		f = System.Convert.ToSingle (str.TrimStart (' ').Replace (",", "."));
															} catch {
																		f = System.Convert.ToSingle (str.TrimStart (' ').Replace (".", ","));
															}
												}
												return f;
									} catch (Exception ex) {
												throw new Exception ("Error ToSingle str=" + str + " " + ex.Message);
									}
						}
			
						public static string FromSingle (float f)
						{
									// The value is rounded to three decimals; a whole ".000"
									// fraction is dropped, e.g. 2 gives "2", and trailing zeros of
									// any other fraction are trimmed, e.g. 2.5 gives "2.500",
									// which becomes "2.5".
									string str = f.ToString ("f3");
									// Both separators are removed, so whole values lose their
									// fraction whether the culture writes "2.000" or "2,000".
									str = str.Replace (",000", null).Replace (".000", null);
									// Zeros are trimmed only while a separator remains, so a whole
									// number such as "100" keeps its zeros.
									if (str.Contains (".") | str.Contains (",")) {
												str = str.TrimEnd ('0');
									}
									return str;
						}
			}

			public sealed partial class AttributeReader : IDisposable
			{
						/// <summary>
						/// Private byte codes 0 to 3; AttrTypeCode takes 2, between KindLeaf and
						/// KindReference.
						/// </summary>
						const byte KindAttribute = (byte)0;
						const byte KindLeaf = (byte)1;
						const byte AttrTypeCode = (byte)2;
						const byte KindReference = (byte)3;
	
			//ckb1_A.mode								   
			public const UInt16 modeA0 = 0;
			/// <summary>
			/// Attribute field values are plain 0 to 15 and occupy bits 0 to 3 of the mode word.
			/// </summary>
			public const ushort modeA1 = 1;
			public const ushort modeA2 = 2;
			public const ushort modeA3 = 3;
			public const ushort modeA4 = 4;
			public const ushort modeA5 = 5;
			public const ushort modeA6 = 6;
			public const ushort modeA7 = 7;
			public const ushort modeA8 = 8;
			public const ushort modeA9 = 9;
			public const ushort modeA10 = 10;
			public const ushort modeA11 = 11;
			public const ushort modeA12 = 12;
			public const ushort modeA13 = 13;
			public const ushort modeA14 = 14;
			public const ushort modeA15 = 15;
			
			//ckb1_L.mode								   
			public const ushort modeL0 = 0;
			public const ushort modeL1 = 16;
			public const ushort modeL2 = 32;
			public const ushort modeL3 = 48;
			public const ushort modeL4 = 64;
			public const ushort modeL5 = 80;
			public const ushort modeL6 = 96;
			public const ushort modeL7 = 112;
			public const ushort modeL8 = 128;
			public const ushort modeL9 = 144;
			public const ushort modeL10 = 160;
			public const ushort modeL11 = 176;
			public const ushort modeL12 = 192;
			public const ushort modeL13 = 208;
			public const ushort modeL14 = 224;
			public const ushort modeL15 = 240;
			
			//ckb1_C.mode								   
			public const ushort modeC0 = 0;
			public const ushort modeC1 = 256;
			public const ushort modeC2 = 512;
			public const ushort modeC3 = 768;
			public const ushort modeC4 = 1024;
			public const ushort modeC5 = 1280;
			public const ushort modeC6 = 1536;
			public const ushort modeC7 = 1792;
			public const ushort modeC8 = 2048;
			public const ushort modeC9 = 2304;
			public const ushort modeC10 = 2560;
			public const ushort modeC11 = 2816;
			public const ushort modeC12 = 3072;
			public const ushort modeC13 = 3328;
			public const ushort modeC14 = 3584;
			public const ushort modeC15 = 3840;
			
			//ckb1_R.mode								   
			public const ushort modeR0 = 0;
			public const ushort modeR1 = 4096;
			public const ushort modeR2 = 8192;
			public const ushort modeR3 = 12288;
			public const ushort modeR4 = 16384;
			public const ushort modeR5 = 20480;
			public const ushort modeR6 = 24576;
			public const ushort modeR7 = 28672;
			public const ushort modeR8 = 32768;
			public const ushort modeR9 = 36864;
			public const ushort modeR10 = 40960;
			public const ushort modeR11 = 45056;
			public const ushort modeR12 = 49152;
			public const ushort modeR13 = 53248;
			public const ushort modeR14 = 57344;
			public const ushort modeR15 = 61440;

						/// <summary>
						/// The masks isolate each 4-bit field: modeA3 | modeL2 | modeC1 is 3 + 32 +
						/// 256 = 291, and (291 &amp; LeafMask) &gt;&gt; 4 gives 2 back. OR-ing two
						/// values of one group merges their bits, so modeA1 | modeA2 equals modeA3.
						/// </summary>
						public const ushort AttributeMask = 15;
						public const ushort LeafMask = 240;
						public const ushort ChildMask = 3840;
						public const ushort ReferenceMask = 61440;
	
						/// <summary>
						/// -1 marks a reader built without a mode; the parameterless and root-only
						/// constructors cast it to UInt16, which under default unchecked conversion
						/// writes 65535, with every field set to 15.
						/// </summary>
						public int mode = -1;
						/// <summary>
						/// Each instance starts with its own AStream, which the constructors write
						/// into.
						/// </summary>
						public TORRORIO.AStream Stream = new TORRORIO.AStream ();

						/// <summary>
						/// Writes only the mode word.
						/// </summary>
						public AttributeReader ()
						{
									Stream.WriteUInt16 ((UInt16)mode);
						}

						public AttributeReader (UInt16 mode)
						{
									this.mode = mode;
									Stream.WriteUInt16 (mode);
						}

						/// <summary>
						/// The root is written before the mode word, so the stream holds the tree
						/// first and the mode last.
						/// </summary>
						public AttributeReader (TORRORIO.TreeNode Croot)
						{
									Write (Croot);
									Stream.WriteUInt16 ((UInt16)mode);
						}

						/// <summary>
						/// this.mode is set before Write runs, so Write already sees the caller's
						/// mode.
						/// </summary>
						public AttributeReader (TORRORIO.TreeNode Croot, UInt16 mode)
						{
									this.mode = mode;
									Write (Croot);
									Stream.WriteUInt16 (mode);
						}

						/// <summary>
						/// A Neuron root takes the same order: the tree first, then the mode word.
						/// </summary>
						public AttributeReader (TORRORIO.TreeNode.Neuron Aroot)
						{
									Write (Aroot);
									Stream.WriteUInt16 ((UInt16)mode);
						}

						/// <summary>
						/// As with a TreeNode root, the mode is stored before Write and written
						/// after it.
						/// </summary>
						public AttributeReader (TORRORIO.TreeNode.Neuron Aroot, UInt16 mode)
						{
									this.mode = mode;
									Write (Aroot);
									Stream.WriteUInt16 (mode);
						}
			}
}
