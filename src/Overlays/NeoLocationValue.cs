/*
 * Immutable value describing a picked or geocoded place. Coordinates are nullable so a value can
 * hold address parts without a position, and as a record, two values with equal fields compare
 * equal.
 */
namespace SolleVo.UiKit.Blazor.Components.Overlays;

public sealed record NeoLocationValue
{
    public double? Latitude { get; init; }

    public double? Longitude { get; init; }

    public string Address { get; init; }

    public string PlaceId { get; init; }

    public string PlaceName { get; init; }

    public string Street { get; init; }

    public string HouseNumber { get; init; }

    public string District { get; init; }

    public string City { get; init; }

    public string Region { get; init; }

    public string PostalCode { get; init; }

    public string Country { get; init; }

    public string CountryCode { get; init; }
}
