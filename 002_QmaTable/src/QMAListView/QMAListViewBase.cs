/*
 * Keeps a scrollable list of node components under a content root. It routes each node's tap,
 * long-tap and destroy events into single-select or multi-select handling, and offers batch
 * operations, sorting and filtering over the current children. AddNode parents a node and wires
 * its button events. A tap then goes through OnSelectNode, which either raises OnSingleSelect or
 * passes the node to OnMultiSelectNode to toggle it in a dictionary keyed by instance ID. That
 * dictionary is the only selection state; GetSelections, GetUnselections and the batch helpers all
 * read it. Filtering stores predicates, an AND/OR mode and an exempt list, and affects visibility
 * only when SetEnableFilter is called.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using static ObjNullChecker;

namespace QMAListView
{
    /// <summary>
    /// Generic over the node type, so events and queries hand back the concrete node subclass
    /// rather than the base node class.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class QMAListViewBase<T> : MonoBehaviour where T : QMAListViewNode
    {
        /// <summary>リストのノードのルート</summary>
        [SerializeField, NotNull, Header("GameObjects")]
        private Transform m_transformContentRoot;

        /// <summary>選択できるモード</summary>
        private eSelectMode m_selectMode;

        /// <summary>リストの選択数の上限</summary>
        public int MultiSelectLimitNum
        {
            get { return m_multiSelectLimitNum; }
        }
        /// <summary>
        /// Starts at int.MaxValue, so multi-selection is effectively unlimited until
        /// SetMultiSelectLimitNum is called.
        /// </summary>
        private int m_multiSelectLimitNum = int.MaxValue;

        // 単一選択機能
        /// <summary>単一選択イベント</summary>
        public OnSingleSelectEvent<T> OnSingleSelect
        {
            get { return m_onSingleSelect; }
        }
        private OnSingleSelectEvent<T> m_onSingleSelect = new OnSingleSelectEvent<T>();

        // 複数選択機能
        /// <summary>複数選択イベント</summary>
        public OnMultiSelectEvent<T> OnMultiSelect
        {
            get { return m_onMultiSelect; }
        }
        private OnMultiSelectEvent<T> m_onMultiSelect = new OnMultiSelectEvent<T>();
        /// <summary>
        /// Multi-selection state: the key is the node's GetInstanceID and the value is the node
        /// itself, so Count is the number currently selected and a node can appear at most once.
        /// </summary>
        private Dictionary<int, T> m_dictMultiselects = new Dictionary<int, T>();

        // 長押し機能
        public OnLongTapEvent<T> OnLongTap
        {
            get { return m_onLongTap; }
        }
        private OnLongTapEvent<T> m_onLongTap = new OnLongTapEvent<T>();

        // フィルター
        private eFilterMode m_filterMode = eFilterMode.OR;
        /// <summary>
        /// Predicates are combined according to m_filterMode, and only when SetEnableFilter(true)
        /// runs; adding or clearing them changes nothing on screen by itself.
        /// </summary>
        private List<FilterFunc> m_listFilterFunc = new List<FilterFunc>();
        /// <summary>
        /// Exempt nodes are never hidden by filtering. Enabling the filter sets them active, and
        /// disabling it leaves their active state as it is.
        /// </summary>
        private List<T> m_listFilterIgnore = new List<T>();

        /// <summary>リストのGameObject</summary>
        public Transform ListRoot
        {
            get { return m_transformContentRoot; }
        }

        /// <summary>リスト内のノード達</summary>
        public T[] Nodes
        {
            // Builds a new array on every access, including inactive children, so nodes hidden by
            // the filter are still returned, and the search also reaches deeper descendants of the
            // root.
            get { return m_transformContentRoot.GetComponentsInChildren<T>(true); }
        }

        private ScrollRect m_scrollRect;
        private ScrollRect ScrollRect
        {
            get
            {
                // Looked up once and cached, because GetComponent is comparatively costly.
                if (null == m_scrollRect)
                    m_scrollRect = GetComponent<ScrollRect>();
                return m_scrollRect;
            }
        }

        /// <summary>
        /// ノードを追加する
        /// </summary>
        /// <param name="node">ノード</param>
        public void AddNode(T node)
        {
            //親子関係の設定
            node.transform.SetParent(m_transformContentRoot, false);

            // ノードのマルチタップイベントをセットする
            node.OnSelect.AddListener(() => { this.OnSelectNode(node, true); });
            // Taps (the listener above) and long taps pass sendEvent true, so user input always
            // raises the list's events.
            node.OnLongTap.AddListener(() => { this.OnLongTapNode(node, true); });
            // When a node is destroyed it leaves the selection silently, so the dictionary never
            // keeps an entry for a dead object and no OnMultiSelect fires.
            node.OnDestroyNode.AddListener(() => { this.RemoveMultiSelect(node, false); });
        }


        /// <summary>
        /// 現在リストにあるノードを全て削除。
        /// ※破棄されたくないノードがある場合はignoreNodesを使用。
        /// </summary>
        /// <param name="ignoreNodes">無視するノード</param>
        public void ClearAllNode(T[] ignoreNodes = null)
        {
            // Destroy is deferred to the end of the frame, so these nodes still show up in Nodes
            // for the rest of the current frame. They leave the selection through their
            // OnDestroyNode listener.
            foreach (T node in Nodes)
            {
                if (ignoreNodes != null)
                {
                    bool ignore = false;
                    for (int i = 0; i < ignoreNodes.Length; i++)
                    {
                        // Plain reference comparison against the caller's array, so only the exact
                        // same component instances are kept.
                        if (ignoreNodes[i] == node)
                        {
                            ignore = true;
                            break;
                        }
                    }

                    if (ignore)
                        continue;
                }

                Destroy(node.gameObject);
            }
        }


        /// <summary>
        /// 単一/複数選択モードの切り替え
        /// </summary>
        /// <param name="mode">Single: 単一選択モード、それ以外: 複数選択モード</param>
        public void SetSelectMode(eSelectMode mode)
        {
            m_selectMode = mode;
        }


        /// <summary>
        /// 制限数の設定
        /// </summary>
        /// <param name="num">複数選択の制限数。</param>
        public void SetMultiSelectLimitNum(int num)
        {
            // The limit is applied only when a node is being added, so all current selections are
            // cleared instead of trimmed. Because sendEvent is true, OnMultiSelect fires once for
            // each node that was selected.
            m_multiSelectLimitNum = num;

            // 制限数の変更時は、現在の選択を全て解除します。
            SetSelectAllUnselected();
        }


        /// <summary>
        /// 複数選択機能のノードを全て複数選択状態にする
        /// </summary>
        public void SetSelectAllSelected()
        {
            BatchNodes((T node) =>
            {
                // AddMultiSelect goes through OnSelectNode, so in Single mode this raises
                // OnSingleSelect once for every node. In multi mode it stops adding at the limit:
                // with a limit of 3 and 5 nodes, the first 3 in child order become selected.
                AddMultiSelect(node, true);
            });
        }


        /// <summary>
        /// 複数選択機能のノードを全て、複数選択解除状態にする
        /// </summary>
        public void SetSelectAllUnselected()
        {
            BatchNodes((T node) =>
            {
                RemoveMultiSelect(node, true);
            });
        }


        /// <summary>
        ///    複数選択された全てのノードを取得。
        /// </summary>
        /// <returns>選択された全てのノード</returns>
        public T[] GetSelections()
        {
            int i = 0;
            // The array is sized to the current count, and its order follows dictionary
            // enumeration, not the order of nodes in the list.
            T[] selects = new T[m_dictMultiselects.Count];
            foreach (T node in m_dictMultiselects.Values)
            {
                selects[i] = node;
                i++;
            }
            return selects;
        }

        /// <summary>
        ///    複数選択されていないノードを全て取得。
        /// </summary>
        /// <returns>選択されていないノードの全て</returns>
        public T[] GetUnselections()
        {
            // Membership is tested by instance ID, matching how nodes are keyed when added.
            return Array.FindAll(Nodes, node => !m_dictMultiselects.ContainsKey(node.GetInstanceID()));
        }

        /// <summary>
        /// 条件に合致するノードを取得する。
        /// </summary>
        /// <param name="matchAction">合致する条件を含んだ関数。</param>
        /// <returns>合致するノードの配列</returns>
        public T[] GetMatchNodes(Predicate<T> matchAction)
        {
            return Array.FindAll<T>(Nodes, matchAction);
        }

        /// <summary>
        /// 現在、リスト内に存在する、すべてのノードに対して、渡された処理を実行する。
        /// </summary>
        /// <param name="action">全てのノードに対して実行する処理</param>
        public void BatchNodes(UnityAction<T> action)
        {
            foreach (T node in Nodes)
            {
                action(node);
            }
        }

        /// <summary>
        /// 条件に合致するノードのみに渡された処理を実行する。
        /// </summary>
        /// <param name="matchAction">合致する条件を含んだ関数。</param>
        /// <param name="action">条件に合致するノードに対して実行する処理</param>
        public void BatchMatchNodes(Predicate<T> matchAction, UnityAction<T> action)
        {
            T[] nodes = GetMatchNodes(matchAction);
            foreach (T node in nodes)
            {
                action(node);
            }
        }

        /// <summary>
        /// 現在、複数選択できるノードリスト内にある、要素を複数選択状態にしているノード
        /// に対して、渡された処理を実行する。
        /// </summary>
        /// <param name="action">複数選択状態の全てのノードに対して実行する処理</param>
        public void BatchSelections(UnityAction<T> action)
        {
            T[] nodes = GetSelections();
            foreach (T node in nodes)
            {
                action(node);
            }
        }


        /// <summary>
        /// 現在、複数選択できるノードリスト内にある、要素を複数選択「していない」ノード
        /// に対して、渡された処理を実行する。
        /// </summary>
        /// <param name="action">複数選択されていない全てのノードに対して実行する処理</param>
        public void BatchUnselections(UnityAction<T> action)
        {
            T[] nodes = GetUnselections();
            foreach (T node in nodes)
            {
                action(node);
            }
        }


        /// <summary>
        /// ソートメソッド。比較・判定メソッドは渡された物を利用する。
        /// </summary>
        /// <param name="comparison">ソートの規則が記述されたメソッド</param>
        public void Sort(Comparison<T> comparison)
        {
            // Nodes is a fresh array, so sorting it does not disturb anything else. Array.Sort is
            // not stable, so nodes that compare equal may swap places.
            T[] keys = Nodes;
            Array.Sort(keys, comparison);

            // Assigning sibling indices 0, 1, 2… in sorted order rebuilds the child order, which
            // is the on-screen order in the list.
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].transform.SetSiblingIndex(i);
            }
        }


        /// <summary>
        /// フィルター機能の有効化をする
        /// </summary>
        /// <param name="enable">false: フィルター機能を無効化。true:フィルター機能を有効化</param>
        public void SetEnableFilter(bool enable)
        {
            if (enable)
            {
                // Iterates only the direct children of the root, unlike Nodes, which also searches
                // deeper.
                foreach (Transform child in m_transformContentRoot)
                {
                    var node = child.GetComponent<T>();

                    bool isActive = true;
                    // A node on the exempt list keeps isActive true, so enabling the filter always
                    // shows it.
                    if (!m_listFilterIgnore.Contains(node))
                    {
                        if (m_filterMode == eFilterMode.AND)
                        {
                            // フィルター条件が「全て一致の場合」

                            isActive = true;
                            // AND with no predicates keeps every node visible, because nothing
                            // fails. OR with no predicates (below) hides every non-exempt node,
                            // because nothing matches.
                            foreach (FilterFunc func in m_listFilterFunc)
                            {
                                if (!func(node))
                                {
                                    // フィルター条件に一致しないものがあれば非アクティブ化
                                    isActive = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // フィルター条件が「いずれかに一致の場合」

                            isActive = false;
                            foreach (FilterFunc func in m_listFilterFunc)
                            {
                                if (func(node))
                                {
                                    // フィルター条件に一致すれば表示
                                    isActive = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Every direct child is set explicitly each time, so calling this again after
                    // changing predicates re-evaluates the whole list.
                    child.gameObject.SetActive(isActive);
                }
            }
            else
            {
                foreach (Transform child in m_transformContentRoot)
                {
                    var node = child.GetComponent<T>();

                    // Disabling re-shows every non-exempt child but leaves exempt ones as they
                    // are.
                    if (!m_listFilterIgnore.Contains(node))
                    {
                        child.gameObject.SetActive(true);
                    }
                }
            }
        }





        /// <summary>
        /// フィルター機能の動作モードを設定(ANDとORしか設定できない)
        /// </summary>
        /// <param name="mode">設定するモード。AND:AND演算。OR:OR演算</param>
        public void SetFilterMode(eFilterMode mode)
        {
            m_filterMode = mode;
        }

        /// <summary>
        /// フィルター条件を追加
        /// </summary>
        /// <param name="func">フィルター条件</param>
        public void AddFilter(FilterFunc func)
        {
            m_listFilterFunc.Add(func);
        }

        /// <summary>
        /// フィルター条件をクリア
        /// </summary>
        public void ClearFilter()
        {
            m_listFilterFunc.Clear();
        }

        /// <summary>
        /// フィルター対象外のノードを追加
        /// </summary>
        /// <param name="ignoreNodes">無視するノード</param>
        public void AddFilterIgnoreList(T[] ignoreNodes)
        {
            m_listFilterIgnore.AddRange(ignoreNodes);
        }

        /// <summary>
        /// フィルター対象外ノードリストをクリア
        /// </summary>
        public void ClearFilterIgnoreList()
        {
            m_listFilterIgnore.Clear();
        }


        /// <summary>
        /// ノードを複数選択対象に追加する
        /// </summary>
        /// <param name="node">追加するノード</param>
        /// <param name="sendEvent">false: 判定イベントを呼ばない。true: 呼ぶ</param>
        public void AddMultiSelect(T node, bool sendEvent = true)
        {
            // Returns early for an already selected node, so this only ever adds and never toggles
            // a selection off.
            if (m_dictMultiselects.ContainsKey(node.GetInstanceID()))
                return;

            // Goes through the mode check, so in Single mode this raises OnSingleSelect instead of
            // recording a selection.
            OnSelectNode(node, sendEvent);
        }

        /// <summary>
        /// ノードを複数選択対象から外す
        /// </summary>
        /// <param name="node">外すノード</param>
        /// <param name="sendEvent">false: 判定イベントを呼ばない。true: 呼ぶ</param>
        public void RemoveMultiSelect(T node, bool sendEvent = true)
        {
            // Only selected nodes reach the toggle, so the call always removes and never adds.
            if (m_dictMultiselects.ContainsKey(node.GetInstanceID()))
                OnMultiSelectNode(node, sendEvent);
        }


        /// <summary>
        /// 単一選択イベント
        /// </summary>
        /// <typeparam name="T1">リストビューのノードの型</typeparam>
        public class OnSingleSelectEvent<T1> : UnityEvent<T1> where T1 : QMAListViewNode
        {
        }

        /// <summary>
        /// 複数選択イベント
        /// </summary>
        /// <typeparam name="T1">リストビューのノードの型</typeparam>
        public class OnMultiSelectEvent<T1> : UnityEvent<MultiSelectInfo<T1>> where T1 : QMAListViewNode
        {
        }

        /// <summary>
        /// 長押しイベント
        /// </summary>
        /// <typeparam name="T1">リストビューのノードの型</typeparam>
        public class OnLongTapEvent<T1> : UnityEvent<T1> where T1 : QMAListViewNode
        {
        }

        /// <summary>
        /// フィルター条件の判定イベント
        /// </summary>
        /// <param name="item">判定するノード</param>
        /// <returns>true: 条件一致 false:条件不一致</returns>
        public delegate bool FilterFunc(T item);

        public void Awake()
        {
            CheckNullAot();
        }

        public void CheckNullAot()
        {
            if ((m_dictMultiselects as object) == null) { }
            if ((m_onSingleSelect as object) == null) { }
            if ((m_onMultiSelect as object) == null) { }
            if ((m_onLongTap as object) == null) { }
        }

        // ノードがタップされた時の処理
        private void OnSelectNode(T node, bool sendEvent)
        {
            //単一選択モード
            if (m_selectMode == eSelectMode.Single)
            {
                //単一選択時は普通に選択状態のノードを返す
                OnSingleSelect.Invoke(node);
            }
            //複数選択モード
            else
            {
                // In any mode other than Single, a tap toggles the node's multi-selection.
                OnMultiSelectNode(node, sendEvent);
            }
        }


        // 複数選択機能の処理
        private void OnMultiSelectNode(T node, bool sendEvent)
        {
            // The count is taken before the change, and the event reports it adjusted by one. For
            // example, with 4 selected, deselecting reports 3 and selecting reports 5.
            int nowMultiSelectNum = GetSelections().Length;

            //クリックされたノードが、複数選択配列に登録されている場合は、
            //その複数選択を解除する。
            if (m_dictMultiselects.ContainsKey(node.GetInstanceID()))
            {
                // The entry is removed before the node's visual hook runs, so the node is already
                // deselected when OnMultiselected(false) executes.
                m_dictMultiselects.Remove(node.GetInstanceID());
                node.OnMultiselected(false);

                if (sendEvent)
                {
                    OnMultiSelect.Invoke(new MultiSelectInfo<T>
                    {
                        selectedNode = node,
                        selected = false,
                        selectedCount = nowMultiSelectNum - 1
                    });
                }
            }
            //登録されていない場合はリストに登録
            else if (nowMultiSelectNum < m_multiSelectLimitNum)
            {
                m_dictMultiselects.Add(node.GetInstanceID(), node);
                node.OnMultiselected(true);

                if (sendEvent)
                {
                    OnMultiSelect.Invoke(new MultiSelectInfo<T>
                    {
                        selectedNode = node,
                        selected = true,
                        selectedCount = nowMultiSelectNum + 1
                    });
                }
            }
        }

        // ノードが長押しされた時の処理
        private void OnLongTapNode(T node, bool sendEvent)
        {
            //単一選択モード
            if (m_selectMode == eSelectMode.Single)
            {
                // Long taps are reported only in Single mode; in multi-select mode they are
                // dropped.
                OnLongTap.Invoke(node);
            }
        }
    }
}
