/*
 * Follows the same scheme as Maze1 one layer deeper: Index registers Maze2 with SceneBuilder at
 * zMaze 20, then adds three AddFr entries in each of groups 0, 1 and 2, reporting any exception
 * through Init.Error.
 */
using System;
using UnityEngine;

public class Maze2
{
    public const string nameMaze = "Maze2";
    /// <summary>
    /// The other z values in this class sit just under this depth: 19.98 for exit and portal,
    /// 19.988 for AddFr entries and 19.99 for positionStartNis.
    /// </summary>
    public const float zMaze = 20;

    // Позиция замка в лабиринте
    // относительно EnterMaze
    public static Vector3 positionStart = new Vector3(-4.15f, -5.65f, 11f);
    // Позиция Ниско
    public static Vector3 positionStartNis = new Vector3(-7, -9, 19.99f);
    // Порт назад (относительно 0:0)
    public static Vector3 positionOut = new Vector3(-7, -10, 19.98f);
    // Портал вперёд (относительно 0:0)
    public static Vector3 positionPortal = new Vector3(7, 11, 19.98f);

    public static void Index()
    {
        try
        {
            // Runs before the AddFr calls, which all pass the same nameMaze.
            SceneBuilder.IndexMaze(nameMaze, zMaze, positionOut, positionPortal);

            SceneBuilder.AddFr(nameMaze, 0, new Vector3(-2, 11, 19.988f));
            SceneBuilder.AddFr(nameMaze, 0, new Vector3(7, 5, 19.988f));
            SceneBuilder.AddFr(nameMaze, 0, new Vector3(7, 6, 19.988f));

            SceneBuilder.AddFr(nameMaze, 1, new Vector3(1, 3, 19.988f));
            SceneBuilder.AddFr(nameMaze, 1, new Vector3(1, 4, 19.988f));
            SceneBuilder.AddFr(nameMaze, 1, new Vector3(1, 5, 19.988f));

            SceneBuilder.AddFr(nameMaze, 2, new Vector3(-7, 2, 19.988f));
            SceneBuilder.AddFr(nameMaze, 2, new Vector3(5, -6, 19.988f));
            SceneBuilder.AddFr(nameMaze, 2, new Vector3(5, -7, 19.988f));
        }
        catch (Exception err)
        {
            // On an exception, the AddFr calls that follow the failing one are not made.
            Init.Error("Error Maze2\n" + err.Message);
        }
    }
}
