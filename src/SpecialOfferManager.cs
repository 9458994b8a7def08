/*
 * Decides which special offers to show by filtering the offer asset's list against the player's
 * bought and non-valid product keys and each offer's timing rule. It also saves and loads those
 * two key lists for each user. It is a lazy singleton whose constructor loads the asset from
 * Resources; Load has to run before the filters for previously saved keys to count. Offers are
 * keyed by their iOS product id throughout, and results come back as SpecialOfferItem objects
 * built from each offer's fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using BellaRo;
using BellaRo.Entity.Offer;

/// <summary>
/// I create this so I can hide all of the special offer data from IAP
/// will see if its good or not .. more function the better
/// </summary>
public class SpecialOfferManager
{
    private static SpecialOfferManager mInstance;

    private SpecialOfferManager() {
        // The asset must exist at ResourcePath with this type; otherwise the cast yields null and
        // reading Table throws.
        SpecialOfferScriptableObject specialOfferScriptable = Resources.Load(SpecialOfferScriptableObject.ResourcePath) as SpecialOfferScriptableObject;
        OfferTable = specialOfferScriptable.Table;
        ListOfBoughtItem = new List<string>();
        ListOfNonValidItem = new List<string>();
        ListOfAllSpecialOffer = new List<SpecialOffer>();
    }
    
    public static SpecialOfferManager Current {
        get {
            if (mInstance == null) {
                mInstance = new SpecialOfferManager();
            }
            return mInstance;
        }
    }

    /// <summary>
    /// Refers to the asset's own table, so edits made to that table are seen here.
    /// </summary>
    private SpecialOfferTable OfferTable;

    private List<SpecialOffer> ListOfAllSpecialOffer;
    private List<string> ListOfBoughtItem;
    private List<string> ListOfNonValidItem;
    /// <summary>
    /// Changed only by ResetSpecialOfferAdsFlag and Load, and written by Save.
    /// </summary>
    private bool IsAlreadyShowAdsToday = false;

    public List<SpecialOfferItem> GetValidSpecialOffer()
    {
        List<SpecialOfferItem> output = new List<SpecialOfferItem>();
        // Points at the table's list itself rather than taking a snapshot.
        ListOfAllSpecialOffer = OfferTable.OfferList;
        for (int i = 0; i < ListOfAllSpecialOffer.Count; ++i)
        {
            SpecialOffer offer = ListOfAllSpecialOffer[i];
            // Keys already judged non-valid are skipped without checking their timing again.
            if (ListOfNonValidItem.Contains(offer.IAPiOSProductId)) {
                continue;
            }
            // check first if its alredy bought
            if (ListOfBoughtItem.Contains(offer.IAPiOSProductId))
            {
                SetOfferToNonValid(offer.IAPiOSProductId);
                continue;
            }

            // A failed timing check is cached as non-valid, so the offer stays hidden for the rest
            // of the session and, after Save, in later sessions too.
            if (CheckIfOfferIsValid(offer))
            {
                // add valid offer
                output.Add(CopyOfferData(offer, false));
            }
            else
            {
                // set it as non valid
                SetOfferToNonValid(offer.IAPiOSProductId);
            }
        }
        return output;
    }

    public List<SpecialOfferItem> GetAvailableSpecialOffer() {
        List<SpecialOfferItem> output = new List<SpecialOfferItem>();
        ListOfAllSpecialOffer = OfferTable.OfferList;
        for (int i = 0; i < ListOfAllSpecialOffer.Count; ++i) {
            SpecialOffer offer = ListOfAllSpecialOffer[i];
            if (ListOfNonValidItem.Contains(offer.IAPiOSProductId))
            {
                continue;
            }
            if (ListOfBoughtItem.Contains(offer.IAPiOSProductId)) {
                continue;
            }

            if (CheckIfOfferIsValid(offer)) {
                // add valid offer
                output.Add(CopyOfferData(offer, false));
            }
            else {
                // set it as non valid
                SetOfferToNonValid(offer.IAPiOSProductId);
            }
        }
        return output;
    }

    public void BuyOffer(string itemKey)
    {
        // This check mirrors the one in SetOfferToNonValid, so through these two methods a key
        // ends up in at most one of the two lists.
        if (!ListOfNonValidItem.Contains(itemKey) &&
            !ListOfBoughtItem.Contains(itemKey))
        {
            ListOfBoughtItem.Add(itemKey);
            Debug.Log(ListOfBoughtItem.Count);
        }
    }

    public void SetOfferToNonValid(string itemKey)
    {
        if (!ListOfNonValidItem.Contains(itemKey) &&
            !ListOfBoughtItem.Contains(itemKey))
        {
            ListOfNonValidItem.Add(itemKey);
        }
    }

    /// <summary>
    /// Both callers pass false, because bought offers have already been filtered out by then.
    /// </summary>
    private SpecialOfferItem CopyOfferData(SpecialOffer offer, bool isAlreadyBought)
    {
        return new SpecialOfferItem(
            offer.Type, 
            offer.CashPrice, 
            offer.OfferLenghtInMin, 
            offer.GemAmount, 
            offer.GoldAmount, 
            offer.CrewList, 
            offer.ModuleList, 
            offer.ShipList, 
            offer.IAPiOSProductId, 
            offer.IAPAndroidProductId,
            offer.SpriteName, 
            isAlreadyBought);
    }

    private bool CheckIfOfferIsValid(SpecialOffer offer)
    {
        // we will check by Type first
        if (offer.Type == SpecialOffer.OfferType.EarlyOffer)
        {
            // Example: StartPlayDate at 10:00 with a length of 30 minutes gives an end of 10:30.
            // At 10:20 that leaves 600 seconds, so the offer is valid; at exactly 10:30 it leaves
            // 0 and fails. DateTime.Now is local time.
            double timeLeft = Game.Current.CurrentPlayerProfile.StartPlayDate.AddMinutes(offer.OfferLenghtInMin).Subtract(System.DateTime.Now).TotalSeconds;
			
            // we convert DateTime into Seconds count, so we can make sure its not end already
			if (timeLeft > 0)
            {
                return true;
            }
        }
        else if (offer.Type == SpecialOffer.OfferType.LimitTimeOffer)
        {
            System.DateTime date = offer.OfferEndAt;
            // Example: an OfferEndAt one hour ahead leaves 3600 seconds, so the offer is valid;
            // any end time in the past gives a negative value.
            if (date.Subtract(System.DateTime.Now).TotalSeconds > 0)
            {
                // we convert DateTime into Seconds count
                return true;
            }
        }
        else if (offer.Type == SpecialOffer.OfferType.ForeverOffer)
        {
            return true;
        }

        // Expired offers and any enum value not handled above end up here.
        return false;
    }

    public bool CheckIfOfferIsAlreadyBought(string iapKey)
    {
        if (ListOfBoughtItem.Contains(iapKey))
        {
            return true;
        }
        return false;
    }

    public void ShowSpecialOfferAds() {
        // canceled to give more benefit to our player.
        Debug.LogFormat("[SpecialOfferManager] calling ShowSpecialOfferAds will be ignored, cause Special offer was canceled");
        Debug.LogFormat("[SpecialOfferManager] code will be removed in next release");
    }

    public void ResetSpecialOfferAdsFlag()
    {
        // Only counts are compared, not keys. For example, 5 offers with 2 non-valid and 1 bought
        // clear the flag, while 5 offers with 5 bought set it.
        if (OfferTable.OfferList.Count > ListOfNonValidItem.Count &&
            OfferTable.OfferList.Count > ListOfBoughtItem.Count)
        {
            IsAlreadyShowAdsToday = false;
        }
        else
        {
            IsAlreadyShowAdsToday = true;
        }
    }

    private string GetSaveFilePath() {
        string path = BellaRo.FileManager.GetUserDataFolder(Game.Current.CurrentRemoteUser);
        // One "offer.dat" in each remote user's data folder.
        path = Path.Combine(path, "offer.dat");
        return path;
    }

    public void Save() {
        string path = this.GetSaveFilePath();
        using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create))) {
            // Load reads this leading int as a version: lists when it is at least 60 and the flag
            // when it is at least 61, so 74 passes both checks.
            writer.Write(74);
            // Each list is stored as a JSON array string, which BinaryWriter writes with a length
            // prefix so ReadString can recover it.
            writer.Write(MiniJSON.Json.Serialize(this.ListOfBoughtItem));
            writer.Write(MiniJSON.Json.Serialize(this.ListOfNonValidItem));
            writer.Write(this.IsAlreadyShowAdsToday);
        }
    }

    public void Load()
    {
        string path = this.GetSaveFilePath();
        // When there is no file, the in-memory lists and the flag keep their current values.
        if (!File.Exists(path))
        {
            Debug.LogWarning("SpecialOfferManager try to load save file, but save file is not exist");
            return;
        }

        try
        {
            using (BinaryReader reader = new BinaryReader(File.Open(path, FileMode.Open)))
            {
                int version = reader.ReadInt32();
                if (version >= 60)
                {
                    string boughtJson = reader.ReadString();
                    if (!string.IsNullOrEmpty(boughtJson))
                    {
                        Debug.LogFormat("[SpecialOfferManager] read BoughtJson string: {0}", boughtJson);
                        // Deserializing a JSON array gives a List<object>; any other shape makes
                        // the cast throw, which the catch below handles.
                        List<object> boughtList = (List<object>)MiniJSON.Json.Deserialize(boughtJson);
                        Debug.LogFormat("[SpecialOfferManager] start loading bought items...");
                        if ((boughtList != null) && (boughtList.Count > 0))
                        {
                            for (int i = 0; i < boughtList.Count; ++i)
                            {
                                if (boughtList[i] != null)
                                {
                                    // Entries are turned into strings and appended to whatever the
                                    // list already holds.
                                    this.ListOfBoughtItem.Add(boughtList[i].ToString());
                                } // if ()
                            } // for ()
                        } // if ()
                        Debug.LogFormat("[SpecialOfferManager] loading bought items... done");
                    } // if ()

                    string invalidJson = reader.ReadString();
                    if (!string.IsNullOrEmpty(invalidJson))
                    {
                        Debug.LogFormat("[SpecialOfferManager] read BoughtJson string: {0}", invalidJson);
                        List<object> itemInvalidList = (List<object>)MiniJSON.Json.Deserialize(invalidJson);
                        Debug.LogFormat("[SpecialOfferManager] start loading non valid items...");
                        if ((itemInvalidList != null) && (itemInvalidList.Count > 0))
                        {
                            for (int i = 0; i < itemInvalidList.Count; ++i)
                            {
                                if (itemInvalidList[i] != null)
                                {
                                    this.ListOfNonValidItem.Add(itemInvalidList[i].ToString());
                                } // if ()
                            } // for ()
                        } // if ()
                        Debug.LogFormat("[SpecialOfferManager] start loading non valid items... done");
                    } // if( )
                } // if ()

                // A file with a version below 61 leaves the flag at its current value.
                if (version >= 61) {
                    this.IsAlreadyShowAdsToday = reader.ReadBoolean();
                }
            } // using
        } // try
        catch (System.Exception e)
        {
            // Any read or parse failure is only logged; keys added before the failure stay in the
            // lists.
            Debug.LogErrorFormat("[SpecialOfferManager] unexpected exception occured in Load(): {0}", e.Message);
        }
    }
}
