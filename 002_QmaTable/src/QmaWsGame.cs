/*
 * Connects and sends over a WebSocket on a background thread, and dispatches received messages to
 * callbacks on whichever thread calls RecvProcess. The thread connects, waits while Connecting,
 * then sends queued commands one at a time until the socket leaves Open, a send throws, or Clear
 * asks it to stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using WebSocketSharp;

public class QmaWsGame : QmaWsBase
{
    public bool isOpen
    {
        get
        {
            return (this.state == WebSocketSharp.WebSocketState.Open);
        }
    }
    /// <summary>
    /// While the worker is inside base.Connect this reports Connecting, so isOpen stays false and
    /// Connect refuses a second start.
    /// </summary>
    public override WebSocketState state
    {
        get
        {
            if(m_bConnecting) return WebSocketState.Connecting;

            return base.state;
        }
    }

    private string              m_Url;
    private volatile bool       m_bConnecting;
    private volatile bool       m_FinishReq = false;

    public QmaWsGame( NetEnvironmentKind netEnv ) : base( netEnv )
    {
        AddRecvCallback( 0, DefaultCallback );
    }

    public void Connect( string url )
    {
        if( state != WebSocketState.Closed ) return;
        m_Url = url;
        // Set before the thread starts so a repeated Connect sees Connecting and returns at once.
        m_bConnecting = true;

        m_SendThread = new Thread( ThreadFunc );
        m_SendThread.Priority = ThreadPriority.BelowNormal;
        m_SendThread.Start();
    }

	public override void Clear ()
	{
        if( m_SendThread != null){
            // Ends the send loop after its current pass; Join then blocks until the worker exits,
            // so the base is cleared only after sending stops.
            m_FinishReq = true;
            m_SendThread.Join();
            m_SendThread = null;
        }
        base.Clear();
	}

    public void CommandEnqueue( QmaWsCommand com )
    {
        m_SendQueue.Enqueue( com );
    }

    public delegate void COMMANDRECEIVECALLBACK( int command, IList message );
    public void AddRecvCallback( int command, COMMANDRECEIVECALLBACK cb )
    {
        if( m_Callback.ContainsKey( command ) ){
            m_Callback[command] += (cb);
        }else{
            m_Callback.Add( command, cb );
        }
    }
    public void RemoveRecvCallback( int command, COMMANDRECEIVECALLBACK cb )
    {
        if( m_Callback.ContainsKey( command ) ){
            m_Callback[command] -= (cb);

            // Removing the last delegate drops the key, so RecvProcess finds no entry for it.
            if( m_Callback[command] == null ){
                m_Callback.Remove( command );
            }
        }
    }

    public override void OnJsonMessage( IList message )
    {
        lock( m_RecvQueue ){
            m_RecvQueue.Enqueue( message );
        }
    }
 
    public void RecvProcess()
    {
        // The lock is held while callbacks run, so OnJsonMessage waits until the whole queue is
        // dispatched.
        lock( m_RecvQueue ){
            while( m_RecvQueue.Count > 0 ){
                IList msg = m_RecvQueue.Dequeue();

                // The first element is parsed as the command number; key 0 subscribers receive
                // every message before command-specific ones.
                int command = int.Parse( msg[0].ToString() );

                if( m_Callback.ContainsKey( 0 ) )      m_Callback[0].Invoke( command, msg );      // すべてに通知
                if( m_Callback.ContainsKey( command ) )m_Callback[command].Invoke( command, msg );    // 登録されているコールバック通知
            }
        }
    }

    protected delegate void InvokeFunc();

    private void DefaultCallback( int command, IList message )
    {
        if( command == QmaWampDef.MSG_ERROR ){

        }
    }

    private Queue m_SendQueue = Queue.Synchronized( new Queue() );
    private Thread m_SendThread;

    private Queue<IList> m_RecvQueue = new Queue<IList>();

    private Dictionary<int,COMMANDRECEIVECALLBACK> m_Callback = new Dictionary<int, COMMANDRECEIVECALLBACK>();

    private void ThreadFunc()
    {
        try
        {
            base.Connect(m_Url);
        }
        catch (Exception e)
        {
            // The finally below still clears m_bConnecting, so state falls back to the base value.
            return;
        }
        finally
        {
            m_bConnecting = false;
        }

        do
        {
            Thread.Sleep(50);
        } while (state == WebSocketState.Connecting);

        bool enough = false;
        do
        {
            QmaWsCommand com = null;

            if (state != WebSocketState.Open)
            {
                // ここでエラー
                enough = true;
            }
            else
            {
                if (m_SendQueue.Count > 0)
                {
                    // One command is sent per pass; with an empty queue the pass sleeps 100 ms
                    // instead.
                    com = (QmaWsCommand)m_SendQueue.Dequeue();
                }
            }

            try
            {
                if (com != null)
                {
                    com.Send(this);
                }
                else
                {
                    // 送り先がなければ、処理落ちを抑えるためにスリープ
                    Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                // A throwing send stops the loop, leaving remaining queued commands unsent.
                enough = true;
            }

        } while (enough == false && !m_FinishReq);
    }
}
