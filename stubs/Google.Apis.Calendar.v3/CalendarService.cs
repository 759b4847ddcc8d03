// Stand-in for the Google.Apis.Calendar.v3 client, which the NuGet registry here does not serve: only the
// members that MelroRa calls, built on the real Google.Apis, against the stand-in server in stubs/CalendarServer.
using System;
using System.Collections.Generic;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public static class Scope
        {
            public const string Calendar = "https://www.googleapis.com/auth/calendar";
        }

        public CalendarService(Initializer initializer) : base(initializer)
        {
            Events = new EventsResource(this);
            Calendars = new CalendarsResource(this);
        }

        public EventsResource Events { get; }
        public CalendarsResource Calendars { get; }
        public override string Name => "calendar";
        public override string BaseUri => "http://127.0.0.1:8085/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override IList<string> Features => new string[0];
    }

    public class CalendarsResource
    {
        private readonly IClientService service;
        public CalendarsResource(IClientService service) { this.service = service; }

        public CalendarRequest<Data.Calendar> Get(string calendarId) =>
            new CalendarRequest<Data.Calendar>(service, "GET", "calendars/{calendarId}", null, calendarId, null);
    }

    public class EventsResource
    {
        private readonly IClientService service;
        public EventsResource(IClientService service) { this.service = service; }

        public CalendarRequest<Event> Get(string calendarId, string eventId) =>
            new CalendarRequest<Event>(service, "GET", "calendars/{calendarId}/events/{eventId}", null, calendarId, eventId);

        public CalendarRequest<Event> Insert(Event body, string calendarId) =>
            new CalendarRequest<Event>(service, "POST", "calendars/{calendarId}/events", body, calendarId, null);

        public CalendarRequest<Event> Update(Event body, string calendarId, string eventId) =>
            new CalendarRequest<Event>(service, "PUT", "calendars/{calendarId}/events/{eventId}", body, calendarId, eventId);
    }

    public class CalendarRequest<T> : ClientServiceRequest<T>
    {
        private readonly object body;

        public CalendarRequest(IClientService service, string httpMethod, string restPath, object body, string calendarId, string eventId) : base(service)
        {
            HttpMethod = httpMethod;
            RestPath = restPath;
            this.body = body;
            CalendarId = calendarId;
            EventId = eventId;
            InitParameters();
        }

        [RequestParameter("calendarId", RequestParameterType.Path)]
        public string CalendarId { get; }

        [RequestParameter("eventId", RequestParameterType.Path)]
        public string EventId { get; }

        /// <summary>
        /// The real request classes name their methods get, insert and update, not by the HTTP
        /// verb.
        /// </summary>
        public override string MethodName => HttpMethod;
        public override string HttpMethod { get; }
        public override string RestPath { get; }

        protected override object GetBody() => body;

        protected override void InitParameters()
        {
            base.InitParameters();
            foreach (string name in new[] { "calendarId", "eventId" })
                if (RestPath.Contains("{" + name + "}"))
                    RequestParameters.Add(name, new Discovery.Parameter { Name = name, IsRequired = true, ParameterType = "path" });
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    /// <summary>
    /// Empty here, so a fetched calendar's fields are dropped, while the real class carries its id,
    /// summary and more.
    /// </summary>
    public class Calendar
    {
    }

    /// <summary>
    /// Only five of the real Event's fields, so any others in the response are dropped.
    /// </summary>
    public class Event
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("start")] public EventDateTime Start { get; set; }
        [JsonProperty("end")] public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        [JsonProperty("dateTime")] private string dateTime;

        // Read as the machine's local time, whatever UTC offset the server writes.
        [JsonIgnore]
        public DateTime? DateTime
        {
            get => Utilities.GetDateTimeFromString(dateTime);
            set => dateTime = Utilities.GetStringFromDateTime(value);
        }
    }
}
