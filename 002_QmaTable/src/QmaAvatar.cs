/*
 * Avatar part definitions. AvatarPartsInfo describes one equippable item, EquipPartsFlag names the
 * body slots as bit flags, and SpecialFlag lists per-item markers. The static getters hand out the
 * body, head, hand and accessory lists from QmaTable.AvatarPartsTable.
 */
using System;
using UnityEngine;
using System.Security.Permissions;

public class QmaAvatar
{
    public QmaAvatar()
    {
    }

    /// <summary>
    /// A value type, so copying an entry copies the references to its flagChara and spesicalFlag
    /// arrays, not the arrays themselves.
    /// </summary>
    public struct AvatarPartsInfo
    {
        public uint idItem ;
        public string nameItem;
        public string nameObject;
        public string nameTexture;
        public string nameImage;
        public byte[] flagChara;
        public EquipPartsFlag equipPart;
        public string nameJoint;
        public SpecialFlag[] spesicalFlag;

        // Constructor
        public AvatarPartsInfo(uint _idItem, string _nameItem, string _nameObject, string _nameTexture, string _nameImage, byte[] _flagChara,
            EquipPartsFlag _equipPart, string _nameJoint, SpecialFlag[] _spesicalFlag)
        {
            this.idItem = _idItem;
            this.nameItem = _nameItem;
            this.nameObject = _nameObject;
            this.nameTexture = _nameTexture;
            this.nameImage = _nameImage;
            // flagChara is cloned, so later changes to the caller's array do not alter this entry,
            // and a null array throws here. spesicalFlag is stored as given, so it stays shared
            // with the caller.
            this.flagChara = (byte[])_flagChara.Clone();
            this.equipPart = _equipPart;
            this.nameJoint = _nameJoint;
            this.spesicalFlag = _spesicalFlag;
        }

        public bool HaveSpecialFlag(SpecialFlag flag)
        {
            // A null spesicalFlag array counts as having no flags; otherwise the array is scanned
            // linearly for a match.
            if (null == spesicalFlag)
            {
                return false;
            }
            foreach (SpecialFlag item in spesicalFlag)
            {
                if (item == flag)
                {
                    return true;
                }
            }
            return false;
        }

    }

    /// <summary>
    /// Each member is a single bit, so slots combine; for example, HandL | HandR is 0x60.
    /// </summary>
    [Flags]
    public enum EquipPartsFlag
    {
        Body = 0x01,
        Head = 0x02,
        FaceUpper = 0x04,
        FaceLower = 0x08,
        Ear = 0x10,
        HandL = 0x20,
        HandR = 0x40,
        AccBody = 0x80,
        AccWest = 0x100,
        AccBack = 0x200,
        AccHip = 0x400,
        AccWhole = 0x800,
    }

    /// <summary>
    /// Members without an explicit value continue counting from the one before, so HandKakuto is
    /// 27, Separator2 is 55 and OffRibbonMed is 57. COMMAND_NONE is fixed at 63, which makes
    /// COMMAND_MAX 64.
    /// </summary>
    public enum SpecialFlag
    {
        Dummy = 0,
        HandFistL = 1,
        HandFistR = 2,
        Alpha = 3,
        NoOutline = 4,
        OffRibbonLeo = 5,
        OffRibbonLas = 6,
        OffRibbonTha = 7,
        OffRibbonTai = 8,
        OffRibbonRic = 9,
        OffRibbonSha = 10,
        OffRibbonAlo1 = 11,
        OffRibbonAlo2 = 12,
        OffRibbonYur1 = 13,
        OffRibbonYur2 = 14,
        OffRibbonYan = 15,
        OffRibbonMyu1 = 16,
        OffRibbonMyu2 = 17,
        OffHair = 18,
        OffGlass = 19,
        OffFace = 20,
        OffHandL = 21,
        OffHandR = 22,
        CpuOff = 23,
        Separator1 = 24,//Dummy
        HairCoverd1 = 25,
        HairCoverd2 = 26,
        HandKakuto,
        HandMedic,
        HandWdressW,
        HandWdressP,
        HandWdressG,
        HandArmorB,
        HandArmorC,
        HandArmorFull,
        HandMalariya,
        HandThanders,
        HandSamurai,
        HandGroveWhite,
        Hand3Rdp,
        HandTekkouBlack,
        HandTekkouWhite,
        HandGroveBlack,
        HandGroveBlue,
        HandGroveRed,
        HandGroveGreen,
        HandGroveYellow,
        HandGroveOrange,
        HandGroveViolet,
        HandGrovePurple,
        HandEva00,
        HandEva01,
        HandEva02,
        HandEva05,
        HandEva06,
        Separator2,//Dummy
        OffRibbonKai,
        OffRibbonMed,

        COMMAND_NONE = 63,
        COMMAND_MAX,
    };

    /// <summary>
    /// Each getter only forwards to the matching QmaTable.AvatarPartsTable list.
    /// </summary>
    public static QmaTableTypes.AvatarPartsInfoList GetAvatarPartsInfoListBody()
    {
        return QmaTable.AvatarPartsTable.GetBodyList();
    }

    public static QmaTableTypes.AvatarPartsInfoList GetAvatarPartsInfoListHead()
    {
        return QmaTable.AvatarPartsTable.GetHeadList();
    }

    public static QmaTableTypes.AvatarPartsInfoList GetAvatarPartsInfoListHand()
    {
        return QmaTable.AvatarPartsTable.GetHandList();
    }

    public static QmaTableTypes.AvatarPartsInfoList GetAvatarPartsInfoListAccessary()
    {
        return QmaTable.AvatarPartsTable.GetAccList();
    }
}
