/*
 * Stores five bonus stat values taken from the "refresh" section of a server response; any other
 * section is ignored.
 */
using System.Collections.Generic;

/// <summary>
/// ボーナスステータスキャッシュ
/// </summary>
public class BonusStatusCache : ResponseCacheBase<BonusStatusCache>
{
	uint hp;
	public uint Hp
	{
		get { return this.hp; }
	}
	
	
	uint atk;
	public uint Atk
	{
		get { return this.atk; }
	}
	
	
	uint def;
	public uint Def
	{
		get { return this.def; }
	}
	
	
	uint tec;
	public uint Tec
	{
		get { return this.tec; }
	}
	
	
	uint mnd;
	public uint Mnd
	{
		get { return this.mnd; }
	}
	
	public BonusStatusCache()
	{
	}
	
	
	
	
	/// <summary>
	/// 初期化
	/// </summary>
	protected override void Initialize()
	{
		base.Initialize();
	}
	
	
	/// <summary>
	/// _objの情報をキャッシュに登録する
	/// </summary>
	/// <param name="_obj"></param>
	public override void Parse( object _obj )
	{
		Dictionary<string, object> data = _obj as Dictionary<string, object>;
		if (data == null) 
		{
			return;
		}
		
		// Each stat is overwritten only when its key is present, so a partial refresh keeps
		// earlier values for the missing stats, which start at 0.
		if( data.ContainsKey( "refresh" ) )
		{
			Dictionary<string, object> refreshData = data[ "refresh" ] as Dictionary<string, object>;
			if( refreshData.ContainsKey( "hp" ) )
			{
				// The boxed value is turned into text before uint.Parse, so it must read as a
				// non-negative whole number within uint range or parsing throws.
				this.hp = uint.Parse( refreshData ["hp"] + string.Empty);
			}
			if( refreshData.ContainsKey( "atk" ) )
			{
				this.atk = uint.Parse( refreshData ["atk"] + string.Empty);
			}

			if( refreshData.ContainsKey( "def" ) )
			{
				this.def = uint.Parse( refreshData ["def"] + string.Empty);
			}

			if( refreshData.ContainsKey( "tec" ) )
			{
				this.tec = uint.Parse( refreshData ["tec"] + string.Empty);
			}

			if( refreshData.ContainsKey( "mnd" ) )
			{
				this.mnd = uint.Parse( refreshData ["mnd"] + string.Empty);
			}
		}
	}
}
