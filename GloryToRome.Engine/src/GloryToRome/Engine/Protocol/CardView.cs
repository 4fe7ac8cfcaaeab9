using GloryToRome.Engine.Models;

namespace GloryToRome.Engine.Protocol;

/// <summary>One card as shown on a board; a Jack has no name.</summary>
public sealed record CardView(CardName? Name, bool IsJack)
{
    public static CardView From(Card card) => new(card.Name, card.IsJack);
}
