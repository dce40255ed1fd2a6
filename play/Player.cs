/*
 * The player: the host's part that Unity would do. It builds a game's scene in code from blank
 * placeholder objects, as the scene file would hold them, runs the frame loop, and turns typed
 * commands into mouse input.
 */
using System;
using System.Linq;
using System.Reflection;
using EduUtils.Common;
using EduUtils.Visual;
using Games;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Main reads commands until input ends, quit is typed or the game's object is destroyed. Each line
/// goes through Command, which then lets Settle seconds of frames run so the game reacts before the
/// next prompt. Open must run before any builder, because it clears the stage and sets _assets, the
/// parent of every prefab.
/// </summary>
public static class Player
{
    /// <summary>Frame time that runs on after each command, so moves and effects finish.</summary>
    public const float Settle = 3;

    const string Help = "Commands: click NAME, hover NAME, look, quit";

    /// <summary>
    /// Set by Open and kept inactive, so nothing under it wakes, updates or is found by
    /// FindObjectsOfType until a game clones it out with Instantiate.
    /// </summary>
    static Transform _assets;

    static int Main(string[] args)
    {
        // An unknown game name still clears the stage in Open, then gives null, the usage line and
        // exit code 1.
        var game = args.Length == 1 ? Open(args[0]) : null;
        if (game == null)
        {
            Console.WriteLine("Usage: dotnet run --project play -- dress|hats");
            return 1;
        }
        Console.WriteLine(Help);
        Loop.Run(Settle);
        string line;
        // game is a Unity Object, so != null turns false once its GameObject is destroyed, and the
        // loop stops before the next prompt.
        while (game != null && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Command(line);
        }
        if (game == null) Console.WriteLine("The game has ended.");
        return 0;
    }

    /// <summary>Builds the scene of "dress" or "hats" on an empty stage and returns its game script.</summary>
    public static MonoBehaviour Open(string game)
    {
        Loop.Clear();
        // Prefabs lie under an inactive root, as assets lie outside the scene.
        _assets = Make("Assets", null, 0, 0).transform;
        _assets.gameObject.SetActive(false);
        return game == "dress" ? Dress() : game == "hats" ? Hats() : null;
    }

