/*
 * A store of named integer variables kept in a dictionary, which Save and Load persist to a binary
 * file. The file holds an Int32 marker, an Int32 count, and then that many string-and-Int32 pairs.
 * Load clears the current contents before reading, so it replaces the table rather than merging
 * into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace BellaRo
{
	public class VariableLookupTable
	{
		#region Variable Lookup Table

		private Dictionary<string, int> mIntVariables;//used for saving, so dictionary is recommanded due to the searching usage

		public VariableLookupTable()
		{
			mIntVariables = new Dictionary<string, int>();
		}

		public void Save(string fileName)
		{
			// Written as the first Int32, and Load reads it back first.
			int marker = 74;

			// write info
			using (BinaryWriter writer = new BinaryWriter(File.Open(fileName, FileMode.Create)))
			{
				writer.Write(marker);

				writer.Write(mIntVariables.Count);
				foreach (var kvp in mIntVariables)
				{
					writer.Write(kvp.Key);
					writer.Write(kvp.Value);
				}
			}
		}

		public void Load(string fileName)
		{
			int marker = 0;
			int count = 0;

			// Clearing happens before the file opens, so a failed open leaves the table empty.
			mIntVariables.Clear();

			// read info
			using (BinaryReader reader = new BinaryReader(File.Open(fileName, FileMode.Open)))
			{
				marker = reader.ReadInt32();
				count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					string name = reader.ReadString();
					int value = reader.ReadInt32();
					// Add throws on a duplicate name. Files written by Save contain unique keys,
					// because they come from the dictionary.
					mIntVariables.Add(name, value);
				}
			}
		}

		public void Clear()
		{
			mIntVariables.Clear();
		}

		/// <summary>
		/// A missing name returns defaultValue without storing it.
		/// </summary>
		public int GetInt(string name, int defaultValue)
		{
			if (mIntVariables.ContainsKey(name))
			{
				return mIntVariables[name];
			}
			else
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// The indexer adds a new name or overwrites an existing one.
		/// </summary>
		public void SetInt(string name, int value)
		{
			mIntVariables[name] = value;
		}

		public bool Exists(string name)
		{
			return mIntVariables.ContainsKey(name);
		}

		public List<string> GetAllVariableNames()
		{
			// Returns a copy of the names, so changing the returned list does not affect the
			// table.
			return new List<string>(mIntVariables.Keys);
		}
		#endregion
	}
}
