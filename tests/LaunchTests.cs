using Xunit;

public class LaunchTests : GameTest
{
    [Fact]
    public void Placeholder() { }
}
