/*
 * Helpers for turning CSV table data into typed values. LoadTableItems hands each row index of a
 * CsvDataList to a callback, which can read cells through GetTableValue and the Parse helpers.
 * Every failure in those helpers goes through ThrowMessage and carries the column name or the bad
 * text, so one bad cell aborts the whole load. LoadEditor reloads a missing table only in editor
 * builds, and ClearTable empties a collection and nulls the caller's reference.
 */
using CsvAssetData;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QmaTable
{
    public class QmaTableUtil
    {
        public delegate void LoadTableItemCallback(CsvDataList cdl, int idx);

        public static void LoadTableItems(string assetPath, string nameMethod, LoadTableItemCallback cb)
        {
            CsvDataList cdl = GameDataCsvBase.ReadCSV(assetPath);
            // Comparing as UnityEngine.Object uses Unity's equality, under which a destroyed asset
            // also counts as null. In that case the method returns without calling cb even once.
            if ((UnityEngine.Object)cdl == (UnityEngine.Object)null)
                return;
            LoadTableItems(cdl, nameMethod, cb);
        }

        public static void LoadTableItems(CsvDataList cdl, string nameMethod, LoadTableItemCallback cb)
        {
            bool flag = false;
            for (int idx = 0; idx < cdl.Count(); ++idx)
            {
                // The first row that throws ends the loop; later rows are never loaded and the
                // exception is passed on to the caller.
                try
                {
                    // カスタム処理
                    cb(cdl, idx);
                }
                catch (Exception)
                {
                    flag = true;
                    throw;
                }
            }
        }

        public static void AddDictionary<TypeKey, TypeValue>(Dictionary<TypeKey, TypeValue> dic, TypeKey key, TypeValue val)
        {
            // A duplicate key raises an exception whose message names the key, before
            // Dictionary.Add would throw its own.
            if (dic.ContainsKey(key))
                ThrowMessage(key.ToString() + "は登録済みです");
            dic.Add(key, val);
        }

        public static string GetTableValue(CsvDataList cdl, int idx, string name)
        {
            // A null from Get becomes an exception naming the column, so the Parse helpers never
            // receive null.
            string str = cdl.Get(idx, name);
            if (str == null)
                ThrowMessage("テーブルキー : " + name + "が取得できませんでした");
            return str;
        }

        public static int ParseInt(CsvDataList cdl, int idx, string name)
        {
            string tableValue = GetTableValue(cdl, idx, name);
            try
            {
                // For example, "42" gives 42, while "4.2" or "" fails. Parsing follows the current
                // culture.
                return int.Parse(tableValue);
            }
            catch
            {
                // ThrowMessage always throws, so a bad cell never yields 0. The original exception
                // type is replaced by a plain Exception that carries the cell text.
                ThrowMessage("int.Parseできませんでした : " + tableValue);
            }
            return 0;
        }

        public static uint ParseUint(CsvDataList cdl, int idx, string name)
        {
            string tableValue = GetTableValue(cdl, idx, name);
            try
            {
                // Text such as "-1" is out of range for uint, so it fails here and is reported the
                // same way.
                return uint.Parse(tableValue);
            }
            catch
            {
                ThrowMessage("uint.Parseできませんでした : " + tableValue);
            }
            return 0;
        }

        public static short ParseShort(CsvDataList cdl, int idx, string name)
        {
            string tableValue = GetTableValue(cdl, idx, name);
            try
            {
                // Only values from -32768 to 32767 parse; "40000" fails.
                return short.Parse(tableValue);
            }
            catch
            {
                ThrowMessage("short.Parseできませんでした : " + tableValue);
            }
            return 0;
        }

        public static byte ParseByte(CsvDataList cdl, int idx, string name)
        {
            string tableValue = GetTableValue(cdl, idx, name);
            try
            {
                return byte.Parse(tableValue);
            }
            catch
            {
                ThrowMessage("byte.Parseできませんでした : " + tableValue);
            }
            return 0;
        }

        public static T ParseEnum<T>(CsvDataList cdl, int idx, string name)
        {
            string tableValue = GetTableValue(cdl, idx, name);
            try
            {
                // Enum.Parse accepts member names, matched case-sensitively, and numeric text. "3"
                // gives 3 even if no member has that value. If T is not an enum type, the failure
                // is reported here as well.
                return (T)Enum.Parse(typeof(T), tableValue);
            }
            catch
            {
                ThrowMessage("Enum.Parse(" + typeof(T).Name + ")できませんでした : " + tableValue);
            }
            return (T)Enum.Parse(typeof(T), "0");
        }

        public static DateTime ParseDateTime(CsvDataList cdl, int idx, string name)
        {
            string tableValue = GetTableValue(cdl, idx, name);
            try
            {
                return DateTime.Parse(tableValue);
            }
            catch
            {
                ThrowMessage("DateTime.Parseできませんでした : " + tableValue);
            }
            return new DateTime();
        }

        public delegate void LoadFunction();

        //メッセージ通知
        public static void ThrowMessage(string message)
        {
            // Every helper above relies on this never returning.
            throw new Exception(message);
        }

        /**<
         * @brief エディター・デバッグ用にテーブル再読み込みしたいとき
         * */
        [Conditional("UNITY_EDITOR")]
        public static void LoadEditor(object table, LoadFunction func)
        {
            // Because of Conditional, the whole call, including its arguments, is removed where
            // UNITY_EDITOR is not defined. In the editor, func runs only while table is still
            // null.
            if (table == null)
                func();
        }

        [Conditional("UNITY_EDITOR")]
        public static void LoadEditor(bool bLoaded, LoadFunction func)
        {
            if (bLoaded == false)
                func();
        }

        public static void ClearTable<T>(ref List<T> table)
        {
            // The ref parameter nulls the caller's own variable. A null table is a no-op, so
            // repeated calls are harmless.
            if (table == null) return;
            table.Clear();
            table = null;
        }

        public static void ClearTable<T1, T2>(ref Dictionary<T1, T2> table)
        {
            if (table == null) return;
            table.Clear();
            table = null;
        }
    };  //class QmaTableUtil
};  //namespace QmaTable
