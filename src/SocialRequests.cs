using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MiniJSON;
using UnityEngine;

public class SocialRequests
{
    public static event Action FriendsUpdated;

    public static event Action ChallengesUpdated;

    public static event Action NewFriends;

    public static event Action NewChallenges;

    public static FriendItem[] Friends { get; private set; }

    public static ChallengeItem[] Challenges { get; private set; }

    public static string FriendFilter
    {
        get
        {
            // Lists only players this account follows, comma-separated with no spaces; an empty
            // friends list yields an empty string.
            return string.Join(",", (from fi in Friends where fi.Following select fi.Id.ToString()).ToArray<string>());
        }
    }

    public static string FriendAndSelfFilter
    {
        get
        {
            // The comma is added only when FriendFilter is non-empty, so a player with no follows
            // gets just their own id, not a leading comma.
            return FriendFilter + ((FriendFilter.Length <= 0) ? string.Empty : ",") + IdentityHandler.PlayerId;
        }
    }

    static SocialRequests()
    {
        // Start with empty arrays so the filters and lookups work before the first server reply
        // and never see null.
        Friends = new FriendItem[0];
        Challenges = new ChallengeItem[0];
    }

    public static void UpdateFriends()
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "get_friends");
        RequestHandler.SendRequest(wwwform, new Action<string>(GotFriends), new Action<string>(FailedGettingFriends));
    }

    public static void CheckForSocialUpdates()
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "check_social_updates");
        RequestHandler.SendRequest(wwwform, new Action<string>(SocialUpdatesReceived), null);
    }

    /// <summary>
    /// Counts that are missing or unparsable stay 0, so a malformed reply raises no event and
    /// triggers no refresh.
    /// </summary>
    private static void SocialUpdatesReceived(string json)
    {
        Dictionary<string, object> dictionary = Json.Deserialize(json) as Dictionary<string, object>;
        if (dictionary != null)
        {
            object value;
            object value2;
            int num = 0;
            int num2 = 0;
            if (dictionary.TryGetValue("NewFriends", out value))
            {
                int.TryParse(value.ToString(), out num);
            }
            if (dictionary.TryGetValue("NewChallenges", out value2))
            {
                int.TryParse(value2.ToString(), out num2);
            }
            if (num > 0)
            {
                if (NewFriends != null)
                {
                    NewFriends();
                }
                // The NewFriends event fires before the refresh, so listeners see the old Friends
                // array; wait for FriendsUpdated to see the new list.
                UpdateFriends();
            }
            if (num2 > 0)
            {
                if (NewChallenges != null)
                {
                    NewChallenges();
                }
                UpdateChallenges();
            }
        }
    }

    public static bool Following(int id)
    {
        return Friends.Any((FriendItem fi) => fi.Id == id && fi.Following);
    }

    public static bool FollowedBy(int id)
    {
        return Friends.Any((FriendItem fi) => fi.Id == id && fi.Followed);
    }

    public static bool IsMutualFriend(int id)
    {
        return Friends.Any((FriendItem fi) => fi.Id == id && fi.Followed && fi.Following);
    }

    public static void MakeFriend(int playerId)
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "make_friend");
        wwwform.AddField("player", playerId);
        RequestHandler.SendRequest(wwwform, new Action<string>(FriendsChanged), null);
    }

    public static void Unfriend(int playerId)
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "cancel_friendship");
        wwwform.AddField("player", playerId);
        RequestHandler.SendRequest(wwwform, new Action<string>(FriendsChanged), null);
    }

    public static void BlockPlayer(int playerId)
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "block_player");
        wwwform.AddField("player", playerId);
        RequestHandler.SendRequest(wwwform, new Action<string>(FriendsChanged), null);
    }

    /// <summary>
    /// Only refreshes the list; it never calls SynchronizeFriends.
    /// </summary>
    public static void TrySynchronizeFriends()
    {
        UpdateFriends();
    }

    public static void SynchronizeFriends(string[] arrIdents)
    {
        string value = string.Join(",", arrIdents);
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "synchronize_friends");
        wwwform.AddField("idents", value);
        // Success and failure both go to FriendsChanged, so the list is refreshed even when the
        // sync request fails.
        RequestHandler.SendRequest(wwwform, new Action<string>(FriendsChanged), new Action<string>(FriendsChanged));
    }

    private static void FailedGettingIOSFriends(string error)
    {
        UpdateFriends();
    }

    public static void SearchForPlayers(string name, Action<string> callback, Action<string> errorCallback)
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "search_players");
        wwwform.AddField("name", name);
        RequestHandler.SendRequest(wwwform, callback, errorCallback);
    }

    public static void UpdateChallenges()
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "get_challenges");
        RequestHandler.SendRequest(wwwform, new Action<string>(GotChallenges), new Action<string>(FailedGettingChallenges));
    }

    public static void DeclineChallenge(int player, string track, bool official)
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "delete_challenge");
        wwwform.AddField("player", player);
        wwwform.AddField("track", track);
        wwwform.AddField("official", official.ToString());
        RequestHandler.SendRequest(wwwform, new Action<string>(ChallengesChanged), null);
    }

    public static void IssueChallenge(int player, string track, string trackHash, bool official, double time, string ghost, Action<string> callback)
    {
        // The caller passes milliseconds, and the server gets seconds with nine decimals, e.g.
        // 83456 ms becomes "83.456000000".
        time /= 1000.0;
        // Formatted with the invariant culture (a dot in every locale); the same string is hashed
        // into "tc".
        string arg = string.Format(CultureInfo.InvariantCulture, "{0:F9}", time);
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "issue_challenge");
        wwwform.AddField("player", player);
        wwwform.AddField("track", track);
        wwwform.AddField("th", trackHash);
        wwwform.AddField("official", official.ToString());
        wwwform.AddField("time", arg);
        wwwform.AddField("tc", Tools.ComputeTimeHash(track, arg, trackHash));
        wwwform.AddField("ghost", ghost);
        // The caller's callback runs first, then ChallengesChanged refreshes the list; the
        // combined delegate is also used as the error handler, so the refresh happens even on
        // failure.
        callback = (Action<string>)Delegate.Combine(callback, new Action<string>(ChallengesChanged));
        RequestHandler.SendRequest(wwwform, callback, callback);
    }

    public static void GetChallengeGhost(int player, string track, bool official, Action<string> callback)
    {
        WWWForm wwwform = new WWWForm();
        wwwform.AddField("request", "get_challenge_ghost");
        wwwform.AddField("player", player);
        wwwform.AddField("track", track);
        wwwform.AddField("official", official.ToString());
        // One callback serves both outcomes, so it receives either the ghost data or an error
        // string and must tell them apart itself.
        RequestHandler.SendRequest(wwwform, callback, callback);
    }

    private static void ChallengesChanged(string response)
    {
        UpdateChallenges();
    }

    /// <summary>
    /// A record missing a field or holding an unparsable number is skipped silently, and the rest
    /// are kept. A non-list reply empties Challenges.
    /// </summary>
    private static void GotChallenges(string json)
    {
        List<object> list = Json.Deserialize(json) as List<object>;
        List<ChallengeItem> list2 = new List<ChallengeItem>();
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                try
                {
                    Dictionary<string, object> dictionary = list[i] as Dictionary<string, object>;
                    int player = int.Parse(dictionary["PlayerId"] as string);
                    int track = int.Parse(dictionary["TrackId"] as string);
                    string trackName = dictionary["TrackName"] as string;
                    string playerName = dictionary["PlayerName"] as string;
                    string text = dictionary["ChallengeTime"] as string;
                    double timeToBeat = double.Parse(dictionary["TrackTime"] as string, CultureInfo.InvariantCulture);
                    string text2 = dictionary["Official"] as string;
                    DateTime changllengeTime = DateTime.MinValue;
                    // If the date cannot be parsed, ChallengeTime stays DateTime.MinValue; parsed
                    // values are read as UTC.
                    DateTime.TryParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out changllengeTime);
                    ChallengeItem item = new ChallengeItem
                    {
                        Challenger = player,
                        Track = track,
                        TrackName = trackName,
                        PlayerName = playerName,
                        ChallengeTime = changllengeTime,
                        TimeToBeat = timeToBeat,
                        OfficialTrack = (text2 == "1")
                    };
                    list2.Add(item);
                }
                catch
                {
                }
            }
        }
        // The whole array is replaced, never merged, so challenges missing from this reply
        // disappear.
        Challenges = list2.ToArray();
        if (ChallengesUpdated != null)
        {
            ChallengesUpdated();
        }
    }

    private static void FailedGettingChallenges(string error)
    {
        Debug.LogWarning("Error getting challenges: " + error);
    }

    private static void FriendsChanged(string response)
    {
        UpdateFriends();
    }

    /// <summary>
    /// Same rules as GotChallenges: bad records are dropped, and a non-list reply clears Friends
    /// before FriendsUpdated fires.
    /// </summary>
    private static void GotFriends(string json)
    {
        List<object> list = Json.Deserialize(json) as List<object>;
        List<FriendItem> list2 = new List<FriendItem>();
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                try
                {
                    Dictionary<string, object> dictionary = list[i] as Dictionary<string, object>;
                    int id = int.Parse(dictionary["PlayerId"] as string);
                    string name = dictionary["PlayerName"] as string;
                    // Only the exact string "1" counts as true; numeric JSON values fail the
                    // string cast and read as false.
                    bool following = dictionary["Following"] as string == "1";
                    bool followed = dictionary["Followed"] as string == "1";
                    FriendItem item = new FriendItem
                    {
                        Id = id,
                        Name = name,
                        Following = following,
                        Followed = followed
                    };
                    list2.Add(item);
                }
                catch
                {
                }
            }
        }
        Friends = list2.ToArray();
        if (FriendsUpdated != null)
        {
            FriendsUpdated();
        }
    }

    private static void FailedGettingFriends(string error)
    {
        Debug.LogWarning("Error getting friends: " + error);
    }
}
