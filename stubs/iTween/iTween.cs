// Stand-in for iTween: MoveTo, ScaleTo, ScaleBy and FadeTo tweens that run as a component on the target.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each call adds an iTween component to the target; its Update moves the value on by
/// Time.deltaTime (so it waits while the target is inactive and goes with it when destroyed),
/// then the component removes itself and sends the "oncomplete" message to the target (or to
/// "oncompletetarget"). A new tween of the same kind on a target replaces the running one. A
/// tween of no time and no delay is applied at once. The default ease is easeOutExpo.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType { easeOutExpo, easeInOutBack }

    private enum Kind { Move, Scale, Fade }

    private Kind m_Kind;
    private float m_Time;
    private float m_Speed;
    private float m_Delay;
    private EaseType m_Ease;
    private Vector3 m_To;
    private Transform m_ToTransform;
    private bool m_ScaleBy;
    private float m_Alpha;
    private string m_OnComplete;
    private GameObject m_OnCompleteTarget;

    private bool m_Running;
    private bool m_Captured;
    private bool m_Done;
    private float m_Elapsed;
    private Vector3 m_From;
    private SpriteRenderer[] m_Sprites;
    private float[] m_SpriteFrom;
    private Graphic[] m_Graphics;
    private float[] m_GraphicFrom;

    /// <summary>Key/value pairs (keys case-insensitive) for the Hashtable forms.</summary>
    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(System.StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>Moves the world position to <paramref name="position"/>.</summary>
    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    /// <summary>
    /// Keys: "position" (Vector3 or Transform), "time" or "speed" (units per second), "delay",
    /// "easeType" (EaseType or its name), "oncomplete", "oncompletetarget".
    /// </summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, Kind.Move, args);
        if (t == null)
        {
            return;
        }
        object pos = args["position"];
        if (pos is Transform)
        {
            t.m_ToTransform = (Transform)pos;
        }
        else if (pos is Vector3)
        {
            t.m_To = (Vector3)pos;
        }
        else
        {
            t.m_To = target.transform.position;
        }
        t.Begin();
    }

    /// <summary>Scales the local scale to <paramref name="scale"/>.</summary>
    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        iTween t = Launch(target, Kind.Scale, Hash("time", time));
        if (t != null)
        {
            t.m_To = scale;
            t.Begin();
        }
    }

    /// <summary>Multiplies the local scale by <paramref name="amount"/>, axis by axis.</summary>
    public static void ScaleBy(GameObject target, Vector3 amount, float time)
    {
        iTween t = Launch(target, Kind.Scale, Hash("time", time));
        if (t != null)
        {
            t.m_To = amount;
            t.m_ScaleBy = true;
            t.Begin();
        }
    }

    /// <summary>Fades the alpha of the sprites and UI graphics of the target and its children.</summary>
    public static void FadeTo(GameObject target, float alpha, float time)
    {
        iTween t = Launch(target, Kind.Fade, Hash("time", time));
        if (t != null)
        {
            t.m_Alpha = alpha;
            t.Begin();
        }
    }

    private static iTween Launch(GameObject target, Kind kind, Hashtable args)
    {
        if (target == null)
        {
            return null;
        }
        foreach (iTween old in target.GetComponents<iTween>())
        {
            if (old.m_Running && old.m_Kind == kind)
            {
                old.Stop();
            }
        }
        iTween t = target.AddComponent<iTween>();
        t.m_Kind = kind;
        t.m_Time = Number(args["time"], 1f);
        t.m_Speed = Number(args["speed"], 0f);
        t.m_Delay = Number(args["delay"], 0f);
        object ease = args["easetype"];
        t.m_Ease = ease is EaseType ? (EaseType)ease
            : ease is string ? (EaseType)System.Enum.Parse(typeof(EaseType), (string)ease, true)
            : EaseType.easeOutExpo;
        t.m_OnComplete = args["oncomplete"] as string;
        t.m_OnCompleteTarget = args["oncompletetarget"] as GameObject;
        return t;
    }

    private static float Number(object value, float fallback)
    {
        return value is System.IConvertible && !(value is string)
            ? System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture)
            : fallback;
    }

    private void Begin()
    {
        m_Running = true;
        if (m_Delay <= 0 && m_Time <= 0 && m_Speed <= 0)
        {
            Capture();
            Finish();
        }
    }

    private void Stop()
    {
        m_Running = false;
        m_Done = true;
        Destroy(this);
    }

    private void Update()
    {
        if (!m_Running || m_Done)
        {
            return;
        }
        float dt = Time.deltaTime;
        if (m_Delay > 0)
        {
            m_Delay -= dt;
            if (m_Delay > 0)
            {
                return;
            }
            dt = -m_Delay;
        }
        if (!m_Captured)
        {
            Capture();
        }
        m_Elapsed += dt;
        if (m_Elapsed >= m_Time)
        {
            Finish();
            return;
        }
        Apply(Evaluate(m_Ease, m_Elapsed / m_Time));
    }

    /// <summary>Reads the start values (and the time from the speed).</summary>
    private void Capture()
    {
        m_Captured = true;
        switch (m_Kind)
        {
            case Kind.Move:
                m_From = transform.position;
                if (m_ToTransform != null)
                {
                    m_To = m_ToTransform.position;
                }
                if (m_Speed > 0)
                {
                    m_Time = Vector3.Distance(m_From, m_To) / m_Speed;
                }
                break;
            case Kind.Scale:
                m_From = transform.localScale;
                if (m_ScaleBy)
                {
                    m_To = Vector3.Scale(m_From, m_To);
                    m_ScaleBy = false;
                }
                break;
            case Kind.Fade:
                m_Sprites = GetComponentsInChildren<SpriteRenderer>();
                m_SpriteFrom = new float[m_Sprites.Length];
                for (int i = 0; i < m_Sprites.Length; i++)
                {
                    m_SpriteFrom[i] = m_Sprites[i].color.a;
                }
                m_Graphics = GetComponentsInChildren<Graphic>();
                m_GraphicFrom = new float[m_Graphics.Length];
                for (int i = 0; i < m_Graphics.Length; i++)
                {
                    m_GraphicFrom[i] = m_Graphics[i].color.a;
                }
                break;
        }
    }

    private void Apply(float f)
    {
        switch (m_Kind)
        {
            case Kind.Move:
                transform.position = m_From + (m_To - m_From) * f;
                break;
            case Kind.Scale:
                transform.localScale = m_From + (m_To - m_From) * f;
                break;
            case Kind.Fade:
                for (int i = 0; i < m_Sprites.Length; i++)
                {
                    if (m_Sprites[i] != null)
                    {
                        Color c = m_Sprites[i].color;
                        c.a = m_SpriteFrom[i] + (m_Alpha - m_SpriteFrom[i]) * f;
                        m_Sprites[i].color = c;
                    }
                }
                for (int i = 0; i < m_Graphics.Length; i++)
                {
                    if (m_Graphics[i] != null)
                    {
                        Color c = m_Graphics[i].color;
                        c.a = m_GraphicFrom[i] + (m_Alpha - m_GraphicFrom[i]) * f;
                        m_Graphics[i].color = c;
                    }
                }
                break;
        }
    }

    private void Finish()
    {
        Apply(1f);
        Stop();
        if (!string.IsNullOrEmpty(m_OnComplete))
        {
            GameObject receiver = m_OnCompleteTarget != null ? m_OnCompleteTarget : gameObject;
            receiver.SendMessage(m_OnComplete, SendMessageOptions.DontRequireReceiver);
        }
    }

    private static float Evaluate(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeInOutBack:
                const float s = 1.70158f * 1.525f;
                if (t < 0.5f)
                {
                    float a = 2f * t;
                    return a * a * ((s + 1f) * a - s) / 2f;
                }
                float b = 2f * t - 2f;
                return (b * b * ((s + 1f) * b + s) + 2f) / 2f;
            default:
                return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
        }
    }
}
