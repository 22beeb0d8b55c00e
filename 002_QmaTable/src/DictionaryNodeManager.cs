/*
 * Builds the album dictionary's node list for one rarity at a time. CreateList turns the cached
 * album entries into master fragment records and splits them into five per-rarity lists.
 * BadgeDispStatus and the node coroutines read those lists, so CreateList must run after the album
 * cache is filled and before either of them. CreateAlbumNodeList stores the tap and grow callbacks
 * that UpdateAlbumNodeList later reuses. Both coroutines replace the children under the given root
 * with one loaded prefab instance per fragment.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QmaTableTypes;
using UnityEngine;
using UnityEngine.Events;

public class DictionaryNodeManager : MonoBehaviour
{
    /** NodeのPath格納変数 */
    private string m_nodePath = "SceneData/Dictionary/Node_CardDungeon.prefab";

    /** Nodeのリスト */
    private List<AlbumNode> m_nodeList;

    /** アルバムデータのリスト */
    private List<QmaAlbumInstanceData> m_albumDataList;

    /** マスターデータの絞り込みリスト */
    private List<FragmentsDetail> m_fragmentsDataAllList;
    /// <summary>
    /// Per-rarity subsets of the full list, replaced by CreateList; SetListFromRarity and
    /// BadgeDispStatus hand out these same list objects, not copies.
    /// </summary>
    private List<FragmentsDetail> m_fragmentsDataListN;
    private List<FragmentsDetail> m_fragmentsDataListR;
    private List<FragmentsDetail> m_fragmentsDataListSR;
    private List<FragmentsDetail> m_fragmentsDataListSSR;
    private List<FragmentsDetail> m_fragmentsDataListUR;

    /** Nodeのタップ時に呼ばれるイベント */
    private UnityAction<uint> m_moveAction;

    /** Nodeの成長完了時に呼ばれるイベント */
    private UnityAction<uint> m_growEndAction;

    private QmaEnums.Rarity m_rarity = QmaEnums.Rarity.UltimateRare;

    /// <summary>
    /// Coroutine that clears the root and builds one MoveAndGrow node per fragment of _rarity,
    /// yielding a frame whenever the load is unfinished. The callbacks are kept for later
    /// UpdateAlbumNodeList calls. Example: three Rare fragments give three loads and three nodes,
    /// in list order.
    /// </summary>
    public IEnumerator CreateAlbumNodeList(Transform _nodeRoot, QmaEnums.Rarity _rarity, UnityAction<uint> _moveAction, UnityAction<uint> _growEndAction)
    {
        foreach (Transform child in _nodeRoot)
        {
            Destroy(child.gameObject);
        }

        
        m_rarity = _rarity;

        List<FragmentsDetail> albumList = new List<FragmentsDetail>();
        // Receives the shared per-rarity list itself; a rarity outside the five cases yields an
        // empty list and no nodes.
        albumList = SetListFromRarity(m_rarity);
        
        // Only the tracking list is cleared here; the node objects themselves go with the
        // destroyed children.
        m_nodeList.Clear();
        
        m_moveAction = _moveAction;
        m_growEndAction = _growEndAction;
        
        // Each iteration issues a fresh async request for the same prefab path and waits for it,
        // so the loads run one after another and never overlap.
        for (int i = 0; i < albumList.Count; i++)
        {
            /** ロードが終わるまで次のフレーム以降に送る */
            AbAsyncLoadRequest resReq =
                AbUtil.CreateResourceDefaultAsync<GameObject>(m_nodePath);
            while (!resReq.isDone)
            {
                yield return null;
            }
            
            GameObject nodeObj = Instantiate(resReq.GetAsset<GameObject>(), _nodeRoot);
            
            
            AlbumNode node = nodeObj.GetComponent<AlbumNode>();
            node.InitializeNode(albumList[i].fragments_id, AlbumNode.NodeType.MoveAndGrow, null, m_moveAction, m_growEndAction);

            m_nodeList.Add(node);
        }
        yield return null;
    }


    /// <summary>
    /// Same rebuild as CreateAlbumNodeList but without taking callbacks. Nodes get whatever
    /// m_moveAction and m_growEndAction the last CreateAlbumNodeList stored, which are null if it
    /// never ran.
    /// </summary>
    public IEnumerator UpdateAlbumNodeList(Transform _nodeRoot, QmaEnums.Rarity _rarity)
    {
        foreach (Transform child in _nodeRoot)
        {
            Destroy(child.gameObject);
        }

        m_rarity = _rarity;

        List<FragmentsDetail> albumList = new List<FragmentsDetail>();
        albumList = SetListFromRarity(m_rarity);

        m_nodeList.Clear();

        for (int i = 0; i < albumList.Count; i++)
        {
            /** ロードが終わるまで次のフレーム以降に送る */
            AbAsyncLoadRequest resReq =
                AbUtil.CreateResourceDefaultAsync<GameObject>(m_nodePath);
            while (!resReq.isDone)
            {
                yield return null;
            }
            
            GameObject nodeObj = Instantiate(resReq.GetAsset<GameObject>(), _nodeRoot);
            
            
            AlbumNode node = nodeObj.GetComponent<AlbumNode>();
            node.InitializeNode(albumList[i].fragments_id, AlbumNode.NodeType.MoveAndGrow, null, m_moveAction, m_growEndAction);

            m_nodeList.Add(node);
        }

        yield return null;


    }
    /// <summary>
    /// Maps a rarity to its per-rarity list by reference; a value outside the five cases returns a
    /// new empty list.
    /// </summary>
    private List<FragmentsDetail> SetListFromRarity(QmaEnums.Rarity _rarity)
    {
        List<FragmentsDetail> setList = new List<FragmentsDetail>();

        switch (_rarity)
        {
            case QmaEnums.Rarity.Normal:
                setList = m_fragmentsDataListN;
                break;

            case QmaEnums.Rarity.Rare:
                setList = m_fragmentsDataListR;
                break;

            case QmaEnums.Rarity.SuperRare:
                setList = m_fragmentsDataListSR;
                break;

            case QmaEnums.Rarity.SuperSuperRare:
                setList = m_fragmentsDataListSSR;
                break;

            case QmaEnums.Rarity.UltimateRare:
                setList = m_fragmentsDataListUR;
                break;
        }

        return setList;
    }
    
    /// <summary>
    /// Turns each cached album entry into its master fragment record, drops records whose
    /// fragments_id is 0, then rebuilds the five rarity lists from the full list.
    /// </summary>
    public void CreateList()
    {
        m_albumDataList = ResponseCacheBase<AlbumCache>.Instance.List;
        
        for (int i = 0; i < m_albumDataList.Count; i++)
        {
            FragmentsDetail fragData = Master.FragmentsAccessor.Find(m_albumDataList[i].FragmentsId);
            if (fragData.fragments_id != 0)
            {
                m_fragmentsDataAllList.Add(fragData);
            }
        }

        m_fragmentsDataListN = m_fragmentsDataAllList.Where(detail => detail.rarity == QmaEnums.Rarity.Normal).ToList();
        m_fragmentsDataListR = m_fragmentsDataAllList.Where(detail => detail.rarity == QmaEnums.Rarity.Rare).ToList();
        m_fragmentsDataListSR = m_fragmentsDataAllList.Where(detail => detail.rarity == QmaEnums.Rarity.SuperRare).ToList();
        m_fragmentsDataListSSR = m_fragmentsDataAllList.Where(detail => detail.rarity == QmaEnums.Rarity.SuperSuperRare).ToList();
        m_fragmentsDataListUR = m_fragmentsDataAllList.Where(detail => detail.rarity == QmaEnums.Rarity.UltimateRare).ToList();
    }
    
    /// <summary>
    /// Returns true as soon as one fragment of the rarity has MultiCount at or above MaxCount,
    /// unless both counts are zero or below, which is skipped. Example: counts (2,5) skip, (0,0)
    /// skip, (3,3) return true. An empty list returns false.
    /// </summary>
    public bool BadgeDispStatus(QmaEnums.Rarity _rarity)
    {
        bool statusFlg = false;
        
        List<FragmentsDetail> setList = new List<FragmentsDetail>();

        switch (_rarity)
        {
            case QmaEnums.Rarity.Normal:
                setList = m_fragmentsDataListN;
                break;

            case QmaEnums.Rarity.Rare:
                setList = m_fragmentsDataListR;
                break;

            case QmaEnums.Rarity.SuperRare:
                setList = m_fragmentsDataListSR;
                break;

            case QmaEnums.Rarity.SuperSuperRare:
                setList = m_fragmentsDataListSSR;
                break;

            case QmaEnums.Rarity.UltimateRare:
                setList = m_fragmentsDataListUR;
                break;
        }
        
        for (int i = 0; i < setList.Count; i++)
        {
            QmaAlbumInstanceData albumData = ResponseCacheBase<AlbumCache>.Instance.Find(setList[i].fragments_id);
            
            if (albumData.MultiCount >= albumData.MaxCount)
            {
                if (albumData.MultiCount <= 0 && albumData.MaxCount <= 0)
                {
                    statusFlg = false;
                    continue;
                }
                else
                {
                    statusFlg = true;
                    break;
                }
            }
        }

        return statusFlg;
    }

    /// <summary>
    /// Allocates every list before Start or any caller runs, so Clear, Add and Count in the other
    /// methods don't meet null.
    /// </summary>
    private void Awake()
    {
        m_nodeList = new List<AlbumNode>();
        m_albumDataList = new List<QmaAlbumInstanceData>();
        m_fragmentsDataAllList = new List<FragmentsDetail>();
        m_fragmentsDataListN = new List<FragmentsDetail>();
        m_fragmentsDataListR = new List<FragmentsDetail>();
        m_fragmentsDataListSR = new List<FragmentsDetail>();
        m_fragmentsDataListSSR = new List<FragmentsDetail>();
        m_fragmentsDataListUR = new List<FragmentsDetail>();
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
