/*
 * Holds a table of named game variables. The table is replaced as a whole whenever a router event
 * carries a "var" entry. It can also be changed locally by a small script made of nested
 * dictionaries and lists, with no server involved. OfflineControl walks the script. A dictionary
 * that contains "if" runs its "then" or "else" branch, or its own sibling operations. Operations
 * such as set, add, rand, floor and unsetmatch read and write the table, and most string operands
 * are taken as variable names rather than literal text. QmaHashtable and QmaList build nested JSON
 * values, and the QmaWsVarName classes hold the variable-name strings.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Debug = UnityEngine.Debug;
using WebSocketSharp;

public class QmaWsVariableManager : IDisposable
{
    /// <summary>
    /// The constructor registers Callback with this router. Dispose unregisters it and clears the
    /// field, so a second Dispose does nothing.
    /// </summary>
    private QmaWsEventRouter m_EvRouter;
    /// <summary>
    /// Callback swaps in a new dictionary. Any reference obtained earlier through values then
    /// points at the old table.
    /// </summary>
    Dictionary<string, object> m_Variables = new Dictionary<string, object>();
    /// <summary>
    /// One generator is shared by every instance and every rand operation.
    /// </summary>
    private static readonly System.Random s_Random = new System.Random();
    public QmaWsVariableManager(QmaWsEventRouter eventRouter)
    {
        m_EvRouter = eventRouter;
        m_EvRouter.AddEventCallback(Callback);
    }

    public Dictionary<string, object> values
    {
        get { return m_Variables; }
    }

    public void Dispose()
    {
        if (null != m_EvRouter)
        {
            m_EvRouter.RemoveEventCallback(Callback);
            m_EvRouter = null;
        }
    }

    public bool IsContains(string name)
    {
        return m_Variables.ContainsKey(name);
    }

    /// <summary>
    /// Converts with Convert.ChangeType, so a stored long 5 read as int gives 5, and the text "12"
    /// read as int gives 12. A missing name throws KeyNotFoundException. A value that cannot be
    /// converted throws from ChangeType.
    /// </summary>
    public Type GetValue<Type>(string name)
    {
        if (IsContains(name))
        {
            return (Type)System.Convert.ChangeType(m_Variables[name], typeof(Type));
        }
        throw new KeyNotFoundException(name + " does not exist");
    }

    /// <summary>
    /// Copies the top-level entries into a QmaHashtable before serializing. Nested values are
    /// shared, not copied.
    /// </summary>
    public string Serialize()
    {
        QmaHashtable var = new QmaHashtable();
        foreach (KeyValuePair<string, object> v in values)
        {
            var.AddHashValue(v.Key, v.Value);
        }
        return MiniJSON.Json.Serialize(var);
    }

    /**
     * オフラインの通信部分はここから。
    */
    public void OfflineControl(object var)
    {
        // A dictionary is one unit. A list runs its units in order, and lists may nest. Any other
        // shape throws ArgumentException, and changes already made by earlier units remain.
        if (var is Dictionary<string, object>)
        {
            // Unit.
            Dictionary<string, object> dic = var as Dictionary<string, object>;
            OfflineControlDictionary(dic);
        }
        else if (var is List<object>)
        {
            // Unit List.
            List<object> list = var as List<object>;
            for (int i = 0; i < list.Count; ++i)
            {
                OfflineControl(list[i]);
            }
        }
        else
        {
            throw new ArgumentException();
        }
    }

    private void OfflineControlDictionary(Dictionary<string, object> dic)
    {
        // When the condition holds, a "then" branch runs if present. Otherwise the dictionary's
        // other keys run as operations, for example {"if":{"hp":{"<=":0}},"set":{"dead":true}}.
        // When the condition fails, only "else" runs, and sibling operations are skipped.
        if (dic.ContainsKey("if"))
        {
            // Any condition is present.
            if (OfflineControlIf(dic["if"]))
            {
                if (dic.ContainsKey("then"))
                {
                    OfflineControl(dic["then"]);
                }
                else
                {
                    // Passing true makes the op list skip the "if", "then" and "else" keys instead
                    // of rejecting them.
                    OfflineControlOpList(dic, true);
                }
            }
            else
            {
                // Condition is false.
                // If there is condition false operation, then execute.
                if (dic.ContainsKey("else"))
                {
                    OfflineControl(dic["else"]);
                }
            }
        }
        else
        {
            // With no "if", a stray "then" or "else" key is rejected by the op list.
            OfflineControlOpList(dic, false);
        }
    }

    private void OfflineControlOpList(Dictionary<string, object> dic, bool ignoreCondition)
    {
        // Each key picks one operation. An unknown key, including a misspelling, throws
        // ArgumentException. Operations that expect a dictionary receive null when the value has
        // another shape.
        foreach (var op in dic)
        {
            string opKey = op.Key;
            object opValue = dic[op.Key];
            switch (opKey)
            {
                case "set":
                    OfflineControlSet(opValue as Dictionary<string, object>);
                    break;
                case "strset":
                    OfflineControlStrset(opValue as Dictionary<string, object>);
                    break;
                case "add":
                    OfflineControlAdd(opValue as Dictionary<string, object>);
                    break;
                case "sub":
                    OfflineControlSub(opValue as Dictionary<string, object>);
                    break;
                case "mul":
                    OfflineControlMul(opValue as Dictionary<string, object>);
                    break;
                case "rand":
                    OfflineControlRand(opValue as Dictionary<string, object>);
                    break;
                case "floor":
                    OfflineControlFloor(opValue);
                    break;
                // The key is spelled "timstamp". Its handler always throws NotSupportedException.
                case "timstamp":
                    OfflineControlTimestamp(opValue);
                    break;
                case "unset":
                    OfflineControlUnset(opValue);
                    break;
                case "unsetmatch":
                    OfflineControlUnsetmatch(opValue);
                    break;
                case "if":
                case "then":
                case "else":
                    if (!ignoreCondition)
                    {
                        throw new ArgumentException();
                    }
                    break;
                default:
                    throw new ArgumentException();
            }
        }
    }

    /// <summary>
    /// Only the first character of the text is checked, so any value whose text starts with t or f
    /// takes the bool path. There, bool.Parse accepts only "true" or "false", in any letter case.
    /// An empty string throws when index 0 is read.
    /// </summary>
    private bool isBoolValue(object obj)
    {
        if (obj is bool)
        {
            return true;
        }
        Char c = obj.ToString()[0];
        if (c == 'F' || c == 'f' || c == 'T' || c == 't')
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A dictionary condition maps variable names to a single {operator: operand}. Every entry must
    /// hold, and the first failing entry returns false. For example, {"hp":{"&gt;=":"hp_max"}} with
    /// hp 3 and hp_max 5 fails because 3 &lt; 5. A left-hand name that is not in the table throws
    /// KeyNotFoundException.
    /// </summary>
    private bool OfflineControlIf(object varIf)
    {
        if (varIf is Dictionary<string, object>)
        {
            // Unit.
            Dictionary<string, object> ifDic = varIf as Dictionary<string, object>;
            foreach (var ifUnit in ifDic)
            {
                object left = values[ifUnit.Key];
                Dictionary<string, object> operation = ifDic[ifUnit.Key] as Dictionary<string, object>;
                // More or fewer than one operator per variable is rejected.
                if (operation.Keys.Count != 1)
                {
                    throw new ArgumentException();
                }
                foreach (var op in operation)
                {
                    string opKey = op.Key;
                    object opValue = op.Value;
                    // A string operand is the name of another variable, never literal text.
                    // Numbers and bools are used as they are.
                    if (opValue is string)
                    {
                        opValue = values[opValue.ToString()];
                    }
                    switch (opKey)
                    {
                        case "==":
                            // If one side is a bool and the other is not, the values count as
                            // unequal. Otherwise the values are parsed as long, so a value like
                            // 1.5 throws FormatException here. Use ">=" and "<=" together to test
                            // decimals.
                            bool leftIsBool = isBoolValue(left);
                            bool rightIsBool = isBoolValue(opValue);
                            if ((leftIsBool && !rightIsBool) || (!leftIsBool && rightIsBool))
                            {
                                return false;
                            }
                            if (leftIsBool)
                            {
                                bool leftBool = bool.Parse(left.ToString());
                                bool rightBool = bool.Parse(opValue.ToString());
                                if ((leftBool && !rightBool) || (!leftBool && rightBool))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                long leftDouble = long.Parse(left.ToString());
                                long rightDouble = long.Parse(opValue.ToString());
                                if (leftDouble != rightDouble)
                                {
                                    return false;
                                }
                            }
                            break;
                        case "!=":
                            bool leftIsBool2 = isBoolValue(left);
                            bool rightIsBool2 = isBoolValue(opValue);
                            if ((leftIsBool2 && !rightIsBool2) || (!leftIsBool2 && rightIsBool2))
                            {
                                // If one side is a bool and the other is not, the values differ,
                                // so this condition holds. The continue ends the single-operator
                                // loop, and checking moves on to the next variable.
                                continue;
                            }
                            // Like "==", boolean text such as "true" takes the bool path.
                            if (leftIsBool2)
                            {
                                bool leftBool = bool.Parse(left.ToString());
                                bool rightBool = bool.Parse(opValue.ToString());
                                // Two bools with the same truth value make "!=" fail.
                                if ((leftBool && rightBool) || (!leftBool && !rightBool))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                long leftDouble = long.Parse(left.ToString());
                                long rightDouble = long.Parse(opValue.ToString());
                                if (leftDouble == rightDouble)
                                {
                                    return false;
                                }
                            }
                            break;
                        case ">=":
                            {
                                // The comparisons from here on parse both sides as double, so
                                // integers and decimals can be mixed, for example 2 >= 1.5.
                                double leftDouble = double.Parse(left.ToString());
                                double rightDouble = double.Parse(opValue.ToString());
                                if (leftDouble < rightDouble)
                                {
                                    return false;
                                }
                            }
                            break;
                        case "<=":
                            {
                                double leftDouble = double.Parse(left.ToString());
                                double rightDouble = double.Parse(opValue.ToString());
                                if (leftDouble > rightDouble)
                                {
                                    return false;
                                }
                            }
                            break;
                        case ">":
                            {
                                double leftDouble = double.Parse(left.ToString());
                                double rightDouble = double.Parse(opValue.ToString());
                                if (leftDouble <= rightDouble)
                                {
                                    return false;
                                }
                            }
                            break;
                        case "<":
                            {
                                double leftDouble = double.Parse(left.ToString());
                                double rightDouble = double.Parse(opValue.ToString());
                                if (leftDouble >= rightDouble)
                                {
                                    return false;
                                }
                            }
                            break;
                        case "streq":
                            {
                                var leftStr = left.ToString();
                                var rightStr = opValue.ToString();
                                // string.CompareTo uses the current culture's comparison rules,
                                // not an ordinal comparison. Both sides come from variables.
                                if (leftStr.CompareTo(rightStr) != 0)
                                {
                                    return false;
                                }
                            }
                            break;
                        case "strneq":
                            {
                                var leftStr = left.ToString();
                                var rightStr = opValue.ToString();
                                if (leftStr.CompareTo(rightStr) == 0)
                                {
                                    return false;
                                }
                            }
                            break;
                        default:
                            throw new ArgumentException();
                    }
                    // Each operation dictionary has exactly one key, so the loop stops after it.
                    break;
                }
            }
        }
        else if (varIf is List<object>)
        {
            // Unit List.
            List<object> list = varIf as List<object>;
            // A list of conditions is not supported.
            throw new NotSupportedException();
        }
        // Reached when every entry held, or when the condition is neither a dictionary nor a list.
        // In that second case it counts as true without any check.
        return true;
    }

    /// <summary>
    /// The target variable must already exist, because GetValue looks up the key. The right side is
    /// a variable name when it is a string, and a literal otherwise. For example, {"score":10} with
    /// score 5 stores 15, and {"score":"bonus"} adds the value of bonus.
    /// </summary>
    private void OfflineControlAdd(Dictionary<string, object> dic)
    {
        foreach (var op in dic)
        {
            object left = GetValue(op.Key);
            object right = GetValue(dic[op.Key]);
            left = OfflineControlAddOp(left, right);
            if (values.ContainsKey(op.Key))
            {
                values[op.Key] = left;
            }
            else
            {
                values.Add(op.Key, left);
            }
        }
    }

    private object OfflineControlAddOp(object a, object b)
    {
        // If either side is a double or float, the arithmetic is done in double. Otherwise both
        // sides go through long.Parse. So 5 + 2 gives long 7, 5 + 2.5 gives 7.5, and a bool
        // operand throws FormatException. The same rule applies to sub and mul.
        if (a is double || a is float || b is double || b is float)
        {
            double left = double.Parse(a.ToString());
            double right = double.Parse(b.ToString());
            return left + right;
        }
        else
        {
            long left = long.Parse(a.ToString());
            long right = long.Parse(b.ToString());
            return left + right;
        }
    }

    /// <summary>
    /// Works like add, but subtracts the operand from the existing variable. For example, {"hp":3}
    /// with hp 10 stores 7.
    /// </summary>
    private void OfflineControlSub(Dictionary<string, object> dic)
    {
        foreach (var op in dic)
        {
            object left = GetValue(op.Key);
            object right = GetValue(dic[op.Key]);
            left = OfflineControlSubOp(left, right);
            if (values.ContainsKey(op.Key))
            {
                values[op.Key] = left;
            }
            else
            {
                values.Add(op.Key, left);
            }
        }
    }

    private object OfflineControlSubOp(object a, object b)
    {
        if (a is double || a is float || b is double || b is float)
        {
            double left = double.Parse(a.ToString());
            double right = double.Parse(b.ToString());
            return left - right;
        }
        else
        {
            long left = long.Parse(a.ToString());
            long right = long.Parse(b.ToString());
            return left - right;
        }
    }

    /// <summary>
    /// Works like add, but multiplies. For example, {"atk":0.5} with atk 4 stores double 2.0.
    /// </summary>
    private void OfflineControlMul(Dictionary<string, object> dic)
    {
        foreach (var op in dic)
        {
            object left = GetValue(op.Key);
            object right = GetValue(dic[op.Key]);
            left = OfflineControlMulOp(left, right);
            if (values.ContainsKey(op.Key))
            {
                values[op.Key] = left;
            }
            else
            {
                values.Add(op.Key, left);
            }
        }
    }

    private object OfflineControlMulOp(object a, object b)
    {
        if (a is double || a is float || b is double || b is float)
        {
            double left = double.Parse(a.ToString());
            double right = double.Parse(b.ToString());
            return left * right;
        }
        else
        {
            long left = long.Parse(a.ToString());
            long right = long.Parse(b.ToString());
            return left * right;
        }
    }

    /// <summary>
    /// The dictionary form draws a number with Random.Next(min, max), which never returns max. For
    /// example, min 1 and max 6 gives 1 to 5. A missing bound defaults to 0, and reversed bounds
    /// are swapped. Equal bounds return that value. The list form stores one element taken as it
    /// is, without looking it up as a variable name.
    /// </summary>
    private void OfflineControlRand(Dictionary<string, object> dic)
    {
        foreach (var op in dic)
        {
            object value;
            if (op.Value is Dictionary<string, object>)
            {
                // Unit.
                var hash = op.Value as Dictionary<string, object>;
                int min;
                if (hash.ContainsKey("min"))
                {
                    // Bounds go through int.Parse of their text, so a decimal bound like 1.5
                    // throws FormatException.
                    min = int.Parse(hash["min"].ToString());
                }
                else
                {
                    min = 0;
                }
                int max;
                if (hash.ContainsKey("max"))
                {
                    max = int.Parse(hash["max"].ToString());
                }
                else
                {
                    max = 0;
                }
                if (min > max)
                {
                    int tmp = min;
                    min = max;
                    max = tmp;
                }
                // One shared generator is used for every pick.
                System.Random rnd = s_Random;
                value = rnd.Next(min, max);
            }
            else if (op.Value is List<object>)
            {
                // Unit List.
                List<object> list = op.Value as List<object>;
                System.Random rnd = s_Random;
                // An empty list makes Next return 0, and list[0] then throws
                // ArgumentOutOfRangeException.
                int choice = rnd.Next(0, list.Count);
                value = list[choice];
            }
            else
            {
                throw new ArgumentException();
            }
            if (values.ContainsKey(op.Key))
            {
                values[op.Key] = value;
            }
            else
            {
                values.Add(op.Key, value);
            }
        }
    }

    /// <summary>
    /// Takes one variable name or a list of names, and each must exist. The result is stored as a
    /// double, so later add, sub and mul on that variable use double arithmetic.
    /// </summary>
    private void OfflineControlFloor(object obj)
    {
        if (obj is string)
        {
            // Unit.
            string name = obj.ToString();
            double number = double.Parse(values[name].ToString());
            // Mathf.Floor works on float, so large values lose precision. For example, 16777217
            // becomes 16777216.
            number = Mathf.Floor((float)number);
            values[name] = number;
        }
        else if (obj is List<object>)
        {
            // Unit List.
            List<object> list = obj as List<object>;
            for (int i = 0; i < list.Count; ++i)
            {
                string name = list[i].ToString();
                double number = double.Parse(values[name].ToString());
                number = Mathf.Floor((float)number);
                values[name] = number;
            }
        }
        else
        {
            throw new ArgumentException();
        }
    }

    private void OfflineControlTimestamp(object obj)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Names that are not in the table are skipped without error.
    /// </summary>
    private void OfflineControlUnset(object obj)
    {
        if (obj is string)
        {
            // Unit.
            string name = obj.ToString();
            if (values.ContainsKey(name))
            {
                values.Remove(name);
            }
        }
        else if (obj is List<object>)
        {
            // Unit List.
            List<object> list = obj as List<object>;
            for (int i = 0; i < list.Count; ++i)
            {
                string name = list[i].ToString();
                if (values.ContainsKey(name))
                {
                    values.Remove(name);
                }
            }
        }
        else
        {
            throw new ArgumentException();
        }
    }

    private void OfflineControlUnsetmatch(object obj)
    {
        if (obj is string)
        {
            // Unit.
            string name = obj.ToString();
            OfflineControlUnsetmatchOp(name);
        }
        else if (obj is List<object>)
        {
            // Unit List.
            List<object> list = obj as List<object>;
            for (int i = 0; i < list.Count; ++i)
            {
                string name = list[i].ToString();
                OfflineControlUnsetmatchOp(name);
            }
        }
        else
        {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Removes every variable whose name starts with match, for example "roomev." clears all
    /// RoomEvent keys. Matching keys are collected first, because removing entries while
    /// enumerating a Dictionary throws.
    /// </summary>
    void OfflineControlUnsetmatchOp(string match)
    {
        List<string> unsetList = new List<string>();
        foreach (var v in values)
        {
            if (v.Key.IndexOf(match) == 0)
            {
                unsetList.Add(v.Key);
            }
        }
        for (int i = 0; i < unsetList.Count; ++i)
        {
            values.Remove(unsetList[i]);
        }
    }

    /// <summary>
    /// A string value copies another variable, so {"a":"b"} stores b's value in a, and a missing b
    /// throws KeyNotFoundException. Use strset to store literal text.
    /// </summary>
    private void OfflineControlSet(Dictionary<string, object> dic)
    {
        foreach (var op in dic)
        {
            object value = GetValue(dic[op.Key]);
            if (values.ContainsKey(op.Key))
            {
                values[op.Key] = value;
            }
            else
            {
                values.Add(op.Key, value);
            }
        }
    }

    private void OfflineControlStrset(Dictionary<string, object> dic)
    {
        foreach (var op in dic)
        {
            // Stores the text form of the value, so 3 becomes "3" and true becomes "True".
            object value = dic[op.Key].ToString();
            if (values.ContainsKey(op.Key))
            {
                values[op.Key] = value;
            }
            else
            {
                values.Add(op.Key, value);
            }
        }
    }

    /// <summary>
    /// A string is looked up as a variable name and throws KeyNotFoundException if it is absent.
    /// Any other value is returned as it is.
    /// </summary>
    private object GetValue(object v)
    {
        if (v is string)
        {
            return values[v.ToString()];
        }
        else
        {
            return v;
        }
    }
    /**
     * オフラインの通信部分はここまで。
    */

    /// <summary>
    /// ログ出力
    /// </summary>
    /// <param name="message">ログメッセージ</param>
    /// <param name="context">コンテキストオブジェクト</param>
    [System.Diagnostics.Conditional("DEBUG_GAME_LOGGER")]
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.DebuggerHidden]
    public static void Log(object message, UnityEngine.Object context = null)
    {
    }

    /// <summary>
    /// エラーログ出力
    /// </summary>
    /// <param name="message">ログメッセージ</param>
    /// <param name="context">コンテキストオブジェクト</param>
    [System.Diagnostics.Conditional("DEBUG_GAME_LOGGER")]
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.DebuggerHidden]
    public static void LogError(object message, UnityEngine.Object context = null)
    {
    }

    /// <summary>
    /// Calls to this overload are removed at compile time unless DEBUG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public void Dump()
    {
    }

    /// <summary>
    /// 変数名を指定してダンプする
    /// </summary>
    /// <param name="key">出力対象の変数名</param>
    [System.Diagnostics.Conditional("DEBUG")]
    public void Dump(string key)
    {
        if (!m_Variables.ContainsKey(key))
        {
            return;
        }

    }

    /// <summary>
    /// The whole table is replaced, not merged, so variables set only by the offline script are
    /// lost. The "var" entry must be a Dictionary&lt;string, object&gt;. Anything else leaves
    /// m_Variables null because of the "as" cast.
    /// </summary>
    private void Callback(Dictionary<string, object> detail, IList argment, Dictionary<string, object> argmentkw)
    {
        if (!detail.ContainsKey("var"))
        {
            return;
        }
        m_Variables = detail["var"] as Dictionary<string, object>;
    }
}

