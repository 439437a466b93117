/*
 * Checks single rules that the jobs rest on: where a body's rays start and point and which side
 * each hit counts for, one-way ledges, corner rays, a lone bottom ray, platform waypoint order and
 * wrapping, limiter sides under each world rotation, clip priority, repeated kills and grips after
 * a map turn. Scenes come from the JobTests helpers or are built directly on LevelScene, then
 * stepped frame by frame.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on, where a fault could hide.</summary>
public class RuleTests {
    [Fact]
    public void RaysAreLaidOutSideBySideAndEachBlockCountsForItsOwnDirection() {
        LevelScene l_scene = new LevelScene();
        l_scene.AddEdge("Floor", LevelScene.GROUND, -500, 0, 500, 0);
        l_scene.AddEdge("Wall", LevelScene.GROUND, 16, 0, 16, 100);
        // The centre is at (0, 24), so a box 48 high rests its bottom on the floor at y 0, and a
        // box 32 wide puts its right side on the wall at x 16.
        MovableController l_body = LevelScene.Add("Body", null, 0, 24).AddComponent<MovableController>();
        l_body.m_StrongCollisionLayers = LevelScene.Layers(LevelScene.GROUND);
        l_body.m_OneWayCollisionLayers = LevelScene.Layers();
        l_body.m_CollisionBoxSize = new Vector2(32, 48);
        l_body.m_CollisionMargin = 2;
        l_body.m_VerticalRayCount = 2;
        l_body.m_HorizontalRayCount = 3;
        // There are 14 rays: 2 on the top, 3 on the right, 2 on the bottom, 3 on the left and 4 at
        // the corners.
        Vector2[] l_origins = new Vector2[14], l_directions = new Vector2[14];
        l_body.BuildRays(ref l_origins, ref l_directions);
        // Origins are relative to the centre. Side rays are inset by the margin of 2 from the half
        // sizes 16 and 24, so top rays sit at x ±14 and right rays at y −22, 0 and 22. Corner rays
        // start at the box corners (±16, ±24).
        float[] l_xy = { -14, 24, 14, 24, 16, -22, 16, 0, 16, 22, -14, -24, 14, -24, -16, -22, -16, 0, -16, 22, 16, 24, 16, -24, -16, -24, -16, 24 };
        Assert.Equal(Enumerable.Range(0, 14).Select(i => new Vector2(l_xy[2 * i], l_xy[2 * i + 1])), l_origins);
        Vector2[] l_sides = PhysicsConstants.VECTORS_DIRECTION;
        // Side rays point along VECTORS_DIRECTION in the order top, right, bottom, left. The
        // corner rays point diagonally outward, starting top-right and going clockwise.
        Assert.Equal(new[] { l_sides[0], l_sides[0], l_sides[1], l_sides[1], l_sides[1], l_sides[2], l_sides[2], l_sides[3], l_sides[3], l_sides[3] }, l_directions.Take(10));
        Assert.Equal(new[] { new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, -1), new Vector2(-1, 1) }, l_directions.Skip(10));
        for (int i = 0; i < 5; i++) {
            Engine.Step();
        }
        // Only the right rays reach the wall and only the bottom rays reach the floor, so the hits
        // are filed as null, Wall, Floor, null, and the body does not move.
        Assert.Equal(new[] { null, "Wall", "Floor", null }, l_body.m_CollisionObjects.Select(o => o == null ? null : o.name));
        Assert.Equal(24, l_body.transform.position.y, 3);
    }

    [Fact]
    public void AOneWayLedgeIsPassedFromBelowAndStoodOnFromAbove() {
        LevelScene l_scene = JobTests.Flat();
        // The ledge at y 40 is one-way: the jump passes up through it, and the player lands on it
        // with its centre at 40 + 11 = 51.
        l_scene.AddEdge("Ledge", LevelScene.ONE_WAY, 0, 40, 80, 40);
        JobTests.Run(l_scene, 2);
        JobTests.Jump(l_scene, KeyCode.Space, 60);
        Assert.Equal(51, l_scene.m_Player.transform.position.y, 3);
    }

    [Fact]
    public void ACornerRayCatchesAnEdgeThatTheBottomRaysMiss() {
        LevelScene l_scene = JobTests.Flat(93.5f, 40);
        l_scene.m_Map.FindChild("Floor").GetComponent<EdgeCollider2D>().points = new[] { new Vector2(100, 0), new Vector2(200, 0) };
        // A desired velocity of 1 drifts the player slowly right as it falls from y 40 toward a
        // floor that begins at x 100.
        l_scene.m_Player.m_DesiredVelocity = 1;
        for (int i = 0; i < 30 && !l_scene.m_Player.m_CollisionFlags[(int)Direction.BOTTOM]; i++) {
            l_scene.Frame();
        }
        Assert.Equal(11, l_scene.m_Player.transform.position.y, 3);
        // The landing must be filed under the bottom direction, the side that the test name
        // credits to a corner ray.
        Assert.Equal("Floor", l_scene.m_Player.m_CollisionObjects[(int)Direction.BOTTOM].name);
    }

    [Fact]
    public void TheFirstBottomRayOnTheGroundHoldsThePlayerThoughTheOthersMiss() {
        // The centre at x 104 is past the floor's end at x 100, so the player overhangs the edge
        // yet must stay at y 11.
        LevelScene l_scene = JobTests.Flat(104, 11);
        l_scene.m_Map.FindChild("Floor").GetComponent<EdgeCollider2D>().points = new[] { new Vector2(-500, 0), new Vector2(100, 0) };
        JobTests.Run(l_scene, 30);
        Assert.Equal(11, l_scene.m_Player.transform.position.y, 3);
    }

    [Theory]
    [InlineData(PlatformMovementType.BackAndForth, "1 2 1 0 1 2")]
    [InlineData(PlatformMovementType.Loop, "1 2 0 1 2 0")]
    public void APlatformStartedOnAwakeGoesRoundItsPathInOrder(PlatformMovementType a_Type, string a_Order) {
        MovingPlatform l_platform = new LevelScene().AddPlatform("P", true, a_Type, 60, Vector2.zero, new Vector2(30, 0), new Vector2(30, 30));
        string l_visited = "";
        // l_last starts at 0, the first waypoint, and each change of m_CurrentIndex is recorded.
        // BackAndForth must reverse at the ends, while Loop wraps from 2 back to 0.
        for (int i = 0, l_last = 0; i < 400; i++) {
            Engine.Step();
            if (l_platform.m_CurrentIndex != l_last) {
                l_last = l_platform.m_CurrentIndex;
                l_visited += l_last + " ";
            }
        }
        Assert.StartsWith(a_Order, l_visited);
    }

    [Fact]
    public void MoveToNextWrapsRoundThePathAndIgnoresCallsDuringALeg() {
        MovingPlatform l_platform = new LevelScene().AddPlatform("P", false, PlatformMovementType.Loop, 60, Vector2.zero, new Vector2(30, 0), new Vector2(30, 30));
        Engine.Step();
        // From index 0, MoveToNext(−1) wraps to the last index, 2. The +1 call one step later
        // falls during that leg and is ignored, so after 60 steps the platform rests at (30, 30).
        l_platform.MoveToNext(-1);
        Engine.Step();
        l_platform.MoveToNext(1);
        for (int i = 0; i < 60; i++) {
            Engine.Step();
        }
        Assert.Equal(2, l_platform.m_CurrentIndex);
        Assert.Equal(30, l_platform.transform.FindChild("Platform").position.x, 0);
        Assert.Equal(30, l_platform.transform.FindChild("Platform").position.y, 0);
    }

    [Fact]
    public void EachLimiterSideClampsTheAxisThatTheWorldRotationTurnsItTo() {
        new LevelScene();
        // For a 320 × 180 size the half sizes are 160 and 90. With the limiter at (100, 50), this
        // gives 50 − 90, 100 − 160, 50 + 90 and 100 + 160 for sides 0 to 3.
        Vector2[] l_byTurn = { new Vector2(0, -40), new Vector2(-60, 0), new Vector2(0, 140), new Vector2(260, 0) };
        for (int l_side = 0; l_side < 4; l_side++) {
            ScrollingLimiter l_limiter = LevelScene.Add("Limit", null, 100, 50).AddComponent<ScrollingLimiter>();
            l_limiter.m_LimitDirection = (Direction)l_side;
            l_limiter.Initialize(new Vector2(320, 180));
            for (int l_rotation = 0; l_rotation < 4; l_rotation++) {
                Vector2 l_centre = Vector2.zero;
                l_limiter.ApplyLimit((Direction)l_rotation, ref l_centre);
                // The rotation changes which entry a side yields: side 1 under rotation 1 uses
                // entry 0, (0, −40).
                Assert.Equal(l_byTurn[(l_side - l_rotation + 4) % 4], l_centre);
            }
        }
    }

    [Fact]
    public void AClipOfLowerPriorityDoesNotCutTheGripClip() {
        LevelScene l_scene = JobTests.Chimney();
        JobTests.Run(l_scene, 1);
        // The idle clip must not replace the grip clip, while the tow clip does.
        l_scene.m_Player.PlayAnimation(GameConstants.ANIM_PLAYER_IDLE);
        Assert.Equal(GameConstants.ANIM_PLAYER_STUCK + "-1", JobTests.Clip(l_scene));
        l_scene.m_Player.PlayAnimation(GameConstants.ANIM_PLAYER_TOW + "0");
        Assert.Equal(GameConstants.ANIM_PLAYER_TOW + "0", JobTests.Clip(l_scene));
    }

    [Fact]
    public void KillingTheDeadPlayerStartsNoSecondRespawn() {
        LevelScene l_scene = JobTests.Flat();
        JobTests.Run(l_scene, 1);
        l_scene.m_Player.Kill();
        JobTests.Run(l_scene, 15);
        // The second Kill comes 15 frames into death and must start nothing. The respawn still
        // comes 30 frames after the first Kill, and once alive, a player moved to x 200 must stay
        // there.
        l_scene.m_Player.Kill();
        JobTests.Run(l_scene, 16);
        Assert.False(l_scene.m_Player.m_Dead);
        l_scene.m_Player.transform.position = new Vector3(200, 11, 0);
        JobTests.Run(l_scene, 30);
        Assert.Equal(200, l_scene.m_Player.transform.position.x, 3);
    }

    [Fact]
    public void AfterATurnAWallGripsByTheDigitOfItsSideInTheTurnedMap() {
        LevelScene l_scene = JobTests.Flat(40, 11, LevelScene.GRIP[2]);
        JobTests.Run(l_scene, 1);
        l_scene.m_Player.Rotate(1);
        JobTests.Run(l_scene, 8);
        l_scene.m_Player.m_DesiredVelocity = 90;
        for (int i = 0; i < 30 && l_scene.m_Player.WillisState != WillisStates.STUCK; i++) {
            l_scene.Frame();
        }
        Assert.Equal(WillisStates.STUCK, l_scene.m_Player.WillisState);
        // The floor, turned a quarter turn about (40, 19), becomes a wall at x 59. The player
        // grips it with its centre 7 away, at x 52.
        Assert.Equal(52, l_scene.m_Player.transform.position.x, 3);
    }
}
