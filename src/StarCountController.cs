/*
 * Colours the first mStar images yellow and the rest white, so 2 stars out of 3 gives two yellow
 * and one white. Inspector edits redraw immediately.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class StarCountController : MonoBehaviour {

	public int mStar = 0;

	public List<Image> mListStar = new List<Image>();
	// Use this for initialization
	void Start () {
		
	}

	public void UpdateUI()
	{
		for(int i=0; i < mListStar.Count;i++) {
			if (i < mStar) {
				mListStar [i].color = Color.yellow;
			} else {
				mListStar [i].color = Color.white;
			}
		}
	}

	private void OnValidate()
	{
		UpdateUI();
	}
}
