/*
 * Shows the early-answer bonus banner, choosing perfect, great or good wording and animation by
 * comparing the remaining time with two thresholds. Each threshold setter also stores the value
 * and fills two gauges with that threshold as a fraction of QuizBase.DefaultMaxTime, so both
 * thresholds should be set before ShowBonusText is used.
 */
using TMPro;
using UnityEngine;

public class QuizEarlySolveUI : MonoBehaviour
{
    [SerializeField]
    private Animator _quizEarlyBonusAnim;
    [SerializeField]
    private TextMeshProUGUI _earlyBonusText;

    private float _greatTime;
    private float _perfectTime;

    [SerializeField]
    private RectMask2DFillAmount[] _greatTimeScale = new RectMask2DFillAmount[2];

    [SerializeField]
    private RectMask2DFillAmount[] _perfectTimeScale = new RectMask2DFillAmount[2];

    public float greatTime { set { AdjustGreateTimeScale( value ); } }
    public float perfectTime { set { AdjustPerfectTimeScale( value ); } }

    //グレートスケールの調整
    private void AdjustGreateTimeScale( float time )
    {
        _greatTime = time;
        // For example, if DefaultMaxTime were 20, a threshold of 5 would fill each gauge to 0.25.
        var baseScale = time / QuizBase.DefaultMaxTime;
        for ( var i = 0; i < _greatTimeScale.Length; ++i )
        {
            _greatTimeScale[i].fillAmount = baseScale;
        }
    }

    //パーフェクトスケールの調整
    private void AdjustPerfectTimeScale( float time )
    {
        _perfectTime = time;
        var baseScale = time / QuizBase.DefaultMaxTime;
        for ( var i = 0; i < _perfectTimeScale.Length; ++i )
        {
            _perfectTimeScale[i].fillAmount = baseScale;
        }
    }

    //ボーナスの表示
    public void ShowBonusText( float remainTime, int earlyBonus )
    {
        // A bonus of 0 shows nothing and leaves the previous text and animation as they were.
        if ( earlyBonus == 0 )
        {
            return;
        }

        var messageKey = string.Empty;
        var motionName = string.Empty;

        // Perfect is tested first: with perfect 8 and great 4, a remaining 5 gives great and 8
        // gives perfect. If neither threshold was set, both are 0 and any non-negative time counts
        // as perfect.
        if ( remainTime >= _perfectTime )
        {
        messageKey = "BATTLE_STD_QUIZ_EARLY_BONUS_PERFECT";
        motionName = "perfect";
        }
        else if ( remainTime >= _greatTime )
        {
            messageKey = "BATTLE_STD_QUIZ_EARLY_BONUS_GREAT";
            motionName = "great";
        }
        else
        {
            messageKey = "BATTLE_STD_QUIZ_EARLY_BONUS_GOOD";
            motionName = "good";
        }

        var adjective = QmaTable.StringAccessor.GetInstance().Get( messageKey );
        var format = QmaTable.StringAccessor.GetInstance().Get( "BATTLE_STD_QUIZ_EARLY_BONUS_FORMAT" );
        // The format string receives the looked-up adjective as argument 0 and the bonus amount as
        // argument 1.
        var bonusText = string.Format( format, adjective, earlyBonus );
        _earlyBonusText.text = bonusText;
        _quizEarlyBonusAnim.SetTrigger( motionName );
    }
}
