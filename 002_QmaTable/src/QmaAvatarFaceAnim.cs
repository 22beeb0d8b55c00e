using UnityEngine;

/// <summary>
/// Forwards animator state events to whichever receiver registered callbacks; with none set,
/// entering and updating a state does nothing.
/// </summary>
public class QmaAvatarFaceAnim : StateMachineBehaviour
{
	// コールバック
	public delegate void EnterCallback(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
	public delegate void UpdateCallback(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);

	// コールバック.
	private EnterCallback cbEnter = null;
	private UpdateCallback cbUpdate = null;


	/// <summary>
	/// コールバックの設定.
	/// </summary>
	/// <param name="_cbEnter">ステートに入った時のコールバック</param>
	/// <param name="_cbUpdate">ステートの更新時のコールバック</param>
	public void SetCallback(EnterCallback _cbEnter, UpdateCallback _cbUpdate){
		// Each call replaces both callbacks, so only the last registered receiver is notified.
		this.cbEnter = _cbEnter;
		this.cbUpdate = _cbUpdate;
	}


	/// <summary>
	/// オーバーライド
	/// StateMachineBehaviourのOnStateEnterメソッドです。
	/// 遷移で入った時に呼ばれます。
	/// </summary>
	/// <param name="animator"></param>
	/// <param name="stateInfo"></param>
	/// <param name="layerIndex"></param>
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex){
		if( this.cbEnter != null ){
			this.cbEnter(animator, stateInfo, layerIndex);
		}
	}


	/// <summary>
	/// OnStateEnterが呼ばれた後、UnityEngine.Animator.Updateのフレームで呼ばれます。
	/// 特定のフレームで呼ばれる処理はオーバーライドして実装します。
	/// </summary>
	/// <param name="animator"></param>
	/// <param name="stateInfo"></param>
	/// <param name="layerIndex"></param>
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex){
		// Runs every animator update while the state is active, which is where the face texture is
		// chosen per frame.
		if( this.cbUpdate != null ){
			this.cbUpdate(animator, stateInfo, layerIndex);
		}
	}
}
