/*
 * Weapon market menu whose three tap handlers open the merge, fragment merge or sell sub scene.
 */
using UnityEngine;

public class MarketWeapon : MyPageSceneBase
{
  public void OnTapMarge()
  {
    AddSubScene( "WeaponMarge" );
  }

  public void OnTapFragmentsMarge()
  {
    AddSubScene( "WeaponFragmentsMarge" );
  }

  public void OnTapSell()
  {
    AddSubScene( "WeaponSell" );
  }
}
