/*
 * Stages of a turn, from the leader's decision through to cleanup.
 */
namespace GloryToRome.Engine.Models;

public enum TurnPhase
{
    LeaderDecision,
    FollowPhase,
    ActionPhase,
    Cleanup,
}
