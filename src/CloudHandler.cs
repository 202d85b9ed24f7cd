/*
 * Keeps the local save game in step with a server save through RequestHandler. GetCloudSave loads
 * the local save into the static LocalSave on first use and sends its checksum.
 * OnCloudSaveReceived parses the JSON reply into a CloudItem and passes it to
 * CheckCloudAgainstLocal. That method either adopts the cloud data through SaveLocally or asks the
 * player through a message box. FinishedSync is raised once the outcome is decided, whether at
 * once, after the player's choice, or on an error. StoreCloudSave uploads the encrypted save bytes
 * only after GetCloudSave has loaded LocalSave and while the player is logged in.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudHandler
{
    /// <summary>
    /// One server save as parsed from the reply. Checksum comes from the "Head" key, and SaveDate
    /// is a long that is compared with the local date and turned into a date with
    /// DateTime.FromBinary.
    /// </summary>
    public class CloudItem
    {
        public byte[]   Data;
        public string   Checksum;
        public long     SaveDate;
        public string   Platform;
        public bool     InSynch;
    }

    /// <summary>
    /// Stays null until GetCloudSave loads it; while it is null StoreCloudSave does nothing.
    /// ResetSave sets it back to null.
    /// </summary>
    static private SaveGame LocalSave = null;
    static public System.Action<CloudHandler.CloudItem> CloudSaveReceived;
    static public System.Action FinishedSync;

	/// <summary>
	/// StoreCloudSave compares this with the current checksum and skips the upload when they match.
	/// </summary>
	static private string m_strLastSaveHash = "none";
	
    /// <summary>
    /// Resets the save file.
    /// </summary>
    static public void ResetSave()
    {
        // The loaded save is emptied before the reference is dropped, so the next GetCloudSave
        // reloads from file; achievements are then created again.
        if (LocalSave != null)
        {
            LocalSave.InitEmpty();
        }
        LocalSave = null;

        Progression.CreateAchievements();
    }



    /// <summary>
    /// Gets the cloud save.
    /// </summary>
    static public void GetCloudSave()
    {
        // Lazy load: only the first call after startup or after ResetSave reads the local file.
        if (LocalSave == null)
        {
            // Load our current save
            LocalSave = SaveGame.Instance;
            LocalSave.LoadLocalFile();
        }

        Debug.Log("GETTING CLOUD SAVE");

        WWWForm form = new WWWForm();
        form.AddField("request", "get_save");
        // The local checksum goes with the request; the reply is handled by OnCloudSaveReceived,
        // and a failure goes to OnCloudSaveReceivedError.
        form.AddField("hash", LocalSave.Checksum);

        RequestHandler.SendRequest(form, OnCloudSaveReceived, OnCloudSaveReceivedError);
    }

    /// <summary>
    /// Stores the cloud save.
    /// </summary>
    static public void StoreCloudSave()
    {
        // No upload without a loaded save, a save file on disk and a logged-in identity.
        if (LocalSave == null || SaveGame.FileExists == false || IdentityHandler.IsLoggedIn == false)
        {
            return;
        }

        // If our last save hash is the same as our current, this is a redundant save.
        if (m_strLastSaveHash == LocalSave.Checksum)
        {
            return;
        }

        Debug.Log("STORING CLOUD SAVE");

        WWWForm form = new WWWForm();
        form.AddField("request", "store_save");
        // The platform enum name with "Player" removed, for example "WindowsPlayer" becomes
        // "Windows"; it is later shown to the player as the cloud save's platform.
        form.AddField("platform", Application.platform.ToString().Replace("Player", string.Empty));

        // The date is sent as the decimal text of the long, which is the same form that
        // OnCloudSaveReceived parses back with long.TryParse.
        form.AddField("date", LocalSave.SaveDate.ToString());
        form.AddField("hash", LocalSave.Checksum);
        form.AddBinaryData("data", Tools.EncryptBytes(LocalSave.RawSaveData));

        // Fire-and-forget: with no callbacks, neither success nor failure of the upload is
        // reported.
        RequestHandler.SendRequest(form, null, null);
    }



    /// <summary>
    /// Saves the locally.
    /// </summary>
    /// <param name="data">Data.</param>
    static public void SaveLocally(CloudHandler.CloudItem data)
    {
        Debug.Log("Saving cloud save locally.");

        // Replaces the loaded save data with the cloud bytes, then writes it to the save file.
        LocalSave.LoadSaveFile(data.Data);
        LocalSave.SaveToFile();

    }
#region WEB_RESPONSES
    /// <summary>
    /// Raises the cloud save received event.
    /// </summary>
    /// <param name="json">Json.</param>
    static private void OnCloudSaveReceived(string json)
    {
        // Any failure is turned into OnCloudSaveReceivedError, so FinishedSync still fires.
        // Failures include a non-object reply, a missing key, bad base64, an unparsable date or an
        // exception during handling.
        try
        {
            Dictionary<string, object> response = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
            if (response != null)
            {
                CloudItem item = new CloudItem();

                object data;
                object head;
                object date;
                object platform;
                object synch;

                // All five keys must be present; otherwise the reply counts as invalid.
                if (response.TryGetValue("Data", out data) && response.TryGetValue("Head", out head) &&
                    response.TryGetValue("SaveDate", out date) && response.TryGetValue("Platform", out platform) &&
                    response.TryGetValue("InSynch", out synch))
                {
                    item.Checksum = head.ToString();
                    item.Platform = platform.ToString();
                    // Only the text "1" counts as in sync; any other value means out of sync.
                    item.InSynch = synch.ToString() == "1";
                    item.Data = System.Convert.FromBase64String(data.ToString());

                    long longDate;
                    if (long.TryParse(date.ToString(), out longDate))
                    {
                        item.SaveDate = longDate;

                        // Handle our save files
                        if (CheckCloudAgainstLocal(item))
                        {
                            if (null != FinishedSync)
                            {
                                FinishedSync();
                            }
                        }
                    }
                    else
                    {
                        throw new System.Exception("ERROR_INVALID_RESPONSE");
                    }

                }
                else
                {
                    throw new System.Exception("ERROR_INVALID_RESPONSE");
                }


            }
            else
            {
                throw new System.Exception("ERROR_INVALID_RESPONSE");
            }

        }
        catch
        {
            OnCloudSaveReceivedError("ERROR_INVALID_RESPONSE");
        }

        
    }

    /// <summary>
    /// Checks the local against fromCloud.
    /// </summary>
    /// <returns><c>true</c>, if cloud against local was checked, <c>false</c> otherwise.</returns>
    /// <param name="fromCloud">From cloud.</param>
    static private bool CheckCloudAgainstLocal(CloudHandler.CloudItem fromCloud)
    {
        // With no loaded save or no file on disk, the cloud save is adopted without comparison.
        if (LocalSave == null || SaveGame.FileExists == false)
        {
            SaveLocally(fromCloud);
            return true;
        }

        Debug.Log("Local hash: " + LocalSave.Checksum);
       
        // identital save file
        if (LocalSave.Checksum == fromCloud.Checksum)
        {
            Debug.Log("Cloud has same save file...");
            return true;
        }

        // When the reply says in sync, the cloud save is adopted whichever date is newer; both
        // branches call SaveLocally.
        if (fromCloud.InSynch)
        {
            if (fromCloud.SaveDate > LocalSave.SaveDate)
            {
                Debug.Log("Cloud has newer save file...");
                SaveLocally(fromCloud);
                return true;
            }
            else
            {
                Debug.Log("We are in sync but the cloud save is older.");

                SaveLocally(fromCloud);
                return true;
            }
        }
        else
        {
            // Out of sync: the player chooses. The format receives the local date, the cloud date
            // and the cloud platform. OK adopts the cloud save, cancel keeps the local one, and
            // both raise FinishedSync. Returning false stops the caller from raising it early.
            if (fromCloud.SaveDate > LocalSave.SaveDate)
            {
                UIMessageBox.ShowMessage(
                    string.Format(Localization.GetLocalizationItem("GENERAL_CLOUDSAVE_ERROR_HEADER").Text,
                        Tools.GetCulturizedDateTime(System.DateTime.FromBinary(LocalSave.SaveDate).ToLocalTime()),
                        Tools.GetCulturizedDateTime(System.DateTime.FromBinary(fromCloud.SaveDate).ToLocalTime()),
                        fromCloud.Platform),
                    Localization.GetLocalizationItem("GENERAL_CLOUDSAVE_ERROR_SIDE_HEADER").Text,
                    Localization.GetLocalizationItem("GENERAL_CLOUDSAVE_ERROR_BTN_OK").Text,
                    Localization.GetLocalizationItem("GENERAL_CLOUDSAVE_ERROR_BTN_CANCEL").Text,
                    () =>
                    {
                        SaveLocally(fromCloud);
                        if (null != FinishedSync)
                        {
                            FinishedSync();
                        }
                    },
                    () =>
                    {
                        if (null != FinishedSync)
                        {
                            FinishedSync();
                        }
                    },
                    false);
                return false;
            }
            else
            {
                // Same dialog and outcomes as the newer-cloud case; only the log line differs.
                Debug.Log("Save out of sync, but cloud save is older.");

                UIMessageBox.ShowMessage(
                    string.Format(Localization.GetLocalizationItem("GENERAL_CLOUDSAVE_ERROR_HEADER").Text,
                        Tools.GetCulturizedDateTime(System.DateTime.FromBinary(LocalSave.SaveDate).ToLocalTime()),
                        Tools.GetCulturizedDateTime(System.DateTime.FromBinary(fromCloud.SaveDate).ToLocalTime()),
                        fromCloud.Platform),
                    Localization.GetLocalizationItem("GENERAL_CLOUDSAVE_ERROR_SIDE_HEADER").Text,
                    Localization.GetLocalizationItem("GENERAL_CLOUDSAVE_ERROR_BTN_OK").Text,
                    Localization.GetLocalizationItem("GENERAL_CLOUDSAVE_ERROR_BTN_CANCEL").Text,
                    () =>
                    {
                        SaveLocally(fromCloud);
                        if (null != FinishedSync)
                        {
                            FinishedSync();
                        }
                    },
                    () =>
                    {
                        if (null != FinishedSync)
                        {
                            FinishedSync();
                        }
                    },
                    false);
                return false;
            }
        }

        
    }

    /// <summary>
    /// Raises the cloud save received error event.
    /// </summary>
    /// <param name="res">Res.</param>
    static private void OnCloudSaveReceivedError(string res)
    {
        // FinishedSync is raised here as well, so anything waiting on the sync continues after a
        // failed request or a bad reply.
        Debug.LogWarning("ERROR GETTING SAVE FILE! " + res);
        if (null != FinishedSync)
        {
            FinishedSync();
        }
    }
#endregion
}
