using System.Collections.Generic;

namespace CyveTor.Office365Calendar.Models;

/// <summary>
/// The public model for a calendar event.
/// </summary>
/// <param name="Id">The ID of the item</param>
/// <param name="Categories">The categories that are assigned to this item/event</param>
/// <param name="Subject">The item's subject</param>
/// <param name="Start">The item's start date and time</param>
/// <param name="End">The item's end date and time</param>
/// <param name="Location">The item's location</param>
/// <param name="IsAllDay">Determine whether the event is an all-day event</param>
public record CalendarItem(
    string Id,
    List<object> Categories,
    string Subject,
    Start Start,
    End End,
    Location Location,
    bool IsAllDay
);
