/*
 * Wraps a list of AvatarPartsInfo and answers lookups by item id and by character. FindFromItemId
 * filters the list on idItem, and GetEquipFlag takes the equipPart of the first match. The static
 * SelectPartsInfo picks, from a candidate list, the entry flagged for a character. If there is
 * none, it falls back to an entry flagged for any character of the same sex, found through
 * Master.CharacterAccessor.
 */
using System.Collections.Generic;
using static QmaAvatar;

namespace QmaTableTypes {
    public class AvatarPartsInfoList {
        private List<AvatarPartsInfo> avatarPartsList;

        public AvatarPartsInfoList(CsvAssetData.CsvDataList cdl) {
            avatarPartsList = AvatarPartsBuild.LoadAvatarInfo(cdl);
        }

        public AvatarPartsInfoList(List<AvatarPartsInfo> list) {
            avatarPartsList = list;
        }

        public void Clear() {
            avatarPartsList.Clear();
            avatarPartsList = null;
        }

        public List<AvatarPartsInfo> FindFromItemId(uint id) {
            return avatarPartsList.FindAll((AvatarPartsInfo info) => info.idItem == id);
        }

        public static AvatarPartsInfo? SelectPartsInfo(List<AvatarPartsInfo> list, uint idChara) {
            foreach (AvatarPartsInfo info in list) {
                // flagChara is indexed by character id, and the first entry in list order that is
                // flagged for idChara wins.
                if (info.flagChara[idChara] != 0) {
                    return info;
                }
            }
            CharacterDetail detail = Master.CharacterAccessor.Find((QmaEnums.CharaId)(int)idChara);
            QmaEnums.SexType sex = detail.sex;
            List<int> sameSexCharas = new List<int>();
            // Ids 0 to 20 are scanned, idChara included. The loop below then returns the first
            // entry in list order that is flagged for any of them. For example, with same-sex ids
            // 2 and 5, an entry flagged only for 5 is returned.
            for (int chara = 0; chara < 21; chara++) {
                detail = Master.CharacterAccessor.Find((QmaEnums.CharaId)chara);
                if (detail.sex == sex) {
                    sameSexCharas.Add(chara);
                }
            }
            foreach (AvatarPartsInfo info in list) {
                for (int i = 0; i < sameSexCharas.Count; i++) {
                    if (info.flagChara[sameSexCharas[i]] != 0) {
                        return info;
                    }
                }
            }
            return null;
        }

        public EquipPartsFlag GetEquipFlag(uint id) {
            // Body is returned when no entry has this item id. Otherwise the first match's part is
            // returned, even if later matches differ.
            EquipPartsFlag flag = EquipPartsFlag.Body;
            List<AvatarPartsInfo> found = FindFromItemId(id);
            if (found.Count <= 0) {
                return flag;
            }
            flag = found[0].equipPart;
            return flag;
        }

        public int Count {
            get {
                return avatarPartsList.Count;
            }
        }

        public AvatarPartsInfo At(int idx) {
            return avatarPartsList[idx];
        }
    }
}
