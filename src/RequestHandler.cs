/*
 * Posts forms to one fixed server endpoint from a hidden "Network" object. Each request in flight
 * is tracked by a guid string, and a coroutine sends the reply to a success or error handler.
 * SendRequest is the entry point and returns the guid that CancelRequest takes. An authentication
 * failure disposes of every pending request and starts a new login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RequestHandler : MonoBehaviour
{
    private const string URL_POST = "https://download.racegames.example/games/raceabit/11/rab.php";

    private static RequestHandler ReqHandler = null;
    public Dictionary<string, WWW> OngoingRequests { get; private set; }

    public static void Init()
    {
        // The first call, or one after the object is lost, replaces any leftover "Network" object
        // instead of reusing it.
        if (ReqHandler == null)
        {
            GameObject network = GameObject.Find("Network");
            if (network != null)
            {
                DestroyImmediate(network);
            }
            network = new GameObject("Network");
            ReqHandler = network.AddComponent<RequestHandler>();
            network.hideFlags = HideFlags.DontSave;
        }
    }

    private void Awake()
    {
        OngoingRequests = new Dictionary<string, WWW>();
    }

    private static void InjectIdent(WWWForm data)
    {
        // Player id and session key are added only when logged in, so anonymous requests go out
        // without them.
        if (IdentityHandler.IsLoggedIn)
        {
            data.AddField("id", IdentityHandler.PlayerId);
            data.AddField("session", IdentityHandler.SessionKey);
        }
    }

    public static string SendRequest(WWWForm postData, Action<string> responseHandler, Action<string> errorHandler)
    {
        // Offline, nothing is sent and neither handler is ever called; the empty guid tells
        // callers there is nothing to cancel.
        if (IdentityHandler.StayOffline)
        {
            return string.Empty;
        }
        Init();
        InjectIdent(postData);
        string guid = Guid.NewGuid().ToString();
        ReqHandler.Request(guid, postData, responseHandler, errorHandler);
        return guid;
    }

    public static void CancelRequest(string guid)
    {
        if (ReqHandler == null)
        {
            return;
        }
        WWW request = null;
        if (!ReqHandler.OngoingRequests.TryGetValue(guid, out request))
        {
            return;
        }
        request.Dispose();
        ReqHandler.OngoingRequests.Remove(guid);
    }

    private void Request(string guid, WWWForm postData, Action<string> responseHandler, Action<string> errorHandler)
    {
        var req = new WWW(URL_POST, postData);
        OngoingRequests.Add(guid, req);
        StartCoroutine(WaitForResponse(guid, responseHandler, errorHandler));
    }

    private IEnumerator WaitForResponse(string guid, Action<string> respHandler, Action<string> errHandler)
    {
        WWW req;
        if (!OngoingRequests.TryGetValue(guid, out req))
        {
            RequestFailed("ERROR_REQUEST_LOST", errHandler, guid);
            yield break;
        }
        yield return req;
        // Checked again after the wait because CancelRequest or an auth failure may have removed
        // the entry; a request that was cancelled or lost reaches only the error handler.
        if (!OngoingRequests.TryGetValue(guid, out req))
        {
            RequestFailed("ERROR_REQUEST_LOST", errHandler, guid);
            yield break;
        }
        if (!string.IsNullOrEmpty(req.error))
        {
            RequestFailed(req.error, errHandler, guid);
        }
        else
        {
            string response = req.text;

            // An empty body, or one beginning with "ERROR", counts as a failure even when the
            // transfer succeeded.
            if (string.IsNullOrEmpty(response) || response.StartsWith("ERROR"))
            {
                RequestFailed(response, errHandler, guid);
            }
            else
            {
                GotResponse(req.text, respHandler);
            }
        }
        req.Dispose();
        OngoingRequests.Remove(guid);
    }

    private void GotResponse(string response, Action<string> handler)
    {
        if (handler != null)
        {
            handler(response);
        }
    }

    private void RequestFailed(string error, Action<string> handler, string guid)
    {
        // Every pending request is disposed and cleared, so their coroutines later report
        // ERROR_REQUEST_LOST before login is retried.
        if (error == "ERROR_AUTH_FAILED" && !IdentityHandler.StayOffline)
        {
            if (OngoingRequests != null)
            {
                foreach (WWW w in OngoingRequests.Values)
                {
                    w.Dispose();
                }
                OngoingRequests.Clear();
            }
            IdentityHandler.Login();
        }
        Debug.Log(error + " - GUID: " + guid);
        // The handler gets the raw error text, for example "ERROR_AUTH_FAILED".
        if (handler != null)
        {
            handler(error);
        }
    }

    private void OnDestroy()
    {
        if (OngoingRequests != null)
        {
            foreach (WWW w in OngoingRequests.Values)
            {
                w.Dispose();
            }
            OngoingRequests.Clear();
        }
        StopAllCoroutines();
    }
}
