namespace GloryToRome.Engine.Models;

/// <summary>
/// Represents a Site in the Rome simulation.
/// Each Site holds a single Material.
/// The AcquisitionNote can be changed, but all structural
/// properties remain fixed after creation.
/// </summary>
public sealed class Site : IEquatable<Site>
{
    /// <summary>
    /// Gets the unique identifier for this Site.
    /// </summary>
    public int Id { get; }

    /// <summary>
    /// Gets the material type contained in this Site.
    /// </summary>
    public Material Material { get; }

    /// <summary>
    /// Gets the resource value of this Site, derived from its Material.
    /// </summary>
    public int Value => MaterialRoleMap.GetValue(Material);

    /// <summary>
    /// Gets a value indicating whether this Site is outside the town center.
    /// </summary>
    public bool IsOutOfTown { get; }

    /// <summary>
    /// Provenance of the source material (informational).
    /// Not part of identity.
    /// </summary>
    public string? AcquisitionNote { get; set; }

    private Site(int id, Material material, bool isOutOfTown)
    {
        Id = id;
        Material = material;
        IsOutOfTown = isOutOfTown;
    }

    /// <summary>
    /// Factory method to create a new Site.
    /// </summary>
    /// <param name="id">Unique site identifier.</param>
    /// <param name="material">Material type contained in the site.</param>
    /// <param name="isOutOfTown">Flag indicating if the site is located out of town.</param>
    /// <returns>A newly created Site instance.</returns>
    public static Site Create(int id, Material material, bool isOutOfTown)
    {
        return new Site(id, material, isOutOfTown);
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // The text omits Id, so distinct sites can print identically.
        string location = IsOutOfTown ? "Out-of-Town" : "In-Town";
        return $"Site [{Material}, {location}]";
    }

    /// <inheritdoc />
    public bool Equals(Site? other)
    {
        // Uses "is null" rather than == so the overloaded operator is not re-entered.
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // Identity is the Id alone, so two sites with the same Id but different Material or
        // location count as equal, and AcquisitionNote never affects equality.
        return Id == other.Id;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return Equals(obj as Site);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Matches Equals by using only Id, and Id is fixed after creation, so a Site keeps its
        // hash while it sits in a set or dictionary.
        return Id;
    }

    /// <summary>
    /// Equality operator for Sites.
    /// </summary>
    public static bool operator ==(Site? left, Site? right)
    {
        // Two nulls are equal; a null left side must not call Equals.
        if (left is null)
            return right is null;
        return left.Equals(right);
    }

    /// <summary>
    /// Inequality operator for Sites.
    /// </summary>
    public static bool operator !=(Site? left, Site? right)
    {
        return !(left == right);
    }
}
