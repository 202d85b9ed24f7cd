/*
 * Keeps static cached arrays of friends and challenges in step with the server. Requests that
 * change friendships route their reply to FriendsChanged, and challenge requests route theirs to
 * ChallengesChanged. Each of these simply refetches the whole list. GotFriends and GotChallenges
 * rebuild their array from scratch, skipping malformed records, and then raise FriendsUpdated or
 * ChallengesUpdated. CheckForSocialUpdates polls for new counts and triggers the same refetches.
 * The static constructor sets both arrays to empty, so readers never see null.
 */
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
            // Comma-separated ids of players with Following set. For friends 4 (following) and 9
            // (not following) this gives "4", and an empty list gives "".
            return string.Join(",", (from fi in Friends where fi.Following select fi.Id.ToString()).ToArray<string>());
        }
    }

    public static string FriendAndSelfFilter
    {
        get
        {
            // Adds the player's own id with a separating comma only when the friend part is
            // non-empty. With PlayerId 12 this gives "4,12", or just "12".
            return FriendFilter + ((FriendFilter.Length <= 0) ? string.Empty : ",") + IdentityHandler.PlayerId;
        }
    }

    static SocialRequests()
    {
        Friends = new FriendItem[0];
        Challenges = new ChallengeItem[0];
    }

    public static void UpdateFriends()
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "get_friends");
        RequestHandler.SendRequest(form, GotFriends, FailedGettingFriends);
    }

    public static void CheckForSocialUpdates()
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "check_social_updates");
        // The null error callback means a failed poll is silently ignored.
        RequestHandler.SendRequest(form, SocialUpdatesReceived, null);
    }

    private static void SocialUpdatesReceived(string json)
    {
        Dictionary<string, object> updates = Json.Deserialize(json) as Dictionary<string, object>;
        if (updates != null)
        {
            object friendsValue;
            object challengesValue;
            int newFriends = 0;
            int newChallenges = 0;
            // A missing or unparseable count stays 0, so that kind of update is skipped.
            if (updates.TryGetValue("NewFriends", out friendsValue))
            {
                int.TryParse(friendsValue.ToString(), out newFriends);
            }
            if (updates.TryGetValue("NewChallenges", out challengesValue))
            {
                int.TryParse(challengesValue.ToString(), out newChallenges);
            }
            if (newFriends > 0)
            {
                if (NewFriends != null)
                {
                    // The "new" events fire before the refetch completes, so handlers still see
                    // the old arrays; the refreshed data arrives later with FriendsUpdated or
                    // ChallengesUpdated.
                    NewFriends();
                }
                UpdateFriends();
            }
            if (newChallenges > 0)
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
        // Linear scan of the cached array; an id that isn't listed gives false.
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
        WWWForm form = new WWWForm();
        form.AddField("request", "make_friend");
        form.AddField("player", playerId);
        RequestHandler.SendRequest(form, FriendsChanged, null);
    }

    public static void Unfriend(int playerId)
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "cancel_friendship");
        form.AddField("player", playerId);
        RequestHandler.SendRequest(form, FriendsChanged, null);
    }

    public static void BlockPlayer(int playerId)
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "block_player");
        form.AddField("player", playerId);
        RequestHandler.SendRequest(form, FriendsChanged, null);
    }

    public static void TrySynchronizeFriends()
    {
        UpdateFriends();
    }

    public static void SynchronizeFriends(string[] arrIdents)
    {
        string idents = string.Join(",", arrIdents);
        WWWForm form = new WWWForm();
        form.AddField("request", "synchronize_friends");
        form.AddField("idents", idents);
        // Both success and error go to FriendsChanged, so the friend list is refetched whatever
        // the outcome.
        RequestHandler.SendRequest(form, FriendsChanged, FriendsChanged);
    }

    private static void FailedGettingIOSFriends(string error)
    {
        // Whatever the error, falls back to fetching the plain friend list.
        UpdateFriends();
    }

    public static void SearchForPlayers(string name, Action<string> callback, Action<string> errorCallback)
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "search_players");
        form.AddField("name", name);
        // The caller's callbacks receive the raw response text; nothing is parsed or cached here.
        RequestHandler.SendRequest(form, callback, errorCallback);
    }

    public static void UpdateChallenges()
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "get_challenges");
        RequestHandler.SendRequest(form, GotChallenges, FailedGettingChallenges);
    }

    public static void DeclineChallenge(int player, string track, bool official)
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "delete_challenge");
        form.AddField("player", player);
        form.AddField("track", track);
        form.AddField("official", official.ToString());
        RequestHandler.SendRequest(form, ChallengesChanged, null);
    }

    public static void IssueChallenge(int player, string track, string trackHash, bool official, double time, string ghost, Action<string> callback)
    {
        // The input is in milliseconds: 83456 becomes 83.456, which is sent as "83.456000000".
        time /= 1000.0;
        // Formatted with the invariant culture (a dot in every locale); the same string is hashed
        // into "tc".
        string seconds = string.Format(CultureInfo.InvariantCulture, "{0:F9}", time);
        WWWForm form = new WWWForm();
        form.AddField("request", "issue_challenge");
        form.AddField("player", player);
        form.AddField("track", track);
        form.AddField("th", trackHash);
        form.AddField("official", official.ToString());
        form.AddField("time", seconds);
        form.AddField("tc", Tools.ComputeTimeHash(track, seconds, trackHash));
        form.AddField("ghost", ghost);
        // The caller's callback runs first and ChallengesChanged runs second. If callback is null,
        // only the refresh runs. The combined delegate handles both success and error, so the
        // challenge list is refetched either way.
        callback = (Action<string>)Delegate.Combine(callback, new Action<string>(ChallengesChanged));
        RequestHandler.SendRequest(form, callback, callback);
    }

    public static void GetChallengeGhost(int player, string track, bool official, Action<string> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("request", "get_challenge_ghost");
        form.AddField("player", player);
        form.AddField("track", track);
        form.AddField("official", official.ToString());
        // The same callback gets the reply or the error text, so the caller must tell them apart
        // by content.
        RequestHandler.SendRequest(form, callback, callback);
    }

    private static void ChallengesChanged(string response)
    {
        UpdateChallenges();
    }

    private static void GotChallenges(string json)
    {
        List<object> records = Json.Deserialize(json) as List<object>;
        List<ChallengeItem> challenges = new List<ChallengeItem>();
        if (records != null)
        {
            for (int i = 0; i < records.Count; i++)
            {
                try
                {
                    Dictionary<string, object> record = records[i] as Dictionary<string, object>;
                    // Every field is read as a string. A missing key throws KeyNotFoundException,
                    // and a non-string value makes int.Parse or double.Parse throw; either way the
                    // catch below skips just that record.
                    int player = int.Parse(record["PlayerId"] as string);
                    int track = int.Parse(record["TrackId"] as string);
                    string trackName = record["TrackName"] as string;
                    string playerName = record["PlayerName"] as string;
                    string challengeTimeText = record["ChallengeTime"] as string;
                    double timeToBeat = double.Parse(record["TrackTime"] as string, CultureInfo.InvariantCulture);
                    string official = record["Official"] as string;
                    DateTime challengeTime = DateTime.MinValue;
                    // On a parse failure challengeTime stays DateTime.MinValue. AssumeUniversal
                    // reads the text as UTC, and the result is converted to local time.
                    DateTime.TryParseExact(challengeTimeText, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out challengeTime);
                    ChallengeItem item = new ChallengeItem
                    {
                        Challenger = player,
                        Track = track,
                        TrackName = trackName,
                        PlayerName = playerName,
                        ChallengeTime = challengeTime,
                        TimeToBeat = timeToBeat,
                        OfficialTrack = (official == "1")
                    };
                    challenges.Add(item);
                }
                catch
                {
                }
            }
        }
        // A reply that isn't a JSON array still replaces the cached challenges with an empty array
        // and raises the event.
        Challenges = challenges.ToArray();
        if (ChallengesUpdated != null)
        {
            ChallengesUpdated();
        }
    }

    private static void FailedGettingChallenges(string error)
    {
        // Only logs; the cached array and its event are left untouched.
        Debug.LogWarning("Error getting challenges: " + error);
    }

    private static void FriendsChanged(string response)
    {
        UpdateFriends();
    }

    private static void GotFriends(string json)
    {
        List<object> records = Json.Deserialize(json) as List<object>;
        List<FriendItem> friends = new List<FriendItem>();
        if (records != null)
        {
            for (int i = 0; i < records.Count; i++)
            {
                try
                {
                    Dictionary<string, object> record = records[i] as Dictionary<string, object>;
                    int id = int.Parse(record["PlayerId"] as string);
                    string name = record["PlayerName"] as string;
                    // Only the exact string "1" counts as true; any other value, or one that isn't
                    // a string, gives false.
                    bool following = record["Following"] as string == "1";
                    bool followed = record["Followed"] as string == "1";
                    FriendItem item = new FriendItem
                    {
                        Id = id,
                        Name = name,
                        Following = following,
                        Followed = followed
                    };
                    friends.Add(item);
                }
                catch
                {
                }
            }
        }
        // As with challenges, an unparseable reply empties the cached friend list before
        // FriendsUpdated fires.
        Friends = friends.ToArray();
        if (FriendsUpdated != null)
        {
            FriendsUpdated();
        }
    }

    private static void FailedGettingFriends(string error)
    {
        // Only logs; Friends keeps its previous contents and no event fires.
        Debug.LogWarning("Error getting friends: " + error);
    }
}
