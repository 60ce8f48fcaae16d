/*
 * Trains an RBF net and two self-organizing map configurations with the helpers from
 * NeuralNetTests, then checks their recall. Each test also checks that a net rebuilt from
 * StoredBytes recalls the same. Winner requires a map's output to hold exactly one 1 and returns
 * that 1's index.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static TORRORIO;
using static NeuralNetTests;

public class NeuralNetMapTests
{
    [Fact]
    public void RBFLearnsXorAndSurvivesSavingAndLoading()
    {
        NeuralNet nn = new NeuralNet("RBF:2|_-4|G-1|_");
        // XOR on corners 2 apart, (2, 2) first: each corner takes a centre of its own.
        List<List<byte>> input = Vectors(new byte[] { 2, 2 }, new byte[] { 0, 0 }, new byte[] { 0, 2 }, new byte[] { 2, 0 });
        nn.Learn(LearningSet(300, 0.5f, input, Vectors(new byte[] { 0 }, new byte[] { 0 }, new byte[] { 1 }, new byte[] { 1 })));

        Assert.True(Recall(nn, 0, 0)[0] < 0.5f);
        Assert.True(Recall(nn, 0, 2)[0] > 0.5f);
        Assert.True(Recall(nn, 2, 0)[0] > 0.5f);
        float no = Recall(nn, 2, 2)[0];
        Assert.True(no < 0.5f);
        // The check uses Equal, not a tolerance: the rebuilt net must give the very same float.
        Assert.Equal(no, Recall(new NeuralNet(nn.StoredBytes), 2, 2)[0]);
    }

    static int Winner(NeuralNet nn, params float[] input)
    {
        List<float> output = Recall(nn, input);
        Assert.Equal(1, output.Count(o => o == 1));
        return output.IndexOf(1);
    }

    [Theory]
    [InlineData("SOFM:3|_-4|_/2x2f1")]
    [InlineData("SOFMG:3|_-4|_/2x2f1")]
    public void MapsSendTwoClustersToTwoWinnersAndSurviveSavingAndLoading(string config)
    {
        NeuralNet nn = new NeuralNet(config);
        // These are two clusters of three vectors, one near 0 and one near 9. The set has no
        // targets.
        List<List<byte>> input = Vectors(new byte[] { 0, 0, 1 }, new byte[] { 1, 0, 0 }, new byte[] { 9, 9, 8 }, new byte[] { 0, 1, 0 }, new byte[] { 8, 9, 9 }, new byte[] { 9, 8, 9 });
        nn.Learn(LearningSet(50, 0.5f, input, null));

        int low = Winner(nn, 0, 0, 1), high = Winner(nn, 9, 9, 8);
        Assert.NotEqual(low, high);
        Assert.Equal(low, Winner(nn, 1, 0, 0));
        // The unseen input (0.5, 0.5, 0.5) must land on the low cluster's winner.
        Assert.Equal(low, Winner(nn, 0.5f, 0.5f, 0.5f));
        Assert.Equal(high, Winner(nn, 9, 8, 9));
        Assert.Equal(high, Winner(new NeuralNet(nn.StoredBytes), 8, 9, 9));
    }
}
