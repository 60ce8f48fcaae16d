/*
 * Trains two recurrent nets on a sequence and a convolutional net on bar images. Recall is then
 * checked on both the trained net and a net rebuilt from StoredBytes.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static TORRORIO;
using static NeuralNetTests;

public class NeuralNetStepTests
{
    // The same input at every step with targets 1, 0, 1, 0, ...: only the context tells the steps apart.
    [Theory]
    [InlineData("SRN:2|_-4|s-1|s")]
    [InlineData("RMLP:2|_-4|s-4|s-1|s")]
    public void RecurrentNetsLearnASequenceThatNeedsTheContext(string config)
    {
        NeuralNet nn = new NeuralNet(config);
        List<List<byte>> input = Enumerable.Repeat(new List<byte> { 1, 1 }, 6).ToList();
        // i = 0..5 gives the targets 1, 0, 1, 0, 1, 0.
        List<List<byte>> output = Enumerable.Range(0, 6).Select(i => new List<byte> { (byte)(1 - i % 2) }).ToList();
        nn.Learn(LearningSet(300, 0.5f, input, output));
        byte[] stored = nn.StoredBytes;

        foreach (NeuralNet run in new[] { nn, new NeuralNet(stored) })
            for (int step = 0; step < 6; step++)
                Assert.True(Recall(run, 1, 1)[0] > 0.5f == (step % 2 == 0), "step " + step);
    }

    static float[] Bar(bool vertical, int at)
    {
        float[] image = new float[16];
        // A vertical bar fills column at of a row-major 4 x 4 image, and a horizontal bar fills
        // row at. For example, Bar(true, 2) sets 2, 6, 10 and 14, and Bar(false, 2) sets 8 to 11.
        for (int i = 0; i < 4; i++) image[vertical ? i * 4 + at : at * 4 + i] = 1;
        return image;
    }

    [Fact]
    public void CNVTellsAVerticalBarFromAHorizontalOne()
    {
        NeuralNet nn = new NeuralNet("CNV:16|_/4x4f1-18|s/3x3f2-1|s");
        List<List<byte>> input = new List<List<byte>>(), output = new List<List<byte>>();
        for (int at = 0; at < 4; at++)
        {
            input.Add(Bar(true, at).Select(f => (byte)f).ToList());
            output.Add(new List<byte> { 1 });
            input.Add(Bar(false, at).Select(f => (byte)f).ToList());
            output.Add(new List<byte> { 0 });
        }
        nn.Learn(LearningSet(100, 0.5f, input, output));
        NeuralNet loaded = new NeuralNet(nn.StoredBytes);

        for (int at = 0; at < 4; at++)
        {
            Assert.True(Recall(nn, Bar(true, at))[0] > 0.5f);
            Assert.True(Recall(nn, Bar(false, at))[0] < 0.5f);
        }
        Assert.Equal(Recall(nn, Bar(true, 2)), Recall(loaded, Bar(true, 2)));
        // Two maps of 3 x 3, each with one 2 x 2 kernel on its first neuron.
        Assert.Equal(4, loaded.GetLstLstRelation(1, 9).LstC.Last().LstC.Count);
    }
}
