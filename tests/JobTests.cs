/*
 * Drives the example scene frame by frame through LevelScene and checks each job end to end:
 * running, jumping, collision with floors, walls and ceilings, moving platforms, wall grips,
 * pushing, death and respawn, checkpoints, map rotation, the camera rig, shaking, typewriter text
 * and collider conversion. Flat, Run, Jump, Clip and Sprite build a scene and read its state, and
 * RuleTests uses them as well. Most tests build a scene, hold keys for a counted number of frames,
 * then compare positions, speeds, clips, sounds or particle counts with values worked out from the
 * level's layout.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one world: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of the project, each through the example's scene code.</summary>
public class JobTests {
    /// <summary>A floor at y 0 and the player at the checkpoint, standing on it when its centre is at y 11.</summary>
    internal static LevelScene Flat(float a_X = 40, float a_Y = 11, int a_FloorLayer = -1) {
        LevelScene l_scene = new LevelScene();
        // A negative a_FloorLayer means LevelScene.GROUND; any other value puts the floor on that
        // layer, as the grip test after a turn does with GRIP[2].
        l_scene.AddEdge("Floor", a_FloorLayer < 0 ? LevelScene.GROUND : a_FloorLayer, -500, 0, 1500, 0);
        l_scene.AddCheckpoint(a_X, a_Y);
        l_scene.AddPlayer();
        return l_scene;
    }

    internal static void Run(LevelScene a_Scene, int a_Frames, params KeyCode[] a_Keys) {
        for (int i = 0; i < a_Frames; i++) {
            // Every frame gets the same held keys, so calling Run with no keys gives that many
            // idle frames.
            a_Scene.Frame(a_Keys);
        }
    }

    internal static string Clip(LevelScene a_Scene) {
        // Gives the name of the clip that the player's sprite animator is on, for comparison with
        // the animation constants.
        return a_Scene.m_Player.m_SpriteAnimator.CurrentClip.name;
    }

    internal static tk2dSprite Sprite(LevelScene a_Scene, string a_Child) {
        // Finds a named child of the player, such as "Sprite" or "Button", and returns its
        // tk2dSprite for flip, alpha and sprite checks.
        return a_Scene.m_Player.transform.FindChild(a_Child).GetComponent<tk2dSprite>();
    }

    [Fact]
    public void RunAcceleratesToGroundSpeedAndTurnsTheSprite() {
        LevelScene l_scene = Flat();
        // The expected speeds show a gain of 15 units a frame up to a cap: 45 after 3 frames.
        // Thirteen frames at that rate would give 195, so a speed of 90 after 10 more frames shows
        // the cap.
        Run(l_scene, 3, KeyCode.RightArrow);
        Assert.Equal(45, l_scene.m_Player.m_Velocity.x, 3);
        Run(l_scene, 10, KeyCode.RightArrow);
        Assert.Equal(90, l_scene.m_Player.m_Velocity.x, 3);
        Assert.Equal(GameConstants.ANIM_PLAYER_RUN, Clip(l_scene));
        Assert.Contains(SoundConstants.SOUND_RUN, MasterAudio.Playing);
        // Twenty frames of left arrow must swing the speed from +90 to -90 and flip the sprite.
        // Ten keyless frames then bring it to 0 and stop the run sound.
        Run(l_scene, 20, KeyCode.LeftArrow);
        Assert.Equal(-90, l_scene.m_Player.m_Velocity.x, 3);
        Assert.True(Sprite(l_scene, "Sprite").FlipX);
        Run(l_scene, 10);
        Assert.Equal(0, l_scene.m_Player.m_Velocity.x, 3);
        Assert.Equal(GameConstants.ANIM_PLAYER_IDLE, Clip(l_scene));
        Assert.DoesNotContain(SoundConstants.SOUND_RUN, MasterAudio.Playing);
    }

    /// <summary>Jumps with a_Key held for a_Hold frames and returns the highest centre reached before landing.</summary>
    internal static float Jump(LevelScene a_Scene, KeyCode a_Key, int a_Hold) {
        float l_peak = a_Scene.m_Player.transform.position.y;
        // The i == 0 term forces the first frame, since the player starts with its bottom flag
        // set. After that the loop ends on the first frame the bottom flag is set again, which is
        // the landing.
        for (int i = 0; i == 0 || !a_Scene.m_Player.m_CollisionFlags[(int)Direction.BOTTOM]; i++) {
            // The key is held for the first a_Hold frames and released after them, so callers can
            // compare a full jump with a cut one.
            a_Scene.Frame(i < a_Hold ? new[] { a_Key } : new KeyCode[0]);
            l_peak = System.Math.Max(l_peak, a_Scene.m_Player.transform.position.y);
        }
        return l_peak;
    }

    [Theory]
    [InlineData(ControlType.A, KeyCode.Space)]
    [InlineData(ControlType.C, KeyCode.Q)]
    public void JumpKeyJumpsAndReleasingItCutsTheRise(ControlType a_Type, KeyCode a_Key) {
        LevelScene l_scene = Flat();
        l_scene.m_Player.m_ControlType = a_Type;
        // Two keyless frames let the player settle on the floor before the jump key is pressed.
        Run(l_scene, 2);
        Run(l_scene, 1, a_Key);
        // One frame after the press, the vertical speed must be 330 less 981/60, about 313.65.
        Assert.Equal(330 - 981f / 60, l_scene.m_Player.m_Velocity.y, 3);
        Assert.Equal(GameConstants.ANIM_PLAYER_JUMP_ASC, Clip(l_scene));
        Assert.Contains(SoundConstants.SOUND_JUMP, MasterAudio.Playing);
        ParticleSystem l_dust = l_scene.m_Player.transform.FindChild("Particles/ParticleJump").GetComponent<ParticleSystem>();
        int l_dustBefore = l_dust.particleCount;
        float l_full = Jump(l_scene, a_Key, 60);
        Assert.Equal(11, l_scene.m_Player.transform.position.y, 3);
        Assert.Equal(GameConstants.ANIM_PLAYER_CROUCH, Clip(l_scene));
        Assert.Contains(SoundConstants.SOUND_LANDING, MasterAudio.Playing);
        Assert.InRange(l_dust.particleCount - l_dustBefore, 2, 4);
        Run(l_scene, 10);
        // A jump released after 4 frames must peak more than 20 units below the jump held for 60
        // frames.
        Assert.True(Jump(l_scene, a_Key, 4) < l_full - 20);
    }

    [Fact]
    public void TheRayBoxStopsFlushOnFloorsWallsAndCeilings() {
        // Starting at y 30, the player first falls onto the floor. The wall and the ceiling are
        // reached afterwards.
        LevelScene l_scene = Flat(40, 30);
        l_scene.AddEdge("Wall", LevelScene.GROUND, 100, 0, 100, 300);
        l_scene.AddEdge("Ceiling", LevelScene.GROUND, -500, 50, 90, 50);
        Run(l_scene, 30);
        Assert.Equal(11, l_scene.m_Player.transform.position.y, 3);
        Run(l_scene, 60, KeyCode.RightArrow);
        // The centre stops 7 short of the wall at x 100. Its jump then peaks at 39, 11 below the
        // ceiling at y 50, the same 11 it keeps above the floor.
        Assert.Equal(93, l_scene.m_Player.transform.position.x, 3);
        Assert.Equal(39, Jump(l_scene, KeyCode.Space, 60), 3);
    }

    [Fact]
    public void APlatformFollowsItsPathAndCarriesItsRider() {
        LevelScene l_scene = Flat(0, 60);
        // Started on awake, the platform runs between (0, 30) and (60, 30) at 30 units a second.
        // The player starts above it at (0, 60) and lands on it.
        MovingPlatform l_ferry = l_scene.AddPlatform("Ferry", true, PlatformMovementType.BackAndForth, 30, new Vector2(0, 30), new Vector2(60, 30));
        Transform l_platform = l_ferry.transform.FindChild("Platform");
        Run(l_scene, 30);
        // After 30 frames the platform is at x 30 × 30/60 = 15, and the rider's centre sits at y
        // 30 + 11 = 41.
        Assert.Equal(15, l_platform.position.x, 3);
        Assert.Equal(41, l_scene.m_Player.transform.position.y, 3);
        float l_offset = l_scene.m_Player.transform.position.x - l_platform.position.x;
        Run(l_scene, 50);
        // After 80 frames in all, the platform is at 30 × 80/60 = 40. The unchanged offset shows
        // that the rider moved with it.
        Assert.Equal(40, l_platform.position.x, 3);
        Assert.Equal(l_offset, l_scene.m_Player.transform.position.x - l_platform.position.x, 3);
    }

    [Fact]
    public void ARiderThatWalksFromTheGroundOntoAPlatformIsCarried() {
        LevelScene l_scene = Flat();
        // The shortened floor ends at x 100, leaving a gap before the platform at x 120. Both are
        // at y 0, so the player crosses onto the platform by running.
        l_scene.m_Map.FindChild("Floor").GetComponent<EdgeCollider2D>().points = new[] { new Vector2(-500, 0), new Vector2(100, 0) };
        // Not started on awake, the platform stays at its first waypoint until MoveToNext is
        // called, once the player is already on it.
        MovingPlatform l_ferry = l_scene.AddPlatform("Ferry", false, PlatformMovementType.Loop, 30, new Vector2(120, 0), new Vector2(220, 0));
        Run(l_scene, 60, KeyCode.RightArrow);
        Run(l_scene, 20);
        // The offset is measured from 120, the first waypoint, where the platform still stands.
        float l_offset = l_scene.m_Player.transform.position.x - 120;
        l_ferry.MoveToNext(1);
        Run(l_scene, 60);
        Assert.Equal(11, l_scene.m_Player.transform.position.y, 3);
        Assert.Equal(l_offset, l_scene.m_Player.transform.position.x - l_ferry.transform.FindChild("Platform").position.x, 3);
    }

    /// <summary>A chimney: a grip wall gripped from the right at x 100, one gripped from the left at x 60 above y 30.</summary>
    internal static LevelScene Chimney() {
        LevelScene l_scene = Flat(80, 11);
        l_scene.AddEdge("Right", LevelScene.GRIP[1], 100, 0, 100, 300);
        l_scene.AddEdge("Left", LevelScene.GRIP[3], 60, 30, 60, 300);
        Run(l_scene, 1);
        // Holding right and jump for up to 30 frames sends the player into the right wall. The
        // loop stops as soon as the player is stuck.
        for (int i = 0; i < 30 && l_scene.m_Player.WillisState != WillisStates.STUCK; i++) {
            l_scene.Frame(KeyCode.RightArrow, KeyCode.Space);
        }
        return l_scene;
    }

    [Fact]
    public void AJumpIntoAGripWallSticksAndEachTowJumpIsWeaker() {
        LevelScene l_scene = Chimney();
        WillisPlayerController l_player = l_scene.m_Player;
        Assert.Equal(WillisStates.STUCK, l_player.WillisState);
        Assert.Equal(Vector2.zero, l_player.m_Velocity);
        // Gripping the right wall, the player faces -1, away from it.
        Assert.Equal(-1, l_player.m_FacingDirection);
        Run(l_scene, 20);
        Assert.Equal(GameConstants.ANIM_PLAYER_STUCK + "-1", Clip(l_scene));
        // The centre rests 7 short of the wall at x 100.
        Assert.Equal(93, l_player.transform.position.x, 3);
        Run(l_scene, 1, KeyCode.Space);
        // A tow jump starts from 0.8 of the jump speed of 330, less one frame of 981/60. The next
        // tow jump starts from 0.8 × 0.8 = 0.64 of it.
        Assert.Equal(330 * 0.8f - 981f / 60, l_player.m_Velocity.y, 3);
        for (int i = 0; i < 60 && l_player.WillisState != WillisStates.STUCK; i++) {
            l_scene.Frame();
        }
        // The player crosses to the left wall at x 60, sticks 7 from it at x 67, and now faces +1.
        Assert.Equal(67, l_player.transform.position.x, 3);
        Assert.Equal(1, l_player.m_FacingDirection);
        Run(l_scene, 1, KeyCode.Space);
        Assert.Equal(330 * 0.64f - 981f / 60, l_player.m_Velocity.y, 3);
    }

    [Fact]
    public void RunningIntoAGroundedBlockPushesItUntilTheKeyIsReleased() {
        LevelScene l_scene = Flat();
        Pushable l_block = l_scene.AddBlock(100, 10);
        // After 60 frames of running, the player has reached the block and is pushing it.
        Run(l_scene, 60, KeyCode.RightArrow);
        Assert.Equal(WillisStates.PUSHING, l_scene.m_Player.WillisState);
        Assert.Equal(GameConstants.ANIM_PLAYER_PUSH, Clip(l_scene));
        float l_x = l_block.transform.position.x;
        Run(l_scene, 30, KeyCode.RightArrow);
        // Thirty frames of pushing must move the block 15 units, half a unit a frame, checked to
        // one decimal place.
        Assert.Equal(l_x + 15, l_block.transform.position.x, 1);
        Run(l_scene, 1);
        // A single keyless frame ends the push, and the block then stays where it stopped.
        Assert.Equal(WillisStates.OFF, l_scene.m_Player.WillisState);
        l_x = l_block.transform.position.x;
        Run(l_scene, 30);
        Assert.Equal(l_x, l_block.transform.position.x, 3);
    }

    [Fact]
    public void TheMortalLayerKillsAndTheSceneManagerRespawnsAtTheCheckpoint() {
        LevelScene l_scene = Flat();
        // The spikes are one edge of three segments: up at x 100, across at y 4 and down at x 110.
        l_scene.AddEdge("Spikes", LevelScene.MORTAL, 100, 0, 100, 4, 110, 4, 110, 0);
        for (int i = 0; i < 120 && !l_scene.m_Player.m_Dead; i++) {
            l_scene.Frame(KeyCode.RightArrow);
        }
        Assert.True(l_scene.m_Player.m_Dead);
        Assert.Equal(0, Sprite(l_scene, "Sprite").color.a);
        Assert.Contains(SoundConstants.SOUND_DEATH, MasterAudio.Playing);
        // The blood effect is found under the name that an instantiated copy gets, and it must
        // have emitted 50 particles.
        Assert.Equal(50, GameObject.Find("ParticleBlood(Clone)").GetComponent<ParticleSystem>().particleCount);
        Run(l_scene, 1, KeyCode.RightArrow);
        Assert.NotEqual(Vector3.zero, l_scene.m_Manager.m_ScreenShake.transform.localPosition);
        // Twenty-nine frames after death the player is still dead. The thirtieth frame respawns it
        // at the checkpoint with the sprite visible again.
        Run(l_scene, 28, KeyCode.RightArrow);
        Assert.True(l_scene.m_Player.m_Dead);
        Run(l_scene, 1);
        Assert.False(l_scene.m_Player.m_Dead);
        Assert.Equal(new Vector2(40, 11), (Vector2)l_scene.m_Player.transform.position);
        Assert.Equal(1, Sprite(l_scene, "Sprite").color.a);
    }

    [Fact]
    public void TakingOffFromSolidGroundRecordsTheCheckpointAndTheFacing() {
        LevelScene l_scene = Flat();
        // A checkpoint facing -1 makes the placed player face left, so the sprite is flipped after
        // one frame.
        l_scene.m_Checkpoint.m_FacingDirection = -1;
        Run(l_scene, 1);
        Assert.Equal(new Vector2(40, 11), (Vector2)l_scene.m_Player.transform.position);
        Assert.True(Sprite(l_scene, "Sprite").FlipX);
        Run(l_scene, 20, KeyCode.RightArrow);
        Vector2 l_takeOff = l_scene.m_Player.transform.position;
        // Taking off from solid ground must move the checkpoint to the take-off point and record
        // the facing, +1 after running right.
        Run(l_scene, 1, KeyCode.RightArrow, KeyCode.Space);
        Assert.Equal(l_takeOff, (Vector2)l_scene.m_Checkpoint.GetPosition());
        Assert.Equal(1, l_scene.m_Checkpoint.m_FacingDirection);
    }

    [Fact]
    public void RotateTurnsTheMapAQuarterTurnAboutAPointAboveThePlayerWithoutGravity() {
        LevelScene l_scene = Flat();
        Run(l_scene, 1);
        // Rotate(1) starts a quarter turn. The height is checked 3 frames in to show that gravity
        // does not pull the player down during the turn.
        l_scene.m_Player.Rotate(1);
        Run(l_scene, 3);
        Assert.Equal(11, l_scene.m_Player.transform.position.y, 3);
        Run(l_scene, 10);
        Assert.Equal(90, l_scene.m_Map.eulerAngles.z, 3);
        // The map's origin (0, 0), turned 90° about (px, py), lands at (px + py, py − px). Setting
        // that to (59, −21) gives a pivot of (40, 19), 8 above the player's centre at (40, 11).
        Assert.Equal(59, l_scene.m_Map.position.x, 3);
        Assert.Equal(-21, l_scene.m_Map.position.y, 3);
        // Gravity is back on once the turn is over.
        Assert.True(l_scene.m_Player.m_AffectedByGravity);
    }

    [Fact]
    public void ShowButtonShowsTheSpriteOverThePlayerAndHideButtonHidesIt() {
        LevelScene l_scene = Flat();
        Run(l_scene, 1);
        l_scene.m_Player.ShowButton("ButtonJump");
        Assert.Equal(1, Sprite(l_scene, "Button").color.a);
        Assert.Equal("ButtonJump", Sprite(l_scene, "Button").CurrentSprite.name);
        l_scene.m_Player.HideButton();
        Assert.Equal(0, Sprite(l_scene, "Button").color.a);
    }

    [Fact]
    public void TheCameraCentreStaysWithinTheLimiters() {
        LevelScene l_scene = LevelScene.Build();
        Run(l_scene, 2);
        // In the full built level, the limiters must hold the view centre at (160, 30) after two
        // frames.
        Assert.Equal(new Vector2(160, 30), (Vector2)l_scene.m_View.position);
    }

    [Fact]
    public void PixelPerfectRoundsTheWorldPositionFromItsOwnOffsetEachFrame() {
        new LevelScene();
        Transform l_rig = new GameObject("Rig").transform;
        l_rig.position = new Vector3(10.4f, 3.6f, 0);
        // The view sits 0.3 right of the rig, so its world position is (10.7, 3.6), which rounds
        // to (11, 4).
        Transform l_view = LevelScene.Add("View", l_rig, 0.3f, 0).AddComponent<PixelPerfect>().transform;
        Engine.Step();
        Assert.Equal(new Vector2(11, 4), (Vector2)l_view.position);
        l_rig.position = new Vector3(20.1f, 0, 0);
        // With the rig at 20.1, the kept offset of 0.3 gives 20.4, which rounds to 20. Keeping the
        // rounded offset of 0.6 from the first frame would have given 21 instead.
        Engine.Step();
        Assert.Equal(new Vector2(20, 0), (Vector2)l_view.position);
    }

    [Fact]
    public void ScreenShakeMovesTheCameraWithinItsIntensityAndSettlesBack() {
        LevelScene l_scene = new LevelScene();
        Engine.Step();
        // The shake must move the camera off its rest position by at most 4, then return it to
        // zero within 31 further steps.
        l_scene.m_Manager.m_ScreenShake.Shake(ScreenShake.BuildVector(4, 0.2f, 0.3f));
        Engine.Step();
        Vector3 l_offset = l_scene.m_Manager.m_ScreenShake.transform.localPosition;
        Assert.InRange(l_offset.magnitude, 0.0001f, 4);
        for (int i = 0; i < 31; i++) {
            Engine.Step();
        }
        Assert.Equal(Vector3.zero, l_scene.m_Manager.m_ScreenShake.transform.localPosition);
    }

    [Fact]
    public void TypewriterRevealsLetterByLetterAndSkipShowsAll() {
        new LevelScene();
        TypewriterText l_writer = new GameObject("Dialog").AddComponent<Text>().gameObject.AddComponent<TypewriterText>();
        Text l_text = l_writer.GetComponent<Text>();
        string l_events = "";
        l_writer.OnStart += () => l_events += "start ";
        l_writer.OnStop += () => l_events += "stop";
        Engine.Step();
        l_writer.LaunchEffect("abc");
        // Launching shows the first letter at once. The rest stays in the string, wrapped in a
        // fully transparent colour tag.
        Assert.Equal("a<color=#00000000>bc</color>", l_text.text);
        Engine.Step();
        Engine.Step();
        // Each further letter takes two steps, so "abc" is whole after four steps, with OnStart
        // and OnStop each raised once.
        Assert.Equal("ab<color=#00000000>c</color>", l_text.text);
        Engine.Step();
        Engine.Step();
        Assert.Equal("abc", l_text.text);
        Assert.Equal("start stop", l_events);
        l_writer.LaunchEffect("hello");
        // Stop halts the reveal, so a step later only the first letter shows. Skip then shows the
        // whole text and ends playing.
        l_writer.Stop();
        Engine.Step();
        Assert.Equal("h<color=#00000000>ello</color>", l_text.text);
        l_writer.Skip();
        Assert.Equal("hello", l_text.text);
        Assert.False(l_writer.IsPlaying());
        l_writer.LaunchEffect("hello");
        // Calling LaunchEffect with no text right after a launch must still end on the whole
        // "hello". Twelve steps cover the four remaining letters at two steps each.
        l_writer.LaunchEffect();
        for (int i = 0; i < 12; i++) {
            Engine.Step();
        }
        Assert.Equal("hello", l_text.text);
    }

    [Fact]
    public void EdgeCollidersBecomePolygonCollidersThatStillCollide() {
        LevelScene l_scene = Flat();
        // With convertToTriggers set, the floor's edge collider must give way to a polygon
        // collider with the same points, marked as a trigger.
        l_scene.m_Map.GetComponent<EC2PC>().convertToTriggers = true;
        Run(l_scene, 30);
        GameObject l_floor = GameObject.Find("Floor");
        Assert.Null(l_floor.GetComponent<EdgeCollider2D>());
        PolygonCollider2D l_polygon = l_floor.GetComponent<PolygonCollider2D>();
        Assert.Equal(new[] { new Vector2(-500, 0), new Vector2(1500, 0) }, l_polygon.points);
        Assert.True(l_polygon.isTrigger);
        Assert.Equal(11, l_scene.m_Player.transform.position.y, 3);
    }

    [Fact]
    public void ThePlayerIgnoresTheKeysOutsideTheGameState() {
        LevelScene l_scene = Flat();
        // Outside the game state, the held keys must neither move the player nor start its
        // animator.
        l_scene.m_Manager.m_State = SceneState.INTRO;
        Run(l_scene, 30, KeyCode.RightArrow, KeyCode.Space);
        Assert.Equal(40, l_scene.m_Player.transform.position.x, 3);
        Assert.False(l_scene.m_Player.m_SpriteAnimator.Playing);
    }
}
