/// <summary>
/// Names the sound effects and builds their load path by prefixing "Sound/", so "coin" becomes
/// "Sound/coin".
/// </summary>
public class SoundConfig {

    public static string sfx_coin = "coin";
    public static string sfx_click = "click";
    public static string sfx_score = "score";
    public static string sfx_score_combo = "score_combo";
    public static string sfx_jump = "jump";
    public static string sfx_collision= "collision";
    public static string sfx_thunder= "thunder";

    public static string GetSoundPath(string soundName) {
        return "Sound/" + soundName;
    }

}
