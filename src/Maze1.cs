/*
 * Holds the fixed layout data for Maze1 and passes it to SceneBuilder. Index registers the maze by
 * name, depth, exit and portal, then adds nine AddFr entries, three in each of groups 0, 1 and 2.
 */
using System;
using UnityEngine;

public class Maze1
{
    public const string nameMaze = "Maze1";
    public const float zMaze = 10f; // 0, 10, 20, 30

    // Позиция замка в лабиринте
    // относительно EnterMaze
    public static Vector3 positionStart = new Vector3(-4.15f, -5.65f, 1f);
    // Позиция Ниско
    public static Vector3 positionStartNis = new Vector3(-6, -10, 9.99f);
    // Порт назад (относительно 0:0)
    public static Vector3 positionOut = new Vector3(-7, -10, 9.98f);
    // Портал вперёд (относительно 0:0)
    public static Vector3 positionPortal = new Vector3(7, 11, 9.98f);

    public static void Index()
    {
        try
        {
            SceneBuilder.IndexMaze(nameMaze, zMaze, positionOut, positionPortal);
            
            // Group 0; every z in these calls is 9.988, just under zMaze 10, between the 9.98 of
            // positionOut and positionPortal and the 9.99 of positionStartNis.
            SceneBuilder.AddFr(nameMaze, 0, new Vector3(-7, 11, 9.988f));
            SceneBuilder.AddFr(nameMaze, 0, new Vector3(7, -7, 9.988f));
            SceneBuilder.AddFr(nameMaze, 0, new Vector3(7, -6, 9.988f));

            SceneBuilder.AddFr(nameMaze, 1, new Vector3(1, 6, 9.988f));
            SceneBuilder.AddFr(nameMaze, 1, new Vector3(1, 4, 9.988f));
            SceneBuilder.AddFr(nameMaze, 1, new Vector3(1, 2, 9.988f));

            SceneBuilder.AddFr(nameMaze, 2, new Vector3(7, -10, 9.988f));
            SceneBuilder.AddFr(nameMaze, 2, new Vector3(7, -9, 9.988f));
            SceneBuilder.AddFr(nameMaze, 2, new Vector3(7, -8, 9.988f));
        }
        catch (Exception err)
        {
            // A throw from any call skips every AddFr call after it, and only the message,
            // prefixed with the maze name, goes to Init.Error.
            Init.Error("Error Maze1\n" + err.Message);
        }
    }
}
