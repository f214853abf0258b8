/*
 * Level select screen. The back button returns home through SceneConfig, while the next, previous
 * and level-click handlers do nothing. mCurrentChap starts at chapter 1.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SceneLevelSelect : MonoBehaviour
{
	public Text mLbStarCount;
	public Text mLbLevelCount;

	public Button mBtnNext;
	public Button mBtnPrev;

	public int mCurrentChap = 1;
	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void OnClickBack()
	{
        SceneConfig.getInstance().DoGoHome(true,true);
    }

	public void OnClickNext()
	{
					
	}

	public void OnClickPrev()
	{

	}

	public void OnClickLevel(LevelItemController item)
	{
	}
}
