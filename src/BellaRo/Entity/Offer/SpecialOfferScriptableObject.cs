/*
 * Holds the editable list of special offers as a Unity asset that is loaded from Resources at
 * ResourcePath. The table's add, insert and remove operations refuse duplicates and raise a dirty
 * flag. Callers can check the flag with IsDirty and clear it with MarkAsClean once the changes are
 * handled. SpecialOfferManager reads Table.OfferList directly.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BellaRo.Entity.Offer
{
    public class SpecialOfferScriptableObject : ScriptableObject
    {
        /// <summary>
        /// Relative to a Resources folder and given without a file extension, as Resources.Load
        /// expects.
        /// </summary>
        public const string ResourcePath = "SpecialOffer/SpecialOfferTable";

        [SerializeField]
        public SpecialOfferTable Table;

        /// <summary>
        /// Gives a newly created asset a non-null table before any offers are added.
        /// </summary>
        public SpecialOfferScriptableObject()
        {
            this.Table = new SpecialOfferTable();
        }
    }

    [System.Serializable]
    public class SpecialOfferTable
    {
        [SerializeField]
        public List<SpecialOffer> OfferList;

        /// <summary>
        /// Private and not marked SerializeField, so Unity does not store it with the asset and the
        /// flag starts false on every load.
        /// </summary>
        private bool mIsDirty;

        public SpecialOfferTable()
        {
            this.OfferList = new List<SpecialOffer>();
        }

        public bool AddNewOffer(SpecialOffer offer)
        {
            // SpecialOffer does not override Equals, so Contains compares references: two separate
            // offers with identical values are both accepted.
            if(this.OfferList.Contains(offer))
            {
                return false;
            }

            this.OfferList.Add(offer);
            this.MarkAsDirty();
            return true;
        }

        public void AddBlankOffer()
        {
            // Unlike the other mutators, this one skips the duplicate check and leaves the dirty
            // flag unchanged.
            this.OfferList.Add(new SpecialOffer());
        }

        public bool RemoveOffer(SpecialOffer offer)
        {
            if(!this.OfferList.Contains(offer))
            {
                return false;
            }

            this.OfferList.Remove(offer);
            this.MarkAsDirty();
            return true;
        }

        public bool InsertOffer(int index, SpecialOffer offer)
        {
            if(this.OfferList.Contains(offer))
            {
                return false;
            }

            // List.Insert accepts an index from 0 to Count, where Count appends; any other index
            // throws ArgumentOutOfRangeException.
            this.OfferList.Insert(index, offer);
            this.MarkAsDirty();
            return true;
        }

        public void ForceMarkAsDirty()
        {
            this.mIsDirty = true;
            Debug.LogWarning("Special Offer Table has been forced as Dirty!");
        }

        private void MarkAsDirty()
        {
            this.mIsDirty = true;
        }

        public bool IsDirty()
        {
            return this.mIsDirty;
        }

        public void MarkAsClean()
        {
            this.mIsDirty = false;
        }
    }
}