/// <summary>
/// Dictionary.Add throws ArgumentException on a duplicate key, so each name can be added only once
/// per table.
/// </summary>
public class QmaHashtable : Dictionary<string, object>
{
    public QmaHashtable()
        : base()
    {
    }

    public void AddHashValue(string name, object value)
    {
        AddHashValue(this, name, value);
    }

    public static void AddHashValue(Dictionary<string, object> hash, string name, object value)
    {
        hash.Add(name, value);
    }

    public QmaHashtable AddHashtable(string name)
    {
        return AddHashtable(this, name);
    }

    /// <summary>
    /// The child is placed in the parent before it is returned, so values added to the child later
    /// appear in the parent's serialized output.
    /// </summary>
    public static QmaHashtable AddHashtable(Dictionary<string, object> hash, string name)
    {
        QmaHashtable child = new QmaHashtable();
        hash.Add(name, child);
        return child;
    }

    public QmaList AddList(string name)
    {
        return AddList(this, name);
    }

    public static QmaList AddList(Dictionary<string, object> hash, string name)
    {
        QmaList child = new QmaList();
        hash.Add(name, child);
        return child;
    }
}

/// <summary>
/// List counterpart of QmaHashtable. Each nested child is appended first and then returned for
/// filling.
/// </summary>
public class QmaList : List<object>
{
    public QmaList()
        : base()
    {
    }

