// Stand-in for the Anima2D skinning plugin: a sprite mesh renderer that holds its material, and the pose manager component looked up beside it.
using UnityEngine;

namespace Anima2D
{
	public class SpriteMeshInstance : MonoBehaviour
	{
		[SerializeField] Material m_Material;

		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; } }
	}

	public class PoseManager : MonoBehaviour { }
}
