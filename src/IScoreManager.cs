/// <summary>
/// Marks the component on the object tagged ScoreManager that the hoops look up.
/// </summary>
public interface IScoreManager
{
}
