using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty scene in play mode, with the console captured.
public abstract class SceneTest : IDisposable
{
    protected const float Frame = 1f / 60f;
    readonly TextWriter m_out = Console.Out, m_error = Console.Error;
    readonly StringWriter m_console = new StringWriter();

    protected SceneTest()
    {
        EngineLoop.Clear();
        Application.isPlaying = true;
        Console.SetOut(m_console);
        Console.SetError(m_console);
    }

    public void Dispose()
    {
        Console.SetOut(m_out);
        Console.SetError(m_error);
    }

    // What the scripts and the stand-ins wrote: sounds, ejections, errors.
    protected string Output => m_console.ToString();

    protected static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        go.transform.parent = parent;
        return go;
    }

    // Runs frames. Under each given spawner the engine's part is done too: particles live while their
    // system plays.
    protected static void Run(float seconds, params GameObject[] spawners)
    {
        for (float t = 0f; t < seconds - 1e-4f; t += Frame)
        {
            foreach (var root in spawners)
                if (root != null && root.activeInHierarchy)
                    foreach (var ps in root.transform.GetComponentsInChildren<ParticleSystem>(false))
                        ps.particleCount = ps.isPlaying ? 5 : 0;
            EngineLoop.Step(Frame);
        }
    }
}
