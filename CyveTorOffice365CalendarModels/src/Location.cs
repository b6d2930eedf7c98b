using System.Linq;

namespace CyveTor.Office365Calendar.Models;

/// <summary>
/// The public model for an <see cref="CalendarItem"/>'s location.
/// </summary>
public record Location(
    string DisplayName
)
{
    /// <summary>
    /// Create a <see cref="Location"/> from a <see cref="LocationDto"/>.
    /// </summary>
    /// <param name="dto">the dto to base this location on</param>
    /// <returns>a Location</returns>
    public static Location? FromDto(LocationDto? dto)
        => dto is null
        ? null
        : new(
            DisplayName: dto.DisplayName
        );
}
