using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Base of the play tests: builds what the unwritten play scenes hold around their scripts (the
/// main camera, the ball, MainGameUI, the scene script), each null reference field bound to a blank
/// child of its type.
/// </summary>
public abstract class PlayScene : GameTest
{
    // Components that the bound script reads from its own object.
    private static readonly Dictionary<Type, Type> s_Companion = new Dictionary<Type, Type>
    {
        [typeof(RemoteImage)] = typeof(Image),
        [typeof(ScoreBonus)] = typeof(Text),
        [typeof(CompetitorController)] = typeof(Animation),
    };

    /// <summary>
    /// Gives each null public or serialized reference field a child carrying the field's type (its
    /// own fields bound the same way), and each null list or array an empty one. Fields of the
    /// skipped types stay null.
    /// </summary>
    protected static T Bind<T>(T script, params Type[] skip) where T : Component
    {
        for (Type t = script.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(script);
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || Array.IndexOf(skip, ft) >= 0
                    || (value is UnityEngine.Object o ? o != null : value != null)) continue;
                if (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(script, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft));
                else if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                {
                    var child = new GameObject(f.Name);
                    child.transform.SetParent(script.transform, false);
                    if (ft == typeof(GameObject)) { f.SetValue(script, child); continue; }
                    if (s_Companion.TryGetValue(ft, out Type companion)) child.AddComponent(companion);
                    Component c = child.AddComponent(ft);
                    if (c is MonoBehaviour && ft.Assembly == typeof(MainGameUI).Assembly) Bind(c, skip);
                    f.SetValue(script, c);
                }
            }
        return script;
    }

    protected static MainGameUI BuildMainGameUI() => Bind(new GameObject("MainGameUI").AddComponent<MainGameUI>());

    /// <summary>The ball: tagged Ball, a dynamic body and a circle, BallController with the shipped shadow.</summary>
    protected static BallController BuildBall(Vector3 position, float gravityScale = 6f)
    {
        var ball = new GameObject("Ball") { tag = GameTags.Ball };
        ball.transform.position = position;
        ball.AddComponent<Rigidbody2D>().gravityScale = gravityScale;
        ball.AddComponent<CircleCollider2D>().radius = 0.4f;
        var controller = ball.AddComponent<BallController>();
        controller.m_PrefBallShadow = Resources.Load<GameObject>("Prefabs/GamePlay/balls/BallShadow");
        return controller;
    }

    /// <summary>
    /// Presses a home play button (on a home script that has not started), runs frames until the
    /// play scene is loaded, then builds it: camera, ball, the scene script tagged ScoreManager on
    /// a game-over trigger, MainGameUI, the hit listener tagged DunkHitListener, and the current
    /// hoop from the shipped prefab at hoopPosition. 'setup' sets the scene's own data before it
    /// starts.
    /// </summary>
    protected static T Open<T>(Action<SceneHome> playButton, string hoopPrefab, Vector3 hoopPosition, Action<T> setup = null) where T : MonoBehaviour
    {
        var home = new GameObject(SceneConfig.SCENE_HOME);
        home.SetActive(false);
        playButton(home.AddComponent<SceneHome>());
        string sceneName = typeof(T).Name.Substring("Scene".Length);
        RunUntil(() => SceneManager.GetActiveScene().name == sceneName);

        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        BuildBall(hoopPosition);
        var root = new GameObject(sceneName) { tag = GameTags.ScoreManager };
        root.SetActive(false);
        var gameOverZone = root.AddComponent<BoxCollider2D>();
        gameOverZone.isTrigger = true;
        gameOverZone.size = new Vector2(40, 2);
        T scene = root.AddComponent<T>();
        FieldInfo hoopField = typeof(T).GetField("m_CurrentBasket");
        GameObject hoop = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(hoopPrefab));
        hoop.transform.position = hoopPosition;
        hoopField.SetValue(scene, hoop.GetComponent(hoopField.FieldType));
        typeof(T).GetField("m_MainGameUI").SetValue(scene, BuildMainGameUI());
        typeof(T).GetField("mPrefLife").SetValue(scene, Resources.Load<LifeController>("Prefabs/GamePlay/Life"));
        Bind(scene, typeof(BasketDunkShoot), typeof(BasketDunkLine));
        ((Component)typeof(T).GetField("m_DunkHitListener").GetValue(scene)).tag = GameTags.DunkHitListener;
        setup?.Invoke(scene);
        root.SetActive(true);
        EngineLoop.Step();
        return scene;
    }

    /// <summary>The screen pixel that the main camera shows at a world point.</summary>
    protected static Vector3 ToScreen(Vector3 world)
    {
        Camera cam = Camera.main;
        Vector3 local = world - cam.transform.position;
        float halfHeight = cam.orthographicSize;
        return new Vector3((local.x / (halfHeight * cam.aspect) + 1f) / 2f * Screen.width, (local.y / halfHeight + 1f) / 2f * Screen.height, 0);
    }
}
