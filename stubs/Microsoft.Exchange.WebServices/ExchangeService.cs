// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data), with only what EWSLibrary uses.
// The Exchange server is not rebuilt: its stand-in is the text file that Url names (file:), laid out as exchange.txt is.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2013 }
    public enum ResolveNameSearchLocation { DirectoryOnly }
    public enum AvailabilityData { FreeBusyAndSuggestions }
    public enum ServiceError { NoError, ErrorMailRecipientNotFound }
    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }
    [Flags] public enum TraceFlags { None = 0, EwsResponse = 1 }

    public interface ITraceListener
    {
        void Trace(string traceType, string traceMessage);
    }

    public class WebCredentials
    {
        /// <summary>
        /// Both arguments are ignored in this stub, unlike the real WebCredentials, which keeps
        /// them to authenticate requests to the server.
        /// </summary>
        public WebCredentials(string username, string password) { }
    }

    public record EmailAddress(string Address);
    public record NameResolution(EmailAddress Mailbox);
    public class NameResolutionCollection : List<NameResolution> { }
    public record AttendeeInfo(string SmtpAddress);
    public record TimeWindow(DateTime StartTime, DateTime EndTime);
    public class AvailabilityOptions { public int MeetingDuration { get; set; } }
    public record CalendarEventDetails(string Subject, string Location, bool IsMeeting);
    public record CalendarEvent(LegacyFreeBusyStatus FreeBusyStatus, DateTime StartTime, DateTime EndTime, CalendarEventDetails Details);
    public record AttendeeAvailability(ServiceError ErrorCode, List<CalendarEvent> CalendarEvents);
    public record GetUserAvailabilityResults(List<AttendeeAvailability> AttendeesAvailability);

    public class ExchangeService
    {
        /// <summary>
        /// The requested version is ignored here, while the real class sends it with every request
        /// as the server version to use.
        /// </summary>
        public ExchangeService(ExchangeVersion requestedServerVersion) { }

        public WebCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public ITraceListener TraceListener { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public bool TraceEnabled { get; set; }

        // The mailboxes whose address or display name contains the name, ignoring case.
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation parameters, bool returnContactDetails)
        {
            string[] found = Read()["mailbox"].Where(line => line.Split('|').Skip(1).Any(part => part.Contains(nameToResolve, StringComparison.OrdinalIgnoreCase))).ToArray();
            Trace(found);
            NameResolutionCollection names = new NameResolutionCollection();
            names.AddRange(found.Select(line => new NameResolution(new EmailAddress(line.Split('|')[1]))));
            return names;
        }

        // Each attendee's events that overlap the window, by start time; an unknown mailbox gets an error and no events.
        public GetUserAvailabilityResults GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData, AvailabilityOptions options)
        {
            List<string> answer = new List<string>();
            List<AttendeeAvailability> results = new List<AttendeeAvailability>();
            ILookup<string, string> server = Read();
            foreach (AttendeeInfo attendee in attendees)
            {
                bool known = server["mailbox"].Any(line => Is(line, attendee.SmtpAddress));
                List<(string line, CalendarEvent calEvent)> found = server["event"].Where(line => known && Is(line, attendee.SmtpAddress))
                    .Select(line => (line, calEvent: Event(line)))
                    .Where(e => e.calEvent.StartTime < timeWindow.EndTime && e.calEvent.EndTime > timeWindow.StartTime)
                    .OrderBy(e => e.calEvent.StartTime).ToList();
                ServiceError error = known ? ServiceError.NoError : ServiceError.ErrorMailRecipientNotFound;
                answer.Add(attendee.SmtpAddress + "|" + error);
                answer.AddRange(found.Select(e => e.line));
                results.Add(new AttendeeAvailability(error, found.Select(e => e.calEvent).ToList()));
            }
            Trace(answer);
            return new GetUserAvailabilityResults(results);
        }

        // event|mailbox|status|start|end[|subject|location|meeting]
        static CalendarEvent Event(string line)
        {
            string[] f = line.Split('|');
            return new CalendarEvent(Enum.Parse<LegacyFreeBusyStatus>(f[2]),
                DateTime.Parse(f[3], CultureInfo.InvariantCulture), DateTime.Parse(f[4], CultureInfo.InvariantCulture),
                f.Length > 5 ? new CalendarEventDetails(f[5], f[6], bool.Parse(f[7])) : null);
        }

        static bool Is(string line, string address) => line.Split('|')[1].Equals(address, StringComparison.OrdinalIgnoreCase);

        // The server's lines by kind (mailbox, event), read once a request.
        ILookup<string, string> Read() => File.ReadAllLines(Url.LocalPath).ToLookup(line => line.Split('|')[0]);

        void Trace(IEnumerable<string> answer)
        {
            if (TraceEnabled && TraceFlags.HasFlag(TraceFlags.EwsResponse) && TraceListener != null)
                TraceListener.Trace("EwsResponse", string.Join("\n", answer) + "\n");
        }
    }
}
