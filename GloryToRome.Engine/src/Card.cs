namespace GloryToRome.Engine.Models;

/// <summary>
/// One physical card. Every copy is its own card with an id unique within its deck; a Jack has no
/// name.
/// </summary>
public sealed class Card
{
    public int Id { get; }
    public CardName? Name { get; }
    public bool IsJack => Name is null;

    private Card(int id, CardName? name)
    {
        Id = id;
        Name = name;
    }

    public static Card CreateOrderCard(int id, CardName name) => new(id, name);

    public static Card CreateJack(int id) => new(id, null);

    public override string ToString() => Name?.ToString() ?? "Jack";
}
