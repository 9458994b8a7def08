/*
 * Stores key-value pairs in two parallel lists that Unity can serialize, with the value for
 * mKeys[i] kept at mValues[i]. Add and Remove change both lists together, and lookups are linear
 * scans.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo.Utilities
{
	// unity cannot serialize Dictionary, so keys and values are kept in two lists
	[Serializable]
	public class UnitySerializableDictionary<Key, Value>
    {
		[SerializeField]
		private List<Key> mKeys = new List<Key>();

		[SerializeField]
		private List<Value> mValues = new List<Value>();

		/// <summary>
		/// A key already present is ignored and keeps its first value. Use ChangeValue to replace
		/// it.
		/// </summary>
		public void Add(Key key, Value value) {
			if (mKeys.Contains (key)) {
				return;
			}

			mKeys.Add (key);
			mValues.Add (value);
		}

		public void Remove(Key key) {
			if (!mKeys.Contains (key)) {
				return;
			}

			int index = mKeys.IndexOf (key);
			mKeys.RemoveAt (index);
			mValues.RemoveAt (index);
		}

		public bool TryGetValue(Key key, out Value value) {
			// If the lists have different lengths, for example from serialized data, both are
			// cleared and the lookup fails.
			if (mKeys.Count != mValues.Count) {
				mKeys.Clear ();
				mValues.Clear ();

				value = default(Value);
				return false;
			}

			if (!mKeys.Contains (key)) {
				value = default(Value);
				return false;
			}

			int index = mKeys.IndexOf (key);
			value = mValues[index];
			return true;
		}

		public void ChangeValue(Key key, Value value) {
			if (!mKeys.Contains(key)) {
				return;
			}

			int index = mKeys.IndexOf (key);
			mValues [index] = value;
			return;
		}

		public bool ContainsKey(Key key) {
			bool isExists = false;

			for (int i = 0; i < mKeys.Count; ++i) { 
				if (mKeys [i].Equals (key)) {
					isExists = true;
					break;
				}
			}

			return isExists;
		}

		public void Clear() {
			mKeys.Clear();
			mValues.Clear();
		}

		public List<Key> GetKeys() {
			// Returns a copy, so changing it does not alter the stored keys.
			return new List<Key>(mKeys);
		}
	}
}
