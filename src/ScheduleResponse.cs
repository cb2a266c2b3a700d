/*
 * Plain data types: a response holds a message, a list of schedules and a timestamp string set
 * when it is built; each schedule holds IDs, start and end dates, a string priority flag, per-day
 * flags and a list of video strings.
 */
using System;
using System.Collections.Generic;

namespace DrataLin
{
    public class ScheduleResponse
    {
        public string msg { get; set; }
        public List<Schedule> schedule { get; set; }
        public String currentDateTime { get; set; }
        public ScheduleResponse()
        {
            // Starts empty, not null, so entries can be added at once.
            this.schedule = new List<Schedule>();
            // Local time, day-month-year on a 12-hour clock; tt adds the AM/PM marker.
            this.currentDateTime = System.DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss tt");
        }
    }


    public class Schedule
    {
        public string scheduler_id { get; set; }
        public string asset_id { get; set; }
        public DateTime st_date { get; set; }
        public DateTime ed_date { get; set; }
        public string is_priority { get; set; }
        public Weekdays week_day { get; set; }
        public List<string> Videos { get; set; }
        public Schedule()
        {
            this.Videos = new List<string>();
        }
    }
    /// <summary>
    /// Each day is a string flag; "1" marks a day on which the schedule plays.
    /// </summary>
    public class Weekdays
    {
        public string wk_Monday { get; set; }
        public string wk_Tuesday { get; set; }
        public string wk_Wednesday { get; set; }
        public string wk_Thursday { get; set; }
        public string wk_Friday { get; set; }
        public string wk_Saturday { get; set; }
        public string wk_Sunday { get; set; }
    }
}
