using UnityEngine;

/// <summary>
/// Plays the game's sounds by name (see SoundConfig) on one AudioSource, while sound is on.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    private AudioSource m_AudioSource;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        m_AudioSource = gameObject.AddComponent<AudioSource>();
    }

    public static SoundManager getInstance()
    {
        if (instance == null)
        {
            GameObject go = new GameObject();
            go.name = "SoundManager";
            instance = go.AddComponent<SoundManager>();
        }

        return instance;
    }

    /// <summary>
    /// Plays the clip once when sound is on; a missing clip plays nothing.
    /// </summary>
    public void PlaySound(string soundName)
    {
        if (!GameConfig.GetSoundOn())
        {
            return;
        }

        AudioClip clip = Resources.Load<AudioClip>(SoundConfig.GetSoundPath(soundName));
        if (clip != null)
        {
            m_AudioSource.PlayOneShot(clip);
        }
    }
}