    public static void Command(string line)
    {
        // The line splits at the first space only, so a name keeps any spaces after it. An empty
        // line gives one empty word and falls through to the help text.
        var words = line.Trim().Split(' ', 2);
        if (words[0] == "look")
        {
            // Only enabled sprites on active objects are listed, so hidden pieces and prefabs stay
            // out. Positions show at most one decimal, as a piece at y 1.2 prints 1.2.
            foreach (var r in Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.enabled))
            {
                Console.WriteLine($"{r.name} ({r.transform.position.x:0.#}, {r.transform.position.y:0.#})");
            }
        }
        else if ((words[0] == "click" || words[0] == "hover") && words.Length == 2)
        {
            if (!Point(words[1], words[0] == "click")) Console.WriteLine("No " + words[1] + " on screen.");
        }
        else
        {
            Console.WriteLine(Help);
        }
        Loop.Run(Settle);
    }

    /// <summary>Moves the pointer onto the visible clickable object of that name, pressing for one frame.</summary>
    public static bool Point(string name, bool press)
    {
        // This matches the first collider on an active object in creation order, so prefabs never
        // match, and among objects that share a name the earliest made wins.
        var target = Object.FindObjectsOfType<Collider2D>().FirstOrDefault(c => c.name == name);
        if (target == null) return false;
        // The pointer goes to the object's center, inside its 2 by 2 box. A press is cleared at
        // the end of the next frame, so a click is seen once; hover moves without pressing.
        Input.SetMouse(target.transform.position, press);
        return true;
    }

    static MonoBehaviour Dress()
    {
        string[] items = { "greenhat", "redhat", "purplescarf", "bluescarf", "blueglove", "yellowglove",
            "brownboots", "redboots", "purplejacket", "greenjacket", "greypants", "yellowpants" };
        string[] voices = { "caciula verde", "caciula rosie", "esarfa mov", "esarfa albastra", "manusi albastre", "manusi galbene",
            "cizme maro", "cizme rosii", "geaca mov", "geaca verde", "pantaloni gri", "pantaloni galbeni" };
        var bubu = Make("Bubu", null, 0, 0, sprite: true).transform;
        // Integer division pairs the pieces: i 0 and 1 sit at y 2, i 2 and 3 at 1.2, down to i 10
        // and 11 at -2.
        var pieces = items.Select((item, i) => Make(item, bubu, 0, 2 - i / 2 * 0.8f, sprite: true)).ToArray();
        foreach (var piece in pieces) piece.SetActive(false);
        var holders = new DressPart[2];
        for (int part = 0; part < 2; part++)
        {
            var holder = Make("Holder" + part, _assets, 0, 0);
            // Part 0 takes items 0 to 5 and part 1 takes items 6 to 11, in a row from x -6.25 to
            // 6.25.
            var clothes = Enumerable.Range(0, 6).Select(i => Make(items[part * 6 + i], holder.transform, i * 2.5f - 6.25f, -3.5f, true, true)).ToArray();
            holders[part] = holder.AddComponent<DressPart>();
            Set(holders[part], "_clothes", clothes);
            Set(holders[part], "_part", part);
        }
        // AddComponent sends Awake at once, before the fields below are set; Start, in the first
        // frame, sees them filled.
        var game = Make("DressBubuGame", null, 0, 0).AddComponent<DressBubuGame>();
        // voices[i] belongs to items[i], so each clip is named by its piece's words and prints
        // them when played.
        Set(game, "_stuffAudioClips", voices.Select(v => Clip(v)).ToArray());
        Set(game, "_goodFXClip", Clip("good"));
        Set(game, "_badFXClip", Clip("bad"));
        Set(game, "_goodEffect", Effect("goodEffect"));
        Set(game, "_badEffect", Effect("badEffect"));
        Set(game, "_replaySoundButton", Make("replay", null, 7, 4, true, true));
        Set(game, "_bubuClothes", pieces);
        Set(game, "_dressPartsHolders", holders);
        return game;
    }

    static MonoBehaviour Hats()
    {
        string[] variants = { "red", "green", "blue", "yellow" };
        Color[] colors = { new Color(1, 0, 0, 1), new Color(0, 1, 0, 1), new Color(0, 0, 1, 1), new Color(1, 1, 0, 1) };
        var hat = Make("Hat", _assets, 0, 0).AddComponent<ObjectSequence>();
        hat.children = variants.Select((v, i) => Colored(Make(v, hat.transform, 0, 0, true, true), colors[i])).ToArray();
        var kid = Make("Kid", _assets, 0, 0).AddComponent<ObjectSequence>();
        kid.children = Enumerable.Range(0, 3).Select(look =>
        {
            var wornHats = Make("kid" + look, kid.transform, 0, 0, sprite: true).AddComponent<ObjectSequence>();
            wornHats.children = variants.Select((v, i) => Colored(Make(v, wornHats.transform, 0, 1.5f, sprite: true), colors[i])).ToArray();
            return wornHats.gameObject;
        }).ToArray();
        var game = Make("HatzChildrenGame", null, 0, 0).AddComponent<HatzChildrenGame>();
        Set(game, "_goodFXClip", Clip("good"));
        Set(game, "_badFXClip", Clip("bad"));
        Set(game, "_goodEffect", Effect("goodEffect"));
        Set(game, "_fullEffect", Effect("fullEffect"));
        Set(game, "_badEffect", Effect("badEffect"));
        Set(game, "_hatPrefab", hat);
        Set(game, "_kidPrefab", kid);
        // Hat points sit at x -6, -2, 2 and 6, and kid points at x -5, 0 and 5. They have no
        // sprite, so look skips them.
        Set(game, "_hatSpawnTransformPositions", Enumerable.Range(0, 4).Select(i => Make("hatPoint", null, i * 4 - 6, -3.5f).transform).ToArray());
        Set(game, "_kidsSpawnTransformPositions", Enumerable.Range(0, 3).Select(i => Make("kidPoint", null, i * 5 - 5, 1).transform).ToArray());
        return game;
    }

    /// <summary>
    /// The position is local to the parent. clickable adds a 2 by 2 box for Point and the mouse
    /// test, and a component added to an active object wakes at once.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x, float y, bool sprite = false, bool clickable = false)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, 0);
        if (sprite) g.AddComponent<SpriteRenderer>();
        if (clickable) g.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
        return g;
    }

    static GameObject Colored(GameObject g, Color color)
    {
        g.GetComponent<SpriteRenderer>().color = color;
        return g;
    }

    /// <summary>
    /// 44100 samples at 44100 Hz make a one-second mono clip.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    static ParticleSystemCleaner Effect(string name)
    {
        var effect = Make(name, _assets, 0, 0);
        // Under the inactive root this effect does not wake. A clone made by Instantiate copies
        // the 0.5 duration and wakes, so its cleaner reports and destroys it half a second later.
        effect.AddComponent<ParticleSystem>().duration = 0.5f;
        return effect.AddComponent<ParticleSystemCleaner>();
    }

    /// <summary>
    /// Set finds a non-public instance field by name. An unknown name gives null and the call
    /// throws, and so does a value of the wrong type.
    /// </summary>
    static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);
}
