/*
 * Manages the player's account session against a remote request service: registration, login,
 * password reset, account updates and logout each build a WWWForm, send it through RequestHandler,
 * and turn the reply string into a result enum that goes out through a static callback. Identity
 * state lives in static properties shared by every method: name, id, session key, email and the
 * encrypted password bytes. The static constructor preloads the saved name and password from
 * PlayerPrefs. A successful login stores the session, starts friend sync and a cloud-save fetch,
 * and reports SUCCESS only after that sync finishes. Failed logins and Logout clear the session
 * and the saved password.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using UnityEngine;

public static class IdentityHandler
{
    public enum LoginResult
    {
        SUCCESS,
        WRONG_INFORMATION,
        SERVER_ERROR
    }

    public enum RegisterResult
    {
        SUCCESS,
        MISSING_INFORMATION,
        NAME_TAKEN,
        SERVER_ERROR
    }

    public enum ResetResult
    {
        SUCCESS,
        NO_ACCOUNT,
        MAIL_ERROR,
        SERVER_ERROR
    }

    public enum UpdateResult
    {
        SUCCESS,
        AUTH_ERROR,
        SERVER_ERROR
    }

    public static bool StayOffline;

    /// <summary>
    /// One static delegate per operation, so assigning one replaces any earlier listener; every
    /// call site checks for null before invoking.
    /// </summary>
    public static Action<IdentityHandler.LoginResult> LoginComplete;

    public static Action<IdentityHandler.RegisterResult> RegisterComplete;

    public static Action<IdentityHandler.ResetResult> PasswordResetComplete;

    public static Action<IdentityHandler.UpdateResult> AccountUpdateComplete;

    private static string uniqueIdent;

    /// <summary>
    /// Runs on first access to the class, so PlayerName and Pass are already filled from
    /// PlayerPrefs before any member is used.
    /// </summary>
    static IdentityHandler()
    {
        GetSavedInformation();
    }

    public static string PlayerName { get; private set; }

    public static int PlayerId { get; private set; }

    public static string SessionKey { get; private set; }

    public static string Email { get; private set; }

    private static byte[] Pass { get; set; }

    /// <summary>
    /// Remembered from the three-argument Login so LoggedIn, which runs later when the reply
    /// arrives, knows whether to persist Pass.
    /// </summary>
    private static bool SavePass { get; set; }

    public static bool PassSaved
    {
        get
        {
            // Reads PlayerPrefs directly, so it reflects the stored copy rather than whether Pass
            // is currently held in memory.
            return !string.IsNullOrEmpty(PlayerPrefs.GetString("RAB_Cardata", string.Empty));
        }
    }

    public static string IdentToken
    {
        get
        {
            // The token is an MD5 of an MD5. The identifier is hashed first. A string is then
            // built from a fixed prefix, the identifier cut into chunks with that first hash
            // appended after each chunk, and a fixed suffix. That string is hashed again, and the
            // result is returned as 32 lowercase hex characters.
            MD5CryptoServiceProvider mD5CryptoServiceProvider = new MD5CryptoServiceProvider();
            string uniqueIdent = UniqueIdent;
            if (!string.IsNullOrEmpty(uniqueIdent))
            {
                // Chunk size is half the length, rounded down. For an 11-character identifier, num
                // is 5 and the loop runs at i = 0, 5 and 10, appending chunks of 5, 5 and 1
                // characters.
                int num = uniqueIdent.Length / 2;
                byte[] bytes = Encoding.ASCII.GetBytes(uniqueIdent);
                byte[] value = mD5CryptoServiceProvider.ComputeHash(bytes);
                string arg = BitConverter.ToString(value).Replace("-", string.Empty).ToLower();
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("cmc");
                for (int i = 0; i < uniqueIdent.Length; i += num)
                {
                    // The clamp shortens the last chunk so Substring never reads past the end when
                    // the length isn't a multiple of num.
                    stringBuilder.Append(uniqueIdent.Substring(i, Mathf.Clamp(num, 0, uniqueIdent.Length - i)));
                    stringBuilder.Append(arg);
                }
                stringBuilder.Append("3bff");
                byte[] bytes2 = Encoding.ASCII.GetBytes(stringBuilder.ToString());
                byte[] value2 = mD5CryptoServiceProvider.ComputeHash(bytes2);
                string result = BitConverter.ToString(value2).Replace("-", string.Empty).ToLower();
                return result;
            }
            return string.Empty;
        }
    }

    public static string UniqueIdent
    {
        get
        {
            return uniqueIdent;
        }
    }

    public static string Platform
    {
        get
        {
            return "android";
        }
    }

    public static bool IsLoggedIn
    {
        get
        {
            // All three must hold. FailedLogin clears SessionKey but leaves PlayerName and
            // PlayerId, so this becomes false after a failed attempt.
            return !string.IsNullOrEmpty(PlayerName) && !string.IsNullOrEmpty(SessionKey) && PlayerId > 0;
        }
    }

    public static void RegisterAccount(string name, string pass, string email)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(pass))
        {
            // RegisterFailed has no case for this code, so it reaches the default branch and is
            // reported as SERVER_ERROR; no request is sent.
            RegisterFailed("ERROR_INFORMATION_INCOMPLETE");
            return;
        }
        WWWForm form = new WWWForm();
        form.AddField("request", "register_account");
        form.AddField("name", name);
        form.AddField("platform", Application.platform.ToString());
        form.AddField("email", email);
        form.AddField("pass", pass);
        RequestHandler.SendRequest(form, Registered, RegisterFailed);
    }

    /// <summary>
    /// Loads PlayerName and Pass from PlayerPrefs only where they aren't already set in memory.
    /// Returns true only when both are available afterwards, which is what the parameterless Login
    /// needs to log in without asking.
    /// </summary>
    private static bool GetSavedInformation()
    {
        if (string.IsNullOrEmpty(PlayerName))
        {
            PlayerName = PlayerPrefs.GetString("RAB_PlayerName", string.Empty);
        }
        if (Pass == null)
        {
            string storedPass = PlayerPrefs.GetString("RAB_Cardata", string.Empty);
            if (!string.IsNullOrEmpty(storedPass))
            {
                Pass = Convert.FromBase64String(storedPass);
            }
        }
        if (string.IsNullOrEmpty(PlayerName) || Pass == null)
        {
            return false;
        }
        return true;
    }

    public static void Login(string name, string pass, bool savepass)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(pass))
        {
            FailedLogin("ERROR_INFORMATION_INCOMPLETE");
            return;
        }
        SavePass = savepass;
        WWWForm form = new WWWForm();
        form.AddField("request", "get_session_n");
        form.AddField("name", name);
        form.AddField("pass", pass);
        // Pass is set before the reply arrives so LoggedIn can persist it when savepass is true;
        // FailedLogin discards it again on failure.
        Pass = Tools.EncryptBytes(Encoding.UTF8.GetBytes(pass));
        RequestHandler.SendRequest(form, LoggedIn, FailedLogin);
    }

    public static void Login()
    {
        // Without both a saved name and a saved password, the login window is opened and no
        // request is sent.
        if (!GetSavedInformation())
        {
            UILogin.Instance.ShowLoginWindow();
            return;
        }
        // Zero bytes are removed after decryption.
        List<byte> passBytes = new List<byte>();
        foreach (byte b in Tools.DecryptBytes(Pass))
        {
            if (b != 0)
            {
                passBytes.Add(b);
            }
        }
        // The filtered bytes are decoded as UTF-8 and sent with savepass false, so this path never
        // rewrites the stored password; a failed login still erases it through FailedLogin.
        string pass = Encoding.UTF8.GetString(passBytes.ToArray());
        Login(PlayerName, pass, false);
    }

    private static void LoggedIn(string json)
    {
        Dictionary<string, object> session = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        // A reply that doesn't parse to a JSON object counts as a failed login.
        if (session == null)
        {
            FailedLogin("ERROR_INVALID_RESPONSE");
            return;
        }
        // A missing key, a non-numeric PlayerId or an exception from the UI or sync calls below
        // lands in the catch. Fields assigned before the throw keep their new values.
        try
        {
            PlayerId = int.Parse(session["PlayerId"].ToString());
            PlayerName = session["PlayerName"].ToString();
            PlayerPrefs.SetString("RAB_PlayerName", PlayerName);
            Email = session["Email"].ToString();
            SessionKey = session["Session"].ToString();
            UILogin.Instance.ShowWelcomeMessage(true);
            SocialRequests.TrySynchronizeFriends();
            // Persisted only when the caller of Login asked for it; Pass still holds the bytes
            // encrypted when the request was sent.
            if (SavePass)
            {
                PlayerPrefs.SetString("RAB_Cardata", Convert.ToBase64String(Pass));
            }
            // The callback is hooked before the save is reset and fetched, so
            // LoginComplete(SUCCESS) comes from FinishedCloudSynch once the cloud save arrives,
            // not from here.
            CloudHandler.FinishedSync = FinishedCloudSynch;
            CloudHandler.ResetSave();
            CloudHandler.GetCloudSave();
        }
        catch
        {
            FailedLogin("ERROR_INVALID_RESPONSE");
        }
    }

    private static void FinishedCloudSynch()
    {
        // Unhooks itself so later cloud syncs don't report another login.
        CloudHandler.FinishedSync = null;
        if (LoginComplete != null)
        {
            LoginComplete(IdentityHandler.LoginResult.SUCCESS);
        }
    }

    private static void FailedLogin(string error)
    {
        UILogin.Instance.ShowWelcomeMessage(false);
        Pass = null;
        Email = string.Empty;
        SessionKey = string.Empty;
        // A failed attempt also erases any saved password, so the parameterless Login will ask for
        // credentials next time.
        PlayerPrefs.SetString("RAB_Cardata", string.Empty);
        // Only the three credential codes map to WRONG_INFORMATION, including the local
        // empty-input check. Any other string maps to SERVER_ERROR, including the two listed
        // beside default.
        switch (error)
        {
            case "ERROR_INVALID_RESPONSE":
            case "ERROR_DB_GENERIC":
            default:
                if (LoginComplete != null)
                {
                    LoginComplete(IdentityHandler.LoginResult.SERVER_ERROR);
                }
                break;
            case "ERROR_INFORMATION_INCOMPLETE":
            case "ERROR_NAME_UNKNOWN":
            case "ERROR_AUTH_FAILED":
                if (LoginComplete != null)
                {
                    LoginComplete(IdentityHandler.LoginResult.WRONG_INFORMATION);
                }
                break;
        }
    }

    public static void ResetPassword(string name)
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "request_password_reset");
        form.AddField("name", name);
        // One handler receives both the server reply and the error text, so the outcome depends
        // only on the string.
        RequestHandler.SendRequest(form, PasswordResetDone, PasswordResetDone);
    }

    private static void PasswordResetDone(string msg)
    {
        // For example, "ERROR_NO_MAIL" gives MAIL_ERROR, while any unrecognised text, such as a
        // transport error message, gives SERVER_ERROR.
        switch (msg)
        {
            case "SUCCESS":
                if (PasswordResetComplete != null)
                {
                    PasswordResetComplete(IdentityHandler.ResetResult.SUCCESS);
                }
                break;
            case "ERROR_MAIL":
            case "ERROR_NO_MAIL":
                if (PasswordResetComplete != null)
                {
                    PasswordResetComplete(IdentityHandler.ResetResult.MAIL_ERROR);
                }
                break;
            case "ERROR_NAME_UNKNOWN":
            case "ERROR_INFORMATION_INCOMPLETE":
                if (PasswordResetComplete != null)
                {
                    PasswordResetComplete(IdentityHandler.ResetResult.NO_ACCOUNT);
                }
                break;
            default:
                if (PasswordResetComplete != null)
                {
                    PasswordResetComplete(IdentityHandler.ResetResult.SERVER_ERROR);
                }
                break;
        }
    }

    public static void UpdateAccountInfos(string pass, string newpass, string email)
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "update_account_info");
        form.AddField("pass", pass);
        form.AddField("new_pass", newpass);
        form.AddField("email", email);
        RequestHandler.SendRequest(form, AccountUpdated, AccountUpdated);
    }

    private static void AccountUpdated(string res)
    {
        // Known error codes are matched first; any other text is parsed as a JSON object holding
        // the values that changed.
        switch (res)
        {
            case "ERROR_DB_GENERIC":
                if (AccountUpdateComplete != null)
                {
                    AccountUpdateComplete(IdentityHandler.UpdateResult.SERVER_ERROR);
                }
                break;
            case "ERROR_ID_UNKNOWN":
            case "ERROR_AUTH_FAILED":
                if (AccountUpdateComplete != null)
                {
                    AccountUpdateComplete(IdentityHandler.UpdateResult.AUTH_ERROR);
                }
                break;
            default:
                bool succeeded = false;
                try
                {
                    Dictionary<string, object> changes = MiniJSON.Json.Deserialize(res) as Dictionary<string, object>;
                    if (changes != null)
                    {
                        object value;
                        if (changes.TryGetValue("pass", out value))
                        {
                            // If the entry isn't a string, value as string yields null and
                            // GetBytes throws. succeeded then stays false, so the finally block
                            // reports SERVER_ERROR before the exception propagates.
                            Pass = Tools.EncryptBytes(Encoding.UTF8.GetBytes(value as string));
                            // The stored copy is replaced only when a password was already saved,
                            // which keeps the earlier save choice.
                            if (PassSaved)
                            {
                                PlayerPrefs.SetString("RAB_Cardata", Convert.ToBase64String(Pass));
                            }
                        }
                        if (changes.TryGetValue("email", out value))
                        {
                            Email = (value as string);
                        }
                        // Set before the listener runs, so an exception thrown by the listener
                        // doesn't also trigger the SERVER_ERROR report in finally.
                        succeeded = true;
                        if (AccountUpdateComplete != null)
                        {
                            AccountUpdateComplete(IdentityHandler.UpdateResult.SUCCESS);
                        }
                    }
                }
                finally
                {
                    // Reached when the reply isn't a JSON object or when anything above threw.
                    if (!succeeded && AccountUpdateComplete != null)
                    {
                        AccountUpdateComplete(IdentityHandler.UpdateResult.SERVER_ERROR);
                    }
                }
                break;
        }
    }

    private static void Registered(string msg)
    {
        // The reply text is ignored and no session is stored, so registering doesn't log the
        // player in.
        if (RegisterComplete != null)
        {
            RegisterComplete(IdentityHandler.RegisterResult.SUCCESS);
        }
    }

    private static void RegisterFailed(string error)
    {
        // Only "ERROR_NAME_TAKEN" and "ERROR_INFORMATION_MISSING" get their own results; every
        // other string falls to SERVER_ERROR.
        switch (error)
        {
            case "ERROR_INVALID_RESPONSE":
            case "ERROR_DB_GENERIC":
            default:
                if (RegisterComplete != null)
                {
                    RegisterComplete(IdentityHandler.RegisterResult.SERVER_ERROR);
                }
                break;
            case "ERROR_NAME_TAKEN":
                if (RegisterComplete != null)
                {
                    RegisterComplete(IdentityHandler.RegisterResult.NAME_TAKEN);
                }
                break;
            case "ERROR_INFORMATION_MISSING":
                if (RegisterComplete != null)
                {
                    RegisterComplete(IdentityHandler.RegisterResult.MISSING_INFORMATION);
                }
                break;
        }
    }

    public static void Logout()
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "end_session");
        form.AddField("id", PlayerId);
        form.AddField("session", (!string.IsNullOrEmpty(SessionKey)) ? SessionKey : string.Empty);
        UILogin.Instance.ShowWelcomeMessage(false);
        // Both callbacks are null, so the reply is never awaited and local state is cleared
        // immediately whatever the server answers.
        RequestHandler.SendRequest(form, null, null);
        Pass = null;
        Email = string.Empty;
        SessionKey = string.Empty;
        PlayerId = 0;
        PlayerPrefs.SetString("RAB_Cardata", string.Empty);
        // Flushes the cleared password to disk at once. PlayerName stays stored, but with no saved
        // password the parameterless Login will show the login window.
        PlayerPrefs.Save();
        StayOffline = false;
        UILogin.Instance.ShowWelcomeMessage(false);
        CloudHandler.FinishedSync = null;
    }
}
