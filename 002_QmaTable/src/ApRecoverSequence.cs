/*
 * Runs the stamina (AP) recovery flow as a coroutine. A state loop first asks whether to recover,
 * then checks that the cached user data holds at least 100 stones. If it does not, the loop offers
 * the stone shop sub-scene; once enough stones are held, it sends the recovery request. Each
 * dialog step yields until the dialog object is destroyed, then reads a flag set by its button
 * callbacks. A shop visit always leads back to the stone check, so the player can shop repeatedly.
 * When the loop reaches Exit, the callback receives the Result; declining any dialog leaves both
 * flags false.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// AP回復シーケンス.
/// </summary>
public static class ApRecoverSequence
{
	/// <summary>
	/// シーケンス結果.
	/// </summary>
	public struct Result
	{
		/// <summary>
		/// Set only after the server call succeeded and the completion dialog was closed.
		/// </summary>
		public bool isRecoverd;	//回復したか？.
		public bool isError;	//通信エラー発生?.

		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init()
		{
			this.isRecoverd = false;
			this.isError = false;
		}
	}

	/// <summary>
	/// シーケンスステップ.
	/// </summary>
	private enum Step
	{
		Enter,
		RecoverComfirm,
		CheckStoneEnough,
		ConfirmUseStone,
		StoneShop,
		Recover,
		Exit,
	}

	/// <summary>
	/// シーケンス.
	/// </summary>
	/// <param name="_isRecoverd">Callback on recover.</param>
	public static IEnumerator CoSequence( UnityAction<Result> _isRecoverd )
	{
		Result result = new Result();
		result.Init();

		Step step = Step.RecoverComfirm;
		while( step != Step.Exit )
		{
			switch( step )
			{
				case Step.RecoverComfirm:
					{
						//確認ダイアログを表示.
						bool bDiagYes = false;
						{
							Dialog dialog = Dialog.CreateWithoutCanvas();
							dialog.SetMessage( Master.StringAccessor.Get( "QUEST_SELECT_NOT_ENOUGH_STAMINA" ) );
							var buttons = dialog.AddButtonSetYesNo( () => { bDiagYes = true; }, () => { bDiagYes = false; } );

							var list_button_no = new System.Collections.Generic.List<Button>();
							// Only the No button, the second of the Yes/No pair, is tied to the
							// checkbox.
							list_button_no.Add( buttons[ 1 ] );
							dialog.SetActiveCheckBox( list_button_no, Master.StringAccessor.Get( "QUEST_SELECT_NOT_ENOUGH_STAMINA_CHECKBOX" ) );
							// Waits until the dialog object is destroyed, so bDiagYes then holds
							// the choice; closing it without pressing Yes leaves it false.
							yield return new WaitWhile( () => { return dialog != null; } );
						}
						if( bDiagYes == true )
						{
							step = Step.CheckStoneEnough;
						}
						else
						{
							step = Step.Exit;
						}
					}
					break;

				case Step.CheckStoneEnough:
					{
						//石所持数が足りているか？.
						if( 100 <= ResponseCacheBase<UserDataCache>.Instance.Get().Stone )
						{
							step = Step.Recover;
						}
						else
						{
							step = Step.ConfirmUseStone;
						}
					}
					break;

				case Step.ConfirmUseStone:
					{
						//確認ダイアログを表示.
						bool bDiagYes = false;
						// This step is reached only from CheckStoneEnough when fewer than 100
						// stones are held, so with 30 stones the message shows 70.
						uint shortage = 100 - ResponseCacheBase<UserDataCache>.Instance.Get().Stone;//不足数.
						{
							Dialog dialog = Dialog.CreateWithoutCanvas();
							dialog.SetMessage( string.Format( Master.StringAccessor.Get( "STONE_MISSING" ), shortage ) );
							dialog.AddButtonSetYesNo(() => { bDiagYes = true; }, () => { bDiagYes = false; } );
							yield return new WaitWhile( () => { return dialog != null; } );
						}
						if( bDiagYes == true )
						{
							step = Step.StoneShop;
						}
						else
						{
							step = Step.Exit;
						}
					}
					break;

				case Step.StoneShop:
					{
						//石ショップへ移動.
						bool bSceneEnd = false;
						SceneStackBase sceneStack = SceneStackBase.FindLastAddedScene();
						sceneStack.AddSubScene( "ShopGem", null, ( _userData ) =>
						{
							bSceneEnd = true;
						} );
						// Blocks until the shop sub-scene reports its end through the callback.
						yield return new WaitWhile( () => { return bSceneEnd == false; } );
					}
					// Stones are counted again after the shop, so a purchase can lead on to
					// recovery, while no purchase leads back to the shortage dialog.
					step = Step.CheckStoneEnough;
					break;

				case Step.Recover:
					{
						//回復処理を行う.
						RequestParameter response = null;
						GameRequest.User.RecoveryAp( ( _response ) => { response = _response; } );
						// The request callback assigns response, so polling for non-null waits for
						// the reply.
						yield return new WaitWhile( () => { return response == null; } );

						//エラー時はダイアログを出して終わる.
						if( QmaRequest.IsErrorResponse( response ) == true )
						{
							// The error dialog is not awaited; the sequence exits right away with
							// isError set.
							Dialog dialog = QmaRequest.CreateErrorWithoutCanvas( response );
							dialog.AddButtonSetOK();
							result.isError = true;
						}
						else
						{
							//回復待ちの通知を取り消す.
							LocalNotificationHelper.Remove( LocalNotificationID.WaitingForRecoveryHeart );

							//回復完了ダイアログを表示.
							Dialog di = Dialog.CreateWithoutCanvas();
							di.SetTitle( Dialog.Title.Result );
							di.SetMessage( Master.StringAccessor.Get( "STAMINA_RECOVER_END" ) );
							di.AddButtonSetOK();
							// The result is marked recovered only after the player closes the
							// completion dialog.
							yield return new WaitWhile( () => { return di != null; } );

							result.isRecoverd = true;
						}
					}
					step = Step.Exit;
					break;

				default:
					step = Step.Exit;
					break;
			}
		}

		_isRecoverd( result );
	}
}
