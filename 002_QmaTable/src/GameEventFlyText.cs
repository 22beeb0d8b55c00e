/*
 * Shows queued event messages one at a time with an in/hold/out animation. Setting message
 * enqueues text; Update starts the Execute coroutine whenever nothing is running and the queue is
 * non-empty. Create clones a template, queues its first message and destroys the clone after the
 * queue drains and the last message has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameEventFlyText : MonoBehaviour
{
	[SerializeField]
	private Animator _anim = null;
	[SerializeField]
	private Text _text = null;

	private Queue<string> _messageQueue = null;
	private float _dispSec = 0f;
	private bool _executing = false;

	public string message { set { _messageQueue.Enqueue(value); } }

	private void Awake()
	{
		// The queue exists only after Awake, so message must not be set before the object has been
		// awakened.
		_messageQueue = new Queue<string>();
		_dispSec = 1.2f;
		_executing = false;
	}

	private void Start()
	{
		// Starts in the hidden "out" state so that the first "in" animates from off-screen.
		_anim.SetTrigger("out");
	}

	private void Update()
	{
		if (!_executing && _messageQueue.Count > 0)
		{
			_executing = true;
			StartCoroutine(Execute());
		}
	}

	public void Clear()
	{
		_messageQueue.Clear();
	}

	/// <summary>
	/// メッセージ表示タスク
	/// </summary>
	private IEnumerator Execute()
	{
		string message = _messageQueue.Dequeue();

		// テキストをセット
		_text.text = message;
		_anim.SetTrigger("in");
		yield return Utils.WaitAnimEnd(_anim);
		// Each message is held for 1.2 seconds between the end of its in animation and the start
		// of its out animation.
		yield return new WaitForSeconds(_dispSec);
		_anim.SetTrigger("out");
		yield return Utils.WaitAnimEnd(_anim);

		// Clearing the flag only after the out animation finishes keeps messages from overlapping;
		// Update then picks up the next one.
		_executing = false;
	}

	public static GameEventFlyText Create(GameEventFlyText flytext, Vector3 pos, Transform parent, string message)
	{
		GameEventFlyText obj = Instantiate(flytext, parent, false);
		obj.transform.localPosition = pos;
		// Activation before queuing the message makes sure Awake has created the queue; the
		// message is queued before the coroutine starts, so its wait condition cannot pass on the
		// first check.
		obj.gameObject.SetActive(true);
		obj.message = message;
		obj.StartCoroutine(obj.CoDestroyOnEnd());
		return obj;
	}

	private IEnumerator CoDestroyOnEnd()
	{
		yield return new WaitWhile(() => _executing || _messageQueue.Count > 0);
		Destroy(gameObject);
	}
}
