/*
 * Holds one history record built from a string-keyed dictionary: Parse copies each of the four
 * known keys it finds into a private field, and the read-only properties expose the results.
 */
using static Master;
using System;
using System.Collections.Generic;

public class HistoryInfo
{
    public string name
    {
        get
        {
            return this._name;
        }
    }

    public uint num
    {
        get
        {
            return this._num;
        }
    }

    public string receiveDate
    {
        get
        {
            return this._receiveDate;
        }
    }

    public string description
    {
        get
        {
            return this._description;
        }
    }

    public void Parse(object obj)
    {
        Dictionary<string, object> dictionary = obj as Dictionary<string, object>;
        // obj must be a Dictionary<string, object>, or the cast yields null and this call throws.
        // A key that is absent leaves its field at its earlier value.
        if (dictionary.ContainsKey("name"))
        {
            this._name = dictionary["name"] + string.Empty;
        }
        if (dictionary.ContainsKey("num"))
        {
            this._num = uint.Parse(dictionary["num"] + string.Empty);
        }
        if (dictionary.ContainsKey("receive_date"))
        {
            string s = dictionary["receive_date"] + string.Empty;
            DateTime dateTime = DateTime.Parse(s);
            // The text is parsed with the current culture and rewritten with the format string
            // stored under DATE_FORMAT, so a value that cannot be parsed throws.
            this._receiveDate = dateTime.ToString(StringAccessor.Find("DATE_FORMAT").str);
        }
        if (dictionary.ContainsKey("description"))
        {
            this._description = dictionary["description"] + string.Empty;
        }
    }

    private string _name;

    private uint _num;

    private string _receiveDate;

    private string _description;
}
