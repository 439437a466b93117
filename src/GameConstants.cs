using UnityEngine;

/// <summary>
/// Clip names of the player's sprite animator. TOW, THROW and STUCK are suffixed by a direction or
/// a facing.
/// </summary>
public class GameConstants {
    public static readonly string ANIM_PLAYER_IDLE = "PlayerIdle";
    public static readonly string ANIM_PLAYER_RUN = "PlayerRun";
    public static readonly string ANIM_PLAYER_JUMP_ASC = "PlayerJumpAsc";
    public static readonly string ANIM_PLAYER_JUMP_DSC = "PlayerJumpDsc";
    public static readonly string ANIM_PLAYER_TOW = "PlayerTow";
    public static readonly string ANIM_PLAYER_THROW = "PlayerThrow";
    public static readonly string ANIM_PLAYER_PUSH = "PlayerPush";
    public static readonly string ANIM_PLAYER_STUCK = "PlayerStuck";
    public static readonly string ANIM_PLAYER_CROUCH = "PlayerCrouch";
}
