/*
 * Flies a coin toward planet. After waitingTime it adds acceleration toward the planet that grows
 * with elapsed time, and it reports to callback with param on touching the planet or after 3
 * seconds.
 */
using UnityEngine;

public class coin_CNTRL : MonoBehaviour
{
	public GameObject planet;
	public TriggerCallback callback;
	public object param;
	public float accelerationScale = 500.0f;
	public float waitingTime = 1.5f;
	float timer;
	bool m_bHit;

	public void Initialize()
	{
		timer = 0.0f;
		m_bHit = false;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
	}

	void Update()
	{
		timer += Time.deltaTime;
		if ( timer > waitingTime )
		{
			Vector3 aimVector = planet.transform.position - transform.position;
			aimVector.Normalize();
			// Example: at timer 2.0 with scale 500, the acceleration is 1000 units/s².
			GetComponent<Rigidbody>().AddForce( timer * accelerationScale * aimVector, ForceMode.Acceleration );
			if ( m_bHit || timer > 3.0f )
			{
				if ( null != callback )
				{
					callback( this, param );
				}
			}
		}
	}

	void OnTriggerEnter( Collider collider )
	{
		if ( collider.gameObject == planet )
		{
			if ( null != callback )
			{
				callback( this, param );
			}
			m_bHit = true;
		}
	}

	public delegate void TriggerCallback( coin_CNTRL coin, object param );
}
