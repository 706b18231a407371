// Stand-in only, not part of the Unity engine: the host's frame loop and scene, which the engine
// itself runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour target, string method, float time)> s_invokes =
            new List<(MonoBehaviour target, string method, float time)>();

        // One frame: the clock moves, particle systems run, then each live script's Start (once) and
        // Update, then the Invokes that have come due. Application.isPlaying is left to the scripts.
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var system in All<ParticleSystem>()) system.Advance(deltaTime);
            var scripts = All<MonoBehaviour>();
            foreach (var script in scripts)
                if (script.m_live && !script.m_started) { script.m_started = true; script.Send("Start"); }
            foreach (var script in scripts)
                if (script.m_live) script.Send("Update");
            var due = s_invokes.FindAll(i => i.time <= Time.time);
            s_invokes.RemoveAll(i => i.time <= Time.time);
            foreach (var call in due)
                if (!call.target.m_destroyed) call.target.Send(call.method);
        }

        // Destroys every object, as loading an empty scene would.
        public static void Clear()
        {
            foreach (var root in s_objects.FindAll(o => o.transform.parent == null)) Object.Destroy(root);
            s_invokes.Clear();
        }

        internal static List<T> All<T>() where T : Component
        {
            var found = new List<T>();
            foreach (var go in s_objects.ToArray())
                foreach (var component in go.m_components)
                    if (component is T match) found.Add(match);
            return found;
        }

        // Tells each script what has changed for it: Awake once its object is first active, then
        // OnEnable or OnDisable whenever it becomes active and enabled or stops being so.
        internal static void Refresh()
        {
            foreach (var script in All<MonoBehaviour>())
            {
                bool active = !script.m_destroyed && script.gameObject.activeInHierarchy;
                if (active && !script.m_awoken) { script.m_awoken = true; script.Send("Awake"); }
                bool live = active && script.enabled;
                if (live == script.m_live) continue;
                script.m_live = live;
                script.Send(live ? "OnEnable" : "OnDisable");
            }
        }

        // Drops what Destroy has marked.
        internal static void Sweep()
        {
            s_objects.RemoveAll(o => o.m_destroyed);
            foreach (var go in s_objects)
            {
                go.m_components.RemoveAll(c => c.m_destroyed);
                go.transform.m_children.RemoveAll(t => t.m_destroyed);
            }
            s_invokes.RemoveAll(i => i.target.m_destroyed);
        }
    }
}
