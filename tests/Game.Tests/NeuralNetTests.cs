/*
 * Holds the helpers that the other network tests share, and checks feed-forward,
 * associative-memory and bounded-output nets. LearningSet builds the TreeNode that Learn reads:
 * the parameters as named text, the input vectors and, when given, the output vectors as child
 * nodes. Recall feeds an input, runs the net and returns its output list. The tests check learned
 * outputs, nets rebuilt from StoredBytes, and the per-neuron values a net reports as text.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static TORRORIO;

public class NeuralNetTests
{
    /// <summary>A learning set as LearnFFN reads it: the parameters as text, the vectors as GetCLstVector makes them.</summary>
    public static TreeNode LearningSet(int epoch, float norm, List<List<byte>> input, List<List<byte>> output)
    {
        TreeNode set = new TreeNode { Kind = "LearningSet" };
        set.Text(epoch.ToString(), "epoch");
        set.Text(TreeNode.FromSingle(norm), "norm");
        set.Text("0.05", "converge");
        set.Text("0.5", "alfa");
        set.Text("5", "maxCount");
        set.Child = NeuralNet.GetCLstVector("Input", null, input);
        // Output is left out for nets trained without targets, such as the maps and AM.
        if (output != null) set.Child = NeuralNet.GetCLstVector("Output", null, output);
        return set;
    }

    public static List<List<byte>> Vectors(params byte[][] rows) { return rows.Select(r => r.ToList()).ToList(); }

    public static List<float> Recall(NeuralNet nn, params float[] input)
    {
        nn.Input(input.ToList());
        nn.Run();
        return nn.Output();
    }

    [Fact]
    public void FFNLearnsAndAndSurvivesSavingAndLoading()
    {
        NeuralNet nn = new NeuralNet("FFN:3|_-3|t-1|s");
        // The third input is always 1, a constant term beside the two AND inputs.
        List<List<byte>> input = Vectors(new byte[] { 0, 0, 1 }, new byte[] { 0, 1, 1 }, new byte[] { 1, 0, 1 }, new byte[] { 1, 1, 1 });
        nn.Learn(LearningSet(300, 1, input, Vectors(new byte[] { 0 }, new byte[] { 0 }, new byte[] { 0 }, new byte[] { 1 })));

        Assert.True(Recall(nn, 0, 0, 1)[0] < 0.5f);
        Assert.True(Recall(nn, 0, 1, 1)[0] < 0.5f);
        Assert.True(Recall(nn, 1, 0, 1)[0] < 0.5f);
        float yes = Recall(nn, 1, 1, 1)[0];
        Assert.True(yes > 0.5f);

        NeuralNet loaded = new NeuralNet(nn.StoredBytes);
        Assert.Equal("FFN", loaded.TypeNN);
        Assert.Equal(nn.Config, loaded.Config);
        Assert.Equal(yes, Recall(loaded, 1, 1, 1)[0]);
        Assert.Equal(new[] { "0", "1", "2" }, loaded.GetLstLayer().LstC.Select(l => l.text));
        Assert.Single(loaded.GetLstLstRelation(1, 0).LstC[0].LstC);
        // The output neuron's stored output text is the last recall's value, written as FromSingle
        // writes it.
        Assert.Equal(TreeNode.FromSingle(yes), loaded.GetNeuron(2, 0).Text("output"));

        // One vector stops being passed once its output is within converge.
        nn = new NeuralNet("FFN:1|_-1|s");
        TreeNode set = LearningSet(1, 1, Vectors(new byte[] { 1 }), Vectors(new byte[] { 1 }));
        // Converge 0.3 on a target of 1 puts the stopping point at 0.7. The output therefore ends
        // just past 0.7, under 0.8, rather than near 1.
        set.Text("0.3", "converge");
        set.Text("2000", "maxCount");
        nn.Learn(set);
        Assert.InRange(Recall(nn, 1)[0], 0.7f, 0.8f);
    }

    [Fact]
    public void AMRecallsAStoredPatternFromANoisyOne()
    {
        NeuralNet nn = new NeuralNet("AM:8|sgn");
        // The 0/1 pattern is taken as signs, with 0 as -1.
        nn.Learn(LearningSet(1, 1, Vectors(new byte[] { 1, 1, 1, 1, 0, 0, 0, 0 }), null));

        // Hebbian weights: each of the 7 links of a neuron is the product of the two signs.
        foreach (int neuron in new[] { 0, 3, 7 })
            Assert.All(nn.GetLstLstRelation(0, neuron).LstC[0].LstC, r => Assert.Equal("1", r.Text("weight").TrimStart('-')));

        // The input differs from the stored pattern at positions 1 and 7, and recall returns the
        // stored signs.
        Assert.Equal(new float[] { 1, 1, 1, 1, -1, -1, -1, -1 }, Recall(nn, 1, 0, 1, 1, 0, 0, 0, 1));
    }

    [Fact]
    public void BAMRecallsThePairedVector()
    {
        NeuralNet nn = new NeuralNet("BAM:4|sgn-3|sgn");
        // Pairs 1010 with 110 and 1100 with 011. Recall gives the paired output as signs, with 0
        // as -1.
        nn.Learn(LearningSet(1, 1, Vectors(new byte[] { 1, 0, 1, 0 }, new byte[] { 1, 1, 0, 0 }), Vectors(new byte[] { 1, 1, 0 }, new byte[] { 0, 1, 1 })));

        Assert.Equal(new float[] { 1, 1, -1 }, Recall(nn, 1, 0, 1, 0));
        Assert.Equal(new float[] { -1, 1, 1 }, Recall(nn, 1, 1, 0, 0));
    }

    [Fact]
    public void NeuronsReportTheirValuesAsFromSingleWritesThem()
    {
        NeuralNet nn = new NeuralNet("FFN:4|_-1|_");
        nn.Input(new List<float> { 2, 100, 0.004f, 2.5f });

        TreeNode layer = nn.GetLstNeuron(0);
        // Values come back as FromSingle writes them, so 0.004f reads as 0.004.
        Assert.Equal(new[] { "2", "100", "0.004", "2.5" }, layer.LstC.Select(n => n.Text("input")));
        Assert.Equal("100", nn.GetNeuron(0, 1).Text("output"));
        // Layer 1 reads 0 because Run has not been called.
        Assert.Equal("0", nn.GetNeuron(1, 0).Text("output"));
        // The receptor count is the first layer's size, 4.
        Assert.Equal(4, NeuralNet.GetReceptorCountConfig(nn.Config));
    }

    [Fact]
    public void ATwoSidedBoundKeepsOutputsWithinIt()
    {
        NeuralNet nn = new NeuralNet("FFN:3|0.2x0.8");
        nn.Input(new List<float> { 5, -5, 0.5f });
        // 0.2x0.8 bounds both sides: 5 gives 0.8, -5 gives 0.2, and 0.5 passes unchanged.
        Assert.Equal(new float[] { 0.8f, 0.2f, 0.5f }, nn.Output());

        // x0.8 bounds only the top, and 0.2x bounds only the bottom.
        nn = new NeuralNet("FFN:2|x0.8-2|0.2x");
        nn.Input(new List<float> { 5, 0.5f });
        Assert.Equal(new[] { "0.8", "0.5" }, nn.GetLstNeuron(0).LstC.Select(n => n.Text("output")));
    }
}
