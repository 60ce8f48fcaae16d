/*
 * Runs the content-service client functions against ContentService, which serves a temporary
 * folder over HTTP on loopback. The constructor lays out the folder and starts the service, and
 * TORRORIO.url points every client call at it. Each test writes files into the folder, then checks
 * what the client returns and what the service writes back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static TORRORIO;

/// <summary>The content-service client against the local replacement, on a free loopback port.</summary>
public class ContentServiceTests : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N"));
    readonly HttpListener service;

    public ContentServiceTests()
    {
        Directory.CreateDirectory(Path.Combine(folder, "Image"));
        Directory.CreateDirectory(Path.Combine(folder, "Sound"));
        // Binding to port 0 lets the OS choose a free port. The listener is stopped at once so
        // that the service can bind that same port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        service = ContentService.Start(port, folder);
        TORRORIO.url = "http://127.0.0.1:" + port;
    }

    public void Dispose() { service.Close(); }

    [Fact]
    public void ImagesAndSoundsComeFromTheServiceAndImagesAreCached()
    {
        string name = Guid.NewGuid().ToString("N") + ".png";
        File.WriteAllBytes(Path.Combine(folder, "Image", name), new byte[] { 1, 2, 3 });
        File.WriteAllBytes(Path.Combine(folder, "Sound", "s.wav"), new byte[] { 0, 0, 0xFF, 0x7F, 0x01, 0x80 });

        Assert.Equal(new byte[] { 1, 2, 3 }, GetImageGtk(name));
        File.Delete(Path.Combine(folder, "Image", name));
        // The image file has just been deleted, so the same bytes can only come from the client's
        // cache.
        Assert.Equal(new byte[] { 1, 2, 3 }, GetImageGtk(name));
        Assert.Null(GetImageGtk("missing.png"));
        // Read as 16-bit little-endian samples, the bytes are 0, 32767 and -32767. The expected 0,
        // 1 and -1 are those values scaled by 1/32767.
        Assert.Equal(new float[] { 0, 1, -1 }, GetSoundGtk("s.wav"));
        Assert.Null(GetSoundGtk("missing.wav"));
    }

    [Fact]
    public void DictionaryFeedbackMailAndUnknownRequests()
    {
        File.WriteAllLines(Path.Combine(folder, "EN.txt"), new[] { "cat\tкіт", "dog\tпес", "cat\tкішка" });

        TreeNode entries = SearchDicGtk("EN", "cat");
        Assert.Equal(new[] { "кіт", "кішка" }, entries.LstC.Select(c => c.text));
        Assert.Empty(SearchDicGtk("EN", "cow").LstC);

        Assert.Equal("OK Sent Відправлено", Feedback("fine game"));
        Assert.Equal("OK Sent Відправлено", Feedback("  "));
        // A blank message is stored as the word empty, and each feedback entry takes its own line.
        Assert.Equal("fine game\nempty\n", File.ReadAllText(Path.Combine(folder, "feedback.txt")));

        Assert.Equal("OK Sent Відправлено", SendMail("Hello", "The body"));
        Assert.Equal("Subject: Hello\n\nThe body", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "mail")).Single()));

        TreeNode reply = PostG3(new TreeNode { Kind = "Weather", text = "Kyiv" });
        Assert.Equal("Unknown", reply.Kind);
        Assert.Equal("not known: Weather", reply.text);
    }
}
