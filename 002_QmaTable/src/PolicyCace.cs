/*
 * Records a revision number per policy kind from server responses. Parse on the cache hands the
 * response to one PolicyInstanceData, which merges the need_kind and need_rev arrays into its
 * dictionary. GetRevision then reads a kind's revision, giving 0 for kinds never reported, and Get
 * returns that same inner object, not a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PolicyCace : ResponseCacheBase<PolicyCace>
{
	private PolicyInstanceData policyInstance;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
		policyInstance = new PolicyInstanceData();
	}

	/// <summary>
	/// レスポンスをパースする
	/// </summary>
	/// <param name="_obj">パーサー</param>
	public override void Parse(object _obj)
	{
		policyInstance.Parse(_obj);
	}

	/// <summary>
	/// データを取得する
	/// </summary>
	public PolicyInstanceData Get()
	{
		return policyInstance;
	}

	/// <summary>
	/// ポリシー内部クラス
	/// </summary>
	public class PolicyInstanceData
	{

		Dictionary<GameRequest.Policy.PolicyKind, int> m_Revision;

		public int GetRevision(GameRequest.Policy.PolicyKind kind)
		{
			if (m_Revision.ContainsKey(kind))
			{
				return m_Revision[kind];
			}

			return 0;
		}

		/// <summary>
		/// レスポンスをパースする
		/// </summary>
		/// <param name="_obj">パーサー</param>
		public void Parse(object _obj)
		{
			// The dictionary is created on the first Parse and reused, so later responses merge
			// into it.
			if (m_Revision == null)
			{
				m_Revision = new Dictionary<GameRequest.Policy.PolicyKind, int>();
			}

            Dictionary<string, object> dic = _obj as Dictionary<string, object>;
            if (dic.ContainsKey("need_kind") && dic.ContainsKey("need_rev"))
            {
                IList kind_list = dic["need_kind"] as IList;
                IList rev_list = dic["need_rev"] as IList;

                // The two arrays are read as pairs by position; if their lengths differ, the whole
                // response is ignored and the stored revisions stay unchanged.
                if (kind_list.Count == rev_list.Count)
                {
                    for (int i = 0; i < rev_list.Count; i++)
                    {
                        // Example: need_kind holding a kind's name with need_rev holding 3 stores
                        // revision 3 for that kind, overwriting any earlier value; the kind text
                        // must match a PolicyKind name or number.
                        GameRequest.Policy.PolicyKind kind = (GameRequest.Policy.PolicyKind)System.Enum.Parse(typeof(GameRequest.Policy.PolicyKind), kind_list[i].ToString());
                        int revision = int.Parse(rev_list[i].ToString());

                        if (m_Revision.ContainsKey(kind))
                        {
                            m_Revision[kind] = revision;
                        }
                        else
                        {
                            m_Revision.Add(kind, revision);
                        }
                    }
                }
            }
        }
    }

}
