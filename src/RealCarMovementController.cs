/*
 * Drives a top-down car each fixed step from a throttle flag, a brake flag and a steering axis. It
 * sums simple forces into a velocity and moves the transform directly. FixedUpdate takes input
 * from the first input controller that reports any, or from values set manually. handleSteering
 * then turns the car and builds a unit heading vector, and handleThrottle adds traction, drag,
 * friction and any queued external force into velocity and position. A STANDARD/DRIFT state
 * decides whether velocity snaps to the heading or eases toward it: braking against the motion
 * shortly before steering enters DRIFT, and a small sideslip ends it. Collision callbacks restore
 * the previous position, shake the camera and queue or reshape motion.
 */
using System;
using UnityEngine;

public class RealCarMovementController : MonoBehaviour
{
    public enum EInputType
    {
        KEYBOARD = 0,
        GAMEPAD,
        TOUCH
    }

    public enum EMovementState
    {
        NONE = 0,
        STANDARD,
        DRIFT
    }

    /// <summary>
    /// Tuning values are nullable so an instance can act as a partial patch, where null means "keep
    /// the current value". Fields the movement code reads with .Value must be non-null in the
    /// active settings, since .Value on an empty nullable throws.
    /// </summary>
    public class CarSettings
    {
        public float? FThrottleForceMulti = 36000f,
            FBrakeForceMulti = 30000f,
            FBackwardsForceMulti = 32000f,
            FMass = 250f,
            FStopSpeed = 4f,
            FMaxSteeringAngleSpeed = 150f,
            FMaxSteeringAngleLowSpeed = 30f,
            FMaxSteeringAngleHighSpeedStandard = 8f,
            FMaxSteeringAngleHighSpeedDrift = 12f,
            FWheelBase = 6f,
            FAerodynamicDrag = 0.4257f,
            FFriction = 60f,
            FCorneringStiffness = 0.2f,
            FSteeringSpeed = 15f,
            FSlipAngleSnap = 2.5f,
            FAngularVelocitySpeed = 2f,
            FBrakeToDriftTimeThreshold = 0.5f,
            FMinDriftSpeed = 50f;

        public CarSettings()
        {
        }

