/*
 * Binds a callback to a fixed value. A parameterless event such as a button click, or a bool event
 * such as a toggle change, then calls it with that value.
 */
using System;

public class IngameChatAction<Type>
{
	public delegate void Callback( Type id );

	private Callback m_Cb;
	private Type m_Id;

	public IngameChatAction( Callback cb, Type id )
	{
		m_Cb = cb;
		m_Id = id;
	}
	public void OnAction()
	{
		m_Cb( m_Id );
	}
}

public class IngameChatActionBool<Type>
{
	public delegate void Callback( bool toggle, Type data );

	private Callback m_Cb;
	private Type m_Data;

	public IngameChatActionBool( Callback cb, Type data )
	{
		m_Cb   = cb;
		m_Data = data;
	}
	public void OnAction(bool toggle)
	{
		m_Cb( toggle, m_Data );
	}
}
