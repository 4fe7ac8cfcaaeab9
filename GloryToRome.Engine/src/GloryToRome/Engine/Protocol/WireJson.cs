using System.Text.Json;
using System.Text.Json.Serialization;

namespace GloryToRome.Engine.Protocol;

/// <summary>
/// Shared JSON serializer options for the wire protocol (Web for property names, enums as strings).
/// </summary>
public static class WireJson
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads; the string enum converter
    /// writes enums by name, so renaming an enum member changes the wire format.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };
}
