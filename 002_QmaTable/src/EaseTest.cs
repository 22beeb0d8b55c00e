/*
 * Empty MonoBehaviour; its Start and Update hooks contain no code.
 */
using UnityEngine;

public class EaseTest : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
	}
}