    public void AddValue(object val)
    {
        base.Add(val);
    }

    public QmaHashtable AddHashtable()
    {
        QmaHashtable child = new QmaHashtable();
        base.Add(child);
        return child;
    }

    public QmaList AddList()
    {
        QmaList child = new QmaList();
        base.Add(child);
        return child;
    }
}

namespace QmaWsVarName
{
    /// <summary>
    /// These classes hold only variable-name strings used as keys in the variable table.
    /// </summary>
    public class DebugPage
    {
        public static readonly string QuizType = "dbgpg.quiz_type";
    }

    public class Matching
    {
        /// <summary>
        /// ユーザーデータ(-> UserDataProperty)
        /// </summary>
        public static readonly string UserData = "matching.user_data";
        public static readonly string EditorSeed = "matching.editor_seed";
    }

    /// <summary>
    /// Every key has the "gmply." prefix, so one unsetmatch on Parent clears them all.
    /// </summary>
    public class GamePlay
    {
        /** 親 */
        public static readonly string Parent = "gmply.";
        /** パーティ残りHP数 */
        public static readonly string PartyHp = Parent + "party_hp";
        /** パーティ残HP最大値 */
        public static readonly string PartyHpMax = Parent + "party_hp_max";
        /** パーティ残HP最大値(回復値補正前) */
        public static readonly string PartyHpMaxRev = Parent + "party_hp_max_rev";
        /** メンバースペシャルゲージ上限値１ */
        public static readonly string MemberSpGaugeMax1 = Parent + "member_spg_max1";
        /** メンバースペシャルゲージ上限値２ */
        public static readonly string MemberSpGaugeMax2 = Parent + "member_spg_max2";
        /** メンバースペシャルゲージ上限値３ */
        public static readonly string MemberSpGaugeMax3 = Parent + "member_spg_max3";
        /** メンバースペシャルゲージ上限値４ */
        public static readonly string MemberSpGaugeMax4 = Parent + "member_spg_max4";
        /** メンバースペシャルゲージ１ */
        public static readonly string MemberSpGauge1 = Parent + "member_spg1";
        /** メンバースペシャルゲージ２ */
        public static readonly string MemberSpGauge2 = Parent + "member_spg2";
        /** メンバースペシャルゲージ３ */
        public static readonly string MemberSpGauge3 = Parent + "member_spg3";
        /** メンバースペシャルゲージ４ */
        public static readonly string MemberSpGauge4 = Parent + "member_spg4";
        /** メンバー正解数１ */
        public static readonly string MemberCorrectCnt1 = Parent + "member_correct_cnt1";
        /** メンバー正解数２ */
        public static readonly string MemberCorrectCnt2 = Parent + "member_correct_cnt2";
        /** メンバー正解数３ */
        public static readonly string MemberCorrectCnt3 = Parent + "member_correct_cnt3";
        /** メンバー正解数４ */
        public static readonly string MemberCorrectCnt4 = Parent + "member_correct_cnt4";
        /** イベントガチャ挑戦結果 */
        public static readonly string EventLot = Parent + "event_lot";
        /** 問題ジャンル選択結果 */
        public static readonly string GenreSelect = Parent + "genre_select";
        /** パーティ・スペシャルスキル発動エフェクト＆エイリアス */
        public static readonly string SpSkillDamageBlockEffect = Parent + "sp_skill_dmg_block_ef";
        /// <summary>
        /// The reflection counterpart of the block-effect key above.
        /// </summary>
        public static readonly string SpSkillDamageReflectionEffect = Parent + "sp_skill_dmg_reflection_ef";

