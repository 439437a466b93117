/*
 * Builds the level's objects in code and drives them frame by frame for the console host. The
 * constructor resets Engine and makes the manager, a three-level camera chain (Camera, then Shake,
 * then Main Camera) and the map root. Build then adds edges, limiters, checkpoint, block,
 * platforms, player and dialog text, and keeps each in a field that Program and Describe read.
 * Frame moves the camera before Engine.Step, so the view follows where the player stood after the
 * previous frame. Describe needs every field that Build fills; one left null makes it throw.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds a level scene in code, as a scene file would hold it, and does the host's part around
/// each frame: the camera follows the player within the limiters. A new LevelScene holds the
/// scene manager, the camera and an empty tile map; the Add methods put in the other parts.
/// </summary>
public class LevelScene {
    /// <summary>
    /// Each of these is a layer index, not a mask. Layers wraps them, and SingleUnityLayer.Mask
    /// turns an index into a mask by shifting 1 by it.
    /// </summary>
    public static readonly int GROUND = LayerMask.NameToLayer("Ground");
    public static readonly int ONE_WAY = LayerMask.NameToLayer("OneWay");
    public static readonly int MORTAL = LayerMask.NameToLayer("Mortal");
    public static readonly int PUSHABLE = LayerMask.NameToLayer("Pushable");
    /// <summary>Grip layers by the side, in the map's own frame, that they are gripped from.</summary>
    public static readonly int[] GRIP = { LayerMask.NameToLayer("Grip0"), LayerMask.NameToLayer("Grip1"), LayerMask.NameToLayer("Grip2"), LayerMask.NameToLayer("Grip3") };
    /// <summary>
    /// Every limiter is initialized with this size in AddLimiter.
    /// </summary>
    public static readonly Vector2 VIEW_SIZE = new Vector2(320, 180);

    public GameSceneManager m_Manager;
    public Transform m_Camera;
    /// <summary>
    /// Main Camera sits at zero offset under Shake, which sits under Camera. Its world position is
    /// therefore the followed centre plus any shake offset, and Describe reports this position.
    /// </summary>
    public Transform m_View;
    /// <summary>
    /// Parent of the edges, the limiters and the block. Frame finds the limiters among its
    /// children.
    /// </summary>
    public Transform m_Map;
    public Checkpoint m_Checkpoint;
    public WillisPlayerController m_Player;
    public Pushable m_Block;
    public MovingPlatform m_Ferry;
    public MovingPlatform m_Lift;
    public TypewriterText m_Typewriter;

    public LevelScene() {
        // Everything runs from a clean engine, so each new scene starts at frame 0 with the same
        // seed and repeats a run for the same input.
        Engine.Reset();
        m_Manager = new GameObject("SceneManager").AddComponent<GameSceneManager>();
        m_Manager.m_State = SceneState.GAME;
        m_Camera = new GameObject("Camera").transform;
        // Shake is a child of the camera root at zero offset. ScreenShake moves its local position
        // around that origin, while Frame moves only the root.
        m_Manager.m_ScreenShake = Add("Shake", m_Camera, 0, 0).AddComponent<ScreenShake>();
        m_View = Add("Main Camera", m_Manager.m_ScreenShake.transform, 0, 0).AddComponent<PixelPerfect>().transform;
        m_Map = new GameObject("TileMap Render Data").transform;
        m_Map.gameObject.AddComponent<Rotable>();
        m_Map.gameObject.AddComponent<EC2PC>();
    }

    /// <summary>The whole level, from left to right: ledge, grip pillar, block, pit with a ferry, lift, end wall.</summary>
    public static LevelScene Build() {
        LevelScene l_scene = new LevelScene();
        // The numbers are x, y pairs. Floor runs from (0,0) to (700,0) and drops to (700,-40).
        // FloorEnd climbs back up from (860,-40), which leaves a pit 160 wide whose bottom is the
        // Spikes edge.
        l_scene.AddEdge("LeftWall", GROUND, 0, 300, 0, 0);
        l_scene.AddEdge("Floor", GROUND, 0, 0, 700, 0, 700, -40);
        l_scene.AddEdge("FloorEnd", GROUND, 860, -40, 860, 0, 1200, 0);
        l_scene.AddEdge("RightWall", GROUND, 1200, 0, 1200, 300);
        l_scene.AddEdge("Ledge", ONE_WAY, 100, 40, 160, 40);
        // The pillar's left face takes GRIP[1] and its right face takes GRIP[3]; in Direction
        // these indices are RIGHT and LEFT.
        l_scene.AddEdge("PillarLeft", GRIP[1], 300, 0, 300, 40);
        l_scene.AddEdge("PillarTop", GROUND, 300, 40, 340, 40);
        l_scene.AddEdge("PillarRight", GRIP[3], 340, 40, 340, 0);
        l_scene.AddEdge("Spikes", MORTAL, 700, -40, 860, -40);
        // The limiters sit at the level's bounds: left at x 0, right at x 1200, top at y 300, and
        // bottom at y -60, which is 20 below the spikes.
        l_scene.AddLimiter(Direction.LEFT, 0, 0);
        l_scene.AddLimiter(Direction.RIGHT, 1200, 0);
        l_scene.AddLimiter(Direction.BOTTOM, 0, -60);
        l_scene.AddLimiter(Direction.TOP, 0, 300);
        // The y of 11 is half the player's 22-high collision box, so a box centred there rests on
        // the floor at y 0. The block's y of 10 follows the same rule for its 20-high box.
        l_scene.AddCheckpoint(40, 11);
        l_scene.AddBlock(430, 10);
        // The ferry starts on its own and crosses the pit from x 720 to 840 and back at speed 40.
        // The lift does not start on its own; it loops (1000,0), (1000,60), (1060,60), then goes
        // straight back to the start.
        l_scene.m_Ferry = l_scene.AddPlatform("Ferry", true, PlatformMovementType.BackAndForth, 40, new Vector2(720, 0), new Vector2(840, 0));
        l_scene.m_Lift = l_scene.AddPlatform("Lift", false, PlatformMovementType.Loop, 40, new Vector2(1000, 0), new Vector2(1000, 60), new Vector2(1060, 60));
        l_scene.AddPlayer();
        // Text and TypewriterText share one object, and Describe prints that Text's text.
        l_scene.m_Typewriter = Add("Dialog", null, 0, 0).AddComponent<Text>().gameObject.AddComponent<TypewriterText>();
        return l_scene;
    }

    /// <summary>
    /// With a null parent the object stays at the root, where its local position is its world
    /// position.
    /// </summary>
    public static GameObject Add(string a_Name, Transform a_Parent, float a_X, float a_Y, int a_Layer = 0) {
        GameObject l_object = new GameObject(a_Name) { layer = a_Layer };
        l_object.transform.parent = a_Parent;
        l_object.transform.localPosition = new Vector3(a_X, a_Y, 0);
        return l_object;
    }

    /// <summary>An edge collider in the tile map through the points x0, y0, x1, y1, ...</summary>
    public EdgeCollider2D AddEdge(string a_Name, int a_Layer, params float[] a_XY) {
        EdgeCollider2D l_edge = Add(a_Name, m_Map, 0, 0, a_Layer).AddComponent<EdgeCollider2D>();
        // Numbers are taken in pairs, in order, and integer division drops an odd last number. For
        // example, (0, 300, 0, 0) gives the two points (0,300) and (0,0).
        l_edge.points = Enumerable.Range(0, a_XY.Length / 2).Select(i => new Vector2(a_XY[2 * i], a_XY[2 * i + 1])).ToArray();
        return l_edge;
    }

    public ScrollingLimiter AddLimiter(Direction a_Side, float a_X, float a_Y) {
        // The name comes from the enum's ToString, giving for example LimitLEFT.
        ScrollingLimiter l_limiter = Add("Limit" + a_Side, m_Map, a_X, a_Y).AddComponent<ScrollingLimiter>();
        l_limiter.m_LimitDirection = a_Side;
        l_limiter.Initialize(VIEW_SIZE);
        return l_limiter;
    }

    public Checkpoint AddCheckpoint(float a_X, float a_Y) {
        return m_Checkpoint = Add("Checkpoint", null, a_X, a_Y).AddComponent<Checkpoint>();
    }

    public Pushable AddBlock(float a_X, float a_Y) {
        GameObject l_object = Add("Block", m_Map, a_X, a_Y, PUSHABLE);
        // A 20 by 20 square centred on the object, the same size as m_CollisionBoxSize.
        l_object.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-10, -10), new Vector2(-10, 10), new Vector2(10, 10), new Vector2(10, -10) };
        m_Block = l_object.AddComponent<Pushable>();
        // Unlike the player's, the block's strong layers leave out PUSHABLE, so the block does not
        // collide with itself as a pushable.
        m_Block.m_StrongCollisionLayers = Layers(GROUND, GRIP[0], GRIP[1], GRIP[2], GRIP[3]);
        m_Block.m_OneWayCollisionLayers = Layers(ONE_WAY);
        m_Block.m_CollisionBoxSize = new Vector2(20, 20);
        m_Block.m_CollisionMargin = 1;
        return m_Block;
    }

    /// <summary>A platform 40 wide whose path starts at its own position and goes through a_Points.</summary>
    public MovingPlatform AddPlatform(string a_Name, bool a_StartOnAwake, PlatformMovementType a_Type, float a_Speed, params Vector2[] a_Points) {
        // a_Points must hold at least one point. The parent sits at the first point, and each
        // later point becomes a Path child placed by world position; for the lift, Point1 is at
        // (1000,60) and Point2 at (1060,60).
        GameObject l_object = Add(a_Name, null, a_Points[0].x, a_Points[0].y);
        GameObject l_platform = Add("Platform", l_object.transform, 0, 0, GROUND);
        l_platform.AddComponent<Movable>();
        // The platform surface is a flat edge 40 wide on the GROUND layer, centred on the platform
        // object.
        l_platform.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-20, 0), new Vector2(20, 0) };
        Transform l_path = Add("Path", l_object.transform, 0, 0).transform;
        for (int i = 1; i < a_Points.Length; i++) {
            Add("Point" + i, l_path, 0, 0).transform.position = a_Points[i];
        }
        MovingPlatform l_moving = l_object.AddComponent<MovingPlatform>();
        l_moving.m_StartOnAwake = a_StartOnAwake;
        l_moving.m_MovementType = a_Type;
        l_moving.m_Speed = a_Speed;
        return l_moving;
    }

    /// <summary>The player, with its fields set as the inspector would; it starts at the checkpoint.</summary>
    public WillisPlayerController AddPlayer() {
        GameObject l_object = Add("Player", null, 0, 0);
        Add("Sprite", l_object.transform, 0, 0).AddComponent<tk2dSprite>().gameObject.AddComponent<tk2dSpriteAnimator>();
        // Button sits 24 above the player and starts fully transparent. Describe prints "hidden"
        // while the alpha is 0.
        Add("Button", l_object.transform, 0, 24).AddComponent<tk2dSprite>().color = Color.clear;
        Transform l_particles = Add("Particles", l_object.transform, 0, 0).transform;
        // At -11, half the 22-high box below the centre, this particle system sits at the player's
        // feet.
        Add("ParticleJump", l_particles, 0, -11).AddComponent<ParticleSystem>();
        Add("ParticleWall", l_particles, 0, 0).AddComponent<ParticleSystem>();
        m_Player = l_object.AddComponent<WillisPlayerController>();
        m_Player.m_StrongCollisionLayers = Layers(GROUND, PUSHABLE, GRIP[0], GRIP[1], GRIP[2], GRIP[3]);
        m_Player.m_OneWayCollisionLayers = Layers(ONE_WAY);
        m_Player.m_GripCollisionLayers = Layers(GRIP[0], GRIP[1], GRIP[2], GRIP[3]);
        // Layers gives a one-element array here, and only that element is kept.
        m_Player.m_MortalCollisionLayer = Layers(MORTAL)[0];
        m_Player.m_CollisionBoxSize = new Vector2(14, 22);
        m_Player.m_CollisionMargin = 2;
        m_Player.m_HorizontalRayCount = m_Player.m_VerticalRayCount = 3;
        // At 900 per second and 1/60 s per frame, the ground speed changes by 15 per frame, so
        // going from 0 to 90 takes 6 frames.
        m_Player.m_GroundMaxSpeed = 90;
        m_Player.m_GroundAcceleration = 900;
        m_Player.m_JumpVelocity = 330;
        // processJump scales the jump by 0.8 to the power of the jumps since landing, so
        // successive jumps start at 330, 264 and 211.2.
        m_Player.m_MultipleJumpDecay = 0.2f;
        m_Player.m_MaxPushingVelocity = 30;
        // Pushable.StartPushing moves the block at m_MaxPushingVelocity, here 30, a third of
        // running speed.
        m_Player.m_PushingAcceleration = 3000;
        m_Player.m_ControlType = ControlType.A;
        return m_Player;
    }

    public static SingleUnityLayer[] Layers(params int[] a_Layers) {
        // Indices keep their order, and no arguments give an empty array.
        return a_Layers.Select(l => new SingleUnityLayer { m_LayerIndex = l }).ToArray();
    }

    /// <summary>Centres the camera on the player within the limiters, under the world's rotation, then runs one frame.</summary>
    public void Frame(params KeyCode[] a_Held) {
        // Before AddPlayer has run, the camera stays where it is and only the engine steps.
        if (m_Player != null) {
            Vector2 l_centre = m_Player.transform.position;
            foreach (ScrollingLimiter l_limiter in m_Map.gameObject.GetComponentsInChildren<ScrollingLimiter>()) {
                // Each limiter clamps the centre left by the one before it, using the player's
                // rotation read as a Direction.
                l_limiter.ApplyLimit((Direction)m_Player.m_CurrentRotationDirection, ref l_centre);
            }
            // Only the camera root moves, so a shake running on its child still adds its offset on
            // top.
            m_Camera.position = l_centre;
        }
        Engine.Step(a_Held);
    }

    public string Describe() {
        tk2dSprite l_button = m_Player.transform.FindChild("Button").GetComponent<tk2dSprite>();
        tk2dSpriteAnimator l_animator = m_Player.m_SpriteAnimator;
        // Positions are cast to Vector2, whose ToString prints one decimal, for example (40.0,
        // 11.0). The clip prints as "-" when nothing plays, and the button's sprite name appears
        // only while its alpha is above 0.
        return string.Format("frame {0} player {1} velocity {2} {3}{4} clip {5} sounds [{6}] checkpoint {7} ferry {8} lift {9} block {10} camera {11} button {12} text \"{13}\"",
            Engine.frameCount, (Vector2)m_Player.transform.position, m_Player.m_Velocity, m_Player.WillisState, m_Player.m_Dead ? " dead" : "",
            l_animator.Playing ? l_animator.CurrentClip.name : "-", string.Join(" ", DarkTonic.MasterAudio.MasterAudio.Playing),
            (Vector2)m_Checkpoint.GetPosition(), (Vector2)m_Ferry.transform.FindChild("Platform").position, (Vector2)m_Lift.transform.FindChild("Platform").position,
            (Vector2)m_Block.transform.position, (Vector2)m_View.position, l_button.color.a > 0 ? l_button.CurrentSprite.name : "hidden", m_Typewriter.GetComponent<Text>().text);
    }
}
