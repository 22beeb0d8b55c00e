/*
 * Two small immutable generic types, a pair and a triple, whose items are set once in the
 * constructor and compared by value. Equals first checks the runtime type with an as-cast and then
 * compares each item with the default equality comparer. GetHashCode combines the per-item hashes
 * so that equal tuples hash alike and can serve as dictionary keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Qma
{
    /// <summary>
    /// タプル
    /// 事前に変数の宣言を必要とせずに複数の異なる型のデータを一塊に利用することができる
    /// 加えてデータ自体が比較可能なので、一度に同時に３つ以上の比較に使えたり
    /// 複数の検出結果を返したり、複数の引数を渡したりと、レアケースで中々に役立つ
    /// </summary>
    public class Tuple<T1, T2>
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }

        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// Returns false for null or for any object that is not this tuple type; null items compare
        /// equal to null items through EqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public override bool Equals(object obj)
        {
            var tuple2 = obj as Tuple<T1, T2>;
            return tuple2 != null &&
                   EqualityComparer<T1>.Default.Equals(Item1, tuple2.Item1) &&
                   EqualityComparer<T2>.Default.Equals(Item2, tuple2.Item2);
        }

        public override int GetHashCode()
        {
            // Null items count as hash 0, and the two codes are combined with XOR, so codes 5 and
            // 3 give 6.
            int item1Code = Item1 == null ? 0 : Item1.GetHashCode();
            int item2Code = Item2 == null ? 0 : Item2.GetHashCode();
            return item1Code ^ item2Code;
        }
    }

    /// <summary>
    /// タプル
    /// 事前に変数の宣言を必要とせずに複数の異なる型のデータを一塊に利用することができる
    /// 加えてデータ自体が比較可能なので、一度に同時に３つ以上の比較に使えたり
    /// 複数の検出結果を返したり、複数の引数を渡したりと、レアケースで中々に役立つ
    /// </summary>
    public class Tuple<T1, T2, T3>
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }
        public T3 Item3 { get; private set; }

        public Tuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public override bool Equals(object obj)
        {
            var tuple2 = obj as Tuple<T1, T2, T3>;
            return tuple2 != null &&
                   EqualityComparer<T1>.Default.Equals(Item1, tuple2.Item1) &&
                   EqualityComparer<T2>.Default.Equals(Item2, tuple2.Item2) &&
                   EqualityComparer<T3>.Default.Equals(Item3, tuple2.Item3);
        }

        public override int GetHashCode()
        {
            int item1Code = Item1 == null ? 0 : Item1.GetHashCode();
            int item2Code = Item2 == null ? 0 : Item2.GetHashCode();
            int item3Code = Item3 == null ? 0 : Item3.GetHashCode();
            // Seed 23 and multiplier 51 weigh each position differently: item codes 1, 2 and 3
            // give ((23*51+1)*51+2)*51+3 = 3053679, and larger values wrap around silently in the
            // default unchecked context.
            int hash = 23;
            hash = hash * 51 + item1Code;
            hash = hash * 51 + item2Code;
            hash = hash * 51 + item3Code;
            return hash;
        }
    }
}
