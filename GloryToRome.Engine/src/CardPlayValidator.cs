
namespace GloryToRome.Engine.Models;

/// <summary>
/// Validates a card play: leading (or not) a Petition or Palace,
/// and following with a matching single card.
/// </summary>
public static class CardPlayValidator
{
    /// <summary>
    /// Validates and resolves the led role for a multi-card play, or returns the role of
    /// a single card led.
    /// </summary>
    /// <param name="cards">The cards being led.</param>
    /// <param name="role">The declared role for the play (required for Jacks-only Palaces, petitions and Jack singles).</param>
    /// <param name="version">The active game version — determines how many cards a petition requires.</param>
    /// <param name="kind">Whether the cards are a Petition or a Palace. Defaults to Single.</param>
    /// <param name="palaceAllowed">Whether the player controls a completed Palace and may play a suit-consistent multi-card play.</param>
    /// <param name="craneAllowed">Whether a single card may be led as an Architect.</param>
    /// <param name="circusAllowed">Whether Circus permits 2-card petitions.</param>
    /// <returns>The role of the multi-card play or the single card's role; used as the led role for the round.</returns>
    public static Role ValidateAndResolveLead(List<Card> cards, Role? role, GameVersion version, PlayKind kind = PlayKind.Single, bool palaceAllowed = false, bool craneAllowed = false, bool circusAllowed = false)
    {
        // An empty list is rejected before any branch reads cards[0].
        if (cards.Count == 0)
        {
            throw new ArgumentException("At least one card must be played to lead.", nameof(cards));
        }

        // A single card ignores kind, so Petition or Palace with one card is treated as a plain
        // lead.
        if (cards.Count == 1)
        {
            var only = cards[0];
            if (only.IsJack)
            {
                // For single Jacks, a role must be declared to assign it to a concrete suit.
                if (!role.HasValue)
                {
                    throw new ArgumentException("A role must be specified when leading with a Jack.", nameof(role));
                }
                return role.Value;
            }

            // When Crane is allowed, a single card declared as Architect leads Architect.
            if (craneAllowed && role == Role.Architect)
            {
                return Role.Architect;
            }

            // Without Crane, a declared role on a non-Jack single card is ignored; the card's own
            // suit decides.
            return only.Name.Value.GetRole();
        }

        switch (kind)
        {
            case PlayKind.Petition:
                // The petition's own suit is discarded; the led role is the declared one, which
                // may differ from the cards' suit.
                ValidatePetitionCards(cards, version, circusAllowed);
                // Card composition is checked before the role, so a bad petition reports its cards
                // first even with no role.
                if (!role.HasValue)
                {
                    throw new ArgumentException("A role must be specified when petitioning.", nameof(role));
                }
                return role.Value;
            case PlayKind.Palace:
                if (!palaceAllowed)
                {
                    throw new ArgumentException("A palace multi-card play requires a completed Palace.", nameof(cards));
                }
                // A Palace play with any non-Jack card leads that card's suit and ignores the
                // declared role.
                return ValidatePalaceCards(cards, role);
            default:
                throw new ArgumentException("Multiple cards must be played as a Petition or a Palace play.", nameof(kind));
        }
    }

