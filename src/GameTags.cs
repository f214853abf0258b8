/// <summary>
/// Tag names set on the game objects; each equals its name.
/// </summary>
public class GameTags
{
    public const string Ball = "Ball";
    public const string BallInactive = "BallInactive";
    public const string DunkHitListener = "DunkHitListener";
    public const string ScoreManager = "ScoreManager";
    public const string BasketBoard = "BasketBoard";
    public const string DestroyBall = "DestroyBall";
}
