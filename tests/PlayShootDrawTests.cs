using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Dunk shoot and draw (jobs 3 and 4) and the rules they rest on: the shoot score, the ink
/// bonus, the lives.</summary>
public class PlayShootDrawTests : PlayScene
{
    private const string HoopShoot = "Prefabs/GamePlay/DunkShoot/Basket/B_Normal";
    private const string HoopLine = "Prefabs/GamePlay/DunkLine/Basket/L_Normal";

    private static SceneModeDunkShoot OpenShoot() =>
        Open<SceneModeDunkShoot>(home => home.OnClickPlayDunkShoot(), HoopShoot, new Vector3(-2.5f, 3, 0));

    /// <summary>
    /// Waits for the ball to drop into the current hoop and holds it there with a press on the
    /// hoop while the next hoop drops in; returns where that one stops.
    /// </summary>
    private static Vector3 CatchBall(SceneModeDunkShoot scene)
    {
        RunUntil(() => scene.m_CurrentBasket.m_HasBall);
        Input.SetMouse(ToScreen(scene.m_CurrentBasket.transform.position), true);
        EngineLoop.Run(1.5f);
        return scene.m_TargetBasket.transform.position;
    }

    /// <summary>
    /// Drags from the hoop to the point opposite a shot that passes through 'through' after
    /// 'time' seconds of flight, and releases.
    /// </summary>
    private static void Shoot(SceneModeDunkShoot scene, Vector3 through, float time)
    {
        Vector3 hoop = scene.m_CurrentBasket.transform.position;
        Vector2 gravity = Physics2D.gravity * 6f;
        Vector3 velocity = Vector3.zero;
        for (int i = 0; i < 3; i++)
        {
            // the ball leaves from half a unit behind the hoop centre, opposite the shot
            Vector3 from = hoop - velocity.normalized * 0.5f;
            // each fixed step adds gravity before it moves the ball
            velocity = (through - from) / time - (Vector3)(gravity * ((time + Time.fixedDeltaTime) / 2f));
        }
        // a drag of d units shoots at 12.5 d units per second
        Input.SetMouse(ToScreen(hoop - velocity / 12.5f), true);
        EngineLoop.Step();
        EngineLoop.Step();
        Input.SetMouse(ToScreen(hoop - velocity / 12.5f), false);
        EngineLoop.Step();
    }

    [Fact]
    public void DunkShootDragAndReleaseThroughTheNextHoopScores()
    {
        SceneModeDunkShoot scene = OpenShoot();
        BasketDunkShoot target = scene.m_TargetBasket;
        Vector3 hoop = CatchBall(scene);
        Assert.True(hoop.x > 0 && hoop.y >= 9); // the other side, 6 to 8 higher
        Assert.Equal(hoop.y, scene.m_BounceLeft.transform.position.y); // the bounce detectors rise with it

        Shoot(scene, hoop, 1.1f);
        RunUntil(() => scene.m_MainGameUI.m_LbScore.text != "");

        Assert.Equal("3", scene.m_MainGameUI.m_LbScore.text); // 1, +2 for no edge
        Assert.Same(target, scene.m_CurrentBasket);
    }

    [Fact]
    public void OrbitingPlanetGoesOnFromWhereItStands()
    {
        var ring = Object.Instantiate(Resources.Load<OrbitanController>("Prefabs/GamePlay/DunkShoot/OrbitanController/O_Two"));
        ring.GetComponentInChildren<OrbitalSystem>().mStartAngle = 90; // the first planet above the centre
        EngineLoop.Step();
        EngineLoop.Step();
        Vector3 planet = ring.transform.Find("System/Planet1").localPosition;
        Assert.True(planet.y > 1.7f && planet.x < 0); // a little on, counter-clockwise
    }

    /// <summary>The draw scene, its current hoop 2 in from the right edge; drawing opens after 0.05 s.</summary>
    private static SceneModeDunkLine OpenDraw()
    {
        SceneModeDunkLine scene = Open<SceneModeDunkLine>(home => home.OnClickPlayDraw(), HoopLine, new Vector3(3, 12, 0), s =>
        {
            s.mSliderInk.maxValue = 100;
            // draw has no rank, so its UI shows no rival
            s.m_MainGameUI.m_You = s.m_MainGameUI.m_CurrentCompetitor = null;
        });
        EngineLoop.Run(0.1f);
        return scene;
    }

    /// <summary>Presses at the first screen point, drags through the others and releases.</summary>
    private static void Draw(params Vector3[] points)
    {
        foreach (Vector3 p in points)
        {
            Input.SetMouse(p, true);
            EngineLoop.Step();
        }
        Input.SetMouse(points[points.Length - 1], false);
        EngineLoop.Step();
    }

