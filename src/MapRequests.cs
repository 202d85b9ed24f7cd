/*
 * Builds the form posts for track listing, uploads, ratings, best times and ghosts, and sends them
 * all through RequestHandler. Listing runs in two steps. GetTracksOrdered or GetTracksFiltered
 * stores the caller's callback and asks for track ids, and OnIdsReceived records each id's rating
 * data. It then fetches and caches only the tracks missing from the cache, and
 * ServeRequestedLevelData copies the rating data onto the loaded tracks before calling back. The
 * static fields hold one listing at a time: a new listing cancels the pending request and replaces
 * the callback and the rating table.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class MapRequests
{
    /// <summary>
    /// Guid of the last listing or track-data request; it stays empty when RequestHandler is
    /// offline, so there is nothing to cancel.
    /// </summary>
    private static string ReqGuid = null;
    /// <summary>
    /// TotalTrackCount is the first element of the id reply; TotalBestTimeCount is not set in this
    /// class.
    /// </summary>
    public static int TotalTrackCount = 0, TotalBestTimeCount = 0;
    /// <summary>
    /// Rating, play count, own time and last-played text per track id, filled by OnIdsReceived and
    /// read by ServeRequestedLevelData.
    /// </summary>
    private static Dictionary<int, RatingItem> TrackRatingsAndIds;
    /// <summary>
    /// The latest listing's callback; an earlier caller whose request was cancelled is never called
    /// back.
    /// </summary>
    private static Action<LevelData[]> RequestCallback;

    /// <summary>
    /// Maps the sort choice to the server's sort keyword; any value not listed falls back to
    /// "date".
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

    /// <summary>
    /// Any value other than the two listed falls back to "DESC".
    /// </summary>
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

    /// <summary>
    /// Cancelling removes the old request from RequestHandler, so its reply never reaches
    /// OnIdsReceived and its callback is dropped.
    /// </summary>
    public static void GetTracksOrdered(ELevelSelectionMethod sel, EOrder order, int pos, int amount, Action<LevelData[]> callback)
    {
        if (!string.IsNullOrEmpty(ReqGuid))
        {
            RequestHandler.CancelRequest(ReqGuid);
        }
        RequestCallback = callback;
        // The ASC/DESC text travels in the filter slot and is sent as "dir" unless the sort is by
        // players or name.
        GetTrackIds(sel, GetOrder(order), pos, amount, false);
    }

    /// <summary>
    /// Here the filter is caller text, such as a comma-separated player id list or a name,
    /// depending on sel.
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

    /// <summary>
    /// Uploading also cancels any pending listing, so a listing started before an upload does not
    /// call back.
    /// </summary>
    public static void UploadTrack(int laps, int cps, string name, byte[] data, string hash, double time, string ghost, EditFlags editFlag, Action<string> callback, Action<string> error)
    {
        if (!string.IsNullOrEmpty(ReqGuid))
        {
            RequestHandler.CancelRequest(ReqGuid);
        }
        // Milliseconds become seconds with a dot in every locale; for example, 83456 is sent as
        // "83.456".
        time /= 1000.0;
        string seconds = time.ToString(CultureInfo.InvariantCulture);
        var form = new WWWForm();
        form.AddField("request", "submit_track");
        form.AddField("name", name);
        form.AddField("hash", hash);
        form.AddField("laps", laps);
        form.AddField("cps", cps);
        form.AddField("version", Config.INFO_VERSION);
        form.AddField("time", seconds);
        // The time hash covers the same seconds string that is sent as "time", so both must stay in one
        // format. The track argument is "0" here, while UploadBestTime passes the track id.
        form.AddField("tc", Tools.ComputeTimeHash("0", seconds, hash));
        form.AddField("ghost", ghost);
        form.AddField("edit", (int)editFlag);
        form.AddBinaryData("data", data);

        // Success and failure text go to separate callbacks; failure text is either the transport
        // error or a reply starting with "ERROR".
        RequestHandler.SendRequest(form, callback, error);
    }

    public static void ReportTrackPlayed(int track, string hash)
    {
        var form = new WWWForm();
        form.AddField("request", "track_played");
        form.AddField("track", track);
        form.AddField("th", hash);

        RequestHandler.SendRequest(form, null, null);
    }

    public static void ReportTrack(int track, string hash, EReportCategories category, string description)
    {
        var form = new WWWForm();
        form.AddField("request", "report_track");
        form.AddField("track", track);
        form.AddField("th", hash);
        // The category is sent by its enum member name.
        form.AddField("cat", category.ToString());
        form.AddField("desc", description);

        RequestHandler.SendRequest(form, null, null);
    }

    /// <summary>
    /// The track is passed as text here, unlike the int ids used for rating and reporting.
    /// </summary>
    public static void UploadBestTime(string track, double time, string ghost, Action<string> callback, string trackHash, bool official)
    {
        time /= 1000.0;
        // Nine decimal places, e.g. 83456 ms is sent as 83.456000000, with a dot in every locale.
        // The "tc" hash below covers this exact string.
        string seconds = string.Format(CultureInfo.InvariantCulture, "{0:F9}", time);
        var form = new WWWForm();
        form.AddField("request", "submit_best_time");
        form.AddField("track", track);
        form.AddField("time", seconds);
        form.AddField("ghost", ghost);
        form.AddField("th", trackHash);
        form.AddField("tc", Tools.ComputeTimeHash(track, seconds, trackHash));
        form.AddField("official", official.ToString());

        // The same callback gets both the reply and any error text, so it must tell the two apart,
        // for example by an "ERROR" prefix.
        RequestHandler.SendRequest(form, callback, callback);
    }

    public static void GetBestTimes(string track, int pos, int count, Action<string> callback, bool official)
    {
        var form = new WWWForm();
        form.AddField("request", "get_best_times");
        form.AddField("track", track);
        form.AddField("pos", pos);
        form.AddField("count", count);
        // The flag goes out as "True" or "False", the same as in the other ranking and ghost
        // requests.
        form.AddField("official", official.ToString());

        // Errors have no handler, so on failure the callback is simply not called.
        RequestHandler.SendRequest(form, callback, null);
    }

    public static void GetBestTimesFriends(string track, string playerIds, Action<string> callback, bool official)
    {
        var form = new WWWForm();
        form.AddField("request", "get_best_times_friends");
        form.AddField("track", track);
        form.AddField("ids", playerIds);
        form.AddField("official", official.ToString());
        RequestHandler.SendRequest(form, callback, null);
    }

    public static void GetOwnRanking(string track, Action<string> callback, bool official)
    {
        var form = new WWWForm();
        form.AddField("request", "get_ranking");
        form.AddField("track", track);
        form.AddField("official", official.ToString());
        // Ranking and rating lookups pass one callback for both outcomes, like UploadBestTime.
        RequestHandler.SendRequest(form, callback, callback);
    }

    public static void GetOwnFriendsRanking(string track, string playerIds, Action<string> callback, bool official)
    {
        var form = new WWWForm();
        form.AddField("request", "get_friends_ranking");
        form.AddField("track", track);
        form.AddField("ids", playerIds);
        form.AddField("official", official.ToString());
        RequestHandler.SendRequest(form, callback, callback);
    }

    public static void GetOwnRating(int track, Action<string> callback)
    {
        var form = new WWWForm();
        form.AddField("request", "get_rating_player");
        form.AddField("track", track);
        RequestHandler.SendRequest(form, callback, callback);
    }

    public static void GetRating(int track, Action<string> callback)
    {
        var form = new WWWForm();
        form.AddField("request", "get_rating");
        form.AddField("track", track);
        RequestHandler.SendRequest(form, callback, callback);
    }

    /// <summary>
    /// Fire-and-forget: no reply or error reaches the caller.
    /// </summary>
    public static void RateTrack(int track, int rating, string hash)
    {
        var form = new WWWForm();
        form.AddField("request", "rate_track");
        form.AddField("track", track);
        form.AddField("rating", rating);
        form.AddField("th", hash);

        RequestHandler.SendRequest(form, null, null);
    }

    public static void GetGhost(string track, int player, Action<string> callback, bool official)
    {
        var form = new WWWForm();
        form.AddField("request", "get_ghost");
        form.AddField("player", player);
        form.AddField("track", track);
        form.AddField("official", official.ToString());
        RequestHandler.SendRequest(form, callback, null);
    }

    /// <summary>
    /// ids is forwarded as given; the caller builds the list.
    /// </summary>
    public static void GetDynamicTrackInfos(string ids, Action<string> callback)
    {
        var form = new WWWForm();
        form.AddField("request", "get_track_infos");
        form.AddField("ids", ids);
        RequestHandler.SendRequest(form, callback, null);
    }

    /// <summary>
    /// filter carries one of three things depending on sel: the player id list, the name filter, or
    /// the ASC/DESC direction.
    /// </summary>
    private static void GetTrackIds(ELevelSelectionMethod sel, string filter, int pos, int amount, bool editor)
    {
        var form = new WWWForm();
        form.AddField("request", "get_track_ids");
        form.AddField("sort", GetSelectionMethod(sel));
        form.AddField("pos", pos);
        form.AddField("count", amount);
        form.AddField("editor", editor.ToString());
        // Only one of "players", "name" or "dir" is added, so the server reads the filter by the
        // sort type.
        switch (sel)
        {
            case ELevelSelectionMethod.PLAYER_IDS:
                form.AddField("players", filter);
                break;

            case ELevelSelectionMethod.NAME:
            case ELevelSelectionMethod.PLAYERNAME:
                form.AddField("name", filter);
                break;

            default:
                form.AddField("dir", filter);
                break;
        }

        // Kept so the next listing or upload can cancel this request.
        ReqGuid = RequestHandler.SendRequest(form, OnIdsReceived, null);
    }

    private static void OnIdsReceived(string json)
    {
        var response = Json.Deserialize(json) as List<object>;
        if (response != null)
        {
            // The first list element is the total number of matches, not a track; a value that
            // fails to parse leaves TotalTrackCount at 0.
            int.TryParse(response[0].ToString(), out TotalTrackCount);
            response.RemoveAt(0);
            // A fresh table each time, so ratings from an earlier listing never carry over.
            TrackRatingsAndIds = new Dictionary<int, RatingItem>();
            var serverIds = new List<int>();
            foreach (var o in response)
            {
                try
                {
                    var track = o as Dictionary<string, object>;
                    // TrackId, Rating and RatingCount must arrive as strings; a missing or
                    // non-string value throws, and the catch below skips that entry.
                    int id = int.Parse(track["TrackId"] as string);
                    float rating = float.Parse(track["Rating"] as string, CultureInfo.InvariantCulture);
                    int ratingCount = int.Parse(track["RatingCount"] as string);
                    // Optional fields keep these defaults when absent or unparsable: play count
                    // -1, own time 0, last played null.
                    int plays = -1, time = 0;
                    object playcount;
                    track.TryGetValue("Playcount", out playcount);
                    object myTime;
                    track.TryGetValue("MyTime", out myTime);
                    string lastPlayed = null;
                    object lastPlayedValue;
                    track.TryGetValue("LastPlayed", out lastPlayedValue);
                    if (playcount != null)
                    {
                        int.TryParse(playcount.ToString(), out plays);
                    }
                    if (myTime != null)
                    {
                        int.TryParse(myTime.ToString(), out time);
                    }
                    if (lastPlayedValue != null)
                    {
                        lastPlayed = lastPlayedValue.ToString();
                    }
                    // Ratings are scaled by Config.LEVEL_MAX_RATING, so a rating equal to that
                    // maximum becomes 1 and half of it becomes 0.5. A repeated id overwrites the
                    // earlier entry.
                    TrackRatingsAndIds[id] = new RatingItem { Rating = rating / Config.LEVEL_MAX_RATING, RatingCount = ratingCount, Playcount = plays, MyTime = time, LastPlayed = lastPlayed };
                    // Only tracks missing from the cache are downloaded; cached ones are served as
                    // they are.
                    if (LevelDataManager.GetTrack(ELevelLocation.CACHE, id) == null)
                    {
                        serverIds.Add(id);
                    }
                }
                catch { }
            }

            if (serverIds.Count > 0)
            {
                // For example, ids 12, 40 and 7 are sent as "12,40,7", and TrackDataReceived
                // finishes the listing.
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

    /// <summary>
    /// Public and also overwrites ReqGuid, so a later listing or upload cancels this fetch too.
    /// </summary>
    public static void GetTrackData(string ids, Action<string> callback)
    {
        var form = new WWWForm();
        form.AddField("request", "get_tracks");
        form.AddField("tracks", ids);
        ReqGuid = RequestHandler.SendRequest(form, callback, null);
    }

    /// <summary>
    /// Each reply element becomes three byte arrays (level, info, ghost) at the same index. An
    /// element that fails to parse leaves a null slot, which is still passed to
    /// LevelDataManager.CacheTracks.
    /// </summary>
    public static void CacheTracksFromResponse(string json)
    {
        var response = Json.Deserialize(json) as List<object>;
        if (response != null)
        {
            var trackData = new byte[response.Count][][];
            for (int i = 0; i < response.Count; i++)
            {
                try
                {
                    var entry = response[i] as Dictionary<string, object>;

                    byte[] levelData, infoData, ghostData;

                    GetTrackInfoFromResponse(entry, out levelData, out infoData, out ghostData);

                    trackData[i] = new byte[][] { levelData, infoData, ghostData };
                }
                catch { }
            }
            LevelDataManager.CacheTracks(trackData);
        }
    }

    /// <summary>
    /// Caching comes first because ServeRequestedLevelData looks tracks up by id through
    /// LevelDataManager, not from this reply.
    /// </summary>
    private static void TrackDataReceived(string json)
    {
        CacheTracksFromResponse(json);
        ServeRequestedLevelData();
    }

    /// <summary>
    /// TrackData and MyGhost are read with the indexer and throw if absent. Every other field left
    /// null by TryGetValue throws at its ToString below. Either way the caller's catch drops the
    /// entry.
    /// </summary>
    private static void GetTrackInfoFromResponse(Dictionary<string, object> resp, out byte[] levelData, out byte[] infoData, out byte[] ghostData)
    {
        levelData = Convert.FromBase64String(resp["TrackData"].ToString());

        string ghostDataStr = resp["MyGhost"].ToString();
        // An empty ghost string gives a null ghost rather than an empty array.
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
        object authorTime;
        resp.TryGetValue("AuthorTime", out authorTime);

        int infoVer;
        // For example, InfoVersion "2" or higher gives true, while "1" or text that is not a
        // number gives false; the result selects how GetHash works.
        bool isV2 = int.TryParse(infoVerObj.ToString(), out infoVer) && (infoVer >= 2);

        // The hash is worked out locally from the "level" entry of the zipped track data; no hash
        // field is read from the reply.
        var level = Tools.ReadFromZip(levelData, "level");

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
            AuthorTime = authorTime.ToString(),
            Hash = Tools.GetHash(level, isV2),
        };

        infoData = Tools.ConstructInfoFile(info);
    }

    /// <summary>
    /// Ends every listing path: no ratings (a failed or empty reply) gives an empty array,
    /// otherwise the tracks found for the recorded ids.
    /// </summary>
    private static void ServeRequestedLevelData()
    {
        bool anyTracks = TrackRatingsAndIds != null && TrackRatingsAndIds.Count > 0;
        if (!anyTracks)
        {
            RequestCallback(new LevelData[0]);
        }
        else
        {
            // Ids found in no store come back as null and are dropped on the next line, so the
            // callback can get fewer tracks than ids.
            var tracks = LevelDataManager.GetTracksOfAnyType(TrackRatingsAndIds.Keys.ToArray());
            tracks = tracks.Where(l => l != null).ToArray();
            foreach (var track in tracks)
            {
                if (track != null)
                {
                    // The table is keyed by the same ids that were used for the lookup, so each
                    // returned track has an entry.
                    RatingItem rating = TrackRatingsAndIds[track.Id];
                    track.Rating = rating.Rating;
                    track.RatingCount = rating.RatingCount;
                    track.Playcount = rating.Playcount;
                    track.MyTime = rating.MyTime;
                    DateTime lastPlayed;
                    // Last-played text must match "yyyy-MM-dd HH:mm:ss" exactly and is read as
                    // UTC; null or other text leaves DateTime.MinValue.
                    DateTime.TryParseExact(rating.LastPlayed, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out lastPlayed);
                    track.LastPlayed = lastPlayed;
                }
            }
            if (RequestCallback != null)
            {
                RequestCallback(tracks);
            }
        }
    }
}
