/*
 * Wraps a handler so each animation event and its string parameters are forwarded along with an
 * object fixed at construction.
 */
using UnityEngine;

public class AnimeEventCallbackWithParam {
  public	delegate void EventCallback( AnimationEvent ae, string[] param, object paramCb );
  EventCallback   m_Cb;
  object  m_ParamCb;

  public AnimeEventCallbackWithParam( EventCallback cb, object paramCb ) {
    m_Cb = cb;
    m_ParamCb = paramCb;
  }

  public void Callback( AnimationEvent ae, string[] param ) {
    m_Cb(ae, param, m_ParamCb);
  }
}
