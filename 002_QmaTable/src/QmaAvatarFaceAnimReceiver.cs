/*
 * Switches the face material's texture to follow the Animator's current clip. Awake indexes the
 * textures and animation assets by name. SetFaceRenderer gives the face its own material and hooks
 * the Animator's QmaAvatarFaceAnim behaviour. On each state entry the behaviour picks the data
 * named after the clip. On each update it turns state time into a 30 fps frame and shows that
 * keyframe's texture.
 */
using UnityEngine;
using System.Collections.Generic;

public class QmaAvatarFaceAnimReceiver : MonoBehaviour
{
	// 表情用のRenderer.
	private Renderer rendererFace = null;
	private Material matFace = null;
	[SerializeField]
	public Texture[] tex = null;
	[SerializeField]
	public QmaAvatarFaceAnimData[] anim = null;


	private Texture texDefault = null;
	private Dictionary<string, Texture> texMap = new Dictionary<string, Texture>();
	private Dictionary<string, QmaAvatarFaceAnimData> animMap = new Dictionary<string, QmaAvatarFaceAnimData>();

	QmaAvatarFaceAnimData currentAnimData = null;

	void Awake(){
	    for( var i = 0; i < tex.Length; ++i )
		{
	        // Dictionary.Add throws on duplicate texture names. If several names contain
	        // "neutral1", the last one becomes the default.
	        texMap.Add( tex[ i ].name, tex[ i ] );
			if( tex[ i ].name.IndexOf( "neutral1" ) >= 0 )
			{
				this.texDefault = tex[ i ];
			}
		}

		for( var i = 0; i < anim.Length; ++i )
		{
			animMap.Add( anim[ i ].name, anim[ i ] );
		}
		this.currentAnimData = null;
	}

	/// <summary>
	/// Only the first renderer is taken; later calls are ignored.
	/// </summary>
	public void SetFaceRenderer( Renderer render ){

		// 二重登録は無効.
		if( this.rendererFace != null )
		{
			return;
		}
		SetFaceRendererInner( render );
	}

	private void SetFaceRendererInner( Renderer render ){
		this.rendererFace = render;
		// Textures are set on this instantiated copy, which is assigned back to the renderer.
		this.matFace = Object.Instantiate<Material>( this.rendererFace.material );
		this.rendererFace.material = this.matFace;
		if( this.texDefault != null )
		{
			this.matFace.mainTexture = texDefault;
		}
		SetCallback();
	}

	private void SetCallback(){
		Animator avatarAnimator = GetComponent<Animator>();
		// With no QmaAvatarFaceAnim behaviour, no callbacks are hooked. Calling EnterCallback at
		// once picks data for layer 0's current clip without waiting for a transition.
		QmaAvatarFaceAnim behaviour = avatarAnimator.GetBehaviour<QmaAvatarFaceAnim>();
        if (behaviour != null) {
            behaviour.SetCallback(this.EnterCallback, this.UpdateCallback);
            EnterCallback( avatarAnimator, avatarAnimator.GetCurrentAnimatorStateInfo( 0 ), 0 );
        }
	}

	void OnEnable(){
		SetCallback();
	}


	/// <summary>
	/// A reference resolves to the first entry whose key contains the reference name, in dictionary
	/// order. A reference found this way is not followed further.
	/// </summary>
	private QmaAvatarFaceAnimData Pickup( string name ){
		QmaAvatarFaceAnimData data = null;
        if (animMap.ContainsKey(name)) {
            data = animMap[name];
        } else {
            data = null;
        }
		if( data != null && data.isReference == true )
		{
		    foreach (var item in animMap) {
                if( item.Key.IndexOf( data.referenceName ) >= 0 )
				{
		            data = item.Value;
		            break;
				}
		    }
		}
        return data;
    }

    private void EnterCallback(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // During a transition the incoming clip is used; otherwise the current one.
        AnimatorClipInfo[] nextClipInfo  = animator.GetNextAnimatorClipInfo(layerIndex);
		if( nextClipInfo.Length == 0 )
		{
			nextClipInfo = animator.GetCurrentAnimatorClipInfo( layerIndex );
		}
		if( nextClipInfo.Length == 0 )
		{
			// 何もしない.
			return;
		}
		// Example: clip "Idle" looks up "Idle_FaceAnimList".
		string newClipName = nextClipInfo[ 0 ].clip.name + "_FaceAnimList";
		this.currentAnimData = Pickup( newClipName );
		// デフォルトに戻す.
		if( this.currentAnimData == null ){
			if( this.texDefault != null && this.matFace != null )
			{
				this.matFace.mainTexture = this.texDefault;
			}
		}
    }

    private void UpdateCallback(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {

		// 未割当て.
		if( this.currentAnimData == null )
		{
			return;
		}

        // 未割当て.
		if( this.currentAnimData.isValid == false )
        {
			return;
		}

		// 未割当て.
		if( this.matFace == null )
		{
			return;
		}

		var state = animator.GetCurrentAnimatorStateInfo( layerIndex );
        float normalizedTime = 0.0f;
        // Example: a looping 2 s state at normalizedTime 3.25 uses 0.25, so 0.5 s gives frame 15.
        // A non-looping state stays on its final frame.
        if (state.loop) {
            normalizedTime = state.normalizedTime - Mathf.Floor(state.normalizedTime);
        } else {
            normalizedTime = Mathf.Min(1.0f, state.normalizedTime);
        }
	    float nowTime = state.length * normalizedTime;
	    float fps = 30.0f;
	    int frame = (int)(nowTime * fps);

		var step = this.currentAnimData.GetFaceKeyFrame( frame );

        // Unknown texture names leave the current texture in place.
        if (this.texMap.ContainsKey(step.name))
        {
			this.matFace.mainTexture = this.texMap[ step.name ];
        }
    }
}
