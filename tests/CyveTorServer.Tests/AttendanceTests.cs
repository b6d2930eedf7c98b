/*
 * Checks the attendance summary and the daily details for one seeded week: three users, one of
 * them with no data, a settings file giving a work-free Thursday and 8 expected hours, usage
 * timelines on one or two computers, and an applications timeline that does not count as presence.
 * Each test starts its own server from the same setup and signs in as the administrator.
 */
using Newtonsoft.Json.Linq;

namespace CyveTorServer.Tests;

public class AttendanceTests
{
    private const string Usage = "CyveTor/ComputerUsage";

    /// <summary>
    /// The week of Monday 7 December 2026, Thursday 10 a work-free day, 8 expected hours. Alice
    /// works Monday (8-17, away at noon), Tuesday (9-12), Wednesday (9-17) and Saturday; Bob only
    /// Monday (9-13), on two computers.
    /// </summary>
    private static TestServer StartWithWeek() =>
        new TestServer().WithUser(1, "alice", isAdministrator: true).WithUser(2, "bob").WithUser(3, "carol")
            .WithFile("settings.json", """{"workFreeDays":["2026-12-10"],"workTime":{"expectedWorkHours":{"enabled":true,"hours":8}}}""")
            .WithTimeline("alice-usage", 1, Usage,
                ("2026-12-07T08:00:00+01:00", "2026-12-07T12:00:00+01:00", "Active"),
                ("2026-12-07T12:00:00+01:00", "2026-12-07T13:00:00+01:00", "Away"),
                ("2026-12-07T13:00:00+01:00", "2026-12-07T17:00:00+01:00", "Active"),
                ("2026-12-08T09:00:00+01:00", "2026-12-08T12:00:00+01:00", "Active"),
                ("2026-12-09T09:00:00+01:00", "2026-12-09T17:00:00+01:00", "Active"),
                ("2026-12-12T10:00:00+01:00", "2026-12-12T12:00:00+01:00", "Active"))
            .WithTimeline("bob-usage-pc2", 2, "PC2", Usage, ("2026-12-07T09:00:00+01:00", "2026-12-07T11:00:00+01:00", "Active"))
            .WithTimeline("bob-usage-pc3", 2, "PC3", Usage, ("2026-12-07T11:00:00+01:00", "2026-12-07T13:00:00+01:00", "Active"))
            .WithTimeline("alice-apps", 1, "CyveTor/Applications", ("2026-12-11T09:00:00+01:00", "2026-12-11T17:00:00+01:00", "Active"))
            .Start();

    /// <summary>
    /// Flattens each summary row to name, active workdays, absent workdays and active work-free
    /// days, so a whole result compares as one array.
    /// </summary>
    private static (string Name, int Active, int Absent, int WorkFree)[] Items(JToken attendance) =>
        attendance["items"]!.Select(a => ((string)a["groupName"]!, (int)a["activeWorkdayCount"]!, (int)a["absentWorkdayCount"]!, (int)a["activeWorkFreeDayCount"]!)).ToArray();

    [Fact]
    public async Task Attendance_counts_active_absent_and_work_free_days_per_user()
    {
        using var server = StartWithWeek();
        using var client = await server.SignInAsync("alice");

        var week = await client.GetJsonAsync("ui-api/analytics/attendance?from=2026-12-07&to=2026-12-13");
        // The week has four workdays once the weekend and the work-free Thursday are left out.
        // Alice is active Monday to Wednesday, absent on Friday, where she has only application
        // data, and active on Saturday; bob is active only on Monday. The user without data gets
        // no row.
        Assert.Equal([("alice Name", 3, 1, 1), ("bob Name", 1, 3, 0)], Items(week));
        // Header totals count only users with rows: 4 workdays for each of two users gives 8, of
        // which 4 are active, so 4 / 8 = 50 percent.
        Assert.Equal("""{"totalWorkdays":8,"totalActiveWorkdays":4,"totalAbsentWorkdays":4,"totalActiveWorkFreeDays":1,"percentWorkdaysWorked":50.0}""",
            week["header"]!.ToString(Newtonsoft.Json.Formatting.None));

        var onlyAbsent = await client.GetJsonAsync("ui-api/analytics/attendance?from=2026-12-07&to=2026-12-09&attendanceFilter=1");
        // The absent filter keeps whole users with at least one absent workday, so alice, with
        // none from Monday to Wednesday, drops out, while the header still counts 3 workdays for
        // each of two users.
        Assert.Equal([("bob Name", 1, 2, 0)], Items(onlyAbsent));
        Assert.Equal(6, (int)onlyAbsent["header"]!["totalWorkdays"]!);
    }

