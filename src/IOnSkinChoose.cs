/// <summary>
/// Told when a skin item in the list is chosen.
/// </summary>
public interface IOnSkinChoose
{
    void OnSkinChoose(ItemSkinController item);
}
