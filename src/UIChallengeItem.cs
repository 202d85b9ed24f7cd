/*
 * Shows one incoming challenge row (player, track, relative date, track time) with a preview image
 * of the track, and opens the scene's UIChallengePopup when pressed. Setup fills the labels and
 * looks the track up locally, official tracks by name and others by ID; a missing non-official
 * track is fetched from the server. All live items share a static list so that only one of them
 * has a track request in flight while the rest retry every half second. Loaded previews fade in,
 * and OnEnable restarts the fade when the item was inactive at load time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIChallengeItem : MonoBehaviour
{
    [SerializeField]
    private UIButton m_btnThis;

    [SerializeField]
    private SpriteText m_stPlayer;

    [SerializeField]
    private SpriteText m_stTrack;

    [SerializeField]
    private SpriteText m_stDate;

    [SerializeField]
    private SpriteText m_stTrackTime;

    [SerializeField]
    private Renderer m_rendTrack;

    private UIChallengePopup m_uiPopup;

    private int m_iConnectedPlayerID;

    private int m_iConnectedTrackID;

    private Action<UIChallengeItem> m_aPlayerChallenged;

    private bool m_bOfficialTrack;

    private PackedSprite m_psImage;

    /// <summary>
    /// Shared by every live item: the first Awake creates it and the last OnDestroy sets it back to
    /// null, and tryGetTrackData scans it to see whether another item holds the request.
    /// </summary>
    private static List<UIChallengeItem> m_liChallengeItems;

    /// <summary>
    /// Track whose preview is shown; setImage compares each new track against it before replacing
    /// the texture.
    /// </summary>
    private LevelData m_ldConnected;

    public int ID
    {
        get
        {
            return this.m_iConnectedPlayerID;
        }
    }

    public int TrackID
    {
        get
        {
            return this.m_iConnectedTrackID;
        }
    }

    public string TrackName
    {
        get
        {
            return this.m_stTrack.Text;
        }
    }

    public bool OfficialTrack
    {
        get
        {
            return this.m_bOfficialTrack;
        }
    }

    /// <summary>
    /// Set when this item sends its track request and cleared by setImage or by an unsuccessful
    /// onTrackLoaded; other items wait while it is true.
    /// </summary>
    public bool IsRequesting { get; private set; }

    private void Awake()
    {
        this.m_psImage = this.m_rendTrack.gameObject.GetComponent<PackedSprite>();
        // Kept invisible until a preview is assigned and faded in.
        this.m_psImage.Color = Color.clear;
        if (UIChallengeItem.m_liChallengeItems == null)
        {
            UIChallengeItem.m_liChallengeItems = new List<UIChallengeItem>();
        }
        UIChallengeItem.m_liChallengeItems.Add(this);
    }

    private void OnEnable()
    {
        // Coroutines cannot start on an inactive object, so a preview set while hidden, or a fade
        // cut off by disabling, is faded in again here.
        if (base.gameObject.activeInHierarchy && this.m_psImage.Color.a != 1f)
        {
            base.StartCoroutine(this.fadeImage());
        }
    }

    private void OnDisable()
    {
        // Stops a pending half-second retry so a disabled item sends no request.
        base.CancelInvoke("tryGetTrackData");
    }

    private void OnDestroy()
    {
        UIChallengeItem.m_liChallengeItems.Remove(this);
        if (UIChallengeItem.m_liChallengeItems.Count == 0)
        {
            UIChallengeItem.m_liChallengeItems = null;
        }
    }

    private void Start()
    {
        // Every item resolves the same popup from the scene, and onItemHit relies on this having
        // run.
        this.m_uiPopup = (UIChallengePopup)UnityEngine.Object.FindObjectOfType(typeof(UIChallengePopup));
    }

    public void Setup(int playerID, string playerName, int trackID, string trackName, string trackTime, DateTime time, bool official)
    {
        this.m_iConnectedPlayerID = playerID;
        this.m_iConnectedTrackID = trackID;
        this.m_bOfficialTrack = official;
        this.m_stPlayer.Text = playerName;
        this.m_stTrack.Text = trackName;
        this.m_stTrackTime.Text = trackTime;
        this.m_stDate.Text = RelativeDateHelper.ToRelativeDate(time);
        LevelData levelData;
        if (official)
        {
            // Official tracks are matched on trackName alone; trackID plays no part for them.
            levelData = (from track in LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL, false)
                         where track.Name == trackName
                         select track).FirstOrDefault<LevelData>();
        }
        else
        {
            levelData = LevelDataManager.GetTrackOfAnyType(trackID);
        }
        if (levelData != null)
        {
            this.setImage(levelData);
        }
        else if (!official)
        {
            this.tryGetTrackData();
        }
        // The button calls the method by its string name, so renaming onItemHit breaks the click.
        this.m_btnThis.scriptWithMethodToInvoke = this;
        this.m_btnThis.methodToInvoke = "onItemHit";
    }

    private void tryGetTrackData()
    {
        // Example: with three items missing data, the first to arrive here finds no other
        // requester and sends; the other two see its flag and reschedule themselves every 0.5 s
        // until it clears.
        if (!(from btn in UIChallengeItem.m_liChallengeItems
              where btn != this && btn.IsRequesting
              select btn).Any<UIChallengeItem>())
        {
            this.IsRequesting = true;
            MapRequests.GetTrackData(this.m_iConnectedTrackID.ToString(), this.onTrackLoaded);
            return;
        }
        // Skipped when this item already has a request out.
        if (!this.IsRequesting)
        {
            base.Invoke("tryGetTrackData", 0.5f);
        }
    }

    private void onTrackLoaded(string json)
    {
        // Stores the response's tracks in the shared cache, then re-reads this item's track from
        // it by ID.
        MapRequests.CacheTracksFromResponse(json);
        LevelData track = LevelDataManager.GetTrackOfAnyType(this.m_iConnectedTrackID);
        if (track != null)
        {
            this.setImage(track);
        }
        else
        {
            // Clearing the flag lets waiting items send their own requests; this item does not try
            // again.
            this.IsRequesting = false;
        }
    }

    private void setImage(LevelData ld)
    {
        this.IsRequesting = false;
        if (ld != null && ld.Preview != null && this.m_rendTrack != null)
        {
            // Replaces the image only when nothing is shown yet or both name and ID differ from
            // the shown track; a track with the same name and a new ID keeps the old preview.
            if (this.m_ldConnected == null || (ld.Name != this.m_ldConnected.Name && ld.Id != this.m_ldConnected.Id))
            {
                this.m_ldConnected = ld;
                this.m_psImage.Color = Color.clear;
                this.m_rendTrack.material.SetTexture("_MainTex", ld.Preview);
                if (base.gameObject.activeInHierarchy)
                {
                    base.StartCoroutine(this.fadeImage());
                }
            }
        }
    }

    private IEnumerator fadeImage()
    {
        // 15 steps of 1/15 (about 0.067) each, one per fixed update; alpha is then set to exactly
        // 1 so rounding cannot leave it just below, which OnEnable would treat as an unfinished
        // fade.
        int ticks = 15;
        float alphaAdd = 1f / ticks;
        Color col = Color.white;
        col.a = 0f;
        this.m_psImage.Color = col;
        while (ticks > 0)
        {
            col.a += alphaAdd;
            this.m_psImage.Color = col;
            ticks--;
            yield return new WaitForFixedUpdate();
        }
        col.a = 1f;
        this.m_psImage.Color = col;
        yield break;
    }

    private void onItemHit()
    {
        // The popup reads ID, TrackID, TrackName and OfficialTrack from this item.
        this.m_uiPopup.ShowPopup(this);
    }
}