    [Fact]
    public async Task Attendance_details_give_a_row_per_day_with_each_users_status()
    {
        using var server = StartWithWeek();
        using var client = await server.SignInAsync("alice");

        // Each day becomes a tuple with its users joined into one string in the response's order.
        // Wednesday's 9 to 17 is exactly the 8 expected hours and still carries +, and the
        // work-free Thursday without activity shows as absent for both users.
        var rows = (await client.GetJsonAsync("ui-api/analytics/attendance/getDetails?from=2026-12-06&to=2026-12-12"))["items"]!
            .Select(a => (
                Day: ((DateTime)a["date"]!).Day, Weekend: (bool)a["isWeekend"]!, WorkFree: (bool)a["isWorkFreeDay"]!,
                Users: string.Join(" ", a["users"]!.Select(u => $"{(int)u["attendanceStatus"]!}{((bool)u["isOverLimit"]! ? "+" : "")}{((bool)u["isUnderLimit"]! ? "-" : "")}"))))
            .ToArray();

        // 0 Active (+ over, - under the expected hours), 1 Absent, 2 Unknown.
        Assert.Equal(
            [(6, true, false, "2 2"), (7, false, false, "0+ 0-"), (8, false, false, "0- 1"), (9, false, false, "0+ 1"),
             (10, false, true, "1 1"), (11, false, false, "1 1"), (12, true, false, "0- 1")],
            rows);

        var onlyAbsent = await client.GetJsonAsync("ui-api/analytics/attendance/getDetails?from=2026-12-07&to=2026-12-09&attendanceFilter=1");
        // Bob is listed on every day, Monday included, when he was active, because the filter
        // picks users rather than days.
        Assert.All(onlyAbsent["items"]!, a => Assert.Equal(["bob Name"], a["users"]!.Select(u => (string)u["displayName"]!)));

        // A day after today has no data yet, so every user on it is Unknown.
        var tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
        var future = await client.GetJsonAsync($"ui-api/analytics/attendance/getDetails?from={tomorrow}&to={tomorrow}");
        Assert.All(future["items"]!.Single()["users"]!, a => Assert.Equal(2, (int)a["attendanceStatus"]!));
    }

    [Fact]
    public async Task Empty_ranges_and_users_without_data_do_not_fail_and_give_no_percentage()
    {
        using var server = StartWithWeek();
        using var client = await server.SignInAsync("alice");

        // A reversed range, a weekend-only range and a user with no data all give zero workdays,
        // and the percentage is then left null instead of being divided by zero.
        foreach (var query in new[] { "from=2026-12-09&to=2026-12-08", "from=2026-12-12&to=2026-12-13", "from=2026-12-07&to=2026-12-13&userIds=3" })
        {
            var attendance = await client.GetJsonAsync($"ui-api/analytics/attendance?{query}");
            Assert.Equal(JTokenType.Null, attendance["header"]!["percentWorkdaysWorked"]!.Type);
            Assert.Equal(0, (int)attendance["header"]!["totalWorkdays"]!);
        }

        // Even for a user without rows, the details still hold day items, each with an empty user
        // list.
        Assert.Empty((await client.GetJsonAsync("ui-api/analytics/attendance/getDetails?from=2026-12-07&to=2026-12-13&userIds=3"))["items"]!.First()["users"]!);
    }

    [Fact]
    public async Task Attendance_groups_by_computer_and_counts_only_the_asked_hours()
    {
        using var server = StartWithWeek();
        using var client = await server.SignInAsync("alice");

        // Grouped by computer, bob's two machines get a row each, and each row counts Monday as
        // active; alice's timeline, added without a computer, appears as PC1. In the hour filter
        // below, bob's Monday ends at 13:00 sharp, so he has nothing in hour 13 and is absent on
        // all four workdays.
        Assert.Equal([("alice Name (PC1)", 3, 1, 1), ("bob Name (PC2)", 1, 3, 0), ("bob Name (PC3)", 1, 3, 0)],
            Items(await client.GetJsonAsync("ui-api/analytics/attendance?from=2026-12-07&to=2026-12-13&groupBy=1")));
        // From 13:00 on, only Alice's Monday and Wednesday count.
        Assert.Equal([("alice Name", 2, 2, 0), ("bob Name", 0, 4, 0)],
            Items(await client.GetJsonAsync("ui-api/analytics/attendance?from=2026-12-07&to=2026-12-13&hoursOfDay=13,14,15,16,17")));
    }
}
