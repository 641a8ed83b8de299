/*
 * Outer JSON wrapper whose "error" member holds the failure details.
 */
using System.Text.Json.Serialization;

namespace Lordabex.Core.Services;

public sealed record ApiErrorEnvelope(
    [property: JsonPropertyName("error")] ApiErrorBody Error);
