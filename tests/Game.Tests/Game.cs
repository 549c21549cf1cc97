using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One phone: the scene from examples/Scene with its save folder in a temporary folder, the
/// store's account empty and unpaid, and what the game prints kept in output.
/// </summary>
public sealed class Game : IDisposable
{
    private static readonly TextWriter console = Console.Out;

    public readonly string folder = Directory.CreateTempSubdirectory("game").FullName;

    public readonly StringWriter output = new StringWriter();

    public Scene scene;

    public Game(GameData saved = null)
    {
        UnityPurchasing.paymentAccepted = false;
        UnityPurchasing.receipts.Clear();
        Console.SetOut(this.output);
        if (saved != null)
        {
            using var file = File.Create(Path.Combine(this.folder, "mm.dat"));
            new BinaryFormatter().Serialize(file, saved);
        }
        Start();
    }

    public GameObject this[string name] => this.scene.objects[name];

    public float Step => Shown("ellipse60") ? 60 : Shown("ellipse45") ? 45 : 36;

    public float Launcher => this["bombCode"].transform.rotation.eulerAngles.z;

    public int Hearts => Enumerable.Range(0, 5).Count(i => this["listHeart[" + i + "]"].GetComponent<Image>().sprite.name == "spriteLike");

    public void Start() => this.scene = new Scene(this.folder);

    /// <summary>Past the splash.</summary>
    public void Menu() => this.scene.Wait(2.1);

    public bool Shown(string name) => this[name].activeSelf;

    public string Text(string name) => this[name].GetComponent<Text>().text;

    public GameData Saved()
    {
        using var file = File.OpenRead(Path.Combine(this.folder, "mm.dat"));
        return (GameData)new BinaryFormatter().Deserialize(file);
    }

    /// <summary>Starts the level and returns the spots shown in the countdown, once it is over.</summary>
    public Dictionary<int, string> Play()
    {
        this.scene.Click("btPlay");
        var spots = Shapes();
        var end = DateTime.Now.AddSeconds(8);
        while (!Shown("bombCode"))
        {
            Assert.True(DateTime.Now < end);
            this.scene.Wait(0.1);
        }
        return spots;
    }

    /// <summary>The shapes on the board: spot (degrees clockwise from the top) to kind.</summary>
    public Dictionary<int, string> Shapes(float alpha = 1)
    {
        return GameObject.all.Where(o => o.activeSelf && o.name.EndsWith("(Clone)") && o.GetComponent<SpriteRenderer>().color.a == alpha)
            .ToDictionary(o => Angle(o.transform.position), o => o.name.Substring(4, o.name.Length - 11).ToLower());
    }

    /// <summary>Turns until the launcher is on a spot that aims at one of these, as accepts says.</summary>
    public void Aim(Func<float, bool> accepts)
    {
        var end = DateTime.Now.AddSeconds(10);
        while (!accepts(this.Launcher))
        {
            Assert.True(DateTime.Now < end);
            System.Threading.Thread.Sleep(16);
            this.scene.Frame();
        }
    }

    /// <summary>Fires this kind at one of these spots and lets the shot land.</summary>
    public void FireAt(string kind, params int[] spots)
    {
        this.scene.Tap(kind + "Select");
        Aim(z => spots.Any(s => Distance(z, (360 - s) % 360) < this.Step / 2 - 3));
        this.scene.Tap(0, 0);
        this.scene.Wait(0.3);
    }

    /// <summary>Fires at an empty spot.</summary>
    public void Miss(Dictionary<int, string> spots)
    {
        FireAt("ellipse", Enumerable.Range(0, (int)(360 / this.Step)).Select(i => (int)(i * this.Step)).Except(spots.Keys).ToArray());
    }

    /// <summary>Plays the level with no spare lives and misses five times.</summary>
    public void Lose()
    {
        var spots = Play();
        for (int i = 0; i < 5; i++)
        {
            Miss(spots);
        }
        Assert.True(Shown("pnlOutOfLives"));
    }

    public static float Distance(float a, float b)
    {
        var d = Math.Abs(a - b) % 360;
        return Math.Min(d, 360 - d);
    }

    public static int Angle(Vector3 p)
    {
        Assert.Equal(5.75, Math.Sqrt(p.x * p.x + p.y * p.y), 2);
        return (int)Math.Round((Math.Atan2(p.x, p.y) * 180 / Math.PI + 360) % 360) % 360;
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(this.folder, true);
        Assert.Empty(this.scene.exceptions);
    }
}
