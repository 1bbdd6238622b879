// Stand-in for the Unity player itself, not part of Unity's API: the small player loop that calls the
// scripts, and what the host (the example and the tests) sets in place of the device and the scene files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>The length of one frame in seconds, before Time.timeScale.</summary>
        public static float frameStep = 0.02f;
        public static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        public static Vector3 acceleration;
        public static NetworkReachability internetReachability;
        public static string activeScene = "";
        /// <summary>Builds the named scene once the old one is gone, as Unity loads a scene file.</summary>
        public static Action<string> sceneBuilder;
        public static bool quit;

        internal static string pendingScene;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static float time, realtime;
        static int frameCount;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float scaledWake, realWake;
            public int frame;
        }

        /// <summary>One frame: a pending scene load, Start where it has not run, FixedUpdate, Update,
        /// the coroutines that are due, then LateUpdate.</summary>
        public static void Frame()
        {
            if (pendingScene != null)
            {
                LoadPendingScene();
            }
            frameCount++;
            time += Time.deltaTime;
            realtime += frameStep;
            MonoBehaviour[] scripts = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour script in scripts.Where(Runs).Where(s => !s.started).ToArray())
            {
                script.started = true;
                Send(script, "Start");
            }
            Call(scripts, "FixedUpdate");
            Call(scripts, "Update");
            foreach (Routine routine in routines.ToArray())
            {
                if (routine.frame < frameCount && time >= routine.scaledWake && realtime >= routine.realWake)
                {
                    Step(routine);
                }
            }
            Call(scripts, "LateUpdate");
        }

        /// <summary>Destroys every object and clears the stored state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToArray())
            {
                Destroy(o);
            }
            routines.Clear();
            PlayerPrefs.DeleteAll();
            keysHeld.Clear();
            acceleration = default;
            Time.timeScale = 1;
            quit = false;
            pendingScene = null;
            Advertisements.Advertisement.initialized = false;
        }

        static bool Runs(MonoBehaviour script) => !script.destroyed && script.enabled && script.gameObject.activeInHierarchy;

        static void Call(MonoBehaviour[] scripts, string method)
        {
            foreach (MonoBehaviour script in scripts)
            {
                if (Runs(script) && script.started)
                {
                    Send(script, method);
                }
            }
        }

        /// <summary>As in Unity, an exception in a script is printed and the loop goes on.</summary>
        internal static void Send(Component component, string method, params object[] args)
        {
            MethodInfo found = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                found?.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Step(routine);
            return new Coroutine();
        }

        /// <summary>Runs a coroutine to its next yield. WaitForSeconds counts scaled time, so it stalls
        /// while Time.timeScale is 0; WaitForSecondsRealtime counts unscaled time.</summary>
        static void Step(Routine routine)
        {
            routine.frame = frameCount;
            try
            {
                if (!routine.owner.destroyed && routine.body.MoveNext())
                {
                    routine.scaledWake = routine.body.Current is WaitForSeconds scaled ? time + scaled.seconds : 0;
                    routine.realWake = routine.body.Current is WaitForSecondsRealtime real ? realtime + real.seconds : 0;
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            routines.Remove(routine);
        }

        internal static void Destroy(Object target)
        {
            if (target is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    Destroy(child.gameObject);
                }
                gameObject.components.ForEach(c => c.destroyed = true);
                objects.Remove(gameObject);
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            target.destroyed = true;
        }

        /// <summary>Destroys every object that DontDestroyOnLoad does not keep, then has the host build the scene.</summary>
        static void LoadPendingScene()
        {
            string scene = pendingScene;
            pendingScene = null;
            foreach (GameObject o in objects.Where(o => !o.kept && o.transform.parent == null).ToArray())
            {
                Destroy(o);
            }
            activeScene = scene;
            Console.WriteLine("Scene loaded: " + scene);
            sceneBuilder?.Invoke(scene);
        }
    }
}
