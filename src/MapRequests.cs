using MiniJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds and posts the forms for tracks, ratings, rankings and reports. Only one track listing
/// runs at a time. ReqGuid and RequestCallback hold the latest listing, and a new listing cancels
/// the pending one.
/// </summary>
public static class MapRequests
{
    /// <summary>
    /// Guid of the pending listing stage, which is either the id request or the track data fetch.
    /// It is empty when the request was sent offline, and callers treat that as nothing to cancel.
    /// </summary>
    private static string ReqGuid = null;
    public static int TotalTrackCount = 0, TotalBestTimeCount = 0;
    private static Dictionary<int, RatingItem> TrackRatingsAndIds;
    /// <summary>
    /// Single slot, so a second listing call replaces the callback of the first.
    /// </summary>
    private static Action<LevelData[]> RequestCallback;

    /// <summary>
    /// Unknown values fall back to "date", as GetOrder falls back to "DESC".
    /// </summary>
    public static string GetSelectionMethod(ELevelSelectionMethod method)
    {
        switch (method)
        {
            case ELevelSelectionMethod.DATE:
                return "date";

            case ELevelSelectionMethod.DOWNLOADS:
                return "dls";

            case ELevelSelectionMethod.NAME:
                return "name";

            case ELevelSelectionMethod.PLAYCOUNT:
                return "plays";

            case ELevelSelectionMethod.PLAYER_IDS:
                return "players";

            case ELevelSelectionMethod.PLAYERNAME:
                return "pname";

            case ELevelSelectionMethod.RATING:
                return "rating";

            case ELevelSelectionMethod.DATE_PLAYED:
                return "date_played";

            default:
                return "date";
        }
    }

    public static string GetOrder(EOrder ord)
    {
        switch (ord)
        {
            case EOrder.ASCENDING:
                return "ASC";

            case EOrder.DESCENDING:
                return "DESC";

            default:
                return "DESC";
        }
    }

    public static void GetTracksOrdered(ELevelSelectionMethod sel, EOrder order, int pos, int amount, Action<LevelData[]> callback)
    {
        if (!string.IsNullOrEmpty(ReqGuid))
        {
            RequestHandler.CancelRequest(ReqGuid);
        }
        RequestCallback = callback;
        GetTrackIds(sel, GetOrder(order), pos, amount, false);
    }

    /// <summary>
    /// Here filter is a player id list or name text, not a sort direction. GetTrackIds picks the
    /// form field from sel.
    /// </summary>
    public static void GetTracksFiltered(ELevelSelectionMethod sel, string filter, int pos, int amount, Action<LevelData[]> callback, bool editor = false)
    {
        if (!string.IsNullOrEmpty(ReqGuid))
        {
            RequestHandler.CancelRequest(ReqGuid);
        }
        RequestCallback = callback;
        GetTrackIds(sel, filter, pos, amount, editor);
    }

    public static void UploadTrack(int laps, int cps, string name, byte[] data, string hash, double time, string ghost, EditFlags editFlag, Action<string> callback, Action<string> error)
    {
        if (!string.IsNullOrEmpty(ReqGuid))
        {
            RequestHandler.CancelRequest(ReqGuid);
        }
        // Milliseconds to seconds, e.g. 83456 becomes 83.456.
        time /= 1000.0;
        string t = time.ToString(CultureInfo.InvariantCulture);
        var data_ = new WWWForm();
        data_.AddField("request", "submit_track");
        data_.AddField("name", name);
        data_.AddField("hash", hash);
        data_.AddField("laps", laps);
        data_.AddField("cps", cps);
        data_.AddField("version", 2);
        data_.AddField("time", t);
        // The time hash covers the same string t that is sent as "time", so both must stay in one
        // format. The track argument is "0" here, while UploadBestTime passes the track id.
        data_.AddField("tc", Tools.ComputeTimeHash("0", t, hash));
        data_.AddField("ghost", ghost);
        data_.AddField("edit", (int)editFlag);
        data_.AddBinaryData("data", data);

        RequestHandler.SendRequest(data_, callback, error);
    }

    public static void ReportTrackPlayed(int track, string hash)
    {
        var data = new WWWForm();
        data.AddField("request", "track_played");
        data.AddField("track", track);
        data.AddField("th", hash);

        RequestHandler.SendRequest(data, null, null);
    }

