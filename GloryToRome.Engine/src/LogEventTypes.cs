namespace GloryToRome.Engine.Models;

/// <summary>
/// Discriminated types for the structured game log. Each engine mutation emits
/// zero or more events describing what changed and who was involved.
/// Adding a new kind of effect means adding a new subclass —
/// the discriminator is structural, never parsed from a string.
/// </summary>
public abstract partial record LogEvent;

/// <summary>A player led the round with a role.</summary>
public sealed record LeadEvent(int PlayerIndex, string PlayerName, Role Role) : LogEvent;

/// <summary>A player followed the round with a role.</summary>
public sealed record FollowEvent(int PlayerIndex, string PlayerName, Role Role) : LogEvent;

/// <summary>A player thought and drew cards.</summary>
public sealed record ThinkerEvent(int PlayerIndex, string PlayerName, bool IsAcademy, bool TookJack, int CardsDrawn) : LogEvent;

/// <summary>A Legionary demand by an attacker was resolved.</summary>
public sealed record LegionaryDemandEvent(int AttackerIndex, string AttackerName, LegionaryResolution Resolution) : LogEvent;

/// <summary>The game ended.</summary>
public sealed record GameOverEvent(GameEndReason? Reason) : LogEvent;

/// <summary>A client was hired for a player.</summary>
public sealed record ClientHiredEvent(int PlayerIndex, string PlayerName, Role ClientRole, CardName Card) : LogEvent;

/// <summary>A client was hired from the player's own hand.</summary>
public sealed record ClientHiredFromHandEvent(int PlayerIndex, string PlayerName, Role ClientRole, CardName Card) : LogEvent;

/// <summary>A client was hired from the deck for a player.</summary>
public sealed record ClientHiredFromDeckEvent(int PlayerIndex, string PlayerName) : LogEvent;
