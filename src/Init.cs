/*
 * Runs a maze game on one static MonoBehaviour that builds the scene, loads resources and then
 * drives everything from Update. Start must run first. It opens the resource cache, finds the
 * camera, shaders and scene quads, and builds the title, the mazes and the on-screen buttons. Each
 * frame, Update does the following in order: handles exit and portal checks, rotation and hover
 * animations, the fire timer, and fragment movement. It then either glides the camera toward a
 * pending target or applies player movement, and finally turns mouse, key or touch input into
 * OnDown/OnEnded. Static fields carry all shared state between these steps. Cells are compared as
 * four-digit "YYXX" strings built by ToYX.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using static TORRORIO;

public class Init : MonoBehaviour {
 //------ Version --------------------- --
 private const string ver = "Nis 3.3";
 //-----------------------------------------
 public static bool fAndroid= false;  // true на планшете

 // Camera
 private const float beginCameraX = 0;
 private const float beginCameraY = 0;
 private const float beginCameraZ = -10;
 /// <summary>
 /// Start position of the camera; Out, Portal-free returns to Title and ExpireNis send the camera
 /// back here through GoToState.
 /// </summary>
 public static Vector3 beginCamera= new Vector3(beginCameraX, beginCameraY, beginCameraZ);
 public static GameObject cameraGO;

 // GameObject
 static GameObject textStateGO;
 /// <summary>
 /// Created first in Start so that Error has a TextMesh to write into if any later step of Start
 /// throws.
 /// </summary>
 static GameObject textErrorGO;
 // Flags
 static bool fClickUp= false;
 static bool fClickDown= false;
 static bool fClickRight= false;
 static bool fClickLeft= false;
 /// <summary>
 /// fClickI and fClickD change the camera's z in Move only while no Nis exists; the same buttons
 /// also create and detonate the fire in OnDown.
 /// </summary>
 static bool fClickI= false;
 static bool fClickD= false;

 // Click
 public static int deltaClick= 300;     // Длительность, мс
 /// <summary>
 /// Pending click. text holds the action name and Link holds the DateTime after which Update runs
 /// it. LstC[0] stores the highlighted component and its saved colour so ResetClick can restore it.
 /// </summary>
 static TreeNode Cclick= new TreeNode(){Kind= "click"};

 // GoTo
 public static TreeNode GoToState= new TreeNode(){Kind= "GoTo"};

 // Rotate
 public static TreeNode CLstRotate= new TreeNode(){Kind= "LstRotate"};

 // Soar
 public static TreeNode CLstSoar= new TreeNode() { Kind= "LstSoar" };

 // Nis
 public static GameObject NisGO= null;
 /// <summary>
 /// Nis size and z offset, and the matching Block and Fr constants below, are not read in this
 /// class.
 /// </summary>
 public const float widthNis= 0.65f;
 public const float heightNis= 1;
 public const float deltaZNis= 0.01f;  // смещение по оси Z
 public const string nameNis= "nis.jpg";

 // Block
 public const float widthBlock= 1;
 public const float heightBlock= 1;
 public const float deltaZBlock= 0.03f;  // смещение по оси Z
 public const string nameBlock= "block.jpg";

 // Fr
 public const float widthFr= 0.94f;
 public const float heightFr= 0.94f;
 public static List<string> LstNameFr= new List<string> { "fr1.jpg", "fr2.jpg", "fr3.jpg" };
 /// <summary>
 /// Theme holds the number of fragments still to destroy, kept as a string and decremented in
 /// MoveFr. Each entry links a fragment GameObject, its key in Key2, its target cell in Label2, its
 /// group in text and its last direction in text0.
 /// </summary>
 public static TreeNode CLstMazeFr = new TreeNode() { Kind = "LstMazeFr", Theme = "0" };  // Кол-во
 public const float deltaZFr= 0.012f;  // смещение по оси Z

 // Fire
 public static GameObject FireGO= null;
 /// <summary>
 /// Cell key of the fire that has not yet exploded. DecideFr refuses to step a fragment into it,
 /// and Move refuses to let Nis step into it from outside.
 /// </summary>
 public static string yxFire= null;
 public static GameObject FireGOEx1= null;
 public static GameObject FireGOEx2= null;
 /// <summary>
 /// Fire stage. null means no explosion, "0" means an explosion was requested and is started by
 /// Fire on the next frame, and "1" means the explosion is showing until dtFire.
 /// </summary>
 public static string stageFire= null;
 public const float sizeFire= 0.5f;
 public const float sizeFireEx= 2.5f;
 /// <summary>
 /// Set once the fire switches shader between the attention and expiry times, so the switch happens
 /// only once per fire.
 /// </summary>
 public static bool fFireExistAttention= false; // true - было мигание
 private static int lenFireExistAttention= 7; // сек после которых будет мигание
 private static int lenFireExist= 10; // сек после которых исчезнет огонь
 /// <summary>
 /// Fire counts the seconds since this moment to decide when to start blinking and when to explode
 /// on its own.
 /// </summary>
 public static DateTime dtFireExist= DateTime.Now;  // Точка отсчета времени от появления огня
 private static DateTime dtFire= DateTime.Now;  // Точка отсчета времени от взрыва огня
 /// <summary>
 /// Milliseconds that the explosion images stay visible; Fire adds this to the current time when
 /// stage "0" begins.
 /// </summary>
 private static int deltaTimeFire= 700; // Длительность Fire из FireGOEx1/FireGOEx2 до исчезновения
 public const string nameFire= "fire.jpg";
 /// <summary>
 /// While an explosion is showing, text holds its z layer as an "f0" string and LstC holds the five
 /// cell keys of the blast. MoveFr and ExplodeNis read exactly those five entries by index.
 /// </summary>
 static TreeNode CLstFireExYX = new TreeNode() { Kind = "LstFireExYX" };  // Взорванные клетки
 /// <summary>
 /// Each fatal contact of Nis with a fragment or blast removes one entry. When none remain,
 /// ExpireNis removes the title's continue image and text.
 /// </summary>
 public static TreeNode CLstFireTitle = new TreeNode() { Kind = "LstFireTitle" }; // список для кол-ва заставок Title для Fire

 // ограничения для перемещений
 private static float minXSpace= yMaze;
 private static float maxXSpace= yPortal;  
 /// <summary>
 /// Camera bounds used by Move: before a step is applied, each axis is checked so the camera's
 /// position stays within these limits.
 /// </summary>
 private static float minYSpace= -12;
 private static float maxYSpace= 12;
 private static float minZSpace= -20;
 private static float maxZSpace= 25;
 // Maze
 public const float xMaze= -8;   // смещение по оси X
 /// <summary>
 /// Grid origin for ToYX. A world point at (xMaze, yMaze) maps to cell "0000", and each world unit
 /// is one cell.
 /// </summary>
 public const float yMaze= -11;   // смещение по оси Y
 public const int widthMaze= 17;  // X
 public const int heightMaze= 24; // Y
 /// <summary>
 /// Name of the scene currently shown: "Title", "Maze1", "Maze2" or "Maze3". Move builds the
 /// collision theme from it and Portal uses it to choose the next maze.
 /// </summary>
 public static string currentMaze= "Title";
 // Переход с одного лабиринта на другой Portal
 public const float xPortal= 7f;
 public const float yPortal= 11;
 /// <summary>
 /// Both special cells are fixed keys computed once. For example, (7, 11) gives y 22 and x 15, so
 /// the portal key is "2215", and (-7, -10) gives the exit key "0101".
 /// </summary>
 private static string yxPortal= ToYX(xPortal, yPortal);
 public const float deltaZPortal= 0.02f;  // смещение по оси Z
 // Выход с лабиринта Out
 public const float xOut= -7f;
 public const float yOut= -10;
 private static string yxOut= ToYX(xOut, yOut);
 public const float deltaZOut= 0.02f;  // смещение по оси Z

 // Random
 public static System.Random random= new System.Random(DateTime.Now.Millisecond);  // генератор случайных чисел

 public static TreeNode CLstAudioClip = new TreeNode() { Kind = "LstAudioClip" };  // список воспроизводимых файлов

 // начальная инициализация начальных переменных
 void Awake () {
  // Runs before Start, so every later initialisation already sees the platform flag.
  fAndroid= true;  // true на планшете
 }

 // начальная инициализация после создания объектов Scene
 void Start () {
  // Any exception in this sequence goes to the red error text instead of stopping the scene. Steps
  // after the failing one are skipped.
  try {
   // error: made before anything that can fail, so Error can show why
   textErrorGO= SceneBuilder.CreateText3D("textError", null, SceneBuilder.ColorRed, 10, 
    new Vector3(-1.5f, -2.6f, -5), new Vector3(0.1f, 0.1f, 1), false, true);
   // Must run before SetCursor, the image loads and the collision checks: they all read
   // SceneBuilder.resourceCache.
   InitRCC();
   // Параметры камеры
   InitCamera();
   // Параметры лицевой стороны блока
   InitShader();

   // Курсор
   SetCursor();

   // Кнопки
   SceneBuilder.CreatePiko();
 
   // state
   textStateGO= SceneBuilder.CreateText3D("textState", null, SceneBuilder.ColorBlue, 12, new Vector3(-1.5f, -2.4f, -5), 
    new Vector3(0.1f, 0.1f, 1), false, true);

   // фон
   SceneBuilder.CreatePlane("planeBG", "bg.jpg", SceneBuilder.shaderSelfIllumin_VertexLit, 140, 110, new Vector3(0, 0, 50), false, true);

   // sound
   SceneBuilder.AddAudioClip("error.wav");
   // Clips are registered here before any PlayAudioClip call by name; the final "sel.wav" play in
   // Start comes after everything has loaded.
   SceneBuilder.AddAudioClip("fire.wav");
   SceneBuilder.AddAudioClip("jump.wav");
   SceneBuilder.AddAudioClip("level.wav");
   SceneBuilder.AddAudioClip("sel.wav");
   SceneBuilder.AddAudioClip("sound1.wav");

   // Титульная страница
   Title.Index();
   // Лабиринты
   Maze1.Index();
   Maze2.Index();
   Maze3.Index();
   
   // sound, инициализируем только после загрузки всех файлов 
   SceneBuilder.PlayAudioClip("sel.wav", beginCamera);
  }
  catch (Exception e) {
   Error("Error Start:" + e.Message);
  }
 }

 // Коррекция положения объектов в сцене
 // Этот код устроен так, что лучше использовать один объект лабиринта на экране

 void Update () {
  // Out and Portal run before Move, so a Nis removed by reaching the exit or portal is not moved
  // in the same frame.
  try {
   Out();
   Portal();
   Rotate();
   Soar();
   Fire();
   MoveFr();
   // A non-null GoToState.text means the camera is still travelling to GoToState.Link. Player
   // movement is suspended until GoToMaze reaches it and clears the text.
   if (GoToState.text != null) {
    GoToMaze();
   }
   else {
    Move();
   }
   // сработала задержка подсветки нажатия
   if (Cclick.text != null && Cclick.Link != null && DateTime.Now > (DateTime) Cclick.Link) {
    string nameDo= Cclick.text;
    // The name is copied and the click is reset first, so the colour is restored and the action
    // cannot fire again on the next frame.
    ResetClick();
    if (nameDo == "Title.Exit") {
     Application.Quit();  // закрыли программу
    }
    if (nameDo == "SELVIDEX7http") {
     Application.OpenURL("https://maze-studio.example");  // открыли сайт
    }
    if (nameDo == "Title.Start"){
     Error(null);  // сброс сообщения об ошибке
     Title._Start();
    }
   }

   // Click
   if (!fAndroid) {
    // Mouse down and up raycast from the pointer into the scene. A hit passes the collider's
    // object name and a miss passes null, which OnDown and OnEnded treat as a release of
    // everything.
    if (Input.GetMouseButtonDown(0)) {
     RaycastHit hitD;
     if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hitD)) {
      OnDown(hitD.collider.gameObject.name);
     }
     else {
      OnDown(null);
     }
    }
    // Key presses are examined only when the mouse button was not released this frame, and only
    // the first matching key in the chain is handled. Both Control keys map to D and both Alt keys
    // to I.
    if (Input.GetMouseButtonUp(0)) {
     RaycastHit hitE;
     if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hitE)) {
      OnEnded(hitE.collider.gameObject.name);
     }
     else {
      OnEnded(null);
     }
    }
    else if (Input.GetKeyDown(KeyCode.UpArrow)) {
     OnDown("pikoUp");
    }
    else if (Input.GetKeyDown(KeyCode.DownArrow)) {
     OnDown("pikoDown");
    }
    else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
     OnDown("pikoLeft");
    }
    else if (Input.GetKeyDown(KeyCode.RightArrow)) {
     OnDown("pikoRight");
    }
    else if (Input.GetKeyDown(KeyCode.RightControl)) {
     OnDown("pikoD");
    }
    else if (Input.GetKeyDown(KeyCode.LeftControl)) {
     OnDown("pikoD");
    }
    else if (Input.GetKeyDown(KeyCode.RightAlt)) {
     OnDown("pikoI");
    }
    else if (Input.GetKeyDown(KeyCode.LeftAlt)) {
     OnDown("pikoI");
    }
    else if (Input.GetKeyUp(KeyCode.UpArrow)) {
     OnEnded("pikoUp");
    }
    else if (Input.GetKeyUp(KeyCode.DownArrow)) {
     OnEnded("pikoDown");
    }
    else if (Input.GetKeyUp(KeyCode.LeftArrow)) {
     OnEnded("pikoLeft");
    }
    else if (Input.GetKeyUp(KeyCode.RightArrow)) {
     OnEnded("pikoRight");
    }
    else if (Input.GetKeyUp(KeyCode.RightControl)) {
     OnEnded("pikoD");
    }
    else if (Input.GetKeyUp(KeyCode.LeftControl)) {
     OnEnded("pikoD");
    }
    else if (Input.GetKeyUp(KeyCode.RightAlt)) {
     OnEnded("pikoI");
    }
    else if (Input.GetKeyUp(KeyCode.LeftAlt)) {
     OnEnded("pikoI");
    }
   }
   else {
    // для android
    if (Input.touchCount > 0) {
     // Only the first touch is read; its Began and Ended phases play the role of mouse down and
     // up.
     TouchPhase phase= Input.GetTouch(0).phase;
     if (phase == TouchPhase.Began) {
      RaycastHit hitD;
      if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.GetTouch(0).position), out hitD)) {
       OnDown(hitD.collider.gameObject.name);
      }
      else {
       OnDown(null);
      }
     }
     if (phase == TouchPhase.Ended) {
      RaycastHit hitE;
      if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.GetTouch(0).position), out hitE)) {
       OnEnded(hitE.collider.gameObject.name);
      }
      else {
       OnEnded(null);
      }
     }
    }
   }
  }
  catch (Exception e) {
   Error("Error Update: " + e.Message);
  }
 }

 // Delta для перемещения
 public static float DeltaMove() {
  // Movement speed of 3 units per second; for example, at 0.02 s per frame each step is 0.06.
  return Time.deltaTime * 3.0f;
 }

 // Delta для поворота
 public static float DeltaRotate() {
  // Rotation speed of 90 degrees per second; Rotate multiplies it by each entry's own factor.
  return Time.deltaTime * 90.0f;
 }

 // Delta для взлётов
 public static float DeltaSoar() {
  // Hover speed of 0.5 units per second, used by the four Soar step helpers.
  return Time.deltaTime * 0.5f;
 }

 // обработка фригментов
 static void MoveFr() {
  // The whole fragment list is rescanned whenever a fragment is removed, because the foreach
  // cannot continue after List.Remove. fRepeat restarts the pass from the first fragment.
  bool fRepeat= true;
  while (fRepeat) {
   fRepeat= false;
   foreach (TreeNode CFr in CLstMazeFr.LstC) {  // Перебор фрагментов
    // проверка наличия пересечения с Fire
    if (CLstFireExYX.LstC.Count > 0){
     // A fragment is caught when its target cell Label2 equals the blast centre or one of its four
     // neighbours. Label2 is the cell it is heading to, not the one it left.
     if (CFr.Label2 == CLstFireExYX.LstC[0].text || CFr.Label2 == CLstFireExYX.LstC[1].text || CFr.Label2 == CLstFireExYX.LstC[2].text || 
      CFr.Label2 == CLstFireExYX.LstC[3].text || CFr.Label2 == CLstFireExYX.LstC[4].text) {
      GameObject FrGO= (GameObject) CFr.Link;
      Vector3 position= FrGO.transform.position;
      // The blast only affects fragments in the same rounded z layer; for example, a blast at z
      // 0.001 gives "0", and a fragment at z 0.4 also gives "0".
      if (CLstFireExYX.text != null && CLstFireExYX.text == position.z.ToString("f0")) { // уничтожили фрагмент
       SceneBuilder.DestroyGO(CFr.Key2);
       CFr.Link=  null;
       RemoveRotateByKey(CFr.Key2);
       // The fragment is removed from the rotate list and the fragment list, and its GameObject is
       // destroyed, so no later step touches it.
       CLstMazeFr.LstC.Remove(CFr);

       // sound
       SceneBuilder.PlayAudioClip("level.wav", position);

       // Counts the surviving fragments per group (Theme "0", "1", "2"). A group with no survivors
       // loses its indicator image on the title.
       int count1= 0;  // заставки собранные среди фрагментов 1
       int count2= 0;  // заставки собранные среди фрагментов 2
       int count3= 0;  // заставки собранные среди фрагментов 3 
       foreach (TreeNode CFrA in CLstMazeFr.LstC) {  
        if (CFrA.Theme == "0") {
         count1++;
        }
        else if (CFrA.Theme == "1") {
         count2++;
        }
        else if (CFrA.Theme == "2") {
         count3++;
        }
       }

       // на Title показывает наличие в фрагменте 1
       if (count1 == 0) {
        RemoveRotateByKey("imageTitleFr1");
        SceneBuilder.DestroyGO("imageTitleFr1");
       }

       // на Title показывает наличие в фрагменте 2
       if (count2 == 0) {
        RemoveRotateByKey("imageTitleFr2");
        SceneBuilder.DestroyGO("imageTitleFr2");
       }

       // на Title показывает наличие в фрагменте 3
       if (count3 == 0) {
        RemoveRotateByKey("imageTitleFr3");
        SceneBuilder.DestroyGO("imageTitleFr3");
       }

       // Example: if Theme is "3", one destruction makes it "2". When it reaches "0", Won runs and
       // MoveFr returns without moving the rest this frame.
       CLstMazeFr.Theme= (Convert.ToInt32(CLstMazeFr.Theme) - 1).ToString();
       if (CLstMazeFr.Theme == "0") { // Won
        Won();
        return;
       }

       // Fragments earlier in the list may get a second DecideFr or step in this frame when the
       // pass restarts.
       fRepeat= true;  // список изменился, перебираем заново
       break;
      }
     }
    }

    // для перемещения CFr
    if (CFr.LstL.Count == 0) {
     // A fragment with no pending step picks a new one; otherwise it continues along the step
     // already stored in LstL.
     DecideFr(CFr);
    }
    else {
     MoveFr(CFr);
    }
   }
  }
 }

 // завершение - собраны все фрагменты
 static void Won() {
  SceneBuilder.DestroyGO("imageTitleContinue");  // не нужна, так как много сделали
  SceneBuilder.DestroyGO("imageTitleText");  // не нужно
  SceneBuilder.AddImage("imageTitleWon", "Won.png", 4.5f, 0.5f, new Vector3(-0.5f, -2.5f, 0));
  currentMaze= "Title";
  SceneBuilder.DestroyNis();
  GoToState.text  = "Title";
  GoToState.Link= beginCamera;
  GoToState.Theme= "jump.wav";
  CLstMazeFr.Theme= null;
 }

 // удаление Rotate по ключу
 static void RemoveRotateByKey(string key) { 
  foreach (TreeNode CRotate in CLstRotate.LstC) {
   if (CRotate.Key2 == key) {
    CRotate.Link= null;
    CLstRotate.LstC.Remove(CRotate);
    break;  // выход из foreach (TreeNode CRotate in CLstRotate.LstC)
   }
  } 
 }

 // Определяем направление перемещения для CFr
 static void DecideFr(TreeNode CFr) {
  // The collision theme comes from the fragment's own text, and the group is every fragment whose
  // text matches "text*". Group members therefore avoid each other's target cells.
  GameObject frGO= (GameObject) CFr.Link;
  string theme= CFr.text + "_ass";
  TreeNode CLstFr= FindFrByMask(CFr.text + "*");  // фрагменты из группы CFr
  // Values 0 to 3 pick a direction directly. Values 4 and 5 (two chances in six) repeat the last
  // direction in text0. If text0 is still null, nothing is chosen and the fragment tries again
  // next frame.
  int rnd= random.Next(0, 6);
  if (rnd == 0) {  // dLeft
   DecideFrLeft(CFr, frGO, theme, CLstFr);
  }
  else if (rnd == 1) {  // dRight
   DecideFrRight(CFr, frGO, theme, CLstFr);
  }
  else if (rnd == 2) {  // dDown
   DecideFrDown(CFr, frGO, theme, CLstFr);
  }
  else if (rnd == 3) {  // dUp
   DecideFrUp(CFr, frGO, theme, CLstFr);
  }
  else {
   // A refused direction returns false and leaves the fragment without a step, so DecideFr is
   // simply called again on the next frame.
   if (CFr.text0 == "Left") {
    DecideFrLeft(CFr, frGO, theme, CLstFr);
   }
   else if (CFr.text0 == "Right") {
    DecideFrRight(CFr, frGO, theme, CLstFr);
   }
   else if (CFr.text0 == "Down") {
    DecideFrDown(CFr, frGO, theme, CLstFr);
   }
   else if (CFr.text0 == "Up") {
    DecideFrUp(CFr, frGO, theme, CLstFr);
   }
  }
 }

 // при перемещении приходят сюда
 static bool DecideFrLeft(TreeNode CFr, GameObject frGO, string theme, TreeNode CLstFr) {
  // The candidate cell is one unit away and the extra cell two units away. The step is refused if
  // the candidate is the fire cell, if IsAssociate reports it for the theme, or if FrCollision
  // finds a conflict.
  string YX= ToYX(frGO.transform.position.x - 1, frGO.transform.position.y);
  if (YX != yxFire) {
   string YXadd= ToYX(frGO.transform.position.x - 2, frGO.transform.position.y);
   if (!ContentAccess.IsAssociate(theme, YX, SceneBuilder.resourceCache) && !FrCollision(YX, YXadd, CLstFr)) {
    // Stores a one-cell step as an (x, y) offset of -1, 0. MoveFr later reads it from LstL and
    // spends it a little each frame. Label2 takes the target cell at once so the other fragments
    // see it as occupied.
    CFr.Label= new TreeNode.ListNode() { Payload = new List<float>() { -1, 0 } };
    CFr.text0= "Left";
    CFr.Label2= YX;
    return true;
   } 
  }
  return false;
 }

 // при перемещении приходят сюда
 static bool DecideFrRight(TreeNode CFr, GameObject frGO, string theme, TreeNode CLstFr) {
  string YX= ToYX(frGO.transform.position.x + 1, frGO.transform.position.y);
  if (YX != yxFire) {
   string YXadd= ToYX(frGO.transform.position.x + 2, frGO.transform.position.y);
   if (!ContentAccess.IsAssociate(theme, YX, SceneBuilder.resourceCache) && !FrCollision(YX, YXadd, CLstFr)) {
    CFr.Label= new TreeNode.ListNode() { Payload = new List<float>() { 1, 0 } };
    CFr.text0= "Right";
    CFr.Label2= YX;
    return true;
   }
  }
  return false;
 }

 // при перемещении приходят сюда
 static bool DecideFrDown(TreeNode CFr, GameObject frGO, string theme, TreeNode CLstFr) {
  string YX= ToYX(frGO.transform.position.x, frGO.transform.position.y - 1);
  if (YX != yxFire) {
   string YXadd= ToYX(frGO.transform.position.x, frGO.transform.position.y - 2);
   if (!ContentAccess.IsAssociate(theme, YX, SceneBuilder.resourceCache) && !FrCollision(YX, YXadd, CLstFr)) {
    CFr.Label= new TreeNode.ListNode() { Payload = new List<float>() { 0, -1 } };
    CFr.text0= "Down";
    CFr.Label2= YX;
    return true;
   }
  }
  return false;
 }

 // при перемещении приходят сюда
 static bool DecideFrUp(TreeNode CFr, GameObject frGO, string theme, TreeNode CLstFr) {
  string YX= ToYX(frGO.transform.position.x, frGO.transform.position.y + 1);
  if (YX != yxFire) {
   string YXadd= ToYX(frGO.transform.position.x, frGO.transform.position.y + 2);
   if (!ContentAccess.IsAssociate(theme, YX, SceneBuilder.resourceCache) && !FrCollision(YX, YXadd, CLstFr)) {
    CFr.Label= new TreeNode.ListNode() { Payload = new List<float>() { 0, 1 } };
    CFr.text0 = "Up";
    CFr.Label2= YX;
    return true;
   } 
  }
  return false;
 }

 // проверка коллизии фрагментов между собой и с порталом и выходом
 static bool FrCollision(string YX, string YXadd, TreeNode CLstFr) {
  // Returns true if any group member targets the candidate cell or the cell beyond it, or if the
  // candidate is the portal or exit. With an empty group the loop body never runs and the result
  // is false.
  foreach (TreeNode CFrA in CLstFr.LstC) {
   if (CFrA.Label2 == YX || CFrA.Label2 == YXadd || YX == yxPortal || YX == yxOut) {
    return true;
   } 
  }
  return false;
 }

 // поиск всех фрагментов в группе по маске
 static TreeNode FindFrByMask(string mask_nameGO) {
  // Builds a temporary node of Kind "LstCgo" whose children are the matching fragments.
  // TreeNode.CompareMask decides what the mask matches.
  TreeNode CFr= new TreeNode() { text = mask_nameGO, Kind = "LstCgo" };
  foreach (TreeNode CFrA in CLstMazeFr.LstC) {
   if (TreeNode.CompareMask(CFrA.text, mask_nameGO)) {
    CFr.Child= CFrA;
   }
  }
  return CFr;
 }

 // для перемещения CFr
 static void MoveFr(TreeNode CFr) {
  // Walks the fragment's stored steps. LstL[0] holds the remaining x distance and LstL[1] the
  // remaining y distance, and each frame moves the object by delta toward zero.
  GameObject GO= (GameObject) CFr.Link;
  Vector3 position= GO.transform.position;
  // About 2.3 units per second. At 0.02 s per frame, delta is about 0.046, so a one-unit step
  // takes about 22 frames, with the last one snapping.
  float delta= DeltaMove() / 1.3f;  // к поворотам
  foreach (TreeNode.ListNode CL in CFr.LstL) {
   List<float> LstL= (List<float>) CL.Payload;
   if (LstL[0] != 0) {  // горизонтали
    if (Math.Abs(LstL[0]) < delta) {
     if (LstL[0] < 0) {  // left
      position.x-= delta;
     }
     else {  // right
      position.x+= delta;
     }
     // When the remaining distance is under delta, the object still moves a full delta and is then
     // rounded to whole coordinates. This removes the drift built up from partial steps.
     position.x= (float) Math.Round(position.x, 0);
     position.y= (float) Math.Round(position.y, 0);
     GO.transform.position= position;
     // The finished step is removed and the loop left at once, because continuing a foreach over a
     // List after Remove throws.
     CFr.LstL.Remove(CL);

     ExpireNis(position);
     break;  // выход из цикла foreach
    }
    else {
     if (LstL[0] < 0) {  // left
      position.x-= delta;
      LstL[0]+= delta;
     }
     else {  // right
      position.x+= delta;
      LstL[0]-= delta;
     }
     GO.transform.position= position;

     ExpireNis(position);
    }
   }
   else if (LstL[1] != 0) {  // вертикали
    if (Math.Abs(LstL[1]) < delta) {
     if (LstL[1] < 0) {  // down
      position.y-= delta;
     }
     else {  // up
      position.y+= delta;
     }
     position.x= (float) Math.Round(position.x, 0);
     position.y= (float) Math.Round(position.y, 0);
     GO.transform.position= position;
     CFr.LstL.Remove(CL);

     ExpireNis(position);
     break;  // выход из цикла foreach
    }
    else {
     if (LstL[1] < 0) {  // down
      position.y-= delta;
      LstL[1]+= delta;
     }
     else {  // up
      position.y+= delta;
      LstL[1]-= delta;
     }
     GO.transform.position= position;

     ExpireNis(position);
    }
   }
   else {
    // A step with both offsets zero has nothing to do and is discarded.
    CFr.LstL.Remove(CL);
    break;  // выход из цикла foreach
   }
  }
 }

 // управление взрывом Fire
 static void Fire() {
  // Only a fire that exists and is not already exploding is timed. Pressing D sets stageFire
  // directly in OnDown and bypasses this timer.
  if (FireGO != null && stageFire == null) {   // Огонь без взрыва можно погашать, нажав кнопку D
   // This is TimeSpan.Seconds, whole seconds. With limits 7 and 10, blinking starts at 8 seconds,
   // and the explosion starts at 11, because 10 is not greater than 10.
   int delta= (DateTime.Now - dtFireExist).Seconds;
   if (delta > lenFireExistAttention && delta < lenFireExist && !fFireExistAttention) {  // включили мигание
    FireGO.GetComponent<MeshRenderer>().material.shader= SceneBuilder.shaderSelfIllumin_Diffuse;
    fFireExistAttention= true;
   }
   if (delta > lenFireExist && stageFire == null) {
    stageFire= "0";
   }
  }

  if (stageFire != null) {
   if (stageFire == "0") {  // взрыв Fire
    // Stage "0" reads FireGO's position before DestroyFire, since it is needed for the blast
    // images, the sound and the cell keys.
    Vector3 positionFr= FireGO.transform.position;
    SceneBuilder.DestroyFire();
    SceneBuilder.AddFireEx(positionFr);
    dtFire= DateTime.Now.AddMilliseconds(deltaTimeFire);
    stageFire= "1";

    // sound
    SceneBuilder.PlayAudioClip("fire.wav", positionFr);
 
    // Saves the fire's z layer and the five blast cells (centre, right, left, up, down) in that
    // order, for MoveFr and ExplodeNis.
    CLstFireExYX.text= positionFr.z.ToString("f0");
    CLstFireExYX.Child= new TreeNode() { text = ToYX(positionFr) };
    CLstFireExYX.Child= new TreeNode() { text = ToYX(positionFr.x + 1, positionFr.y) };
    CLstFireExYX.Child= new TreeNode() { text = ToYX(positionFr.x - 1, positionFr.y) };
    CLstFireExYX.Child= new TreeNode() { text = ToYX(positionFr.x, positionFr.y + 1) };
    CLstFireExYX.Child= new TreeNode() { text = ToYX(positionFr.x, positionFr.y - 1) };
    fFireExistAttention= false;
   }
   else if (stageFire == "1" && DateTime.Now > dtFire) { // выход из взрыва Fire
    CLstFireExYX.LstC.Clear();
    CLstFireExYX.text= null;
    SceneBuilder.DestroyFireEx();
    stageFire= null;
    fFireExistAttention= false;
   }
  }
 }

 // выход с лабиринта
 static void Out() {
  // Nis reaching the exit cell removes Nis and sends the camera back to the title start, marking
  // the scene as "Title".
  if (NisGO != null) {
   // The exit test uses a point offset +0.3 in x and -0.2 in y from Nis's centre, so the cell is
   // judged from that point rather than the centre.
   string YX= ToYX(NisGO.transform.position.x + 0.3f, NisGO.transform.position.y - 0.2f);
   if (YX == yxOut) {
    // sound
    SceneBuilder.PlayAudioClip("sel.wav", NisGO.transform.position);

    currentMaze= "Title";  // текущий лабиринт - заставка Title
    SceneBuilder.DestroyNis();
    GoToState.text = "Title";
    GoToState.Link= beginCamera;
   }
  }
 }

 // попали на портал, переходим с одного лабиринта на другой
 static void Portal() {
  // The portal cell removes Nis and re-creates it at the next maze's start. It also sends the
  // camera to that maze's camera position and plays the portal sound.
  if (NisGO != null) {
   string YX= ToYX(NisGO.transform.position.x, NisGO.transform.position.y - 0.2f);
   if(YX == yxPortal) {
    // sound
    SceneBuilder.PlayAudioClip("sound1.wav", beginCamera);
 
    SceneBuilder.DestroyNis();
    // Mazes cycle 1 to 2 to 3 to 1. On the title, currentMaze matches none of these, so Nis is
    // destroyed without a new one being added.
    if (currentMaze == "Maze1") {
     currentMaze= "Maze2";
     GoToState.text= "Maze2";
     SceneBuilder.AddNis(Maze2.positionStartNis);
     GoToState.text = "Maze2";
     GoToState.Link= Maze2.positionStart;
    }
    else if (currentMaze == "Maze2") {
     currentMaze= "Maze3";
     GoToState.text= "Maze3";
     SceneBuilder.AddNis(Maze3.positionStartNis);
     GoToState.text = "Maze3";
     GoToState.Link= Maze3.positionStart;
    }
    else if (currentMaze == "Maze3") {
     currentMaze= "Maze1";
     GoToState.text= "Maze1";
     SceneBuilder.AddNis(Maze1.positionStartNis);
     GoToState.text = "Maze1";
     GoToState.Link= Maze1.positionStart;
    }
   }
  }
 }

 // вращение
 static void Rotate() {
  // Entries whose Link is null are skipped.
  foreach (TreeNode CRotate in CLstRotate.LstC) {
   if (CRotate.Link != null) {
    GameObject go= (GameObject) CRotate.Link;
    // Objects lying more than 0.1 behind the camera's z are skipped, which saves work for scenes
    // the camera has moved past.
    if (go.transform.position.z + 0.1f < cameraGO.transform.position.z) {
     continue;
    }
    // The entry's text, read by TreeNode.ToSingle, scales the 90 degrees per second; for example,
    // "2" turns 180 degrees per second around z.
    go.transform.Rotate(new Vector3(0, 0, TreeNode.ToSingle(CRotate.text) * DeltaRotate()));
   }
  }
 }

 // Корректировка положения по вертикали GameObject для Soar(взлёт со смещениями)
 static void Soar() {
  // Animates each hover entry through ten phases kept in text ("0" to "9"), moving it by up to 0.5
  // around a remembered start point: 0 +y, 1 -x, 2 -y, 3 -y, 4 +x, 5 +x, 6 +y, 7 +y, 8 -x, 9 -y,
  // then back to 0.
  foreach (TreeNode CSoar in CLstSoar.LstC) {
   if (CSoar.Link != null) {
    // Frames per phase. Theme counts down from this value as a string and returns to null when a
    // phase ends.
    string delta= "35";
    GameObject goSoar= (GameObject) CSoar.Link;
    Vector3 pos= goSoar.transform.position;
    // As in Rotate, an entry behind the camera is skipped and the others go on.
    if (pos.z + 0.1f < cameraGO.transform.position.z) {
     continue;
    }
    Vector3 start= goSoar.transform.position;  // старое положение Soar
    // The first visit stores the current position as the start in Rule. Later visits read it back
    // from LstR[0], so every phase moves around the same anchor.
    if (CSoar.LstR.Count == 0) {
     CSoar.Rule= new TreeNode.RawAttribute() { Value = goSoar.transform.position };
    }
    else {
     start= (Vector3) CSoar.LstR[0].Value;  // запомнили новое положение
    }

    string n= null;
    // The first frame of phase 0 only arms the countdown. If no fire plane is attached yet, it
    // also pulls the object halfway back toward its start and puts a fire image 3.1 below it.
    if (CSoar.text == "0") {
     if (CSoar.Theme == null) {
      CSoar.Theme= delta;
      if (CSoar.LstC.Count == 0) {
       // Example: with the start at y 0 and the object at y 0.4, the object is placed at y 0.2 and
       // the image at y -2.9.
       pos.x += (start.x - pos.x)/2;
       pos.y += (start.y - pos.y)/2;
       pos.z= start.z;
       CSoar.Child= new TreeNode() { Link = SceneBuilder.CreatePlane("imageFireSoar", nameFire, SceneBuilder.shaderSelfIllumin_VertexLit, 0.8f, 0.8f, 
        new Vector3(pos.x, pos.y - 3.1f, pos.z), false, true) };  // 3.1f - сколько ниже экрана
      }
     }
     else {
      // Phase 0 moves only after arming, for 35 frames. Phases 1 to 9 move on the arming frame as
      // well, 36 frames each.
      CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
      if (n == "0") {
       pos= IncYSoar(pos, start);
       CSoar.Theme= null;
       CSoar.text= "1";
      }
      else {
       pos= IncYSoar(pos, start);
      }
     }
    }
    else {
     // Leaving phase 0 destroys the fire image created there and empties the child list, so the
     // next phase 0 creates a fresh one.
     if (CSoar.LstC.Count > 0 && CSoar.LstC[0].Link != null) {
      // удаляем огонь
      UnityEngine.Object.Destroy((GameObject) CSoar.LstC[0].Link);
      CSoar.LstC[0].Link= null;
      CSoar.LstC.Clear();
     }

     if (CSoar.text == "1") {
      pos= DecXSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "2";
       }
      }
     }
     else if (CSoar.text == "2") {
      pos= DecYSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "3";
       }
      }
     }
     else if (CSoar.text == "3") {
      pos= DecYSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "4";
       }
      }
     }
     else if (CSoar.text == "4") {
      pos= IncXSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "5";
       }
      }
     }
     else if (CSoar.text == "5") {
      pos= IncXSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "6";
       }
      }
     }
     else if (CSoar.text == "6") {
      pos= IncYSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "7";
       }
      }
     }
     else if (CSoar.text == "7") {
      pos= IncYSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "8";
       }
      }
     }
     else if (CSoar.text == "8") {
      pos= DecXSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "9";
       }
      }
     }
     else if (CSoar.text == "9") {
      pos= DecYSoar(pos, start);
      if (CSoar.Theme == null) {
       CSoar.Theme= delta;
      }
      else {
       CSoar.Theme= n= (Convert.ToInt32(CSoar.Theme) - 1).ToString();
       if (n == "0") {
        CSoar.Theme= null;
        CSoar.text= "0";
       }
      }
     }
    }

    // The position is written back once after the phase step, including the halfway pull made when
    // phase 0 starts.
    goSoar.transform.position= pos;
   }
  }
 }

 static Vector3 IncXSoar(Vector3 position, Vector3 startPosition) {
  // Each helper moves by DeltaSoar only if the result stays strictly within 0.5 of the start;
  // otherwise it leaves the position unchanged for this frame.
  if (position.x + DeltaSoar() < startPosition.x + 0.5f) {
   position.x+= DeltaSoar();
  }
  return position;
 }

 static Vector3 IncYSoar(Vector3 position, Vector3 startPosition) {
  if (position.y + DeltaSoar() < startPosition.y + 0.5f) {
   position.y+= DeltaSoar();
  }
  return position;
 }

 static Vector3 DecXSoar(Vector3 position, Vector3 startPosition) {
  if (position.x - DeltaSoar() > startPosition.x - 0.5f) {
   position.x-= DeltaSoar();
  }
  return position;
 }

 static Vector3 DecYSoar(Vector3 position, Vector3 startPosition) {
  if (position.y - DeltaSoar() > startPosition.y - 0.5f) {
   position.y-= DeltaSoar();
  }
  return position;
 }

 // Коррекция положения объектов в сцене
 static void Move () {
  // Turns the held direction flags into a movement vector, limits it by the camera bounds, and
  // then either moves the free camera or moves Nis through the maze.
  float delta= DeltaMove();
  Vector3 deltaXYZ= new Vector3(0, 0, 0);
  // If both flags on an axis are set, the later check wins (Down over Up, Left over Right). OnDown
  // clears the other directions, so normally only one flag is set.
  if (fClickUp) {
   deltaXYZ.y= delta;
  }
  if (fClickDown) {
   deltaXYZ.y= -delta;
  }
  if (fClickRight) {
   deltaXYZ.x= delta;
  }
  if (fClickLeft) {
   deltaXYZ.x= -delta;
  }
  // Depth movement is allowed only with no Nis present, that is, while looking around the title or
  // scene freely.
  if (NisGO == null) {
   if (fClickI) {
    deltaXYZ.z= delta;
   }
   if (fClickD) {
    deltaXYZ.z= -delta;
   }
  }

  // Before a step is applied, each axis is checked against the bounds. A step that would cross a
  // limit is zeroed, and a direction flag is cleared so the button colour resets.
  if (cameraGO.transform.position.x + deltaXYZ.x < minXSpace) {  // risk
   ResetRight();
   deltaXYZ.x= 0;
  }
  if (cameraGO.transform.position.x + deltaXYZ.x > maxXSpace) {
   ResetLeft();
   deltaXYZ.x= 0;
  }
  if (cameraGO.transform.position.y + deltaXYZ.y < minYSpace) {  // risk
   ResetUp();
   deltaXYZ.y= 0;
  }
  if (cameraGO.transform.position.y + deltaXYZ.y > maxYSpace) {  // risk
   ResetDown();
   deltaXYZ.y= 0;
  }
  if (cameraGO.transform.position.z + deltaXYZ.z < minZSpace) {  // risk
   ResetD();
   deltaXYZ.z= 0;
  }
  if (cameraGO.transform.position.z + deltaXYZ.z > maxZSpace) {
   ResetI();
   deltaXYZ.z= 0;
  }

  // With no Nis, the vector moves the camera, texts and buttons together, and nothing below
  // applies.
  if (NisGO == null) {
   CameraMove(deltaXYZ); return;
  }

  // Standing in an active blast on the same z layer ends the attempt via ExpireNis, and no
  // movement happens this frame.
  if (ExplodeNis()) { // если пересечение с взорванными фрагментами
   return;
  }

  string theme= currentMaze + "_ass";  // связка для уровня

  Vector3 deltaXYZMove= new Vector3(0, 0, 0);
  // Nis's screen position decides whether the camera should follow: the camera moves only when Nis
  // is near a screen edge.
  Vector3 positionNis= Camera.main.WorldToScreenPoint(NisGO.transform.position);  // position Nis по экрану

  // Controle
  string YX= ToYX(NisGO.transform.position.x, NisGO.transform.position.y);
  if (deltaXYZ.x < 0) {  // Left
   // The blocked test uses a point ahead of Nis's centre in the direction of travel, plus this
   // frame's step. Each direction uses its own offset.
   string YXLeft= ToYX(NisGO.transform.position.x - 0.25f + deltaXYZ.x, NisGO.transform.position.y);
   // Nis may leave the fire cell freely but may not enter it from another cell. If neither holds,
   // the left movement is skipped entirely.
   if (YX == yxFire || YXLeft != yxFire) {
    if (!ContentAccess.IsAssociate(theme, YXLeft, SceneBuilder.resourceCache)) {  // Разрешено перемещение
     // Nis moves left, and the camera follows only when Nis is within 15 pixels of the left screen
     // edge.
     if (positionNis.x < 15) {
      deltaXYZMove.x= deltaXYZ.x;
     }
    }
    else {
     // When the probed cell is blocked, Nis's own x step is zeroed and the step is given to the
     // camera instead, so the view pans while Nis stays put.
     deltaXYZMove.x= deltaXYZ.x;
     deltaXYZ.x= 0;
    }
    NisGO.transform.position+= deltaXYZ;
    CameraMove(deltaXYZMove);
   }
  }
  if (deltaXYZ.x > 0) {  // Right
   string YXRight= ToYX(NisGO.transform.position.x + 0.30f + deltaXYZ.x, NisGO.transform.position.y);
   if (YX == yxFire || YXRight != yxFire) {
    if (!ContentAccess.IsAssociate(theme, YXRight, SceneBuilder.resourceCache)) {  // Разрешено перемещение
     if (positionNis.x > Screen.width - 15) {
      deltaXYZMove.x= deltaXYZ.x;
     }
    }
    else {
     deltaXYZMove.x= deltaXYZ.x;
     deltaXYZ.x= 0;
    }
    NisGO.transform.position+= deltaXYZ;
    CameraMove(deltaXYZMove);
   }
  }

  if (deltaXYZ.y < 0) {  // Down
   // The same rule as for left and right, on the y axis. The camera follows within 22 pixels of
   // the bottom edge or 20 pixels of the top edge.
   string YXDown= ToYX(NisGO.transform.position.x, NisGO.transform.position.y - 0.48f + deltaXYZ.y);
   if (YX == yxFire || YXDown != yxFire) {
    if (!ContentAccess.IsAssociate(theme, YXDown, SceneBuilder.resourceCache)) {  // Разрешено перемещение
     if (positionNis.y < 22) {
      deltaXYZMove.y= deltaXYZ.y;
     }
    }
    else {
     deltaXYZMove.y= deltaXYZ.y;
     deltaXYZ.y= 0;
    }
    NisGO.transform.position+= deltaXYZ;
    CameraMove(deltaXYZMove);
   }
  }
  if (deltaXYZ.y > 0)  {  // Up
   string YXUp= ToYX(NisGO.transform.position.x, NisGO.transform.position.y + 0.46f + deltaXYZ.y);
   if (YX == yxFire || YXUp != yxFire) {
    if (!ContentAccess.IsAssociate(theme, YXUp, SceneBuilder.resourceCache)) {  // Разрешено перемещение
     if (positionNis.y > Screen.height - 20) {
      deltaXYZMove.y= deltaXYZ.y;
     }
    }
    else {
     deltaXYZMove.y= deltaXYZ.y;
     deltaXYZ.y= 0;
    }
    NisGO.transform.position+= deltaXYZ;
    CameraMove(deltaXYZMove);
   }
  }
 }

 // если пересечение с взорванными фрагментами
 static bool ExplodeNis() {
  // Compares Nis's cell with the five blast cells, then its rounded z with the blast layer. Both
  // must match for Nis to be lost.
  if (CLstFireExYX.LstC.Count > 0) {
   string YX= ToYX(NisGO.transform.position);
   if (YX == CLstFireExYX.LstC[0].text || YX == CLstFireExYX.LstC[1].text || YX == CLstFireExYX.LstC[2].text || 
    YX == CLstFireExYX.LstC[3].text || YX == CLstFireExYX.LstC[4].text) {
    // A blast on another z layer leaves Nis alone even when the cells match.
    if (CLstFireExYX.text != null) {
     string z= CLstFireExYX.text;
     Vector3 pos= NisGO.transform.position;
     if (z == pos.z.ToString("f0")) {
      ExpireNis();
      return true;
     }
    }
   }
  }
  return false;
 }

 // Проверка пересечения Nis с fragmetns по YX
 static void ExpireNis(Vector3 positionFr) {
  // Called each time a fragment moves. If the fragment's cell and rounded z equal Nis's, it plays
  // the error sound and ends the attempt.
  if (NisGO != null) {
   string YXFr= ToYX(positionFr);
   string YXNis= ToYX(NisGO.transform.position);
   if (YXFr == YXNis) {
    string zFr= positionFr.z.ToString("f0");
    Vector3 pos= NisGO.transform.position;
    if (zFr == pos.z.ToString("f0")) {
     // sound
     SceneBuilder.PlayAudioClip("error.wav", positionFr);

     ExpireNis();
    }
   }
  }
 }

 // Nis столкнулся с fragmetns - заставка из-за пересечения выражается с вращением по Y
 static void ExpireNis() {
  // удаляем одну заставку Title (LstCgoFire хранится для титульной страницы и удаляется оттуда)
  foreach (TreeNode CFire in CLstFireTitle.LstC) {
   // Removes only the first title entry; the break avoids continuing the foreach after Remove.
   SceneBuilder.DestroyGO(CFire.text);
   CFire.Link= null;
   CLstFireTitle.LstC.Remove(CFire);
   break;  // выход из цикла foreach
  }

  // Nis is removed and the camera is sent back to the title start. The arrival sound is chosen
  // below and played by GoToMaze on arrival.
  currentMaze= "Title"; // текущий лабиринт - заставка Title
  SceneBuilder.DestroyNis();
  GoToState.text= "Title";
  GoToState.Link= beginCamera;
  // With no entries left, the title's continue image and text disappear and the arrival plays
  // "error.wav" instead of "sel.wav".
  if (CLstFireTitle.LstC.Count == 0) {  // все заставки удалены
   SceneBuilder.DestroyGO("imageTitleContinue");  // исчезает Press SELECT
   SceneBuilder.DestroyGO("imageTitleText");  // исчезает текст
   GoToState.Theme= "error.wav";
  }
  else {
   GoToState.Theme= "sel.wav";
  }
 }

 // Перемещение камеры
 static void CameraMove(Vector3 delta) {
  // The state text, the error text and the buttons move with the camera so they stay at the same
  // place on screen.
  cameraGO.transform.position+= delta;
  if (textStateGO != null) {
   textStateGO.transform.position+= delta;
  }
  if (textErrorGO != null) {
   textErrorGO.transform.position+= delta;
  }
  DeltaMovePiko(delta);
 }

 // начальное перемещение камеры в лабиринт
 static void GoToMaze() {
  // Each frame, moves the camera by at most DeltaMove per axis toward GoToState.Link, along with
  // the texts and buttons.
  float delta= DeltaMove();
  Vector3 deltaXYZ= new Vector3(0, 0, 0);
  Vector3 goTo= (Vector3) GoToState.Link;
  Vector3 start= cameraGO.transform.position;
  if (Math.Abs(start.x - goTo.x) > delta) {
   if (start.x < goTo.x) {
    deltaXYZ.x= delta;
   }
   else if (start.x > goTo.x) {
    deltaXYZ.x= -delta;
   }
  }
  if (Math.Abs(start.y - goTo.y) > delta) {
   if (start.y < goTo.y) {
    deltaXYZ.y= delta;
   }
   else if (start.y > goTo.y) {
    deltaXYZ.y= -delta;
   }
  }
  if (Math.Abs(start.z - goTo.z) > delta) {
   if (start.z < goTo.z) {
    deltaXYZ.z= delta;
   }
   else if (start.z > goTo.z) {
    deltaXYZ.z= -delta;
   }
  }
  // Arrival means every axis is within one delta of the target. That frame adds no movement, so
  // the camera can stop up to one delta short; for example, 0.03 off when delta is 0.05.
  if (Math.Abs(start.x - goTo.x) <= delta && Math.Abs(start.y - goTo.y) <= delta && Math.Abs(start.z - goTo.z) <= delta) {
   GoToState.text= null;
   GoToState.Link= null;
   if (GoToState.Theme != null) {
    // sound
    SceneBuilder.PlayAudioClip(GoToState.Theme, goTo);
    GoToState.Theme= null;
   }
  }

  // Texts and buttons receive the same vector as the camera so the screen layout stays fixed.
  cameraGO.transform.position+= deltaXYZ;

  if (textStateGO != null) {
   textStateGO.transform.position+= deltaXYZ;
  }
  if (textErrorGO != null) {
   textErrorGO.transform.position+= deltaXYZ;
  }

  DeltaMovePiko(deltaXYZ);
 }

 // перемещение панели Пико вместе, а так как родительская панель неудобна, то придется
 static void DeltaMovePiko(Vector3 delta) {
  // Each of the ten button objects is shifted separately by the same vector.
  SceneBuilder.goUp1.transform.position+= delta;
  SceneBuilder.goUp2.transform.position+= delta;
  SceneBuilder.goDown1.transform.position+= delta;
  SceneBuilder.goDown2.transform.position+= delta;
  SceneBuilder.goLeft1.transform.position+= delta;
  SceneBuilder.goLeft2.transform.position+= delta;
  SceneBuilder.goRight1.transform.position+= delta;
  SceneBuilder.goRight2.transform.position+= delta;
  SceneBuilder.goPikoI.transform.position+= delta;
  SceneBuilder.goPikoD.transform.position+= delta;
 }

 // при нажатии
 static void OnDown(string nameGO) {
  // Each direction press sets its own flag and clears the other three, so at most one direction is
  // held at a time.
  if (nameGO == "pikoUp") {
   SetUp(); ResetDown(); ResetLeft(); ResetRight(); return;
  }
  else if (nameGO == "pikoDown") {
   SetDown(); ResetUp(); ResetLeft(); ResetRight(); return;
  }
  else if (nameGO == "pikoLeft") {
   SetLeft(); ResetRight(); ResetDown(); ResetUp(); return;
  }
  else if (nameGO == "pikoRight") {
   SetRight(); ResetLeft(); ResetUp(); ResetDown(); return;
  }
  else if (nameGO == "pikoI") {
   SetI(); ResetD();
   if (NisGO != null && FireGO == null) {  // Создаем огонь
    SceneBuilder.AddFire(new Vector3(NisGO.transform.position.x, NisGO.transform.position.y, NisGO.transform.position.z + 0.001f));
   } 
   return;
  }
  else if (nameGO == "pikoD") {
   SetD(); ResetI();
   // D detonates an existing fire at once, unless it is already exploding.
   if (FireGO != null && stageFire == null) {
    stageFire= "0"; // Начинаем взрывать огонь
   }
   return;
  }
  else if (nameGO != null) {  // Click для Title или Фрагментов из-за мигания FireGOEx1 и FireGOEx2
   // Any other hit is looked up in SceneBuilder. A found object is highlighted and its action
   // stored, while an unknown name or a miss (null) clears any pending click.
   TreeNode CGO= SceneBuilder.FindGO(nameGO);
   if (CGO != null) {
    // SetClick calls ResetClick, which clears Cclick.text, so the action name must be set after
    // SetClick, not before.
    SetClick((GameObject) CGO.Link);  // Click
    if (nameGO.Contains("Title.Exit")) {
     Cclick.text= "Title.Exit";
    }
    else  {
     Cclick.text= CGO.Label2;
     Cclick.Theme= CGO.Theme;
     Cclick.LstR= CGO.LstR;
    }
    return;
   }
   else { // из-за мигания FireGOEx1 и FireGOEx2
    ResetClick(); return;
   }
  }
  ResetClick();
 }

 // при отпускании
 static void OnEnded(string nameGO) {
  // Releasing a direction button clears all four directions only if that direction was the one
  // held. Releasing anything else, or nothing, clears all six flags.
  if (nameGO == "pikoUp") {
   if (fClickUp) {
    ResetUp(); ResetDown(); ResetLeft(); ResetRight();
   }
  }
  else if (nameGO == "pikoDown") {
   if (fClickDown) {
    ResetUp(); ResetDown(); ResetLeft(); ResetRight();
   }
  }
  else if (nameGO == "pikoLeft") {
   // Left is always cleared on release. The others are cleared only if Left was the one held.
   bool fClick= fClickLeft;  // Потерю Piko Right, которая записывается при нажатии Piko Left
   ResetLeft();
   if (fClick) {  //fClickLeft
    ResetRight(); ResetUp(); ResetDown();
   }
  }
  else if (nameGO == "pikoRight") {
   if (fClickRight) {
    ResetLeft(); ResetRight(); ResetUp(); ResetDown();
   }
  }
  else if (nameGO == "pikoI") {
   ResetI(); ResetD();
  }
  else if (nameGO == "pikoD") {
   ResetI(); ResetD();
  }
  else {
   ResetUp(); ResetDown(); ResetLeft(); ResetRight(); ResetI(); ResetD();
  }
 }

 // Подсвечивание и сброс цвета для Piko

 // вверх
 static void SetUp() {
  // Each Set/Reset pair changes its flag and recolours the matching button objects, so the button
  // colour always shows the flag.
  fClickUp= true;
  SceneBuilder.goUp1.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
  SceneBuilder.goUp2.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
 }
 static void ResetUp() {
  fClickUp= false;
  SceneBuilder.goUp1.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;
  SceneBuilder.goUp2.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;
 }

 // вниз
 static void SetDown() {
  fClickDown= true;
  SceneBuilder.goDown1.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
  SceneBuilder.goDown2.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;  
 }
 static void ResetDown() {
  fClickDown= false;
  SceneBuilder.goDown1.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;  
  SceneBuilder.goDown2.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;  
 }

 // влево
 static void SetLeft() {
  fClickLeft= true;
  SceneBuilder.goLeft1.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
  SceneBuilder.goLeft2.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
 }
 static void ResetLeft() {
  fClickLeft= false;
  SceneBuilder.goLeft1.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;
  SceneBuilder.goLeft2.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;
 }

 // вправо
 static void SetRight() {
  fClickRight= true;
  SceneBuilder.goRight1.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
  SceneBuilder.goRight2.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
 }
 static void ResetRight() {
  fClickRight= false;
  SceneBuilder.goRight1.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;
  SceneBuilder.goRight2.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;
 }

 // вперед и назад
 static void SetI() {
  fClickI= true;
  SceneBuilder.goPikoI.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
 }
 static void ResetI() {
  fClickI= false;
  SceneBuilder.goPikoI.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;
 }
 static void SetD() {
  fClickD= true;
  SceneBuilder.goPikoD.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorClick;
 }
 static void ResetD() {
  fClickD= false;
  SceneBuilder.goPikoD.GetComponent<MeshRenderer>().material.color= SceneBuilder.ColorDarkCyan;
 }

 // вывод состояния
 public static void State(string state) {
  // Requires Start to have created textStateGO.
  textStateGO.GetComponent<TextMesh>().text= state;
 }

 // вывод ошибки
 public static void Error(string error) {
  // Passing null clears the message, as Update does before starting from the title.
  textErrorGO.GetComponent<TextMesh>().text= error;
 }

 // сброс
 public static void ClearError() { 
  textErrorGO.GetComponent<TextMesh>().text= null;
 }

 // InitRCC
 public static void InitRCC() {
  // The resource file lives in the persistent data folder on Android and in the data folder
  // elsewhere. It is written from the embedded bytes the first time it is missing.
  string path= null;
  if (fAndroid) {
   path= Application.persistentDataPath + @"\" + "res.rcc";
  }
  else {
   path= Application.dataPath + @"\" + "res.rcc";
  }
  if (!File.Exists(path)) {
   File.WriteAllBytes(path, Res.CompiledResources);  // создаем файл
  }
  SceneBuilder.resourceCache= ContentAccess.CreateRCC(File.ReadAllBytes(path));  // инициализируем rcc

  // проверяем контрольную строку
  byte[] content= null;
  // Any exception while reading the check entry is swallowed, leaving content null so the file is
  // rewritten below.
  try {
   content = ContentAccess.SearchContent("Ver", "Ver", SceneBuilder.resourceCache);
  }
  catch {
  }

  // A missing or different check value makes the embedded bytes overwrite the file and the cache
  // reload from it.
  if (content == null || TreeNode.ToStr(content) != "1.1") {  // создаем файл если не совпадает
   File.WriteAllBytes(path, Res.CompiledResources);  // создаем файл
   SceneBuilder.resourceCache= ContentAccess.CreateRCC(File.ReadAllBytes(path));
  }
 }

 // InitCamera 
 public static void InitCamera() {
  // Throws if the scene has no object named "Main Camera". Start then shows the message and skips
  // the rest of its setup.
  cameraGO= GameObject.Find("Main Camera");
  if (cameraGO == null) {
   throw new Exception("Camera is absent");
  }
  cameraGO.isStatic= true;
  cameraGO.transform.position= beginCamera;
  Camera camera= cameraGO.GetComponent<Camera>();
  camera.orthographic= false;  // перспектива
  camera.clearFlags= CameraClearFlags.SolidColor;  // цвет фона
  camera.backgroundColor= SceneBuilder.ColorClick;  // цвет фона
 }

 // InitShader
 public static void InitShader () {
  // The two shaders are taken from the materials of scene objects "Quad" and "Quad1". Either
  // missing object stops Start with an exception.
  GameObject quadGO = GameObject.Find("Quad");
  if (quadGO == null) {
   throw new Exception("Error QuadGO");
  }
  SceneBuilder.shaderSelfIllumin_Diffuse = quadGO.GetComponent<MeshRenderer>().material.shader;

  GameObject quad1GO = GameObject.Find("Quad1");
  if (quad1GO == null) {
   throw new Exception("Error Quad1GO");
  }
  SceneBuilder.shaderSelfIllumin_VertexLit = quad1GO.GetComponent<MeshRenderer>().material.shader;
 }

 // курсор
 static void SetCursor()  {
  // The cursor image comes from the resource cache, so InitRCC must already have run. The hotspot
  // is 4 pixels in from the image's top-left corner.
  if (!fAndroid) {
   Texture2D texture= new Texture2D(0, 0);
   texture.LoadImage(TORRORIO.GetImageRCC("cursor2.png", SceneBuilder.resourceCache));
   Cursor.SetCursor(texture, new Vector2(4, 4), CursorMode.ForceSoftware);  // обратите внимание, узор находится в левом верхнем углу
  }
 }

 // Click для Title или Фрагментов из-за мигания FireGOEx1 и FireGOEx2
 static void SetClick(GameObject go) {
  // The current colour is saved as an "r,g,b,a" string and replaced by the click colour. "image"
  // objects tint their MeshRenderer material; other objects tint their TextMesh.
  if (go != null && go.name != null) {
   ResetClick();  // сброс если были параметры
   if (go.name.Contains("image")) {  // если есть TextMesh в дочернем элементе с изображением имя должно начинаться на "image"
    MeshRenderer mr= go.GetComponent<MeshRenderer>();
    if (mr != null) {
     Cclick.Child= new TreeNode() { Kind = "MeshRenderer", Link = mr, text = Color32ToString(mr.material.color) };
     mr.material.color= SceneBuilder.ColorClick;
     // The deadline is set only when a component was found. Otherwise Link stays null, and
     // Update's timed branch never runs the action.
     Cclick.Link= DateTime.Now.AddMilliseconds(deltaClick);
    }
   }
   else {
    TextMesh tm= go.GetComponent<TextMesh>();
    if (tm != null) {
     Cclick.Child= new TreeNode() { Kind = "TextMesh", Link = tm, text = Color32ToString(tm.color) };
     tm.color= SceneBuilder.ColorClick;
     Cclick.Link= DateTime.Now.AddMilliseconds(deltaClick);
    }
   }
  }
 }

 // Сброс Click для Title или Фрагментов из-за мигания FireGOEx1 и FireGOEx2
 static void ResetClick() {
  // Restores the colour saved in LstC[0] to the component it came from, then drops the reference,
  // so a click highlight never stays on screen.
  Cclick.text = null;
  Cclick.Link= null;
  if (Cclick.LstC.Count > 0) {
   if (Cclick.LstC[0].Kind == "TextMesh") {
    ((TextMesh) Cclick.LstC[0].Link).color= StringToColor32(Cclick.LstC[0].text);
   }
   else if (Cclick.LstC[0].Kind == "MeshRenderer") {
    ((MeshRenderer) Cclick.LstC[0].Link).material.color= StringToColor32(Cclick.LstC[0].text);
   } 
   Cclick.LstC[0].Link= null;
   Cclick.LstC.Clear();
  }
 }

 // Color32 to string
 public static string Color32ToString (Color32 color) {
  // Example: red with full alpha becomes "255,0,0,255". Colour values are quantised to bytes when
  // passed as Color32.
  return color.r.ToString() + "," + color.g.ToString() + "," + color.b.ToString() + "," + color.a.ToString();
 }

 // string to Color32 
 public static Color32 StringToColor32(string color) {
  // Expects exactly the format above. Fewer than four parts throws IndexOutOfRangeException, and a
  // part outside 0 to 255 throws OverflowException.
  string[] LstStr = color.Split(new char[] { ',' });
  return new Color32(Convert.ToByte(LstStr[0]), Convert.ToByte(LstStr[1]), Convert.ToByte(LstStr[2]), Convert.ToByte(LstStr[3]));
 }

 // перевод в YX
 public static string ToYX(float x, float y) {
  // Each axis is offset from the maze origin, rounded with Math.Round's default to-even rule, and
  // padded to two digits, y first. For example, (x -3.4, y 2.6) gives y 13.6→14 and x 4.6→5, so
  // the key is "1405".
  return Math.Round(y - yMaze, 0).ToString().PadLeft(2, '0') + Math.Round(x - xMaze, 0).ToString().PadLeft(2, '0');  
 }

 // перевод в YX
 public static string ToYX(Vector3 position) {
  // Same key as the two-float overload, taking x and y from a position and ignoring z.
  return Math.Round(position.y - yMaze, 0).ToString().PadLeft(2, '0') + Math.Round(position.x - xMaze, 0).ToString().PadLeft(2, '0');  
 }
}
