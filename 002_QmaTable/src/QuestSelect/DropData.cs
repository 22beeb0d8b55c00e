/*
 * Holds one drop entry: its reward detail, whether it was received, and its completion state.
 */
using UnityEngine;

namespace QuestSelect
{
public class DropData {

	public uint drop_id;

	public QmaTableTypes.DungeonRewardDetail detail;
	public bool is_received;
	public QmaEnums.DropCompleteState complete;

}
}
