// A small local replacement for the content service that TORRORIO.url points at (the real service
// can't be had here). It answers POST /gtk/g3 and /gtk/gtktorrorio as TORRORIO.Post sends them: the
// body is "=" and the Base64 of a tree serialised with AttributeReader, and the reply is the Base64
// of a tree in the same mode. It serves files from one folder:
//   SearchFS  (text Image or Sound, Label2 a file name): FOLDER/Image or FOLDER/Sound/NAME as Data of the first child;
//   SearchDic (Theme a dictionary, Label2 a word): each line "WORD<TAB>ENTRY" of FOLDER/THEME.txt, a child each;
//   Feedback  (text): appended to FOLDER/feedback.txt;
//   SendMail  (Theme the subject, text the body): a new file in FOLDER/mail.
// Usage: dotnet run --project stubs/ContentService PORT FOLDER   (listens on 127.0.0.1 only)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using static TORRORIO;

public static class ContentService
{
    static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("content service on http://127.0.0.1:" + args[0] + "/ serving " + Path.GetFullPath(args[1]));
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Listens on 127.0.0.1:port and answers each request on the thread pool.</summary>
    public static HttpListener Start(int port, string folder)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/gtk/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context, folder));
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Answer(HttpListenerContext context, string folder)
    {
        try
        {
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod != "POST" || (path != "/gtk/g3" && path != "/gtk/gtktorrorio") || !body.StartsWith("="))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            byte[] request = Convert.FromBase64String(body.Substring(1));
            TreeNode reply = Reply(AttributeReader.FromCKB(request), folder);
            byte[] answer = Encoding.ASCII.GetBytes(Convert.ToBase64String(AttributeReader.SerializeTree(reply, (ushort)new AttributeReader(request).GetMode())));
            context.Response.ContentType = "text/plain";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
        catch (Exception e)
        {
            context.Response.StatusCode = 400;
            byte[] message = Encoding.UTF8.GetBytes(e.Message);
            context.Response.OutputStream.Write(message, 0, message.Length);
            context.Response.Close();
        }
    }

    static TreeNode Reply(TreeNode request, string folder)
    {
        TreeNode reply = new TreeNode { Kind = request.Kind };
        switch (request.Kind)
        {
            case "SearchFS":
                if (request.text == "Image" || request.text == "Sound")
                {
                    string file = Path.Combine(folder, request.text, Path.GetFileName(request.Label2 ?? ""));
                    if (File.Exists(file)) reply.Child = new TreeNode { text = request.Label2, Data = File.ReadAllBytes(file) };
                }
                break;
            case "SearchDic":
                string dictionary = Path.Combine(folder, Path.GetFileName(request.Theme ?? "") + ".txt");
                if (File.Exists(dictionary))
                    foreach (string line in File.ReadAllLines(dictionary))
                    {
                        string[] parts = line.Split('\t', 2);
                        if (parts.Length == 2 && parts[0] == request.Label2)
                            reply.Child = new TreeNode { text = parts[1], Kind = "Entry", Label2 = parts[0] };
                    }
                break;
            case "Feedback":
                lock (typeof(ContentService)) File.AppendAllText(Path.Combine(folder, "feedback.txt"), request.text + "\n");
                reply.text = "OK";
                break;
            case "SendMail":
                string mail = Path.Combine(folder, "mail");
                Directory.CreateDirectory(mail);
                File.WriteAllText(Path.Combine(mail, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".txt"), "Subject: " + request.Theme + "\n\n" + request.text);
                reply.text = "OK";
                break;
            default:
                reply.Kind = "Unknown";
                reply.text = "not known: " + request.Kind;
                break;
        }
        return reply;
    }
}
