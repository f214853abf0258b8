using System.IO;
using System.Security.Cryptography;
using System.Text;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Helpers shared by the scripts: MD5 of text, files kept under the persistent data path, and small
/// UI animations.
/// </summary>
public class MyUtils
{
    /// <summary>
    /// Lowercase hex MD5 of the UTF-8 bytes of the text.
    /// </summary>
    public static string Md5Sum(string strToEncrypt)
    {
        byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(strToEncrypt ?? string.Empty));
        StringBuilder sb = new StringBuilder();
        foreach (byte b in hash)
        {
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }

    public static void SaveStringToFile(string data, string fileName)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), data ?? string.Empty);
    }

    /// <summary>
    /// A missing file reads as string.Empty.
    /// </summary>
    public static string ReadStringFromFile(string fileName)
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        if (!File.Exists(path))
        {
            return string.Empty;
        }
        return File.ReadAllText(path);
    }

    /// <summary>
    /// A texture from an image saved under the persistent data path, or null when there is none.
    /// </summary>
    public static Texture2D GetTextureFromFile(string fileName)
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        if (!File.Exists(path))
        {
            return null;
        }
        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(path)))
        {
            return null;
        }
        return texture;
    }

    /// <summary>
    /// Shows the object and scales it up from 0 to scale after delay seconds.
    /// </summary>
    public static void AnimShowByScale(GameObject obj, float delay, float scale)
    {
        obj.SetActive(true);
        obj.transform.localScale = Vector3.zero;
        DOTween.Sequence().AppendInterval(delay).Append(obj.transform.DOScale(scale, 0.3f));
    }

    /// <summary>
    /// Destroys the children of parent that carry a T.
    /// </summary>
    public static void RemoveAllChildrenObject<T>(GameObject parent) where T : Component
    {
        foreach (Transform child in parent.transform)
        {
            if (child.GetComponent<T>() != null)
            {
                Object.Destroy(child.gameObject);
            }
        }
    }
}
