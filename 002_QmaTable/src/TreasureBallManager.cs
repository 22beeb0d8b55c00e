/*
 * Spawns treasure balls that lift off from a world position and fly to a UI target. Start records
 * the canvas control points once. Each Emmit converts those points, plus the target, into world
 * positions using the canvas camera and the main camera. It then creates a controller with the
 * lift-up point first and the target last, sets its timing and initializes it. The returned ball
 * stays idle until its Play is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class TreasureBallManager : MonoBehaviour {

	[SerializeField] RectTransform _targetTrans;
	[SerializeField] TreasureBallController _controller;
	[SerializeField] Canvas _canvas;

    [SerializeField] float _lengthFromCamera;
    [SerializeField, Space(2), Header("光球の生成位置調整(宝箱からの相対位置)")] Vector3 _adjustCreatePos;

    [SerializeField, Space(2), Header("垂直に上昇させる時間")] float _liftUpTime;
    [SerializeField, Header("垂直に移動させる距離")] float _liftUpLength;
    [SerializeField, Header("ベジェ曲線で移動させる時間")] float _riseTime;

    [SerializeField, Header("ベジェ曲線の制御点リスト(Hierarchyに表示されている順番で入る…はず)")]
    GameObject _screenControlPointsRoot;

    List<Vector3> _screenControlPoints = new List<Vector3>();
    List<Vector3> _worldControlPoints;

	void Start()
    {
		// The children's traversal order becomes the curve's control-point order, and the root
		// itself is skipped.
		var t = _screenControlPointsRoot.GetComponentsInChildren<RectTransform>();

		for ( int i = 0; i < t.Length ; ++i )
		{
			if ( t[i].gameObject != _screenControlPointsRoot )
			{
				Vector3 pos = t[i].position;
				Vector3 anchoredPos = t[i].anchoredPosition3D;
				// x and y are the point's world position on the canvas; its anchored z is kept as
				// the depth from the camera for the later conversion.
				_screenControlPoints.Add( new Vector3( pos.x, pos.y, anchoredPos.z ) );
			}
		}
	}
	
	// RPGK用光球生成
    public TreasureBallController Emmit(Vector3 worldPos)
    {
		// Conversion runs on every call, so the cameras' current positions are used.
		ConvertScreenPointsToWorldPoints ();

		worldPos += _adjustCreatePos;

		TreasureBallController ballInstance = Instantiate(_controller);
		ballInstance.transform.SetParent(this.gameObject.transform);
        ballInstance.transform.localPosition = base.gameObject.transform.InverseTransformPoint(worldPos);
		ballInstance.transform.localScale = Vector3.one;

		// The shared list is copied so that inserting the lift-up point does not change it for the
		// next ball.
		List<Vector3> temp = new List<Vector3>(_worldControlPoints);
        temp.Insert(0, new Vector3(worldPos.x, worldPos.y + _liftUpLength, worldPos.z));
        ballInstance._liftUpPosition = new Vector3(worldPos.x, worldPos.y + _liftUpLength, worldPos.z);
        ballInstance._liftUpTime = _liftUpTime;
        ballInstance._riseTime = _riseTime;
        // Initialize has to come after the lift-up position and time are set, because it derives
        // the lift velocity from them.
        ballInstance.Initialize(temp.ToArray());

        return ballInstance;
    }

	private void ConvertScreenPointsToWorldPoints()
	{
		_worldControlPoints = new List<Vector3>();
		
		System.Func<Vector3, Vector3> ef = delegate(Vector3 screenPos) {
			// Without a main camera, every point becomes the origin.
			if (null == Camera.main)
			{
				return Vector3.zero;
			}

            Vector2 tmp = RectTransformUtility.WorldToScreenPoint(_canvas.worldCamera, screenPos);
            Vector3 retWorldPos = Camera.main.ScreenToWorldPoint(new Vector3(tmp.x, tmp.y, screenPos.z));
            return retWorldPos;
		};

		for (int i = 0; i < _screenControlPoints.Count; ++i)
		{
            _worldControlPoints.Add(ef(_screenControlPoints[i]));
		}
        // The UI target uses _lengthFromCamera as its depth and is added last, so the flight ends
        // there.
        Vector3 temp = ef(new Vector3(_targetTrans.position.x, _targetTrans.position.y, _lengthFromCamera));
        _worldControlPoints.Add(temp);
	}

	/// <summary>
	/// 飛行用の光球が消えるまでの時間（垂直上昇移動の時間 + ベジェ曲線移動の時間）
	/// </summary>
	/// <returns>The ball alive time.</returns>
	public float BallAliveTime()
	{
		return _liftUpTime + _riseTime;
	}
}
