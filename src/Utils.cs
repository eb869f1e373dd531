/*
 * Static helpers for animator state lookup and debug logging, time text formatting, ARGB color
 * unpacking, platform folder names, summing Transform offsets toward an ancestor, and shifting
 * screen points to a centered GUI origin. It also does XOR encryption with a fixed key, alone or
 * combined with the Base64 class. The logging methods carry the Conditional attribute, so calls to
 * them exist only in builds that define _DEBUG.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

static class Utils
{
    /// <summary>
    /// Full state paths as hashed by Animator.StringToHash; GetState can name only the states
    /// listed here.
    /// </summary>
    private static List<string> personStates = new List<string> { "Base Layer.Idle", "Base Layer.Run", "Base Layer.Idle1", "Base Layer.Idle2", 
        "Base Layer.Idle3",  "Base Layer.FallBackUp",  "Base Layer.FallFrontUp",  "Base Layer.Death0",  "Base Layer.Death0Loop",  
        "Base Layer.Death1",  "Base Layer.Death1Loop" };

    /// <summary>
    /// UTF-8 bytes of a fixed string, repeated cyclically over the data by xor.
    /// </summary>
    private static byte[] cryptkey = System.Text.Encoding.UTF8.GetBytes("XOR_KEY_PLACEHOLDER");

    /// <summary>
    /// Возвращает имя состояния аниматора по его хэшу
    /// </summary>
    /// <param name="hash">хэш состояния</param>
    /// <returns>имя состояния или UNDEFINITE</returns>
    public static string GetState(int hash)
    {
        // Each call hashes the names afresh and returns the first match, or "UNDEFINITE" when none
        // matches.
        for (int i = 0; i < personStates.Count; i++)
        {
            if (Animator.StringToHash(personStates[i]) == hash)
            {
                return personStates[i];
            }
        }
        return "UNDEFINITE";
    }

    [System.Diagnostics.Conditional("_DEBUG")]
    public static void LogState(AnimatorStateInfo asi, string prefixString)
    {
        // The optional prefix, then Time.time and the state's hash, length and normalized time,
        // each ending its own line, are sent to Sos.Debug as one message.
        StringBuilder stringBuilder = new StringBuilder(200);
        if (!string.IsNullOrEmpty(prefixString))
        {
            stringBuilder.Append(prefixString);
        }

        stringBuilder.Append("state : time from start = ");
        stringBuilder.AppendLine(Time.time.ToString());
        stringBuilder.Append("    nameHash : ");
        stringBuilder.AppendLine(asi.nameHash.ToString());
        stringBuilder.Append("    length : ");
        stringBuilder.AppendLine(asi.length.ToString());
        stringBuilder.Append("    normalized time : ");
        stringBuilder.AppendLine(asi.normalizedTime.ToString());

        Sos.Debug(stringBuilder.ToString());
    }

    [System.Diagnostics.Conditional("_DEBUG")]
    public static void LogAnimator(Animator animator)
    {
        if (animator != null)
        {
            AnimatorStateInfo asi = animator.GetCurrentAnimatorStateInfo(0);
            // The next state and the transition progress are logged only while layer 0 is in a
            // transition.
            bool b = animator.IsInTransition(0);
            LogState(asi, "Current ");
            if (b)
            {
                AnimatorStateInfo nextAsi = animator.GetNextAnimatorStateInfo(0);
                LogState(nextAsi, "Next ");
                AnimatorTransitionInfo ati = animator.GetAnimatorTransitionInfo(0);
                Sos.Debug("transition normalizedTime = " + ati.normalizedTime);
            }
        }
    }

    [System.Diagnostics.Conditional("_DEBUG")]
    public static void LogAnimator(Animator animator, int layer)
    {
        if (animator != null)
        {
            AnimatorStateInfo asi = animator.GetCurrentAnimatorStateInfo(layer);
            bool b = animator.IsInTransition(layer);
            LogState(asi, "Current ");
            if (b)
            {
                AnimatorStateInfo nextAsi = animator.GetNextAnimatorStateInfo(layer);
                LogState(nextAsi, "Next ");
                AnimatorTransitionInfo ati = animator.GetAnimatorTransitionInfo(layer);
                Sos.Debug("transition normalizedTime = " + ati.normalizedTime);
            }
        }
    }

    /// <summary>
    /// Возвращает строку в формате hh:mm:ss из number секунд
    /// </summary>
    public static string getDateTime(int timeSec, bool days, bool hours, bool minutes, bool seconds, bool showZero, bool daysToHours)
    {
        string stat = string.Empty;
        int time = timeSec;
        string ret = string.Empty;

        if (timeSec < 0)
        {
            return ret;
        }

        // Splits the seconds into fields: 3725 gives d=0, h=1, m=2, s=5, which formats as
        // "01:02:05" with every flag set and showZero false.
        int d = time / 24 / 3600;
        int h;
        if (daysToHours) 
        {
            // With daysToHours the days are folded into hours, so 90000 seconds gives d=1 and h=25
            // instead of 1.
            h = (time / 3600) % 24 + d * 24;
        }
        else
        {
            h = (time / 3600) % 24; 
        }
        int m = (time / 60) % 60;
        int s = time % 60;

        // Days are written without padding, such as "3:", and a zero day count appears as "00:"
        // only with showZero.
        if (days)
        {
            if (d > 0)
            {
                ret += d + ":";
            }
            else
            {
                if (showZero) { ret += "00:"; }
            }
        }

        if (hours)
        {
            if (h > 0)
            { 
                if (h > 9) { ret += h + ":";}
                else { ret += "0" + h + ":";}       
            }
            else 
            {
                if (showZero || d > 0) {ret += "00:";}
            }
        }

        if (minutes) { 
            if  (m > 0){
                if (m > 9){ret += m + ":";}
                else {ret += "0" + m + ":";}              
            }
            else {
                if (showZero || h > 0) { ret += "00:"; } 
            }   
        }

        // Seconds are written as two digits whenever their flag is set, so 5 becomes "05".
        if (seconds) { 
            if (s >= 0){

                if (s > 9){ ret += s;}
                else { ret += "0" + s; }
            
            } else { 
            if (showZero || m > 0) { ret += "00"; }
            }   
        }

        return ret;
    }

    public static Color HexToColor(uint c)
    {
        // The uint is read as ARGB with alpha in the high byte, so 0x80FF0000 gives red 1, green
        // 0, blue 0 and alpha 128/255.
        float a = (c & 0xff000000) >> 24;
        float r = (c & 0xff0000) >> 16;
        float g = (c & 0xff00) >> 8;
        float b = c & 0xff;

        return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
    }

    public static string ComputeShotSignature(int cmdid)
    {
        return string.Empty;
    }

    /// <summary>
    /// Возвращает название папки игры с учетом платформы
    /// </summary>
    public static string GetGameMod()
    {

        // Both editor platforms map to "editor", and any platform not listed gets an empty string.
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                return "clientios";
            case RuntimePlatform.Android:
                return "clientand";
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsWebPlayer:
                return "clientwin";
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXWebPlayer:
                return "clientmac";
            case RuntimePlatform.LinuxPlayer:
                return "clientnix";
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.OSXEditor:
                return "editor";
            default:
                return string.Empty;
        }
    }

    public static Vector3 GetScreenPosition(Transform child, Transform parent)
    {
        Transform tmp = child;
        Vector3 pos = Vector3.zero;
        // Walks up from child, adding each localPosition, until parent is reached; if parent is
        // not an ancestor, the walk ends at the root. Rotation is not applied.
        while (tmp != parent)
        {
            if (tmp == null)
                break;

            // The offset gathered so far is scaled by a level's localScale only when its x or y
            // scale exceeds 1. A child at (10,0,0) under a node at (5,0,0) with scale (2,2,1)
            // gives (25,0,0) when that node's parent is the stop.
            if ((tmp.localScale.x > 1) || (tmp.localScale.y > 1))
                pos = new Vector3(pos.x * tmp.localScale.x, pos.y * tmp.localScale.y, pos.z * tmp.localScale.z);

            pos = pos + tmp.localPosition;
            tmp = tmp.parent;
        }

        return pos;
    }
    /// <summary>
    /// Перевод вектора из экранных координат в координаты gui 
    /// gui (0,0) - центр экрана
    /// </summary>
    public static Vector3 GetGuiScreenPosition(Vector3 pos, float screenCoeff)
    {
        // Moves the origin to the screen center and divides by screenCoeff, so on an 800x600
        // screen (500,400,0) with a coefficient of 2 becomes (50,50,0).
        Vector3 res = (pos - new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 0)) / screenCoeff;
        return res;
    }

    /// <summary>
    /// Encrypt and Decrypt are the same operation, because applying XOR with the same key twice
    /// restores the input.
    /// </summary>
    public static byte[] Encrypt(byte[] data)
    {
        return xor(data, cryptkey);
    }
    public static byte[] Decrypt(byte[] data)
    {
        return xor(data, cryptkey);
    }

    private static byte[] xor(byte[] array, byte[] key)
    {
        byte[] encrypted = new byte[array.Length];
        int index = 0;

        // The key index wraps, so with a 3-byte key the fourth data byte uses key[0]; the result
        // is a new array the length of the input.
        for (int i = 0; i < array.Length; i++)
        {
            encrypted[i] = (byte)(array[i] ^ key[index]);
            index++;
            index %= key.Length;
        }

        return encrypted;
    }

    public static string DecryptBase64(byte[] data)
    {
        // XORs the bytes, reads the result as UTF-8 text and returns that text Base64-encoded;
        // EncryptBase64 runs the opposite steps in reverse order.
        return Base64.encode(System.Text.Encoding.UTF8.GetString(xor(data, cryptkey)));
    }
    public static byte[] EncryptBase64(string data)
    {
        return xor(System.Text.Encoding.UTF8.GetBytes(Base64.decode(data)), cryptkey);
    }
}
