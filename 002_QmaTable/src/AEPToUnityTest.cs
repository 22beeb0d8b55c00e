/*
 * Empty MonoBehaviour: its Awake, Start and Update hooks do nothing.
 */
using UnityEngine;

public class AEPToUnityTest : MonoBehaviour
{
	private void Awake()
	{
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
