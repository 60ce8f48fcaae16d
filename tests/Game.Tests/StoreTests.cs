/*
 * Exercises the content store reached through ContentAccess and AssociateIndex. Each test builds a
 * store with CreateRCC, adds themes and named contents or bare associates, and checks what the
 * queries return. Most checks run after a round trip through ExportBytes and CreateRCC(byte[]), so
 * the queries must give the same answers from the exported bytes. Other tests cover renaming and
 * deleting, the space freed by DeleteByAssociate, grouped id lookups, and reservations read back
 * through both AssociateIndex and AttributeReader.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static TORRORIO;

public class StoreTests
{
    /// <summary>
    /// Builds a repeatable pattern for comparing stored content byte by byte. The cast wraps modulo
    /// 256. The i / 251 term adds one for each full 251 bytes, so the pattern breaks from the
    /// 256-byte period that i * 7 alone would have. For seed 3, i = 0 gives 3, i = 1 gives 10 and i
    /// = 251 gives 1761 mod 256 = 225.
    /// </summary>
    static byte[] Bytes(int length, int seed)
    {
        byte[] ba = new byte[length];
        for (int i = 0; i < length; i++) ba[i] = (byte)(i * 7 + seed + i / 251);
        return ba;
    }

    [Fact]
    public void StoreSavedAndLoadedAnswersItsCalls()
    {
        AssociateIndex rcc = ContentAccess.CreateRCC();
        // At 2 * LenCluster + 100 bytes, the content needs more than two LenCluster-sized units
        // and must still read back whole.
        byte[] big = Bytes(2 * ContentAccess.LenCluster + 100, 3);
        ContentAccess.AddTheme("Image", rcc);
        ContentAccess.AddContent("Image", "big", big, rcc);
        // A second AddContent under the same name keeps the first part: SearchContent below
        // returns both parts joined, and SearchLstContent returns them as separate entries.
        ContentAccess.AddContent("Image", "small", new byte[] { 1, 2, 3 }, rcc);
        ContentAccess.AddContent("Image", "small", new byte[] { 4, 5 }, rcc);
        // Empty content still creates the associate: it is listed and reads back as an empty
        // array.
        ContentAccess.AddContent("Image", "empty", new byte[0], rcc);
        ContentAccess.AddTheme("Words", rcc);
        // These associates carry no content, and "ab" is a prefix of "abc" and "abd".
        foreach (string word in new[] { "abc", "ab", "abd", "x" }) ContentAccess.AddAssociate("Words", word, rcc);

        // Every query from here on runs against the store rebuilt from the exported bytes, not the
        // one that was built.
        AssociateIndex loaded = ContentAccess.CreateRCC(rcc.ExportBytes());

        Assert.Equal(new[] { "Image", "Words" }, ContentAccess.GetLstTheme(loaded));
        Assert.Equal(big, ContentAccess.SearchContent("Image", "big", loaded));
        Assert.Empty(ContentAccess.SearchContent("Image", "empty", loaded));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ContentAccess.SearchContent("Image", "small", loaded));
        // The selector picks parts: "all" gives every part, "begin" the first, "last" the last,
        // and a number is a zero-based index. "2" is past the two parts and gives an empty result
        // rather than an error.
        Assert.Equal(new[] { new byte[] { 1, 2, 3 }, new byte[] { 4, 5 } }, ContentAccess.SearchLstContent("Image", "small", "all", loaded));
        Assert.Equal(new[] { new byte[] { 1, 2, 3 } }, ContentAccess.SearchLstContent("Image", "small", "begin", loaded));
        Assert.Equal(new[] { new byte[] { 4, 5 } }, ContentAccess.SearchLstContent("Image", "small", "last", loaded));
        Assert.Equal(new[] { new byte[] { 4, 5 } }, ContentAccess.SearchLstContent("Image", "small", "1", loaded));
        Assert.Empty(ContentAccess.SearchLstContent("Image", "small", "2", loaded));
        // The insertion order was big, small, empty, so the listing comes back sorted, not in the
        // order of adding.
        Assert.Equal(new[] { "big", "empty", "small" }, ContentAccess.GetLstAssociate("Image", loaded));

        // Unload turns the store into a tree with one child per theme and one grandchild per
        // associate, in the same sorted order, holding its content in Data.
        TreeNode unloaded = ContentAccess.Unload(loaded);
        Assert.Equal(new[] { "Image", "Words" }, unloaded.LstC.Select(t => t.text));
        Assert.Equal(big, unloaded.LstC[0].LstC[0].Data);
        Assert.Empty(unloaded.LstC[0].LstC[1].Data);
        // Only the start of the About text is pinned, including its item count.
        Assert.StartsWith("items=6 Temp RCC TAC", ContentAccess.About(loaded));
    }

    [Fact]
    public void AnAssociateIsWhereItEndsNotWhereItSplits()
    {
        AssociateIndex rcc = ContentAccess.CreateRCC();
        ContentAccess.AddTheme("Words", rcc);
        foreach (string word in new[] { "abc", "ab", "abd", "0000", "0102" }) ContentAccess.AddAssociate("Words", word, rcc);
        rcc = ContentAccess.CreateRCC(rcc.ExportBytes());

        // Digits sort before letters, and a word sorts before the longer words it prefixes.
        Assert.Equal(new[] { "0000", "0102", "ab", "abc", "abd" }, ContentAccess.GetLstAssociate("Words", rcc));
        Assert.True(ContentAccess.IsAssociate("Words", "ab", rcc));
        Assert.True(ContentAccess.IsAssociate("Words", "0102", rcc));
        Assert.False(ContentAccess.IsAssociate("Words", "0", rcc));
        Assert.False(ContentAccess.IsAssociate("Words", "a", rcc));
        Assert.False(ContentAccess.IsAssociate("Words", "abx", rcc));
    }

    [Fact]
    public void RenameDeleteClearAndDeleteTheme()
    {
        AssociateIndex rcc = ContentAccess.CreateRCC();
        // "Image" is a prefix of "Images", which is added first. The final theme listing shows
        // that both survive and that the shorter name sorts first.
        ContentAccess.AddTheme("Images", rcc);
        ContentAccess.AddTheme("Image", rcc);
        ContentAccess.AddTheme("Sound", rcc);
        ContentAccess.AddContent("Image", "a.png", new byte[] { 1 }, rcc);
        ContentAccess.AddContent("Image", "b.png", new byte[] { 2 }, rcc);
        ContentAccess.AddContent("Image", "c.png", new byte[] { 3 }, rcc);
        ContentAccess.AddContent("Sound", "a.wav", new byte[] { 4 }, rcc);

        ContentAccess.RenameAssociate("Image", "a.png", "z.png", rcc);
        ContentAccess.DeleteAssociate("Image", "b.png", rcc);
        // ClearAssociate keeps the name listed but empties its content, unlike DeleteAssociate
        // above, which removes the name.
        ContentAccess.ClearAssociate("Image", "c.png", rcc);
        // Renaming a theme keeps its contents reachable under the new name.
        ContentAccess.RenameTheme("Sound", "Audio", rcc);

        Assert.Equal(new[] { "c.png", "z.png" }, ContentAccess.GetLstAssociate("Image", rcc));
        Assert.Equal(new byte[] { 1 }, ContentAccess.SearchContent("Image", "z.png", rcc));
        Assert.Empty(ContentAccess.SearchContent("Image", "c.png", rcc));
        Assert.False(ContentAccess.IsAssociate("Image", "b.png", rcc));
        Assert.Equal(new byte[] { 4 }, ContentAccess.SearchContent("Audio", "a.wav", rcc));

        ContentAccess.DeleteTheme("Audio", rcc);
        Assert.Equal(new[] { "Image", "Images" }, ContentAccess.GetLstTheme(rcc));
    }

    [Fact]
    public void DeleteByAssociateFreesTheContentItHolds()
    {
        AssociateIndex rcc = ContentAccess.CreateRCC();
        // This record is stored directly and is not reached through any theme. It must still read
        // back after the deletions below.
        long id1 = rcc.AddToCrypt(new TreeNode.RawAttribute { Value = new byte[] { 9, 9, 9 } }, 1, 1);
        ContentAccess.AddTheme("Image", rcc);
        ContentAccess.AddContent("Image", "keep", new byte[] { 5, 6 }, rcc);
        // The export size is taken after "keep" is added and before "gone" and "late". Deleting
        // those two later must bring the export back to exactly this size.
        int size = rcc.ExportBytes().Length;
        ContentAccess.AddContent("Image", "gone", Bytes(500, 1), rcc);
        ContentAccess.AddContent("Image", "late", new byte[] { 7, 8 }, rcc);
        Assert.Equal(new byte[] { 7, 8 }, ContentAccess.SearchContent("Image", "late", rcc));
        byte[] before = rcc.ExportBytes();
        // Deleting an unknown associate throws, and the store's exported bytes must not change.
        var ex = Assert.ThrowsAny<System.Exception>(() => rcc.DeleteByAssociate("Image", TreeNode.ToBA("none")));
        Assert.Contains("_SearchAssociateLstPos", ex.Message);
        Assert.Equal(before, rcc.ExportBytes());

        rcc.DeleteByAssociate("Image", TreeNode.ToBA("gone"));

        // "late" was written after "gone", so it must stay readable once the space of "gone" is
        // freed.
        Assert.Equal(new byte[] { 7, 8 }, ContentAccess.SearchContent("Image", "late", rcc));
        rcc.DeleteByAssociate("Image", TreeNode.ToBA("late"));
        Assert.Equal(size, rcc.ExportBytes().Length);
        Assert.Equal(new[] { "keep" }, ContentAccess.GetLstAssociate("Image", rcc));
        Assert.Equal(new byte[] { 5, 6 }, ContentAccess.SearchContent("Image", "keep", rcc));
        Assert.Equal(new byte[] { 9, 9, 9 }, (byte[])((TreeNode.RawAttribute)rcc.ReadFromCrypt(id1)).Value);

        // AssociateId binds an existing id to a new name under the theme. Deleting through that
        // name must leave "keep" intact.
        rcc.AssociateId("Image", TreeNode.ToBA("record"), id1);
        rcc.DeleteByAssociate("Image", TreeNode.ToBA("record"));
        Assert.Equal(new byte[] { 5, 6 }, ContentAccess.SearchContent("Image", "keep", rcc));
    }

    [Fact]
    public void AGroupSearchKeepsTheGroupsOfEveryQuery()
    {
        AssociateIndex rcc = ContentAccess.CreateRCC();
        // Each associate maps to a list of ids. SearchLstGroupId must return one list per queried
        // associate, not one merged list.
        rcc.AssociateGroupId("Words", TreeNode.ToBA("a"), new List<long> { 1, 2 });
        rcc.AssociateGroupId("Words", TreeNode.ToBA("b"), new List<long> { 3 });
        // Each assignment to Child appends, so the query holds the theme and then the two
        // associates in the order the results must come back.
        TreeNode query = new TreeNode { Kind = "LstAssociate" };
        query.Child = new TreeNode { Kind = "Theme", text = "Words" };
        query.Child = new TreeNode { Kind = "Associate", Data = TreeNode.ToBA("a") };
        query.Child = new TreeNode { Kind = "Associate", Data = TreeNode.ToBA("b") };

        Assert.Equal(new[] { new List<long> { 1, 2 }, new List<long> { 3 } }, rcc.SearchLstGroupId(query));
    }

    [Fact]
    public void AReservationReadsBackItsLength()
    {
        AssociateIndex rcc = ContentAccess.CreateRCC();
        // The value holds the 8 bytes of a long giving the length to reserve, so reading the
        // reservation back gives 300 bytes.
        long id = rcc.ReserveToCrypt(new TreeNode.RawAttribute { Value = System.BitConverter.GetBytes(300L) }, 1, 2);

        Assert.Equal(300, ((byte[])((TreeNode.RawAttribute)rcc.ReadFromCrypt(id)).Value).Length);

        AttributeReader ckb = new AttributeReader(new TreeNode { text = "root" }, 0x2B07);
        ckb.ReserveR(new TreeNode.RawAttribute { Value = System.BitConverter.GetBytes(100L) }, 0);
        Assert.Equal(100, ((byte[])AttributeReader.FromCKB(ckb.ToByteArray()).LstR[0].Value).Length);

        ckb = new AttributeReader(new TreeNode { text = "root" }, 0x0B07);
        // A zero-length reservation reads back empty, and the record added after it must still
        // parse as the root's child.
        ckb.ReserveR(new TreeNode.RawAttribute { Value = System.BitConverter.GetBytes(0L) }, 0);
        ckb.Add(new TreeNode { text = "after" }, 0);
        TreeNode D = AttributeReader.FromCKB(ckb.ToByteArray());
        Assert.Empty((byte[])D.LstR[0].Value);
        Assert.Equal("after", D.LstC[0].text);
    }
}
