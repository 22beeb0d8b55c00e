/*
 * Holds the body, head, hand and accessory parts tables in static fields shared by the whole
 * program. Load() reads each one from its fixed asset path into an AvatarPartsInfoList, the
 * getters hand out those same list objects, and Unload() clears and drops them. Load must run
 * first: before it, and after Unload, the getters return null and the two equip-flag lookups throw
 * on the null list.
 */
using System.Collections.Generic;
using static QmaAvatar;
using QmaTableTypes;
using UnityEngine;

namespace QmaTable
{
    /**<
     * @brief アバター部品定義テーブル
     * */
    public class AvatarPartsTable
    {
        /**<
         * 体のアバター部品情報 読み込んだ情報
         * */
        private static AvatarPartsInfoList s_ListBody = null;

        /**<
         * 頭のアバター部品情報 読み込んだ情報
         * */
        private static AvatarPartsInfoList s_ListHead = null;

        /**<
         * 手のアバター部品情報 読み込んだ情報
         * */
        private static AvatarPartsInfoList s_ListHand = null;

        /**<
         * 付属品のアバター部品情報 読み込んだ情報
         * */
        private static AvatarPartsInfoList s_ListAcc = null;

        // パス
        private static string s_pathBody = "Assets/Bundle/Table/avatar/body.asset";
        private static string s_pathHead = "Assets/Bundle/Table/avatar/head.asset";
        private static string s_pathHand = "Assets/Bundle/Table/avatar/hand.asset";
        private static string s_pathAcc = "Assets/Bundle/Table/avatar/acc.asset";


        /**<
         * コンストラクタ
         * */
        public AvatarPartsTable()
        {
        }

        /**<
         * CSVファイルの読み込み
         * */
        private static AvatarPartsInfoList Load(string path)
        {
            // The CSV asset is taken from the bundle named "table" and wrapped whole in a new
            // list; the path alone decides which of the four tables is read.
            CsvAssetData.CsvDataList cdl = AssetBundleManager.CreateResource<CsvAssetData.CsvDataList>("table", path);
            AvatarPartsInfoList infoList = new AvatarPartsInfoList(cdl);
            return infoList;
        }

        /**<
         * テーブルの読み込み
         * */
        public static void Load()
        {
            // Calling Load again replaces all four lists with newly read ones, and the old lists
            // are dropped without Clear.
            s_ListBody = Load(s_pathBody);
            s_ListHead = Load(s_pathHead);
            s_ListHand = Load(s_pathHand);
            s_ListAcc = Load(s_pathAcc);
        }

        /**<
         * テーブルの破棄
         * */
        public static void Unload()
        {
            // Each list is checked on its own, so Unload can run before Load, twice, or after a
            // Load that stopped partway without throwing.
            if (s_ListBody != null)
            {
                s_ListBody.Clear();
                // With the field null, the matching getter returns null until the next Load.
                s_ListBody = null;
            }
            if (s_ListHead != null)
            {
                s_ListHead.Clear();
                s_ListHead = null;
            }
            if (s_ListHand != null)
            {
                s_ListHand.Clear();
                s_ListHand = null;
            }
            if (s_ListAcc != null)
            {
                s_ListAcc.Clear();
                s_ListAcc = null;
            }
        }


        /**<
         * 体の部品リストを取得
         * */
        public static AvatarPartsInfoList GetBodyList()
        {
            // Returns the shared instance, not a copy, so changes made through it are seen by
            // every caller.
            return s_ListBody;
        }

        /**<
         * 頭の部品リストを取得
         * */
        public static AvatarPartsInfoList GetHeadList()
        {
            return s_ListHead;
        }

        /**<
         * 手の部品リストを取得
         * */
        public static AvatarPartsInfoList GetHandList()
        {
            return s_ListHand;
        }

        /**<
         * 付属品の部品リストを取得
         * */
        public static AvatarPartsInfoList GetAccList()
        {
            return s_ListAcc;
        }

        /**<
         * 指定した頭が装備しているパーツフラグを取得
         * */
        public static EquipPartsFlag GetEquipPartsFlagHead(uint acIdHead)
        {
            AvatarPartsInfoList headList = GetHeadList();
            // When several entries share the id, only the first one in the returned list is used.
            List<AvatarPartsInfo> info = headList.FindFromItemId(acIdHead);
            if (info.Count > 0)
            {
                return info[0].equipPart;
            }
            // An id with no entry yields the enum value 0 instead of an error.
            return (EquipPartsFlag)0;
        }

        /**<
         * 指定した付属品が装備しているパーツフラグを取得
         * */
        public static EquipPartsFlag GetEquipPartsFlagAcc(uint acIdAcc)
        {
            // Same lookup as the head case, but against the accessory table.
            AvatarPartsInfoList accList = GetAccList();
            List<AvatarPartsInfo> info = accList.FindFromItemId(acIdAcc);
            if (info.Count > 0)
            {
                return info[0].equipPart;
            }
            return (EquipPartsFlag)0;
        }
    };	//	class AvatarPartsTable
};	//	namespace QmaTable
