/*
 * Checks what Game.Start builds from the compiled resources: the store file on disk, each maze's
 * wall blocks, the title and control objects, the fragments and the first sound. Two more tests
 * start from a store of another version, which must be rewritten, and from a store missing Maze2
 * or an empty one, which must show an error.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static TORRORIO;

[Collection("Game")]
public class StartTests
{
    [Fact]
    public void StartBuildsTitleMazesAndSoundsFromTheCompiledResources()
    {
        Game.Start();

        Assert.True(string.IsNullOrEmpty(Game.ErrorText), Game.ErrorText);
        Assert.Equal(Res.CompiledResources, File.ReadAllBytes(Game.StorePath));
        foreach (string maze in new[] { "Maze1", "Maze2", "Maze3" })
        {
            string[] rows = File.ReadAllLines(Path.Combine(Game.Res, maze + ".txt"));
            // This gives z = 10 for Maze1, 20 for Maze2 and 30 for Maze3.
            string z = maze.Substring(4) + "0";
            for (int line = 0; line < rows.Length; line++)
                for (int column = 0; column < rows[line].Length; column++)
                {
                    // x is the column less 8, and y is the row counted from the bottom less 11.
                    // For example, the first character of Maze1's bottom line is block_-8_-11_10.
                    string block = "block_" + (column - 8) + "_" + (rows.Length - 1 - line - 11) + "_" + z;
                    Assert.True((rows[line][column] == '#') == (GameObject.Find(block) != null), maze + " " + block);
                }
        }
        foreach (string name in new[] { "imageTitleStart", "imageTitleExit", "imageTitleFr1", "pikoRight", "pikoI" })
            Assert.NotNull(GameObject.Find(name));
        Assert.Equal(27, Init.CLstMazeFr.LstC.Count);
        Assert.Equal(new[] { "sel.wav" }, AudioSource.played);

        GameObject text = GameObject.Find("textError");
        Assert.Same(text.GetComponent<TextMesh>().font.material, text.GetComponent<MeshRenderer>().material);
        GameObject hex = SceneBuilder.CreateHex("hex", SceneBuilder.ColorBlue, SceneBuilder.shaderSelfIllumin_Diffuse, 2f, new Vector3(100, 0, 5), true, false);
        // A ray along +z from (100, 0.8, 0) must hit the new hex at z = 5, which shows that
        // CreateHex gave it a collider.
        Assert.True(Physics.Raycast(new Ray(new Vector3(100, 0.8f, 0), new Vector3(0, 0, 1)), out RaycastHit hit));
        Assert.Same(hex, hit.collider.gameObject);
    }

    [Fact]
    public void StoreOfAnotherVersionIsRewritten()
    {
        AssociateIndex old = ContentAccess.CreateRCC(Res.CompiledResources);
        // The Ver entry is replaced with 1.0, so the store's version no longer matches the
        // compiled one.
        ContentAccess.ClearAssociate("Ver", "Ver", old);
        ContentAccess.AddContent("Ver", "Ver", TreeNode.ToBA("1.0"), old);

        Game.Start(old.ExportBytes());

        Assert.Equal(Res.CompiledResources, File.ReadAllBytes(Game.StorePath));
        Assert.Equal("1.1", TreeNode.ToStr(ContentAccess.SearchContent("Ver", "Ver", SceneBuilder.resourceCache)));
    }

    [Fact]
    public void StoreWithoutAMazeShowsItsErrorAndBuildsTheOthers()
    {
        AssociateIndex store = ContentAccess.CreateRCC(Res.CompiledResources);
        ContentAccess.DeleteTheme("Maze2", store);

        Game.Start(store.ExportBytes());

        Assert.StartsWith("Error Maze2", Game.ErrorText);
        Assert.NotNull(GameObject.Find("block_-8_-11_10"));
        Assert.NotNull(GameObject.Find("block_-8_-11_30"));
        // Maze2's bottom-left block is missing, while Maze1's and Maze3's are built.
        Assert.Null(GameObject.Find("block_-8_-11_20"));
        Assert.NotNull(GameObject.Find("imageTitleStart"));

        Game.Start(new byte[0]);
        Assert.StartsWith("Error ", Game.ErrorText);
    }
}
