/*
 * Drives the whole game through Host frames and simulated touches. It checks the results through
 * Init's static fields, named scene objects and the list of played sounds. Each test calls
 * Game.Start for a fresh game, and most then enter Maze1. Several tests set Nis, the camera, a
 * charge, a timer or a fragment straight through its fields, which reaches a case in a frame or
 * two instead of playing up to it. The Game collection keeps these tests from running beside each
 * other, because the game lives in static state and runs in real time.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static TORRORIO;

[Collection("Game")]
public class GameTests
{
    static Vector3 NisAt { get { return Init.NisGO.transform.position; } }

    [Fact]
    public void StartPutsNisInMaze1AndFliesTheCameraThere()
    {
        Game.Start();
        // A hold of zero begins and ends the touch. The click acts only after its 300 ms
        // highlight, so no sound has played yet.
        Host.Hold("imageTitleStart", 0);
        Assert.DoesNotContain("sound1.wav", AudioSource.played);

        Host.Wait(0.35);
        Assert.Contains("sound1.wav", AudioSource.played);
        Assert.Null(GameObject.Find("imageTitleStart"));
        Assert.NotNull(GameObject.Find("imageTitleContinue"));
        Assert.Equal("Maze1", Init.currentMaze);
        Assert.Equal(Maze1.positionStartNis, NisAt);

        // Frames run until GoToState.text is cleared, which marks the end of the camera's flight.
        // The loop stops at 400 frames at most.
        for (int i = 0; i < 400 && Init.GoToState.text != null; i++) Host.Frame();
        Vector3 camera = Init.cameraGO.transform.position;
        Assert.True((camera - Maze1.positionStart).magnitude < 0.2f, camera.ToString());
    }

    [Fact]
    public void ArrowsWalkNisUntilAWallAndTheCameraFollowsNearTheEdge()
    {
        Game.Start();
        Game.EnterMaze1(true);

        // Near the right edge of the screen the camera goes along with Nis.
        Vector3 camera = Init.cameraGO.transform.position;
        // At x = 3 Nis is near the right edge. The camera must therefore move by exactly as much
        // as Nis moves past 3, to three decimals.
        Init.NisGO.transform.position = new Vector3(3, -1, NisAt.z);
        Host.Hold("pikoRight", 0.3);
        Assert.True(Init.cameraGO.transform.position.x - camera.x > 0.5f);
        Assert.Equal(NisAt.x - 3, Init.cameraGO.transform.position.x - camera.x, 3);

        // Elsewhere it stays, and a wall stops Nis: the one at column 6 of row 1 (x = -2).
        Init.NisGO.transform.position = Maze1.positionStartNis;
        camera = Init.cameraGO.transform.position;
        Host.Hold("pikoRight", 0.5);
        // Half a second of Right moves Nis 1.2 to 2.2 units along its row. The longer hold that
        // follows still leaves Nis short of the wall.
        Assert.InRange(NisAt.x - Maze1.positionStartNis.x, 1.2f, 2.2f);
        Assert.Equal(Maze1.positionStartNis.y, NisAt.y);
        Assert.Equal(camera, Init.cameraGO.transform.position);
        Host.Hold("pikoRight", 1.5);
        Assert.InRange(NisAt.x, -3.2f, -2.5f);

        Host.Hold("pikoUp", 0.3);
        Assert.True(NisAt.y > -10);
    }

    [Fact]
    public void OnTheTitleTheArrowsAndIDMoveTheCameraWithinItsBounds()
    {
        Game.Start();
        // The title has no Nis, so Right moves the camera itself: 0.4 s takes x to between 0.8 and
        // 1.6.
        Host.Hold("pikoRight", 0.4);
        Assert.InRange(Init.cameraGO.transform.position.x, 0.8f, 1.6f);
        Host.Hold("pikoI", 0.4);
        Assert.InRange(Init.cameraGO.transform.position.z, -9.2f, -8.4f);

        // Four seconds of D end with z held at about -20, where the camera's bound stops it.
        Host.Hold("pikoD", 4);
        Assert.InRange(Init.cameraGO.transform.position.z, -20f, -19.8f);
        Assert.Null(Init.NisGO);
    }

    [Fact]
    public void ChargeBarsItsCellAndDExplodesItInACrossThatDestroysAFragment()
    {
        Game.Start();
        Game.EnterMaze1(false);

        Game.Tap("pikoI");
        Assert.NotNull(Init.FireGO);
        Assert.Equal("0102", Init.yxFire);

        // These holds walk Nis away from the charge before D is pressed.
        Host.Hold("pikoRight", 0.4);
        Host.Hold("pikoLeft", 0.8);
        Assert.InRange(NisAt.x, -5.3f, -4.7f);
        Host.Hold("pikoRight", 0.5);

        TreeNode fragment = Init.CLstMazeFr.LstC.First(f => f.text == "Maze1");
        // The fragment goes into the cross after the touch on D begins and before it ends. The
        // blast is checked in the frame after the release.
        Input.BeginTouch(Camera.main.WorldToScreenPoint(GameObject.Find("pikoD").transform.position));
        Host.Frame();
        Game.PlaceFragment(fragment, -6, -9);
        Host.Frame();
        Input.EndTouch();
        Host.Frame();

        Assert.Null(Init.FireGO);
        Assert.NotNull(GameObject.Find("imageFireEx1"));
        Assert.Contains("fire.wav", AudioSource.played);
        Assert.Contains("level.wav", AudioSource.played);
        Assert.DoesNotContain(fragment, Init.CLstMazeFr.LstC);
        Assert.Null(GameObject.Find(fragment.Key2));
        // Theme keeps the count of maze fragments left, as text: the 27 built at start, less this
        // one, give 26.
        Assert.Equal("26", Init.CLstMazeFr.Theme);
        // Nis was outside the cross, so no title fire is lost and all five remain.
        Assert.Equal(5, Init.CLstFireTitle.LstC.Count);

        // The explosion image lasts less than 0.8 s.
        Host.Wait(0.8);
        Assert.Null(GameObject.Find("imageFireEx1"));
    }

    [Fact]
    public void ALeftChargeBlinksThenExplodesAndCostsNisInItATitleFire()
    {
        Game.Start();
        Game.EnterMaze1(false);
        Game.Tap("pikoI");
        Shader shader = Init.FireGO.GetComponent<MeshRenderer>().material.shader;

        // Moving dtFireExist back ages the charge without waiting. At 7.5 s the charge has not
        // begun to blink. At 8.5 s it has, and it shows the self-illuminated shader instead of its
        // own.
        Init.dtFireExist = DateTime.Now.AddSeconds(-7.5);
        Host.Frame();
        Assert.False(Init.fFireExistAttention);
        Init.dtFireExist = DateTime.Now.AddSeconds(-8.5);
        Host.Frame();
        Assert.True(Init.fFireExistAttention);
        Assert.Same(SceneBuilder.shaderSelfIllumin_Diffuse, Init.FireGO.GetComponent<MeshRenderer>().material.shader);
        Assert.NotSame(shader, SceneBuilder.shaderSelfIllumin_Diffuse);

        // By 11.5 s the charge has gone off. Nis still stands on the charge's cell, so Nis is lost
        // along with one of the five title fires, the first marker.
        Init.dtFireExist = DateTime.Now.AddSeconds(-11.5);
        Host.Frame();
        Host.Frame();
        Assert.Contains("fire.wav", AudioSource.played);
        Assert.Null(Init.NisGO);
        Assert.Equal("Title", Init.currentMaze);
        Assert.Equal(4, Init.CLstFireTitle.LstC.Count);
        Assert.Null(GameObject.Find("imageTitleFire1"));
    }

    [Fact]
    public void FragmentsWanderThroughFreeCellsAndTouchingNisCostsATitleFire()
    {
        Game.Start();
        AssociateIndex store = SceneBuilder.resourceCache;
        for (int frame = 0; frame < 120; frame++)
        {
            Host.Frame();
            foreach (TreeNode fragment in Init.CLstMazeFr.LstC)
            {
                string cell = Init.ToYX(((GameObject)fragment.Link).transform.position);
                // Every frame, no fragment may stand on a cell associated under its maze's _ass
                // key in the resource cache.
                Assert.False(ContentAccess.IsAssociate(fragment.text + "_ass", cell, store), fragment.text + " " + cell);
                // Under the block grid of StartTests (x = column - 8, y = row - 11), 0101 is (-7,
                // -10) and 2215 is (7, 11). These are the Out and portal cells that Nis steps on
                // in a later test.
                Assert.NotEqual("0101", cell);
                Assert.NotEqual("2215", cell);
            }
        }
        // At least one fragment sits between rows or has steps queued. This shows the fragments
        // were moving while the checks above ran.
        Assert.Contains(Init.CLstMazeFr.LstC, f => ((GameObject)f.Link).transform.position.y != Math.Round(((GameObject)f.Link).transform.position.y) || f.LstL.Count > 0);

        Game.EnterMaze1(false);
        // Four fires already gone: the fifth goes with this contact, and Continue and the text with it.
        for (int i = 0; i < 4; i++)
        {
            // Each title fire is removed from the scene by the name in its text, then from the
            // list.
            SceneBuilder.DestroyGO(Init.CLstFireTitle.LstC[0].text);
            Init.CLstFireTitle.LstC.RemoveAt(0);
        }
        TreeNode fragment1 = Init.CLstMazeFr.LstC.First(f => f.text == "Maze1");
        // The fragment gets a step of (-1, 0) toward 0102, the cell Nis starts on, so it reaches
        // Nis within the half second.
        Game.PlaceFragment(fragment1, -5, -10);
        fragment1.Label = new TreeNode.ListNode { Payload = new System.Collections.Generic.List<float> { -1, 0 } };
        fragment1.Label2 = "0102";
        Host.Wait(0.5);

        Assert.Contains("error.wav", AudioSource.played);
        Assert.Null(Init.NisGO);
        Assert.Equal("Title", Init.currentMaze);
        Assert.Empty(Init.CLstFireTitle.LstC);
        Assert.Null(GameObject.Find("imageTitleContinue"));
        Assert.Null(GameObject.Find("imageTitleText"));
    }

    [Fact]
    public void TheLastFragmentOfAKindTakesItsMarkerAndTheLastOfAllShowsWon()
    {
        Game.Start();
        Game.EnterMaze1(false);
        // All fragments but three of Maze1 are gone, as if collected: one of kind 0, two of kind 1.
        TreeNode[] kept = { Init.CLstMazeFr.LstC.First(f => f.Theme == "0"), Init.CLstMazeFr.LstC.First(f => f.Theme == "1"), Init.CLstMazeFr.LstC.Last(f => f.Theme == "1" && f.text == "Maze1") };
        foreach (TreeNode fragment in Init.CLstMazeFr.LstC.Except(kept).ToList())
        {
            SceneBuilder.DestroyGO(fragment.Key2);
            Init.CLstMazeFr.LstC.Remove(fragment);
        }
        // Theme is set to 3 to match the three fragments left, the same count the game keeps after
        // a blast.
        Init.CLstMazeFr.Theme = "3";

        // Kind 0 has one fragment left, so its marker Fr1 goes at once. Kind 1's marker Fr2 stays
        // until both of its fragments are gone, and only then does Won appear.
        Explode(kept[0]);
        Assert.Null(GameObject.Find("imageTitleFr1"));
        Assert.NotNull(GameObject.Find("imageTitleFr2"));
        Assert.Null(GameObject.Find("imageTitleWon"));

        Explode(kept[1]);
        Assert.NotNull(GameObject.Find("imageTitleFr2"));
        Explode(kept[2]);
        Assert.Null(GameObject.Find("imageTitleFr2"));
        Assert.NotNull(GameObject.Find("imageTitleWon"));
        Assert.Null(GameObject.Find("imageTitleContinue"));
        Assert.Null(Init.NisGO);
        Assert.Equal("Title", Init.currentMaze);
        // The flight back to the title must end before jump.wav is checked.
        for (int i = 0; i < 400 && Init.GoToState.text != null; i++) Host.Frame();
        Assert.Contains("jump.wav", AudioSource.played);
    }

    // A charge where Nis stands, Nis put three cells aside, D, and the fragment put in the cross as it goes off.
    static void Explode(TreeNode fragment)
    {
        // The wait lets the previous explosion finish, since its image lasts under 0.8 s, before
        // the next charge is dropped.
        Host.Wait(0.8);
        Game.Tap("pikoI");
        Vector3 charge = Init.FireGO.transform.position;
        // Nis moves three cells along the row, away from the charge: to x = -3 when the charge is
        // at -6, otherwise to -6.
        Init.NisGO.transform.position = new Vector3(charge.x == -6 ? -3 : -6, -10, NisAt.z);
        Input.BeginTouch(Camera.main.WorldToScreenPoint(GameObject.Find("pikoD").transform.position));
        Host.Frame();
        // One cell above the charge lies inside its cross.
        Game.PlaceFragment(fragment, charge.x, charge.y + 1);
        Host.Frame();
        Input.EndTouch();
        Host.Frame();
        Assert.DoesNotContain(fragment, Init.CLstMazeFr.LstC);
    }

    [Fact]
    public void OutReturnsToTheTitleAndThePortalGoesToTheNextMaze()
    {
        Game.Start();
        Game.EnterMaze1(false);
        // (-7, -10) is the Out cell: one frame there plays sel.wav and ends the maze.
        Init.NisGO.transform.position = new Vector3(-7, -10, NisAt.z);
        Host.Frame();
        Assert.Contains("sel.wav", AudioSource.played);
        Assert.Equal("Title", Init.currentMaze);
        Assert.Null(Init.NisGO);

        Game.EnterMaze1(false);
        // The portal cell (7, 11) leads from Maze1 to Maze2, from Maze2 to Maze3 and from Maze3
        // back to Maze1, each time to that maze's start position.
        foreach (var next in new[] { ("Maze2", Maze2.positionStartNis), ("Maze3", Maze3.positionStartNis), ("Maze1", Maze1.positionStartNis) })
        {
            AudioSource.played.Clear();
            Init.NisGO.transform.position = new Vector3(7, 11, NisAt.z);
            Host.Frame();
            Assert.Equal(next.Item1, Init.currentMaze);
            Assert.Equal(next.Item2, NisAt);
            Assert.Contains("sound1.wav", AudioSource.played);
        }
    }

    [Fact]
    public void OnTheTitleTheMarkersRotateAndNisSoarsWithItsFire()
    {
        Game.Start();
        GameObject nis = GameObject.Find("imageTitleNis");
        Vector3 start = nis.transform.position;
        // After 0.3 s the markers have turned, the soaring fire is more than 3 units below Nis's
        // start, and Nis has risen.
        Host.Wait(0.3);
        Assert.NotEqual(0, GameObject.Find("imageTitleFr1").transform.eulerAngles.z);
        Assert.NotEqual(0, GameObject.Find("imageTitleFr3").transform.eulerAngles.z);
        Assert.NotNull(GameObject.Find("imageFireSoar"));
        Assert.True(GameObject.Find("imageFireSoar").transform.position.y < start.y - 3);
        Assert.True(nis.transform.position.y > start.y);

        // Another 1.5 s ends the soar: the fire is gone, and Nis is back within 0.75 of its start,
        // to the left of it.
        Host.Wait(1.5);
        Assert.Null(GameObject.Find("imageFireSoar"));
        Assert.True((nis.transform.position - start).magnitude <= 0.75f);
        Assert.True(nis.transform.position.x < start.x);
    }

    [Fact]
    public void ExitQuitsAndTheSiteLinkOpensTheAddress()
    {
        Game.Start();
        // The site link opens exactly one address and does not quit the game.
        Game.Tap("imageSELVIDEX7http");
        Assert.Equal(new[] { "https://maze-studio.example" }, Application.openedURLs);
        Assert.False(Application.quitRequested);

        Game.Tap("imageTitleExit");
        Assert.True(Application.quitRequested);
    }
}