    public static void ReportTrack(int track, string hash, EReportCategories category, string description)
    {
        var data = new WWWForm();
        data.AddField("request", "report_track");
        data.AddField("track", track);
        data.AddField("th", hash);
        data.AddField("cat", category.ToString());
        data.AddField("desc", description);

        RequestHandler.SendRequest(data, null, null);
    }

    public static void UploadBestTime(string track, double time, string ghost, Action<string> callback, string trackHash, bool official)
    {
        time /= 1000.0;
        // Nine decimal places, e.g. 83456 ms is sent as 83.456000000, with a dot in every locale.
        // The "tc" hash below covers this exact string.
        string t = string.Format(CultureInfo.InvariantCulture, "{0:F9}", time);
        var data = new WWWForm();
        data.AddField("request", "submit_best_time");
        data.AddField("track", track);
        data.AddField("time", t);
        data.AddField("ghost", ghost);
        data.AddField("th", trackHash);
        data.AddField("tc", Tools.ComputeTimeHash(track, t, trackHash));
        data.AddField("official", official.ToString());

        // Success and failure both go to the same callback, which receives the error text on
        // failure, so it must tell an error reply from a normal one.
        RequestHandler.SendRequest(data, callback, callback);
    }

    public static void GetBestTimes(string track, int pos, int count, Action<string> callback, bool official)
    {
        var data = new WWWForm();
        data.AddField("request", "get_best_times");
        data.AddField("track", track);
        data.AddField("pos", pos);
        data.AddField("count", count);
        data.AddField("official", official.ToString());

        RequestHandler.SendRequest(data, callback, null);
    }

    public static void GetBestTimesFriends(string track, string pIds, Action<string> callback, bool official)
    {
        var data = new WWWForm();
        data.AddField("request", "get_best_times_friends");
        data.AddField("track", track);
        data.AddField("ids", pIds);
        data.AddField("official", official.ToString());
        RequestHandler.SendRequest(data, callback, null);
    }

    public static void GetOwnRanking(string track, Action<string> callback, bool official)
    {
        var data = new WWWForm();
        data.AddField("request", "get_ranking");
        data.AddField("track", track);
        data.AddField("official", official.ToString());
        RequestHandler.SendRequest(data, callback, callback);
    }

    public static void GetOwnFriendsRanking(string track, string pids, Action<string> callback, bool official)
    {
        var data = new WWWForm();
        data.AddField("request", "get_friends_ranking");
        data.AddField("track", track);
        data.AddField("ids", pids);
        data.AddField("official", official.ToString());
        RequestHandler.SendRequest(data, callback, callback);
    }

    public static void GetOwnRating(int track, Action<string> callback)
    {
        var data = new WWWForm();
        data.AddField("request", "get_rating_player");
        data.AddField("track", track);
        RequestHandler.SendRequest(data, callback, callback);
    }

    public static void GetRating(int track, Action<string> callback)
    {
        var data = new WWWForm();
        data.AddField("request", "get_rating");
        data.AddField("track", track);
        RequestHandler.SendRequest(data, callback, callback);
    }

    public static void RateTrack(int track, int rating, string hash)
    {
        var data = new WWWForm();
        data.AddField("request", "rate_track");
        data.AddField("track", track);
        data.AddField("rating", rating);
        data.AddField("th", hash);

        RequestHandler.SendRequest(data, null, null);
    }

    public static void GetGhost(string track, int player, Action<string> callback, bool official)
    {
        var data = new WWWForm();
        data.AddField("request", "get_ghost");
        data.AddField("player", player);
        data.AddField("track", track);
        data.AddField("official", official.ToString());
        RequestHandler.SendRequest(data, callback, null);
    }

    public static void GetDynamicTrackInfos(string ids, Action<string> callback)
    {
        var data = new WWWForm();
        data.AddField("request", "get_track_infos");
        data.AddField("ids", ids);
        RequestHandler.SendRequest(data, callback, null);
    }

