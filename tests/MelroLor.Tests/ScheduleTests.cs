/*
 * Checks how Appointment.GetAppointmentScheduleData turns an Outlook meeting into the Schedule
 * sent to the server. A timed meeting gives type 1 with a Unix start and a duration in seconds. An
 * all-day meeting or an unsupported series gives type -1 with no time, and an open-ended daily or
 * weekly series gives type 0 with a time and day names. The tests also cover the ribbon's
 * StartTimeCheck and Schedule.Equals, and each builds its meeting with Meeting and reads it back
 * through ScheduleOf.
 */
using System;
using System.Collections.Generic;
using MelroLor.Utils;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Xunit;

namespace MelroLor.Tests
{
    /// <summary>
    /// How a meeting's time becomes the conference schedule, and when a start time is accepted.
    /// </summary>
    public class ScheduleTests
    {
        private readonly Host host;
        private readonly DateTime tomorrowAtTen = DateTime.Today.AddDays(1).AddHours(10);

        /// <summary>
        /// xUnit runs the constructor before every test, so each test starts from cleared user
        /// settings and a new Host.
        /// </summary>
        public ScheduleTests()
        {
            UserSettingsProvider.Clear();
            host = new Host();
        }

        private OutlookAppointmentItem Meeting(DateTime start, TimeSpan length)
        {
            var item = (OutlookAppointmentItem)host.Outlook.CreateItem(OlItemType.olAppointmentItem);
            item.Start = start;
            item.End = start + length;
            return item;
        }

        private static Schedule ScheduleOf(OutlookAppointmentItem item)
        {
            // The item goes in through a ComCleanser wrapper, as in the ribbon tests, and only the
            // Schedule part of the result is kept.
            return Appointment.GetAppointmentScheduleData(ComCleanser.AutoCleanup<AppointmentItem>(item)).Schedule;
        }

        [Fact]
        public void TimedMeetingSendsItsStartAndItsDurationWithTheServersExtraMinutes()
        {
            // Server settings set five extra minutes of conference time.
            host.AddIn.SetServerSettings(new Settings
            {
                defaults = new DefaultSettings { conference = new DefaultConferenceSettings { additional_conf_time = 5 } }
            });
            var schedule = ScheduleOf(Meeting(tomorrowAtTen, TimeSpan.FromHours(1)));
            Assert.Equal(1, schedule.type);
            Assert.Equal(new DateTimeOffset(tomorrowAtTen).ToUnixTimeSeconds(), schedule.start_time);
            // One hour plus the five extra minutes: 3600 + 5 × 60 = 3900 seconds.
            Assert.Equal(3900, schedule.duration);
        }

        [Fact]
        public void AllDayMeetingHasNoTime()
        {
            var item = Meeting(tomorrowAtTen.Date, TimeSpan.FromDays(1));
            item.AllDayEvent = true;
            var schedule = ScheduleOf(item);
            Assert.Equal(-1, schedule.type);
            Assert.Null(schedule.start_time);
            Assert.Null(schedule.duration);
        }

        [Fact]
        public void OpenEndedWeeklyAndDailySeriesRepeatOnTheServer()
        {
            var weekly = Meeting(tomorrowAtTen, TimeSpan.FromHours(1));
            // Asking for the recurrence pattern turns the meeting into a series; with only the day
            // mask changed it stays an open-ended weekly series, which gives type 0.
            weekly.GetRecurrencePattern().DayOfWeekMask = OlDaysOfWeek.olMonday | OlDaysOfWeek.olWednesday;
            var schedule = ScheduleOf(weekly);
            Assert.Equal(0, schedule.type);
            // The series time is the start's hour and minute as a zero-padded 24-hour string.
            Assert.Equal("10:00", schedule.time);
            Assert.Equal(new HashSet<string> { "monday", "wednesday" }, schedule.days);

            var daily = Meeting(tomorrowAtTen, TimeSpan.FromHours(1));
            var pattern = daily.GetRecurrencePattern();
            pattern.RecurrenceType = OlRecurrenceType.olRecursDaily;
            // A daily pattern with an empty day mask still yields all seven day names.
            pattern.DayOfWeekMask = 0;
            Assert.Equal(7, ScheduleOf(daily).days.Count);
        }

        [Fact]
        public void OtherSeriesFallBackToNoTime()
        {
            var everyOtherDay = Meeting(tomorrowAtTen, TimeSpan.FromHours(1));
            everyOtherDay.GetRecurrencePattern().RecurrenceType = OlRecurrenceType.olRecursDaily;
            // An every-other-day series is not one of the repeating kinds, so it falls back to
            // type -1.
            everyOtherDay.GetRecurrencePattern().Interval = 2;
            Assert.Equal(-1, ScheduleOf(everyOtherDay).type);

            var weeklyWithEnd = Meeting(tomorrowAtTen, TimeSpan.FromHours(1));
            // A weekly series with an end date also falls back to no time.
            weeklyWithEnd.GetRecurrencePattern().NoEndDate = false;
            Assert.Equal(-1, ScheduleOf(weeklyWithEnd).type);
        }

        [Fact]
        public void DurationStaysUnderAFullDay()
        {
            // A 30-hour meeting is capped at 86340 seconds, that is 24 hours less one minute
            // (86400 − 60).
            Assert.Equal(86340, ScheduleOf(Meeting(tomorrowAtTen, TimeSpan.FromHours(30))).duration);
        }

        [Fact]
        public void DayOfWeekMaskToListNamesEachDayOfTheMask()
        {
            Assert.Equal(new HashSet<string> { "sunday", "saturday" },
                Appointment.DayOfWeekMaskToList(OlDaysOfWeek.olSunday | OlDaysOfWeek.olSaturday));
        }

        [Fact]
        public void StartTimeCheckAcceptsSeriesAndTodaysAllDayMeetingsButNotAPastStart()
        {
            var past = Meeting(DateTime.Now.AddMinutes(-1), TimeSpan.FromHours(1));
            // A single meeting that started a minute ago is refused.
            Assert.False(host.Ribbon.StartTimeCheck(ComCleanser.AutoCleanup<AppointmentItem>(past)));

            // Turning the same item into a series makes the check pass despite the past start.
            past.GetRecurrencePattern();
            Assert.True(host.Ribbon.StartTimeCheck(ComCleanser.AutoCleanup<AppointmentItem>(past)));

            var today = Meeting(DateTime.Today, TimeSpan.FromDays(1));
            today.AllDayEvent = true;
            // An all-day meeting today starts at midnight, which is already past, yet it is
            // accepted.
            Assert.True(host.Ribbon.StartTimeCheck(ComCleanser.AutoCleanup<AppointmentItem>(today)));
        }

        [Fact]
        public void EqualsComparesEveryFieldAndTellsNoDaysFromNoneSet()
        {
            var schedule = new Schedule { type = 0, time = "09:00", days = new HashSet<string> { "monday", "friday" } };
            // Day sets compare by content, so their order does not matter.
            Assert.True(schedule.Equals(new Schedule { type = 0, time = "09:00", days = new HashSet<string> { "friday", "monday" } }));
            // Times compare as strings, so "9:00" differs from "09:00".
            Assert.False(schedule.Equals(new Schedule { type = 0, time = "9:00", days = schedule.days }));
            // A null day set and an empty one are not equal.
            Assert.False(new Schedule().Equals(new Schedule { days = new HashSet<string>() }));
        }
    }
}
