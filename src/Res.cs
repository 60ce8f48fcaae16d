public class Res {
    /// <summary>
    /// The compiled resources (res/res.rcc), embedded in the assembly.
    /// </summary>
    public static byte[] CompiledResources = Embedded("res.rcc"); //рессурс
    static byte[] Embedded(string name) { System.IO.Stream s = typeof(Res).Assembly.GetManifestResourceStream(name); byte[] ba = new byte[s.Length]; s.ReadExactly(ba); return ba; }
}
