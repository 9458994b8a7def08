/*
 * Unity asset that wraps one MysteriousQuestTable, plus a ResourcePath constant naming where to
 * find it.
 */
using UnityEngine;

namespace BellaRo.Entity.Quest.Data
{
	public class MysteriousQuestTableScriptableObject : ScriptableObject
	{
		public const string ResourcePath = "Mysterious/MysteriousQuestTable";

		[SerializeField]
		public MysteriousQuestTable Table;

		public MysteriousQuestTableScriptableObject()
		{
			Table = new MysteriousQuestTable();
		}
	}
}