        /// <summary>
        /// Index 0 holds member 1 and index 3 holds member 4.
        /// </summary>
        public static string[] PROP_SP_GAUGE = { MemberSpGauge1, MemberSpGauge2, MemberSpGauge3, MemberSpGauge4 };
        public static string[] PROP_SP_GAUGE_MAX = { MemberSpGaugeMax1, MemberSpGaugeMax2, MemberSpGaugeMax3, MemberSpGaugeMax4 };
        public static string[] PROP_QUIZ_CORRECT_CNT = { MemberCorrectCnt1, MemberCorrectCnt2, MemberCorrectCnt3, MemberCorrectCnt4 };
    }

    /// <summary>
    /// 個人戦/団体戦イベント用の変数定義
    /// </summary>
    public class RoomEvent
    {
        /** 親 */
        public static readonly string Parent = "roomev.";
        /// <summary>
        /// Same text as Parent. Used as a prefix, for example with unsetmatch, it matches every
        /// RoomEvent key.
        /// </summary>
        public static readonly string Delete = "roomev.";

        /// <summary>
        /// シーケンスカウント
        /// </summary>
        public static readonly string SequenceCount = Parent + "seq";
        /// <summary>
        /// イベント：敵の残りHP
        /// </summary>
        public static readonly string EnemyHp = Parent + "enemy_hp";
        /// <summary>
        /// イベント：敵の最大HP
        /// </summary>
        public static readonly string EnemyHpMax = Parent + "enemy_hp_max";
        /// <summary>
        /// イベント：敵カウンターゲージ初期値
        /// </summary>
        public static readonly string EnemyCounterInit = Parent + "enemy_counter_init";
        /// <summary>
        /// イベント：敵カウンター数(キャラカウンター値 + 敵カウンター初期値)
        /// </summary>
        public static readonly string EnemyCounter = Parent + "enemy_counter";
        /// <summary>
        /// イベント：敵カウンター数(キャラカウンター値を反映前)
        /// </summary>
        public static readonly string EnemyCounterPrev = Parent + "enemy_counter_prev";
        /// <summary>
        /// イベント：固定カウンター値(固定数値を計算した結果)
        /// </summary>
        public static readonly string EnemyCounterAtk = Parent + "enemy_counter_atk";
        /// <summary>
        /// イベント：敵怒りHPの設定
        /// </summary>
        public static readonly string EnemyAngryHp = Parent + "enemy_angry_hp";
        /// <summary>
        /// イベント：敵怒り状態中
        /// </summary>
        public static readonly string EnemyAngry = Parent + "enemy_angry";
        /// <summary>
        /// イベント：敵HP攻撃中であることを示唆するフラグ
        /// </summary>
        public static readonly string EnemyAttackFlag = Parent + "enemy_atk_flag";
        /// <summary>
        /// イベント：敵のエンブレムの攻撃力(計算前)
        /// </summary>
        public static readonly string EnemyEmblemBefore = Parent + "enemy_emblem_before";
        /// <summary>
        /// イベント：敵のエンブレムの攻撃力(計算後)
        /// </summary>
        public static readonly string EnemyEmblemAfter = Parent + "enemy_emblem_after";
        /// <summary>
        /// イベント：敵防御力
        /// </summary>
        public static readonly string EnemyDef = Parent + "enemy_def";
        /// <summary>
        /// イベント：PCが行った攻撃の最終ダメージ
        /// </summary>
        public static readonly string PcAtkFinal = Parent + "pc_atk_final";
        /// <summary>
        /// イベント：PCが行った攻撃の攻撃力
        /// </summary>
        public static readonly string PcAtk = Parent + "pc_atk";
        /// <summary>
        /// イベント：スペシャルスキル攻撃力補正値(加算分)
        /// </summary>
        public static readonly string PcSkillAtkFix = Parent + "pc_skill_atk_fix";
        /// <summary>
        /// イベント：スペシャルスキル攻撃力補正値(乗算分)
        /// </summary>
        public static readonly string PcSkillAtkPer = Parent + "pc_skill_atk_per";
        /// <summary>
        /// イベント：敵の防御力を踏まえなしで与えているダメージ
        /// </summary>
        public static readonly string CriticalRatio = Parent + "critical_ratio";
        /// <summary>
        /// イベント：エンブレムボーナスを適応するかどうか
        /// </summary>
        public static readonly string EmblemBonus = Parent + "emblem_bonus";
        /// <summary>
        /// イベント：スペシャルスキルを発動させた際の攻撃力にダメージ補正値(加算)をかける。
        /// </summary>
        public static readonly string PcSkillDmgFix = Parent + "pc_skill_dmg_fix";
        /// <summary>
        /// イベント：スペシャルスキルを発動させた際の攻撃力にダメージ補正値(乗算)をかける。
        /// </summary>
        public static readonly string PcSkillDmgPer = Parent + "pc_skill_dmg_per";
        /// <summary>
        /// イベント：PCが敵へ与えたダメージ値
        /// </summary>
        public static readonly string GiveDamage = Parent + "give_dmg";
        /// <summary>
        /// イベント：全問正解ボーナス
        /// </summary>
        public static readonly string EarlyAnswerBonus = Parent + "early_answer_bonus";
        /// <summary>
        /// イベント：メンバーが敵から受けるダメージをスキルを発動させた場合の軽減値
        /// </summary>
        public static readonly string PtBlockRatio = Parent + "pt_block_ratio";
        /// <summary>
        /// イベント：メンバーが敵から受けるダメージ
        /// </summary>
        public static readonly string TakeDamage = Parent + "take_dmg";
        /// <summary>
        /// イベント：メンバーが敵から受けるスキル効果補正値を踏まえていないダメージ
        /// </summary>
        public static readonly string TakeDamageCounter = Parent + "take_dmg_counter";
        /// <summary>
        /// イベント：メンバーが敵から受ける最低保障ダメージ
        /// </summary>
        public static readonly string TakeDamageMin = Parent + "take_dmg_min";
        /// <summary>
        /// イベント：メンバーが敵から受けるダメージをスキルを発動させた場合のダメージ反射値
        /// </summary>
        public static readonly string PtReflectRatio = Parent + "pt_reflection_ratio";
        /// <summary>
        /// イベント：メンバーが敵から受けたダメージに発動したスキル効果の反射値を加算する。
        /// </summary>
        public static readonly string TakeDmgReflect = Parent + "take_dmg_reflect";
        /// <summary>
        /// イベント：メンバーが敵から受けたスキル効果補正値を踏まえていないダメージに発動したスキル効果の反射値を加算する
        /// </summary>
        public static readonly string TakeDmgCounterReflect = Parent + "take_dmg_counter_reflect";
        /// <summary>
        /// イベント：パーティの残りHPに加算する回復値
        /// </summary>
        public static readonly string PtRecoverHp = Parent + "pt_recover_hp";
        /// <summary>
        /// イベント：メンバースペシャルゲージ増加量（火力過多防止機能：弥生・ネロ）
        /// </summary>
        public static readonly string MemberSpGaugeAdd1 = Parent + "member_spg_add1";
        /// <summary>
        /// Same meaning as MemberSpGaugeAdd1, for members 2 to 4.
        /// </summary>
        public static readonly string MemberSpGaugeAdd2 = Parent + "member_spg_add2";
        public static readonly string MemberSpGaugeAdd3 = Parent + "member_spg_add3";
        public static readonly string MemberSpGaugeAdd4 = Parent + "member_spg_add4";
        /// <summary>
        /// イベント：Hp減少残量 / PartySpGaugeAddRatio
        /// </summary>
        public static readonly string PartySpGaugeAddDamage1 = Parent + "pt_spg_add_dmg1";
        /// <summary>
        /// Same meaning as PartySpGaugeAddDamage1, for members 2 to 4.
        /// </summary>
        public static readonly string PartySpGaugeAddDamage2 = Parent + "pt_spg_add_dmg2";
        public static readonly string PartySpGaugeAddDamage3 = Parent + "pt_spg_add_dmg3";
        public static readonly string PartySpGaugeAddDamage4 = Parent + "pt_spg_add_dmg4";
        /// <summary>
        /// イベント：Hp減少残量 / PartySpGaugeAddRatio
        /// </summary>
        public static readonly string PartySpGaugeAddCounterDamage1 = Parent + "pt_spg_add_counter_dmg1";
        /// <summary>
        /// Same meaning as PartySpGaugeAddCounterDamage1, for members 2 to 4.
        /// </summary>
        public static readonly string PartySpGaugeAddCounterDamage2 = Parent + "pt_spg_add_counter_dmg2";
        public static readonly string PartySpGaugeAddCounterDamage3 = Parent + "pt_spg_add_counter_dmg3";
        public static readonly string PartySpGaugeAddCounterDamage4 = Parent + "pt_spg_add_counter_dmg4";
        /// <summary>
        /// イベント：気合・根性カウンタ
        /// </summary>
        public static readonly string GutsCount = Parent + "guts_cnt";
        /// <summary>
        /// イベント：スキルを発動させたかどうか
        /// </summary>
        public static readonly string SkillFlag = Parent + "skill_flag";
        /// <summary>
        /// イベント：パーティ・スペシャルスキル発動エフェクト＆エイリアス
        /// </summary>
        public static readonly string SpSkillDamageBlockEffectAct = Parent + "sp_skill_dmg_block_ef_act";
        /// <summary>
        /// The reflection counterpart of the block-effect key above.
        /// </summary>
        public static readonly string SpSkillDamageReflectionEffectAct = Parent + "sp_skill_dmg_reflection_ef_act";

