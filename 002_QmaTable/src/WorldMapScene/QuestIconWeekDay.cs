using UnityEngine;

namespace WorldMapScene
{
	/// <summary>
	/// Empty component, usable only as a marker on an object.
	/// </summary>
	public class QuestIconWeekDay : MonoBehaviour {
		// Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void Update()
		{}
	}
}
