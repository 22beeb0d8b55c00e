/*
 * Shows one fragment's icon, level, experience gauge and level-up marker. Levels are read from an
 * ascending table of experience thresholds: the first index whose threshold is above the
 * experience is the level. SetExp fills the gauge, PlayLvUp turns on the marker when that index
 * goes up, and CoSetExp animates between two values using both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static ObjNullChecker;

namespace DungeonResult
{
	public class FragmentsNode: MonoBehaviour
	{
		[ SerializeField, NotNull ]
		private GameObject		m_objLvUp			= null;
		[ SerializeField, NotNull ]
		private Text			m_textLv			= null;

		[ SerializeField, NotNull ]
		private Image			m_imageFragments	= null;
		[ SerializeField, NotNull ]
		private Image			m_imageExpGauge		= null;


		public uint level { set{ m_textLv.text = value.ToString(); } }

		public void LoadImage( string path )
		{
			Texture2D texture = AbUtil.CreateResourceDefault< Texture2D >( path );
			
			if( null == texture )
			{
				return;
			}
			
			m_imageFragments.sprite = Sprite.Create(
				texture,
				new Rect( 0, 0, texture.width, texture.height ),
				Vector2.one * 0.5f
			);
		}

		/**
		 * レベルアップの演出再生
		 * expTableはレベルの下限表なので、レベル1=expTable[0]、レベル2=expTable[1] というasset準拠
		 */
		public void PlayLvUp( uint fromExp, uint toExp, uint[] expTable )
		{
			// For example, with the table {0,100,250}, fromExp 50 gives index 1 and toExp 120
			// gives index 2, so the marker is shown. It is only ever switched on here, and Start
			// hides it.
			uint idxBegin = (uint)Array.FindIndex( expTable, ( uint val ) => fromExp < val );
			uint idxEnd   = (uint)Array.FindIndex( expTable, ( uint val ) => toExp   < val );
			
			if( idxEnd <= idxBegin )
			{
				return;
			}
			
			m_objLvUp.SetActive( true );
		}
		
		/**
		 * expからゲージを算出し、レベルを計算
		 * expTableはレベルの下限表なので、レベル1=expTable[0]、レベル2=expTable[1] というasset準拠
		 */
		public void SetExp( uint exp, uint[] expTable )
		{
			// レベル計算
			int idxFound = Array.FindIndex( expTable, ( uint val ) => exp < val );
			// Experience at or above the last threshold gives a full gauge and a level equal to
			// the table length.
			if( idxFound < 0 )
			{
				m_imageExpGauge.fillAmount = 1.0f;
				level                      = (uint)expTable.Length;
				return;
			}
			uint idxLess = (uint)idxFound;
			// Experience below the first entry gives 0, so this unsigned index wraps and the
			// lookups below fail.
			uint levelpre = idxLess - 1u;

			// 次レベルまでの経験値
			uint needExpPre = expTable[ levelpre ];
			uint needExp = expTable[ levelpre + 1 ];
			
			// ゲージ算出
			float gauge = (float)( exp - needExpPre ) / (float)( needExp - needExpPre );
			
			m_imageExpGauge.fillAmount = gauge;
			level                      = idxLess;
		}
		
		public void SetExp( uint fromExp, uint toExp, uint[] expTable )
		{
			// Sets the final state first, then checks whether the level went up between the two
			// values.
			SetExp( toExp, expTable );
			PlayLvUp( fromExp, toExp, expTable );
		}
		
		/**
		 * レベルアップの演出をしての増減
		 * ゲージの演出をするとき用
		 */
		public IEnumerator CoSetExp( uint fromExp, uint toExp, uint[] expTable, float time )
		{
			var   curve   = AnimationCurve.Linear( 0, (float)fromExp, time, toExp );
			// preExp carries over from one tick to the next, so each tick only compares with the
			// value shown just before it.
			uint preExp = fromExp;

			var coroutine = Utils.CoWaitTime(
				time,
				( float elapsedTime ) =>
				{
					uint exp = (uint)curve.Evaluate( elapsedTime );
					SetExp( exp, expTable );
					PlayLvUp( preExp, exp, expTable );
					preExp = exp;
				},
				null
			);

			// Steps the wait coroutine by hand, one step per frame. Its cancel callback is null,
			// so there is no skip check here.
			while( coroutine.MoveNext() )
			{
				yield return null;
			}
			
		}
	
		void Start()
		{
			m_objLvUp.SetActive( false );
		}
	}
}
