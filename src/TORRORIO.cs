/*
 * Fetches images, sounds and dictionary entries from a remote service and stores or reads byte
 * content in a local associative index, using one tree node type for both. Remote calls build a
 * TreeNode request, serialize it, Base64-encode it, POST it as a form body and parse the Base64
 * reply back into a TreeNode. Local calls go through ContentAccess, which keys content by theme
 * and associate text, splits large content into fixed-size clusters on write and joins them again
 * on read. TreeNode adds recursive search, deletion, text formatting, copying, sorting and
 * timestamp key generation. Shared static state is the name-keyed reply cache LstRes, the base url
 * and the key counter.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public partial class TORRORIO
{

    /// <summary>
    /// Cache of fetched replies keyed only by name, shared by image and sound lookups; entries are
    /// only ever added here, so a name fetched once is served from memory for the rest of the
    /// process.
    /// </summary>
    static List<TreeNode> LstRes = new List<TreeNode>();
    const ushort modePost = 64767;
    /// <summary>
    /// Every remote endpoint is built by appending a path to this value, so changing it at run time
    /// redirects all later requests.
    /// </summary>
    public static string url = "http://content-service.example";

    public static byte[] NNSearchContent(string theme,string name)
    {

        byte[] ba = null;

        if (ba != null)
        {
            return ba;
        }
        throw new Exception("Error SearchContent NNtest");
    }


    //  Основні функції для мобільних програм
    public static byte[] GetImageGtk(string nameImage)
    {
        // Looks in the cache first; on a miss, posts a SearchFS request with the name in Label2
        // and takes the first child of the reply as the image. Returns null when the reply has no
        // children or the first child has no Data, and such misses are not cached. Network or
        // decoding failures from Post propagate as exceptions.
        foreach (TreeNode Ca in LstRes)
        {
            if (Ca.text == nameImage)
            {
                return Ca.Data;
            }
        }
        TreeNode Creq = new TreeNode { text = "Image", Kind = "SearchFS", Theme = "TORRORIO", Label2 = nameImage };
        TreeNode Cres = Post(Creq, url + "/gtk/g3");

        if (Cres.LstC.Count > 0)
        {
            if (Cres.LstC[0].Data != null)
            {
                LstRes.Add(new TreeNode { text = nameImage, Data = Cres.LstC[0].Data });
                return Cres.LstC[0].Data;
            }
        }
        return null;
    }
  
    /// <summary>
    /// Reads from the local index rather than the server; when nothing is stored under the name the
    /// result is an empty array, not null.
    /// </summary>
    public static byte[] GetImageRCC(string nameImage, AssociateIndex rcc)
    {
        return ContentAccess.SearchContent("Image", nameImage, rcc);
    }

    /// <summary>
    /// The language and category getters differ only in the theme string passed, so content must
    /// have been stored under exactly that theme for a lookup to find it.
    /// </summary>
    public static byte[] GetEN(string nameEN, AssociateIndex rcc)
    {
        return ContentAccess.SearchContent("EN", nameEN, rcc);
    }
    public static byte[] GetUA(string nameUA, AssociateIndex rcc)
    {
        return ContentAccess.SearchContent("UA", nameUA, rcc);
    }
    public static byte[] GetRU(string nameRU, AssociateIndex rcc)
    {
        return ContentAccess.SearchContent("RU", nameRU, rcc);
    }
    public static byte[] GetNUM(string nameNUM, AssociateIndex rcc)
    {
        return ContentAccess.SearchContent("NUM", nameNUM, rcc);
    }
    public static byte[] GetSMBL(string nameSMBL, AssociateIndex rcc)
    {
        return ContentAccess.SearchContent("SMBL", nameSMBL, rcc);
    }
    public static byte[] GetCNTR(string nameCNTR, AssociateIndex rcc)
    {
        return ContentAccess.SearchContent("CNTR", nameCNTR, rcc);
    }

    /// <summary>
    /// Same cache and request flow as GetImageGtk, but the cache keeps raw bytes, so every hit runs
    /// the 16-bit conversion again.
    /// </summary>
    public static float[] GetSoundGtk(string nameSound)// for mobile application
    {
        // Because the cache is keyed by name alone, an image and a sound with the same name share
        // one entry, and whichever was fetched first is returned.
        foreach (TreeNode Ca in LstRes)
        {
            if(Ca.text== nameSound)
            {
                return ConvertBAToFA16(Ca.Data);
            }
        }
        TreeNode Creq = new TreeNode { text = "Sound", Kind = "SearchFS", Theme = "TORRORIO", Label2 = nameSound };
        TreeNode Cres = Post(Creq, url + "/gtk/g3");

        if (Cres.LstC.Count > 0)
        {
            if (Cres.LstC[0].Data != null)
            {
                LstRes.Add(new TreeNode { text = nameSound, Data = Cres.LstC[0].Data });
                return ConvertBAToFA16(Cres.LstC[0].Data);
            }
        }
        return null;
    }
    /// <summary>
    /// An empty stored result becomes an empty float array, since only a null input makes the
    /// converter return null.
    /// </summary>
    public static float[] GetSoundRCC(string nameSound, AssociateIndex rcc)
    {
        return ConvertBAToFA16(ContentAccess.SearchContent("Sound", nameSound, rcc) );
    }

    /// <summary>
    /// Posts a SearchDic request for the given theme and word and returns the whole reply tree,
    /// leaving the caller to read its children.
    /// </summary>
    public static TreeNode SearchDicGtk(string theme, string word)
    {
        TreeNode Creq = new TreeNode { text = "-Dictionary", Kind = "SearchDic", Theme = theme, Label2 = word };
        return Post(Creq, url + "/gtk/g3");
    }

    public static TreeNode PostG3(TreeNode Creq)
    {
        return Post(Creq, url + "/gtk/g3");
    }
   
    // Функції мобільної програми
    public static string Feedback(string content)
    {
        // A null, empty or whitespace-only message is replaced by "empty" before sending.
        if (content == null || content == "" || content.Trim()==null || content.Trim()=="")
        {
            content = "empty";
        }
        TreeNode Creq = new TreeNode
        {
            text = content,
            Kind = "Feedback"
        };
        // Success is recognised only when the reply echoes Kind "Feedback" with text "OK"; any
        // other reply is returned as its one-line ToString form.
        TreeNode Cres = Gtk(Creq, null);
        if (Cres.Kind == "Feedback" && Cres.text == "OK")
        {
            return "OK Sent Відправлено";
        }
        return Cres.ToString();
    }

    /// <summary>
    /// Subject goes in Theme and body in text; unlike Feedback, a failure reply is returned as the
    /// full multi-line ToText dump.
    /// </summary>
    public static string SendMail(string subject, string body)
    {
        TreeNode Creq = new TreeNode
        {
            text = body,
            Kind = "SendMail",
            Theme = subject
        };
        TreeNode Cres = Gtk(Creq, null);
        if (Cres.Kind == "SendMail" && Cres.text == "OK")
        {
            return "OK Sent Відправлено";
        }
        return Cres.ToText();
    }
      
    // Утиліти
    private static float[] ConvertBAToFA16(byte[] ba)//gtk
    {
        // Converts bytes to 16-bit samples scaled by 32767, so a sample of 32767 becomes 1.0 and
        // -32768 becomes slightly below -1. A trailing odd byte is dropped because the sample
        // count is Length / 2.
        if (ba == null)
        {
            return null;
        }

        // Works on a copy so the caller's array, which may be the cached one, is not reordered.
        byte[] baCopy = new byte[ba.Length];
        for (int i = 0; i < ba.Length; i++)
        {
            baCopy[i] = ba[i];
        }
        // On little-endian hardware each pair is reversed here and reversed back just before it is
        // read, so the net effect is that samples are decoded in the platform's native byte order.
        for (int i = 0, n = baCopy.Length / 2; i < n; i++)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(baCopy, i * 2, 2);
        }
        float[] lst = new float[baCopy.Length / 2];
        for (int i = 0; i < lst.Length; i++)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(baCopy, i * 2, 2);
            lst[i] = BitConverter.ToInt16(baCopy, i * 2) / 32767.0f;//bit depth
        }
        return lst;
    }
    private static TreeNode Gtk(TreeNode Creq, string cloud)
    {
        // A cloud value of "0" is treated like null, so both post to url + "/gtk/gtktorrorio". Any
        // other value is inserted between "gtk" and "torrorio".
        if (cloud == "0")
        {
            cloud = null;
        }
        string urlPost = url + "/gtk/gtk" + cloud + "torrorio";
        return Post(Creq, urlPost);
    }
    /// <summary>
    /// Sends one request and returns the parsed reply; the call blocks until the whole response is
    /// read.
    /// </summary>
    private static TreeNode Post(TreeNode Creq, string urlPost)
    {
        // The body is "=" followed by the Base64 of the serialized tree, i.e. a single form field
        // with an empty name, matching the form-urlencoded content type set below.
        byte[] data = Encoding.UTF8.GetBytes("=" + Convert.ToBase64String(AttributeReader.SerializeTree(Creq, modePost)));
        WebRequest request = WebRequest.Create(urlPost);
        request.Method = "POST";
        request.ContentType = "application/x-www-form-urlencoded";
        // ContentLength must be set before GetRequestStream, since the request stream cannot be
        // opened with a length that differs from what is then written.
        request.ContentLength = data.Length;
        Stream stream = request.GetRequestStream();
        stream.Write(data, 0, data.Length);
        stream.Close();
        WebResponse response = request.GetResponse();
        stream = response.GetResponseStream();
        StreamReader reader = new StreamReader(stream);
        // Double quotes are removed from the reply so that a JSON-quoted Base64 string decodes; a
        // reply that is not valid Base64 makes FromBase64String throw.
        string val = reader.ReadToEnd().Replace("\"", null);
        stream.Close();
        response.Close();
        return AttributeReader.FromCKB(Convert.FromBase64String(val));
    }

    // ContentAccess
    public sealed class ContentAccess
    {
        /// <summary>
        /// Mode values passed when a new index is created; the first also selects the index's mode.
        /// </summary>
        public static List<ushort> LstModeRCC = new List<ushort> { 19207, 40862, 40958, 19294 };
        /// <summary>
        /// Maximum bytes per stored cluster (16383); AddContent splits anything longer into pieces
        /// of this size.
        /// </summary>
        public static int LenCluster = 0x3fff;

        /// <summary>
        /// Creates a fresh index; the overload taking bytes rebuilds one from a previously saved
        /// byte form instead.
        /// </summary>
        public static AssociateIndex CreateRCC()
        {
            return new AssociateIndex(AssociateIndex.CreateContentRCC("Temp", "TAC", LstModeRCC), LstModeRCC[0]);
        }
        public static AssociateIndex CreateRCC(byte[] ba)
        {
            return new AssociateIndex(ba);
        }
        public static string Name(AssociateIndex rcc)
        {
            return rcc.Name;
        }
        public static string Type(AssociateIndex rcc)
        {
            return rcc.Type;
        }
        public static string Note(AssociateIndex rcc)
        {
            return rcc.Note;
        }
        public static string Key(AssociateIndex rcc)
        {
            return rcc.Key;
        }
        public static string Length(AssociateIndex rcc)
        {
            return rcc.Length;
        }
        public static string About(AssociateIndex rcc)
        {
            // rcc.Length is the next id to hand out, held as a hexadecimal string; ids start at 1,
            // so "1A" is shown as items=25.
            return "items=" + Convert.ToString(Convert.ToInt64(rcc.Length, 16) - 1)
                + " " + rcc.Name + " " + rcc.Type + " " + rcc.Note + " " + rcc.Key + " " + rcc.Length + "\nLstMode=" + AssociateIndex.Utl_LstModeToStr(rcc.LstMode);
        }
        /// <summary>
        /// Exports the whole index as a tree: a TAC root, one Theme child per theme, and under each
        /// theme one Associate child whose Data holds the fully joined content, in the sorted order
        /// of the list methods.
        /// </summary>
        public static TreeNode Unload(AssociateIndex rcc)
        {
            TreeNode Ctac = new TreeNode { Kind = "TAC" };
            foreach (string theme in GetLstTheme(rcc))
            {
                TreeNode Ctheme = new TreeNode { text = theme, Kind = "Theme" };
                Ctac.Child = Ctheme;
                foreach (string associate in GetLstAssociate(theme, rcc))
                {
                    TreeNode Cassociate = new TreeNode { text = associate, Kind = "Associate" };
                    Ctheme.Child = Cassociate;
                    Cassociate.Data = SearchContent(theme, associate, rcc);
                }
            }
            return Ctac;
        }

        // Theme
        public static List<string> GetLstTheme(AssociateIndex rcc)
        {
            // Theme names come back sorted by CompareString, not by the order stored in the index.
            List<string> LstTheme = new List<string>();
            foreach (TreeNode C in rcc.LstTheme().SortLstC().LstC)
            {
                LstTheme.Add(C.text);
            }
            return LstTheme;
        }
        /// <summary>
        /// The theme and associate edits below pass straight to the index; associate text is turned
        /// into bytes with TreeNode.ToBA, the same conversion used when content is stored and
        /// searched, so keys match only if that conversion is kept identical everywhere.
        /// </summary>
        public static void AddTheme(string theme, AssociateIndex rcc)
        {
            rcc.AddTheme(theme);
        }
        public static void DeleteTheme(string theme, AssociateIndex rcc)
        {
            rcc.DeleteTheme(theme);
        }
        public static void RenameTheme(string theme_old, string theme_new, AssociateIndex rcc)
        {
            rcc.RenameTheme(theme_old, theme_new);
        }

        // Associate
        public static List<string> GetLstAssociate(string theme, AssociateIndex rcc)
        {
            // The index returns the associates of a theme as bytes; Utl_BAtoText turns them into a
            // node list that is then sorted by text.
            List<string> LstAssociate = new List<string>();
            foreach (TreeNode C in AssociateIndex.Utl_BAtoText(rcc.LstAllAssociate(theme)).SortLstC().LstC)
            {
                LstAssociate.Add(C.text);
            }
            return LstAssociate;
        }
        public static void AddAssociate(string theme, string associate, AssociateIndex rcc)
        {
            rcc.AddAssociate(theme, TreeNode.ToBA(associate));
        }
        public static bool IsAssociate(string theme, string associate, AssociateIndex rcc)
        {
            return rcc.IsAssociate(theme, TreeNode.ToBA(associate));
        }
        public static void DeleteAssociate(string theme, string associate, AssociateIndex rcc)
        {
            rcc.DeleteAssociate(theme, TreeNode.ToBA(associate));
        }
        public static void RenameAssociate(string theme, string associate_old, string associate_new, AssociateIndex rcc)
        {
            rcc.RenameAssociate(theme, TreeNode.ToBA(associate_old), TreeNode.ToBA(associate_new));
        }
        public static void ClearAssociate(string theme, string associate, AssociateIndex rcc)
        {
            rcc.ClearAssociate(theme, TreeNode.ToBA(associate));
        }
        // Content
        public static void AddContent(string theme, string associate, byte[] ba, AssociateIndex rcc)
        {
            // Null content is refused with an exception before anything is written.
            if (ba == null)
                throw new Exception("Error TAC.AddContent conntent==null");
            // The request tree carries Theme and Associate children plus one Content child; the
            // associate is stored as bytes in Data, not as text.
            TreeNode Cr = new TreeNode { Kind = "Parameters" };
            Cr.Child = new TreeNode { text = theme, Kind = "Theme" };
            Cr.Child = new TreeNode { Kind = "Associate", Data = TreeNode.ToBA(associate) };
            List<long> LstId = new List<long>();
            // Content up to LenCluster bytes is stored with one Associate call; longer content is
            // split so the first cluster creates the entry and later clusters are added with the
            // id list returned so far.
            if (ba.Length > LenCluster)
            {
                int n = 0;
                // Example with 40000 bytes: clusters start at 0 and 16383; after the second, n is
                // 32766 and 32766 + 16383 exceeds 40000, so the loop stops and the remaining 7234
                // bytes are stored below. A 16384-byte input yields one full cluster and a 1-byte
                // remainder.
                do
                {
                    byte[] clus = new byte[LenCluster];
                    for (int i = 0; i < LenCluster; i++)
                    {
                        clus[i] = ba[i + n];
                    }
                    if (n == 0)
                    {
                        Cr.Child = new TreeNode { Kind = "Content", Data = clus };
                        LstId = rcc.Associate(Cr);
                    }
                    else
                    {
                        // The previous Content child is removed first because Child appends, so
                        // without this the request would carry every earlier cluster as well.
                        Cr.DeleteContent("Content");
                        Cr.Child = new TreeNode { Kind = "Content", Data = clus };
                        LstId = rcc.Add(Cr, LstId);
                    }
                    n += LenCluster;
                } while (n + LenCluster <= ba.Length);
                // Skipped when the length is an exact multiple of LenCluster, since the loop has
                // then already stored every byte.
                if (ba.Length > n)
                {
                    byte[] clus = new byte[ba.Length - n];
                    for (int i = 0; i < clus.Length; i++)
                    {
                        clus[i] = ba[i + n];
                    }
                    Cr.DeleteContent("Content");
                    Cr.Child = new TreeNode { Kind = "Content", Data = clus };
                    LstId = rcc.Add(Cr, LstId);
                }
            }
            else
            {
                Cr.Child = new TreeNode { Kind = "Content", Data = ba };
                LstId = rcc.Associate(Cr);
            }
        }

        /// <summary>
        /// Joins the clusters of the first matching group in the order SearchId returns their ids,
        /// which has to be the order they were stored for the content to rebuild correctly. No ids
        /// gives an empty array; a missing cluster throws naming the failing id.
        /// </summary>
        public static byte[] SearchContent(string theme, string associate, AssociateIndex rcc)  //gtk
        {
            List<byte> LstBA = new List<byte>();
            foreach (long id in rcc.SearchId(theme, TreeNode.ToBA(associate)))
            {
                byte[] clus = rcc.SearchFromCrypt(id);
                if (clus == null)
                {
                    throw new Exception("Error TAC.SearchContent SearchFromCrypt(id) id=" + id.ToString());
                }
                LstBA.AddRange(clus);
            }
            return LstBA.ToArray();
        }

        /// <summary>
        /// Returns one joined byte array per stored group for the same theme and associate. kind
        /// selects "all", "begin" (first group), "last" (last group) or a decimal group index; a
        /// non-numeric kind makes Convert.ToInt32 throw, and an index beyond the group count
        /// returns an empty list.
        /// </summary>
        public static List<byte[]> SearchLstContent(string theme, string associate, string kind, AssociateIndex rcc)
        {
            List<byte[]> LstBA = new List<byte[]>();

            List<List<long>> LstLstId = rcc.SearchLstGroupId(theme, TreeNode.ToBA(associate));
            if (kind == "all")
            {
                foreach (List<long> LstId in LstLstId)
                {
                    List<byte> LstB = new List<byte>();
                    foreach (long id in LstId)
                    {
                        byte[] clus = rcc.SearchFromCrypt(id);
                        if (clus == null)
                        {
                            throw new Exception("Error TAC.SearchLstContent SearchFromCrypt(id) id=" + id.ToString());
                        }
                        LstB.AddRange(clus);
                    }
                    LstBA.Add(LstB.ToArray());
                }
                return LstBA;
            }
            else if (kind == "begin")
            {
                if (LstLstId.Count > 0)
                {
                    List<byte> LstB = new List<byte>();
                    foreach (long id in LstLstId[0])
                    {
                        byte[] clus = rcc.SearchFromCrypt(id);
                        if (clus == null)
                        {
                            throw new Exception("Error TAC.SearchLstContent SearchFromCrypt(id) id=" + id.ToString());
                        }
                        LstB.AddRange(clus);
                    }
                    LstBA.Add(LstB.ToArray());
                }
            }
            else if (kind == "last")
            {
                if (LstLstId.Count > 0)
                {
                    List<byte> LstB = new List<byte>();
                    foreach (long id in LstLstId[LstLstId.Count - 1])
                    {
                        byte[] clus = rcc.SearchFromCrypt(id);
                        if (clus == null)
                        {
                            throw new Exception("Error TAC.SearchLstContent SearchFromCrypt(id) id=" + id.ToString());
                        }
                        LstB.AddRange(clus);
                    }
                    LstBA.Add(LstB.ToArray());
                }
            }
            else
            {
                int i = Convert.ToInt32(kind);
                if (LstLstId.Count > i)
                {
                    List<byte> LstB = new List<byte>();
                    foreach (long id in LstLstId[i])
                    {
                        byte[] clus = rcc.SearchFromCrypt(id);
                        if (clus == null)
                        {
                            throw new Exception("Error TAC.SearchLstContent SearchFromCrypt(id) id=" + id.ToString());
                        }
                        LstB.AddRange(clus);
                    }
                    LstBA.Add(LstB.ToArray());
                }
            }
            return LstBA;
        }
    }

    // TreeNode
    public sealed partial class TreeNode
    {
        // text Kind Theme Key2 Label2 Data Link
        public string text { get; set; }
        /// <summary>
        /// Kind is the node's type tag; the search, delete and text0 to text9 helpers all match on
        /// it.
        /// </summary>
        public string Kind { get; set; }
        public string Theme { get; set; }
        public string Key2 { get; set; }
        public string Label2 { get; set; }
        public byte[] Data { get; set; }
        public object Link { get; set; }

        /// <summary>
        /// Stays -1 until set elsewhere; Copy carries it over unchanged.
        /// </summary>
        public long Id = -1; //Id не чіпати НІСОО7

        /// <summary>
        /// Write-only: adopts the four lists of another TreeNode, Neuron or RawAttribute. From a
        /// TreeNode the list objects themselves are taken, so both nodes then share them and later
        /// adds or ClearLst on either affect the other. Null or any other type leaves the lists
        /// unchanged.
        /// </summary>
        public object Lst
        {
            set
            {
                if (value != null)
                {
                    if (value is TreeNode)
                    {
                        _LstC = (value as TreeNode).LstC;
                        _LstA = (value as TreeNode).LstA;
                        _LstR = (value as TreeNode).LstR;
                        _LstL = (value as TreeNode).LstL;
                    }
                    if (value is Neuron)
                    {
                        _LstC = (value as Neuron).Children;
                        _LstA = (value as Neuron).Attributes;
                        _LstR = (value as Neuron).References;
                        _LstL = (value as Neuron).Leaves;
                    }
                    if (value is RawAttribute)
                    {
                        _LstC = (value as RawAttribute).Children;
                        _LstA = (value as RawAttribute).Attributes;
                        _LstR = (value as RawAttribute).References;
                        _LstL = (value as RawAttribute).Leaves;
                    }
                }
            }
        }
       // Child
        private List<TreeNode> _LstC = new List<TreeNode>();
        /// <summary>
        /// Unlike the other list setters, assigning here appends the non-null items of the given
        /// list to the existing children instead of replacing them; null entries are skipped.
        /// </summary>
        public List<TreeNode> LstC
        {
            get { return _LstC; }
            set
            {
                if (value != null)
                {
                    foreach (TreeNode Cadd in value)
                    {
                        if (Cadd != null)
                        {
                            _LstC.Add(Cadd);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Write-only shortcut that appends one child; assigning null does nothing, so repeated
        /// assignments build the child list in order.
        /// </summary>
        public TreeNode Child
        {
            set
            {
                if (value != null)
                {
                    _LstC.Add(value);
                }
            }
        }
        // text0 ... text9
        public string text0
        {
            // Each textN value is kept as a child node whose Kind is "textN". Reading returns the
            // text of the first such node found depth-first, and writing deletes every node of
            // that Kind in the subtree before appending a new child, so at most one remains.
            get { return Text("text0"); }
            set { Text(value, "text0"); }
        }
        public string text1
        {
            get { return Text("text1"); }
            set { Text(value, "text1"); }
        }
        public string text2
        {
            get { return Text("text2"); }
            set { Text(value, "text2"); }
        }
        public string text3
        {
            get { return Text("text3"); }
            set { Text(value, "text3"); }
        }
        public string text4
        {
            get { return Text("text4"); }
            set { Text(value, "text4"); }
        }
        public string text5
        {
            get { return Text("text5"); }
            set { Text(value, "text5"); }
        }
        public string text6
        {
            get { return Text("text6"); }
            set { Text(value, "text6"); }
        }
        public string text7
        {
            get { return Text("text7"); }
            set { Text(value, "text7"); }
        }
        public string text8
        {
            get { return Text("text8"); }
            set { Text(value, "text8"); }
        }
        public string text9
        {
            get { return Text("text9"); }
            set { Text(value, "text9"); }
        }
        // Alias
        private List<Neuron> _LstA = new List<Neuron>();
        /// <summary>
        /// Assigning replaces the whole list (null is ignored), whereas Alias appends one item.
        /// </summary>
        public List<Neuron> LstA
        {
            get { return _LstA; }
            set
            {
                if (value != null)
                {
                    _LstA = value;
                }
            }
        }
        /// <summary>
        /// Rule and Label below follow the same pattern as Alias: a null value is ignored,
        /// otherwise one item is appended.
        /// </summary>
        public Neuron Alias
        {
            set
            {
                if (value != null)
                {
                    _LstA.Add(value);
                }
            }
        }
        // Rule
        private List<RawAttribute> _LstR = new List<RawAttribute>();
        public List<RawAttribute> LstR
        {
            get { return _LstR; }
            set
            {
                if (value != null)
                {
                    _LstR = value;
                }
            }
        }
        public RawAttribute Rule
        {
            set
            {
                if (value != null)
                {
                    _LstR.Add(value);
                }
            }
        }
        // Label
        private List<ListNode> _LstL = new List<ListNode>();
        public List<ListNode> LstL
        {
            get { return _LstL; }
            set
            {
                if (value != null)
                {
                    _LstL = value;
                }
            }
        }
        public ListNode Label
        {
            set
            {
                if (value != null)
                {
                    _LstL.Add(value);
                }
            }
        }
        // Functions


        public TreeNode Last()
        {
            // Follows the first child at each level until reaching a node with no children; a leaf
            // returns itself.
            if (LstC.Count == 0)
            {
                return this;
            }
            return LstC[0].Last();
        }
        /// <summary>
        /// Pre-order search that checks this node, then each child subtree in order. When nothing
        /// matches it returns a new empty node rather than null, so callers test the result's Kind
        /// for null to detect a miss.
        /// </summary>
        public TreeNode Content(string type)
        {
            if (Kind == type)
            {
                return this;
            }
            foreach (TreeNode C in LstC)
            {
                TreeNode C1 = C.Content(type);
                // A child's result counts as found only when its Kind is non-null, which relies on
                // the empty sentinel having a null Kind.
                if (C1.Kind != null)
                {
                    return C1;
                }
            }
            return new TreeNode();
        }
        /// <summary>
        /// Same search, requiring both Kind and text to match; the sentinel has both null.
        /// </summary>
        public TreeNode Content(string txt, string type)
        {
            if (Kind == type & text == txt)
            {
                return this;
            }
            foreach (TreeNode C in LstC)
            {
                TreeNode C1 = C.Content(txt, type);
                if (C1.Kind != null & C1.text != null)
                {
                    return C1;
                }
            }
            return new TreeNode();
        }
        /// <summary>
        /// Text-only variant; a miss returns the sentinel whose text is null.
        /// </summary>
        public TreeNode ContentByText(string txt)
        {
            if (text == txt)
            {
                return this;
            }
            foreach (TreeNode C in LstC)
            {
                TreeNode C1 = C.ContentByText(txt);
                if (C1.text != null)
                {
                    return C1;
                }
            }
            return new TreeNode();
        }
        /// <summary>
        /// Removes every descendant child whose Kind matches, together with its subtree; this node
        /// itself is never removed even if it matches.
        /// </summary>
        public void DeleteContent(string type)
        {
            bool removed = true;
            while (removed)
            {
                removed = false;
                // Removing from a list while enumerating it would invalidate the enumerator, so
                // the scan breaks after each removal and restarts until a full pass removes
                // nothing; non-matching children are cleaned recursively during the pass.
                foreach (TreeNode C in LstC)
                {
                    if (C.Kind == type)
                    {
                        LstC.Remove(C);
                        removed = true;
                        break;
                    }
                    C.DeleteContent(type);
                }
            }
        }
        /// <summary>
        /// Same restart loop as DeleteContent, matching on text instead of Kind.
        /// </summary>
        public void DeleteContentByText(string txt)
        {
            bool removed = true;
            while (removed)
            {
                removed = false;
                foreach (TreeNode C in LstC)
                {
                    if (C.text == txt)
                    {
                        LstC.Remove(C);
                        removed = true;
                        break;
                    }
                    C.DeleteContentByText(txt);
                }
            }
        }
        /// <summary>
        /// The parameter LstC hides the property, so the children are reached through this.LstC;
        /// matches, this node included, are appended to the caller's list in pre-order.
        /// </summary>
        public void LstContent(string type, List<TreeNode> LstC)
        {
            if (Kind == type)
            {
                LstC.Add(this);
            }
            foreach (TreeNode C in this.LstC)
            {
                C.LstContent(type, LstC);
            }

        }
        public void LstContent(string text, string type, List<TreeNode> LstC)
        {
            if (this.text == text & Kind == type)
            {
                LstC.Add(this);
            }
            foreach (TreeNode C in this.LstC)
            {
                C.LstContent(text, type, LstC);
            }

        }
        /// <summary>
        /// Returning overloads create the result list and fill it in the same pre-order, so the
        /// first element is this node whenever it matches.
        /// </summary>
        public List<TreeNode> LstContent(string type)
        {
            List<TreeNode> LstC = new List<TreeNode>();
            if (Kind == type)
            {
                LstC.Add(this);
            }
            foreach (TreeNode C in this.LstC)
            {
                C.LstContent(type, LstC);
            }
            return LstC;
        }
        public List<TreeNode> LstContent(string text, string type)
        {
            List<TreeNode> LstC = new List<TreeNode>();
            if (this.text == text & Kind == type)
            {
                LstC.Add(this);
            }
            foreach (TreeNode C in this.LstC)
            {
                C.LstContent(text, type, LstC);
            }
            return LstC;
        }

        /// <summary>
        /// Returns the text of the first node of that Kind found depth-first, or null when none
        /// exists.
        /// </summary>
        public string Text(string type)
        {
            TreeNode C = Content(type);
            if (C.Kind != null)
            {
                return C.text;
            }
            return null;
        }
        /// <summary>
        /// Replaces rather than adds: all nodes of that Kind in the subtree are deleted before one
        /// new child with the given text is appended.
        /// </summary>
        public void Text(string txt, string type)
        {
            DeleteContent(type);
            Child = new TreeNode { text = txt, Kind = type };
        }
        // Label
        public List<ListNode> GetLstL()
        {
            // Returns this node's own label list when it has one, otherwise the first non-empty
            // label list found depth-first. The list returned is the node's live list, so changes
            // made through it change the tree; an empty result is a new list.
            if (LstL.Count > 0)
            {
                return LstL;
            }
            foreach (TreeNode C in LstC)
            {
                List<ListNode> Ll = C.GetLstL();
                if (Ll.Count > 0)
                {
                    return Ll;
                }
            }
            return new List<ListNode>();
        }

        /// <summary>
        /// Values longer than 25 characters are cut to 22 plus "...", giving exactly 25; a
        /// 30-character Kind therefore prints as its first 22 characters and "...". When both are
        /// set the Kind comes first; when both are null the result is null.
        /// </summary>
        public override string ToString()
        {
            string txt = null;
            if (text == null & Kind != null)
            {
                txt = Kind.Length > 25 ? Kind.Substring(0, 22) + "..." : Kind;
            }
            else if (text != null & Kind == null)
            {
                txt = text.Length > 25 ? text.Substring(0, 22) + "..." : text;
            }
            else if (text != null & Kind != null)
            {
                txt = Kind.Length > 25 ? Kind.Substring(0, 22) + "..." : Kind;
                txt = txt + " ";
                txt = txt + (text.Length > 25 ? text.Substring(0, 22) + "..." : text);
            }
            return txt;
        }
        /// <summary>
        /// Produces one line per node in pre-order; each level of depth adds one "-" before the
        /// line, so a root "A b" with one child of Kind "C" gives "A b\n-C\n".
        /// </summary>
        public string ToText()
        {
            string txt = null;
            ToText(this, ref txt, null);

            return txt;
        }
        private static void ToText(TreeNode C, ref string txt, string space)
        {
            string Cstr = null;
            if (C.Kind != null)
            {
                Cstr = C.Kind;
            }
            if (C.text != null)
            {
                Cstr = Cstr + " " + C.text;
            }
            if (C.Theme != null)
            {
                Cstr = Cstr + " " + C.Theme;
            }
            if (C.Key2 != null)
            {
                Cstr = Cstr + " " + C.Key2;
            }
            if (C.Label2 != null)
            {
                Cstr = Cstr + " " + C.Label2;
            }
            if (C.Data != null)
            {
                // Data under 200 bytes is rendered through ToStr; larger Data shows only its byte
                // count.
                if (C.Data.Length < 200)
                {
                    Cstr = Cstr + " " + ToStr(C.Data);
                }
                else
                {
                    Cstr = Cstr + " " + C.Data.Length.ToString();
                }
            }
            if (C.Link != null)
            {
                Cstr = Cstr + "\nLink=" + C.Link + "";
            }
            // Rule, alias and label lists each start on a new line and their items are written
            // back to back with their R:, A: and L: prefixes.
            if (C.LstR.Count > 0)
            {
                Cstr = Cstr + "\n";
                foreach (RawAttribute R in C.LstR)
                {
                    Cstr = Cstr + "R:" + R.ToString();
                }
            }
            if (C.LstA.Count > 0)
            {
                Cstr = Cstr + "\n";
                foreach (Neuron A in C.LstA)
                {
                    Cstr = Cstr + "A:" + A.ToString();
                }
            }
            if (C.LstL.Count > 0)
            {
                Cstr = Cstr + "\n";
                foreach (ListNode L in C.LstL)
                {
                    Cstr = Cstr + "L:" + L.ToString();
                }
            }
            txt = txt + space + Cstr + "\n";
            foreach (TreeNode Cc in C.LstC)
            {
                ToText(Cc, ref txt, space + "-");
            }
        }

        /// <summary>
        /// Shortens this node in place for display: each string field over 25 characters becomes 22
        /// characters plus "...", and Data is replaced by the UTF-8 digits of its length, so 1024
        /// bytes become the bytes of "1024". Children are left untouched and the same node is
        /// returned.
        /// </summary>
        public TreeNode Restrict()
        {
            if (text != null && text.Length > 25)
            {
                text = text.Substring(0, 22) + "...";
            }
            if (Kind != null && Kind.Length > 25)
            {
                Kind = Kind.Substring(0, 22) + "...";
            }
            if (Theme != null && Theme.Length > 25)
            {
                Theme = Theme.Substring(0, 22) + "...";
            }
            if (Key2 != null && Key2.Length > 25)
            {
                Key2 = Key2.Substring(0, 22) + "...";
            }
            if (Label2 != null && Label2.Length > 25)
            {
                Label2 = Label2.Substring(0, 22) + "...";
            }
            if (Data != null)
            {
                Data = Encoding.UTF8.GetBytes(Data.Length.ToString());
            }
            return this;
        }

        /// <summary>
        /// Like Restrict, but each letter in mask keeps one field as it is: x text, t Kind, n
        /// Theme, k Key2, l Label2, b Data. With mask "xb", text and Data stay unchanged while the
        /// other fields are cut; a null mask changes nothing.
        /// </summary>
        public TreeNode Restrict(string mask)
        {
            if (mask != null)
            {
                if (text != null && text.Length > 25 && !mask.Contains("x"))
                {
                    text = text.Substring(0, 22) + "...";
                }
                if (Kind != null && Kind.Length > 25 && !mask.Contains("t"))
                {
                    Kind = Kind.Substring(0, 22) + "...";
                }
                if (Theme != null && Theme.Length > 25 && !mask.Contains("n"))
                {
                    Theme = Theme.Substring(0, 22) + "...";
                }
                if (Key2 != null && Key2.Length > 25 && !mask.Contains("k"))
                {
                    Key2 = Key2.Substring(0, 22) + "...";
                }
                if (Label2 != null && Label2.Length > 25 && !mask.Contains("l"))
                {
                    Label2 = Label2.Substring(0, 22) + "...";
                }
                if (Data != null && !mask.Contains("b"))
                {
                    Data = Encoding.UTF8.GetBytes(Data.Length.ToString());
                }
            }
            return this;
        }


        /// <summary>
        /// Empties the lists in place, so any node that shares them through the Lst setter loses
        /// them as well.
        /// </summary>
        public void ClearLst()
        {
            LstC.Clear();
            LstA.Clear();
            LstR.Clear();
            LstL.Clear();
        }

        /// <summary>
        /// Copies children, aliases, rules and labels recursively through their own Copy methods,
        /// but the Data array is assigned by reference, so both nodes point to the same bytes. Link
        /// is not carried over.
        /// </summary>
        public TreeNode Copy()
        {
            TreeNode Cc = new TreeNode
            {
                text = text,
                Kind = Kind,
                Theme = Theme,
                Key2 = Key2,
                Label2 = Label2,
                Data = Data,
                Id = Id
            };

            foreach (TreeNode C in LstC)
            {
                Cc.Child = C.Copy();
            }
            foreach (Neuron A in LstA)
            {
                Cc.Alias = A.Copy();
            }
            foreach (RawAttribute R in LstR)
            {
                Cc.Rule = R.Copy();
            }
            foreach (ListNode L in LstL)
            {
                Cc.Label = L.Copy();
            }

            return Cc;
        }

        //LstC
        public TreeNode SortLstC()
        {
            // Sorts direct children by text with CompareString and returns this node so calls can
            // be chained.
            if (LstC.Count < 2)
            {
                return this;
            }
            LstC.Sort((TreeNode C1, TreeNode C2) => { return CompareString(C1.text, C2.text); });
            return this;
        }
        /// <summary>
        /// Orders rules by their Value cast to byte.
        /// </summary>
        public TreeNode SortLstR()
        {
            if (LstR.Count < 2)
            {
                return this;
            }
            LstR.Sort((RawAttribute R1, RawAttribute R2) => { return ((byte)R1.Value).CompareTo((byte)R2.Value); });
            return this;
        }
        /// <summary>
        /// Numeric order, so "9" sorts before "10", unlike SortLstC; text that is not a valid
        /// integer makes Convert.ToInt32 throw.
        /// </summary>
        public TreeNode SortLstCAsInt()
        {
            if (LstC.Count < 2)
            {
                return this;
            }
            LstC.Sort((TreeNode C1, TreeNode C2) => { return Convert.ToInt32(C1.text).CompareTo(Convert.ToInt32(C2.text)); });
            return this;
        }
        public TreeNode SortLstCAsLong()
        {
            if (LstC.Count < 2)
            {
                return this;
            }
            LstC.Sort((TreeNode C1, TreeNode C2) => { return Convert.ToInt64(C1.text).CompareTo(Convert.ToInt64(C2.text)); });
            return this;
        }

        /// <summary>
        /// Adds a child only when no direct child already has that text, keeping the children a set
        /// of distinct values; deeper levels are not checked.
        /// </summary>
        public void AddAsInt(int i)
        {
            string txt = i.ToString();
            foreach (TreeNode C1 in LstC)
            {
                if (C1.text == txt)
                {
                    return;
                }
            }
            Child = new TreeNode { text = txt };
        }
        public void AddAsLong(long l)
        {
            string txt = l.ToString();
            foreach (TreeNode C1 in LstC)
            {
                if (C1.text == txt)
                {
                    return;
                }
            }
            Child = new TreeNode { text = txt };
        }
        /// <summary>
        /// Null or empty strings are ignored, and duplicates among direct children are skipped as
        /// in AddAsInt.
        /// </summary>
        public void AddAsString(string str)
        {
            if (str == null || str == "" || str.Length == 0)
            {
                return;
            }
            foreach (TreeNode C1 in LstC)
            {
                if (C1.text == str)
                {
                    return;
                }
            }
            Child = new TreeNode { text = str };
        }
        /// <summary>
        /// Compares one character at a time, each as a one-character string with string.Compare, so
        /// the order follows culture rules per character rather than ordinal code values. Only the
        /// shared prefix decides first, and of two strings whose prefix matches the shorter sorts first.
        /// </summary>
        public static int CompareString(string s1, string s2)
        {
            StringBuilder sb1 = new StringBuilder(s1);
            StringBuilder sb2 = new StringBuilder(s2);
            int i = sb1.Length;
            // i is reduced to the shorter length so indexing stays inside both builders; the
            // remaining characters are settled by the length checks after the loop.
            if (i > sb2.Length) i = sb2.Length;
            for (int n = 0; n < i; n++)
            {
                int r = string.Compare(sb1[n].ToString(), sb2[n].ToString());
                if (r != 0)
                {
                    return r;
                }
            }
            if (sb1.Length < sb2.Length)
            {
                return -1;
            }
            return sb1.Length > sb2.Length ? 1 : 0;
        }


        //static functions
        private static int count = 0;
        /// <summary>
        /// Returns a 16-character key: 12 timestamp digits to the second plus the counter as 4
        /// lowercase hex digits, so 255 gives "00ff".
        /// </summary>
        public static string GetShortKey()
        {
            // The counter is shared by both key kinds and is incremented before the test, so after
            // 65535 the next value is 0; keys made in the same second differ only in this counter.
            if (++count > 65535)
            {
                count = 0;
            }
            return new StringBuilder(DateTime.Now.ToString("yyMMddHHmmss"))
            .Append(Convert.ToString(count, 16).PadLeft(4, '0'))
            .ToString();
        }
        /// <summary>
        /// Same as GetShortKey with the fixed 9-character prefix in front, giving 25 characters;
        /// KeyToDateTime and IsKey depend on these lengths.
        /// </summary>
        public static string GetKey()
        {
            if (++count > 65535)
            {
                count = 0;
            }
            return new StringBuilder("KEYNIS007")
            .Append(DateTime.Now.ToString("yyMMddHHmmss"))
            .Append(Convert.ToString(count, 16).PadLeft(4, '0'))
            .ToString();
        }
        /// <summary>
        /// Rebuilds the time from the digit positions of either key form: after the prefix for a
        /// 25-character key, from the start for a 16-character one. The result is to the second,
        /// the hex counter is ignored, and any other input gives DateTime.MinValue.
        /// </summary>
        public static DateTime KeyToDateTime(string key)
        {
            DateTime DT = DateTime.MinValue;
            if (key != null)
            {
                // The prefix may appear anywhere in a 25-character string here, whereas IsKey
                // requires it at the start.
                if (key.Contains("KEYNIS007") & key.Length == 25)
                {
                    return Convert.ToDateTime("20" + key.Substring(9, 2) + "-" + key.Substring(11, 2) + "-" + key.Substring(13, 2) + " "
                        + key.Substring(15, 2) + ":" + key.Substring(17, 2) + ":" + key.Substring(19, 2));
                }
                else if (key.Length == 16)//short key
                {
                    // Convert.ToDateTime parses the assembled "20yy-MM-dd HH:mm:ss" text under the
                    // current culture and throws if those positions are not valid digits.
                    return Convert.ToDateTime("20" + key.Substring(0, 2) + "-" + key.Substring(2, 2) + "-" + key.Substring(4, 2) + " "
                        + key.Substring(6, 2) + ":" + key.Substring(8, 2) + ":" + key.Substring(10, 2));
                }

            }
            return DT;
        }
        /// <summary>
        /// True only for a 25-character string starting with the prefix; short keys are not
        /// recognised.
        /// </summary>
        public static bool IsKey(string k)
        {
            if (k != null && k.Length == 25 && k.Substring(0, 9) == "KEYNIS007")
            {
                return true;
            }
            return false;
        }

    }
}
