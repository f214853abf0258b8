/*
 * Shows one entry in a level list. SetLevel stores an ObjLevel and redraws the lock, the passed
 * badge, the stars, the capture image and the level number. OnClick hands the item to whoever set
 * OnLevelClick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LevelItemController : MonoBehaviour {

	public ObjLevel mLevel;
	public Text mLbLevelID;
	public Image mImgPassed;
	public Image mImageLock;
	public Image mImageCapture;

	public StarCountController mStarCountController;

	public Action<LevelItemController> OnLevelClick;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	public void SetLevel(ObjLevel pLevel)
	{
		// ObjLevel has no Equals override, so this is a reference check: the same instance skips
		// the redraw.
		if(mLevel != null && mLevel.Equals(pLevel))
		{
			return;
		}

		mLevel = pLevel;
		UpdateUI();
	}

	public void UpdateUI()
	{
		// A locked level is forced to not passed. This writes into the shared ObjLevel instance
		// that the caller passed in.
		if(mLevel.mIsUnclock==false)
		{
			mLevel.mIsPass = false;
		}
		mImageLock.gameObject.SetActive(!mLevel.mIsUnclock);

		mStarCountController.mStar = mLevel.mStar;
		mStarCountController.UpdateUI();

		mImgPassed.gameObject.SetActive(mLevel.mIsPass);

		mImageCapture.sprite = ObjLevel.GetImageCapture(mLevel.mLevel);
		// The image is hidden when no capture file exists for this level.
		mImageCapture.enabled = mImageCapture.sprite != null;

		mLbLevelID.text = string.Empty + mLevel.mLevel;
	}

	private void OnValidate()
	{
		UpdateUI();
	}

	public void OnClick()
	{
		if(OnLevelClick!=null)
		{
			OnLevelClick(this);
		}
	}
}
