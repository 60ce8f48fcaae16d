/*
 * Checks TreeNode, the in-memory tree, and AttributeReader, which writes a tree to bytes under a
 * 16-bit mode and reads or edits those bytes by record position. Most tests build a tree, write it
 * with SerializeTree or the AttributeReader constructor, read it back with FromCKB and compare the
 * fields. Several then write the result again and require identical bytes, so reading and writing
 * must agree exactly. Other tests edit an open AttributeReader in place through Add, Delete, the
 * Rewrite methods, Extract and ReserveR. They use record ids taken from GetLstC or from a
 * read-back node's Position4, and then check the bytes again.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static TORRORIO;

public class TreeTests
{
    [Fact]
    public void SerializeTreeReadsBackFieldByField()
    {
        TreeNode C = new TreeNode { text = "hello", Kind = "k", Theme = "th", Key2 = "key", Label2 = "lab", Data = new byte[] { 1, 2, 3 } };
        C.Child = new TreeNode { text = "child", Data = new byte[0] };
        // Assigning Alias, Rule and Label appends to LstA, LstR and LstL, which is where the
        // read-back values are found.
        C.Alias = new TreeNode.Neuron { Value = new byte[] { 9, 8 } };
        C.Rule = new TreeNode.RawAttribute { Value = new byte[] { 7 } };
        C.Label = new TreeNode.ListNode { Payload = new List<byte> { 5 } };

        TreeNode D = AttributeReader.FromCKB(AttributeReader.SerializeTree(C, 0x0C00));

        Assert.Equal(new[] { "hello", "k", "th", "key", "lab" }, new[] { D.text, D.Kind, D.Theme, D.Key2, D.Label2 });
        Assert.Equal(C.Data, D.Data);
        Assert.Equal("child", D.LstC[0].text);
        Assert.Empty(D.LstC[0].Data);
        // A field never set reads back as null, not as an empty string.
        Assert.Null(D.LstC[0].Kind);
        Assert.Equal(new byte[] { 9, 8 }, (byte[])D.LstA[0].Value);
        Assert.Equal(new byte[] { 7 }, (byte[])D.LstR[0].Value);
        Assert.Equal(new List<byte> { 5 }, (List<byte>)D.LstL[0].Payload);
    }

    [Fact]
    public void TreeNodeBuildSearchEditSortConvertAndDump()
    {
        TreeNode root = new TreeNode { text = "root", Kind = "Root" };
        // Child assignments append, so b comes before a until the children are sorted.
        root.Child = new TreeNode { text = "b", Kind = "Item", Data = TreeNode.ToBA("bee") };
        root.Child = new TreeNode { text = "a", Kind = "Item" };
        root.LstC[0].Child = new TreeNode { text = "deep", Kind = "Leaf" };
        // Text(value, kind) keeps one child of that Kind holding the value. The second call below
        // updates it, since the sorted list later holds a single "20".
        root.Text("10", "epoch");

        // Content finds matches below the direct children: "deep" is a grandchild.
        Assert.Equal("deep", root.Content("Leaf").text);
        Assert.Equal("a", root.Content("a", "Item").text);
        Assert.Equal("bee", TreeNode.ToStr(root.ContentByText("b").Data));
        Assert.Equal(new[] { "b", "a" }, root.LstContent("Item").Select(c => c.text));
        // A failed search returns an empty node rather than null, so reading .Kind does not throw.
        Assert.Null(root.Content("Missing").Kind);

        TreeNode withAlias = new TreeNode();
        withAlias.Alias = new TreeNode.Neuron { Value = (byte)4 };
        Assert.Equal((byte)4, withAlias.Copy().LstA[0].Value);
        // The copy is deep: the changes made to root below do not reach it.
        TreeNode copy = root.Copy();
        root.Text("20", "epoch");
        // DeleteContent removes a nested match, here a grandchild.
        root.DeleteContent("Leaf");
        Assert.Equal("10", copy.Text("epoch"));
        Assert.Equal("20", root.Text("epoch"));
        Assert.Equal("deep", copy.Content("Leaf").text);
        Assert.Null(root.Content("Leaf").Kind);

        // Sorting by text is ordinal, so "20" sorts before letters. The call returns the node,
        // which allows chaining.
        Assert.Equal(new[] { "20", "a", "b" }, root.SortLstC().LstC.Select(c => c.text));
        TreeNode prefixes = new TreeNode();
        foreach (string s in new[] { "ab", "a" }) prefixes.AddAsString(s);
        // A prefix sorts before the longer string, whatever the insertion order.
        Assert.Equal(new[] { "a", "ab" }, prefixes.SortLstC().LstC.Select(c => c.text));
        Assert.Equal("123 456", TreeNode.FormattedNumber(123456));
        TreeNode numbers = new TreeNode();
        foreach (int i in new[] { 10, 9, 100, 9 }) numbers.AddAsInt(i);
        // The sort is numeric (9 < 10 < 100, where a text sort would put "10" first). Four inputs
        // give three entries because the duplicate 9 ends up once.
        Assert.Equal(new[] { "9", "10", "100" }, numbers.SortLstCAsInt().LstC.Select(c => c.text));

        Assert.Equal(300, TreeNode.BAtoLong(TreeNode.LongToBA(300)));
        // LongToBA uses only as many bytes as the value needs: 300 is 0x012C, two bytes.
        Assert.Equal(2, TreeNode.LongToBA(300).Length);
        // 5000000000 is beyond the int range, so the list form must carry more than 32 bits.
        Assert.Equal(5000000000L, TreeNode.LstByteToLong(TreeNode.LongToLstByte(5000000000L)));
        Assert.True(TreeNode.CompareMask("Maze1", "Maze*"));
        // ";" separates alternative masks, and matching ignores case, so "abc" matches "ABC".
        Assert.True(TreeNode.CompareMask("abc", "x;ABC"));
        Assert.False(TreeNode.CompareMask("Maze1", "Title*"));
        Assert.Equal(2.5f, TreeNode.ToSingle("2.5"));

        // ToText writes one line per node: Kind, text, then Data as a string when present. Each
        // child line is prefixed by a dash.
        Assert.Equal("Root root\n-epoch 20\n-Item a\n-Item b bee\n", root.ToText());
    }

    // Each mode family with the values its records carry: C1 keeps text only, A15 no value,
    // A7/A14 one byte, R4/R9 byte arrays, L9 lists of byte lists.
    [Theory]
    [InlineData(0xFFFF)]
    [InlineData(0x4B07)]
    [InlineData(0x9F9E)]
    [InlineData(0x0C00)]
    [InlineData(0x0100)]
    public void EachModeReadsBackWhatItCarries(int mode)
    {
        // With 0x0100 the Kind, Theme, Key2, Label2 and Data fields come back null, so those
        // checks expect null.
        bool textOnly = mode == 0x0100;
        object value = mode == 0x4B07 || mode == 0x9F9E ? (object)(byte)4 : new byte[] { 4 };
        object payload = mode == 0x9F9E ? (object)new List<List<byte>> { new List<byte> { 1 }, new List<byte> { 2, 3 } } : new List<byte> { 5 };
        // The 300-byte Data and the 300-character child text are longer than a single byte can
        // count.
        TreeNode C = new TreeNode { text = "root", Kind = "k", Theme = "th", Key2 = "key", Label2 = "lab", Data = new byte[300] };
        TreeNode child = new TreeNode { text = new string('x', 300), Data = new byte[] { 1 } };
        child.Child = new TreeNode { text = "grandchild" };
        C.Child = child;
        C.Alias = new TreeNode.Neuron { Value = value };
        C.Rule = new TreeNode.RawAttribute { Value = new byte[] { 7, 8 } };
        C.Label = new TreeNode.ListNode { Payload = payload };

        byte[] ba = AttributeReader.SerializeTree(C, (ushort)mode);
        TreeNode D = AttributeReader.FromCKB(ba);

        // GetMode reads the mode back out of the written bytes.
        Assert.Equal(mode, new AttributeReader(ba).GetMode());
        Assert.Equal("root", D.text);
        Assert.Equal(textOnly ? null : new[] { "k", "th", "key", "lab" }, textOnly ? null : new[] { D.Kind, D.Theme, D.Key2, D.Label2 });
        Assert.Equal(textOnly ? null : C.Data, D.Data);
        Assert.Equal(child.text, D.LstC[0].text);
        Assert.Equal("grandchild", D.LstC[0].LstC[0].text);
        Assert.Single(D.LstA);
        // Under 0xFFFF only the presence of the alias is checked, not its value.
        if (mode != 0xFFFF) Assert.Equal(value, D.LstA[0].Value);
        Assert.Equal(new byte[] { 7, 8 }, (byte[])D.LstR[0].Value);
        Assert.Equal(payload, D.LstL[0].Payload);
        // Writing the read-back tree again must reproduce the same bytes.
        Assert.Equal(ba, AttributeReader.SerializeTree(D, (ushort)mode));
    }

    /// <summary>
    /// Gives a root with two children. The first, "a", carries Kind, Label2, one byte of Data and
    /// two children of its own, so edits can reach a record two levels down.
    /// </summary>
    static TreeNode Sample()
    {
        TreeNode C = new TreeNode { text = "root", Kind = "Root" };
        TreeNode a = new TreeNode { text = "a", Kind = "k1", Label2 = "00", Data = new byte[] { 1 } };
        a.Child = new TreeNode { text = "a1" };
        a.Child = new TreeNode { text = "a2" };
        C.Child = a;
        C.Child = new TreeNode { text = "b" };
        return C;
    }

    [Theory]
    [InlineData(0x4B07)]
    [InlineData(0x0C00)]
    [InlineData(0xFFFF)]
    public void AddUnderANestedRecordThenDeleteGivesBackTheSameBytes(int mode)
    {
        AttributeReader ckb = new AttributeReader(Sample(), (ushort)mode);
        byte[] before = ckb.ToByteArray();
        // GetLstC(0) lists the root's children with their record ids. The ids of a and then a2 are
        // found one level at a time.
        long a = ckb.GetLstC(0).LstC[0].Id;
        long a2 = ckb.GetLstC(a).LstC[1].Id;

        // The new record sits two levels below the root, so the enclosing records must still frame
        // it correctly, and "b" must still be found after "a".
        long added = ckb.Add(new TreeNode { text = "new", Data = new byte[40] }, a2);
        TreeNode D = AttributeReader.FromCKB(ckb.ToByteArray());
        Assert.Equal("new", D.LstC[0].LstC[1].LstC[0].text);
        Assert.Equal("b", D.LstC[1].text);
        Assert.Equal("new", ckb.Read_text(added));

        // Delete takes the parent id and then the child id. Undoing the add must restore the
        // original bytes exactly.
        ckb.Delete(a2, added);
        Assert.Equal(before, ckb.ToByteArray());
    }

    [Fact]
    public void ReadersAndEditsInPlace()
    {
        AttributeReader ckb = new AttributeReader(Sample(), 0x4B07);
        long a = ckb.GetLstC(0).LstC[0].Id;

        TreeNode Cret = new TreeNode();
        // GetAttrWithLst puts the record at a into Cret as its child, together with that record's
        // own children.
        ckb.GetAttrWithLst(a, Cret);
        Assert.Equal("a", Cret.LstC[0].text);
        Assert.Equal(new[] { "a1", "a2" }, new[] { Cret.LstC[0].LstC[0].text, Cret.LstC[0].LstC[1].text });

        Assert.Equal("Root", ckb.Read_t(0));
        Assert.Equal(new byte[] { 1 }, ckb.Read_b(a));
        Assert.Equal(1, ckb.Read_lenb(a));
        // The Kind and Label2 rewrites keep their lengths ("k1" to "k2", "00" to "01"), and the
        // reads after them return the new values.
        ckb.RewriteCt(a, "k2");
        ckb.RewriteCl(a, "01");
        Assert.Equal("k2", ckb.Read_t(a));
        Assert.Equal("01", ckb.Read_l(a));
        // Extract returns the bytes of record b, which wrap as a tree whose root is "b". It also
        // removes b from the root, leaving one child.
        byte[] extracted = ckb.Extract(0, ckb.GetLstC(0).LstC[1].Id);
        Assert.Equal("b", AttributeReader.FromCKB(new AttributeReader(extracted, 0x4B07).ToByteArray()).text);
        Assert.Single(AttributeReader.FromCKB(ckb.ToByteArray()).LstC);

        // Rewrites in place: a packed L0 ushort, an L5 ushort list with its width bitmap, an A9 array.
        ckb = new AttributeReader(new TreeNode { text = "root" }, 0x4B07);
        long l0 = ckb.Add(new TreeNode.ListNode { Payload = new List<ushort> { 5000 } }, 0);
        ckb.RewriteL(l0, new List<ushort> { 300 });
        Assert.Equal(new List<ushort> { 300 }, ((TreeNode.ListNode)ckb.Read(l0)).Payload);
        ckb = new AttributeReader(new TreeNode { text = "root" }, 0x4B57);
        long l5 = ckb.Add(new TreeNode.ListNode { Payload = new List<ushort> { 1, 300, 2 } }, 0);
        // The record added after the list must stay readable once the list is rewritten.
        ckb.Add(new TreeNode { text = "after" }, 0);
        ckb.RewriteL(l5, new List<ushort> { 3, 400, 4 });
        TreeNode D = AttributeReader.FromCKB(ckb.ToByteArray());
        Assert.Equal(new List<ushort> { 3, 400, 4 }, D.LstL[0].Payload);
        Assert.Equal("after", D.LstC[0].text);
        ckb = new AttributeReader(new TreeNode { text = "root" }, 0x4B09);
        long a9 = ckb.Add(new TreeNode.Neuron { Value = new byte[] { 1, 2, 3 } }, 0);
        ckb.RewriteA(a9, new byte[] { 4, 5, 6 });
        Assert.Equal(new byte[] { 4, 5, 6 }, AttributeReader.FromCKB(ckb.ToByteArray()).LstA[0].Value);
        // Skipping an L6 header reads the width map of a uint list once: nothing is found inside it.
        ckb = new AttributeReader(new TreeNode { text = "root" }, 0x4B67);
        long l6 = ckb.Add(new TreeNode.ListNode { Payload = new List<uint> { 0x01000000, 0x01000000, 0x01000000, 0x01000000, 1, 1, 1, 1 } }, 0);
        Assert.Empty(ckb.GetLst(l6).LstA);
    }

    // R2 and R4 put the child count before the length's high byte; R10's tag bit 7 marks a byte
    // array; R13 has one size byte.
    [Theory]
    [InlineData(0x2B07, new byte[] { 12, 13, 14 })]
    [InlineData(0x4B07, new byte[] { 12, 13, 14 })]
    [InlineData(0xAB07, new byte[] { 12, 13, 14 })]
    [InlineData(0xAB07, (byte)5)]
    [InlineData(0xDB07, (byte)5)]
    public void RuleLengthAndPositionAreWhereTheWriterPutThem(int mode, object value)
    {
        TreeNode C = new TreeNode { text = "root" };
        TreeNode.RawAttribute R = new TreeNode.RawAttribute { Value = value };
        // The three children sit inside the rule record with its value, so the length and position
        // fields must still point at the value itself.
        foreach (string t in new[] { "a", "b", "c" }) R.AddChild = new TreeNode { text = t };
        C.Rule = R;
        AttributeReader ckb = new AttributeReader(C, (ushort)mode);
        // Position4 of the read-back rule serves as its record id for Read_lenr and Read_posr.
        long r = AttributeReader.FromCKB(ckb.ToByteArray()).LstR[0].Position4;
        // A single-byte value is compared as a one-element array.
        byte[] expected = value as byte[] ?? new[] { (byte)value };
        Assert.Equal(expected.Length, ckb.Read_lenr(r));
        long p = ckb.Read_posr(r);
        // Read_posr gives the stream position of the value's first byte, and each byte is read
        // straight from the stream.
        Assert.Equal(expected, expected.Select((b, i) => ckb.Stream.GetByte(p + i)));
    }

    [Fact]
    public void RuleLengthAbove64KKeepsItsTopBit()
    {
        TreeNode C = new TreeNode { text = "root" };
        TreeNode.RawAttribute R = new TreeNode.RawAttribute { Value = (byte)1 };
        C.Rule = R;
        AttributeReader ckb = new AttributeReader(C, 0xAB00);
        long r = AttributeReader.FromCKB(ckb.ToByteArray()).LstR[0].Position4;
        // A 66000-byte child is added inside the rule record. Its length must then reach to the
        // end of the root and exceed 0x10000.
        ckb.Add(new TreeNode { text = "big", Data = new byte[66000] }, r);
        Assert.Equal(ckb.Len(0) - r, ckb.Len(r));
        Assert.True(ckb.Len(r) > 0x10000);
        // The same child is added to the in-memory rule, so writing the tree afresh must match the
        // bytes edited in place.
        R.AddChild = new TreeNode { text = "big", Data = new byte[66000] };
        byte[] ba = AttributeReader.SerializeTree(C, 0xAB00);
        Assert.Equal(ba, ckb.ToByteArray());
        // Reading the large tree back and writing it again must also give the same bytes.
        Assert.Equal(ba, AttributeReader.SerializeTree(AttributeReader.FromCKB(ba), 0xAB00));
    }

    [Theory]
    [InlineData(0xFFFF)]
    [InlineData(0x0C00)]
    public void ReserveRWithANullValueReadsBack(int mode)
    {
        AttributeReader ckb = new AttributeReader(Sample(), (ushort)mode);
        long a = ckb.GetLstC(0).LstC[0].Id;

        // A null value is reserved both under "a" and under the root. Each gets exactly one rule,
        // and their children and siblings still read back unchanged.
        ckb.ReserveR(new TreeNode.RawAttribute { Value = null }, a);
        ckb.ReserveR(new TreeNode.RawAttribute { Value = null }, 0);

        TreeNode D = AttributeReader.FromCKB(ckb.ToByteArray());
        Assert.Single(D.LstR);
        Assert.Single(D.LstC[0].LstR);
        Assert.Equal(new[] { "a1", "a2" }, new[] { D.LstC[0].LstC[0].text, D.LstC[0].LstC[1].text });
        Assert.Equal("b", D.LstC[1].text);
    }
}
