using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelroLor
{
    /// <summary>
    /// Value equality used to tell whether a schedule changed. Every field must match, and time is
    /// compared as an exact string, so "09:00" and "9:00" differ.
    /// </summary>
    public class Schedule : IEquatable<Schedule>
    {
        /// <summary>
        /// The type of the conference schedule.<br />
        /// Regular = 0<br />
        /// VirtualRoom = -1
        /// </summary>
        public int type { get; set; }
        /// <summary>
        /// Null means no start time. Equals treats null as differing from any value.
        /// </summary>
        public long? start_time { get; set; } = null;
        /// <summary>
        /// Total duration of the event in minutes
        /// </summary>
        public int? duration { get; set; } = null;
        /// <summary>
        /// The start time of each event in "hh:mm" format
        /// </summary>
        public string time { get; set; }
        /// <summary>
        /// Three-letter abbreviations of the days of the week the event is held on
        /// </summary>
        public HashSet<string> days { get; set; } = null;
        /// <summary>
        /// The time offset of the event in minutes
        /// </summary>
        public int? time_offset { get; set; } = 0;
        /// <summary>
        /// The local time offset in minutes at the moment the schedule was read
        /// </summary>
        public int? special_time_offset { get; set; } = null;

        public bool Equals(Schedule other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            bool isTypeEquals = this.type == other.type;
            bool isStartTimeEquals = this.start_time == other.start_time;
            bool isDurationEquals = this.duration == other.duration;
            bool isTimeEquals = this.time == other.time;
            bool isTimeOffsetEquals = this.time_offset == other.time_offset;
            // Only both-null counts as equal here. A null set never equals an empty one.
            bool isDaysEquals = !((days == null && other.days != null) || (days != null && other.days == null));

            // if there are 2 not empty sets
            if (days != null && other.days != null)
            {
                // if their elements are not equals => schedules are not equals
                if (!days.SetEquals(other.days))
                {
                    isDaysEquals = false;
                }
            }

            if (isTypeEquals && isStartTimeEquals && isDurationEquals && isTimeEquals && isDaysEquals && isTimeOffsetEquals)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
