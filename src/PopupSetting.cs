/*
 * Settings popup kept as one persistent instance and loaded from a prefab on the first getInstance
 * call. Show turns its panels on and syncs the sound and vibrate toggles from GameConfig. Each
 * toggle change writes its new state back to GameConfig through listeners added in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupSetting : MonoBehaviour {
    public Toggle m_CbSound;
    public Toggle m_CbVibrate;
    public GameObject m_PopupBG;
    public GameObject m_LayoutBG;

    public static PopupSetting instance;

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    public static PopupSetting getInstance()
    {
        if (instance == null)
        {
            GameObject o = Instantiate(Resources.Load<GameObject>("Prefabs/UI/PopupSetting"));
            o.name = "PopupSetting";
            instance = o.GetComponent<PopupSetting>();
        }
        return instance;
    }

    void Start()
    {
        // The listeners ignore the passed value and read isOn from the toggle itself.
        m_CbSound.onValueChanged.AddListener((bool isOn) =>
        {
            OnSoundChange();
        });
        m_CbVibrate.onValueChanged.AddListener((bool isOn) =>
        {
            OnVibrateChange();
        });
    }
    public void Show()
    {
        m_PopupBG.gameObject.SetActive(true);
        m_LayoutBG.gameObject.SetActive(true);
        UpdateUI();
    }

    public void Hide()
    {
        m_PopupBG.gameObject.SetActive(false);
        m_LayoutBG.gameObject.SetActive(false);
    }

    private void UpdateUI()
    {
        // Setting isOn fires onValueChanged when the value differs, so the listeners write the
        // same value straight back to GameConfig.
        m_CbSound.isOn = GameConfig.GetSoundOn();
        m_CbVibrate.isOn = GameConfig.GetVibrateOn();
    }

    private void OnSoundChange()
    {
        GameConfig.SetSoundOn(m_CbSound.isOn);
    }

    private void OnVibrateChange()
    {
        GameConfig.SetVibrateOn(m_CbVibrate.isOn);
    }
}