        /// <summary>
        /// Copies every field into a separate instance; used to snapshot the settings the car
        /// started with.
        /// </summary>
        public CarSettings(CarSettings car)
        {
            FAerodynamicDrag = car.FAerodynamicDrag;
            FAngularVelocitySpeed = car.FAngularVelocitySpeed;
            FBrakeForceMulti = car.FBrakeForceMulti;
            FBrakeToDriftTimeThreshold = car.FBrakeToDriftTimeThreshold;
            FCorneringStiffness = car.FCorneringStiffness;
            FFriction = car.FFriction;
            FMass = car.FMass;
            FMaxSteeringAngleHighSpeedDrift = car.FMaxSteeringAngleHighSpeedDrift;
            FMaxSteeringAngleHighSpeedStandard = car.FMaxSteeringAngleHighSpeedStandard;
            FMaxSteeringAngleLowSpeed = car.FMaxSteeringAngleLowSpeed;
            FMaxSteeringAngleSpeed = car.FMaxSteeringAngleSpeed;
            FSlipAngleSnap = car.FSlipAngleSnap;
            FSteeringSpeed = car.FSteeringSpeed;
            FStopSpeed = car.FStopSpeed;
            FThrottleForceMulti = car.FThrottleForceMulti;
            FWheelBase = car.FWheelBase;
            FBackwardsForceMulti = car.FBackwardsForceMulti;
            FMinDriftSpeed = car.FMinDriftSpeed;
        }
        /// <summary>
        /// With true, every field starts null, giving a blank patch in which only the fields
        /// assigned afterwards take effect in OverrideSettings; with false the defaults stay.
        /// </summary>
        public CarSettings(bool initNull)
        {
            if (initNull) {
                FAerodynamicDrag=null;
                FAngularVelocitySpeed=null;
                FBrakeForceMulti=null;
                FBrakeToDriftTimeThreshold=null;
                FCorneringStiffness=null;
                FFriction=null;
                FMass=null;
                FMaxSteeringAngleHighSpeedDrift=null;
                FMaxSteeringAngleHighSpeedStandard=null;
                FMaxSteeringAngleLowSpeed=null;
                FMaxSteeringAngleSpeed=null;
                FSlipAngleSnap=null;
                FSteeringSpeed=null;
                FStopSpeed=null;
                FThrottleForceMulti=null;
                FWheelBase=null;
                FBackwardsForceMulti=null;
                FMinDriftSpeed=null;
            }
        }
        /// <summary>
        /// Merges field by field: non-null values in newSettings replace ours, and nulls keep what
        /// we have. For example, a patch made with CarSettings(true) and FMass = 400 changes only
        /// the mass and leaves FFriction at 60.
        /// </summary>
        public void OverrideSettings(CarSettings newSettings)
        {
            FAerodynamicDrag = newSettings.FAerodynamicDrag != null ? newSettings.FAerodynamicDrag : FAerodynamicDrag;
            FAngularVelocitySpeed = newSettings.FAngularVelocitySpeed != null ? newSettings.FAngularVelocitySpeed : FAngularVelocitySpeed;
            FBrakeForceMulti = newSettings.FBrakeForceMulti != null ? newSettings.FBrakeForceMulti : FBrakeForceMulti;
            FBrakeToDriftTimeThreshold = newSettings.FBrakeToDriftTimeThreshold != null ? newSettings.FBrakeToDriftTimeThreshold : FBrakeToDriftTimeThreshold;
            FCorneringStiffness = newSettings.FCorneringStiffness != null ? newSettings.FCorneringStiffness : FCorneringStiffness;
            FFriction = newSettings.FFriction != null ? newSettings.FFriction : FFriction;
            FMass = newSettings.FMass != null ? newSettings.FMass : FMass;
            FMaxSteeringAngleHighSpeedDrift = newSettings.FMaxSteeringAngleHighSpeedDrift != null ? newSettings.FMaxSteeringAngleHighSpeedDrift : FMaxSteeringAngleHighSpeedDrift;
            FMaxSteeringAngleHighSpeedStandard = newSettings.FMaxSteeringAngleHighSpeedStandard != null ? newSettings.FMaxSteeringAngleHighSpeedStandard : FMaxSteeringAngleHighSpeedStandard;
            FMaxSteeringAngleLowSpeed = newSettings.FMaxSteeringAngleLowSpeed != null ? newSettings.FMaxSteeringAngleLowSpeed : FMaxSteeringAngleLowSpeed;
            FMaxSteeringAngleSpeed = newSettings.FMaxSteeringAngleSpeed != null ? newSettings.FMaxSteeringAngleSpeed : FMaxSteeringAngleSpeed;
            FSlipAngleSnap = newSettings.FSlipAngleSnap != null ? newSettings.FSlipAngleSnap : FSlipAngleSnap;
            FSteeringSpeed = newSettings.FSteeringSpeed != null ? newSettings.FSteeringSpeed : FSteeringSpeed;
            FStopSpeed = newSettings.FStopSpeed != null ? newSettings.FStopSpeed : FStopSpeed;
            FThrottleForceMulti = newSettings.FThrottleForceMulti != null ? newSettings.FThrottleForceMulti : FThrottleForceMulti;
            FWheelBase = newSettings.FWheelBase != null ? newSettings.FWheelBase : FWheelBase;
            FBackwardsForceMulti = newSettings.FBackwardsForceMulti != null ? newSettings.FBackwardsForceMulti : FBackwardsForceMulti;
            FMinDriftSpeed = newSettings.FMinDriftSpeed != null ? newSettings.FMinDriftSpeed : FMinDriftSpeed;
        }
    }

    /// <summary>
    /// Only Speed is clamped, but in STANDARD handleThrottle rebuilds velocity from Speed, so this
    /// also bounds the car's real speed there.
    /// </summary>
    public const float MAX_SPEED = 750;
    /// <summary>
    /// Scales the forceMulti given to AddDirForce and AddForce, so a multiplier of 1 queues 5000
    /// units of force for one step.
    /// </summary>
    public const float FORCING_FORCE_MULTI = 5000f;
    /// <summary>
    /// The default throttle force (36000) in AddDirForce units, so ACCEL_RATE * n pushes like n
    /// steps of full throttle at once.
    /// </summary>
    public const float ACCEL_RATE = 36000f / FORCING_FORCE_MULTI;

