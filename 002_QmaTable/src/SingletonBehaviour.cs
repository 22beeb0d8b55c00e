/*
 * Gives each derived type T a static Instance that finds the scene's T object on first use or
 * Awake, runs its initialize hook when caching it, and forgets it on destroy.
 */
using UnityEngine;


public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
    /**
	 * Instance
	 */
	public static T Instance {
		get { return init(); }
	}
	
	/**
	 * init
	 */
	static private T init() {
		
		if (instance == null) {
			T found = FindObjectOfType(typeof(T)) as T;
			if (found != null )	found.initialize();
			instance = found;
		}

		return instance;
	}

	/**
	 * 初期化 実装クラス内でオーバーライドしてください。
	 */ 
	protected virtual void initialize() {}

	/**
	 * Awake
	 */
	private void Awake() {
		init();				
	}
	
	protected virtual void OnDestroy() {
		// Only the cached object clears the field, so destroying some other T keeps Instance.
		if (instance == this) {
			instance = null;
		}
	}
	
	/** instanceの実態 */
	private static T instance;

}