    /// <summary>
    /// Validates the cards a player wants to follow with.
    /// Multiple cards must form a legal petition or a suit-consistent Palace play;
    /// single cards must be Jacks or match the led role.
    /// </summary>
    /// <param name="cards">The cards being played.</param>
    /// <param name="ledRole">The suit currently being contested.</param>
    /// <param name="version">The active game version, used for petition card-count rules.</param>
    /// <param name="kind">Whether the cards are a Petition or a Palace.</param>
    /// <param name="palaceAllowed">Whether the player controls a completed Palace and may play a suit-consistent multi-card play.</param>
    /// <param name="craneAllowed">Whether any card may follow an Architect lead.</param>
    /// <param name="circusAllowed">Whether Circus permits Republic-size multi-card plays (2 cards).</param>
    public static void ValidateAndResolveFollow(List<Card> cards, Role ledRole, GameVersion version, PlayKind kind = PlayKind.Single, bool palaceAllowed = false, bool craneAllowed = false, bool circusAllowed = false)
    {
        if (cards.Count == 0)
        {
            throw new ArgumentException("At least one card must be played to follow.", nameof(cards));
        }

        // Following with one card also ignores kind, mirroring the lead rules.
        if (cards.Count == 1)
        {
            // Single cards in following must be Jacks or match the led role.
            var only = cards[0];
            // A Jack follows any led role, including Architect.
            if (only.IsJack)
            {
                return;
            }

            // When Crane is allowed, any card may follow an Architect lead.
            if (craneAllowed && ledRole == Role.Architect)
            {
                return;
            }

            var role = only.Name.Value.GetRole();
            if (role != ledRole)
            {
                throw new ArgumentException($"Card role {role} does not match the led role {ledRole}.", nameof(cards));
            }
            return;
        }

        switch (kind)
        {
            case PlayKind.Petition:
                // A petition follows whatever role was led, since its suit is not compared with
                // ledRole.
                ValidatePetitionCards(cards, version, circusAllowed);
                break;
            case PlayKind.Palace:
                if (!palaceAllowed)
                {
                    throw new ArgumentException("A Palace multi-card play requires a completed Palace.", nameof(cards));
                }
                // Jacks are skipped here, so a Palace follow made only of Jacks always passes.
                foreach (var card in cards.Where(c => !c.IsJack))
                {
                    var r = card.Name.Value.GetRole();
                    if (r != ledRole)
                    {
                        // With Crane and an Architect lead, mismatched suits are accepted in a
                        // Palace follow too.
                        if (!craneAllowed || ledRole != Role.Architect)
                        {
                            throw new ArgumentException($"Card role {r} does not match the led role {ledRole}.", nameof(cards));
                        }
                    }
                }
                break;
            default:
                throw new ArgumentException("Multiple cards must be played as a Petition or a Palace play.", nameof(kind));
        }
    }

    /// <summary>
    /// Verifies that all cards in the list are present in the given player's hand.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown when any card is not found in the player's hand.</exception>
    public static void ValidateCardsInHand(List<Card> cards, PlayerState player)
    {
        // Each card must be in the hand as many times as it is listed, so the same card listed
        // twice fails when the hand holds it once; matching depends on Card equality.
        foreach (var card in cards)
        {
            if (cards.Count(card.Equals) > player.Hand.Count(card.Equals))
            {
                throw new InvalidOperationException($"Card {card} is not in {player.Name}'s hand.");
            }
        }
    }

    /// <summary>
    /// Validates a petition's card composition: N cards in the matching suit, no Jacks.
    /// </summary>
    private static Role ValidatePetitionCards(List<Card> cards, GameVersion version, bool circusAllowed = false)
    {
        // Republic needs 2 cards and Imperium 3; Circus also allows 2 in a 3-card version.
        int expectedCardCount = version == GameVersion.Republic ? 2 : 3;

        if (cards.Count != expectedCardCount && !(circusAllowed && cards.Count == 2))
        {
            throw new ArgumentException($"Petition requires exactly {expectedCardCount} cards in {version}, but got {cards.Count}.", nameof(cards));
        }

        // Jacks are rejected before the suit check, so a Jack never reaches GetRole here.
        if (cards.Any(c => c.IsJack))
        {
            throw new ArgumentException("Jacks cannot be used in a petition.", nameof(cards));
        }

        // Count is at least 2 by now, so cards[0] exists.
        var firstRole = cards[0].Name.Value.GetRole();
        if (cards.Any(c => c.Name.Value.GetRole() != firstRole))
        {
            throw new ArgumentException("All cards in a petition must share the same role.", nameof(cards));
        }

        return firstRole;
    }

    /// <summary>
    /// Validates a Palace multi-card play: every non-Jack card shares one suit;
    /// Jacks act as the shared role, or — when every card is a Jack — the caller's
    /// explicit role.
    /// </summary>
    private static Role ValidatePalaceCards(List<Card> cards, Role? explicitRole)
    {
        Role? sharedRole = null;
        // The first non-Jack card fixes the suit; each later non-Jack card must match it. Two
        // Marketss and a Jack pass; mixed suits throw.
        foreach (var card in cards.Where(c => !c.IsJack))
        {
            var role = card.Name.Value.GetRole();
            if (sharedRole is null)
            {
                sharedRole = role;
                continue;
            }

            if (role != sharedRole)
            {
                throw new ArgumentException("All non-Jack cards in a Palace play must share the same role.", nameof(cards));
            }
        }

        if (sharedRole is not null)
        {
            return sharedRole.Value;
        }

        // The declared role is consulted only when every card is a Jack.
        if (!explicitRole.HasValue)
        {
            throw new ArgumentException("A role must be specified when leading with all Jacks in a Palace play.", nameof(explicitRole));
        }

        return explicitRole.Value;
    }
}
