/*
 * Converts the rows of an avatar parts CSV into QmaAvatar.AvatarPartsInfo objects. The private
 * enum and the columns array run in the same order, so casting an enum member to int picks its
 * header name: EquipPart is 31 and reads "equip_part". LoadAvatarInfo walks the rows in CSV order
 * and builds one info per row. For each row it splits the dot-separated special flags, parses the
 * 21 per-character byte columns and reads the id, names and equip flags. It uses the plain .NET
 * Parse methods, not the QmaTableUtil helpers, so a bad cell throws the framework's own exception
 * and no list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QmaTable;

namespace QmaTableTypes
{
    public class AvatarPartsBuild 
    {
        /// <summary>
        /// Values 0 to 36 must stay aligned one-for-one with the columns array. A member inserted
        /// without its matching header shifts every later lookup onto the wrong column.
        /// </summary>
        private enum AvatarPartsInfoCsvIndex
        {
            GroupId = 0,
            GroupName,
            ItemId,
            UniqueId,
            ItemName,
            Comment,
            Color,
            ObjctName,
            TextureName,
            ImageName,
            CharaLeon,
            CharaSerious,
            CharaLaile,
            CharaLask,
            CharaThanders,
            CharaTaiga,
            CharaYu,
            CharaHald,
            CharaRick,
            CharaRuquia,
            CharaShalon,
            CharaClala,
            CharaAloe,
            CharaMalariya,
            CharaYuri,
            CharaYangyang,
            CharaRiel,
            CharaAiko,
            CharaMedia,
            CharaMyu,
            CharaMaya,
            EquipPart,
            JointName,
            WhiteCloth,
            OptionType,
            OptionValue,
            SpecialFlag
        }
        public AvatarPartsBuild()
        {
        }

        /// <summary>
        /// These are the CSV header names. Entries 10 to 30 run c0 to c8 and then c100 to c111, and
        /// the index in each trailing comment equals the enum value.
        /// </summary>
        static string[] columns = new string[]{
            "group_id",//0
            "group_name",//1
            "item_id",//2
            "unique_id",//3
            "name",//4
            "text",//5
            "color",//6
            "obj_name",//7
            "tex_name",//8
            "image_name",//9
            "c0",//10(キャラクターID)
            "c1",//11
            "c2",//12
            "c3",//13
            "c4",//14
            "c5",//15
            "c6",//16
            "c7",//17
            "c8",//18
            "c100",//19
            "c101",//20
            "c102",//21
            "c103",//22
            "c104",//23
            "c105",//24
            "c106",//25
            "c107",//26
            "c108",//27
            "c109",//28
            "c110",//29
            "c111",//30
            "equip_part",//31
            "joint_name",//32
            "is_white_cloth",//33
            "op_type",//34
            "op_value",//35
            "special_flag"//36
        };

        /**<
         * @brief Csvから変換
         * */
        public static List<QmaAvatar.AvatarPartsInfo> LoadAvatarInfo(CsvAssetData.CsvDataList cdl)
        {
            // The list holds one entry per CSV row, so a table with no rows gives an empty list.
            List<QmaAvatar.AvatarPartsInfo> rtnList = new List<QmaAvatar.AvatarPartsInfo>();
            for (int i = 0; i < cdl.Count(); i++)
            {
                //スペシャルフラグ
                QmaAvatar.SpecialFlag[] specialFlag = null;
                string specialFlagStr = cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.SpecialFlag]);//スペシャルフラグ
                // For example, "3.7." splits into "3", "7" and ""; the empty piece is skipped and
                // flags 3 and 7 remain. An empty cell gives an empty array, not null, but a null
                // cell makes Split throw.
                string[] specialFlagArray = specialFlagStr.Split('.');
                List<QmaAvatar.SpecialFlag> specialFlagList = new List<QmaAvatar.SpecialFlag>();
                for (int j = 0; j < specialFlagArray.Length; j++)
                {
                    if (specialFlagArray[j].CompareTo(string.Empty) != 0)
                    {
                        // The number is cast straight to SpecialFlag and is not checked against
                        // the enum's members.
                        specialFlagList.Add((QmaAvatar.SpecialFlag)int.Parse(specialFlagArray[j]));
                    }
                }
                specialFlag = specialFlagList.ToArray();

                //キャラクターID
                byte[] charaIds = new byte[] {
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaLeon])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaSerious])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaLaile])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaLask])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaThanders])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaTaiga])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaYu])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaHald])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaRick])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaRuquia])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaShalon])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaClala])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaAloe])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaMalariya])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaYuri])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaYangyang])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaRiel])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaAiko])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaMedia])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaMyu])),
                    byte.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.CharaMaya]))
                };

                QmaAvatar.AvatarPartsInfo info = new QmaAvatar.AvatarPartsInfo(
                    uint.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.ItemId])),
                    cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.ItemName]),
                    cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.ObjctName]),
                    cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.TextureName]),
                    cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.ImageName]),
                    charaIds,
                    (QmaAvatar.EquipPartsFlag)(int)(uint.Parse(cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.EquipPart]))),
                    cdl.Get(i, columns[(int)AvatarPartsInfoCsvIndex.JointName]),
                    specialFlag
                );
                // A row is added only after every one of its cells has parsed; any failure leaves
                // the method without returning the rows already built.
                rtnList.Add(info);
            }
            return rtnList;
        }
    }
};  //namespace QmaTableTypes
