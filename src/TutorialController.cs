/*
 * Adds a tutorial on top of the drop mode scene by listening to its next-ball and score events.
 * While the tutorial flag is on, FixedUpdate freezes each new ball once it nearly stops without
 * rising, then shows a tap hint, enables touch and sets a delay before the next ball. Each score
 * advances a step with a short praise guide. After three scores the flag is cleared, the game
 * starts and this object destroys itself, and OnDestroy unsubscribes and sets the delay back to
 * zero.
 */
using UnityEngine;

public class TutorialController : MonoBehaviour
{
    private Rigidbody2D m_BallRB, m_Rope;
    public MainGameUI m_MainGameUI;
    private bool m_WaitTut, m_CanPause;
    private int m_Step;
    public SceneModeDrop m_SceneHanging;
    public float m_TimeWaitNextStep = 2f;

    private void Start()
    {
        m_SceneHanging.m_OnNextBall += OnNextBall;
        m_SceneHanging.m_OnGetScore += OnGetScore;
        m_MainGameUI.m_TouchTrigger.SetActive(false);

        m_MainGameUI.HideGuide(false);
    }

    private void OnNextBall(BallHangingController ballHanging)
    {
        m_BallRB = ballHanging.m_BallController.GetComponent<Rigidbody2D>();
        m_Rope = ballHanging.m_Rope.GetComponent<Rigidbody2D>();
        m_WaitTut = ApplicationConfig.getInstance().m_IsTutorial;

        m_CanPause = false;
        if (m_WaitTut)
        {
            // FixedUpdate cannot freeze the new ball during its first 0.1 s.
            Invoke("CanPause", 0.1f);
        }
    }

    private void OnGetScore(int score)
    {
        m_Step += 1;
        m_MainGameUI.HideGuide(false);
        Invoke("NextStep", 0.1f);
        m_MainGameUI.m_TouchTrigger.SetActive(false);
    }

    private void NextStep()
    {
        // Steps 1 and 2 show NICE and COOL. Guides last 70% of the wait, e.g. 1.4 s with the
        // default 2 s.
        if (m_Step >= 3)
        {
            ApplicationConfig.getInstance().m_IsTutorial = false;
            m_MainGameUI.AnimStartGame();
            m_MainGameUI.ShowGuide("SO EASY. PLAY NOW !", 0.7f * m_TimeWaitNextStep, true);
            Destroy(gameObject, m_TimeWaitNextStep);
            m_MainGameUI.m_TouchTrigger.SetActive(true);
        }
        else
        {

            string desc = "COOL";
            if (m_Step == 1) desc = "NICE";
            if (m_Step == 2) desc = "COOL";
            if (m_Step == 3) desc = "PERFECT";
            m_MainGameUI.ShowGuide(desc, 0.7f * m_TimeWaitNextStep, true);
        }
    }

    private void CanPause()
    {
        m_CanPause = true;
    }

    private void FixedUpdate()
    {
        if (!m_WaitTut) return;
        if (!m_CanPause) return;

        if (ApplicationConfig.getInstance().m_IsTutorial)
        {
            // Freezes the ball and rope when speed is at most 0.5 and the ball is not rising;
            // clearing m_WaitTut makes this happen once per ball.
            if (m_BallRB.velocity.magnitude <= 0.5f)
            {
                if (m_BallRB.velocity.y <= 0)
                {
                    m_WaitTut = false;
                    m_BallRB.simulated = false;
                    m_Rope.simulated = false;
                    m_MainGameUI.ShowGuide("TAP TO DUNK", 0f, true);

                    m_SceneHanging.m_DelayNextBall = m_TimeWaitNextStep;
                    m_MainGameUI.m_TouchTrigger.SetActive(true);
                }
            }
        }
    }

    private void OnDestroy()
    {
        m_SceneHanging.m_OnNextBall -= OnNextBall;
        m_SceneHanging.m_OnGetScore -= OnGetScore;
        m_SceneHanging.m_DelayNextBall = 0f;
    }
}
