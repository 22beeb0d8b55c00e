/*
 * Holds table data as a ScriptableObject made of a list of lines, where each line is a list of
 * key/value string items. Get finds a line by index and returns the value of the first item in it
 * whose key matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CsvAssetData 
{
    [Serializable]
    public class CsvDataItem
    {
        public string key;
        public string value;

        public CsvDataItem()
        {
            this.key = null;
            this.value = null;
        }

        public CsvDataItem(string key_, string value_)
        {
            this.key = key_;
            this.value = value_;
        }
    }

    [Serializable]
    public class CsvDataLine
    {
        public List<CsvDataItem> list;

        public CsvDataLine()
        {
            list = new List<CsvDataItem>();
        }

        public void Add(CsvDataItem item)
        {
            list.Add(item);
        }
    }

    [Serializable]
    public class CsvDataList : ScriptableObject
    {
        public List<CsvDataLine> list;

        public CsvDataList()
        {
            list = new List<CsvDataLine>();
        }

        public void Add(CsvDataLine line)
        {
            list.Add(line);
        }
        
        public int Count()
        {
            return list.Count;
        }

        public string Get(int index, string key)
        {
            // Every failure is caught and reported as null, whether the index is outside the list
            // or no item has the key (First throws). Callers therefore cannot tell a missing key
            // from an item whose value is null.
            try
            {
                CsvDataLine target_list = this.list[index];
                CsvDataItem item = target_list.list.First(x => x.key == key);
                return item.value;

            }
            catch
            {
                return null;
            }
        }
    }
}
