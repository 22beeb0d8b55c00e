namespace QMAListView
{
    /// <summary>
    /// 複数選択イベントの情報
    /// </summary>
    public class MultiSelectInfo<T> where T : QMAListViewNode
    {
        /// <summary>選択/解除されたノード</summary>
        public T selectedNode;
        /// <summary>true: 選択された false: 解除された</summary>
        public bool selected;
        /// <summary>変更後の選択数</summary>
        public int selectedCount;
    }
}
