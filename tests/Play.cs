using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example as a player would: a fresh gameScene, then script lines.</summary>
static class Play
{
    public static void Start(params string[] lines)
    {
        Program.Start();
        Run(lines);
    }

    public static void Run(params string[] lines)
    {
        foreach (string line in lines) Program.Run(line);
    }

    /// <summary>Runs the lines and returns what the game printed meanwhile.</summary>
    public static string Output(params string[] lines)
    {
        System.IO.TextWriter console = System.Console.Out;
        System.IO.StringWriter output = new System.IO.StringWriter();
        System.Console.SetOut(output);
        try { Run(lines); }
        finally { System.Console.SetOut(console); }
        return output.ToString();
    }

    public static T Get<T>(string name) => Program.Find(name).GetComponent<T>();

    /// <summary>Hosts, then starts play with the local player.</summary>
    public static void Host() => Start("frames 2", "click HostButton", "frames 2", "click StartButton", "frames 1");
}
