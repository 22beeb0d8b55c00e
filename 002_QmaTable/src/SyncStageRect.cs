/*
 * Each LateUpdate, and also in the editor, resizes and moves this RectTransform in canvas units to
 * cover the stage camera's viewport rect. In Expand match mode, it first works out the canvas size
 * the scaler actually uses.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SyncStageRect : MonoBehaviour
{
    [SerializeField]
    private CanvasScaler m_CanvasScaler;
    private RectTransform m_Trans;
    private GamePlayCamera m_StageCamera;

    private void Awake()
    {
        m_Trans = GetComponent<RectTransform>();
        m_StageCamera = FindObjectOfType<GamePlayCamera>();
    }

    private void LateUpdate()
    {
        //カメラの5割上

        if (m_StageCamera == null)
        {
            return;
        }

        if (m_CanvasScaler == null)
        {
            return;
        }

        // The viewport height is normalized, so it is multiplied by the canvas height below.
        float height = m_StageCamera.stageCamera.rect.height;
        float posY;

        AspectRatioKeeperManager.Info info = AspectRatioKeeperManager.GetInfo();
        Vector2 referenceResolution = m_CanvasScaler.referenceResolution;

        //CanvasScaler.Expandモードで動作している時の場合
        if (m_CanvasScaler.screenMatchMode == CanvasScaler.ScreenMatchMode.Expand)
        {
            // canvasスケール
            float inCanvas  = referenceResolution.x / referenceResolution.y;
            float inWindows = (float)Screen.width / (float)Screen.height;

            // The window is wider than the reference aspect, so the canvas width grows to
            // Screen.width times refY/Screen.height. It is then reduced by the share of the window
            // taken by the aspect keeper's screen area without its side spaces.
            if (inCanvas < inWindows)
            {
                float difScale = referenceResolution.y / Screen.height;
                referenceResolution.x = Screen.width * difScale;

                float window_width = info.spaceLeft + info.spaceRight + info.screenW;
                float window_scale = info.screenW / window_width;
                referenceResolution.x *= window_scale;
            }
            else if (inCanvas > inWindows)
            {
                float difScale = referenceResolution.x / Screen.width;
                referenceResolution.y = Screen.height * difScale;
            }
        }

        // The viewport's bottom edge measured from the canvas centre. Example: a height of 1080
        // and rect.y 0.25 give 270 - 540 = -270.
        posY  = referenceResolution.y * m_StageCamera.stageCamera.rect.y;
        posY -= referenceResolution.y * 0.5f;

        m_Trans.localPosition = new Vector3(
            0,
            posY,
            0);

        // The width uses the aspect keeper's screen width converted to canvas units through the
        // height ratio; the height is the canvas height times the viewport's normalized height.
        float windowWidth  = referenceResolution.y / Screen.height;
              windowWidth  = info.screenW * windowWidth * m_StageCamera.stageCamera.rect.width;
        float windowHeight = referenceResolution.y * height;

        m_Trans.sizeDelta = new Vector2(
            windowWidth,
            windowHeight);
    }

}
