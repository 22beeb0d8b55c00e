/*
 * A mailbox entry for an invitation mail. Create builds it from its prefab through the base class
 * and stores the mail info. On Start the base detail callback is pointed at a handler that passes
 * the mail's circle_id to a delegate set by the owner.
 */
namespace MailBoxNode
{
	using UnityEngine;
	using UnityEngine.Events;

	public class InvitationNode : MailBoxNodeBase
	{
		#region Type
		public delegate void CbOnTapCircleDetail(uint circleId);
		#endregion

		#region Const
		private const string PrefabPath = "SceneData/MyPage/Node_MessageKanyuu.prefab";
		#endregion

		#region Member
		private CbOnTapCircleDetail _cbOnTapCircleDetail;

		#endregion

		#region Property
		public CbOnTapCircleDetail cbOnTapCircleDetail{
			set{
				_cbOnTapCircleDetail = value;
			}
		}
		#endregion

		#region MonoBehaviour methods
		protected void Start()
		{
			this.detailCallback = new UnityAction(this.OnTapCircleDetail);
		}
		#endregion

		#region Public Static Method
		/// <summary>
		/// Create this instance.
		/// </summary>
		public static InvitationNode Create(Transform parent, GameRequest.Mail.MailInfo info)
        {
            var go = MailBoxNodeBase.Create(parent, info, PrefabPath);
            // The prefab must carry an InvitationNode component, or node is null and the next line
            // throws.
            InvitationNode node = go.GetComponent<InvitationNode>();
            node.info = (info);
            return node;
        }
		#endregion

		#region Private Method
		/// <summary>
		/// on tap circle detail.
		/// </summary>
		private void OnTapCircleDetail(){
			// If the owner set no delegate, tapping the detail does nothing.
			if (_cbOnTapCircleDetail != null) {
				this._cbOnTapCircleDetail(this.info.circle_id);	
			}	
		}
		#endregion
	}
}
