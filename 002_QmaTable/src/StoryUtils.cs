/*
 * Helpers for story scripts: one loads an item texture with a fallback path, the others build
 * error messages that point at a command in script text where commands are separated by
 * semicolons.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class StoryUtils
{
    /// <summary>
    /// First tries "Story/item/&lt;itemPath&gt;.png", then itemPath as given. Returns null when
    /// neither path loads.
    /// </summary>
    public static Texture2D LoadTexture(
            string itemPath
        )
    {
        string path = "Story/item/" + itemPath + ".png";
        
        Texture2D texture = AbUtil.CreateResourceDefault<Texture2D>(path);
        if (null == texture)
        {
            texture = AbUtil.CreateResourceDefault<Texture2D>(itemPath);
        }
        return texture;
    }

    /// <summary>
    /// エラー文を取得
    /// </summary>
    /// <param name="funcName"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public static string FunctionLogString(string funcName, List<string> args)
    {
        // Produces text such as "name(a,b)" from the name and the joined arguments.
        return string.Format("{0}({1})", funcName, string.Join(",", args.ToArray()));
    }

    /// <summary>
    /// 引数が多い場合はこちらを使用してください
    /// エラーログ追加
    /// </summary>
    /// <param name="funcName"></param>
    /// <param name="args"></param>
    /// <param name="data"></param>
    /// <param name="from"></param>
    /// <returns></returns>
    public static string FunctionLogString(string funcName, List<string> args, string data, int from)
    {
        // Takes the text from just after the last ';' before from, up to from. For example, with
        // data "a;bc;de" and from 4, it finds ';' at index 1 and takes "bc", and the command index
        // is 1. When there is no ';', LastIndexOf gives -1 and the text starts at 0.
        int startIdx = data.LastIndexOf(';', Mathf.Max(0, from - 1)) + 1;
        int length = from - startIdx;
        int lineIdx = StoryUtils.GetLineIdx(data, from);
        return string.Format("{0}[{1}命令目] : 命令・引数を確認して下さい",
            data.Substring(startIdx, length), lineIdx);
    }

    /// <summary>
    /// 何行目か取る
    /// </summary>
    /// <param name="data"></param>
    /// <param name="from"></param>
    /// <returns></returns>
    public static int GetLineIdx(string data, int from)
    {
        // Counts the ';' characters before from, which gives the zero-based index of the command
        // that starts at from.
        string str2 = data.Substring(0, from);
        return str2.Where(ch => ch == ';').Count();
    }
}
