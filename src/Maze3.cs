/*
 * Supplies the deepest of the three maze layouts, at zMaze 30, to SceneBuilder. Index registers
 * the maze with its exit and portal, then adds three AddFr entries in each of groups 0, 1 and 2,
 * and any exception ends up in Init.Error.
 */
using System;
using UnityEngine;

public class Maze3
{
    public const string nameMaze = "Maze3";
    /// <summary>
    /// Every other z here is derived from this depth: 29.98 for exit and portal, 29.988 for entries
    /// and 29.99 for positionStartNis.
    /// </summary>
    public const float zMaze = 30;

    // Позиция замка в лабиринте
    // относительно EnterMaze
    public static Vector3 positionStart = new Vector3(-4.15f, -5.65f, 21f);
    // Позиция Ниско
    public static Vector3 positionStartNis = new Vector3(-6, -10, 29.99f);
    // Порт назад (относительно 0:0)
    public static Vector3 positionOut = new Vector3(-7, -10, 29.98f);
    // Портал вперёд (относительно 0:0)
    public static Vector3 positionPortal = new Vector3(7, 11, 29.98f);

    public static void Index()
    {
        try
        {
            SceneBuilder.IndexMaze(nameMaze, zMaze, positionOut, positionPortal);

            SceneBuilder.AddFr(nameMaze, 0, new Vector3(1, 11, 29.988f));
            SceneBuilder.AddFr(nameMaze, 0, new Vector3(2, 11, 29.988f));
            SceneBuilder.AddFr(nameMaze, 0, new Vector3(1, 10, 29.988f));

            SceneBuilder.AddFr(nameMaze, 1, new Vector3(-7, 11, 29.988f));
            SceneBuilder.AddFr(nameMaze, 1, new Vector3(6, 1, 29.988f));
            SceneBuilder.AddFr(nameMaze, 1, new Vector3(7, -10, 29.988f));

            // Group 2 fills three neighbouring cells in a row, x from -7 to -5 at y -1.
            SceneBuilder.AddFr(nameMaze, 2, new Vector3(-7, -1, 29.988f));
            SceneBuilder.AddFr(nameMaze, 2, new Vector3(-6, -1, 29.988f));
            SceneBuilder.AddFr(nameMaze, 2, new Vector3(-5, -1, 29.988f));
        }
        catch (Exception err)
        {
            // Only the exception message reaches Init.Error, prefixed with this maze's name.
            Init.Error("Error Maze3\n" + err.Message);
        }
    }
}
