// Stand-in for the Unity player loop: the host-facing surface the example host (and tests) drive.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Not part of Unity. UnityHost.Press(key) holds a key down for the next frame only (Input.GetKey and
    /// GetKeyDown read true during it). UnityHost.Frame() runs one frame: Time advances by one fixed step,
    /// then every active and enabled MonoBehaviour gets Start (once), FixedUpdate, Update, LateUpdate, then the
    /// coroutines step and Canvas.willRenderCanvases is raised.
    /// </summary>
    public static class UnityHost
    {
        /// <summary>Seconds a frame: one fixed step, so each frame runs FixedUpdate once.</summary>
        public const float Step = 0.02f;

        internal static HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _next = new HashSet<KeyCode>();

        public static void Press(KeyCode key) => _next.Add(key);

        public static void Frame()
        {
            Down = _next;
            _next = new HashSet<KeyCode>();
            Time.deltaTime = Step;
            Time.unscaledTime += Step;
            Time.time += Step;
            Time.frameCount++;
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.All.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.Components)
                        if (c is MonoBehaviour m && m.enabled) live.Add(m);
            foreach (MonoBehaviour m in live)
                if (!m.Started && m.isActiveAndEnabled)
                {
                    m.Started = true;
                    Messages.Send(m, "Start");
                }
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate" })
                foreach (MonoBehaviour m in live)
                    if (m.isActiveAndEnabled) Messages.Send(m, message);
            foreach (Coroutine c in Messages.Routines.ToArray())
                if (c.Owner.gameObject.activeInHierarchy) c.Step();
            Canvas.Render();
            Down.Clear();
        }
    }
}
