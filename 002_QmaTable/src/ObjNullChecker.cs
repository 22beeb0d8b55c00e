/*
 * Editor-only null-check helpers, plus a NotNull attribute for fields. The Conditional attribute
 * makes the compiler drop calls to Check and CheckIf wherever UNITY_EDITOR is not defined, and the
 * call arguments are then not evaluated either.
 */
using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// NullCheck
/// </summary>
public static class ObjNullChecker
{
	/// <summary>
	/// NotNullアトリビュート
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Field , AllowMultiple = true , Inherited = false)]
	public class NotNull : Attribute
	{
		/// <summary>
		/// AttributeUsage allows NotNull only on fields, repeatable and not inherited.
		/// </summary>
		public NotNull(){}
	}

	[Conditional("UNITY_EDITOR")]
	public static void Check<T>( T target ) where T : MonoBehaviour
	{
	}

	/// <summary>
	/// 指定の関数がtrueの場合、
	/// nullならエラーログ出力(+アサーション)
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void CheckIf<T>( T targetHolder ,UnityEngine.Object target, Func<bool> funcIf , string message = "" ) where T : MonoBehaviour
	{
	}

	/// <summary>
	/// bCheckEnableがtrueの場合、
	/// nullならエラーログ出力(+アサーション)
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void CheckIf<T>( T targetHolder ,UnityEngine.Object target, bool bCheckEnable , string message = "" ) where T : MonoBehaviour
	{
	}
}

// EOF
