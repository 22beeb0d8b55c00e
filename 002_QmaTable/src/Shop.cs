/*
 * Plays the shop BGM and wires the gem and avatar buttons. When one is pressed it plays the tab
 * sound and opens the "ShopGem" or "ShopAvatar" sub-scene through AddSubScene. Buttons left
 * unassigned are skipped. All handlers are registered before base.Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shop : MyPageSceneBase
{
    public Button m_buttonGem;
    public Button m_buttonAvatar;
    public Button m_buttonQuize;

    protected override System.Collections.IEnumerator Start()
    {
        PlayBgm("BGM_KOUBAI");

        if ( null != m_buttonGem )
        {
            m_buttonGem.onClick.AddListener(() =>
            {
                SoundPlayer.PlaySe("SD_SHOP_TAB");

                AddSubScene("ShopGem"
                    , null
                    , userData =>
                    {
                    }
                );
            });
        }

        if ( null != m_buttonAvatar )
        {
            m_buttonAvatar.onClick.AddListener(() =>
            {
                SoundPlayer.PlaySe("SD_SHOP_TAB");

                AddSubScene("ShopAvatar"
                    , null
                    , userData =>
                    {
                        var objReturn = userData.sceneReturn;

                        // The avatar sub-scene's dialog stores the strings "Yes" or "No" in
                        // sceneReturn. Any non-string value casts to null here.
                        var result = objReturn as string;

                        if ( null != result )
                        {
                        }
                    }
                );
            });
        }


        yield return base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }
}
