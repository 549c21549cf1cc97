// The start: does Unity's part for this game and no more. It builds the scene's objects, runs the
// frames, feeds the input and prints the screen as text. Commands, one a line on standard input:
// click NAME, tap X Y, tap NAME, key Escape, wait SECONDS, show.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// The number of elements Make puts into each List field, keyed by field name; Items reads the
    /// same counts back to find the "name[i]" objects. A list field whose name is missing here
    /// makes Make throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, int> listCounts = new Dictionary<string, int>
    {
        ["listHeart"] = 5,
        ["listLevelsScreenButton"] = 8,
        ["listLevelsScreenText"] = 8,
        ["listLevelsPages"] = 7,
    };

    /// <summary>
    /// These objects get a SpriteRenderer and start inactive; Show reports active objects whose
    /// names end in "(Clone)".
    /// </summary>
    private static readonly string[] shapes = { "gameEllipse", "gameTriangle", "gameSquare", "gamePolygon" };

    /// <summary>
    /// Each gets a BoxCollider so Physics.Raycast can hit it; the constructor lays them out in a
    /// row.
    /// </summary>
    private static readonly string[] icons = { "ellipseSelect", "triangleSelect", "squareSelect", "polygonSelect" };

    /// <summary>The scene's objects by the name of the field that holds them.</summary>
    public readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();

    /// <summary>What the scripts threw: Unity logs it and runs on, and so does the start.</summary>
    public readonly List<Exception> exceptions = new List<Exception>();

    /// <summary>
    /// The script that receives every pointer event sent by Tap.
    /// </summary>
    public readonly CanvasUICode canvasUICode;

    /// <summary>
    /// Set by the Application.quitting handler; Main and Wait stop once it is true.
    /// </summary>
    public bool hasQuit;

    /// <summary>
    /// Scripts whose Start has already run. HashSet.Add returns false on a repeat, so Start runs
    /// once per script even if its object is deactivated and activated again.
    /// </summary>
    private readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

    /// <summary>
    /// The first frame's deltaTime is measured from when this Scene was created.
    /// </summary>
    private DateTime lastFrame = DateTime.Now;

    public Scene(string saveFolder)
    {
        // Must be set before the first Frame, which runs the scripts' Start methods, so they use
        // the chosen save folder.
        Application.persistentDataPath = saveFolder;
        Application.quitting += () => this.hasQuit = true;
        // GameObject.all is static and every new GameObject joins it, so objects left by an
        // earlier Scene in the same process are dropped here.
        GameObject.all.Clear();
        Input.keyDown = KeyCode.None;

        this.canvasUICode = (CanvasUICode)Make("canvasUICode", typeof(CanvasUICode));
        var playCode = (PlayCode)Make("playCode", typeof(PlayCode));
        // GetFields with no flags returns public fields only, so just public [SerializeField]
        // fields are filled. Make names each object after its field and reuses an object already
        // made under that name.
        foreach (var script in new MonoBehaviour[] { this.canvasUICode, playCode })
        {
            foreach (var field in script.GetType().GetFields().Where(f => f.IsDefined(typeof(SerializeField))))
            {
                field.SetValue(script, Make(field.Name, field.FieldType));
            }
        }

        // These add to objects the field pass already made; objects[name] throws
        // KeyNotFoundException if no field of that name exists.
        Add<AudioSource>("canvasUICode", "bombCode");
        Add<TextMesh>("lblGameTimer");
        Add<SpriteRenderer>(shapes);
        Add<BoxCollider>(icons);
        Add<GiftPanelCode>("pnlGift", "pnlRateUs");
        Add<CanvasGroup>("pnlGift", "pnlRateUs");
        // Each of the 8 level buttons gets an Image, read through Button.image, and a Text; Show
        // prints both.
        for (int i = 0; i < listCounts["listLevelsScreenButton"]; i++)
        {
            Add<Image>("listLevelsScreenButton[" + i + "]");
            Add<Text>("listLevelsScreenButton[" + i + "]");
        }

        // The shape icons sit in a row below the circle, the selection frame with them.
        for (int i = 0; i < icons.Length; i++)
        {
            // Worked through, x runs -5.2, -1.73, 1.74, 5.21 at y -8.5, so rectSelect at x 0
            // starts between the second and third icon.
            this.objects[icons[i]].transform.position = new Vector3(-5.2f + i * 3.47f, -8.5f, 0);
        }
        this.objects["rectSelect"].transform.position = new Vector3(0, -8.5f, 0);

        // Objects left inactive get no Start until something activates them. For example,
        // playCode's Start runs only on the first frame after it is shown.
        foreach (var name in this.objects.Keys.Where(n => n.StartsWith("pnl") && n != "pnlSplash").Concat(shapes).Append("playCode"))
        {
            this.objects[name].SetActive(false);
        }

        // This first frame runs Start and then Update for every script on an active object.
        Frame();
    }

    public static void Main(string[] args)
    {
        // An argument names a save folder, created if missing and used by its full path; without
        // one the default persistentDataPath stays.
        var scene = new Scene(args.Length > 0 ? Directory.CreateDirectory(args[0]).FullName : Application.persistentDataPath);
        string line;
        // Reading ends at the end of input or once Application.Quit has raised quitting.
        while (!scene.hasQuit && (line = Console.ReadLine()) != null)
        {
            scene.Run(line);
        }
    }

    public void Run(string line)
    {
        // Empty entries are dropped, so extra spaces between or around words are ignored.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        switch (words[0])
        {
            // Unknown names fail the guard and fall to the default case, which prints "unknown"
            // instead of throwing.
            case "click" when words.Length == 2 && this.objects.ContainsKey(words[1]):
                Click(words[1]);
                break;
            // The two-number form is tested before the name form. A malformed number makes
            // float.Parse throw out of Run; the invariant culture means "1.5" parses the same
            // everywhere.
            case "tap" when words.Length == 3:
                Tap(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                break;
            case "tap" when words.Length == 2 && this.objects.ContainsKey(words[1]):
                Tap(words[1]);
                break;
            // Enum.TryParse is case-sensitive, so "escape" is reported as unknown.
            case "key" when words.Length == 2 && Enum.TryParse<KeyCode>(words[1], out var key):
                Key(key);
                break;
            case "wait" when words.Length == 2:
                Wait(double.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            // Any extra words after "show" are ignored.
            case "show":
                Console.Write(Show());
                break;
            default:
                Console.WriteLine("unknown: " + line);
                break;
        }
    }

    /// <summary>One frame: Start once for each newly active script, then Update, as Unity runs them.</summary>
    public void Frame()
    {
        // As Unity: the time since the last frame, at most its maximumDeltaTime of a third of a second.
        var now = DateTime.Now;
        // For example, a 16 ms gap gives 0.016, while a 2 s pause between commands gives 0.333.
        Time.deltaTime = (float)Math.Min((now - this.lastFrame).TotalSeconds, 1 / 3.0);
        this.lastFrame = now;
        // This is a snapshot taken at the start of the frame, so scripts on objects created or
        // activated during this frame first run on the next one.
        var behaviours = GameObject.all.Where(o => o.activeSelf).SelectMany(o => o.GetComponents<MonoBehaviour>()).ToList();
        // Where is lazy, so started.Add runs as each script is reached and is true only on its
        // first frame.
        foreach (var behaviour in behaviours.Where(b => this.started.Add(b)))
        {
            Call(behaviour, "Start");
        }

        // Each script is checked again because an earlier Start or Update may have deactivated its
        // object or destroyed it, which removes it from GameObject.all.
        foreach (var behaviour in behaviours.Where(b => b.gameObject.activeSelf && GameObject.all.Contains(b.gameObject)))
        {
            Call(behaviour, "Update");
        }

        // A key sent by Key is seen only during that one frame.
        Input.keyDown = KeyCode.None;
    }

    /// <summary>Runs frames, about 60 a second, for that long.</summary>
    public void Wait(double seconds)
    {
        // The do-while always runs at least one frame, even for 0 or a negative time. "wait 1"
        // gives about 60 frames, fewer when frames take long, and stops early on quit.
        var end = DateTime.Now.AddSeconds(seconds);
        do
        {
            Thread.Sleep(16);
            Frame();
        }
        while (DateTime.Now < end && !this.hasQuit);
    }

    public void Click(string name)
    {
        var button = this.objects[name].GetComponent<Button>();
        // Refuses unless the object has an active, interactable Button; a refused click runs no
        // frame.
        if (button == null || !button.gameObject.activeSelf || !button.interactable)
        {
            Console.WriteLine("can't click " + name);
            return;
        }

        // A throwing listener is recorded by Guard, and the frame still runs.
        Guard(button.onClick.Invoke);
        Frame();
    }

    /// <summary>A press and release at a world point over the board.</summary>
    public void Tap(float x, float y) => Tap(this.canvasUICode.gameObject, new Vector3(x, y, 0));

    /// <summary>A press and release on that object.</summary>
    public void Tap(string name)
    {
        var target = this.objects[name];
        // An inactive target is refused and no frame runs. Otherwise the tap falls on its
        // position; for example, "tap ellipseSelect" taps (-5.20, -8.50).
        if (!target.activeSelf)
        {
            Console.WriteLine("can't tap " + name);
            return;
        }

        Tap(target, target.transform.position);
    }

    public void Key(KeyCode key)
    {
        // The key is cleared at the end of this one frame.
        Input.keyDown = key;
        Frame();
    }

    /// <summary>The screen as text.</summary>
    public string Show()
    {
        var screen = new StringBuilder();
        // Only names kept in objects appear here; clones are found separately through
        // GameObject.all.
        var shown = this.objects.Where(o => o.Value.activeSelf).Select(o => o.Key).ToList();
        // A panel with a CanvasGroup prints its alpha to two decimals, for example "pnlGift(alpha
        // 0.50)".
        screen.AppendLine("panels: " + string.Join(" ", shown.Where(n => n.StartsWith("pnl")).Select(n =>
            this.objects[n].GetComponent<CanvasGroup>() is CanvasGroup group ? string.Format("{0}(alpha {1:F2})", n, group.alpha) : n)));
        screen.AppendLine("music: " + (this.canvasUICode.GetComponent<AudioSource>().isPlaying ? "playing" : "off"));
        // Names starting "list" are the elements Make built for list fields, such as
        // listLevelsScreenButton[0]; they are left out here and reported in their own sections
        // below.
        var buttons = this.objects.Where(o => o.Value.GetComponent<Button>() != null && !o.Key.StartsWith("list")).ToList();
        screen.AppendLine("hidden: " + string.Join(" ", buttons.Where(o => !o.Value.activeSelf).Select(o => o.Key)));
        screen.AppendLine("disabled: " + string.Join(" ", buttons.Where(o => !o.Value.GetComponent<Button>().interactable).Select(o => o.Key)));
        foreach (var label in this.objects.Where(o => !o.Key.StartsWith("list")))
        {
            var text = label.Value.GetComponent<Text>()?.text;
            if (!string.IsNullOrEmpty(text))
            {
                screen.AppendLine(label.Key + ": " + text);
            }
        }

        if (this.objects["pnlGame"].activeSelf)
        {
            screen.AppendLine("hearts: " + string.Join(" ", Items<Image>("listHeart").Select(h => h.sprite.name)));
        }

        if (this.objects["pnlLevelsScreen"].activeSelf)
        {
            var pages = Items<Image>("listLevelsPages");
            // FindIndex gives -1 when no page has the active sprite, which prints "page: 0 of 7".
            // When the third page is active it prints "page: 3 of 7".
            screen.AppendLine("page: " + (pages.FindIndex(p => p.sprite.name == "spriteActiveLevelsScreen") + 1) + " of " + pages.Count);
            var times = Items<Text>("listLevelsScreenText");
            var levels = Items<Button>("listLevelsScreenButton");
            for (int i = 0; i < levels.Count; i++)
            {
                screen.AppendLine(string.Format("listLevelsScreenButton[{0}]: {1} {2} {3}", i, levels[i].image.sprite.name, levels[i].GetComponent<Text>().text, times[i].text));
            }
        }

        if (this.objects["playCode"].activeSelf)
        {
            // Shows which of these three objects are active.
            screen.AppendLine("board: " + string.Join(" ", new[] { "ellipse60", "ellipse45", "ellipse36" }.Where(shown.Contains)) +
                ", timer: " + this.objects["lblGameTimer"].GetComponent<TextMesh>().text);
            // Instantiate names clones "(Clone)", and they are not in objects. Each listed clone
            // needs a SpriteRenderer, or GetComponent returns null and this line throws.
            foreach (var shape in GameObject.all.Where(o => o.activeSelf && o.name.EndsWith("(Clone)")))
            {
                screen.AppendLine(string.Format("{0} at {1} alpha {2:F2}", shape.name, shape.transform.position, shape.GetComponent<SpriteRenderer>().color.a));
            }

            if (shown.Contains("bombCode"))
            {
                // eulerAngles.z lies in 0 to 360 and is printed as whole degrees.
                screen.AppendLine(string.Format("launcher: {0:F0}", this.objects["bombCode"].transform.rotation.eulerAngles.z));
            }

            foreach (var icon in icons.Append("rectSelect").Where(shown.Contains))
            {
                screen.AppendLine(icon + " at " + this.objects[icon].transform.position);
            }
        }

        return screen.ToString();
    }

    private List<T> Items<T>(string list) where T : Component
    {
        // Relies on Make having created "list[i]" for every index below listCounts[list].
        return Enumerable.Range(0, listCounts[list]).Select(i => this.objects[list + "[" + i + "]"].GetComponent<T>()).ToList();
    }

    private object Make(string name, Type type)
    {
        // A Sprite is not a component, so it is a bare object named after the field and has no
        // GameObject.
        if (type == typeof(Sprite))
        {
            return new Sprite { name = name };
        }

        // Any generic field type is treated as a list. Its elements are made recursively under
        // "name[i]"; for example, listHeart becomes listHeart[0] to listHeart[4], each its own
        // GameObject.
        if (type.IsGenericType)
        {
            var list = (IList)Activator.CreateInstance(type);
            for (int i = 0; i < listCounts[name]; i++)
            {
                list.Add(Make(name + "[" + i + "]", type.GetGenericArguments()[0]));
            }
            return list;
        }

        // Reusing by name means fields that share a name share one GameObject.
        if (!this.objects.TryGetValue(name, out var gameObject))
        {
            gameObject = new GameObject(name);
            this.objects[name] = gameObject;
        }

        if (type == typeof(GameObject))
        {
            return gameObject;
        }

        // An existing component of that type, or of a derived type, is reused, so a repeated Make
        // adds no second one.
        return gameObject.GetComponent(type) ?? gameObject.AddComponent(type);
    }

    private void Add<T>(params string[] names) where T : Component
    {
        foreach (var name in names)
        {
            // AddComponent always adds, even when that component type is already present.
            this.objects[name].AddComponent<T>();
        }
    }

    private void Tap(GameObject target, Vector3 point)
    {
        // Set before the events so the handlers can read the point; it keeps that value
        // afterwards.
        Input.mousePosition = point;
        var eventData = new PointerEventData
        {
            pointerPressRaycast = new RaycastResult { gameObject = target },
            pointerCurrentRaycast = new RaycastResult { gameObject = target },
        };
        // Each call is guarded separately, so a throw in OnPointerDown still lets OnPointerUp and
        // the frame run.
        Guard(() => this.canvasUICode.OnPointerDown(eventData));
        Guard(() => this.canvasUICode.OnPointerUp(eventData));
        Frame();
    }

    private void Call(MonoBehaviour behaviour, string method)
    {
        var info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A script without that method is skipped.
        if (info != null)
        {
            Guard(() =>
            {
                try
                {
                    info.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    // Rethrowing the inner exception makes exceptions and the printed message show
                    // the script's own error, not the reflection wrapper.
                    throw e.InnerException;
                }
            });
        }
    }

    private void Guard(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            this.exceptions.Add(e);
            Console.WriteLine("exception: " + e.Message);
        }
    }
}
