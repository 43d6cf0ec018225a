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

    public static T Get<T>(string name) => Program.Find(name).GetComponent<T>();

    /// <summary>Hosts, then starts play with the local player.</summary>
    public static void Host() => Start("frames 2", "click HostButton", "frames 2", "click StartButton", "frames 1");
}
