/*
 * Builds and manages a scrollable list of fragment thumbnails on top of ThumbnailListBase.
 * Initialize registers one filter per rarity and several sorts, hooks long taps to a fragment
 * detail scene, and resets the list to a default filter and sort. GeneratePossessionsList and
 * CoGeneratePossessionsList turn a list of QmaFragmentsData into thumbnails, either in one call or
 * in batches across frames. When generation ends, an event reports the thumbnail count. The chosen
 * info type is stored here and pushed to every thumbnail in the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Thumbnail
{
    /// <summary>
    /// FragmentsThumbnailの管理クラス
    /// </summary>
    public class FragmentsThumbnailList : ThumbnailListBase
    {
        /// <summary>
        /// フィルターフラグの定義
        /// </summary>
        public enum FilterFlag
        {
            /// <summary>
            /// Each value is cast to int and used as the flagIndex of the matching rarity filter in
            /// Initialize.
            /// </summary>
            RarityN,
            RarityR,
            RaritySR,
            RaritySSR,
            RarityUR,
        }

        /// <summary>
        /// 並べ替え種別
        /// </summary>
        public enum SortType
        {
            /// <summary>
            /// Each value is cast to int and used as a Sort id in Initialize, and it is the id that
            /// SortById receives.
            /// </summary>
            GetTime,    //取得日時

            Lv,     //ふーじゅつレベル

            Rarity, //レアリティ

            Atk,    //こうげき
            Def,    //ぼうぎょ
            Tec,    //わざ
            Hp,     //HP
            Mnd,    //すばやさ
        }

        ////////////////////////
        /// Fragments ///
        private FragmentsInfoType m_infoType;
        /// <summary>
        /// The setter goes through SetInfoType, so the value is range-wrapped and copied onto every
        /// existing thumbnail.
        /// </summary>
        public FragmentsInfoType infoType
        {
            get{ return m_infoType; }
            set{ this.SetInfoType(value); }
        }
        /// Fragments ///
        ////////////////////////
        

        GeneratePossessionsListEndEvent m_onGeneratePossessionsListEndEvent = new GeneratePossessionsListEndEvent();
        /// <summary>
        /// Raised with the thumbnail count when generation finishes. Initialize removes all
        /// listeners, so subscribers must register again after each Initialize.
        /// </summary>
        public GeneratePossessionsListEndEvent OnGeneratePossessionsListEndEvent { get { return m_onGeneratePossessionsListEndEvent; } }

        public override bool Initialize(RectTransform _listParent = null)
        {
            bool result = base.Initialize(_listParent);
            if ( result ){
                
                // Filters and sorts are added only when base initialization succeeded. Each
                // predicate casts to FragmentsThumbnail, so the list is expected to hold only that
                // type.
                AddFilter( new Filter(){ name=Master.StringAccessor.GetRarity(QmaEnums.Rarity.Normal),        flagIndex=(int)FilterFlag.RarityN       ,       func = (ThumbnailBase _thumb) =>{ return ((FragmentsThumbnail)_thumb).rarity == QmaEnums.Rarity.Normal; }});
                AddFilter( new Filter(){ name=Master.StringAccessor.GetRarity(QmaEnums.Rarity.Rare),          flagIndex=(int)FilterFlag.RarityR       ,       func = (ThumbnailBase _thumb) =>{ return ((FragmentsThumbnail)_thumb).rarity == QmaEnums.Rarity.Rare; }});
                AddFilter( new Filter(){ name=Master.StringAccessor.GetRarity(QmaEnums.Rarity.SuperRare),     flagIndex=(int)FilterFlag.RaritySR      ,       func = (ThumbnailBase _thumb) =>{ return ((FragmentsThumbnail)_thumb).rarity == QmaEnums.Rarity.SuperRare; }});
                AddFilter( new Filter(){ name=Master.StringAccessor.GetRarity(QmaEnums.Rarity.SuperSuperRare),     flagIndex=(int)FilterFlag.RaritySSR     ,       func = (ThumbnailBase _thumb) =>{ return ((FragmentsThumbnail)_thumb).rarity == QmaEnums.Rarity.SuperSuperRare; }});
                AddFilter( new Filter(){ name=Master.StringAccessor.GetRarity(QmaEnums.Rarity.UltimateRare),     flagIndex=(int)FilterFlag.RarityUR      ,       func = (ThumbnailBase _thumb) =>{ return ((FragmentsThumbnail)_thumb).rarity == QmaEnums.Rarity.UltimateRare; }});
                
                // Display names come from the string table. Ordering comes from the matching
                // SortFragmentsFunc delegate.
                AddSort( new Sort(){ id=(int)SortType.GetTime,          name = Master.StringAccessor.Get("SORT_GET_TIME"),   func = SortFragmentsFunc.GetTime} );
		        AddSort( new Sort(){ id=(int)SortType.Lv,               name = Master.StringAccessor.Get("SORT_LV"),       func = SortFragmentsFunc.Lv} );
                AddSort( new Sort(){ id=(int)SortType.Rarity,           name = Master.StringAccessor.Get("SORT_RARITY"),    func = SortFragmentsFunc.Rarity} );
		        AddSort( new Sort(){ id=(int)SortType.Atk,              name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Atk),    func = SortFragmentsFunc.Atk} );
		        AddSort( new Sort(){ id=(int)SortType.Def,              name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Def),    func = SortFragmentsFunc.Def} );
		        AddSort( new Sort(){ id=(int)SortType.Tec,              name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Tec),    func = SortFragmentsFunc.Tec} );
		        AddSort( new Sort(){ id=(int)SortType.Hp,               name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Hp),     func = SortFragmentsFunc.Hp} );
		        AddSort( new Sort(){ id=(int)SortType.Mnd,              name = Master.StringAccessor.GetStatusName(ResponseCacheUtil.Status.Mnd),    func = SortFragmentsFunc.Mnd} );
            }

            //ロングタップ時のイベント追加
            onLongTap.AddListener(this.OnLongTapFragmentsList);

		    // Existing thumbnails are cleared before the default display settings are applied.
		    this.ClearThumbnail();

            //表示指定
            this.SetFilterFlag( (int)FilterFlag.RarityN );
            this.SortById( (int)SortType.Rarity );
            this.SetSortOrder( ThumbnailListSortMenu.SortOrder.Ascend );

            // Listeners are dropped and running coroutines stopped, so an earlier generation run
            // cannot keep adding thumbnails or fire a stale end event after this reset.
            m_onGeneratePossessionsListEndEvent.RemoveAllListeners();
            this.StopAllCoroutines();
            
            return result;
        }

        /// <summary>
        /// The long-tap handler is added again after the base clear, so long taps keep opening the
        /// detail scene.
        /// </summary>
        public override void ClearEvents()
        {
            base.ClearEvents();
            onLongTap.AddListener(this.OnLongTapFragmentsList);
        }

        /// <summary>
        /// Nothing happens when there is no calledScene, when the thumbnail is not a
        /// FragmentsThumbnail, or when its serialId is 0.
        /// </summary>
        void OnLongTapFragmentsList(ThumbnailBase thumbnail)
        {
            if ( calledScene == null ){
                return;
            }

            FragmentsThumbnail fragmentsThumbnail = thumbnail as FragmentsThumbnail;
            if ( fragmentsThumbnail == null ){
                return;
            }

            if ( fragmentsThumbnail.serialId == 0 ){
                return;
            }

            //フラグメントが選択された
            Hashtable userData = new Hashtable();
            userData[ "fragmentsData" ] = fragmentsThumbnail.instanceData;

            // Pushes the "FragmentsDetials" scene with the instance data under "fragmentsData". On
            // return, the thumbnail reloads its data and onReturnFromDetailEvent is raised with
            // it.
            StartCoroutine(calledScene.co_scene_stack( "FragmentsDetials", userData, (SceneFlowBase.UserData _sceneData) =>{
                if ( fragmentsThumbnail != null){
                    fragmentsThumbnail.ReloadDataFromCurrentId();
                    onReturnFromDetailEvent.Invoke( fragmentsThumbnail );
                }
            }, null));
        }

		/// <summary>
		/// 指定データリストのインスタンスからサムネイルを生成
		/// </summary>
        public void GeneratePossessionsList( List<QmaFragmentsData> generateDataList, UnityAction<FragmentsThumbnail> _thumbnailSettingFunc)
        {
            // Drains the coroutine with MoveNext, so all thumbnails are built within this call.
            // The batch size of 3 only decides where the ignored yields fall.
            IEnumerator enumenator = CoGeneratePossessionsList( generateDataList, _thumbnailSettingFunc, 3 );
            while( enumenator.MoveNext() ){}
        }


        public IEnumerator CoGeneratePossessionsList( List<QmaFragmentsData> generateDataList, UnityAction<FragmentsThumbnail> _thumbnailSettingFunc, int oneFrameGenNum = 3)
        {
            // The list is cleared first so that it reflects only the given data.
            ClearThumbnail();

            
            List<QmaFragmentsData> dataList = generateDataList;
            // An empty list still raises the end event, with a count of 0.
            if ( dataList.Count == 0 )
            {
                m_onGeneratePossessionsListEndEvent.Invoke( dataList.Count );
                yield break;
            }
			
			int createCount = 0;
			for (int i = 0; i < dataList.Count; ++i) 
            {
                QmaFragmentsData fragmentsData = dataList[i];
                // Each thumbnail is created under content and added to the list before it is
                // filled from the data. The caller's callback then adjusts it.
                FragmentsThumbnail thumb = Factory.CreateFragmentsThumbnail(content, Factory.ThumbnailSize.Normal);
                this.AddThumbnail( thumb );

                thumb.SetFromInstance( fragmentsData );
                _thumbnailSettingFunc.Invoke( thumb ); 

                // Example: with 7 items and oneFrameGenNum 3, the coroutine yields after the 3rd
                // and 6th thumbnails, and the 7th is built in the last frame. With a value of 0 or
                // less, it yields after every item.
                if ( ++createCount >= oneFrameGenNum )
                {
                    createCount = 0;
                    yield return null;
                }
			}
            
            // Reports GetNumAll() from the base list, not dataList.Count.
            m_onGeneratePossessionsListEndEvent.Invoke( GetNumAll() );
        }
        
        public void SetInfoType( FragmentsInfoType _infoType)
        {
            if (m_infoType != _infoType)
            {
                // Only on a change, the value is passed through UtilsMath.Loop with bounds 0 and
                // the enum's member count minus one before it is stored.
                m_infoType = (FragmentsInfoType)UtilsMath.Loop( (int)_infoType, 0, System.Enum.GetValues( typeof(FragmentsInfoType) ).Length - 1 );
            }

            // Runs even when the value is unchanged, so setting the same type again still resyncs
            // every thumbnail.
            for( int i = 0; i < thumbnailList.Count; ++i ){
                FragmentsThumbnail thumb = thumbnailList[i] as FragmentsThumbnail;
                thumb.infoType = m_infoType;
            }
        }
    }


    /// <summary>
    /// UnityEvent whose int argument is the number of thumbnails generated.
    /// </summary>
    public class GeneratePossessionsListEndEvent : UnityEvent<int>{}
}