    [SerializeField] private Transform m_trTireAxisFront = null;
    [SerializeField] private Transform m_trTireAxisRear = null;

    private Transform m_trThis;

    /// <summary>
    /// Backing field; reads go through m_moveState so an active buff can override it.
    /// </summary>
    private EMovementState _moveState;
    private CarSettings m_settings = new CarSettings();
    /// <summary>
    /// Only assigned in the Instance getter, so it stays null until Instance has been read.
    /// </summary>
    private CarSettings m_initSettings;

    private InputControllerBase[] m_arrInputControllers;
    private CollisionController m_collisionController;
    private TopDownCameraController m_cameraController;
    private BuffBounce m_buffBounce;

    /// <summary>
    /// Time.time of the latest step in which the car was braking against its motion; steering
    /// within FBrakeToDriftTimeThreshold seconds of it starts a drift.
    /// </summary>
    private float m_fTimeDriftStart;
    /// <summary>
    /// Position before this step's movement, which the collision responses restore.
    /// </summary>
    private Vector3 m_v3LastPosition;
    private Vector3 m_v3InitScale;
    /// <summary>
    /// Set by SetInputManually so that one FixedUpdate with controls disabled keeps the manual
    /// values instead of zeroing them; that step clears it.
    /// </summary>
    private bool m_bForcedInput;

    private ScreenInputController m_screenInputController;

    /// <summary>
    /// Smoothed steering angle in degrees; m_fOmegaAngle is the z rotation in degrees added this
    /// step, and m_fSideslipAngle is the heading-to-velocity angle that decides when a drift ends.
    /// </summary>
    private float m_fSteeringAngle;
    private float m_fAngularVelocity;
    private float m_fSideslipAngle;
    private float m_fOmegaAngle;

    private Vector3 m_v3Longitudinal;
    private Vector3 m_v3Velocity;
    private Vector3 m_v3Acceleration;
    private Vector3 m_v3DriveForce;
    private Vector3 m_v3Traction;
    private Vector3 m_v3AerodynamicDrag;
    private Vector3 m_v3Friction;
    /// <summary>
    /// Holds the unit heading vector that handleSteering derives from the car's z rotation.
    /// </summary>
    private Vector3 m_v3AngularVelocity;
    private Vector3 m_v3CorneringForce;
    /// <summary>
    /// External force built up by AddForce and AddDirForce; handleThrottle consumes it and resets
    /// it to zero, so each push acts for one step.
    /// </summary>
    private Vector3 m_v3ForcingForce;

    private static RealCarMovementController instance;

    private CarFXController m_fxController;

    /// <summary>
    /// When BuffBase.BuffedMoveState is not NONE, reading writes it into the backing field, so the
    /// buffed state stays after the buff reports NONE, until something sets the state again.
    /// </summary>
    private EMovementState m_moveState {
        get { 
            EMovementState buffedState = BuffBase.BuffedMoveState;
            if (buffedState != EMovementState.NONE) {
                _moveState = buffedState;
            }
            return _moveState; 
        } 

        set { _moveState = value; }
    }

    /// <summary>
    /// Finds the scene's controller lazily on first access. At that point it also fetches
    /// CarFXController and snapshots the current settings into m_initSettings.
    /// </summary>
    public static RealCarMovementController Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType (typeof(RealCarMovementController)) as RealCarMovementController;

