/*
 * Computes one shared output frame from the screen size and an AspectRatioKeeperParameter asset,
 * and shows bars over the unused space. When the screen is narrower than ratio1, the frame keeps
 * ratio1 with bars above and below; when it is wider than ratio2, the frame keeps ratio2 with bars
 * left and right. Between the two ratios the whole screen is used. CalcParam caches the result in
 * static state and recomputes it only when the screen size or the asset's hash changes, raising a
 * counter each time. GetInfo is the entry point for this class and for the camera and canvas
 * components, which compare the counter to skip unchanged frames.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class AspectRatioKeeperManager : MonoBehaviour
{
	public struct Info
	{
		public uint updateCount;
		
		public AspectRatioKeeperParameter	m_Param;
		public float						m_ScreenRatio;	//画面のアスペクト比.
		public float						m_ScreenX;		//出力する枠の位置.
		public float						m_ScreenY;		//出力する枠の位置.
		public float						m_ScreenW;		//出力する枠の幅.
		public float						m_ScreenH;		//出力する枠の高さ.
		public KeepMode						m_Mode;

		/// <summary>
		/// These properties read the static s_Info, not this copy's fields, so every Info reports
		/// the latest values; updateCount is the exception and stays the copy's own.
		/// </summary>
		public float						screenRatio{ get{ return s_Info.m_ScreenRatio; } } 
		public float						ratio1		{ get{ return s_Info.m_Param.ratio1; } } 
		public float						ratio2		{ get{ return s_Info.m_Param.ratio2; } } 

		public float						screenX		{ get{ return s_Info.m_ScreenX; } } 
		public float						screenY		{ get{ return s_Info.m_ScreenY; } } 
		public float						screenW		{ get{ return s_Info.m_ScreenW; } } 
		public float						screenH		{ get{ return s_Info.m_ScreenH; } } 

		
		public float						offsetX		{ get{ return s_Info.m_Param.offsetX; } } 
		public float						offsetY		{ get{ return s_Info.m_Param.offsetY; } } 

		public KeepMode						mode		{ get{ return s_Info.m_Mode; } } 
		public float						spaceTop	{ get{ return s_Info.m_SpaceH1; } } 
		public float						spaceBottom	{ get{ return s_Info.m_SpaceH2; } } 
		public float						spaceLeft	{ get{ return s_Info.m_SpaceW1; } } 
		public float						spaceRight	{ get{ return s_Info.m_SpaceW2; } }

		public float						m_SpaceH1;//余白.
		public float						m_SpaceH2;//余白.

		public float						m_SpaceW1;//余白.
		public float						m_SpaceW2;//余白.
	}

	public enum KeepMode
	{
		Full		= 0,
		KeepRatio1	= 1,
		KeepRatio2	= 2,
	}
	



	[SerializeField]
	private Camera			m_Cam;

	/// <summary>
	/// The bar objects need a SpriteRenderer; up and down are shown in KeepRatio1, left and right
	/// in KeepRatio2.
	/// </summary>
	[SerializeField]
	private GameObject		m_ObjUp;
	[SerializeField]
	private GameObject		m_ObjDown;

	[SerializeField]
	private GameObject		m_ObjLeft;
	[SerializeField]
	private GameObject		m_ObjRight;

	private UInt32			m_Counter;

	
	
	private static AspectRatioKeeperParameter	s_Parameter = null;
	private static Info							s_Info;
	private static UInt32						s_UpdateCounter;
	/// <summary>
	/// s_ScreenX, s_ScreenY and s_HashCode together form the key CalcParam compares against.
	/// </summary>
	private static int							s_HashCode;
	private static int							s_ScreenX;
	private static int							s_ScreenY;



	//情報を取得する.
	public static Info GetInfo()
	{
		CalcParam();
		return s_Info;
	}



	private void Start()
	{
		Execute();
	}

	private void LateUpdate()
	{
		Execute();
	}
	
	private static void CalcParam()
	{
		if( s_Parameter == null ) { s_Parameter = Resources.Load<AspectRatioKeeperParameter>( "AspectRatioKeeperParameter" ); }


		int	hashcode = s_Parameter.GetHashCode();
		// While the size and the asset hash are unchanged, nothing is recomputed and the counter
		// stays the same.
		if( (s_ScreenX == Screen.width)&&(s_ScreenY == Screen.height)&&(s_HashCode == hashcode) ) return;

		s_ScreenX = Screen.width;
		s_ScreenY = Screen.height;
		s_HashCode = hashcode;

		s_Info.m_Param = s_Parameter;
		s_Info.m_ScreenRatio = (float)Screen.width / (float)Screen.height;
		// This branch handles screens narrower than ratio1. For example, 1080×2400 gives 0.45 <
		// 0.5625, so the value held in width, which is the frame height, is floor(1080 / 0.5625) =
		// 1920. With offsetY 0.5, the 480 spare pixels split into 240 at the top and 240 at the
		// bottom.
		if( s_Info.m_ScreenRatio < s_Info.m_Param.ratio1 )
		{
			s_Info.m_Mode = KeepMode.KeepRatio1;

			float	width = (float)Math.Floor( (float)Screen.width / s_Info.m_Param.ratio1 );
			float	space = (float)Screen.height - width;

			s_Info.m_SpaceW1 = 0.0f;
			s_Info.m_SpaceW2 = 0.0f;
			s_Info.m_SpaceH1 = (float)Math.Floor( space * s_Info.m_Param.offsetY );
			s_Info.m_SpaceH2 = space - s_Info.m_SpaceH1;

			s_Info.m_ScreenX = 0.0f;
			// Pixel rects start at the bottom, so the frame sits just above the bottom space.
			s_Info.m_ScreenY = s_Info.m_SpaceH2;
			s_Info.m_ScreenW = Screen.width;
			s_Info.m_ScreenH = width;
		}
		else if( s_Info.m_ScreenRatio > s_Info.m_Param.ratio2 )
		{
			s_Info.m_Mode = KeepMode.KeepRatio2;

			float	height = (float)Math.Floor( (float)Screen.height * s_Info.m_Param.ratio2 );
			float	space = (float)Screen.width - height;
			
			s_Info.m_SpaceW1 = (float)Math.Floor( space * s_Info.m_Param.offsetX );
			s_Info.m_SpaceW2 = space - s_Info.m_SpaceW1;
			s_Info.m_SpaceH1 = 0.0f;
			s_Info.m_SpaceH2 = 0.0f;

			s_Info.m_ScreenX = s_Info.m_SpaceW1;
			s_Info.m_ScreenY = 0.0f;
			s_Info.m_ScreenW = height;
			s_Info.m_ScreenH = Screen.height;
		}
		else
		{
			s_Info.m_Mode = KeepMode.Full;
			s_Info.m_SpaceW1 = 0.0f;
			s_Info.m_SpaceW2 = 0.0f;
			s_Info.m_SpaceH1 = 0.0f;
			s_Info.m_SpaceH2 = 0.0f;
			s_Info.m_ScreenX = 0.0f;
			s_Info.m_ScreenY = 0.0f;
			s_Info.m_ScreenW = Screen.width;
			s_Info.m_ScreenH = Screen.height;
		}

		// Raising the counter tells every consumer that compares it to redo its layout.
		s_UpdateCounter++;
		s_Info.updateCount = s_UpdateCounter;
	}
	
	private void Execute()
	{
		Info	info = GetInfo();
		if( m_Counter == info.updateCount ) return;
		m_Counter = info.updateCount;


		switch( info.mode )
		{
		case KeepMode.KeepRatio1:
			m_ObjUp.SetActive( true );
			m_ObjDown.SetActive( true );
			m_ObjLeft.SetActive( false );
			m_ObjRight.SetActive( false );

			{
				float	ratioS = (float)Screen.width / (float)Screen.height;

				SpriteRenderer	sprU = m_ObjUp.GetComponent<SpriteRenderer>();
				SpriteRenderer	sprD = m_ObjDown.GetComponent<SpriteRenderer>();

				// Bars are sized in units where the screen is 10 tall. A top space of 240 out of
				// 2400 pixels gives a bar 1 unit tall centred at y 4.5, so its top edge meets 5.
				float	rateU = info.spaceTop / (float)Screen.height;
				float	rateD = info.spaceBottom / (float)Screen.height;
				
				float	heightU = 10.0f * rateU;
				float	heightD = 10.0f * rateD;
				float	width = 10.0f * ratioS;//予めwidthが正方形になるように縮小しておくと、表示する際に高さの計算が直感的になるので。
				
				sprU.size = new Vector2( width, heightU );
				sprD.size = new Vector2( width, heightD );

				m_ObjUp.transform.localPosition = new Vector3( 0.0f, 5.0f - ( heightU * 0.5f ), 0.0f );
				m_ObjDown.transform.localPosition = new Vector3( 0.0f, -5.0f + ( heightD * 0.5f ), 0.0f );

				m_Cam.enabled = true;
			}
			break;

		case KeepMode.KeepRatio2:
			m_ObjUp.SetActive( false );
			m_ObjDown.SetActive( false );
			m_ObjLeft.SetActive( true );
			m_ObjRight.SetActive( true );

			{
				float	ratioW = (float)Screen.width / (float)Screen.height;

				SpriteRenderer	sprL = m_ObjLeft.GetComponent<SpriteRenderer>();
				SpriteRenderer	sprR = m_ObjRight.GetComponent<SpriteRenderer>();

				float	rateL = info.spaceLeft / (float)Screen.width;
				float	rateR = info.spaceRight / (float)Screen.width;

				// The screen is 10 × ratioW units wide; each side bar takes its share of that
				// width and is centred so its outer edge meets the screen edge.
				float	width = 10.0f * ratioW;
				float	widthL = width * rateL;
				float	widthR = width * rateR;
				float	height = 10.0f;

				sprL.size = new Vector2( widthL, height );
				sprR.size = new Vector2( widthR, height );
				
				m_ObjLeft.transform.localPosition = new Vector3(( -width * 0.5f ) + ( widthL * 0.5f ), 0.0f, 0.0f );
				m_ObjRight.transform.localPosition = new Vector3( ( width * 0.5f ) - ( widthR * 0.5f ), 0.0f, 0.0f );

				m_Cam.enabled = true;
			}
			break;

		case KeepMode.Full:
			m_ObjUp.SetActive( false );
			m_ObjDown.SetActive( false );
			m_ObjLeft.SetActive( false );
			m_ObjRight.SetActive( false );

			// Full mode shows no bars, so the bar camera is switched off.
			m_Cam.enabled = false;
			break;

		default:
			throw new Exception();
		}
	}
}
