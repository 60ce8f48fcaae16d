/*
 * Builds the title screen and begins play. Index lays out a back wall from the Title size
 * constants, adds pictures and clickable links placed by scene coordinates, and hands the Nis,
 * fire and rotating pictures to Init lists as nodes whose Link holds the created object. _Start
 * swaps the Start link for a Continue link, places Nis at the first maze's start and points
 * Init.GoToState at Maze1.
 */
using UnityEngine;
using System;

//классы для Main/Title
public class Title {
    /// <summary>
    /// Both AddLayer and Border in Index take these values, so the wall and its border keep one
    /// size, 9 by 14, placed at x -4, y -6.5, z 0; change them here to move both together.
    /// </summary>
    public const float widthTitle = 9f, heightTitle = 14f, xTitle = -4, yTitle = -6.5f, zTitle = 0;  //размер задняя стена действия Title

    //------ Title/Index ------
    public static void Index() {
        // An exception at any step stops the rest of the layout from being built and is passed to
        // Init.Error with its message instead of reaching the caller.
        try {
            SceneBuilder.AddLayer("Title", widthTitle, heightTitle, xTitle, yTitle, zTitle); //	добавить задняя стена
            SceneBuilder.AddImage("imageTitleHelp", "Help.png", 6f, 0.5f, new Vector3(0, 5.2f, 0)); //	добавить надпись
            SceneBuilder.AddImageLink("imageSELVIDEX7http", "SELVIDEX7http.png", 4.5f, 0.3f, new Vector3(0, 4.7f, 0), "SELVIDEX7http"); //	добавить ссылку на сайт
            //-------------------
            SceneBuilder.AddImage("imageTitleText3", "Text3.png", 6f, 1f, new Vector3(0, 3.8f, 0)); //	добавить название
            //-------------------
            Init.CLstSoar.Child = new TORRORIO.TreeNode { text = "0", Link = SceneBuilder.AddImage("imageTitleNis", "nis.jpg", 2.6f, 5.2f, new Vector3(-1.5f, 1.4f, 0)) };
            //------------------------------------------------------------------
            Init.CLstFireTitle.Child = new TORRORIO.TreeNode { text = "imageTitleFire1", Link = SceneBuilder.AddImage("imageTitleFire1", "fire.jpg", 0.3f, 0.3f, new Vector3(1f, 3.5f, 0)) }; //	добавить огонь Title
            Init.CLstFireTitle.Child = new TORRORIO.TreeNode { text = "imageTitleFire2", Link = SceneBuilder.AddImage("imageTitleFire2", "fire.jpg", 0.3f, 0.3f, new Vector3(1f, 2.5f, 0)) }; //	добавить огонь Title
            Init.CLstFireTitle.Child = new TORRORIO.TreeNode { text = "imageTitleFire3", Link = SceneBuilder.AddImage("imageTitleFire3", "fire.jpg", 0.3f, 0.3f, new Vector3(1f, 1.5f, 0)) }; //	добавить огонь Title
            Init.CLstFireTitle.Child = new TORRORIO.TreeNode { text = "imageTitleFire4", Link = SceneBuilder.AddImage("imageTitleFire4", "fire.jpg", 0.3f, 0.3f, new Vector3(1f, 0.5f, 0)) }; //	добавить огонь Title
            Init.CLstFireTitle.Child = new TORRORIO.TreeNode { text = "imageTitleFire5", Link = SceneBuilder.AddImage("imageTitleFire5", "fire.jpg", 0.3f, 0.3f, new Vector3(1f, -0.5f, 0)) }; //	добавить огонь Title                                                                                                        
            // Each rotating picture's node keeps the image name in Key2 and its own text value,
            // and takes its picture from Init.LstNameFr, so that list must hold at least three
            // names.
            Init.CLstRotate.Child = new TORRORIO.TreeNode { text = "-1", Key2 = "imageTitleFr1", Link = SceneBuilder.AddImage("imageTitleFr1", Init.LstNameFr[0], 1.5f, 1.5f, new Vector3(2f, 2.8f, 0)) }; // add page Title
            Init.CLstRotate.Child = new TORRORIO.TreeNode { text = "1", Key2 = "imageTitleFr2", Link = SceneBuilder.AddImage("imageTitleFr2", Init.LstNameFr[1], 1.5f, 1.5f, new Vector3(2f, 1.1f, 0)) }; //add page Title
            Init.CLstRotate.Child = new TORRORIO.TreeNode { text = "-1.5", Key2 = "imageTitleFr3", Link = SceneBuilder.AddImage("imageTitleFr3", Init.LstNameFr[2], 1.5f, 1.5f, new Vector3(2f, -0.6f, 0)) }; // add page Title                                                                                                                                                                                       
                                                                                                                                                                                                                                                                                //-------------------
            SceneBuilder.AddImageLink("imageTitleStart", "Start.png", 3f, 0.5f, new Vector3(-1.5f, -2.5f, 0), "Title.Start"); // add link Start
            SceneBuilder.AddImage("imageTitleText", "Text.png", 6f, 1.5f, new Vector3(0, -3.5f, 0)); //	add теньText
            SceneBuilder.AddImage("imageTitleEvmeRia", "EvmeRia.png", 1.2f, 0.7f, new Vector3(1.06f, -4.6f, 0));
            //-------------------
            SceneBuilder.AddImage("imageTitleFireExt1", "fire.jpg", 0.9f, 0.25f, new Vector3(-2.5f, -4.7f, 0)); //	добавить огонь Title
            SceneBuilder.AddImage("imageTitleFireExt2", "fire.jpg", 0.25f, 0.9f, new Vector3(-2.5f, -4.7f, 0)); //	добавить огонь Title
            SceneBuilder.AddImage("imageTitleFire", "fire.jpg", 0.3f, 0.3f, new Vector3(-1f, -4.7f, 0)); //	добавить огонь Title
            SceneBuilder.AddImageLink("imageTitleExit", "Exit.png", 3f, 0.5f, new Vector3(0, -5.4f, 0), "Title.Exit"); //add link Exit
            // The border reuses the wall constants but at z -0.03, while the wall is added at z 0.
            SceneBuilder.Border(widthTitle, heightTitle, xTitle, yTitle, -0.03f); //	добавить бордюр по задней стене
        } catch (Exception e) {
            Init.Error("Error Title\n" + e.Message);
        }
    }
    //-------- Title/_Start ---------
    public static void _Start() {
        // _Start has no try block, so any failure here reaches the caller.
        SceneBuilder.PlayAudioClip("sound1.wav", Init.beginCamera);
        SceneBuilder.DestroyGO("imageTitleStart"); //	удалить на заднем плане ссылку "команда страта"
        // Removing any Continue link left from an earlier start before adding a new one keeps
        // repeated starts from stacking objects under the same name.
        SceneBuilder.DestroyGO("imageTitleContinue"); //	на всякий
        // The Continue link carries the same action name, "Title.Start", as the Start link it
        // replaces.
        SceneBuilder.AddImageLink("imageTitleContinue", "Continue.png", 4.5f, 0.5f, new Vector3(-0.7f, -2.5f, 0), "Title.Start"); //	добавить на переднем плане ссылку "команда старта"
        // currentMaze and GoToState both name Maze1; GoToState's Link takes Maze1.positionStart,
        // while Nis is added at Maze1.positionStartNis.
        Init.currentMaze = "Maze1";
        SceneBuilder.AddNis(Maze1.positionStartNis);
        Init.GoToState.text = "Maze1";
        Init.GoToState.Link = Maze1.positionStart;
    }
}
