/*
 * ScriptableObject asset that wraps one RandomQuestTable, creating an empty table when constructed
 * so a new asset starts with one.
 */
using UnityEngine;

namespace BellaRo.Entity.Quest.Data
{
	public class RandomQuestTableScriptableObject : ScriptableObject
	{
		public const string ResourcePath = "Quests/RandomQuestTable";

		[SerializeField]           
		public RandomQuestTable Table;
		
		
		public RandomQuestTableScriptableObject()
		{
			this.Table = new RandomQuestTable();
		}
		
	}
}
