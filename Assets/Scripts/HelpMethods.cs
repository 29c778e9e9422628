using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class HelpMethods
{
    public static Regex Regex = new Regex(@"\S+", RegexOptions.IgnoreCase);

    public static char[] SEPARATOR_SPACE = new[] { ' ' };

    public static Color WhiteTrans = new Color(1, 1, 1, 0);

    public static string APPSTOREPATH = string.Empty;

    public static string APPSOCIALPATH = "https://www.facebook.com/ExampleGamePage";

    static HelpMethods()
    {
        
#if UNITY_ANDROID
        HelpMethods.APPSTOREPATH = "samsungapps://ProductDetail/com.elvirex.skycups";
#endif
    }

    public static Color ParseColor(string str)
    {
        var subStrings = str.Split(',');

        return new Color(
            float.Parse(subStrings[0], CultureInfo.InvariantCulture) / 255.0f,
            float.Parse(subStrings[1], CultureInfo.InvariantCulture) / 255.0f,
            float.Parse(subStrings[2], CultureInfo.InvariantCulture) / 255.0f);
    }

    public static void HideObjects(GameObject root, bool show = false)
    {
        if (root == null)
        {
            Debug.LogWarning("HideObjects : root == null");
            return;
        }

        if (root.renderer != null)
        {
            // спрятать / показать
            root.renderer.enabled = show;
        }

        var t = root.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            var child = t.GetChild(i).gameObject;
            HideObjects(child, show);
        }
    }

    public static void AniSprite(Material mat, int columnSize, int rowSize,
        int colFrameStart, int rowFrameStart,
        int totalFrames, float timeTotal, float timeRelative)
    {
        var index = (int)(timeRelative * (totalFrames / timeTotal));
        index %= totalFrames;

        var size = new Vector2(1.0f / columnSize, 1.0f / rowSize);
        var colIndex = index % columnSize;
        var rowIndex = index / columnSize;

        var offset = new Vector2((colIndex + colFrameStart) * size.x,
            1.0f - size.y - (rowIndex + rowFrameStart) * size.y);
        mat.mainTextureOffset = offset;
        mat.mainTextureScale = size;
    }

    public static void AniSprite(Material mat, int columnSize, int rowSize,
        int colFrameStart, int rowFrameStart,
        int totalFrames, int framesPerSecond)
    {
        var index = (int)(Time.time * framesPerSecond);
        index %= totalFrames;

        var size = new Vector2(1.0f / columnSize, 1.0f / rowSize);
        var colIndex = index % columnSize;
        var rowIndex = index / columnSize;
        Vector2 offset = new Vector2((colIndex + colFrameStart) * size.x,
            1.0f - size.y - (rowIndex + rowFrameStart) * size.y);
        mat.mainTextureOffset = offset;
        mat.mainTextureScale = size;
    }

    public static void AniSprite(Material mat, int framesPerSecond)
    {
        int columnSize = Mathf.RoundToInt(1.0f / mat.mainTextureScale.x);

        int totalFrames = columnSize;
        int index = (int)(Time.time * framesPerSecond);
        index = (int)Mathf.PingPong(index, totalFrames - 1);


        Vector2 size = mat.mainTextureScale;
        int colIndex = index % columnSize;
        int rowIndex = index / columnSize;
        Vector2 offset = new Vector2(colIndex * size.x, 1.0f - size.y - (rowIndex) * size.y);
        offset.y = mat.mainTextureOffset.y;
        mat.mainTextureOffset = offset;
    }

    public static string FormatTimeFromSeconds(int seconds, byte limit = 2)
    {
        byte counter = 0;
        if (limit < 1)
        {
            limit = 1;
        }

        var t = TimeSpan.FromSeconds(seconds);

        var answer = new System.Text.StringBuilder();
        if (t.Days > 0)
        {
            answer.Append(t.Days.ToString(CultureInfo.InvariantCulture) + "d "); counter++;
        }

        if (t.Hours > 0 && counter < limit)
        {
            answer.Append(t.Hours.ToString(CultureInfo.InvariantCulture) + "h ");
            counter++;
        }

        if (t.Minutes > 0 && counter < limit)
        {
            answer.Append(t.Minutes.ToString(CultureInfo.InvariantCulture) + "m "); counter++;
        }

        if (counter < limit)
        {
            answer.Append(t.Seconds.ToString(CultureInfo.InvariantCulture) + "s");
        }

        return answer.ToString();
    }

    public static IEnumerator TakeScreenshot(Action<byte[]> onScreenShootReady)
    {
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        var bytes = new JPGEncoder(tex, 75).GetBytes();

        onScreenShootReady(bytes);

        UnityEngine.Object.Destroy(tex);
    }

    public static void BinaryFileSave(byte[] bytes, string path)
    {
        if (bytes.Length > 0)
        {
            FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            BinaryWriter binaryWriter = new BinaryWriter(fileStream);
            for (int i = 0; i < bytes.Length; i++)
            {
                binaryWriter.Write(bytes[i]);
            }

            binaryWriter.Close();
        }
        else
        {
            Debug.LogWarning("HelpMethods.BinaryFileSave : Пустое не сохраняем.");
        }
    }

    public static string GetMd5Hash(string input)
    {
        return MD5Core.GetHashString(input);
    }

    public static bool VerifyMd5Hash(string input, string hash)
    {
        string hashOfInput = GetMd5Hash(input);

        StringComparer comparer = StringComparer.OrdinalIgnoreCase;

        return 0 == comparer.Compare(hashOfInput, hash);
    }
}

class ByteArray
{
    MemoryStream stream;
    BinaryWriter writer;

    public ByteArray()
    {
        stream = new MemoryStream();
        writer = new BinaryWriter(stream);
    }

    public void writeByte(byte value)
    {
        writer.Write(value);
    }

    public byte[] GetAllBytes()
    {
        byte[] data = new byte[stream.Length];
        stream.Position = 0;
        stream.Read(data, 0, data.Length);
        return data;
    }
}
