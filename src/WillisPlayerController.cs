/*
 * Drives the player character on top of a shared platformer controller, adding wall gripping, box
 * pushing, death and respawn, checkpoints, and rotation of the tile map. WillisState acts as a
 * small state machine whose setter applies the side effects of entering OFF or STUCK. Update
 * switches between states from collision flags and input. Collision callbacks start wall grips,
 * kill on mortal layers and drop checkpoints, while processJump routes jump input by state.
 * Animation requests go through a priority table built in initialize, which has to run before
 * PlayAnimation is used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WillisPlayerController : PlayerController {

    public SingleUnityLayer m_MortalCollisionLayer;
    /// <summary>
    /// Union of every grip layer, built in initialize and read by checkIfCanStuck.
    /// </summary>
    private int m_GripCollisionLayerMask;
    public SingleUnityLayer[] m_GripCollisionLayers;

    private tk2dSprite m_Sprite;
    public tk2dSpriteAnimator m_SpriteAnimator;

    public ControlType m_ControlType;

    public WillisStates m_WillisState;
    
    private Dictionary<string, int> m_AnimPriorities;

    public bool m_Dead;

    private ParticleSystem m_particleJump;
    private ParticleSystem m_particleWall;

    // Rotation
    public int m_CurrentRotationDirection;

    public Pushable m_currentPushedObject;
    public float m_MaxPushingVelocity;
    public float m_PushingAcceleration;
    private tk2dSprite m_Button;

    [ExposeProperty]
    public WillisStates WillisState {
        get {
            return m_WillisState;
        }
        // Entering OFF restores movement and gravity and releases any pushed object. Entering
        // STUCK reverses facing, plays a sound, emits 6 to 10 wall particles (the integer
        // Random.Range excludes its upper bound) and freezes all motion. Setting PUSHING has no
        // side effects here.
        set {
            m_WillisState = value;
            switch (m_WillisState) {
                case WillisStates.OFF:
                    m_CanMove = true;
                    m_AffectedByGravity = true;
                    removeOnObject();
                    if (m_currentPushedObject != null) {
                        m_currentPushedObject.StopPushing();
                        m_currentPushedObject = null;
                    }
                    break;
                case WillisStates.STUCK:
                    flipDirection();
                    DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundConstants.SOUND_STUCK);
                    m_particleWall.Emit(Random.Range(6,11));
                    m_CanMove = false;
                    m_AffectedByGravity = false;
                    m_Velocity = Vector2.zero;
                    m_DesiredVelocity = 0;
                    break;
            }
        }
    }

    private void flipDirection() {
        m_FacingDirection = -m_FacingDirection;
        m_Sprite.FlipX = m_FacingDirection == -1;
    }

    private void setDirection(int a_Direction) {
        m_FacingDirection = a_Direction;
        m_Sprite.FlipX = m_FacingDirection == -1;
    }

    /// <summary>
    /// Without a Checkpoint in the scene, the player keeps its placed position and facing.
    /// </summary>
    private void Start() {
        Checkpoint l_checkpoint = FindObjectOfType<Checkpoint>();
        if (l_checkpoint != null) {
            transform.position = l_checkpoint.GetPosition();
            setDirection(l_checkpoint.m_FacingDirection);
        }
    }

    public override void Awake() {
        base.Awake();

        // Child objects are looked up by the fixed names "Button", "Sprite" and "Particles/...".
        // Each one must exist, or the lookup chain throws.
        m_Button = transform.FindChild("Button").GetComponent<tk2dSprite>();

        m_Sprite = transform.FindChild("Sprite").GetComponent<tk2dSprite>();
        m_SpriteAnimator = transform.FindChild("Sprite").GetComponent<tk2dSpriteAnimator>();
        m_OnDirectionChange += switchSprite;
        // Jump and land clips are played straight on the animator, so they bypass the priority
        // check in PlayAnimation.
        m_OnJump += () => {
            DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundConstants.SOUND_JUMP);
            m_SpriteAnimator.Play(GameConstants.ANIM_PLAYER_JUMP_ASC);
        };
        m_OnLand += () => {
            DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundConstants.SOUND_LANDING);
            m_particleJump.Emit(Random.Range(2, 5));
            m_SpriteAnimator.Play(GameConstants.ANIM_PLAYER_CROUCH);
        };
        m_particleJump = transform.FindChild("Particles/ParticleJump").GetComponentInChildren<ParticleSystem>();
        m_particleWall = transform.FindChild("Particles/ParticleWall").GetComponentInChildren<ParticleSystem>();
    }


    [Header("Aeryn settings")]
    [Space(1)]
    public float m_TowSpeed;
    public float m_TowAcceleration;
    private float m_actualTowSpeed;

    private void switchSprite() {
        m_Sprite.FlipX = m_FacingDirection == -1;
    }

    public override void Update() {
        // Nothing here runs unless the scene is in its GAME state, including the base movement
        // update.
        if (AbstractSceneManager.instance.m_State == SceneState.GAME) {
            base.Update();

            if (m_CollisionFlags[(int)Direction.BOTTOM]) {
                // A push starts only when the player is grounded, holding a direction that is
                // blocked, and not standing on a Pushable itself. The pushed object is taken from
                // the side the player faces and must itself be grounded.
                if ((leftKeyPressed() && m_CollisionFlags[(int)Direction.LEFT]) || (rightKeyPressed() && m_CollisionFlags[(int)Direction.RIGHT])) {
                    if (m_CollisionObjects[(int)Direction.BOTTOM].GetComponentInParent<Pushable>() == null) {
                        m_currentPushedObject = m_CollisionObjects[m_FacingDirection == (int)Direction.RIGHT ? (int)Direction.RIGHT : (int)Direction.LEFT].GetComponentInParent<Pushable>();
                        if (m_currentPushedObject != null && m_currentPushedObject.m_CollisionFlags[(int)Direction.BOTTOM]) {
                            WillisState = WillisStates.PUSHING;
                            m_currentPushedObject.StartPushing(m_FacingDirection == (int)Direction.RIGHT ? Direction.RIGHT : Direction.LEFT, this);
                            PlayAnimation(GameConstants.ANIM_PLAYER_PUSH);
                        }
                    }
                }
            }
            // Releasing both direction keys ends the push. The OFF setter then calls StopPushing
            // on the object.
            if (WillisState == WillisStates.PUSHING && !leftKeyPressed() && !rightKeyPressed()) {
                PlayAnimation(GameConstants.ANIM_PLAYER_IDLE);
                WillisState = WillisStates.OFF;
            } 
            
            if (WillisState == WillisStates.STUCK) {
                // The clip name ends with the facing value. Only the suffixes "1" and "-1" are
                // registered, so any other facing value would throw in PlayAnimation.
                PlayAnimation(GameConstants.ANIM_PLAYER_STUCK + m_FacingDirection);
            }

            if (WillisState == WillisStates.OFF) {
                if (m_CollisionFlags[(int)Direction.BOTTOM]) {
                    if (leftKeyPressed() || rightKeyPressed()) {
                        PlayAnimation(GameConstants.ANIM_PLAYER_RUN);
                    } else {
                        PlayAnimation(GameConstants.ANIM_PLAYER_IDLE);
                    }
                } else {
                    if (m_Velocity.y < 0) {
                        PlayAnimation(GameConstants.ANIM_PLAYER_JUMP_DSC);
                    }
                }
            }

            // The run sound follows the run clip each frame: it is requested while that clip plays
            // and stopped otherwise.
            if (m_SpriteAnimator.IsPlaying(GameConstants.ANIM_PLAYER_RUN)) {
                DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundConstants.SOUND_RUN);
            } else {
                DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(SoundConstants.SOUND_RUN);
            }
        }
    }

    protected override float GetMaxGroundSpeed() {
        return WillisState == WillisStates.PUSHING ? m_MaxPushingVelocity : m_GroundMaxSpeed;
    }

    protected override float GetGroundSpeedAcceleration() {
        return WillisState == WillisStates.PUSHING ? m_PushingAcceleration : m_GroundAcceleration;
    }

    protected override bool isPlayerMovingFree() {
        if (WillisState == WillisStates.PUSHING)
            return true;

        return base.isPlayerMovingFree();
    }

    /// <summary>
    /// OFF and PUSHING use the normal jump. In PUSHING, a jump press also ends the push, after the
    /// base jump has already been processed. In STUCK, only a fresh jump press does anything, and
    /// it launches a tow jump.
    /// </summary>
    protected override void processJump() {
        if (WillisState == WillisStates.OFF || WillisState == WillisStates.PUSHING) {
            base.processJump();
            if (WillisState == WillisStates.PUSHING && jumpKeyWasPressed()) {
                StopPushing();
            }
        } else if (WillisState == WillisStates.STUCK) {
            if(jumpKeyWasPressed())
                ProcessTowJump();
        }
    }

    public void ProcessTowJump() {
        m_CollisionFlags[(int)Direction.BOTTOM] = false;
        // Each earlier jump in the chain shrinks the impulse. For example, a jump velocity of 10,
        // a decay of 0.2 and one prior jump give 10 * 0.8 = 8.
        m_Velocity.y = m_JumpVelocity * Mathf.Pow(1 - m_MultipleJumpDecay, m_JumpsCount);
        m_JumpsCount++;
        m_DesiredVelocity = m_GroundMaxSpeed;
        // This runs after the velocity is set. The OFF setter restores gravity and movement
        // without touching velocity, so the impulse survives.
        WillisState = WillisStates.OFF;

        if (m_OnJump != null) {
            m_OnJump();
        }
    }

    public void StopPushing() {
        WillisState = WillisStates.OFF;
    }

    /// <summary>
    /// Control types A and B jump with action 1, and C jumps with either trigger. Any other control
    /// type never jumps.
    /// </summary>
    protected override bool jumpKeyWasPressed() {
        return (action1WasPressed() && (m_ControlType == ControlType.A || m_ControlType == ControlType.B)) 
            || ((leftTriggerWasPressed() || rightTriggerWasPressed()) && (m_ControlType == ControlType.C));
    }

    protected override bool jumpKeyWasReleased() {
        return (action1WasReleased() && (m_ControlType == ControlType.A || m_ControlType == ControlType.B)) 
            || ((leftTriggerWasReleased() || rightTriggerWasReleased()) && (m_ControlType == ControlType.C));
    }
    /// <summary>
    /// Row r is 0..3 shifted by r, so entry d equals (d + r) % 4.
    /// </summary>
    private int[][] m_RotatedDirections = new int[][] { new int[] { 0, 1, 2, 3 }, new int[] { 1, 2, 3, 0 }, new int[] { 2, 3, 0, 1 }, new int[] { 3, 0, 1, 2 }};


    /// <summary>
    /// A wall grips only when its layer is in the grip mask and the layer name's final digit equals
    /// the side shifted by the wall's Rotable rotation, or 0 if it has none. For example, side
    /// index 1 with rotation 2 reads row {2,3,0,1} and needs a name ending in "3". Grip layer names
    /// must therefore end in a digit, and rotations must be 0 to 3.
    /// </summary>
    private bool checkIfCanStuck(Direction a_Direction) {
        Rotable l_Rotable = m_CollisionObjects[(int)a_Direction].GetComponentInParent<Rotable>();
        int l_RotationValue = l_Rotable == null ? 0 : l_Rotable.m_CurrentRotation;
        int[] l_RotatedDirections = m_RotatedDirections[l_RotationValue];
        string l_LayerName = LayerMask.LayerToName(m_CollisionLayers[(int)a_Direction]);
        if (checkDirectionAgainstMask(m_GripCollisionLayerMask, a_Direction)) {
            return l_RotatedDirections[(int)a_Direction] == int.Parse(l_LayerName.Substring(l_LayerName.Length - 1));
        }
        return false;
    }

    protected override void processEnterCollision(GameObject a_Object, Direction a_Direction) {
        base.processEnterCollision(a_Object, a_Direction);
        // A grip can only start in the air, against the side the player is facing.
        if (!m_CollisionFlags[(int)Direction.BOTTOM]) {
            if ((a_Direction == Direction.RIGHT && m_FacingDirection == (int) Direction.RIGHT) || 
                (a_Direction == Direction.LEFT && m_FacingDirection == -1)) {
                if (checkIfCanStuck(a_Direction)) {
                    WillisState = WillisStates.STUCK;
                    addOnObject(a_Direction);
                }
            }
        }

        // A mortal layer kills on contact from any side.
        if (checkDirectionAgainstMask(m_MortalCollisionLayer.Mask, a_Direction)) {
            Kill();
        }
    }

    protected override void processExitCollision(GameObject a_Object, Direction a_Direction) {
        base.processExitCollision(a_Object, a_Direction);
        // A checkpoint is dropped on leaving ground that is not one-way, not mortal, not a
        // Movable, and not an object the player rides. m_OnObject is read here, so removeOnObject
        // has to come after this test.
        if (a_Direction == Direction.BOTTOM && m_OnObject == null && !checkDirectionAgainstMask(m_oneWayCollisionLayerMask | m_MortalCollisionLayer.Mask, a_Direction) 
            && m_CollisionObjects[(int)Direction.BOTTOM] != null && m_CollisionObjects[(int)Direction.BOTTOM].GetComponent<Movable>() == null) {
            Checkpoint(transform.position);
        }
        if (a_Direction == Direction.BOTTOM) {
            removeOnObject();
        }
    }

    /// <summary>
    /// StartCoroutine runs cr_Kill up to its first yield right away, so m_Dead is already true when
    /// this returns. A second call in the same frame is ignored.
    /// </summary>
    public void Kill() {
        if (!m_Dead) {
            StartCoroutine(cr_Kill());
        }
    }
    private IEnumerator cr_Kill() {
        removeOnObject();
        m_Dead = true;
        m_CanJump = false;
        m_CanMove = false;
        m_Kinematic = true;
        ResetVelocity();
        WillisState = WillisStates.OFF;
        AbstractSceneManager.instance.m_ScreenShake.Shake(
            ScreenShake.BuildVector(ScreenShake.SHAKE_INTENSITY * 3, ScreenShake.TIME_SHAKE * 2, ScreenShake.TIME_FADE));
        m_Sprite.color = Color.clear;
        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundConstants.SOUND_DEATH);
        // The blood burst spawns at a random point within 16 units and is destroyed after 10
        // seconds. The reload happens half a second after death.
        GameObject l_Particle = (GameObject)GameObject.Instantiate(Resources.Load("ParticleBlood"), transform.position + (Vector3)Random.insideUnitCircle * 16, Quaternion.identity);
        l_Particle.GetComponent<ParticleSystem>().Emit(50);
        GameObject.Destroy(l_Particle, 10);
        yield return new WaitForSeconds(0.5f);
        AbstractSceneManager.instance.Reload();
    }

    /// <summary>
    /// Undoes every flag cr_Kill set and moves the player to the checkpoint. Unlike Start, this
    /// does not check for a missing Checkpoint, so one must exist in the scene.
    /// </summary>
    public void Respawn() {
        HideButton();
        m_Sprite.color = Color.white;
        m_Dead = false;
        m_CanJump = true;
        m_CanMove = true;
        m_Kinematic = false;
        m_Velocity = Vector2.zero;
        m_DesiredVelocity = 0;
        transform.position = FindObjectOfType<Checkpoint>().GetPosition();
        setDirection(FindObjectOfType<Checkpoint>().m_FacingDirection);
    }

    /// <summary>
    /// Facing is stored before the position, so a later respawn restores both.
    /// </summary>
    public void Checkpoint(Vector3 a_Position) {
        FindObjectOfType<Checkpoint>().m_FacingDirection = m_FacingDirection;
        FindObjectOfType<Checkpoint>().PlaceCheckpoint(a_Position);
    }

    protected override void initialize() {
        base.initialize();
        // The extra collision mask joins the mortal layer and every grip layer. The grip part
        // alone is kept in m_GripCollisionLayerMask.
        m_extraCollisionLayerMask = m_MortalCollisionLayer.Mask;
        m_GripCollisionLayerMask = 0;
        foreach (SingleUnityLayer l_grip in m_GripCollisionLayers) {
            m_GripCollisionLayerMask |= l_grip.Mask;
        }
        m_extraCollisionLayerMask |= m_GripCollisionLayerMask;

        defineAnimationPriorities();
    }

    /// <summary>
    /// Movement clips get priority 3, while tow, throw and stuck clips get 5.
    /// </summary>
    private void defineAnimationPriorities() {
        m_AnimPriorities = new Dictionary<string, int>();
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_IDLE, 3);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_RUN, 3);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_JUMP_ASC, 3);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_JUMP_DSC, 3);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_TOW + "0", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_TOW + "1", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_TOW + "2", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_TOW + "3", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_THROW + "0", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_THROW + "1", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_THROW + "2", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_THROW + "3", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_PUSH, 3);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_STUCK + "1", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_STUCK + "-1", 5);
        m_AnimPriorities.Add(GameConstants.ANIM_PLAYER_CROUCH, 3);
    }


    /// <summary>
    /// The new clip replaces the current one only if nothing is playing or its priority is at least
    /// as high. For example, idle (3) cannot cut into a stuck clip (5), but run (3) can replace
    /// crouch (3). Both names must be in the table, or the lookup throws.
    /// </summary>
    public void PlayAnimation(string a_Anim) {
        if (!m_SpriteAnimator.Playing || 
            m_AnimPriorities[a_Anim] >= m_AnimPriorities[m_SpriteAnimator.CurrentClip.name]) {
            m_SpriteAnimator.Play(a_Anim);
        }
    }

    #region Rotation

    public void Rotate(int a_Direction) {
        StartCoroutine(cr_Rotate(a_Direction));
    }

    private IEnumerator cr_Rotate(int a_Direction) {
        // Adding 4 keeps the result non-negative for a turn of -1: from 0, a turn of -1 gives (0 -
        // 1 + 4) % 4 = 3.
        m_CurrentRotationDirection = (m_CurrentRotationDirection + a_Direction + 4) % 4;
        float angle = 90 * a_Direction;
        float currentAngle = 0;
        float speed = 800;
        Debug.Log("Start rotating");
        Transform tileMap = GameObject.Find("TileMap Render Data").transform;
        // The new rotation is published before the turn starts, so grip checks during the
        // animation already use it. Gravity is off until the turn completes.
        tileMap.GetComponent<Rotable>().m_CurrentRotation = m_CurrentRotationDirection;
        m_AffectedByGravity = false;
        // The map turns at up to 800 degrees per second around a point 8 units above the player. A
        // quarter turn at 60 frames per second takes six steps of about 13.3 degrees and a final
        // step of the remaining ~10 degrees. A turn of 0 skips the loop.
        while (Mathf.Abs(currentAngle) < Mathf.Abs(angle)) {
                // The last step is cut to what remains, so the map ends on the quarter turn.
                float delta = Mathf.Sign(angle) * Mathf.Min(speed * Time.deltaTime, Mathf.Abs(angle - currentAngle));
                tileMap.RotateAround(transform.position + Vector3.up * 8, Vector3.forward, delta);
                currentAngle += delta;
            yield return new WaitForEndOfFrame();
        }
        Debug.Log("Stop rotating");
        m_AffectedByGravity = true;
    }

    #endregion

    #region Buttons
    /// <summary>
    /// The sprite is named by a_Button and made visible by setting its colour to white. HideButton
    /// makes it transparent again instead of disabling it.
    /// </summary>
    public void ShowButton(string a_Button) {
        if (m_Button != null) {
            m_Button.color = Color.white;
            m_Button.SetSprite(a_Button);
        }
    }

    public void HideButton() {
        if (m_Button != null) {
            m_Button.color = Color.clear;
        }
    }
    #endregion
}
