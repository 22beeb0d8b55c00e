/*
 * Turns a ScrollRect over a horizontal GridLayoutGroup into a paged view that snaps to whole
 * pages. Awake derives the page width from the grid cell. OnEndDrag rounds the content x position
 * to a page and asks for either a one-page flick move or a snap-back. LateUpdate then steps the
 * content toward that target by a fixed amount each frame. Pages sit at x = 0, -pageWidth,
 * -2*pageWidth and so on, so the internal page index is zero or negative, while dispPageIdx and
 * SetPageIndex use the positive form.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PageScrollRect : ScrollRect
{
	// 1ページあたりの横幅
	private int pageWidth;

	// 現在のページインデックス
	private int pageIndex;

    // 最大ページインデックス
    private int maxPageNum = 8;

    // 直前のページインデックス
    private int prevPageIndex;

    // 表示ページインデックス
    private int dispPageIdx;

    // 移動先ページインデックス
    private int movePageIdx;

    // 移動値
    private int moveValue;

	// x座標を元に戻す
	private bool retAnchPosx;

	protected override void Awake()
	{
		base.Awake();

		var layout = content.GetComponent<GridLayoutGroup>();
		// With a cell width of 800 and spacing of 20, pageWidth is 820 and the per-frame step
		// moveValue is 102.
		pageWidth  = (int)layout.cellSize.x + (int)layout.spacing.x;
		moveValue = pageWidth / 8;
		// Content starts on the first page, at x = 0.
		content.anchoredPosition = new Vector2(0, content.anchoredPosition.y);
	}
    /// <summary>
    /// ドラッグ開始
    /// </summary>
    /// <param name="eventData"></param>
    public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
		// A new drag cancels any snap-back that LateUpdate is still running.
		retAnchPosx = false;
	}

	/// <summary>
	/// ドラック終了
	/// </summary>
	/// <param name="eventData"></param>
	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);

		// "バネのような効果"をなくすため、慣性をとめる
		StopMovement();

		// 動いた分でどのページに行くかを決める
		pageIndex = Mathf.RoundToInt(content.anchoredPosition.x / pageWidth);

		// 実際の移動量とリストの最後まで移動するものを判定
		if (pageIndex == prevPageIndex)
		{
			// When the drag ends on the page it started from, a last-frame movement of at least 7
			// units counts as a flick toward its sign. A negative delta targets pageIndex - 1, the
			// next page, and the target must stay between 0 and -(maxPageNum - 1).
			int flickDir = (int)Mathf.Sign(eventData.delta.x);
			if (Mathf.Abs(eventData.delta.x) >= 7 && (pageIndex + flickDir) < 1 && (pageIndex + flickDir) > -maxPageNum)
			{
				movePageIdx = flickDir;
				moveValue = pageWidth / 8;
			}
		}

		prevPageIndex = pageIndex;

		// With no flick pending, content left between pages gets a slower snap-back at half the
		// flick step, for example 51 for an 820 page.
		if (0 == movePageIdx)
		{
			var contentPosX = pageIndex * pageWidth;
			if ((int)content.anchoredPosition.x != contentPosX)
			{
				retAnchPosx = true;
				moveValue = pageWidth / 16;
			}
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		var movePosX = content.anchoredPosition.x;

		// dispPageIdx is the positive page nearest the current x; for example x = -1700 with
		// 820-wide pages gives 2.
		dispPageIdx = Mathf.RoundToInt(-content.anchoredPosition.x / pageWidth);
		int contentPosX = (pageIndex + movePageIdx) * pageWidth;

		// リストの先頭〜最後尾まで移動するときはリターンする
		if ((pageIndex + movePageIdx) < 1 && (pageIndex + movePageIdx) > -maxPageNum)
		{
			if (0 != movePageIdx)
			{
				// Moving toward a lower x subtracts the step each frame until the target is
				// reached, then clamps to it and clears movePageIdx so the move runs only once.
				if (0 > movePageIdx)
				{
					if (movePosX > contentPosX)
					{
						movePosX -= moveValue;
					}
					else
					{
						movePosX = contentPosX;
						movePageIdx = 0;
					}
				}
				else if (0 < movePageIdx)
				{
					if (movePosX < contentPosX)
					{
						movePosX += moveValue;
					}
					else
					{
						movePosX = contentPosX;
						movePageIdx = 0;
					}
				}
			}
			else  // ドラッグ中にドラッグを要因としたページ移動値が小さいと戻すために移動
			{
				// Snaps back toward the page chosen in OnEndDrag from either side, clamping on the
				// last step and clearing retAnchPosx.
				if (retAnchPosx)
				{
					contentPosX = pageIndex * pageWidth;
					if ((int)movePosX - contentPosX > 0)
					{
						if ((int)movePosX - moveValue > contentPosX)
						{
							movePosX -= moveValue;
						}
						else
						{
							movePosX = contentPosX;
							retAnchPosx = false;
						}
					} 
					else if ((int)movePosX - contentPosX < 0)
					{
						if ((int)movePosX + moveValue < contentPosX)
						{
							movePosX += moveValue;
						}
						else
						{
							movePosX = contentPosX;
							retAnchPosx = false;
						}
					}
				}
			}
		
		}

		// x座標だけを移動する（yとzは今の値を使う）。
		content.anchoredPosition = new Vector2(movePosX, content.anchoredPosition.y);
	}

    /// <summary>
    /// Jumps at once, with no animation. index is the positive page number, so 3 puts content at x
    /// = -3 * pageWidth. pageIndex and prevPageIndex are left unchanged.
    /// </summary>
    public void SetPageIndex( int index )
    {
        dispPageIdx = index;
        float pos = - dispPageIdx * pageWidth;
        content.anchoredPosition = new Vector2(pos, content.anchoredPosition.y);
    }

    public int GetPageIndex()
    {
        return dispPageIdx;
    }

    /// <summary>
    /// Limits the flick and move targets in OnEndDrag and LateUpdate to values above -num.
    /// </summary>
    public void SetMaxPageNum(int num)
    {
        maxPageNum = num;
    }

}
