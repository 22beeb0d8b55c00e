/*
 * Issues the dungeon.Retire RPC with empty parameters over the connection passed in.
 */
using System.Collections;

/// <summary>
/// マルチ戦中にリタイアする
/// </summary>
public class WsApiCallMultiRetire : QmaWsCallControl {
	public WsApiCallMultiRetire( QmaWsConnection con ) : base(con) {
	}
	public IEnumerator Call() {
		yield return base.Call( api_name, new Hashtable() );
	}
	private static readonly string api_name = "dungeon.Retire";
}
