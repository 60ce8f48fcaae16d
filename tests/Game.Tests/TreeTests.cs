using System.Collections.Generic;
using Xunit;
using static TORRORIO;

public class TreeTests
{
    [Fact]
    public void SerializeTreeReadsBackFieldByField()
    {
        TreeNode C = new TreeNode { text = "hello", Kind = "k", Theme = "th", Key2 = "key", Label2 = "lab", Data = new byte[] { 1, 2, 3 } };
        C.Child = new TreeNode { text = "child", Data = new byte[0] };
        C.Alias = new TreeNode.Neuron { Value = new byte[] { 9, 8 } };
        C.Rule = new TreeNode.RawAttribute { Value = new byte[] { 7 } };
        C.Label = new TreeNode.ListNode { Payload = new List<byte> { 5 } };

        TreeNode D = AttributeReader.FromCKB(AttributeReader.SerializeTree(C, 0x0C00));

        Assert.Equal(new[] { "hello", "k", "th", "key", "lab" }, new[] { D.text, D.Kind, D.Theme, D.Key2, D.Label2 });
        Assert.Equal(C.Data, D.Data);
        Assert.Equal("child", D.LstC[0].text);
        Assert.Empty(D.LstC[0].Data);
        Assert.Null(D.LstC[0].Kind);
        Assert.Equal(new byte[] { 9, 8 }, (byte[])D.LstA[0].Value);
        Assert.Equal(new byte[] { 7 }, (byte[])D.LstR[0].Value);
        Assert.Equal(new List<byte> { 5 }, (List<byte>)D.LstL[0].Payload);
    }
}