    [Fact]
    public void DrawALineSpendsInkThenTheBallDropsThroughTheNextHoop()
    {
        SceneModeDunkLine scene = OpenDraw();
        BasketDunkLine target = scene.m_TargetBasket;

        // 200 pixels of the 1920 high view of 21.3 units: 2.2 of the 10 units of ink, away from the ball
        Assert.Equal(new[] { scene.m_TargetPosY, scene.m_TargetPosY }, // bounds and bounce detectors follow the next hoop down
            new[] { scene.m_BounceLeft.transform.position.y, scene.m_BoundRight.transform.position.y });
        Draw(new Vector3(200, 600, 0), new Vector3(200, 700, 0), new Vector3(200, 800, 0));
        Assert.Equal("77%", scene.mLbInkPercent.text);
        RunUntil(() => scene.m_MainGameUI.m_LbScore.text != "");

        Assert.Equal("3", scene.m_MainGameUI.m_LbScore.text); // 1, +2 for more than 66% ink left
        Assert.Equal(3, target.transform.position.x); // 2 in from the edge, under the current hoop
    }

    [Fact]
    public void DrawGameOverReachesTheSummaryButtons()
    {
        SceneModeDunkLine scene = OpenDraw();
        scene.m_MainGameUI.CheckToShowGameOver();
        RunUntil(() => scene.m_MainGameUI.m_LayoutBtns.activeInHierarchy);
    }

    /// <summary>Keeps the ball still, as if resting on a rim, so only the rules act.</summary>
    private static void HoldBall() => Object.FindObjectOfType<BallController>().m_RigidBody.simulated = false;

    [Fact]
    public void ShootScoreIsOnePlusBouncesPlusBonusesForNoEdgeAndPerfectStreaks()
    {
        SceneModeDunkShoot scene = OpenShoot();
        HoldBall();
        Text score = scene.m_MainGameUI.m_LbScore;
        void Dunk(int bounces, bool edge)
        {
            for (int i = 0; i < bounces; i++) scene.OnBounce(Vector3.zero);
            if (edge) scene.OnCollisionWithEdge(Vector3.zero);
            scene.OnDunkHitted(10f);
            EngineLoop.Run(1f);
        }

        Dunk(2, false);
        Assert.Equal("11", score.text); // 1 + 2 bounces, +2 each, +2 no edge, +2 no edge after a bounce
        Dunk(1, true);
        Assert.Equal("15", score.text); // 1 + 1 bounce, +2 for it; the edge ends the streak
        Dunk(0, false);
        Dunk(0, false);
        Assert.Equal("23", score.text); // 3, then 3 + 2 for a streak of 2
        Dunk(0, false);
        Assert.Equal("29", score.text); // 3 + 3
        Assert.Equal("Perfect x3", scene.m_MainGameUI.m_LbPerfectCount.text);
    }

    [Fact]
    public void DrawScoresOnePlusOneFromAThirdOfInkLeftAndTwoFromTwoThirds()
    {
        SceneModeDunkLine scene = OpenDraw();
        HoldBall();
        void Dunk(float inkUsed)
        {
            scene.OnDrawLine(inkUsed);
            scene.OnDunkHitted(10f);
            EngineLoop.Run(1.6f);
        }

        Dunk(0.75f);
        Assert.Equal("1", scene.m_MainGameUI.m_LbScore.text); // 25% left
        Dunk(0.5f);
        Assert.Equal("3", scene.m_MainGameUI.m_LbScore.text); // 50% left: +1
        Dunk(0.25f);
        Dunk(0.25f);
        Assert.Equal("11", scene.m_MainGameUI.m_LbScore.text); // 75% left: +2, then +2 and a streak of 2
        Assert.Equal("100%", scene.mLbInkPercent.text); // the next hoop refills the ink
    }

    [Fact]
    public void ShootFallOrSixSecondDeadlineCostsALifeAndAPickUpGivesOne()
    {
        ApplicationConfig.getInstance().CF_NUMBER_LIFE_SHOOT = 2;
        SceneModeDunkShoot scene = OpenShoot();
        MainGameUI ui = scene.m_MainGameUI;
        CatchBall(scene);
        Shoot(scene, new Vector3(-5, 6, 0), 0.5f); // away from every hoop: it falls
        RunUntil(() => ui.m_LifeCount == 1);
        Assert.Equal("Miss...Try again !", ui.m_LbGuide.text);
        EngineLoop.Run(1.1f); // the next life puts the ball back on the hoop
        BallController ball = Object.FindObjectOfType<BallController>();
        Assert.Equal(scene.m_CurrentBasket.transform.position.x, ball.transform.position.x);

        LifeController life = Object.Instantiate(scene.mPrefLife);
        life.transform.position = ball.transform.position;
        EngineLoop.Step();
        Assert.Equal(2, ui.m_LifeCount);
        Assert.Equal("2", ui.m_LbSaveLifeCount.text);
        Assert.True(life == null);

        HoldBall();
        scene.OnStartShoot(); // a shot that neither scores nor falls
        EngineLoop.Run(5.9f);
        Assert.Equal(2, ui.m_LifeCount);
        EngineLoop.Run(0.2f);
        Assert.Equal(1, ui.m_LifeCount);
    }
}
