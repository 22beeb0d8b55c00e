/*
 * Serializable pairing of one fragment id with its list of skill ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QmaTableTypes;

[Serializable]
public class BattleFragmentsSkill
{
  public uint fragments_id;
  public List<uint> skillList;
}
