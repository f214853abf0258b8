// The console player: the engine host's part of starting the game. It runs the frame loop in real
// time, loads the first scene, builds each loaded scene's root, and reads typed commands.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Assembly that holds the game's scene scripts. BuildSceneRoot looks up scene scripts here,
    /// and FindType searches it first.
    /// </summary>
    private static readonly Assembly s_Game = typeof(SceneSplash).Assembly;
    /// <summary>
    /// Fixed step passed to EngineLoop.Step on every frame, whatever the real elapsed time. The
    /// loop sleeps after each step to keep the game on wall-clock pace.
    /// </summary>
    private const float FrameTime = 1f / 60f;

    public static int Main(string[] args)
    {
        // DefaultThreadCurrentCulture covers threads created later, such as the console reader.
        // The thread already running needs its own setting on the next line. With the invariant
        // culture, "0.5" parses the same on every machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        // Subscribed before the first LoadScene so that the first scene also gets its camera and
        // root.
        SceneManager.sceneLoaded += (scene, mode) => BuildSceneRoot(scene.name);
        SceneManager.LoadScene(args.Length > 0 ? args[0] : "SceneSplash");

        // Console.ReadLine blocks, so a background thread feeds typed lines into this queue and
        // the frame loop never stalls. When input ends, "quit" is queued so that piped command
        // scripts stop the player. IsBackground lets the process exit while ReadLine is still
        // blocked.
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = System.Diagnostics.Stopwatch.StartNew();
        // next is the scheduled time of the coming frame in seconds since start. waitUntil is the
        // time before which no command is taken.
        double next = 0, waitUntil = 0;
        while (true)
        {
            EngineLoop.Step(FrameTime);
            // next grows by exactly 1/60 per frame, so after 3 frames it is 0.05. If elapsed time
            // is then 0.03, the loop sleeps 0.02. If a frame ran late, sleep is negative and
            // frames run back to back until they catch up.
            next += FrameTime;
            double sleep = next - clock.Elapsed.TotalSeconds;
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
            // At most one command is taken per frame. While a wait is running, commands stay
            // queued but frames keep stepping.
            if (clock.Elapsed.TotalSeconds < waitUntil || !commands.TryTake(out string command)) continue;
            Console.WriteLine("> " + command);
            // Splitting into at most 3 parts keeps the arguments whole. For example, "call
            // Type.Method 1 2" gives "call", "Type.Method" and "1 2".
            string[] parts = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) continue;
            // Any exception from parsing or from the invoked game code is caught below. It is
            // printed, unwrapped from TargetInvocationException, and the loop goes on.
            try
            {
                switch (parts[0])
                {
                    case "quit": return 0;
                    // "wait 2" delays the next command by 2 seconds of real time.
                    case "wait": waitUntil = clock.Elapsed.TotalSeconds + double.Parse(parts[1], CultureInfo.InvariantCulture); break;
                    case "show": Show(); break;
                    case "call": Call(parts[1], parts.Length > 2 ? parts[2] : null); break;
                    case "set": Set(parts[1], parts[2]); break;
                    default: Console.WriteLine("commands: call Type.Method [args] | set Type.field[.member] value | wait SECONDS | show | quit"); break;
                }
            }
            catch (Exception e) { Console.WriteLine("error: " + (e is TargetInvocationException t ? t.InnerException : e).Message); }
        }
    }

    /// <summary>Scenes are not written: a main camera, and the root carries the scene's script (SceneHome; ModeJump gives
    /// SceneModeJump), and each of its own null reference fields gets a blank placeholder child.</summary>
    private static void BuildSceneRoot(string sceneName)
    {
        // "ModeJump" looks up SceneModeJump, while "SceneHome" stays as it is.
        string scriptName = sceneName.StartsWith("Scene") ? sceneName : "Scene" + sceneName;
        // The name is used as a full type name, so only a script outside any namespace matches.
        Type script = s_Game.GetType(scriptName);
        // like a new Unity scene, each scene has its main camera
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var root = new GameObject(sceneName);
        if (script == null) { Console.WriteLine("player: no script " + scriptName); return; }
        // The root is kept inactive while the component is added and its fields are filled. Awake
        // and OnEnable then run only at SetActive(true), when the placeholders are already in
        // place.
        root.SetActive(false);
        Component component = root.AddComponent(script);
        // DeclaredOnly skips inherited fields.
        foreach (FieldInfo f in script.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            // A field is skipped unless it is public or marked SerializeField. Readonly fields are
            // always skipped.
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.IsInitOnly) continue;
            Type t = f.FieldType;
            object value = f.GetValue(component);
            // For arrays of engine objects, each null slot gets a placeholder named after the
            // field plus its index, such as m_Btn0. A null array becomes an empty one and so gets
            // no placeholders.
            if (t.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType()))
            {
                var array = (Array)value ?? Array.CreateInstance(t.GetElementType(), 0);
                for (int i = 0; i < array.Length; i++)
                    if (array.GetValue(i) == null) array.SetValue(Placeholder(root, f.Name + i, t.GetElementType()), i);
                f.SetValue(component, array);
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && value == null)
                f.SetValue(component, Activator.CreateInstance(t));
            else if (typeof(UnityEngine.Object).IsAssignableFrom(t) && (UnityEngine.Object)value == null)
            {
                object p = Placeholder(root, f.Name, t);
                // Placeholder gives null for types it cannot build, and the field is then left
                // null.
                if (p != null) f.SetValue(component, p);
            }
        }
        root.SetActive(true);
    }

    /// <summary>
    /// A Sprite placeholder is a 1x1 texture with no child object. Types that are abstract, or that
    /// are neither GameObject nor a component, give null. Anything else becomes a new child of the
    /// root. A Transform field gets the child's own transform, since every GameObject already has
    /// one.
    /// </summary>
    private static object Placeholder(GameObject root, string name, Type type)
    {
        if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        if (!(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || type.IsAbstract) return null;
        var child = new GameObject(name);
        child.transform.SetParent(root.transform, false);
        if (type == typeof(GameObject)) return child;
        if (type == typeof(Transform)) return child.transform;
        return child.AddComponent(type);
    }

    /// <summary>
    /// The game assembly is searched by full name first. The engine assembly is then searched by
    /// short name, and the first match wins.
    /// </summary>
    private static Type FindType(string name) =>
        s_Game.GetType(name) ?? typeof(GameObject).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);

    /// <summary>
    /// Gives null when no object of the type is found. When several exist, the last one returned by
    /// FindObjectsOfType is used.
    /// </summary>
    private static object Live(Type type) => UnityEngine.Object.FindObjectsOfType(type).LastOrDefault();

    private static void Call(string target, string argText)
    {
        int dot = target.LastIndexOf('.');
        Type type = FindType(target.Substring(0, dot)) ?? throw new Exception("no type " + target.Substring(0, dot));
        string[] args = argText == null ? new string[0] : argText.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The first public method with the right name that accepts this many arguments is chosen,
        // so overloads go by declaration order, not argument types. For example, Foo(int a, int b
        // = 2) matches both "call X.Foo 1" and "call X.Foo 1 5".
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == target.Substring(dot + 1) && m.GetParameters().Count(p => !p.HasDefaultValue) <= args.Length && m.GetParameters().Length >= args.Length)
            ?? throw new Exception("no method " + target);
        object instance = method.IsStatic ? null : Live(type) ?? throw new Exception("no live " + type.Name);
        ParameterInfo[] ps = method.GetParameters();
        // Trailing parameters that were not given take their default values.
        object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        object result = method.Invoke(instance, values);
        // An IEnumerator result from an instance method is started as a coroutine on that object.
        // Any other non-void result is printed.
        if (result is IEnumerator routine && instance is MonoBehaviour mb) mb.StartCoroutine(routine);
        else if (method.ReturnType != typeof(void)) Console.WriteLine("= " + result);
    }

    /// <summary>
    /// A target such as "Type.field.member" starts at the live object of Type and walks each named
    /// member. Only the last member in the path is assigned.
    /// </summary>
    private static void Set(string target, string valueText)
    {
        string[] path = target.Split('.');
        Type type = FindType(path[0]) ?? throw new Exception("no type " + path[0]);
        object owner = Live(type) ?? throw new Exception("no live " + type.Name);
        for (int i = 1; i < path.Length; i++)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            // Public and private instance members are searched. A field is preferred over a
            // property of the same name.
            FieldInfo f = owner.GetType().GetField(path[i], all);
            PropertyInfo p = f == null ? owner.GetType().GetProperty(path[i], all) : null;
            if (f == null && p == null) throw new Exception("no member " + path[i]);
            Type memberType = f?.FieldType ?? p.PropertyType;
            if (i == path.Length - 1)
            {
                object v = Convert(valueText, memberType);
                if (f != null) f.SetValue(owner, v); else p.SetValue(owner, v);
            }
            else owner = f != null ? f.GetValue(owner) : p.GetValue(owner);
        }
    }

    /// <summary>
    /// Enum names ignore case. Other types go through ChangeType with the invariant culture, so
    /// "0.5" becomes a float and "true" a bool.
    /// </summary>
    private static object Convert(string text, Type type)
    {
        if (type == typeof(string)) return text;
        if (type.IsEnum) return Enum.Parse(type, text, true);
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The active scene and each active object with its text, image, toggle or slider state.</summary>
    private static void Show()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
        {
            // Objects that are hidden, or that sit under a hidden root, are left out of the
            // listing.
            if (go.hideFlags != HideFlags.None || go.transform.root.gameObject.hideFlags != HideFlags.None) continue;
            var states = new List<string>();
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case UnityEngine.UI.Text text: states.Add($"text \"{text.text}\""); break;
                    // overrideSprite takes precedence over sprite. The fill is printed with up to
                    // two decimals, so 0.5 shows as "0.5".
                    case UnityEngine.UI.Image image: states.Add($"image {(image.overrideSprite ?? image.sprite)?.name ?? "none"} fill {image.fillAmount:0.##}"); break;
                    case UnityEngine.UI.Toggle toggle: states.Add($"toggle {(toggle.isOn ? "on" : "off")}"); break;
                    case UnityEngine.UI.Slider slider: states.Add($"slider {slider.value:0.##}"); break;
                }
            }
            string path = go.name;
            // The path is built from the parents upward, such as "Home/Panel/Button".
            for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
            Console.WriteLine("  " + path + (states.Count > 0 ? "  [" + string.Join(", ", states) + "]" : ""));
        }
    }
}
