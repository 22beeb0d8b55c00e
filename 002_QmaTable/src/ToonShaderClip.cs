/*
 * Drives a material's _Clip float from a target Transform's world Y each frame.
 */
using UnityEngine;

public class ToonShaderClip : MonoBehaviour
{
	[SerializeField]
	private Renderer	m_Renderer;

	[SerializeField]
	private Transform	m_TransTarget;

	private Material	m_Material = null;
	private int			m_ShaderParamIndex = 0;

	public ToonShaderClip()
	{
	}

	private void Awake()
	{
		if ( m_Renderer == null ) {
			m_Renderer = GetComponent<Renderer>();
		}

		if ( (m_TransTarget == null) || (m_Renderer == null) ) {
			// Disabling stops Update, which needs both references.
			enabled = false;
			return;
		}

		// Cloning then reassigning keeps _Clip changes on this renderer only, not on others
		// sharing the material.
		m_Material = Instantiate<Material>( m_Renderer.sharedMaterial );

		m_Renderer.sharedMaterial = m_Material;
		m_ShaderParamIndex = Shader.PropertyToID( "_Clip" );
	}

	private void Update()
	{
		m_Material.SetFloat( m_ShaderParamIndex, m_TransTarget.position.y );
	}
}
