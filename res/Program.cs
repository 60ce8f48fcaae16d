// Compiles the plain sources in res/ into res/res.rcc with the library's own store:
// every file of Image/, Sound/ and Ver/ as the content of an associate of that theme, and each
// MazeN.txt (24 lines of 17 characters, the top line is row 23, '#' a wall) as theme MazeN with
// one associate "17x24" and theme MazeN_ass with one associate per wall cell, keyed row then column.
// Run from the repository's root: dotnet run --project res
using System;
using System.IO;
using static TORRORIO;

static class Program
{
    static void Main(string[] args)
    {
        string dir = args.Length > 0 ? args[0] : "res";
        AssociateIndex rcc = ContentAccess.CreateRCC();
        foreach (string theme in new[] { "Ver", "Image", "Sound" })
        {
            ContentAccess.AddTheme(theme, rcc);
            string[] files = Directory.GetFiles(Path.Combine(dir, theme));
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
                ContentAccess.AddContent(theme, Path.GetFileName(file), File.ReadAllBytes(file), rcc);
        }
        foreach (string maze in new[] { "Maze1", "Maze2", "Maze3" })
        {
            string[] rows = File.ReadAllLines(Path.Combine(dir, maze + ".txt"));
            ContentAccess.AddTheme(maze, rcc);
            ContentAccess.AddAssociate(maze, rows[0].Length + "x" + rows.Length, rcc);
            ContentAccess.AddTheme(maze + "_ass", rcc);
            for (int line = 0; line < rows.Length; line++)
                for (int column = 0; column < rows[line].Length; column++)
                    if (rows[line][column] == '#')
                        ContentAccess.AddAssociate(maze + "_ass", (rows.Length - 1 - line).ToString("00") + column.ToString("00"), rcc);
        }
        File.WriteAllBytes(Path.Combine(dir, "res.rcc"), rcc.ExportBytes());
    }
}
