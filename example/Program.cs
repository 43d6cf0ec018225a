using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mirror;
using Photon.Pun;

/// <summary>
/// Plays Unity's part: builds gameScene, then runs an input script, one command a line.
/// </summary>
public static class Program
{
    /// <summary>
    /// Set by Quit and cleared by Start; Main and the frames loop both read it, so nothing after a
    /// quit runs.
    /// </summary>
    public static bool quit;

    /// <summary>
    /// The handler is subscribed once per process, so a Start after a quit clears the flag without
    /// adding a second handler.
    /// </summary>
    static Program() { Application.quitting += Quit; }

    /// <summary>A fresh scene, the game not yet quit.</summary>
    public static void Start()
    {
        Scene.Load();
        quit = false;
    }

    public static void Main(string[] args)
    {
        Start();
        foreach (string line in File.ReadAllLines(args[0]))
        {
            if (quit) break;
            Run(line);
        }
    }

    /// <summary>
    /// Invariant culture makes "1.5" parse the same way whatever the machine's locale.
    /// </summary>
    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>The scene's object of that name, shown or not.</summary>
    public static GameObject Find(string name) => Engine.objects.OrderBy(g => !g.activeInHierarchy).FirstOrDefault(g => g.name == name);

    public static void Run(string line)
    {
        // Anything after the first '#' is a comment: "frames 10 # settle" becomes "frames 10".
        line = line.Split('#')[0].Trim();
        if (line.Length == 0) return;
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // rest keeps the text after the command word with its inner spaces, which the type command
        // needs for the text it enters.
        string rest = line.Substring(words[0].Length).Trim();
        string name = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            case "frames":
                // The count is parsed on each pass; "frames 3" runs Engine.Frame three times
                // unless a frame sets quit.
                for (int i = 0; i < int.Parse(name) && !quit; i++) Engine.Frame();
                break;
            case "down": Input.Press(Enum.Parse<KeyCode>(name)); break;
            case "up": Input.Release(Enum.Parse<KeyCode>(name)); break;
            case "mouse": Input.SetMouse(Number(words[1]), Number(words[2])); break;
            case "click":
                GameObject button = Find(name);
                // A click is refused when the object is missing, inactive, or under a disabled
                // Canvas; a line is printed and the script goes on.
                if (button == null || !button.activeInHierarchy || !Visible(button.transform))
                    Console.WriteLine("cannot click " + name + ": not shown");
                else
                    button.GetComponent<Button>().onClick.Invoke();
                break;
            // For "type ColorR 12 34", rest is "ColorR 12 34", and cutting off the name and
            // trimming leaves "12 34".
            case "type": Find(name).GetComponent<TMP_InputField>().text = rest.Substring(name.Length).Trim(); break;
            case "slide": Find(name).GetComponent<Slider>().value = Number(words[2]); break;
            case "join": NetworkManager.singleton.AddRemotePlayer(new Vector3(Number(words[1]), Number(words[2]), Number(words[3]))); break;
            case "leave": NetworkManager.singleton.RemovePlayer(Find(name)); break;
            case "room": PhotonNetwork.OpenRoom(name); break;
            case "print":
                if (name == null) foreach (GameObject g in Engine.objects.Where(g => g.transform.parent == null)) Tree(g.transform, "");
                else Print(Find(name));
                break;
            default: Console.WriteLine("unknown command: " + line); break;
        }
    }

    static void Quit()
    {
        quit = true;
        Console.WriteLine("quit");
    }

    static bool Visible(Transform t)
    {
        for (; t != null; t = t.parent)
            if (t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled) return false;
        return true;
    }

    static void Tree(Transform t, string indent)
    {
        Console.WriteLine(indent + t.name);
        foreach (Transform child in t) Tree(child, indent + "  ");
    }

    static void Print(GameObject go)
    {
        if (go == null) { Console.WriteLine("no such object"); return; }
        Transform t = go.transform;
        Console.WriteLine($"{go.name}: active={go.activeInHierarchy} tag={go.tag} position={t.position} rotation={t.eulerAngles} scale={t.localScale}");
        // Skip(1) drops the first component, which in Unity is the Transform, whose values the
        // header line already shows.
        foreach (Component c in go.GetComponents<Component>().Skip(1))
        {
            // Only Behaviour and Renderer carry enabled, and Fields skips that field so it is not
            // shown twice.
            string enabled = c is Behaviour b ? $" enabled={b.enabled}" : c is Renderer r ? $" enabled={r.enabled}" : "";
            Console.WriteLine($"  {c.GetType().Name}{enabled}:{Fields(c)}");
        }
    }

    static string Fields(object o)
    {
        string text = "";
        // Walks from the concrete type up to, but not including, UnityEngine.Object; DeclaredOnly
        // lists each field once, at the level that declares it.
        for (Type type = o.GetType(); type != typeof(UnityEngine.Object); type = type.BaseType)
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute)) || f.Name == "enabled") continue;
                object v = f.GetValue(o);
                // Destroyed Unity objects compare equal to null and print as null; lists under 64
                // items print in brackets, while other collections give null and are left out.
                string shown = v == null ? "null" : v is UnityEngine.Object u ? (u == null ? "null" : u is Material ? u.ToString() : u.name)
                    : v is IEnumerable e && !(v is string) ? (v is IList list && list.Count < 64 ? "[" + string.Join(", ", list.Cast<object>()) + "]" : null)
                    : Convert.ToString(v, CultureInfo.InvariantCulture);
                // An auto-property's backing field, "<speed>k__BackingField", is shown as "speed".
                if (shown != null) text += $" {f.Name.Replace("<", "").Replace(">k__BackingField", "")}={shown}";
            }
        }
        return text;
    }
}
