/*
 * Forwards six UnityEngine.Debug.Assert overloads through methods marked Conditional on
 * UNITY_ASSERTIONS, so the calls are dropped when that symbol is not defined, and so is the
 * evaluation of their arguments.
 */
using System.Diagnostics;

/// <summary>
/// 従来の Debug クラスでは実行ファイルが強くなってしまうのでラッパーしとくね
/// </summary>
public class QmaDebug {

    [Conditional("UNITY_ASSERTIONS")]
    public static void Assert(bool condition) {
        UnityEngine.Debug.Assert(condition);
    }
    [Conditional("UNITY_ASSERTIONS")]
    public static void Assert(bool condition, object message) {
        UnityEngine.Debug.Assert(condition, message);
    }
    [Conditional("UNITY_ASSERTIONS")]
    public static void Assert(bool condition, UnityEngine.Object context) {
        UnityEngine.Debug.Assert(condition, context);
    }
    /// <summary>
    /// The string overloads sit beside the object ones so that a string message binds to the
    /// exactly matching Unity overload.
    /// </summary>
    [Conditional("UNITY_ASSERTIONS")]
    public static void Assert(bool condition, string message) {
        UnityEngine.Debug.Assert(condition, message);
    }
    [Conditional("UNITY_ASSERTIONS")]
    public static void Assert(bool condition, object message, UnityEngine.Object context) {
        UnityEngine.Debug.Assert(condition, message, context);
    }
    [Conditional("UNITY_ASSERTIONS")]
    public static void Assert(bool condition, string message, UnityEngine.Object context) {
        UnityEngine.Debug.Assert(condition, message, context);
    }
}
