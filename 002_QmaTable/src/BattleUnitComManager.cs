/*
 * Hands out at most three computer opponents. Each one is a new GameObject with a BattleUnitCom
 * component; its excellence comes from how many have been created so far, and its personality is
 * drawn at random using the three inspector weights.
 */
using UnityEngine;

public class BattleUnitComManager : MonoBehaviour
{
    int _comNum;		//現在何人のこんぴゅーたーを出しているのか

    [Header( "性格生成確立:せっかち・普通・ゆっくり" ), SerializeField]
    int[]	_personalityProb = new int [3];
    // Use this for initialization
    void Start()
    {
        _comNum = 0;
    }

    public BattleUnitCom CreateCom()
    {
        if ( _comNum >= 3 )
        {
            //もうこれ以上こんぴゅーたーは出せないよ
            return null;
        }

        // The counter only ever goes up, from 1 to 3. The third call creates "com3" with
        // ExcellenceType 3, and any later call returns null.
        _comNum++;

        GameObject com = new GameObject( "com" + _comNum, typeof( BattleUnitCom ) );

        BattleUnitCom com_com = com.GetComponent<BattleUnitCom>();

        com_com.Setup( (BattleUnitCom.ExcellenceType)_comNum, RandomChoicePersonality() );

        return	com_com;
    }
	
	BattleUnitCom.PersonalityType RandomChoicePersonality()
	{
		//Randomの性格生成
		int sum = 0;
		
		for ( int i = 0 ; i < _personalityProb.Length ; i++ )
		{
			sum += _personalityProb[i];
		}
		
		// Weights {2,5,3} give sum 10 and a random value from 0 to 9. A value of 6 passes 2, then
		// 6 < 7 stops at i = 1, so type 2 is returned. If every weight is zero, nothing matches
		// and type 0 is returned.
		int random = Random.Range( 0, sum );
		
		int s = 0;
		
		BattleUnitCom.PersonalityType	rt = (BattleUnitCom.PersonalityType)0;
		
		for ( int i = 0 ; i < _personalityProb.Length ; i++ )
		{
			s	+= _personalityProb[i];
			
			if ( random < s )
			{
				rt	= (BattleUnitCom.PersonalityType)(i+1);	//0vぬるだからね
				break;
			}
		}
		
		return	rt;
	}
}
