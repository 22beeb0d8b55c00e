/*
 * Keeps a static, process-wide list of quiz IDs already asked so a caller can avoid repeats:
 * Initialize clears it, Check looks an ID up and Push records one. Push keeps the first iHistNum
 * entries sorted ascending, and that order is what lets Check use a binary search.
 */
using UnityEngine;

/// <summary>
/// クイズ履歴クラス
/// </summary>
public class QuizHistory : MonoBehaviour
{
    /// <summary>
    /// 履歴保存数
    /// </summary>
    public static int iMAXQuizID = 100;
    //--------------------------------------------------
    // クイズ履歴保存変数
    //--------------------------------------------------
    /// <summary>
    /// クイズＩＤ履歴
    /// </summary>
    public static int[] iQuizID = new int[ iMAXQuizID ];
    /// <summary>
    /// クイズＩＤ履歴保存数
    /// </summary>
    public static int iHistNum = 0;

    // --------------------------------------------------
    /// <summary>
    /// クイズ履歴の初期化
    /// ※最初の問題を行う直前に呼んでください。
    /// </summary>
    // --------------------------------------------------
    public static void 	Initialize()
    {
        // Unused slots hold -1, but Check searches only the first iHistNum entries, so the filler
        // is never compared.
        for ( int i = 0; i < iQuizID.Length; ++i )
        {
            iQuizID[i] = -1;
        }
        iHistNum = 0;
    }

    // --------------------------------------------------
    /// <summary>
    /// クイズ履歴に該当クイズが存在するかどうか
    /// ※新規クイズを行う直前に呼んでください。
    /// こちらで出題クイズの履歴にすでにあるかどうかをチェックします。
    ///
    ///  引数：新規クイズのクイズＩＤ
    ///  戻値：履歴にあればtrue
    /// </summary>
    // --------------------------------------------------
    public static bool Check( int QuizID )
    {
        bool		flag;
        int			top;
        int			bottom;
        int			middle;

        // クイズ履歴にクイズＩＤが存在するかチェック
        flag = false;
        if ( iHistNum >= 1 )
        {
            top = 0;
            bottom = iHistNum;
            while ( top < bottom )
            {
                // Halves the range [top, bottom) on each pass. With history 3, 8, 15, a search for
                // 10 checks 8 and moves top to 2, then checks 15 and moves bottom to 2, and the
                // loop stops without a match.
                middle = ( top + bottom ) / 2;
                if ( iQuizID[middle] == QuizID )
                {
                    flag = true;
                    break;
                }
                if ( QuizID < iQuizID[middle] )
                {
                    bottom = middle;
                }
                else
                {
                    top = middle + 1;
                }
            }
        }

        return flag;
    }

    // --------------------------------------------------
    /// <summary>
    /// クイズ履歴に該当クイズを格納する
    /// ※新規クイズを行った後に呼んでください。
    /// データ初期化処理：QuizHistory.Initialize();
    /// データチェック処理（出題クイズのチェック処理）：QuizHistory.Check(QuizID)
    /// データ追加処理（クイズ出題後）：QuizHistory.Push(QuizID);
    /// 出題したクイズのIDを渡すことでクイズ履歴に追加できます。
    ///
    ///  引数：新規クイズのクイズＩＤ
    /// </summary>
    // --------------------------------------------------
    public static void Push( int QuizID )
    {
        // Once 100 IDs are stored, further pushes are dropped without notice, and duplicates are
        // not checked. The array length is fixed when the class initializes, so iMAXQuizID must
        // not be raised later.
        if ( iHistNum < iMAXQuizID )
        {
            iQuizID[iHistNum] = QuizID;
            iHistNum++;
            sort();
        }
    }

    // --------------------------------------------------
    /// <summary>
    /// クイズ履歴のソート処理
    /// バブルソートで小さい数から大きい数に並べる
    /// </summary>
    // --------------------------------------------------
    static void sort()
    {
        // Each inner pass walks from the end back toward i and swaps neighbours that are out of
        // order. After a Push only the new last entry is out of place, so 3, 8, 15, 5 becomes 3,
        // 5, 8, 15.
        for ( int i = 0; i < iHistNum - 1; i++ )
        {
            for ( int j = iHistNum - 1; j > i; j-- )
            {
                /* j の部分に入っている要素が j - 1 の部分に入っている要素より小さい場合交換 */
                if ( iQuizID[j] < iQuizID[j - 1] )
                {
                    int temp = iQuizID[j];
                    iQuizID[j] = iQuizID[j - 1];
                    iQuizID[j - 1] = temp;
                }
            }
        }
    }
}
