using System.Collections.Frozen;

namespace GloryToRome.Engine.Models;

/// <summary>
/// Defines the single source of truth for the bidirectional mapping between Material and Role.
/// Material and Role names are direct mirrors (Rubble=Laborer, Wood=Craftsman, etc.). 
/// Both mappings are immutable after initialization.
/// </summary>
public static class MaterialRoleMap
{
    /// <summary>
    /// Maps each material type to its corresponding role.
    /// Bidirectional mirror pattern: Material.Rubble -> Role.Laborer, Material.Wood -> Role.Craftsman, etc.
    /// Immutable after initialization.
    /// </summary>
    public static FrozenDictionary<Material, Role> MaterialToRole { get; } = new Dictionary<Material, Role>
    {
        [Material.Rubble] = Role.Laborer,
        [Material.Wood] = Role.Craftsman,
        [Material.Brick] = Role.Legionary,
        [Material.Concrete] = Role.Architect,
        [Material.Stone] = Role.Merchant,
        [Material.Marble] = Role.Patron
    }.ToFrozenDictionary();

    /// <summary>
    /// Reverse mapping: each role type to its corresponding material.
    /// Derived at initialization from MaterialToRole by inverting it.
    /// Immutable after initialization.
    /// </summary>
    public static FrozenDictionary<Role, Material> RoleToMaterial { get; } = MaterialToRole
        .ToDictionary(kvp => kvp.Value, kvp => kvp.Key)
        .ToFrozenDictionary();

    /// <summary>
    /// Maps each material to its numeric value (1, 2, or 3) for structure scoring.
    /// Rubble/Wood=1, Brick/Concrete=2, Stone/Marble=3.
    /// Immutable after initialization.
    /// </summary>
    public static FrozenDictionary<Material, int> MaterialToValue { get; } = new Dictionary<Material, int>
    {
        [Material.Rubble] = 1,
        [Material.Wood] = 1,
        [Material.Brick] = 2,
        [Material.Concrete] = 2,
        [Material.Stone] = 3,
        [Material.Marble] = 3
    }.ToFrozenDictionary();

    /// <summary>
    /// The static constructor runs after all three property initializers above, so the maps it
    /// checks are already built; any failure surfaces as a TypeInitializationException on first use
    /// of this class.
    /// </summary>
    static MaterialRoleMap()
    {
        ValidateMappings();
    }

    /// <summary>
    /// Throws at type load rather than letting a missing entry turn into a KeyNotFoundException
    /// deep inside scoring or role resolution.
    /// </summary>
    private static void ValidateMappings()
    {
        var allMaterials = Enum.GetValues<Material>();
        var allRoles = Enum.GetValues<Role>();

        // Ensure all materials have mappings
        foreach (var material in allMaterials)
        {
            // Role and Value are checked separately because they are independent tables and either
            // could miss a newly added Material.
            if (!MaterialToRole.ContainsKey(material))
                throw new InvalidOperationException($"Material {material} has no Role mapping");
            if (!MaterialToValue.ContainsKey(material))
                throw new InvalidOperationException($"Material {material} has no Value mapping");
        }

        // Ensure all roles have mappings
        foreach (var role in allRoles)
        {
            // A Role with no Material means either a new Role was added or two materials map to
            // the same role; the second case would also make the inversion throw on a duplicate
            // key before reaching here.
            if (!RoleToMaterial.ContainsKey(role))
                throw new InvalidOperationException($"Role {role} has no Material mapping");
        }

        // Ensure mappings are bidirectional
        foreach (var (material, role) in MaterialToRole)
        {
            // With both key sets complete, this round-trip check confirms the inversion is a true
            // one-to-one mirror.
            if (RoleToMaterial[role] != material)
                throw new InvalidOperationException(
                    $"Bidirectional mapping inconsistency: {material} -> {role} -> {RoleToMaterial[role]}");
        }

        // Ensure values are 1, 2, or 3
        foreach (var (material, value) in MaterialToValue)
        {
            // Scoring relies on the 1 to 3 range, so a zero or larger value is rejected here.
            if (value < 1 || value > 3)
                throw new InvalidOperationException($"Material {material} has invalid value {value}");
        }
    }

    /// <summary>
    /// Get the role corresponding to a material.
    /// </summary>
    public static Role GetRole(Material material) => MaterialToRole[material];

    /// <summary>
    /// Get the material corresponding to a role.
    /// </summary>
    public static Material GetMaterial(Role role) => RoleToMaterial[role];

    /// <summary>
    /// Get the numeric value (1, 2, or 3) for a material.
    /// </summary>
    public static int GetValue(Material material) => MaterialToValue[material];
}

/// <summary>
/// Extension methods for Material for convenient access to role and value mappings.
/// </summary>
public static class MaterialExtensions
{
    /// <summary>
    /// Get the role corresponding to this material.
    /// </summary>
    public static Role ToRole(this Material material) => MaterialRoleMap.GetRole(material);

    /// <summary>
    /// Get the numeric value (1, 2, or 3) of this material.
    /// </summary>
    public static int GetValue(this Material material) => MaterialRoleMap.GetValue(material);
}

/// <summary>
/// Extension methods for Role for convenient access to material mappings.
/// </summary>
public static class RoleExtensions
{
    /// <summary>
    /// Get the material corresponding to this role.
    /// </summary>
    public static Material ToMaterial(this Role role) => MaterialRoleMap.GetMaterial(role);
}
