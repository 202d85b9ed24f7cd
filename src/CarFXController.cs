/*
 * Plays a car's engine and fall sounds and draws tire trails, particles and tire sounds that
 * depend on the surface, plus a border highlight and a colour flicker for boosts. Each FixedUpdate
 * reads RealCarMovementController to set the engine pitch and to decide whether the car is
 * braking, drifting or reversing under throttle. While that holds, four clones of a hidden
 * BrakeTrail child ride on the tire transforms, and m_bToggle records that a set is active. When
 * the condition ends, the trails are detached so they stay in the world. OnEnable builds the
 * FXType-to-FXSet dictionary that SetFXTypeColor, StopTireTrails and FixedUpdate read without a
 * null check.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using Random=UnityEngine.Random;

public class CarFXController : MonoBehaviour
{
    [SerializeField]
    private RealCarMovementController m_movementController;

    [SerializeField]
    private Transform m_trTire1;

    [SerializeField]
    private Transform m_trTire2;

    [SerializeField]
    private Transform m_trTire3;

    [SerializeField]
    private Transform m_trTire4;

    [SerializeField]
    private Transform m_trGraphics;

    /// <summary>
    /// One entry per surface type; OnEnable keys them by Type, so two entries with the same Type
    /// make ToDictionary throw.
    /// </summary>
    [SerializeField]
    private FXSet[] m_arrFXSettings;

    [SerializeField]
    private AudioSource m_asEngine;

    [SerializeField]
    private AudioSource m_asFallDown;

    /// <summary>
    /// Type and DIRT colour seen on the previous FixedUpdate; a difference from the current values
    /// restarts the trails with the new look.
    /// </summary>
    private EFXType m_fxTypeLast;
    private Color m_colFXLast;

    public enum EFXType
    {
        NONE = 0,
        STREET,
        DIRT,
        ICE,
        WATER
    }

    /// <summary>
    /// A class, not a struct, so the dictionary holds the same objects as m_arrFXSettings and a
    /// TireTrail colour written by SetFXTypeColor survives OnEnable rebuilding the dictionary.
    /// </summary>
    [Serializable]
    public class FXSet
    {
        public EFXType Type;
        public ParticleSystem ParticleSystem;
        public Color TireTrail;
        public AudioSource SFX;
    }

    private Dictionary<EFXType, FXSet> m_dictFXTypeToSetMapping;

    private Transform m_trThis;

    /// <summary>
    /// Template for the trail clones: the BrakeTrail child, deactivated in Start so only clones
    /// render.
    /// </summary>
    private GameObject m_goBrakeTrailPrefab;

    private TrailRenderer m_trendTire1, m_trendTire2, m_trendTire3, m_trendTire4;

    private AudioSource m_asCurrentTireSFX;

    /// <summary>
    /// True while a trail set is active; also forced true on a surface change so that the same
    /// step's stop branch detaches the current set.
    /// </summary>
    private bool m_bToggle;

    private bool m_bBrakeConditionFullfilled;

    private Renderer m_rendBorderFX;

    private Renderer[] m_arrGraphics;

    public EFXType FXType { get; set; }

    /// <summary>
    /// Only DIRT takes a runtime colour, always at alpha 0.7; FixedUpdate notices the change
    /// through m_colFXLast and starts a fresh trail set in that colour.
    /// </summary>
    public void SetFXTypeColor(EFXType type, Color color)
    {
        if (type != EFXType.DIRT)
        {
            return;
        }
        color.a = 0.7f;
        m_dictFXTypeToSetMapping[type].TireTrail = color;
    }

    void Start()
    {
        // Throws if there is no child named BrakeTrail, since FindChild then gives null.
        m_goBrakeTrailPrefab = transform.FindChild("BrakeTrail").gameObject;
        m_goBrakeTrailPrefab.SetActive(false);
    }

    void OnEnable()
    {
        m_dictFXTypeToSetMapping = m_arrFXSettings.ToDictionary(k => k.Type);

        m_trThis = transform;

        // Particles start only when a trail set starts, so any still playing from a previous
        // enable are stopped here.
        m_dictFXTypeToSetMapping.Values.ToList().ForEach(v =>
        {
            if (v.ParticleSystem != null)
            {
                v.ParticleSystem.Stop();
            }
        });

        if (m_rendBorderFX != null)
        {
            m_rendBorderFX.enabled = false;
        }
    }

    /// <summary>
    /// Restarts the fall sound from its beginning and silences the engine, which FixedUpdate
    /// restarts on its next step if the game is still DRIVING. Expects m_asEngine to be assigned
    /// whenever m_asFallDown is.
    /// </summary>
    public void OnFallDown()
    {
        if (m_asFallDown != null)
        {
            if (m_asEngine.isPlaying)
            {
                m_asEngine.Stop();
            }
            if (m_asFallDown.isPlaying)
            {
                m_asFallDown.Stop();
            }
            if (SoundSystem.Instance != null)
            {
                // Volume is read at play time, so a later change to the SoundSystem volumes only
                // reaches this sound on the next call.
                m_asFallDown.volume = SoundSystem.Instance.SFXVolume * SoundSystem.Instance.MasterVolume;
            }
            m_asFallDown.Play();
        }
    }

    public void StopSFX()
    {
        if (m_asEngine != null && m_asEngine.isPlaying)
        {
            m_asEngine.Stop();
        }
        if (m_asFallDown != null && m_asFallDown.isPlaying)
        {
            m_asFallDown.Stop();
        }

        if (m_dictFXTypeToSetMapping != null)
        {
            m_dictFXTypeToSetMapping.Values.ToList().ForEach(v =>
            {
                if (v.SFX != null && v.SFX.isPlaying)
                {
                    v.SFX.Stop();
                }
            });
        }
    }

    public void StopAllFX()
    {
        StopSFX();

        #region Remove FX Tags
        // Trails detached by earlier StopTireTrails calls are no longer held in these fields; the
        // tag sweep below removes them, since every clone is tagged FX when it spawns.
        if (m_trendTire1 != null)
        {
            Destroy(m_trendTire1.gameObject);
        }

        if (m_trendTire2 != null)
        {
            Destroy(m_trendTire2.gameObject);
        }

        if (m_trendTire3 != null)
        {
            Destroy(m_trendTire3.gameObject);
        }

        if (m_trendTire4 != null)
        {
            Destroy(m_trendTire4.gameObject);
        }
        foreach (var fx in GameObject.FindGameObjectsWithTag("FX"))
        {
            // The explosion clone gets 1.5 s more to play out; every other FX-tagged object in the
            // scene is removed at once.
            if (fx.name == "CarExplodeFX(Clone)")
            {
                Destroy(fx, 1.5f);
            }
            else
            {
                Destroy(fx);
            }
        }
        #endregion

        // Called directly rather than through Invoke so the border disappears now; a hide already
        // pending from ShowBorderFX still fires later but only disables it again.
        stopBorderFXDelayed();

        if (m_dictFXTypeToSetMapping != null)
        {
            m_dictFXTypeToSetMapping.Values.ToList().ForEach(v =>
            {
                if (v.ParticleSystem != null)
                {
                    v.ParticleSystem.Stop();
                }
                if (v.SFX != null && v.SFX.isPlaying)
                {
                    v.SFX.Stop();
                }
            });
        }

        // Forgotten so that StopTireTrails and the next trail start have no previous tire sound to
        // stop.
        m_asCurrentTireSFX = null;
    }

    /// <summary>
    /// Detaches rather than destroys: each trail stops following its tire, keeps the marks it has
    /// drawn and stays in the scene until StopAllFX sweeps the FX tag. Also stops the current tire
    /// sound and every surface's particles.
    /// </summary>
    public void StopTireTrails()
    {
        if (m_trendTire1 != null)
        {
            m_trendTire1.transform.parent = null;
        }

        if (m_trendTire2 != null)
        {
            m_trendTire2.transform.parent = null;
        }

        if (m_trendTire3 != null)
        {
            m_trendTire3.transform.parent = null;
        }

        if (m_trendTire4 != null)
        {
            m_trendTire4.transform.parent = null;
        }

        if (m_asCurrentTireSFX != null)
        {
            m_asCurrentTireSFX.Stop();
        }
        m_dictFXTypeToSetMapping.Values.ToList().ForEach(v =>
        {
            if(v.ParticleSystem != null)
            {
                v.ParticleSystem.Stop();
            }
        });
    }

    /// <summary>
    /// The border object is loaded from Resources on first use and parented at the car's origin.
    /// Showing cancels any pending hide. Hiding waits 0.0667 s, two fixed steps at the 1/30 s step
    /// GameMode sets, so a hide followed quickly by a show never blanks the border.
    /// </summary>
    public void ShowBorderFX(bool show)
    {
        if(m_rendBorderFX == null)
        {
            m_rendBorderFX = (Instantiate(Resources.Load("FX/CarBorderFX")) as GameObject).GetComponent<Renderer>();
            m_rendBorderFX.transform.parent = transform;
            m_rendBorderFX.transform.localPosition = Vector3.zero;
            m_rendBorderFX.enabled = false;
        }
        if (show == true)
        {
            CancelInvoke("stopBorderFXDelayed");
            m_rendBorderFX.enabled = true;
        }
        else
        {
            Invoke("stopBorderFXDelayed", 0.06666667f);
        }
    }

    private void stopBorderFXDelayed()
    {
        if (m_rendBorderFX != null)
        {
            m_rendBorderFX.enabled = false;
        }
    }

    /// <summary>
    /// Repeated calls cancel the running flicker and start a new one-second window, so boosts in a
    /// row extend the effect instead of an older setColorsBack cutting it short. The renderer list
    /// under m_trGraphics is cached on the first call.
    /// </summary>
    public void StartBoostCarFlicker()
    {
        if (m_arrGraphics == null)
        {
            m_arrGraphics = m_trGraphics.GetComponentsInChildren<Renderer>();
        }
        CancelInvoke("setRandomColors");
        CancelInvoke("setColorsBack");
        // Repeats at the fixed-step interval with one random colour per renderer each time; Invoke
        // and InvokeRepeating run on scaled time, so a time scale of 0 holds the flicker.
        InvokeRepeating("setRandomColors", 0f, Time.fixedDeltaTime);
        Invoke("setColorsBack", 1f);
    }

    private void setRandomColors()
    {
        Color col;
        foreach (var g in m_arrGraphics)
        {
            col = new Color(Random.Range(0f,1f),Random.Range(0f,1f),Random.Range(0f,1f),1f);
            // Renderer.material gives each renderer its own material instance, so the colour
            // doesn't spread to others sharing the asset.
            g.material.SetColor("_Color", col);
        }
    }

    private void setColorsBack()
    {
        CancelInvoke("setRandomColors");
        // Every renderer ends gray, whatever colour it had before the flicker.
        var standardColor = Color.gray;
        foreach (var g in m_arrGraphics)
        {
            g.material.SetColor("_Color", standardColor);
        }
    }

    void FixedUpdate()
    {
        // && binds tighter than ||, so in the ConfigControls scene the engine runs even with no
        // GameMode present.
        if(GameMode.Instance != null && GameMode.Instance.GameState == EGameState.DRIVING || Application.loadedLevelName == "ConfigControls")
        {
            if(m_asEngine.isPlaying == false)
            {
                m_asEngine.Play();
            }
            if(m_asEngine.isPlaying == true)
            {
                if (m_movementController.Throttle == true)
                {
                    // Pitch rises linearly with speed: Speed 375 gives 4 × 375 / 750 = 2, and
                    // Speed 187.5 gives 1.
                    m_asEngine.pitch = 4f * m_movementController.Speed / 750f;
                }
                else
                {
                    // Off throttle the pitch eases toward 0.5, closing 1/30 of the gap each step
                    // at the 1/30 s fixed step: from 2 it drops to 1.95 on the first step.
                    m_asEngine.pitch = Mathf.Lerp(m_asEngine.pitch, .5f, Time.fixedDeltaTime);
                }

                if (SoundSystem.Instance != null)
                {
                    m_asEngine.volume = SoundSystem.Instance.MasterVolume * SoundSystem.Instance.SFXVolume;
                }
            }
        }

        // Trail conditions are braking while moving forward, drifting, or throttling while moving
        // backward; the first and last apply only in STANDARD movement.
        m_bBrakeConditionFullfilled = false;
        if (m_movementController.MovementState == RealCarMovementController.EMovementState.STANDARD && m_movementController.MovingForward && m_movementController.Brake)
        {
            m_bBrakeConditionFullfilled = true;
        }

        if (m_movementController.MovementState == RealCarMovementController.EMovementState.DRIFT)
        {
            m_bBrakeConditionFullfilled = true;
        }

        if (m_movementController.MovementState == RealCarMovementController.EMovementState.STANDARD && !m_movementController.MovingForward && m_movementController.Throttle)
        {
            m_bBrakeConditionFullfilled = true;
        }

        // A surface change forces the toggle on and the condition off. The stop branch below then
        // detaches the old set this step, and if the car is still braking, a set in the new
        // surface's colour spawns next step. For example, going from STREET to DIRT mid-skid,
        // StopTireTrails runs this step and four DIRT trails appear on the next.
        if(m_fxTypeLast!=FXType)
        {
            m_fxTypeLast = FXType;

            m_bToggle = true;
            m_bBrakeConditionFullfilled = false;
        }

        // Only the DIRT colour changes at runtime, so only DIRT is compared; this lookup needs a
        // DIRT entry in m_arrFXSettings.
        if (FXType == EFXType.DIRT && m_colFXLast != m_dictFXTypeToSetMapping[FXType].TireTrail)
        {
            m_colFXLast = m_dictFXTypeToSetMapping[FXType].TireTrail;

            m_bToggle = true;
            m_bBrakeConditionFullfilled = false;
        }

        // m_bToggle keeps this to one spawn per continuous skid; NONE surfaces never leave trails.
        if(m_bBrakeConditionFullfilled && !m_bToggle && FXType != EFXType.NONE)
        {
            m_bToggle = true;

            // Clones are placed at the tires but not yet parented, and they stay inactive like
            // their template until activated below.
            m_trendTire1 = (Instantiate(m_goBrakeTrailPrefab, m_trTire1.position, Quaternion.identity) as GameObject).GetComponent<TrailRenderer>();
            m_trendTire2 = (Instantiate(m_goBrakeTrailPrefab, m_trTire2.position, Quaternion.identity) as GameObject).GetComponent<TrailRenderer>();
            m_trendTire3 = (Instantiate(m_goBrakeTrailPrefab, m_trTire3.position, Quaternion.identity) as GameObject).GetComponent<TrailRenderer>();
            m_trendTire4 = (Instantiate(m_goBrakeTrailPrefab, m_trTire4.position, Quaternion.identity) as GameObject).GetComponent<TrailRenderer>();

            m_trendTire1.gameObject.tag = "FX";
            m_trendTire2.gameObject.tag = "FX";
            m_trendTire3.gameObject.tag = "FX";
            m_trendTire4.gameObject.tag = "FX";

            m_trendTire1.material.SetColor("_EmisColor", m_dictFXTypeToSetMapping[FXType].TireTrail);
            m_trendTire2.material.SetColor("_EmisColor", m_dictFXTypeToSetMapping[FXType].TireTrail);
            m_trendTire3.material.SetColor("_EmisColor", m_dictFXTypeToSetMapping[FXType].TireTrail);
            m_trendTire4.material.SetColor("_EmisColor", m_dictFXTypeToSetMapping[FXType].TireTrail);

            // The previous surface's tire sound is stopped before the new one plays, so only one
            // plays from here at a time.
            if (m_dictFXTypeToSetMapping[FXType].SFX != null)
            {
                if (m_asCurrentTireSFX != null && m_asCurrentTireSFX.isPlaying)
                {
                    m_asCurrentTireSFX.Stop();
                }
                m_asCurrentTireSFX = m_dictFXTypeToSetMapping[FXType].SFX;
                if (SoundSystem.Instance != null)
                {
                    m_asCurrentTireSFX.volume = SoundSystem.Instance.MasterVolume * SoundSystem.Instance.SFXVolume;
                }
                m_asCurrentTireSFX.Play();
            }

            m_trendTire1.gameObject.SetActive(true);
            m_trendTire2.gameObject.SetActive(true);
            m_trendTire3.gameObject.SetActive(true);
            m_trendTire4.gameObject.SetActive(true);

            // Parenting comes last, so each trail follows its tire from the current position;
            // StopTireTrails undoes this.
            m_trendTire1.transform.parent = m_trTire1;
            m_trendTire2.transform.parent = m_trTire2;
            m_trendTire3.transform.parent = m_trTire3;
            m_trendTire4.transform.parent = m_trTire4;

            if (m_dictFXTypeToSetMapping[FXType].ParticleSystem != null)
            {
                m_dictFXTypeToSetMapping[FXType].ParticleSystem.Play();
            }
        }
        
        // Runs when the skid ends, or when a surface or colour change forced it above.
        if (!m_bBrakeConditionFullfilled && m_bToggle)
        {
            m_bToggle = false;
            StopTireTrails();
        }
    }
}
