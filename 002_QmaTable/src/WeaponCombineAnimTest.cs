/*
 * Sets up a weapon mix animation at start from one weapon detail looked up by id. That detail is
 * used as the base weapon before the mix and as all ten sozai entries. The before and after stats
 * use fixed values, and the inspector's m_bDaiseikou flag is passed on.
 */
using UnityEngine;
using System.Collections.Generic;
using QmaTableTypes;

public class WeaponCombineAnimTest : MonoBehaviour {

    public WeaponListMixAnim m_mixAnim;

    public bool m_bDaiseikou;
    
	// Use this for initialization
    void Start()
    {
        var weaponDetail = Master.WeaponAccessor.Find(10001);
        m_mixAnim.SetBaseWeaponBefore(100, 100, 100,
           100, weaponDetail);
        m_mixAnim.SetBaseWeaponAfter(200, 200, 200,
            200);
        // The list holds the same detail object ten times, not ten separate lookups.
        m_mixAnim.SetSozaiWeapons(new List<WeaponDetail>{
                weaponDetail,
                weaponDetail,
                weaponDetail,
                weaponDetail,
                weaponDetail,
                weaponDetail,
                weaponDetail,
                weaponDetail,
                weaponDetail,
                weaponDetail});

		m_mixAnim.SetIsDaiseikou(m_bDaiseikou);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
