/*
 * Reads or writes one Google Calendar event through a service account whose credentials come from
 * a JSON file. Each public method first calls getCalendarService, which loads and parses the
 * credentials, builds a CalendarService and checks that the target calendar can be read. The
 * method then disposes that service when it returns. InsertOrUpdateEvent maps an EventDescriptor
 * onto an Event and inserts or updates it, while GetEvent maps a fetched Event back into a
 * descriptor. Errors from the Google calls are caught and reported as a false or null result with
 * text in errorMessage.
 */
using System;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Calendar.v3.Data;
using System.Linq;

namespace MelroRa
{
    /// <summary>
    /// Holds no state between calls, so every call loads the credentials again and checks the
    /// calendar again.
    /// </summary>
    public static class Class
    {
        /// <summary>Retourne FALSE si échec</summary>
        public static bool InsertOrUpdateEvent(string jsonCredentialsFile, string calendarId, EventDescriptor descriptor, out string errorMessage)
        {
            using CalendarService calendarService = getCalendarService(jsonCredentialsFile, calendarId, out errorMessage);
            if (calendarService == null) return false;

            // An empty id is allowed and leads to an insert with a generated id. A supplied id
            // must pass IsIdValid, so "Event_1" fails on the capital and the underscore.
            if (!string.IsNullOrWhiteSpace(descriptor.Id) && !descriptor.IsIdValid())
            {
                errorMessage = "ID invalide ! (doit contenir uniquement des chiffres ou des lettres minuscules - min. 5)";
                return false;
            }

            Event newEvent = new Event
            {
                Id = string.IsNullOrWhiteSpace(descriptor.Id) ? TorlevikApi.Api.NewId().Replace("-", "").ToLower() : descriptor.Id,
                Summary = descriptor.Summary,
                Description = descriptor.Description,
                Start = new EventDateTime() { DateTime = descriptor.Start },
                End = new EventDateTime() { DateTime = descriptor.End }
            };
            // This test still sees the caller's own id, because the generated one is written back
            // only inside this branch.
            if (string.IsNullOrWhiteSpace(descriptor.Id))
            {
                // The generated id is copied into the descriptor before the insert runs, so the
                // caller sees it even when the insert fails.
                descriptor.Id = newEvent.Id;
                try
                {
                    calendarService.Events.Insert(newEvent, calendarId).Execute();
                }
                catch (Exception e)
                {
                    // Every handler here builds its message the same way: a context label, the
                    // exception message, then the inner exception's message on a new line when
                    // there is one.
                    errorMessage = "Insertion dans calendrier Google : " + e.Message + (e.InnerException != null ? "\r\n" + e.InnerException.Message : "");
                    return false;
                }
            }
            else
            {
                try
                {
                    // Update sends the whole event built above and addresses it by the caller's
                    // id.
                    calendarService.Events.Update(newEvent, calendarId, descriptor.Id).Execute();
                }
                catch (Exception e)
                {
                    // A missing event is detected by the NotFound status code. An update
                    // of an unknown id then becomes an insert that keeps the caller's id.
                    if ((e as Google.GoogleApiException)?.HttpStatusCode == System.Net.HttpStatusCode.NotFound) // le calendrier ne contient pas l'ID
                    {
                        try
                        {
                            calendarService.Events.Insert(newEvent, calendarId).Execute();
                        }
                        catch (Exception xe)
                        {
                            errorMessage = "Insertion dans calendrier Google : " + xe.Message + (xe.InnerException != null ? "\r\n" + xe.InnerException.Message : "");
                            return false;
                        }
                    }
                    else
                    {
                        // Any status other than NotFound, or an exception that is not a
                        // GoogleApiException, fails the update with no insert retry.
                        errorMessage = "Mise à jour dans calendrier Google : " + e.Message + (e.InnerException != null ? "\r\n" + e.InnerException.Message : "");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Retourne NULL si ERREUR ou eventId introuvable (placer un point d'arrêt ici en examinant errorMessage)</summary>
        public static EventDescriptor GetEvent(string jsonCredentialsFile, string calendarId, string eventId, out string errorMessage)
        {
            using CalendarService calendarService = getCalendarService(jsonCredentialsFile, calendarId, out errorMessage);
            if (calendarService == null) return null;

            Event e;
            try
            {
                e = calendarService.Events.Get(calendarId, eventId).Execute();
            }
            catch (Exception xe)
            {
                // A missing event returns null with errorMessage still null from
                // getCalendarService. This lets a caller tell "not found" apart from a failure.
                if ((xe as Google.GoogleApiException)?.HttpStatusCode == System.Net.HttpStatusCode.NotFound) return null; // le calendrier ne contient pas l'ID
                errorMessage = "Sélection entrée calendrier Google : " + xe.Message + (xe.InnerException != null ? "\r\n" + xe.InnerException.Message : "");
                return null;
            }

            var descriptor = new EventDescriptor() { Id = e.Id, Summary = e.Summary, Description = e.Description };
            // Start.DateTime is null for events that carry only a Date, such as all-day ones.
            // Those map to 1 January 1900 because the descriptor's dates are not nullable.
            descriptor.Start = e.Start.DateTime ?? new DateTime(1900, 1, 1);
            descriptor.End = e.End.DateTime ?? new DateTime(1900, 1, 1);
            return descriptor;
        }

        private static CalendarService getCalendarService(string jsonCredentialsFile, string calendarId, out string errorMessage)
        {
            // Cleared first, so a successful return leaves errorMessage null for both callers.
            errorMessage = null;

            string jsonCredentials = TorlevikApi.Api.FileToStr(@"<Other\" + jsonCredentialsFile);
            // Null or empty content is treated as a missing file.
            if (string.IsNullOrEmpty(jsonCredentials))
            {
                errorMessage = string.Format("Fichier non trouvé \"<Other\\{0}\" !", jsonCredentialsFile);
                return null;
            }

            Google.Apis.Auth.OAuth2.JsonCredentialParameters jsonParams;
            try
            {
                jsonParams = Google.Apis.Json.NewtonsoftJsonSerializer.Instance.Deserialize<Google.Apis.Auth.OAuth2.JsonCredentialParameters>(jsonCredentials);
            }
            catch (Exception e)
            {
                errorMessage = "Lecture de " + jsonCredentialsFile + " : " + e.Message + (e.InnerException != null ? "\r\n" + e.InnerException.Message : "");
                return null;
            }

            var initializer = new Google.Apis.Auth.OAuth2.ServiceAccountCredential.Initializer(jsonParams.ClientEmail, jsonParams.TokenUri);
            initializer.Scopes = new[] { CalendarService.Scope.Calendar };
            // Only ClientEmail, PrivateKey and TokenUri from the JSON file are used; the scope grants full
            // calendar access.
            Google.Apis.Auth.OAuth2.ServiceAccountCredential credential;
            try
            {
                // FromPrivateKey parses the key text, and a malformed key is reported against the
                // credentials file.
                credential = new Google.Apis.Auth.OAuth2.ServiceAccountCredential(initializer.FromPrivateKey(jsonParams.PrivateKey));
            }
            catch (Exception e)
            {
                errorMessage = "Lecture de " + jsonCredentialsFile + " : " + e.Message + (e.InnerException != null ? "\r\n" + e.InnerException.Message : "");
                return null;
            }
            CalendarService calendarService;
            try
            {
                calendarService = new CalendarService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "MelroRa"
                });
            }
            catch (Exception e)
            {
                errorMessage = "Création CalendarService Google : " + e.Message + (e.InnerException != null ? "\r\n" + e.InnerException.Message : "");
                return null;
            }

            try
            {
                // This call checks that the calendar exists and that the service account can reach
                // it, before any event call is made.
                calendarService.Calendars.Get(calendarId).Execute();
            }
            catch (Exception e)
            {
                // The service is disposed here because on this path it never reaches a caller's
                // using declaration.
                calendarService.Dispose();
                errorMessage = "Sélection du calendrier Google " + calendarId + " : " + e.Message + (e.InnerException != null ? "\r\n" + e.InnerException.Message : "");
                return null;
            }

            return calendarService;
        }
    }

    /// <summary>
    /// Carries event data between callers and Google's Event type. GetEvent fills it, and
    /// InsertOrUpdateEvent reads it and may set Id.
    /// </summary>
    public class EventDescriptor
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public bool IsIdValid()
        {
            if (Id == null)
                return false;
            // Accepts 5 to 1024 lowercase ASCII letters or digits. "abc12" passes, "abcd" is too
            // short, and "ab-12" fails on the dash.
            return System.Text.RegularExpressions.Regex.Match(Id, "^[a-z0-9]{5,1024}$").Success;
        }
    }
}
