public class Res {
    /// <summary>
    /// Shared static byte buffer; it stays null until something assigns it.
    /// </summary>
    public static byte[] CompiledResources; //рессурс
}
