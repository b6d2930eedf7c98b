namespace CyveTor.Office365Calendar.Models;

/// <summary>
/// Represents an Office365 calendar including its items.
/// </summary>
/// <param name="Calendar">The Office365Calendar</param>
/// <param name="Items">An array of calendarItems</param>
public record CalendarWithItems(
    Office365Calendar Calendar,
    CalendarItem[] Items
);
