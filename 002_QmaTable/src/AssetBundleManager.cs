using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

/// <summary>
/// Asset bundle manager.
/// アセットバンドル管理.
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
	public class ABData
	{
		public enum STATUS
		{
			Init,	// wwwをHTTPリクエストさせる前.
			Load,	// HTTPリクエストでアセットバンドルをローカルキャッシュに保存などの準備が出来た(取得中含)アセットバンドルがUnloadされるまで、タイトルやメッセージ表示中でも破棄しない.
			Finish,	// WWWによるHTTPリクエストが終わったかwwwが用をなさなくなったので終了.
			Unloaded,
		};
		public STATUS status;

		public WWW www;
		public AssetBundleCreateRequest abcr;/// 誰が呼んでも良い状態にする必要あり.
		public Byte[] data;
		public AssetBundle ab;
		public AssetBundleManager.ABAttribute attribute;	//どのような状態か？.
		public ABData()
		{
			status = STATUS.Init;
			abcr = null;
			www = null;	
			ab = null;
			attribute = 0;
		}
	};

	
	public struct SearchPath
	{
		public string	ab;
		public string	path;
		public SearchPath( string _ab, string _path ){ ab = _ab; path = _path; }
	}

	/// <summary>
	/// Ab attribute.
	/// </summary>
	[Flags]
	public enum ABAttribute
	{
		/// <summary>
		/// Flags may be combined; bit 0 is unused.
		/// </summary>
		EncryptOnMemory = ( 1 << 1 ),
		Compress = ( 1 << 2 ),
	}


    #region private

    /// <summary>
    /// Check ab attribute.
    /// </summary>
    /// <returns><c>true</c>, if ab attribute was checked, <c>false</c> otherwise.</returns>
    /// <param name="attr">Attr.</param>
    /// <param name="check">Check.</param>
    public static bool CheckABAttribute(ABAttribute attr,ABAttribute check)
	{
        // True only when every bit of check is set in attr; a check of 0 always returns true.
        return( ( attr & check ) == check );
	}
	#endregion//private

	//本体はここだけが持つ.
	private static AbmBehaviour behaviour;

	private void OnEnable()
	{
		behaviour = gameObject.AddComponent<AbmBehaviourMaster>();
	}

	private void OnDisable()
	{
		// Bundles are unloaded before the behaviour that holds them is destroyed.
		UnloadAll();

		if( behaviour != null )
		{
			Destroy( behaviour );
			behaviour = null;
		}
	}

	public static string GetHashFileName( string name )
	{
		return Utils.MakeHashName( name );
	}

	public static bool LoadAsync( string name, UInt32 crc, int offset, ABAttribute attribute)
	{
		return behaviour.LoadAsync( name, crc, offset, attribute );
	}

	public static bool Contains( string name )
	{
		return behaviour.Contains( name );
	}

	// 繰り返し呼んで使う関数.
	public static bool IsDone( string name )
	{
		return behaviour.IsDone( name );
	}
	
	/// <summary>
	/// Cos the wait load done.
	/// </summary>
	/// <returns>The wait load done.</returns>
	/// <param name="name">Name.</param>
	public static IEnumerator CoWaitLoadDone( string name )
	{
		// Polls every frame until the named bundle reports done.
		yield return new WaitWhile( ()=>{ return !IsDone( name ); });
	}

	public static bool IsError( string name )
	{
		return behaviour.IsError( name );
	}

	// 繰り返し呼んで使う関数.
	public static float GetProgress( string name )
	{
		return behaviour.GetProgress( name );
	}

	// ローカルキャッシュには残る.メモリから消える.
	public static void Unload( string name, bool unloadAllLoadedObjects )
	{
		behaviour.Unload( name, unloadAllLoadedObjects );
	}

	public static void UnloadAll()
	{
		if( behaviour != null )
		{
			behaviour.UnloadAll();
		}
	}

	// UnityEngine.AssetBundleにキャストして戻り値として返す.
	public static AbmBehaviour.AssetBundleBehaviour Get( string name )
	{
		return behaviour.Get( name );
	}

	/// <summary>
	/// Creates the resource ( 単体 )
	/// </summary>
	/// <returns>The resource.</returns>
	/// <param name="name">Name.</param>
	/// <param name="path">Path.</param>
	/// <typeparam name="T">リソースのタイプ</typeparam>
	public static T CreateResource<T>( string name, string path ) where T : UnityEngine.Object
	{
		return behaviour.CreateResource<T>( name, path );
	}

	/// <summary>
	/// Creates the resource ( 複数の ).
	/// </summary>
	/// <returns>The resource.</returns>
	/// <param name="name">Name.</param>
	/// <param name="path">Path.</param>
	/// <typeparam name="T">リソースのタイプ</typeparam>
	public static T CreateResource<T>( List< SearchPath > searchPath, string relativePath ) where T : UnityEngine.Object
	{
		//上側の有線度で検索していく.
		for( int i = 0; i < searchPath.Count; ++i )
		{
			SearchPath	path = searchPath[ i ];
			string		combinePath = Path.Combine( path.path, relativePath );
			if( ContainsResource( path.ab, combinePath ) == false ) continue;
			return CreateResource<T>( path.ab, combinePath );
		}
		
		return null;
	}


	/// <summary>
	/// Creates the resource async ( 単体 ).
	/// </summary>
	/// <returns>The resource async.</returns>
	/// <param name="name">Name.</param>
	/// <param name="path">Path.</param>
	/// <typeparam name="T">リソースのタイプ</typeparam>
	public static AbAsyncLoadRequest CreateResourceAsync<T>( string name, string path ) where T : UnityEngine.Object
	{
		return behaviour.CreateResourceAsync<T>( name, path );
	}

	/// <summary>
	/// Creates the resource async ( multi ).
	/// </summary>
	/// <returns>The resource async.</returns>
	/// <param name="searchPath">Search path.</param>
	/// <param name="relativePath">Relative path.</param>
	/// <typeparam name="T">リソースのタイプ</typeparam>
	public static AbAsyncLoadRequest CreateResourceAsync<T>( List< SearchPath > searchPath, string relativePath ) where T : UnityEngine.Object
	{
		//上側の有線度で検索していく.
		for( int i = 0; i < searchPath.Count; ++i )
		{
			SearchPath	path = searchPath[ i ];
			string		combinePath = System.IO.Path.Combine( path.path, relativePath );
			if( ContainsResource( path.ab, combinePath ) == false ) continue;
			return CreateResourceAsync<T>( path.ab, combinePath );
		}

		return null;
	}



	/// <summary>
	/// アセットバンドルの中にリソースが含まれているかチェック
	/// </summary>
	/// <returns><c>true</c>, if resource was containsed, <c>false</c> otherwise.</returns>
	/// <param name="name">Name.</param>
	/// <param name="path">Path.</param>
	public static bool ContainsResource( string name, string path )
	{
		return behaviour.ContainsResource( name, path );
	}

	/// <summary>
	/// Contains the resource.
	/// </summary>
	/// <returns><c>true</c>, if resource was containsed, <c>false</c> otherwise.</returns>
	/// <param name="searchPath">Search path.</param>
	/// <param name="relativePath">Relative path.</param>
	public static bool ContainsResource( List< SearchPath > searchPath, string relativePath )
	{
		for( int i = 0; i < searchPath.Count; ++i )
		{
			SearchPath	path = searchPath[ i ];
			string		combinePath = Path.Combine( path.path, relativePath );
			if( ContainsResource( path.ab, combinePath ) ){ return true; }
		}
		return false;
	}



	public class AsyncAES
	{
		public Byte[] dst;
		public Byte[] src;
		public int offset;
		public string name;
		public Byte[] salt;

		/// <summary>
		/// Cos the execute.
		/// </summary>
		/// <returns>The execute.</returns>
		public IEnumerator CoExecute()
		{
			// Decryption runs on a worker thread so the frame is not blocked; the coroutine polls
			// IsAlive each frame.
			Thread thread = new Thread( new ThreadStart( ThreadFunc ) );
			thread.Start();
			yield return new WaitWhile( ()=>{ return thread.IsAlive; });
		}

		private void ThreadFunc()
		{
			try
			{
				// Any exception is swallowed, so dst stays null when decryption fails; callers
				// must check dst.
				this.dst = Utils.DecryptAes( this.src, this.offset, this.name, this.salt);
			}
			catch( System.Exception )
			{
			}
		}
	}
}
