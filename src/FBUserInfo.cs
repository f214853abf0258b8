/*
 * Stores a Facebook user's ID and name, serializable by Unity, with copy helpers and a builder for
 * the user's square avatar address.
 */
using System;
using System.Runtime;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// thông tin người dùng facebook
/// </summary>
[Serializable]
public class FBUserInfo
{
    public string m_FBID;            /// fbid 
    public string m_FBName;          /// tên facebook ID
    public FBUserInfo()
    {
        m_FBID = string.Empty;
        m_FBName = string.Empty;
    }
    public FBUserInfo(string fbID, string fbName)
    {
        m_FBID = fbID;
        m_FBName = fbName;
    }

    public FBUserInfo Clone()
    {
        return new FBUserInfo(m_FBID, m_FBName);
    }

    public void CopyValue(FBUserInfo other)
    {
        m_FBID = other.m_FBID;
        m_FBName = other.m_FBName;
    }


    /// <summary>
    /// Size sets both height and width, so the default 128 asks for a 128 by 128 picture; an empty
    /// ID returns an empty string.
    /// </summary>
    public string getAvatarURL( int size = 128 )
    {
        string url = "http://graph.facebook.com/" + m_FBID + "/picture?type=square&height=" + size + "&width=" + size;
        if (m_FBID.Equals(string.Empty))
            return string.Empty;

        return url;
    }

}
