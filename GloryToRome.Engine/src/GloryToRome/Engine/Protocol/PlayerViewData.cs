using GloryToRome.Engine.Models;

namespace GloryToRome.Engine.Protocol;

/// <summary>
/// Everything one seat may see of the table: the public boards and that seat's own hand.
/// </summary>
public sealed record PlayerViewData(
    int ViewerIndex,
    GameVersion Version,
    int TurnNumber,
    TurnPhase Phase,
    Role? LedRole,
    int LeaderIndex,
    int DeckCount,
    int JackCount,
    IReadOnlyList<CardView> Pool,
    IReadOnlyList<SiteCountsView> Sites,
    IReadOnlyList<PlayerPublicView> Players,
    IReadOnlyList<CardView> Hand);
