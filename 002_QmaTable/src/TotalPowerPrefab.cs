/*
 * Animates a displayed number from a before value to an after value and shows an up or down marker
 * with the difference. The owner runs StartNumberAnimation as a coroutine. It waits startTime,
 * counts for animationTime in real time, can then hold while StopFlg is set, and finally waits out
 * the rest of the Animator clip length.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TotalPowerPrefab : MonoBehaviour {
    [SerializeField, ObjNullChecker.NotNull]
    [Header("GameObject")]
    private Animator animator = null;
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject upObject = null;
    [SerializeField, ObjNullChecker.NotNull]
    private GameObject downObject = null;
    [SerializeField, ObjNullChecker.NotNull]
    private TextMeshProUGUI num = null;

    [SerializeField] private float startTime = 0.1f;
    [SerializeField] private float animationTime = 1.0f;

    private bool stopFlg = false;

    public bool StopFlg {
        get{
            return stopFlg;
        }
        set{
            stopFlg = value;
        }
    }

    /// <summary>
    /// Timing uses Time.realtimeSinceStartup, so the counting phase ignores timeScale.
    /// </summary>
    public IEnumerator StartNumberAnimation(uint _before, uint _after){
        activeUpDownObject(_before, _after);
        if(num != null){
            num.text = _before + string.Empty;
        }
        float _totalTime = Utils.GetAnimationTime(animator, "Prefab_Mahouryoku_1");
        float _firstTime = Time.realtimeSinceStartup + startTime;
        float _endTime = _firstTime + animationTime;
        bool _shot = false;
        while(_endTime > Time.realtimeSinceStartup){
            float _time = Time.realtimeSinceStartup;
            if(_time < _firstTime){
                yield return null;
            }else{
				if (!_shot)
				{
					if (_before < _after)
					{
						SoundPlayer.PlaySe("SD_JA_UP");
					}
					else if(_before > _after)
					{
						SoundPlayer.PlaySe("SD_JA_DOWN");
					}
					_shot = true;
				}
                float _rate = (_time - _firstTime) / (_endTime - _firstTime);
                // The math is done in long so a decrease does not wrap around uint. For example,
                // 100 to 200 at rate 0.5 shows 150, and 200 to 100 at rate 0.5 also shows 150.
                long _n = (long)((long)_before + ((long)_after - (long)_before) * _rate);
                if(num != null){
                    num.text = _n + string.Empty;
                }
                yield return null;
            }
        }
        if(num != null){
            num.text = _after + string.Empty;
        }
        // While held, the Animator is frozen at speed 0. Its previous speed is restored once the
        // owner clears StopFlg.
        if(stopFlg){
            float _beforeSpeed = animator.speed;
            animator.speed = 0.0f;
            while(stopFlg){
                yield return null;
            }
            animator.speed = _beforeSpeed;
        }
        // Waits for the clip length left after the delay and count phases. For example, a 2.0 s
        // clip with the defaults of 0.1 and 1.0 leaves 0.9 s.
        yield return new WaitForSeconds(_totalTime - (startTime + animationTime));
    }

    private void activeUpDownObject(uint _before, uint _after){
        if(upObject == null || downObject == null){
            return;
        }

        long _tmp = (long)_after - (long)_before;
        // Takes the absolute difference. Equal values take the else branch and show the down
        // marker with 0.
        _tmp = _tmp < 0 ? _tmp * -1 : _tmp;
        if(_before < _after){
            upObject.SetActive(true);
            upObject.GetComponent<TextMeshProUGUI>().text = "▲" + _tmp + string.Empty;
            downObject.SetActive(false);
        }else{
            upObject.SetActive(false);
            downObject.SetActive(true);
            downObject.GetComponent<TextMeshProUGUI>().text = "▼" + _tmp + string.Empty;
        }
    }
}
