/*
 * Stand-in for the Unity engine's player loop (the stand-in's own host members): runs frames, clones
 * objects for Instantiate, sends Awake, Start and Update by name, steps coroutines and destroys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Loop
    {
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static int _frame;

        /// <summary>One frame: pending Starts, Updates, coroutines, the frame's Destroys, then time advances.</summary>
        public static void RunFrame()
        {
            var live = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in live)
            {
                // An IEnumerator Start is only called here, so its body never runs; Unity would
                // run it as a coroutine.
                if (!b.started && Runs(b)) { b.started = true; Send(b, "Start"); }
            }
            foreach (var b in live)
            {
                if (b.started && Runs(b)) Send(b, "Update");
            }
            foreach (var c in coroutines.ToList())
            {
                if (!coroutines.Contains(c)) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                else if (_frame > c.frame && Time.time >= c.wakeAt) Step(c);
            }
            foreach (var o in pendingDestroy.ToList()) Kill(o);
            pendingDestroy.Clear();
            Input.EndFrame();
            _frame++;
            Time.time += Time.deltaTime;
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Time.deltaTime); i > 0; i--) RunFrame();
        }

        /// <summary>Destroys every object at once, so that a new scene starts empty.</summary>
        public static void Clear()
        {
            foreach (var g in GameObject.all.ToList()) Kill(g);
            pendingDestroy.Clear();
            coroutines.Clear();
        }

        static bool Runs(MonoBehaviour b) => b.enabled && b.gameObject.activeInHierarchy;

        static void Send(Component c, string message) =>
            c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);

        /// <summary>
        /// Only WaitForSeconds delays a step here. Anything else yielded, such as another
        /// Coroutine, waits one frame, where Unity would wait for that coroutine to finish.
        /// </summary>
        internal static void Step(Coroutine c)
        {
            c.frame = _frame;
            if (!c.routine.MoveNext()) coroutines.Remove(c);
            else c.wakeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        /// <summary>Awake, once, for every component of the tree that is active in the hierarchy.</summary>
        internal static void Awaken(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.components.ToList())
            {
                if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            }
            foreach (var child in g.transform.children.ToList()) Awaken(child.gameObject);
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            o.destroyed = true;
            if (o is Component c) { c.gameObject.components.Remove(c); return; }
            var g = (GameObject)o;
            foreach (var child in g.transform.children.ToList()) Kill(child.gameObject);
            // Nothing is sent on destroy or deactivation here; Unity also sends OnDisable and
            // OnDestroy.
            g.components.ForEach(k => k.destroyed = true);
            GameObject.all.Remove(g);
            g.transform.parent?.children.Remove(g.transform);
        }

        /// <summary>
        /// Instantiate: clones the original's whole tree with every component, copies the serialized
        /// fields with references into the tree pointing at the clones, then sends Awake.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, Vector3? position)
        {
            var source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component)) CopyFields(pair.Key, pair.Value, map);
            root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            Awaken(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name) { active = source.active };
            map[source] = g;
            foreach (var c in source.components)
            {
                map[c] = c is Transform ? g.transform : g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (var child in source.transform.children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(g.transform, false);
            }
            return g;
        }

        static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            for (var t = source.GetType(); t != null; t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Lists and plain classes held in such fields are shared with the clone here,
                    // where Unity gives the clone its own copies.
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        f.SetValue(target, Remap(f.GetValue(source), map));
                    }
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var clone)) return clone;
            if (!(value is Array a)) return value;
            var copy = (Array)a.Clone();
            for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
            return copy;
        }
    }
}
