/*
 * Wraps one DistressMissionTable in a Unity ScriptableObject asset and keeps its resource path as
 * a constant.
 */
using UnityEngine;

namespace BellaRo.Entity.Quest.Data
{
	public class DistressMissionTableScriptableObject : ScriptableObject
	{
		public const string ResourcePath = "Distress/DistressMissionTable";
		
		[SerializeField]
		public DistressMissionTable Table;

		public DistressMissionTableScriptableObject()
		{
			Table = new DistressMissionTable();
		}
	}
}
