/*
 * A serializable level record holding the level number, stars, and unlocked and passed flags. Its
 * helper turns the stored texture "Level_<n>" into a full-size, centred sprite, or returns null.
 */
using System;
using System.IO;
using UnityEngine;

[System.Serializable]
public class ObjLevel{
	public int mLevel;
	public int mStar;
	public bool mIsUnclock;
	public bool mIsPass;

	public static Sprite GetImageCapture(int level)
	{
		string capturename = "Level_" + level;
		Sprite sp = null;
		Texture2D texture = MyUtils.GetTextureFromFile(capturename);
		if (texture != null)
		{
			sp = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
		return sp;
	}
}
