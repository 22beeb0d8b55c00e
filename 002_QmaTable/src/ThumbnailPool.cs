using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// ゲームオブジェクト生成・削除用プール
/// </summary>
public class ThumbnailPool <T> where T : UnityEngine.Component
{
	/// <summary>
	/// プール数の設定が無い場合のデフォルト値
	/// </summary>
	const int DefaultPoolMax = 100;

	/// <summary>
	/// 管理用ゲームオブジェクト
	/// </summary>
	private GameObject m_managerObj;

	/// <summary>
	/// ゲームオブジェクトを取得出来ない時に新規生成するための関数
	/// null時はクラッシュする可能性あり
	/// </summary>
	private Func<T> m_generateFunc;

	/// <summary>
	/// 最大プール数
	/// </summary>
	private int m_poolMax = DefaultPoolMax;

	/// <summary>
	/// 取得可能ゲームオブジェクト
	/// </summary>
	private Queue<T> m_poolObjects = new Queue<T>();

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public ThumbnailPool()
	{
	}

	/// <summary>
	/// 最大プール数
	/// </summary>
	private int PoolMax
	{
		get
		{
			return m_poolMax;
		}
	}

	/// <summary>
	/// プール数取得
	/// </summary>
	/// <value>The pool number.</value>
	public int PoolNum
	{
		get{
			return m_poolObjects.Count;
		}
	}


	/// <summary>
	/// ゲームオブジェクトプールの初期化
	/// </summary>
	/// <param name="name">管理用ゲームオブジェクトの名前</param>
	public void Initialize( string name, int poolMax )
	{
		m_poolMax = poolMax;
		m_managerObj = new GameObject( name );

        // The manager object lives in the scene named common so pooled objects survive other scene
        // loads.
        Scene commonScene = SceneManager.GetSceneByName("common");

        // Commonシーンが取得できない場合は破棄処理
        if ( commonScene.IsValid() )
        {
            SceneManager.MoveGameObjectToScene(m_managerObj, commonScene);
        }
        else
        {
            // Without that scene the manager is destroyed, so Return destroys nothing and pools
            // nothing; every Get then generates a new object.
            UnityEngine.Object.DestroyImmediate(m_managerObj);
        }
	}

	/// <summary>
	/// ゲームオブジェクトを取得出来ない時に新規生成するための関数を設定
	/// 設定せず取得出来ない場合クラッシュする可能性あり
	/// </summary>
	/// <param name="func">関数</param>
	public void SetGenerateFunc( Func<T> func )
	{
		m_generateFunc = func;
	}

	/// <summary>
	/// プールからオブジェクトを取得
	/// </summary>
	public T Get()
	{
		T ret_obj = null;

		// Skips pooled entries whose objects were destroyed elsewhere, which compare equal to null
		// in Unity.
		while ( ret_obj == null && 0 < m_poolObjects.Count ) {
			ret_obj = m_poolObjects.Dequeue ();
		}

		// ゲームオブジェクトが無い場合、第2引数に指定した関数で作成する
		if( ret_obj == null && m_generateFunc != null )
		{
			ret_obj = m_generateFunc();
		}

		// ゲームオブジェクト返却
		if( ret_obj != null )
		{
			// Pooled objects are stored inactive, so they are reactivated on every Get, including
			// new ones.
			ret_obj.gameObject.SetActive( true );
		}

		return ret_obj;
	}

	/// <summary>
	/// オブジェクトが不要になった時、プールに戻す
	/// </summary>
	/// <param name="obj">プールに戻したいオブジェクト</param>
	public void Return( T obj )
	{
		// ゲームオブジェクトプールマネージャーではない場合は処理終了
		if( m_managerObj == null )
		{
			return;
		}

		// プールが溢れていない場合はプールに格納
		if( obj != null )
		{
			// The pool is full at PoolMax, e.g. at 200 idle icons the 201st returned one is
			// destroyed.
			if( m_poolObjects.Count < PoolMax )
			{
				// Reparenting under the manager keeps idle icons out of the UI that returned them.
				obj.transform.SetParent( m_managerObj.transform, false );
				obj.gameObject.SetActive( false );

				m_poolObjects.Enqueue( obj );
			}
			else
			{
                UnityEngine.Object.DestroyImmediate(obj.gameObject);
			}
		}
	}

    /// <summary>
    /// ゲームオブジェクト全う破棄(ゲーム終了時)
    /// </summary>
    public void Clear() {
        // Entries may already be destroyed; accessing gameObject on one would throw.
        foreach( var obj in m_poolObjects) {
            if( obj != null )
                UnityEngine.Object.DestroyImmediate(obj.gameObject);
        }

        m_poolObjects.Clear();
    }
}