    /// <summary>
    /// order carries one of three things depending on sel: the player id list, the name filter, or
    /// the ASC/DESC direction.
    /// </summary>
    private static void GetTrackIds(ELevelSelectionMethod sel, string order, int pos, int amount, bool editor)
    {
        var data = new WWWForm();
        data.AddField("request", "get_track_ids");
        data.AddField("sort", GetSelectionMethod(sel));
        data.AddField("pos", pos);
        data.AddField("count", amount);
        data.AddField("editor", editor.ToString());
        switch (sel)
        {
            case ELevelSelectionMethod.PLAYER_IDS:
                data.AddField("players", order);
                break;

            case ELevelSelectionMethod.NAME:
            case ELevelSelectionMethod.PLAYERNAME:
                data.AddField("name", order);
                break;

            default:
                data.AddField("dir", order);
                break;
        }

        // Stored so a later listing can cancel it. The error handler is null, so a failed or
        // cancelled id request never reaches RequestCallback.
        ReqGuid = RequestHandler.SendRequest(data, OnIdsReceived, null);
    }

    /// <summary>
    /// The reply is a JSON list whose first element is the total track count, followed by one
    /// object per track.
    /// </summary>
    private static void OnIdsReceived(string json)
    {
        var response = Json.Deserialize(json) as List<object>;
        if (response != null)
        {
            int.TryParse(response[0].ToString(), out TotalTrackCount);
            // Removed so the loop below sees only track objects.
            response.RemoveAt(0);
            TrackRatingsAndIds = new Dictionary<int, RatingItem>();
            var serverIds = new List<int>();
            foreach (var o in response)
            {
                // A malformed entry is skipped, and its track is left out of the listing.
                try
                {
                    var obj = o as Dictionary<string, object>;
                    int id = int.Parse(obj["TrackId"] as string);
                    float rat = float.Parse(obj["Rating"] as string, CultureInfo.InvariantCulture);
                    int ratingC = int.Parse(obj["RatingCount"] as string);
                    // Playcount stays -1 only when the key is absent. A value that is present but
                    // not a number gives 0, since TryParse writes 0 on failure. MyTime gives 0 in
                    // both cases.
                    int plays = -1, time = 0;
                    object playcount;
                    obj.TryGetValue("Playcount", out playcount);
                    object mytime;
                    obj.TryGetValue("MyTime", out mytime);
                    string lastPlays = null;
                    object lastPl;
                    obj.TryGetValue("LastPlayed", out lastPl);
                    if (playcount != null)
                    {
                        string pStr = playcount.ToString();
                        int.TryParse(pStr, out plays);
                    }
                    if (mytime != null)
                    {
                        string pStr = mytime.ToString();
                        int.TryParse(pStr, out time);
                    }
                    if (lastPl != null)
                    {
                        lastPlays = lastPl.ToString();
                    }
                    // The server rating is divided by 5, e.g. 4 becomes 0.8.
                    TrackRatingsAndIds[id] = new RatingItem { Rating = rat / 5f, RatingCount = ratingC, Playcount = plays, MyTime = time, LastPlayed = lastPlays };
                    // Only tracks missing from the cache are downloaded. Cached ones are read from
                    // there when served.
                    if (LevelDataManager.GetTrack(ELevelLocation.CACHE, id) == null)
                    {
                        serverIds.Add(id);
                    }
                }
                catch { }
            }

            if (serverIds.Count > 0)
            {
                // Ids go as one comma-separated list, e.g. "12,40,7".
                GetTrackData(string.Join(",", (from id in serverIds select id.ToString()).ToArray()), TrackDataReceived);
            }
            else
            {
                ServeRequestedLevelData();
            }
        }
        else
        {
            // A reply that is not a JSON list still completes the listing through
            // ServeRequestedLevelData, with no tracks.
            TrackRatingsAndIds = null;
            ServeRequestedLevelData();
        }
    }

    public static void GetTrackData(string ids, Action<string> callback)
    {
        var data = new WWWForm();
        data.AddField("request", "get_tracks");
        data.AddField("tracks", ids);
        // Overwrites ReqGuid, so cancelling a listing also cancels this second stage.
        ReqGuid = RequestHandler.SendRequest(data, callback, null);
    }

