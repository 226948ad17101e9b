/*
 * Base for every test class here: the constructor resets the shared frame loop, deletes the
 * PlayerPrefs and ES3 save files and sends console output into a buffer that Log reads, and
 * Dispose restores the console. Run steps fixed 0.02 s frames, and NewFlowchart ends every block
 * with a Recorder so Runs can count block runs.
 */
using System;
using System.IO;
using Fungus;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a cleared scene with no save files, and reads what the scripts log.
/// Objects are built as a scene file would have them: inactive, wired, then activated.
/// </summary>
public abstract class SceneTest : IDisposable
{
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new();

    protected SceneTest()
    {
        PlayerLoop.Clear();
        // File.Delete does not throw when the file is absent, so a first run needs no checks.
        File.Delete("PlayerPrefs.json");
        File.Delete("SaveFile.es3");
        Console.SetOut(log);
    }

    public void Dispose() => Console.SetOut(console);

    protected string Log => log.ToString();

    protected static GameObject Make(string name, Action<GameObject> wire)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        wire(go);
        go.SetActive(true);
        return go;
    }

    protected static T Make<T>(Action<T> wire = null) where T : Component, new()
    {
        T component = null;
        Make(typeof(T).Name, go =>
        {
            component = go.AddComponent<T>();
            wire?.Invoke(component);
        });
        return component;
    }

    protected static void Run(float seconds)
    {
        // The frame count is seconds / 0.02 rounded, so 0.06 gives 3 frames and 1.7 gives 85; a
        // remainder under half a frame is dropped.
        for (int i = 0; i < Math.Round(seconds / 0.02f); i++) PlayerLoop.RunFrame(0.02f);
    }

    protected static VoidEventSO NewEvent() => ScriptableObject.CreateInstance<VoidEventSO>();

    protected static Collider2D PlayerCollider(float x = 0) => Make("Player", go =>
    {
        go.tag = "Player";
        go.transform.position = new Vector3(x, 0, 0);
        go.AddComponent<Collider2D>();
    }).GetComponent<Collider2D>();

    /// <summary>A Flowchart whose blocks each end with a Recorder.</summary>
    protected static Flowchart NewFlowchart(params string[] blockNames) => Make<Flowchart>(flowchart =>
    {
        foreach (var name in blockNames) flowchart.blocks[name] = new() { flowchart.gameObject.AddComponent<Recorder>() };
    });

    /// <summary>
    /// Reads the last command, so a block stays countable after commands are inserted ahead of its
    /// Recorder.
    /// </summary>
    protected static int Runs(Flowchart flowchart, string blockName) => ((Recorder)flowchart.blocks[blockName][^1]).runs;

    protected class Recorder : Command
    {
        public int runs;

        public override void OnEnter()
        {
            runs++;
            Continue();
        }
    }
}
