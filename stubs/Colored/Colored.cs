// Stand-in for the Colored/Colors string helper: wraps a log message in a rich-text colour tag.
public enum Colors { green }

public static class ColoredExtension
{
    /// <summary>"text" becomes "&lt;color=green&gt;text&lt;/color&gt;".</summary>
    public static string Colored(this string message, Colors color)
    {
        return "<color=" + color + ">" + message + "</color>";
    }
}