        public static readonly string JudgeCorrect = Parent + "judge_correct";
        public static readonly string UnisonQuizId = Parent + "unison_quiz_id";
        public static readonly string Choices = Parent + "choices";
        /// <summary>
        /// This key starts with the Choices text, so an unsetmatch on Choices removes it too.
        /// </summary>
        public static readonly string ChoicesMultiTime = Parent + "choices.multi_time";
        public static readonly string WaitQuizAnswer = Parent + "quiz_answer";
        public static readonly string BattleEventTakeDamage = Parent + "battle_event_take_dmg";
        public static readonly string BattleEventRecoverHp = Parent + "battle_event_recover_hp";

        /// <summary>
        /// Each array lists the member 1 to 4 keys in order, so index i holds the key for member
        /// i+1.
        /// </summary>
        public static string[] PROP_SP_GAUGE_ADD = { MemberSpGaugeAdd1, MemberSpGaugeAdd2, MemberSpGaugeAdd3, MemberSpGaugeAdd4 };
        public static string[] PROP_SP_GAUGE_ADD_DMG = { PartySpGaugeAddDamage1, PartySpGaugeAddDamage2, PartySpGaugeAddDamage3, PartySpGaugeAddDamage4 };
        public static string[] PROP_SP_GAUGE_ADD_COUNTER_DMG = { PartySpGaugeAddCounterDamage1, PartySpGaugeAddCounterDamage2, PartySpGaugeAddCounterDamage3, PartySpGaugeAddCounterDamage4 };
    }
}
