// The console player: the engine host's part of starting the game (filled in by the launch work).
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