                if (instance != null) {
                    instance.FXController = instance.gameObject.GetComponent<CarFXController> ();
                    instance.m_initSettings = new CarSettings(instance.m_settings);
                }
            }
            return instance;
        }

        private set {
            instance = value;
        }
    }

    public EMovementState MovementState {
        get { return m_moveState; }
    }

    public bool ControlsEnabled { get; set; }

    /// <summary>
    /// Signed speed: the velocity magnitude clamped to [0, MAX_SPEED], made negative when
    /// reversing. For example, velocity (3,4,0) while reversing gives -5.
    /// </summary>
    public float Speed { get { return Mathf.Clamp (m_v3Velocity.magnitude, 0, MAX_SPEED) * (MovingForward ? 1 : -1); } }
    public Vector3 Velocity { get { return m_v3Velocity; } }

    public bool MovingForward { get; set; }

    /// <summary>
    /// If ControlsEnabled is true, the next FixedUpdate overwrites these with controller input; if
    /// false, they survive exactly one step.
    /// </summary>
    public void SetInputManually(bool throttle, bool brake, float steeringAxis = 0f) {
        m_bForcedInput = true;
        Throttle = throttle;
        Brake = brake;
        SteeringAxis = steeringAxis;
    }

    public bool Throttle { get; private set; }

    public bool Brake { get; private set; }

    public float SteeringAxis { get; private set; }

    public CarSettings CarSetReadOnly { get { return m_settings; } }

    public CarSettings GetInitSettingsCopy() { return new CarSettings (m_initSettings); }

    /// <summary>
    /// Steering angle, movement state and queued force are left untouched.
    /// </summary>
    public void StopCar() {
        MovingForward = true;
        Throttle = false;
        Brake = false;
        SteeringAxis = 0;
        m_v3Velocity = Vector3.zero;
    }

    public void ResetSettings() {
        SetSettings (m_initSettings);
    }

    /// <summary>
    /// Stores the reference, not a copy. ResetSettings passes m_initSettings itself, so after a
    /// reset the snapshot and the live settings are the same object.
    /// </summary>
    public void SetSettings(CarSettings newSet) {
        if (m_settings != newSet) {
            m_settings = newSet;
        }
    }

    /// <summary>
    /// The comparison reads m_moveState, so any buffed state is applied first.
    /// </summary>
    public void SetState(EMovementState state) {
        if (m_moveState == state) {
            return;
        }
        m_moveState = state;
    }

    public CarFXController FXController {
        get{
            if (m_fxController == null) {
                m_fxController = gameObject.GetComponent<CarFXController> ();
            }
            return m_fxController;
        }
        private set { m_fxController = value; }
    }

    public TopDownCameraController CameraController { get { return m_cameraController; } private set { m_cameraController = value; }
    }

    public CollisionController CollisionController {
        get {
            if (m_collisionController == null) {
                m_collisionController = gameObject.GetComponent<CollisionController>();
            }
            return m_collisionController; 
        }
        private set { m_collisionController = value; }
    }

    public Vector3 InitScale { get { return m_v3InitScale; } }

    public void ResetScale() { m_trThis.localScale = m_v3InitScale; }

    private void Awake() {
    }

    // Use this for initialization
    void Start () {
        m_trThis = transform;
        m_v3InitScale = m_trThis.localScale;
        // Input controllers must be gathered before the first FixedUpdate reads them.
        getInputController ();
        m_collisionController = GetComponent<CollisionController> ();
        // Set through the property so an active buff can still override it when read.
        m_moveState = EMovementState.STANDARD;
        m_buffBounce = GetComponent<BuffBounce> ();

        MovingForward = true;
        m_v3Velocity = Vector3.zero;
        m_v3Longitudinal = Vector3.zero;
    }

    void FixedUpdate () {
        // Collision callbacks call m_cameraController.Shake, so this lookup must run before any of
        // them.
        if (m_cameraController == null) {
            m_cameraController = Camera.main.GetComponent<TopDownCameraController> ();
        }

        // With controls enabled, live input wins; when disabled, input is zeroed unless manual
        // input was set since the last step, in which case it is kept once.
        if (ControlsEnabled) {
            getInputValues ();
        } else if (!m_bForcedInput) {
            Throttle = false;
            Brake = false;
            SteeringAxis = 0;
        } else {
            m_bForcedInput = false;
        }

        // Recorded before steering and throttle move the transform, so Collide and the bounce
        // methods can undo this step's movement.
        m_v3LastPosition = m_trThis.position;

        // Steering runs first because it produces the heading that handleThrottle aligns the
        // velocity with.
        handleSteering (SteeringAxis);
        handleThrottle (Throttle, Brake);

        if (m_moveState == EMovementState.STANDARD) {
            // Braking while going forward at or above FStopSpeed, or throttling while reversing
            // that fast, refreshes the drift window. With a 0.5 s threshold, braking at t=10.0 and
            // steering at t=10.3 enters DRIFT, but steering first at t=10.6 does not.
            if (MovingForward && Brake && Speed >= m_settings.FStopSpeed || !MovingForward && Throttle && Speed <= -m_settings.FStopSpeed) {
                m_fTimeDriftStart = Time.time;
            }

            if (m_settings.FBrakeToDriftTimeThreshold != null && Time.time - m_fTimeDriftStart <= m_settings.FBrakeToDriftTimeThreshold && SteeringAxis != 0) {
                m_moveState = EMovementState.DRIFT;
            }
        } else if (m_moveState == EMovementState.DRIFT) {
            // Runs after handleThrottle, so it sees this step's velocity and adds a sideways
            // displacement on top.
            handleDrift ();
            // The drift ends once sideslip falls below FSlipAngleSnap (2.5 degrees by default),
            // and steering input is cleared for this step. handleDrift sets the sideslip to zero
            // to force this exit.
            if (m_settings.FSlipAngleSnap != null && m_fSideslipAngle < m_settings.FSlipAngleSnap) {
                m_moveState = EMovementState.STANDARD;
                SteeringAxis = 0;
            }
        }
        // Checked after movement so the callbacks can roll back to m_v3LastPosition.
        if (m_collisionController != null) {
            m_collisionController.CheckCollisions ();
        }
    }

    /// <summary>
    /// Only the registered controller clears the shared references; reading Instance here may run
    /// its lazy lookup.
    /// </summary>
    private void OnDestroy() {
        if (Instance == this) {
            Instance.FXController = null;
            Instance.CollisionController = null;
            Instance.CameraController = null;
            Instance = null;
        }
    }

    /// <summary>
    /// Undoes this step's movement but keeps the velocity.
    /// </summary>
    public void Collide() {
        m_trThis.position = m_v3LastPosition;
        Tools.Vibrate ();
    }

    /// <summary>
    /// Shake grows by 0.0125 per unit of multiplier up to 0.05, so 2 gives 0.025 and 10 gives 0.05.
    /// The force is direction times 5000 times the multiplier, unnormalised, and applies on the
    /// next handleThrottle. Forcing DRIFT makes velocity ease toward the heading instead of
    /// snapping, so the push can move the car sideways.
    /// </summary>
    public void AddDirForce(Vector3 direction, float forceMulti) {
        m_cameraController.Shake (Mathf.Min (0.0125f * Mathf.Abs (forceMulti), 0.05f), 0.003f);

        forceMulti *= FORCING_FORCE_MULTI;
        Tools.Vibrate ();
        SetState (EMovementState.DRIFT);
        m_v3ForcingForce += direction * forceMulti;
    }

    public void Bounce(Vector3 collisionPos = new Vector3(), float forceMulti = -1f) {
        // revert the position to the last known one, and apply the bounce on it
        m_trThis.position = m_v3LastPosition;
        // always shake in case of bounce, because it means a major collision purely
        m_cameraController.Shake (Mathf.Abs(forceMulti) / 80f, 0.003f);

        Tools.Vibrate ();
        // Scales the whole velocity, so the default -1 reverses it at the same magnitude. Needs
        // the BuffBounce component fetched in Start.
        m_v3Velocity *= forceMulti;
        m_buffBounce.ActivateBuff ();
    }

    public void BilliardBounce(Vector2 surfaceNormal, float forceMulti = 1f) {
        throw new NotImplementedException("BilliardBounce");
    }

    /// <summary>
    /// Restores the previous position and keeps only the velocity component along the surface. The
    /// car then moves one step along it and is pushed 0.5 along the normal.
    /// </summary>
    public void PushAlongObstacle(Vector3 surfaceNormal) {
        m_cameraController.Shake (0.0125f, 0.003f);
        m_trThis.position = m_v3LastPosition;
        Vector3 direction = m_v3Velocity.normalized;

        Quaternion rot90deg = Quaternion.AngleAxis(90, Vector3.forward);
        // Rotating about z by 90 degrees turns normal (1,0,0) into tangent (0,1,0); velocity
        // (3,4,0) then projects to (0,4,0).
        var surfaceTangent = rot90deg * surfaceNormal;

        m_v3Velocity = Vector3.Project (m_v3Velocity, surfaceTangent);
        m_trThis.position += m_v3Velocity * Time.fixedDeltaTime;
        PushOut (surfaceNormal);
    }

    public void PushOut(Vector3 surfaceNormal) {
        // Offsets by half the normal's length, so a unit normal moves the car 0.5 units.
        m_trThis.position += surfaceNormal * 0.5f;
    }

    public void AddForce(Vector3 collisionPos, float forceMulti) {
        m_cameraController.Shake (Mathf.Min(0.0125f * Mathf.Abs(forceMulti), 0.05f), 0.003f);

        forceMulti *= FORCING_FORCE_MULTI;
        // Points from the car to the collision point, so a positive multiplier pulls toward it and
        // a negative one pushes away. For example, with the car at the origin, point (0,2,0) and
        // multiplier -1, the result is (0,-5000,0). z is zeroed to keep motion in the plane.
        Vector3 addedForce = forceMulti * (collisionPos - m_trThis.position).normalized;
        addedForce.z = 0;

        m_v3ForcingForce += addedForce;

        SetState (EMovementState.DRIFT);
    }

    private void getInputController() {
        // Array order sets priority: screen, then keyboard, then gamepad.
        m_arrInputControllers = new InputControllerBase[] { GetComponent<ScreenInputController> (),
            GetComponent<KeyboardInputController>(),
            GetComponent<GamepadInputController>() };

        // Kept separately so handleSteering can check the touch steering type.
        m_screenInputController = m_arrInputControllers [0] as ScreenInputController;
    }

    /// <summary>
    /// Later controllers are consulted only while every earlier one reports no input. For example,
    /// with an idle screen and keyboard throttle, the keyboard's values are used and the gamepad is
    /// skipped.
    /// </summary>
    private void getInputValues() {
        InputControllerBase controller = m_arrInputControllers [0];
        Throttle = controller.Throttle;
        Brake = controller.Brake;
        SteeringAxis = controller.SteeringAxis;

        for (int i = 1; i < m_arrInputControllers.Length; ++i) {
            controller = m_arrInputControllers [i];
            if (!Throttle && !Brake && SteeringAxis == 0) {
                Throttle = controller.Throttle;
                Brake = controller.Brake;
                SteeringAxis = controller.SteeringAxis;
            } else {
                break;
            }
        }
    }

    private void handleThrottle (bool throttle, bool brake) {
        m_v3Acceleration = Vector3.zero;
        m_v3Traction = Vector3.zero;

        // Near standstill (|Speed| within FStopSpeed, default 4), brake flips a forward car into
        // reverse and throttle flips it back. With no input and no queued force, the car stops
        // dead and faces forward.
        if (m_settings.FStopSpeed != null && Mathf.Abs(Speed) <= m_settings.FStopSpeed) {
            if (MovingForward && brake && Speed < m_settings.FStopSpeed) {
                MovingForward = false;
            } else if (!MovingForward && throttle && Speed > -m_settings.FStopSpeed) {
                MovingForward = true;
            } else if (!throttle && !brake && m_v3ForcingForce.sqrMagnitude == 0f) {
                MovingForward = true;
                m_v3Velocity = Vector3.zero;
            }
        }

        // Forward mode: throttle pushes along the heading and brake opposes the velocity. Reverse
        // mode: throttle opposes the velocity, and brake pushes backward along the heading with
        // FBackwardsForceMulti.
        if (MovingForward) {
            if (throttle) {
                m_v3Traction += getForward () * m_settings.FThrottleForceMulti.Value;
            }

            if (brake) {
                m_v3Traction -= m_v3Velocity.normalized * m_settings.FBrakeForceMulti.Value;
            }
        } else {

            if (throttle) {
                m_v3Traction -= m_v3Velocity.normalized * m_settings.FThrottleForceMulti.Value;
            }

            if (brake) {
                m_v3Traction -= getForward () * m_settings.FBackwardsForceMulti.Value;
            }
        }

        // Drag is quadratic and friction linear. At speed 100 with the defaults, drag is 4257 and
        // friction 6000, so full throttle nets 25743 / 250 ≈ 103 per second squared. The two
        // balance 36000 near speed 229, below MAX_SPEED.
        m_v3AerodynamicDrag = -m_settings.FAerodynamicDrag.Value * m_v3Velocity * Mathf.Abs(Speed);
        m_v3Friction = -m_settings.FFriction.Value * m_v3Velocity;

        m_v3Longitudinal = m_v3Traction + m_v3AerodynamicDrag + m_v3Friction;
        m_v3Longitudinal += m_v3ForcingForce;
        m_v3Acceleration += m_v3Longitudinal / m_settings.FMass.Value;
        // Explicit Euler step: force over mass gives acceleration, which is added to velocity over
        // the fixed step.
        m_v3Velocity += m_v3Acceleration * Time.fixedDeltaTime;

        // STANDARD discards sideways motion by pointing all of the signed Speed along the heading,
        // so reversing yields a backward velocity. DRIFT instead eases toward that vector by
        // fixedDeltaTime * FAngularVelocitySpeed per step, which is 0.04 with a 0.02 s step and
        // the default 2.
        if (m_moveState == EMovementState.STANDARD) {
            m_v3Velocity = m_v3AngularVelocity.normalized * Speed;
        } else {
            m_v3Velocity = Vector3.Lerp (m_v3Velocity, m_v3AngularVelocity.normalized * Speed, Time.fixedDeltaTime * m_settings.FAngularVelocitySpeed.Value);
        }
        m_trThis.position += m_v3Velocity * Time.fixedDeltaTime;
        // Queued force is consumed here so it acts for one step only.
        m_v3ForcingForce = Vector3.zero;
    }

    private void handleDrift () {
        // Below FMinDriftSpeed the sideslip angle counts as zero, so the snap-back check in
        // FixedUpdate ends the drift.
        if (m_settings.FMinDriftSpeed != null && Mathf.Abs(Speed) < m_settings.FMinDriftSpeed) {
            m_fSideslipAngle = 0;
            return;
        }

        // Unsigned angle (0 to 180 degrees) between heading and velocity; this is the value
        // FixedUpdate compares with FSlipAngleSnap.
        float absoluteSideslipAngle = Vector3.Angle (getForward (), m_v3Velocity);
        int cross = Vector3.Cross (getForward (), m_v3Velocity).y < 0 ? -1 : 1;
        cross *= cross;

        m_fSideslipAngle = absoluteSideslipAngle;

        // move a vector in the direction of the steering angle
        // calculate the signed angle between this vector and the velocity.

        Vector3 slipAngleDirection = Quaternion.AngleAxis (m_fSteeringAngle, Vector3.forward) * getForward ();
        // Angle between the steered direction and the velocity, signed by the cross product.
        float signedSlipAngle = Vector3.Angle (slipAngleDirection, m_v3Velocity);
        int cross2 = Vector3.Cross(slipAngleDirection, m_v3Velocity).y < 0 ? -1 : 1;

        signedSlipAngle *= cross2;

        // When the two angles match, sideslip is zeroed, which ends the drift in FixedUpdate.
        if (m_fSideslipAngle == signedSlipAngle) {
            m_fSideslipAngle = 0;
            return;
        }

        float sinSideSlip = Mathf.Sin (signedSlipAngle * Mathf.Deg2Rad);

        // With slip 10 degrees, steering 8 degrees and stiffness 0.2, this gives 0.990 × 0.2 ×
        // 0.174 × 10 ≈ 0.34 along the car's right. That is about 0.007 units per 0.02 s step.
        m_v3CorneringForce = Mathf.Cos (m_fSteeringAngle * Mathf.Deg2Rad) * getRight () * m_settings.FCorneringStiffness.Value * sinSideSlip * signedSlipAngle * Mathf.Sign(m_fSteeringAngle);
        // Moves the position directly; velocity is not changed.
        m_trThis.position += m_v3CorneringForce * Time.fixedDeltaTime;
    }

    void handleSteering (float steering) {
        m_v3AngularVelocity = Vector3.zero;

        float maxSteeringAngle;
        // The cap blends from FMaxSteeringAngleLowSpeed at standstill to this state's high-speed
        // cap at FMaxSteeringAngleSpeed and above. With the defaults at speed 75, STANDARD gets
        // lerp(30, 8, 0.5) = 19 degrees and DRIFT gets 21.
        if (m_moveState == EMovementState.STANDARD) {
            maxSteeringAngle = m_settings.FMaxSteeringAngleHighSpeedStandard.Value;
        } else {
            maxSteeringAngle = m_settings.FMaxSteeringAngleHighSpeedDrift.Value;
        }

        // calculate maximum steering angle, based on the movement state and on the velocity magnitude
        maxSteeringAngle = Mathf.Lerp (m_settings.FMaxSteeringAngleLowSpeed.Value, maxSteeringAngle, Mathf.Clamp01 (Mathf.Abs (Speed) / m_settings.FMaxSteeringAngleSpeed.Value));

        // steeringAngle
        m_fSteeringAngle = Mathf.Lerp (m_fSteeringAngle, steering * maxSteeringAngle, Time.fixedDeltaTime * m_settings.FSteeringSpeed.Value);
        // The angle eases toward steering × cap by 0.3 of the gap per 0.02 s step with default
        // FSteeringSpeed 15. It is clamped because the cap shrinks as speed rises.
        m_fSteeringAngle = Mathf.Clamp (m_fSteeringAngle, -maxSteeringAngle, maxSteeringAngle);

        // Tiny angles snap to zero so the wheel fully recentres.
        if (Mathf.Abs (m_fSteeringAngle) < 0.1f) {
            m_fSteeringAngle = 0;
        }

        // Per-step yaw in degrees from a bicycle model. For example, Speed 100 and a 10 degree
        // angle give 100 × 0.174 / 6 ≈ 2.9 degrees. A negative Speed when reversing flips the turn
        // direction.
        m_fOmegaAngle = Speed * Mathf.Sin (m_fSteeringAngle * Mathf.Deg2Rad) / m_settings.FWheelBase.Value;

        // For joystick touch steering, per-step rotation must share the stick's sign and stay
        // within its magnitude. A stick at 0.5 allows at most 0.5 degrees per step, and a centred
        // stick allows none.
        if (m_screenInputController != null && m_screenInputController.TouchSteerType == ScreenInputController.ETouchSteeringType.JOYSTICK) {
            if (steering > 0) {
                m_fOmegaAngle = Mathf.Clamp (m_fOmegaAngle, 0, steering);
            } else {
                m_fOmegaAngle = Mathf.Clamp (m_fOmegaAngle, steering, 0);
            }
        }

        m_fOmegaAngle = Mathf.Clamp (m_fOmegaAngle, -maxSteeringAngle, maxSteeringAngle);
        

        // Rotation is applied about z only; x and y are reset to 0.
        float zAngleRotExt = m_trThis.localEulerAngles.z + m_fOmegaAngle;
        m_trThis.localEulerAngles = new Vector3 (0, 0, zAngleRotExt);

        // Equals (-sin z, cos z), the local up axis for a pure z rotation; for example, z = 90
        // gives (-1, 0).
        m_v3AngularVelocity.x = Mathf.Sin((360 - zAngleRotExt) * Mathf.Deg2Rad);
        m_v3AngularVelocity.y = Mathf.Cos((360 - zAngleRotExt) * Mathf.Deg2Rad);
    }

    /// <summary>
    /// The car faces along its local y axis in the xy plane.
    /// </summary>
    private Vector3 getForward() {
        return m_trThis.up;
    }

    private Vector3 getRight() {
        return m_trThis.right;
    }
}
