using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class DebugDeviceInfo : SceneFlowBase
{
	public Transform	transContents;
	public GameObject	objItem;
	public GameObject	objItemTitle;
	public GameObject	objItemValue;

	private IEnumerator Start( )
	{
		ScreenInfo.WipeOut( );
		objItem.SetActive( false );
		objItemTitle.SetActive( false );
		objItemValue.SetActive( false );
		yield return null;

		AddItem( "model", SystemInfo.deviceModel );
		AddItem( "name", SystemInfo.deviceName );
		AddItem( "id", SystemInfo.deviceUniqueIdentifier );

		AddItem( "graphic_id", SystemInfo.graphicsDeviceID.ToString( ) );
		AddItem( "graphic_name", SystemInfo.graphicsDeviceName );
		AddItem( "graphic_type", SystemInfo.graphicsDeviceType.ToString( ) );
		AddItem( "graphic_version", SystemInfo.graphicsDeviceVersion );
		AddItem( "graphic_memory_size", SystemInfo.graphicsMemorySize.ToString( ) );
		AddItem( "graphic_multi_threaded", SystemInfo.graphicsMultiThreaded.ToString( ) );
		AddItem( "graphic_shader_level", SystemInfo.graphicsShaderLevel.ToString( ) );
		AddItem( "max_texture_size", SystemInfo.maxTextureSize.ToString( ) );
		AddItem( "npot_support", SystemInfo.npotSupport.ToString( ) );
		AddItem( "operating_system", SystemInfo.operatingSystem );
		AddItem( "process_count", SystemInfo.processorCount.ToString( ) );
		AddItem( "process_frequency", SystemInfo.processorFrequency.ToString( ) );
		AddItem( "process_type", SystemInfo.processorType );
		AddItem( "supported_render_target_count", SystemInfo.supportedRenderTargetCount.ToString( ) );
		AddItem( "supports_3dtextures", SystemInfo.supports3DTextures.ToString( ) );
		AddItem( "supports_accelerometer", SystemInfo.supportsAccelerometer.ToString( ) );
		AddItem( "supports_compute_shaders", SystemInfo.supportsComputeShaders.ToString( ) );
		AddItem( "supports_gyroscope", SystemInfo.supportsGyroscope.ToString( ) );
		AddItem( "supports_image_effects", SystemInfo.supportsImageEffects.ToString( ) );
		AddItem( "supports_instancing", SystemInfo.supportsInstancing.ToString( ) );
		AddItem( "supports_location_service", SystemInfo.supportsLocationService.ToString( ) );
		AddItem( "supports_raw_shadow_depth_sampling", SystemInfo.supportsRawShadowDepthSampling.ToString( ) );
		AddItem( "supports_render_to_cubemap", SystemInfo.supportsRenderToCubemap.ToString( ) );
		AddItem( "supports_shadow", SystemInfo.supportsShadows.ToString( ) );
		AddItem( "supports_sparse_texture", SystemInfo.supportsSparseTextures.ToString( ) );
		AddItem( "supports_vibration", SystemInfo.supportsVibration.ToString( ) );
		AddItem( "system_memory_size", SystemInfo.systemMemorySize.ToString( ) );

		AddItem( "application_version", Application.version );
		AddItem( "application_install_mode", Application.installMode.ToString( ) );
		AddItem( "application_persistent_data_path", Application.persistentDataPath );
		AddItem( "application_data_path", Application.dataPath );
		AddItem( "application_streaming_assets_path", Application.streamingAssetsPath );
		AddItem( "application_temporary_cache_path", Application.temporaryCachePath );

		AddItem( "Screen.currentResolution", Screen.currentResolution.width.ToString( ) + "x" + Screen.currentResolution.height.ToString( ) );
		AddItem( "Screen.dpi", Screen.dpi.ToString( ) );
		AddItem( "Screen.fullScreen", Screen.fullScreen.ToString( ) );
		AddItem( "EventSystem.pixelDragThreshold", EventSystem.current.pixelDragThreshold.ToString( ) );

		AddItem( "API verson", TitleScene.GetAndroidApiVersion().ToString() );
		AddItem( "ex storage", AbUtil.GetExStorageRoot() );
		AddItem( "ex storage size", AbUtil.GetStorageFreeSize( AbUtil.GetExStorageRoot()).ToString() );
		AddItem( "persistent data size", AbUtil.GetStorageFreeSize( Application.persistentDataPath ).ToString() );

		AddItemTitle( "Supported texture format" );
		foreach( var f in System.Enum.GetValues( typeof( TextureFormat ) ) ) {
			try {
				if( SystemInfo.SupportsTextureFormat( (TextureFormat)f ) ) {
					AddItemValue( f.ToString() );
				}
			} catch {
			}
		}
		var sr = FindObjectOfType<ScrollRect>();
		if( sr) {
			sr.gameObject.SetActive( false );
			sr.gameObject.SetActive( true );
		}
		yield return null;
	}

	private void AddItem( string title, string value )
	{
		var obj = Object.Instantiate( objItem );

		Text	title_text;
		title_text = obj.transform.Find( "title" ).gameObject.GetComponent<Text>( );
		title_text.text = title;

		title_text = obj.transform.Find( "value" ).gameObject.GetComponent<Text>( );
		title_text.text = value;

		obj.transform.SetParent( transContents, false );
		obj.SetActive( true );
	}

	private void AddItemTitle( string title )
	{
		var obj = Object.Instantiate(objItemTitle);
		Text text = obj.transform.Find("title").gameObject.GetComponent<Text>();
		text.text = title;
		obj.transform.SetParent(transContents, false);
		obj.SetActive(true);
	}

	private void AddItemValue( string value )
	{
		var obj = Object.Instantiate(objItemValue);
		Text text = obj.transform.Find("value").gameObject.GetComponent<Text>();
		text.text = value;
		obj.transform.SetParent(transContents, false);
		obj.SetActive(true);
	}
};
