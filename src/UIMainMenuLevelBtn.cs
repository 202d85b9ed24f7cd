/*
 * A main-menu tile for one level list, such as official, newest or best rated. It shows a preview
 * from that list and, when pressed, opens the level selection panel on it. Official, search and
 * editor tiles pick their level from local data at once. Server lists request a track and fade its
 * preview in when the reply arrives. All tiles share a static list so that server tiles request
 * one at a time; a waiting tile retries every half second. On re-enable, a tile that already shows
 * a preview refetches only after 30 seconds of real time.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class UIMainMenuLevelBtn : MonoBehaviour {
    public enum ELevelSort { OFFICIAL, NEWEST, BEST_RATED, MOST_PLAYED, FRIENDS, DATE_PLAYED, SELF_PUBLISHED, SEARCH, EDITOR }

    private const float UPDATE_INTERVAL = 30;

    [SerializeField] private ELevelSort m_levelSort;
    [SerializeField] private UIButton m_btnTrackSelection;
    [SerializeField] private Renderer m_rendImage;
    [SerializeField] private UIPanelManager m_pmMain;
    [SerializeField] private SpriteText m_stLevelSelectionHeader;
    [SerializeField] private UILevelSearchbox m_searchBox;

    private UILevelContainerController m_levelContainerController;

    /// <summary>
    /// Shared by all tiles: the first Awake creates it, and the last OnDestroy sets it back to
    /// null.
    /// </summary>
    private static List<UIMainMenuLevelBtn> m_liButtons;
    /// <summary>
    /// Set from updateImage until setImage runs or a server reply brings no track. Other server
    /// tiles hold off while any tile has it set.
    /// </summary>
    public bool IsRequesting { get; private set; }

    private LevelData m_ldConnected;
    /// <summary>
    /// -1 means never updated, which forces the next tryGetImage to fetch.
    /// </summary>
    private float m_fLastUpdated = -1;
    private PackedSprite m_psImage;

    void Awake() {
        m_levelContainerController = FindObjectOfType(typeof(UILevelContainerController)) as UILevelContainerController;
        if (m_liButtons == null) { m_liButtons = new List<UIMainMenuLevelBtn>(); }
        m_psImage = m_rendImage.gameObject.GetComponent<PackedSprite>();
        // Starts transparent; an alpha of zero later means no preview has been shown.
        m_psImage.Color = Color.clear;
        m_liButtons.Add(this);
    }

    private void Start() {
        // The editor tile responds to presses only in the LevelEditor scene; all other tiles
        // always respond.
        if (m_levelSort != ELevelSort.EDITOR || Application.loadedLevelName == "LevelEditor") {
            m_btnTrackSelection.scriptWithMethodToInvoke = this;
            m_btnTrackSelection.methodToInvoke = "onTrackSelect";
        }
    }

    void OnEnable() {
        // A disable stops any running fade, so a tile that had begun showing an image is made
        // fully opaque again.
        if (m_psImage.Color.a > 0) { m_psImage.Color = Color.white; }
        tryGetImage();
    }

    void OnDisable() {
        CancelInvoke("tryGetImage");
    }

    void OnDestroy() {
        m_liButtons.Remove(this);
        if (m_liButtons.Count == 0) { m_liButtons = null; }
        if (m_ldConnected != null) { m_ldConnected.DumpPreview(); }
    }

    private void tryGetImage() {
        // With no visible image, the timer and request flag are cleared so that a fresh attempt is
        // allowed.
        if (m_psImage.Color.a == 0) {
            m_fLastUpdated = -1;
            IsRequesting = false;
        }
        // Example: last update at 100 s real time. Re-enabled at 125 s, nothing happens; at 131 s,
        // the preview is fetched again.
        if (m_fLastUpdated == -1 || (Time.realtimeSinceStartup - m_fLastUpdated > UPDATE_INTERVAL)) {
            // Editor and official tiles read local data and never wait. Other tiles fetch only
            // when no other tile is requesting; otherwise they retry in half a second, unless this
            // tile is already mid-request.
            if (m_levelSort == ELevelSort.EDITOR || m_levelSort == ELevelSort.OFFICIAL || !m_liButtons.Any(btn => btn != this && btn.IsRequesting)) {
                updateImage();
            } else if (!IsRequesting) {
                Invoke("tryGetImage", 0.5f);
            }
        }
    }

    private void updateImage() {
        m_fLastUpdated = Time.realtimeSinceStartup;
        IsRequesting = true;
        LevelData[] lds;
        List<LevelData> liLevelData = LevelDataManager.GetLevelData(ELevelLocation.CACHE).ToList();
        ELevelSelectionMethod selectionMethod = ELevelSelectionMethod.NAME;
        EOrder order = EOrder.DESCENDING;
        string filter = string.Empty;
        // In the editor scene the server query uses the edit filter, except for self-published
        // levels.
        bool editFilter = Application.loadedLevelName == "LevelEditor";
        switch (m_levelSort) {
            case ELevelSort.OFFICIAL:
                IsRequesting = false;
                lds = LevelDataManager.GetLevelData(ELevelLocation.OFFICIAL);
                LevelData lastUnlocked = lds != null ? lds.LastOrDefault(l => l.Unlocked) : null;
                if (lastUnlocked != null) {
                    // Shows the last unlocked official level.
                    setImage(lastUnlocked);
                } else {
                    m_psImage.Color = Color.clear;
                }
                return;
            case ELevelSort.NEWEST:
                selectionMethod = ELevelSelectionMethod.DATE;
                break;
            case ELevelSort.BEST_RATED:
                selectionMethod = ELevelSelectionMethod.RATING;
                break;
            case ELevelSort.MOST_PLAYED:
                selectionMethod = ELevelSelectionMethod.PLAYCOUNT;
                break;
            case ELevelSort.FRIENDS:
                selectionMethod = ELevelSelectionMethod.PLAYER_IDS;
                filter = SocialRequests.FriendFilter;
                break;
            case ELevelSort.DATE_PLAYED:
                selectionMethod = ELevelSelectionMethod.DATE_PLAYED;
                break;
            case ELevelSort.SELF_PUBLISHED:
                selectionMethod = ELevelSelectionMethod.PLAYER_IDS;
                filter = IdentityHandler.PlayerId.ToString();
                editFilter = false;
                break;
            case ELevelSort.SEARCH:
                IsRequesting = false;
                if (liLevelData != null && liLevelData.Count > 0) {
                    setImage(liLevelData[Random.Range(0, liLevelData.Count - 1)]);
                } else {
                    m_psImage.Color = Color.clear;
                }
                return;
            case ELevelSort.EDITOR:
                IsRequesting = false;
                lds = LevelDataManager.GetLevelData(ELevelLocation.EDITOR);
                if (lds != null && lds.Length > 0) {
                    // Newest creation date first, so the most recently created editor level is
                    // shown.
                    lds = lds.OrderByDescending(l => l.GetCreationDate()).ToArray();
                    setImage(lds[0]);
                } else {
                    m_psImage.Color = Color.clear;
                }
                return;
        }

        // Filter-style methods pass the filter string to GetTracksFiltered; sorting methods go to
        // GetTracksOrdered in descending order. onTrackLoaded uses only the first track returned.
        if (selectionMethod == ELevelSelectionMethod.PLAYER_IDS || selectionMethod == ELevelSelectionMethod.PLAYERNAME || selectionMethod == ELevelSelectionMethod.NAME) {
            MapRequests.GetTracksFiltered(selectionMethod, filter, 0, 1, onTrackLoaded, editFilter);
        } else {
            MapRequests.GetTracksOrdered(selectionMethod, order, 0, 1, onTrackLoaded);
        }
    }

    private void onTrackLoaded(LevelData[] tracks) {
        if (tracks != null && tracks.Length > 0) {
            setImage(tracks[0]);
        } else {
            IsRequesting = false;
        }
    }

    private void setImage(LevelData ld) {
        IsRequesting = false;
        // The texture is swapped only if the level differs from the one shown in both name and id.
        // A match on either keeps the current image and skips the fade.
        if (m_ldConnected == null || (ld.Name != m_ldConnected.Name && ld.Id != m_ldConnected.Id)) {
            m_psImage.Color = Color.clear;
            m_ldConnected = ld;
            m_rendImage.material.SetTexture("_MainTex", ld.Preview);

            // When the tile is inactive no fade runs and the image stays clear. The next OnEnable
            // then treats the tile as empty and fetches again.
            if (gameObject.activeInHierarchy) {
                StartCoroutine(fadeImage());
            }
        }
    }

    private IEnumerator fadeImage() {
        // Fades from clear to white over 15 fixed-update steps of 1/15 alpha each. Alpha is then
        // set to exactly 1 to absorb float drift.
        int ticks = 15;
        float alphaAdd = 1.0f / ticks;
        Color col = Color.white;
        col.a = 0.0f;
        m_psImage.Color = col;

        while (ticks > 0) {
            ticks--;
            col.a += alphaAdd;
            m_psImage.Color = col;
            yield return new WaitForFixedUpdate();
        }
        
        col.a = 1.0f;
        m_psImage.Color = col;
    }

    private void onTrackSelect() {
        if (m_pmMain != null) {
            m_pmMain.BringIn(1);
        }
        bool editor = Application.loadedLevelName == "LevelEditor";
        bool showLevelContainer = true;
        // The header key defaults to MENU_DRIVE_LVL_OFFICIAL. Each case changes the suffix, and
        // some also change the prefix; for example, friends gives MENU_EDITOR_LVL_FRIENDS.
        string strPrefix = "MENU_DRIVE_LVL_";
        string strSuffix = "OFFICIAL";
        // The search box is hidden first, and only the search case shows it again; that case
        // requires m_searchBox to be assigned.
        if (m_searchBox != null) { m_searchBox.Enable(false); }

        m_levelContainerController.EditFilter = editor;

        switch (m_levelSort) {
            case ELevelSort.OFFICIAL:
                strSuffix = "OFFICIAL";
                m_levelContainerController.LevelLocation = UILevelContainerController.ELevelType.OFFICIAL;
                break;
            case ELevelSort.DATE_PLAYED:
                strSuffix = "LOCAL";
                m_levelContainerController.SetCommunity(ELevelSelectionMethod.DATE_PLAYED, EOrder.DESCENDING);
                break;
            case ELevelSort.MOST_PLAYED:
                strSuffix = "MOST_PLAYED";
                m_levelContainerController.SetCommunity(ELevelSelectionMethod.PLAYCOUNT, EOrder.DESCENDING);
                break;
            case ELevelSort.NEWEST:
                strSuffix = "NEWEST";
                m_levelContainerController.SetCommunity(ELevelSelectionMethod.DATE, EOrder.DESCENDING);
                break;
            case ELevelSort.BEST_RATED:
                strSuffix = "BEST_RATED";
                m_levelContainerController.SetCommunity(ELevelSelectionMethod.RATING, EOrder.DESCENDING);
                break;
            case ELevelSort.SELF_PUBLISHED:
                strSuffix = "SELF_CREATED";
                m_levelContainerController.SetCommunity(ELevelSelectionMethod.PLAYER_IDS, IdentityHandler.PlayerId.ToString());
                break;
            case ELevelSort.SEARCH:
                showLevelContainer = false;
                m_searchBox.Enable(true);
                strSuffix = "SEARCH";
                break;
            case ELevelSort.FRIENDS:
                strPrefix = "MENU_EDITOR_LVL_";
                strSuffix = "FRIENDS";
                m_levelContainerController.SetCommunity(ELevelSelectionMethod.PLAYER_IDS, SocialRequests.FriendFilter);
                break;
            case ELevelSort.EDITOR:
                // Outside the editor scene, this case leaves the container's list as it is and
                // keeps the official header.
                if (editor) {
                    strPrefix = "MENU_EDITOR_LVL_";
                    strSuffix = "OWN";
                    m_levelContainerController.LevelLocation = UILevelContainerController.ELevelType.EDITOR;
                }
                break;
        }

        m_levelContainerController.gameObject.SetActive(showLevelContainer);
        m_stLevelSelectionHeader.Text = Localization.GetLocalizationItem(strPrefix + strSuffix).Text;
    }
}
