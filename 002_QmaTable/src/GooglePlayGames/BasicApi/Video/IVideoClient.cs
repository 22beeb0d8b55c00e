/*
 * Declares a video capture client and the listener it notifies when the overlay state changes.
 * Capabilities, state and availability for a capture mode arrive asynchronously with a
 * ResponseStatus, while IsCaptureSupported answers directly; unregistering takes no listener
 * argument.
 */
namespace GooglePlayGames.BasicApi.Video
{
    using System;

    public interface CaptureOverlayStateListener
    {
        void OnCaptureOverlayStateChanged(VideoCaptureOverlayState overlayState);
    }

    public interface IVideoClient
    {
        void GetCaptureCapabilities(Action<ResponseStatus, VideoCapabilities> callback);
        void GetCaptureState(Action<ResponseStatus, VideoCaptureState> callback);
        void IsCaptureAvailable(VideoCaptureMode captureMode, Action<ResponseStatus, bool> callback);
        bool IsCaptureSupported();
        void RegisterCaptureOverlayStateChangedListener(CaptureOverlayStateListener listener);
        void ShowCaptureOverlay();
        void UnregisterCaptureOverlayStateChangedListener();
    }
}
