/*
 * Runs one round of a game played on a ring of evenly spaced slots. The level's shapes are placed
 * at random slots and shown during a countdown, then hidden, and the player fires each shape back
 * into its slot from a turning bomb at the centre. StartGame builds the round and starts the
 * countdown. Update drives the countdown, the bomb's spin, each fired shape's flight, the hit
 * checks and the win check. MouseDown either changes the selected shape or fires it. Round state
 * sits in shared fields; StopGame destroys the spawned objects, and StartGame does not do this
 * itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// World positions here treat the origin as the ring's centre: the distance checks in Update and
/// MouseDown measure from (0,0), not from this object's position.
/// </summary>
public class PlayCode : MonoBehaviour
{
  [SerializeField]
  public BombCode bombCode = null;
  [SerializeField]
  public GameObject backgound = null;
  [SerializeField]
  public GameObject lblGameTimer = null;
  [SerializeField]
  public CanvasUICode canvasUICode = null;
  [SerializeField]
  public GameObject gameEllipse = null;
  [SerializeField]
  public GameObject gameTriangle = null;
  [SerializeField]
  public GameObject gameSquare = null;
  [SerializeField]
  public GameObject gamePolygon = null;
  [SerializeField]
  public GameObject ellipse60 = null;
  [SerializeField]
  public GameObject ellipse45 = null;
  [SerializeField]
  public GameObject ellipse36 = null;

  /// <summary>
  /// Countdown clock. Update moves the countdown on by one step each time a full second has passed
  /// since this value, and it is null once play begins.
  /// </summary>
  DateTime? dtTimer = null;
  /// <summary>
  /// Time of the last bomb rotation step. It is null during the countdown and after StopGame, which
  /// also stops the spin and blocks OnClickClueGame.
  /// </summary>
  DateTime? dtGameTimer = null;
  /// <summary>
  /// Set once when play begins and never advanced, so the win time counts only the playing phase,
  /// without the countdown.
  /// </summary>
  DateTime? dtGameTimerForSeconds = null;
  TextMesh textMesh = null;
  /// <summary>
  /// The countdown number now on screen. It starts at 1 and ends play-phase setup when it passes
  /// currentLevel.waitSecond.
  /// </summary>
  int timerCount = 1;

  /// <summary>
  /// Angle of the slot the bomb currently points at, as a multiple of levelAngle counted the same
  /// way as the bomb's rotation. Fired shapes store (360 - bombAngle) % 360 to match SetLocation's
  /// clockwise-from-up angle.
  /// </summary>
  float bombAngle = 0;
  /// <summary>
  /// Continuous bomb rotation in degrees. It starts at -levelAngle/2 and goes up by 2 per step, so
  /// it stays equal to the bomb transform's z-rotation.
  /// </summary>
  float currentAngle = 0;
  /// <summary>
  /// Radius of the slot ring in world units. It is the distance at which a fired shape stops and is
  /// judged, and it sets where SetLocation places shapes.
  /// </summary>
  float R = 5.75f;

  /// <summary>
  /// Index into currentLevel.listSelectGameObject of the shape type that the next shot uses.
  /// </summary>
  int selectedIndex = 0;
  [SerializeField]
  public GameObject rectSelect = null;
  [SerializeField]
  public GameObject rect2 = null;
  [SerializeField]
  public GameObject rect3 = null;
  [SerializeField]
  public GameObject rect4 = null;
  [SerializeField]
  public GameObject ellipseSelect = null;
  [SerializeField]
  public GameObject triangleSelect = null;
  [SerializeField]
  public GameObject squareSelect = null;
  [SerializeField]
  public GameObject polygonSelect = null;
  [SerializeField]
  public Sprite spriteLike = null;
  [SerializeField]
  public Sprite spriteLikeNo = null;

  /// <summary>
  /// Unit Angle
  /// 0 - 360 
  /// </summary>
  public class GameUnit
  {
    /// <summary>
    /// Which shape occupies the slot. A fired shape must match both this and the angle to count as
    /// a hit.
    /// </summary>
    public EUnitType unitType;

    /// <summary>
    /// 0 - 360
    /// </summary>
    public float? angle;
  }

  /// <summary>
  /// Pairs a shape in flight with the slot data it is checked against when it reaches radius R.
  /// </summary>
  public class FiredGameUnit
  {
    public GameUnit gameUnit;

    public GameObject gameObject;
  }

  /// <summary>
  /// A hint shape shown at the real slot of a level unit. Its dateTime marks the last fade step,
  /// which Update repeats once per second.
  /// </summary>
  public class ClueObject
  {
    public GameUnit gameUnit;

    public GameObject gameObject;

    public DateTime dateTime;
  }

  /// <summary>
  /// Target Angle 
  /// 60,45,36
  /// </summary>
  public class Level
  {
    /// <summary>
    /// Slot spacing in degrees. It must be positive, or the slot loop in CreateRandomUnit never
    /// ends; 60, 45 and 36 give 6, 8 and 10 slots.
    /// </summary>
    public float levelAngle;
    int selectCount = 0;
    /// <summary>
    /// The number of shape types this level uses, counted as the count setters below receive
    /// positive values. Each setter should be set at most once, or a type is counted twice.
    /// </summary>
    public int SelectCount
    {
      get
      {
        return selectCount;
      }
    }

    public int EllipseCount
    {
      set
      {
        if (value > 0)
          selectCount++;

        ellipseCount = value;
      }
    }
    public int TriangleCount
    {
      set
      {
        if (value > 0)
          selectCount++;
        triangleCount = value;
      }
    }
    public int SquareCount
    {
      set
      {
        if (value > 0)
          selectCount++;
        squareCount = value;
      }
    }

    public int PolygonCount
    {
      set
      {
        if (value > 0)
          selectCount++;
        polygonCount = value;
      }
    }

    /// <summary>
    /// Number of countdown steps. The last one shows "GO!", so the layout stays visible for about
    /// this many seconds.
    /// </summary>
    public int waitSecond = 5;

    int ellipseCount = 0, triangleCount = 0, squareCount = 0, polygonCount = 0;
    /// <summary>
    /// Filled by CreateRandomUnit. Angles in it are distinct slots, so the hit checks and clue
    /// checks can identify a unit by its angle.
    /// </summary>
    public List<GameUnit> listGameUnit = new List<GameUnit>();
    /// <summary>
    /// Holds the select buttons for the used types, always in ellipse, triangle, square, polygon
    /// order. selectedIndex and SetRectSelectPosition rely on this order.
    /// </summary>
    public List<GameObject> listSelectGameObject = new List<GameObject>();

    /// <summary>
    /// Create Unit Object with Angle
    /// </summary>
    public void CreateRandomUnit(PlayCode playCode)
    {
      // Rebuilds the layout on every call, so replaying a level gives new random slots. Example:
      // levelAngle 45 gives targets 0, 45 … 315.
      listGameUnit.Clear();
      List<float> listTarget = new List<float>();
      float target = 0;
      while (target < 360)
      {
        listTarget.Add(target);
        target += levelAngle;
      }

      // Each pick removes its slot from listTarget, so no two units share a slot. The four counts
      // together must not exceed the slot count (Level 57 uses all 10 at 36°), or an index into an
      // empty list is read.
      for (int i = 0; i < ellipseCount; i++)
      {
        // The int overload of Random.Range excludes the upper bound, so the index is always within
        // listTarget.
        var randAngle = UnityEngine.Random.Range(0, listTarget.Count);
        listGameUnit.Add(new GameUnit()
        {
          angle = listTarget[randAngle],
          unitType = EUnitType.Ellipse
        });

        listTarget.RemoveAt(randAngle);
      }

      for (int i = 0; i < triangleCount; i++)
      {
        var randAngle = UnityEngine.Random.Range(0, listTarget.Count);
        listGameUnit.Add(new GameUnit()
        {
          angle = listTarget[randAngle],
          unitType = EUnitType.Triangle
        });

        listTarget.RemoveAt(randAngle);
      }

      for (int i = 0; i < squareCount; i++)
      {
        var randAngle = UnityEngine.Random.Range(0, listTarget.Count);
        listGameUnit.Add(new GameUnit()
        {
          angle = listTarget[randAngle],
          unitType = EUnitType.Square
        });

        listTarget.RemoveAt(randAngle);
      }
      for (int i = 0; i < polygonCount; i++)
      {
        var randAngle = UnityEngine.Random.Range(0, listTarget.Count);
        listGameUnit.Add(new GameUnit()
        {
          angle = listTarget[randAngle],
          unitType = EUnitType.Polygon
        });

        listTarget.RemoveAt(randAngle);
      }

      // A fresh list replaces the old one, so button lists from earlier calls are not changed.
      listSelectGameObject = new List<GameObject>();
      if (ellipseCount > 0)
        listSelectGameObject.Add(playCode.ellipseSelect);
      if (triangleCount > 0)
        listSelectGameObject.Add(playCode.triangleSelect);
      if (squareCount > 0)
        listSelectGameObject.Add(playCode.squareSelect);
      if (polygonCount > 0)
        listSelectGameObject.Add(playCode.polygonSelect);
    }
  }

  /// <summary>
  /// Levels are stored in order. StartGame reads entry activeLevel - 1, so gameData.activeLevel is
  /// 1-based.
  /// </summary>
  List<Level> listLevel = new List<Level>() {
      //Level 1
      new Level() {
      levelAngle = 60,
      EllipseCount = 1,
      SquareCount=1,
      waitSecond=4},

      //Level 2
      new Level() {
      levelAngle = 60,
      EllipseCount = 1,
      TriangleCount=1,
      waitSecond=4},

      //Level 3
      new Level() {
      levelAngle = 60,
      EllipseCount = 1,
      TriangleCount=1,
      SquareCount=1,
      waitSecond=3},

      //Level 4
      new Level() {
      levelAngle = 60,
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=1,
      waitSecond=5},
    
      //Level 5
      new Level() {
      levelAngle = 60,
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=2,
      waitSecond=4},

      //Level 6
      new Level() {
      levelAngle = 60,
      EllipseCount = 2,
      TriangleCount=2,
      SquareCount=1,
      waitSecond=3},

      //Level 7
      new Level() {
      levelAngle = 60,
      EllipseCount = 3,
      TriangleCount=1,
      SquareCount=1,
      waitSecond=5},

      //Level 8
      new Level() {
      levelAngle = 60,
      EllipseCount = 1,
      TriangleCount=3,
      SquareCount=1,
      waitSecond=4},

      //Level 9
      new Level() {
      levelAngle = 60,
      EllipseCount = 2,
      TriangleCount=3,
      SquareCount=1,
      waitSecond=3},

      //Level 10
      new Level() {
      levelAngle = 60,
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=3,
      waitSecond=4},

      //Level 11
      new Level() {
      levelAngle = 45,
      EllipseCount = 2,
      TriangleCount = 1,
      waitSecond=4},

      //Level 12
      new Level() {
      levelAngle = 45,
      EllipseCount = 3,
      SquareCount = 1,
      waitSecond=3},
      

      //Level 13
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=2,
      waitSecond=4},
      

      //Level 14
      new Level() {
      levelAngle = 45,      
      TriangleCount=3,
      SquareCount=2,
      waitSecond=3},

      //Level 15
      new Level() {
      levelAngle = 45,      
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=3,
      waitSecond=2},      

      //Level 16
      new Level() {
      levelAngle = 45,
      EllipseCount = 2,
      TriangleCount = 1,
      SquareCount=2,
      waitSecond=5},

      //Level 17
      new Level() {
      levelAngle = 45,
      EllipseCount = 3,
      TriangleCount = 2,
      SquareCount=1,
      waitSecond=4},

      //Level 18
      new Level() {
      levelAngle = 45,
      EllipseCount = 2,
      TriangleCount = 2,
      SquareCount=2,
      waitSecond=3},

      //Level 19
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=3,
      SquareCount=2,
      waitSecond=4},

      //Level 20
      new Level() {
      levelAngle = 45,
      EllipseCount = 3,
      TriangleCount = 1,
      SquareCount=2,
      waitSecond=3},

      //Level 21
      new Level() {
      levelAngle = 45,
      EllipseCount = 3,
      TriangleCount = 2,
      SquareCount=2,
      waitSecond=4},

      //Level 22
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount = 4,
      SquareCount=2,
      waitSecond=3},

      //Level 23
      new Level() {
      levelAngle = 45,
      EllipseCount = 2,
      TriangleCount = 4,
      SquareCount=1,
      waitSecond=4},

      //Level 24
      new Level() {
      levelAngle = 45,
      EllipseCount = 3,
      TriangleCount = 1,
      SquareCount=3,
      waitSecond=3},

      //Level 25
      new Level() {
      levelAngle = 45,
      EllipseCount = 4,
      TriangleCount = 2,
      SquareCount=1,
      waitSecond=5},    
      

      //Level 26
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=4,
      waitSecond=4},

      //Level 27
      new Level() {
      levelAngle = 45,
      EllipseCount = 4,
      TriangleCount = 1,
      SquareCount=3,
      waitSecond=3},

      //Level 28
      new Level() {
      levelAngle = 45,
      EllipseCount = 2,
      TriangleCount=2,
      SquareCount=2,
      waitSecond=5},

      //Level 29
      new Level() {
      levelAngle = 45,
      EllipseCount = 3,
      TriangleCount=3,
      SquareCount=2,
      waitSecond=4},
      

      //Level 30
      new Level() {
      levelAngle = 45,
      EllipseCount = 2,
      TriangleCount = 3,
      SquareCount=3,
      waitSecond=3},

      //Level 31
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=1,
      SquareCount=1,
      PolygonCount=1,
      waitSecond=4},

      //Level 32
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=1,
      SquareCount=2,
      PolygonCount=1,
      waitSecond=5},

      //Level 33
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=2,
      PolygonCount=1,
      waitSecond=6},

      //Level 34
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=1,
      SquareCount=2,
      PolygonCount=2,
      waitSecond=5},

      //Level 35
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=2,
      PolygonCount=1,
      waitSecond=4},

      //Level 36
      new Level() {
      levelAngle = 45,
      EllipseCount = 2,
      TriangleCount=1,
      SquareCount=2,
      PolygonCount=2,
      waitSecond=6},

      //Level 37
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=2,
      SquareCount=2,
      PolygonCount=2,
      waitSecond=5},

      //Level 38
      new Level() {
      levelAngle = 45,
      TriangleCount=2,
      SquareCount=3,
      PolygonCount=3,
      waitSecond=6},

      //Level 39
      new Level() {
      levelAngle = 45,
      EllipseCount = 1,
      TriangleCount=3,
      SquareCount=1,
      PolygonCount=3,
      waitSecond=5},

      //Level 40
      new Level() {
      levelAngle = 45,
      EllipseCount = 2,
      TriangleCount=2,
      SquareCount=2,
      PolygonCount=2,
      waitSecond=4},

      //Level 41
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount = 1,
      SquareCount=2,
      waitSecond=7},

      //Level 42
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=3,
      SquareCount=1,
      waitSecond=6},

      //Level 43
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=4,
      SquareCount=1,
      waitSecond=5},

      //Level 44
      new Level() {
      levelAngle = 36,
      EllipseCount = 4,
      TriangleCount=1,
      SquareCount=4,
      waitSecond=6},

      //Level 45
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=3,
      SquareCount=3,
      waitSecond=5},

      //Level 46
      new Level() {
      levelAngle = 36,
      EllipseCount = 5,
      TriangleCount=2,
      SquareCount=1,
      waitSecond=4},

      //Level 47
      new Level() {
      levelAngle = 36,
      EllipseCount = 5,
      TriangleCount=3,
      SquareCount=1,
      waitSecond=6},

      //Level 48
      new Level() {
      levelAngle = 36,
      EllipseCount = 1,
      TriangleCount=4,
      SquareCount=4,
      waitSecond=5},

      //Level 49
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount = 4,
      SquareCount=2,
      waitSecond=4},

      //Level 50
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=3,
      SquareCount=4,
      waitSecond=7},
      
      //Level 51
      new Level() {
      levelAngle = 36,
      EllipseCount = 2,
      TriangleCount=3,
      SquareCount=1,
      PolygonCount=3,
      waitSecond=8},

      //Level 52
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=1,
      SquareCount=1,
      PolygonCount=4,
      waitSecond=8},

      //Level 53
      new Level() {
      levelAngle = 36,
      EllipseCount = 4,
      TriangleCount=1,
      SquareCount=1,
      PolygonCount=2,
      waitSecond=7},

      //Level 54
      new Level() {
      levelAngle = 36,
      EllipseCount = 1,
      TriangleCount=3,
      SquareCount=2,
      PolygonCount=3,
      waitSecond=6},

      //Level 55
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=3,
      SquareCount=2,
      PolygonCount=1,
      waitSecond=5},

      //Level 56
      new Level() {
      levelAngle = 36,
      EllipseCount = 2,
      TriangleCount=4,
      SquareCount=1,
      PolygonCount=2,
      waitSecond=4},

      //Level 57
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=3,
      SquareCount=2,
      PolygonCount=2,
      waitSecond=8},

      //Level 58
      new Level() {
      levelAngle = 36,
      EllipseCount = 4,
      TriangleCount=2,
      SquareCount=1,
      PolygonCount=3,
      waitSecond=7},

      //Level 59
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=1,
      SquareCount=4,
      PolygonCount=2,
      waitSecond=6},

      //Level 60
      new Level() {
      levelAngle = 36,
      EllipseCount = 2,
      TriangleCount=4,
      SquareCount=1,
      PolygonCount=3,
      waitSecond=6},

      //Level 61
      new Level() {
      levelAngle = 36,
      EllipseCount = 3,
      TriangleCount=1,
      SquareCount=4,
      PolygonCount=2,
      waitSecond=5},

      //Level 62
      new Level() {
      levelAngle = 36,
      EllipseCount = 2,
      TriangleCount=3,
      SquareCount=1,
      PolygonCount=4,
      waitSecond=4},

  };


  /// <summary>
  /// Shapes shown at their true slots during the countdown. They are destroyed when play begins.
  /// </summary>
  List<GameObject> listFirstUnit = new List<GameObject>();
  /// <summary>
  /// Shapes still flying outward from the centre. Each one leaves this list on the frame it reaches
  /// radius R.
  /// </summary>
  List<FiredGameUnit> listFiredGameUnit = new List<FiredGameUnit>();
  Level currentLevel = null;
  /// <summary>
  /// Slot angles already filled correctly. The round is won when its count equals the level's unit
  /// count.
  /// </summary>
  List<float> listTrueAngle = new List<float>();
  /// <summary>
  /// Correctly placed shapes. They are kept, and left visible, until DestroyAllObject, and
  /// OnClickClueGame uses them to skip solved slots.
  /// </summary>
  List<FiredGameUnit> removeFiredGameUnitForOk = new List<FiredGameUnit>();

  public int LevelCount => listLevel.Count;

  EGameMode gameMode = EGameMode.Default;

  public enum EGameLocMode
  {
    Default,
    RealLoc
  }
  /// <summary>
  /// In RealLoc mode a hit shape is moved onto the exact slot position. Otherwise it stays where
  /// its flight ended.
  /// </summary>
  EGameLocMode gameLocMode = EGameLocMode.RealLoc;
  // Start is called before the first frame update
  void Start()
  {
    // Caches the timer's TextMesh. StartGame repeats this, so it works even if called before Start
    // runs.
    FindTextMesh();
  }

  bool isStart;

  // Update is called once per frame
  void Update()
  {
    // Nothing runs until StartGame or SetIsStart turns the round on.
    if (!isStart)
      return;

    if (dtTimer != null)
    {
      if ((DateTime.Now - dtTimer.Value).TotalSeconds >= 1)
      {
        timerCount++;
        // With waitSecond 4 the label shows 1, 2, 3 and then "GO!". The next second, with
        // timerCount at 5, takes the else branch.
        if (timerCount < currentLevel.waitSecond + 1)
        {
          textMesh.text = timerCount == currentLevel.waitSecond ? "GO!" : timerCount + string.Empty;
          dtTimer = DateTime.Now;
        }
        else
        {
          textMesh.text = string.Empty;

          // Play begins here: select buttons appear, the bomb becomes active and the preview
          // shapes are removed.
          SetSelectableObjects();

          bombCode.gameObject.SetActive(true);

          foreach (var gObject in listFirstUnit)
            Destroy(gObject);

          listFirstUnit.Clear();

          dtTimer = null;

          dtGameTimer = DateTime.Now;
          dtGameTimerForSeconds = DateTime.Now;
        }
      }
    }

    // Only Default mode spins the bomb automatically. In DirectFire mode MouseDown aims it on each
    // click.
    if (bombCode.gameObject.activeSelf && gameMode == EGameMode.Default)
    {
      if (dtGameTimer != null)
      {
        // Any frame at least 3 ms after the last step advances the bomb by 2 degrees, so below
        // about 333 frames per second it steps once per frame.
        if ((DateTime.Now - dtGameTimer.Value).TotalSeconds >= 0.003)
        {
          currentAngle += 2;
          // C#'s % keeps the sign, so the negative start values such as -28 stay negative until
          // the angle passes 0. The nearest-slot search below still maps them to slot 0.
          currentAngle %= 360;
          bombCode.transform.Rotate(Vector3.forward, 2);

          //Bomb Angle Setting
          var minAngle = float.MaxValue;
          float realAngle = 0;
          // The slot loop only reaches 360 - levelAngle, so angles closer to 360 than half a slot
          // wrap to slot 0 here. Example: with 60°, 335 gives 0.
          if (currentAngle > 360 - (currentLevel.levelAngle / 2))
          {
            bombAngle = 0;
          }
          else
          {
            // Nearest-slot search. Example with 60°: currentAngle 100 gives deltas 100, 40 and 20,
            // so the result is 120. On an exact tie such as 90, strict < keeps the lower slot, 60.
            for (float i = 0; i < 360; i += currentLevel.levelAngle)
            {
              var delta = Mathf.Abs(i - currentAngle);
              if (delta < minAngle)
              {
                minAngle = delta;
                realAngle = i;
              }
            }

            bombAngle = realAngle;
          }
          dtGameTimer = DateTime.Now;
        }
      }
    }

    // Misses are collected and removed after the loop, because removing from listFiredGameUnit
    // while iterating over it would throw.
    var removeFiredGameUnitForFalse = new List<FiredGameUnit>();
    foreach (var firedUnit in listFiredGameUnit)
    {
      //Set Fired GameUnit Angle
      if (firedUnit.gameUnit.angle == null)
      {
        firedUnit.gameUnit.angle = (360 - bombAngle) % 360;
      }

      float xDelta = Mathf.Pow(firedUnit.gameObject.transform.position.x, 2);
      float yDelta = Mathf.Pow(firedUnit.gameObject.transform.position.y, 2);
      var dTrue = Mathf.Sqrt(xDelta + yDelta);

      // Still inside the ring: the shape keeps flying and grows from nothing to full size. Scale
      // and alpha both equal distance / R, so at 2.875 it is half size and half transparent.
      if (dTrue < R)
      {
        // The shape was turned 180° past the bomb, so -up points along the bomb's own up
        // direction, outward. At 32 units per second it reaches R = 5.75 in about 0.18 s.
        firedUnit.gameObject.transform.Translate(
          -firedUnit.gameObject.transform.up * 32 * Time.deltaTime, Space.World);

        firedUnit.gameObject.transform.localScale = new Vector3(dTrue / R, dTrue / R, dTrue / R);
        SpriteRenderer renderer = firedUnit.gameObject.GetComponent<SpriteRenderer>();
        renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, dTrue / R);
      }
      else
      {
        // Reached the ring: it is shown at full size and opacity and judged exactly once, since it
        // leaves listFiredGameUnit this frame.
        firedUnit.gameObject.transform.localScale = new Vector3(1, 1, 1);
        SpriteRenderer renderer = firedUnit.gameObject.GetComponent<SpriteRenderer>();
        renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 1);

        // Hitting a slot that is already filled counts as a miss even when the shape type is
        // right.
        if (listTrueAngle.Contains(firedUnit.gameUnit.angle.Value))
        {
          LostControl(removeFiredGameUnitForFalse, firedUnit);
        }
        else
        {
          //Circle Pass
          FiredGameUnit orgFiredUnit = null;
          GameUnit orgUnit = null;
          // The unit must match both type and angle. Because angles are unique within a level, at
          // most one unit can match.
          foreach (var orgGameUnit in currentLevel.listGameUnit)
          {
            if (orgGameUnit.unitType == firedUnit.gameUnit.unitType &&
              orgGameUnit.angle == firedUnit.gameUnit.angle)
            {
              orgFiredUnit = firedUnit;
              orgUnit = orgGameUnit;
              break;
            }
          }

          if (orgFiredUnit != null)
          {
            // The bomb spins smoothly, so the shape may land between slots; the stored angle was
            // snapped to the slot, and RealLoc moves the shape onto it.
            if (gameLocMode == EGameLocMode.RealLoc)
            {
              SetLocation(orgFiredUnit.gameObject, orgUnit);
            }

            listTrueAngle.Add(orgFiredUnit.gameUnit.angle.Value);
            // A hit shape is dropped from the flying list but not destroyed, so it stays on the
            // ring.
            removeFiredGameUnitForOk.Add(orgFiredUnit);
          }
          else
          {
            LostControl(removeFiredGameUnitForFalse, firedUnit);
          }
        }
      }
    }

    foreach (var unitFalse in removeFiredGameUnitForFalse)
    {
      Destroy(unitFalse.gameObject);
      listFiredGameUnit.Remove(unitFalse);
    }

    foreach (var unitTrue in removeFiredGameUnitForOk)
    {
      listFiredGameUnit.Remove(unitTrue);
    }

    // Checked every frame while the round runs. The elapsed time is read before StopGame, because
    // StopGame clears dtGameTimerForSeconds.
    if (listTrueAngle.Count == currentLevel.listGameUnit.Count)
    {
      //Win
      var diff = DateTime.Now - dtGameTimerForSeconds.Value;

      StopGame();

      // The time is truncated to whole seconds.
      canvasUICode.Win((int)diff.TotalSeconds);
    }

    var removeClueObject = new List<ClueObject>();
    foreach (var clueObject in listClueObject)
    {
      // Every second a clue loses 0.1 alpha and is removed once the next value would no longer
      // exceed 0.3. Starting at 0.7, a clue lasts a few seconds.
      if ((DateTime.Now - clueObject.dateTime).TotalSeconds >= 1)
      {
        clueObject.dateTime = DateTime.Now;
        SpriteRenderer renderer = clueObject.gameObject.GetComponent<SpriteRenderer>();
        var alpha = renderer.color.a;
        alpha -= 0.1f;
        if (alpha > 0.3f)
        {
          renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, alpha);
        }
        else
        {
          removeClueObject.Add(clueObject);
        }
      }
    }

    // Removal is deferred for the same reason as with fired shapes: listClueObject cannot change
    // during its own foreach.
    foreach (var removeObject in removeClueObject)
    {
      listClueObject.Remove(removeObject);
      Destroy(removeObject.gameObject);
    }
  }

  /// <summary>
  /// Handles a miss. The fired shape is queued for destruction, one round life is taken, and the
  /// hearts are updated and the game data saved whether or not the game ends.
  /// </summary>
  private void LostControl(List<FiredGameUnit> removeFiredGameUnitForFalse, FiredGameUnit firedUnit)
  {
    liveCount--;

    // Clamped so that SetHeart's loop starts at a valid index and no negative life count is saved.
    if (liveCount < 0)
      liveCount = 0;

    removeFiredGameUnitForFalse.Add(firedUnit);

    if (liveCount <= 0)
    {
      // With no stored lives left the round is lost. Otherwise one stored life is spent to put the
      // round back at one life: with liveCount 0 and a stored count of 2, this gives 1 and 1.
      if (gameData.liveCount == 0)
      {
        Lost();
      }
      else
      {
        liveCount++;
        gameData.liveCount--;
        canvasUICode.UpdateGameDataUI();
      }
    }

    SetHeart();
    canvasUICode.Save(gameData);
  }

  private void Lost()
  {
    canvasUICode.Lost();
  }

  /// <summary>
  /// Ends the round. Clearing both timers stops the spin and clue use, and isStart false makes
  /// Update return early.
  /// </summary>
  internal void StopGame()
  {
    dtGameTimer = null;
    dtGameTimerForSeconds = null;
    isStart = false;

    DestroyAllObject();
  }

  /// <summary>
  /// Destroys every object spawned this round: preview shapes, shapes in flight, placed shapes and
  /// clues.
  /// </summary>
  private void DestroyAllObject()
  {
    //Destroy listFirstUnit
    foreach (var gameObject in listFirstUnit)
      Destroy(gameObject);

    listFirstUnit.Clear();

    //Destroy fired game object
    foreach (var firedUnit in listFiredGameUnit)
      Destroy(firedUnit.gameObject);

    listFiredGameUnit.Clear();

    //Destroy fired game object
    foreach (var firedUnit in listFiredGameUnit)
      Destroy(firedUnit.gameObject);

    listFiredGameUnit.Clear();

    //Destroy OK fired game object
    foreach (var firedUnit in removeFiredGameUnitForOk)
      Destroy(firedUnit.gameObject);

    removeFiredGameUnitForOk.Clear();

    //Destroy ClueObjects
    foreach (var clueObject in listClueObject)
      Destroy(clueObject.gameObject);

    listClueObject.Clear();
  }

  private void FindTextMesh()
  {
    if (textMesh == null)
    {
      textMesh = lblGameTimer.GetComponent<TextMesh>();
    }
  }

  internal void SetIsStart(bool isStart)
  {
    this.isStart = isStart;
  }

  /// <summary>
  /// Shared game data. LostControl changes and saves its lives, and OnClickClueGame spends its
  /// clues.
  /// </summary>
  GameData gameData = null;
  /// <summary>
  /// Lives for the current round. StartGame resets this to 5, and lives in gameData act as a
  /// reserve.
  /// </summary>
  int liveCount = 5;
  /// <summary>
  /// Sets up the level gameData.activeLevel (1-based) and starts its countdown. It does not destroy
  /// objects from an earlier round; StopGame does that.
  /// </summary>
  internal void StartGame(GameData gameData)
  {
    dtGameTimer = null;
    dtGameTimerForSeconds = null;

    this.gameData = gameData;
    liveCount = 5;
    SetHeart();

    canvasUICode.lblLevelCountDisplay.text = gameData.activeLevel + string.Empty;

    // An out-of-range level only updates the label and returns without setting isStart, so Update
    // stays idle.
    if (gameData.activeLevel > listLevel.Count)
    {
      return;
    }

    canvasUICode.lblClueGame.text = gameData.clueCount + string.Empty;
    canvasUICode.lblLiveGame.text = gameData.liveCount + string.Empty;

    ellipse36.SetActive(false);
    ellipse45.SetActive(false);
    ellipse60.SetActive(false);

    currentLevel = listLevel[gameData.activeLevel - 1];
    // Builds a new random layout before anything below reads currentLevel.listGameUnit or
    // SelectCount.
    currentLevel.CreateRandomUnit(this);

    // Only the ring image matching the slot spacing is shown, since all three were hidden above.
    if (currentLevel.levelAngle == 60)
    {
      ellipse60.SetActive(true);
    }
    else if (currentLevel.levelAngle == 45)
    {
      ellipse45.SetActive(true);
    }
    else if (currentLevel.levelAngle == 36)
    {
      ellipse36.SetActive(true);
    }

    isStart = true;
    bombAngle = 0;
    // The bomb transform is turned by the same -levelAngle/2, so currentAngle and the bomb's real
    // rotation start equal and keep stepping together.
    currentAngle = (-currentLevel.levelAngle / 2);

    bombCode.transform.rotation = new Quaternion(0, 0, 0, 0);
    bombCode.transform.Rotate(Vector3.forward, -currentLevel.levelAngle / 2);

    //Default Deactive
    bombCode.gameObject.SetActive(false);

    SetUnVisibleAllSelectableObjects();

    FindTextMesh();
    // Spawns the preview shapes for the countdown.
    SetLevel(gameData);

    listTrueAngle = new List<float>();
    removeFiredGameUnitForOk.Clear();

    selectedIndex = 0;

    timerCount = 1;
    // Starts the countdown. Update shows the following numbers as each second passes.
    dtTimer = DateTime.Now;
    textMesh.text = timerCount + string.Empty;
  }

  /// <summary>
  /// Shows the first liveCount hearts as full and the rest as empty. Example: liveCount 3 with 5
  /// hearts fills indices 0 to 2.
  /// </summary>
  private void SetHeart()
  {
    foreach (var heart in canvasUICode.listHeart)
    {
      heart.sprite = spriteLike;
    }

    for (int i = liveCount; i < canvasUICode.listHeart.Count; i++)
    {
      canvasUICode.listHeart[i].sprite = spriteLikeNo;
    }
  }

  private void SetSelectableObjects()
  {
    SetUnVisibleAllSelectableObjects();

    // rectSelect is the highlight. rect2, rect3 or rect4 is the backing for that many buttons,
    // chosen by the number of shape types.
    if (currentLevel.SelectCount == 1)
    {
      rectSelect.SetActive(true);
      SetRectSelectPosition(0);
    }
    else if (currentLevel.SelectCount == 2)
    {
      rectSelect.SetActive(true);
      rect2.SetActive(true);
      SetRectSelectPosition(0);
    }
    else if (currentLevel.SelectCount == 3)
    {
      rectSelect.SetActive(true);
      rect3.SetActive(true);
      SetRectSelectPosition(0);
    }
    else if (currentLevel.SelectCount == 4)
    {
      rectSelect.SetActive(true);
      rect4.SetActive(true);
      SetRectSelectPosition(0);
    }

    foreach (var gameObject in currentLevel.listSelectGameObject)
    {
      gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Lays the buttons out at fixed x positions for the button count and moves the highlight to
  /// selectedIndex. With 4 buttons, index 2 gives -5.2 + 2 × 3.47 = 1.74, next to the button at
  /// 1.73.
  /// </summary>
  private void SetRectSelectPosition(int selectedIndex)
  {
    if (currentLevel.SelectCount == 1)
    {
      rectSelect.transform.position = new Vector3(0, rectSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[0].transform.position = new Vector3(0, ellipseSelect.transform.position.y, 0);
    }
    else if (currentLevel.SelectCount == 2)
    {
      // With 2 buttons the highlight x is -1.9 + index × 3.8, giving -1.9 or 1.9, beside the
      // buttons at -2 and 2.
      rectSelect.transform.position = new Vector3(-1.9f + (selectedIndex * 1.9f) * 2, rectSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[0].transform.position = new Vector3(-2, ellipseSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[1].transform.position = new Vector3(2, triangleSelect.transform.position.y, 0);
    }
    else if (currentLevel.SelectCount == 3)
    {
      rectSelect.transform.position = new Vector3(-4 + (selectedIndex * 4), rectSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[0].transform.position = new Vector3(-4, ellipseSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[1].transform.position = new Vector3(0, triangleSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[2].transform.position = new Vector3(4, squareSelect.transform.position.y, 0);
    }
    else if (currentLevel.SelectCount == 4)
    {
      rectSelect.transform.position = new Vector3(-5.2f + (selectedIndex * 3.47f), rectSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[0].transform.position = new Vector3(-5.2f, ellipseSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[1].transform.position = new Vector3(-1.73f, triangleSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[2].transform.position = new Vector3(1.73f, squareSelect.transform.position.y, 0);
      currentLevel.listSelectGameObject[3].transform.position = new Vector3(5.2f, squareSelect.transform.position.y, 0);
    }
  }

  private void SetUnVisibleAllSelectableObjects()
  {
    rectSelect.SetActive(false);
    rect2.SetActive(false);
    rect3.SetActive(false);
    rect4.SetActive(false);
    ellipseSelect.SetActive(false);
    triangleSelect.SetActive(false);
    squareSelect.SetActive(false);
    polygonSelect.SetActive(false);
  }

  /// <summary>
  /// Creates one visible shape per level unit at its true slot. These are the shapes the player
  /// must remember during the countdown.
  /// </summary>
  private void SetLevel(GameData gameData)
  {
    foreach (var gameUnit in currentLevel.listGameUnit)
    {
      var gameObject = CreateGameUnitByType(gameUnit.unitType);
      gameObject.SetActive(true);
      SetLocation(gameObject, gameUnit);
      listFirstUnit.Add(gameObject);
    }
  }

  /// <summary>
  /// Places a shape on the ring at an angle counted clockwise from straight up. Angle 0 is at (0,
  /// R) and 90 is at (R, 0).
  /// </summary>
  private void SetLocation(GameObject gameObject, GameUnit gameUnit)
  {
    gameObject.transform.position = new Vector3(0, 0, 0);
    gameObject.transform.rotation = new Quaternion(0, 0, 0, 0);
    // Turning by 180 - angle points the shape's up axis at the origin. For angle 0 it is turned
    // 180°, so its up faces down toward the centre.
    gameObject.transform.Rotate(Vector3.forward, 180 - gameUnit.angle.Value, Space.Self);
    gameObject.transform.position = new Vector3(
      R * Mathf.Sin(gameUnit.angle.Value / 180 * Mathf.PI),
      R * Mathf.Cos(gameUnit.angle.Value / 180 * Mathf.PI),
      0);
  }

  /// <summary>
  /// Returns a new instance of the prefab for the type. For a value not listed in the switch it
  /// returns null.
  /// </summary>
  private GameObject CreateGameUnitByType(EUnitType unitType)
  {
    switch (unitType)
    {
      case EUnitType.Ellipse:
        return Instantiate(gameEllipse);
      case EUnitType.Triangle:
        return Instantiate(gameTriangle);
      case EUnitType.Square:
        return Instantiate(gameSquare);
      case EUnitType.Polygon:
        return Instantiate(gamePolygon);
      default:
        break;
    }

    return null;
  }

  /// <summary>
  /// A 3D physics raycast decides the click: if it hits a collider the click selects a shape type,
  /// and otherwise the click may fire.
  /// </summary>
  internal void MouseDown(GameObject sender, PointerEventData eventData)
  {
    RaycastHit hit = new RaycastHit();
    bool isHit = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit);
    if (isHit)
    {
      //Set Rect Position
      var gameObject = hit.transform.gameObject;

      if (gameObject != null)
      {
        // The index is the button's position in the level's ordered select list, and the next shot
        // uses that type.
        selectedIndex = currentLevel.listSelectGameObject.IndexOf(gameObject);
        SetRectSelectPosition(selectedIndex);
      }
    }
    else
    {
      //Fire
      if (bombCode.gameObject.activeSelf && !canvasUICode.pnlBurger.activeSelf)
      {
        Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        var xDelta = Mathf.Pow(p.x, 2);
        var yDelta = Mathf.Pow(p.y, 2);
        var dTrue = Mathf.Sqrt(xDelta + yDelta);

        // Only clicks within R + 1.5 = 7.25 world units of the centre fire.
        if (dTrue < R + 1.5f)
        {
          if (gameMode == EGameMode.DirectFire)
          {
            var minAngle = float.MaxValue;
            float realAngle = 0;
            // Atan2 gives degrees counter-clockwise from +x in (-180, 180]. The steps below turn
            // this into 0–360 counter-clockwise from +y, the sense of the bomb's rotation.
            // Example: a click at (-5, 0) gives 180 and then 90.
            var clickAngle = Mathf.Atan2(p.y, p.x) / Mathf.PI * 180;

            if (clickAngle < 0)
              clickAngle = 360 + clickAngle;

            clickAngle -= 90;

            if (clickAngle < 0)
              clickAngle += 360;

            Debug.Log(clickAngle);

            // Uses the same wraparound and nearest-slot rule as the spin in Update, so a
            // DirectFire shot lands exactly on a slot.
            if (clickAngle > 360 - (currentLevel.levelAngle / 2))
            {
              bombAngle = 0;
            }
            else
            {
              for (float i = 0; i < 360; i += currentLevel.levelAngle)
              {
                var delta = Mathf.Abs(i - clickAngle);
                if (delta < minAngle)
                {
                  minAngle = delta;
                  realAngle = i;
                }
              }

              bombAngle = realAngle;
            }

            bombCode.transform.rotation = new Quaternion(0, 0, 0, 0);
            bombCode.transform.Rotate(Vector3.forward, bombAngle);

            Debug.Log("Bomb Angle : " + bombAngle);
          }

          if (!gameData.isSoundOff)
          {
            var audioSource = bombCode.GetComponent<AudioSource>();
            // Rewinding to 0 restarts the sound on every shot, even if the last one is still
            // playing.
            audioSource.time = 0;
            audioSource.Play();
          }

          EUnitType selectUnitType = EUnitType.Ellipse;
          // Buttons other than triangle, square and polygon leave the default, Ellipse.
          var gameObj = currentLevel.listSelectGameObject[selectedIndex];
          if (gameObj.Equals(this.triangleSelect))
            selectUnitType = EUnitType.Triangle;
          else if (gameObj.Equals(this.squareSelect))
            selectUnitType = EUnitType.Square;
          else if (gameObj.Equals(this.polygonSelect))
            selectUnitType = EUnitType.Polygon;

          var gameObject = CreateGameUnitByType(selectUnitType);
          gameObject.SetActive(true);
          gameObject.transform.position = new Vector3(0, 0, 0);
          // The shape copies the bomb's rotation and then turns 180°, which is what lets Update
          // move it outward along -up.
          gameObject.transform.Rotate(bombCode.transform.rotation.eulerAngles);
          gameObject.transform.Rotate(Vector3.forward, 180);

          // The target slot is fixed now, from bombAngle at the moment of firing, converted to
          // SetLocation's clockwise angle. Example: a bombAngle of 60 is stored as 300.
          listFiredGameUnit.Add(new FiredGameUnit()
          {
            gameObject = gameObject,
            gameUnit = new GameUnit()
            {
              unitType = selectUnitType,
              angle = (360 - bombAngle) % 360
            }
          });
        }
      }
    }
  }

  List<ClueObject> listClueObject = new List<ClueObject>();
  /// <summary>
  /// Shows a fading hint for one level unit that has no clue on screen and has not been solved. It
  /// works only during play and only while clues remain.
  /// </summary>
  internal void OnClickClueGame()
  {
    // dtGameTimer is null during the countdown and after StopGame, so no clues can be used then.
    if (dtGameTimer == null) return;

    //Set Clue GameUnit
    if (gameData.clueCount > 0)
    {
      var clueGameUnits = new List<GameUnit>();

      foreach (var gameUnit in currentLevel.listGameUnit)
      {
        bool isClue = false;
        foreach (var clueUnit in listClueObject)
        {
          // Units are compared by angle alone, which is enough because each unit in a level has
          // its own slot.
          if (gameUnit.angle == clueUnit.gameUnit.angle)
          {
            isClue = true;
            break;
          }
        }

        foreach (var okUnit in removeFiredGameUnitForOk)
        {
          if (gameUnit.angle == okUnit.gameUnit.angle)
          {
            isClue = true;
            break;
          }
        }

        if (!isClue)
        {
          clueGameUnits.Add(gameUnit);
        }
      }

      // Nothing is shown and no clue is spent when every slot is already hinted or filled.
      if (clueGameUnits.Count == 0)
        return;

      var clueGameUnit = clueGameUnits[UnityEngine.Random.Range(0, clueGameUnits.Count)];

      var gameObject = CreateGameUnitByType(clueGameUnit.unitType);
      gameObject.SetActive(true);
      SetLocation(gameObject, clueGameUnit);
      SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
      // Shown at 0.7 alpha. Update then fades and removes the hint as the entry's dateTime ages.
      renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, 0.7f);

      // Only the in-memory count changes here. Saving and the clue label are left to other code.
      gameData.clueCount--;

      listClueObject.Add(new ClueObject()
      {
        gameObject = gameObject,
        gameUnit = clueGameUnit,
        dateTime = DateTime.Now
      });
    }
  }

  public enum EGameMode
  {
    /// <summary>
    /// Default: the bomb spins by itself in Update. DirectFire: it stays still and each click aims
    /// it at the nearest slot.
    /// </summary>
    Default,
    DirectFire
  }

  public enum EUnitType
  {
    Ellipse,
    Triangle,
    Square,
    Polygon
  }
}
