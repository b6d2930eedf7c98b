using System;
using System.Linq;

namespace CyveTor.Office365Calendar.Models;

/// <summary>
/// The public model for the ending of an <see cref="CalendarItem"/>
/// </summary>
/// <param name="DateTime">The date and time of the item's end</param>
/// <param name="TimeZone">The time zone of the end date</param>
public record End(
    DateTime DateTime,
    string TimeZone
)
{
    /// <summary>
    /// Create an <see cref="End"/> from an <see cref="EndDto"/>.
    /// </summary>
    public static End FromDto(EndDto dto)
    {
        // Copies both values as they are, with no time zone conversion. Unlike Location.FromDto, a
        // null dto throws here.
        return new(
            DateTime:       dto.DateTime,
            TimeZone:       dto.TimeZone
        );
    }
}
