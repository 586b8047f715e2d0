// The host's part, done by the example: it builds the scene in code (scene files are not written and
// the art is blank placeholders), runs the frame loop and takes the player's clicks as typed lines.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    public static readonly string[] colours = { "red", "blue", "green", "yellow", "purple" };

    static GameManager manager;
    static GameObject panel;
    static TextMeshProUGUI score;
    static AudioSource sound;

    public static void Main()
    {
        Start();
        Show();
        for (string line; !Application.hasQuit && (line = Console.ReadLine()) != null; )
        {
            Step(line);
            if (!Application.hasQuit) Show();
        }
    }

    /// <summary>Makes the assets, registers the scene at build index 0 and loads it.</summary>
    public static void Start()
    {
        GameObject prefab = new GameObject("Tor") { tag = "tor" };
        prefab.AddComponent<Tor>();
        prefab.AddComponent<MeshRenderer>().materials = colours.Select(c => new Material { name = c }).ToArray();
        prefab.AddComponent<BoxCollider>().size = new Vector3(1.4f, 0.5f, 1.4f);
        Texture2D cursor = new Texture2D();
        AudioClip[] clips = { new AudioClip { name = "tor_UP" }, new AudioClip { name = "tor_DOWN" }, new AudioClip { name = "game_WIN" } };
        SceneManager.scenes = new Action[] { () => Build(prefab, cursor, clips) };
        SceneManager.LoadScene(0);
        Settle();
    }

    static void Build(GameObject prefab, Texture2D cursor, AudioClip[] clips)
    {
        GameObject camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0, 0, -10);
        for (int rod = 0; rod < 6; rod++)
        {
            GameObject r = new GameObject("Rod") { tag = "rod" };
            r.transform.position = new Vector3(-3.75f + 1.5f * rod, 1.6f, 0);
            r.AddComponent<BoxCollider>().size = new Vector3(0.2f, 3.2f, 0.2f);
        }
        panel = new GameObject("Panel");
        score = new GameObject("Score").AddComponent<TextMeshProUGUI>();
        manager = new GameObject("GameManager").AddComponent<GameManager>();
        sound = manager.gameObject.AddComponent<AudioSource>();

        // As the scene loader sets them: the private [SerializeField] ones by reflection.
        manager.cursorTexture = cursor;
        manager.tor_UP = clips[0];
        manager.tor_DOWN = clips[1];
        manager.game_WIN = clips[2];
        foreach (var (field, value) in new (string, object)[] { ("prefabTor", prefab), ("_camera", camera.AddComponent<Camera>()),
            ("score", score), ("panel", panel), ("sound_eff_Source", sound) })
            typeof(GameManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, value);
    }

    /// <summary>"X Y" clicks at that screen point; "start" and "exit" press the win panel's buttons.</summary>
    public static void Step(string line)
    {
        string[] xy = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (line == "start" && panel.active) manager.PressedStart();
        else if (line == "exit" && panel.active) manager.PressedExit();
        else if (xy.Length == 2)
            Engine.Frame(1 / 60f, new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0));
        Settle();
    }

    /// <summary>Runs frames until two in a row move no ring: a drop may rest one frame between its legs.</summary>
    static void Settle()
    {
        for (int still = 0; still < 2; )
        {
            Vector3[] before = Rings().Select(t => t.transform.position).ToArray();
            Engine.Frame(1 / 60f);
            still = Rings().Select(t => t.transform.position).SequenceEqual(before) ? still + 1 : 0;
        }
    }

    static void Show()
    {
        Tor[] rings = Rings();
        for (int rod = 0; rod < 6; rod++)
            Console.WriteLine($"rod {rod}: " + string.Join(" ", rings.Where(t => t.transform.position.y < 3
                && Math.Round((t.transform.position.x + 3.75f) / 1.5f) == rod).OrderBy(t => t.transform.position.y).Select(Label)));
        Console.WriteLine("held: " + (rings.Where(t => t.transform.position.y > 3).Select(Label).FirstOrDefault() ?? "-"));
        Console.WriteLine($"{score.text} | panel: {(panel.active ? "shown" : "hidden")} | sound: {sound.played?.name ?? "-"}");
    }

    static string Label(Tor t) => t.gameObject.GetComponent<MeshRenderer>().materials[0].name + ":" + t.TorID;

    static Tor[] Rings() => Object.FindObjectsOfType<Tor>();
}
