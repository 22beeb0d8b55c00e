/*
 * Holds one present entry read from a string-keyed dictionary. Parse first checks whether
 * limit_date is an indefinite time, then copies each present key into its field, parsing numeric
 * keys as uint. Last, it hands the param dictionary, together with the category just parsed, to
 * the RewardExParam owned by this instance.
 */
using static Master;
using System;
using System.Collections.Generic;

public class PresentInfo
{
    public uint presentId
    {
        get
        {
            return this._presentId;
        }
    }

    public QmaEnums.ItemCategory categoryType
    {
        get
        {
            return this._categoryType;
        }
    }

    public uint categoryId
    {
        get
        {
            return this._categoryId;
        }
    }

    public string name
    {
        get
        {
            return this._name;
        }
    }

    public string description
    {
        get
        {
            return this._description;
        }
    }

    public uint num
    {
        get
        {
            return this._num;
        }
    }

    public string limitDate
    {
        get
        {
            return this._limitDate;
        }
    }

    public RewardExParam exParam
    {
        get
        {
            return this._exParam;
        }
    }

    public void Parse(object obj)
    {
        Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
        // flag stays false when limit_date is missing or not in the exact yyyy-MM-dd HH:mm:ss
        // form, because the empty catch swallows both failures. It becomes true only for a parsed
        // time that Utils.IsIndefinite accepts.
        bool flag = false;
        try
        {
            DateTime time = DateTime.ParseExact(dictionary["limit_date"] + string.Empty, "yyyy-MM-dd HH:mm:ss", null);
            flag = Utils.IsIndefinite(time);
        }
        catch
        {
        }
        if (dictionary.ContainsKey("present_id"))
        {
            this._presentId = uint.Parse(dictionary["present_id"] + string.Empty);
        }
        if (dictionary.ContainsKey("category_type"))
        {
            // The number is cast straight to the enum, so a value with no named member is kept as
            // it is.
            this._categoryType = (QmaEnums.ItemCategory)uint.Parse(dictionary["category_type"] + string.Empty);
        }
        if (dictionary.ContainsKey("category_id"))
        {
            this._categoryId = uint.Parse(dictionary["category_id"] + string.Empty);
        }
        if (dictionary.ContainsKey("name"))
        {
            this._name = dictionary["name"] + string.Empty;
        }
        if (dictionary.ContainsKey("description"))
        {
            this._description = dictionary["description"] + string.Empty;
        }
        if (dictionary.ContainsKey("num"))
        {
            this._num = uint.Parse(dictionary["num"] + string.Empty);
        }
        if (dictionary.ContainsKey("limit_date"))
        {
            // An indefinite time stores a fixed label in place of the raw text. Any other value,
            // parseable or not, is stored as given.
            if (flag)
            {
                this._limitDate = "無期限";
            }
            else
            {
                this._limitDate = dictionary["limit_date"] + string.Empty;
            }
        }
        if (dictionary.ContainsKey("param"))
        {
            // This runs after category_type is read, so the extra parameters are parsed against
            // this entry's category. The same RewardExParam instance is reused on every Parse
            // call.
            this._exParam.Parse(dictionary["param"] as Dictionary<string, object>, this._categoryType);
        }
    }

    private uint _presentId;

    private QmaEnums.ItemCategory _categoryType;

    private uint _categoryId;

    private string _name;

    private string _description;

    private uint _num;

    private string _limitDate;

    private RewardExParam _exParam = new RewardExParam();
}
