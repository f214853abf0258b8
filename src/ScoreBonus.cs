/*
 * Animates a floating "+N" score label in the game scene. Each ShowScoreBonus call resets the
 * label to its start spot at half size, fades it in, moves it up and doubles its scale. When the
 * move ends, it fades the label out and deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Use in scene game
/// </summary>
public class ScoreBonus : MonoBehaviour
{
    private Text m_LbScore;
    private Vector3 m_OriginPos;
    private int m_Score = 1;
    private float m_SpeedShow = 300.0f;
    private float m_TimeWait = 0.5f;
    private float m_TimeFade = 0.5f;
    private float m_DistanceMove = 60.0f;
    // Use this for initialization
    void Start ()
    {
        // Caches the label and its start position, then hides it until a real score arrives.
        m_LbScore = GetComponent<Text>();
        m_OriginPos = transform.position;
        ShowScoreBonus(0);
    }


    // Hiển thị animation điểm thưởng
    public void ShowScoreBonus(int score)
    {
        if (score == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        m_Score = score;
        m_LbScore.text = "+" + m_Score;
        transform.position = m_OriginPos;
        transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        // The move takes 60 / 300 = 0.2 s at its speed, so the fade-in and the scale from 0.5 to
        // 1.0 end with it.
        float timeShow = m_DistanceMove / m_SpeedShow;
        // Hiệu ứng opacity 0-> 1
        iTween.FadeTo(gameObject, 1.0f, timeShow);

        // Hiệu ứng move
        Vector3 posMove = transform.position + new Vector3(0, m_DistanceMove, 0);
        // iTween calls OnMoveComplete on this object by name when the move finishes.
        iTween.MoveTo(gameObject, 
            iTween.Hash("position", posMove, "speed", m_SpeedShow,
            "easeType", iTween.EaseType.easeOutExpo, "oncomplete", "OnMoveComplete"));
        // Hiệu ứng scale
        iTween.ScaleBy(gameObject, new Vector3(2, 2, 2), timeShow);

    }

    private void OnMoveComplete()
    {
        iTween.FadeTo(gameObject, 0.0f, m_TimeFade);
        // Deactivates 1.0 s after the move ends: 0.5 s of fade plus 0.5 s of wait.
        Invoke("OnAnimFinish", m_TimeFade + m_TimeWait);
    }

    private void OnAnimFinish()
    {
        gameObject.SetActive(false);
    }
}
