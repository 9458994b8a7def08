using System;
using System.Collections.Generic;

namespace BellaRo
{
	/// <summary>
	/// List that have key value functionality similar to Dictionary
	/// (so it can be foreach()-ed in-order), with the ability to
	///  * find by key
	///  * get all keys
	///  * get all values
	///  * contains key
	///  * contains value
	///  * and more if needed...
	/// </summary>
	/// This is created because of the .NET 3.0 doesn't have both of the 
	/// following functionality.
	public class KeyList<TKey, TValue>
	{
		private List<TValue> mList;
		
		private Dictionary<TKey, TValue> mDictionary;	
		
		public KeyList()
		{
			mList = new List<TValue>();
			mDictionary = new Dictionary<TKey, TValue>();
		}
		
		/// <summary>
		/// A duplicate key is ignored, so the first value added for that key is kept.
		/// </summary>
		public void Add(TKey key, TValue element)
		{
			if (mDictionary.ContainsKey(key))
				return;
			
			mDictionary[key] = element;
			mList.Add(element);
		}
			
		public void Remove(TKey key)
		{
			if (!mDictionary.ContainsKey(key))
				return;
			
			TValue e = mDictionary[key];
			mDictionary.Remove(key);
			// List.Remove drops the first equal value, so when two keys map to equal values, the
			// list order may lose the wrong entry.
			mList.Remove(e);		
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return mDictionary.TryGetValue(key, out value);
		}

		public Dictionary<TKey, TValue>.KeyCollection GetKeys()
		{
			return mDictionary.Keys;
		}

		/// <summary>
		/// Comes from the dictionary, so its order is not guaranteed to match insertion order. Use
		/// ElementAt for ordered access.
		/// </summary>
		public Dictionary<TKey, TValue>.ValueCollection GetValues()
		{
			return mDictionary.Values;
		}
		
		public bool ContainsKey(TKey key)
		{
			return mDictionary.ContainsKey(key);
		}
		
		public bool ContainsValue(TValue value)
		{
			return mList.Contains(value);
		}
		
		/// <summary>
		/// A missing key returns default(TValue), which is null for reference types, so it cannot
		/// be told apart from a stored default.
		/// </summary>
		public TValue FindElement(TKey key)
		{
			TValue value;
			if (mDictionary.TryGetValue(key, out value))
				return value;
			
			return default(TValue);	
		}
		
		/// <summary>
		/// Throws when the index is out of range.
		/// </summary>
		public TValue ElementAt(int index)
		{
			return mList[index];
		}

		/// <summary>
		/// Removes all elements from this instance.
		/// </summary>
		public void Clear()
		{
			mList.Clear();
			mDictionary.Clear();
		}
		
		/// <summary>
		/// Gets the number of total elements this instance.
		/// </summary>
		public int Count
		{
			get { return mList.Count; }
		}
	}
}
