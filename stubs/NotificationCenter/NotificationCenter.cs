// Stand-in for the NotificationCenter messaging helper: observers registered by name get that message sent to them.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One shared center. <see cref="PostNotification"/> sends the named message (SendMessage, no
/// argument) to every observer registered for that name; destroyed observers are dropped.
/// </summary>
public class NotificationCenter
{
    private static NotificationCenter s_DefaultCenter;

    private readonly Dictionary<string, List<Component>> m_Observers = new Dictionary<string, List<Component>>();

    public static NotificationCenter DefaultCenter
    {
        get
        {
            if (s_DefaultCenter == null)
            {
                s_DefaultCenter = new NotificationCenter();
            }
            return s_DefaultCenter;
        }
    }

    public void AddObserver(Component observer, string name)
    {
        if (observer == null || string.IsNullOrEmpty(name))
        {
            return;
        }
        List<Component> list;
        if (!m_Observers.TryGetValue(name, out list))
        {
            list = new List<Component>();
            m_Observers[name] = list;
        }
        if (!list.Contains(observer))
        {
            list.Add(observer);
        }
    }

    public void RemoveObserver(Component observer, string name)
    {
        List<Component> list;
        if (name != null && m_Observers.TryGetValue(name, out list))
        {
            list.Remove(observer);
        }
    }

    public void PostNotification(Component sender, string name)
    {
        List<Component> list;
        if (name == null || !m_Observers.TryGetValue(name, out list))
        {
            return;
        }
        list.RemoveAll(o => o == null);
        foreach (Component observer in list.ToArray())
        {
            if (observer != null)
            {
                observer.SendMessage(name, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
