using UnityEngine;

/// <summary>
/// One leaderboard tab: fills its rows from the ranks of its game mode and its own row from the
/// player's rank, now from the cache and again whenever RankManager loads that mode.
/// </summary>
public class UILeaderBoardController : MonoBehaviour
{
    public int m_GameMode;
    public ItemRankController[] m_ListItem;
    public ItemRankController m_MyRank;

    void Start()
    {
        RankManager.getInstance().m_OnLoadRankSuccess += OnLoadRankSuccess;
        UpdateUI();
    }

    void OnDestroy()
    {
        RankManager.getInstance().m_OnLoadRankSuccess -= OnLoadRankSuccess;
    }

    private void OnLoadRankSuccess(int gameMode)
    {
        if (gameMode == m_GameMode)
        {
            UpdateUI();
        }
    }

    public void UpdateUI()
    {
        var listRank = RankManager.getInstance().m_ListRank[m_GameMode];
        for (int i = 0; i < m_ListItem.Length; i++)
        {
            m_ListItem[i].UpdateUI(i < listRank.Count ? listRank[i] : null);
        }
        m_MyRank.UpdateUI(RankManager.getInstance().GetMyRank(m_GameMode));
    }
}