    public static void CacheTracksFromResponse(string json)
    {
        var response = Json.Deserialize(json) as List<object>;
        if (response != null)
        {
            // One slot per reply entry. An entry that fails to decode leaves its slot null.
            var trackData = new byte[response.Count][][];
            for (int i = 0; i < response.Count; i++)
            {
                try
                {
                    var tinfo = response[i] as Dictionary<string, object>;

                    byte[] levelData, infoData, ghostData;

                    GetTrackInfoFromResponse(tinfo, out levelData, out infoData, out ghostData);

                    trackData[i] = new byte[][] { levelData, infoData, ghostData };
                }
                catch { }
            }
            LevelDataManager.CacheTracks(trackData);
        }
    }

    private static void TrackDataReceived(string json)
    {
        CacheTracksFromResponse(json);
        ServeRequestedLevelData();
    }

    /// <summary>
    /// TrackData and MyGhost must exist. Every other field read here is converted with ToString, so
    /// a missing field throws and CacheTracksFromResponse drops that entry.
    /// </summary>
    private static void GetTrackInfoFromResponse(Dictionary<string, object> resp, out byte[] levelData, out byte[] infoData, out byte[] ghostData)
    {
        string levelDataStr = resp["TrackData"].ToString();
        levelData = Convert.FromBase64String(levelDataStr);

        string ghostDataStr = resp["MyGhost"].ToString();
        // An empty MyGhost means no ghost and gives a null array.
        ghostData = string.IsNullOrEmpty(ghostDataStr) ? null : Convert.FromBase64String(ghostDataStr);

        object id;
        resp.TryGetValue("TrackId", out id);
        object name;
        resp.TryGetValue("TrackName", out name);
        object author;
        resp.TryGetValue("Author", out author);
        object playerName;
        resp.TryGetValue("PlayerName", out playerName);
        object editFlag;
        resp.TryGetValue("EditFlag", out editFlag);
        object laps;
        resp.TryGetValue("Laps", out laps);
        object cpCount;
        resp.TryGetValue("CPCount", out cpCount);
        object infoVerObj;
        resp.TryGetValue("InfoVersion", out infoVerObj);
        object uploadTime;
        resp.TryGetValue("UploadTime", out uploadTime);
        object authortime;
        resp.TryGetValue("AuthorTime", out authortime);

        int infoVer;
        // Info version 2 or above selects the v2 hash. An unparsable version counts as older.
        bool is_v2 = int.TryParse(infoVerObj.ToString(), out infoVer) && (infoVer >= 2);

        // The hash is computed locally over the "level" entry unzipped from the track data, not
        // over the raw download.
        var levelData_ = Tools.ReadFromZip(levelData, "level");

        var info = new LevelInfo
        {
            Id = id.ToString(),
            Name = name.ToString(),
            Author = author.ToString(),
            AuthorName = playerName.ToString(),
            EditFlag = editFlag.ToString(),
            Laps = laps.ToString(),
            Checkpoints = cpCount.ToString(),
            Version = infoVerObj.ToString(),
            UploadTime = uploadTime.ToString(),
            AuthorTime = authortime.ToString(),
            Hash = Tools.GetHash(levelData_, is_v2),
        };

        infoData = Tools.ConstructInfoFile(info);
    }

    private static void ServeRequestedLevelData()
    {
        // True as soon as at least one track id was parsed.
        bool twoOrMoreTracks = TrackRatingsAndIds != null && TrackRatingsAndIds.Count > 0;
        if (!twoOrMoreTracks)
        {
            RequestCallback(new LevelData[0]);
        }
        else
        {
            var tracks = LevelDataManager.GetTracksOfAnyType(TrackRatingsAndIds.Keys.ToArray());
            // Ids with no stored track are dropped, so the result may be shorter than the id list.
            tracks = tracks.Where(l => l != null).ToArray();
            foreach (var track in tracks)
            {
                if (track != null)
                {
                    RatingItem ri = TrackRatingsAndIds[track.Id];
                    track.Rating = ri.Rating;
                    track.RatingCount = ri.RatingCount;
                    track.Playcount = ri.Playcount;
                    track.MyTime = ri.MyTime;
                    DateTime last;
                    // The text is read as UTC and converted to local time. A missing or unparsable
                    // value leaves DateTime.MinValue.
                    DateTime.TryParseExact(ri.LastPlayed, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out last);
                    track.LastPlayed = last;
                }
            }
            if (RequestCallback != null)
            {
                RequestCallback(tracks);
            }
        }
    }
}
