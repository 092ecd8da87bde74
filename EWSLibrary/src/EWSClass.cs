/*
 * Gives an unmanaged caller, through COM, a way to connect to an Exchange Web Services endpoint
 * and then query calendar availability. Results go back through function pointers that the caller
 * passes as integers. EWSConnect builds one static ExchangeService that every instance shares, so
 * it must run before EWSQuery. EWSQuery resolves comma-separated names to mailbox addresses,
 * requests free/busy data over a date window and sends each calendar event to the callback as one
 * semicolon-separated line. Failures go through the same callback with code -1 instead of being
 * thrown, and an optional listener appends traced EWS responses to daily text files.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;

namespace EWSLibrary
{
    /// <summary>
    /// The string is marshalled as a UTF-16 pointer; the int carries the trace state reported by
    /// EWSConnect.
    /// </summary>
    public delegate void EWSConnectCallback(int intParam, [MarshalAs(UnmanagedType.LPWStr)] string strParam);
    /// <summary>
    /// The int is 0 for each event record and -1 for an error message.
    /// </summary>
    public delegate void EWSQueryCallback(int intParam, [MarshalAs(UnmanagedType.LPWStr)] string strParam);

    /// <summary>
    /// A fixed Guid keeps the COM class identity stable for registered clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("4f82aef5-65e1-49b7-b686-4df6cf245755")]
    public class EWSClass
    {
        /// <summary>
        /// Static, so a connection made through any instance serves queries from every instance.
        /// </summary>
        private static ExchangeService service = null;
        public EWSClass()
        { 
        }

        public int EWSConnect(int callbackPointer,string strUserId, string strPwd, string strUrl, int nTrace)
        {
            // The integer is treated as an unmanaged function pointer and wrapped as a managed
            // delegate.
            IntPtr intPtr = new IntPtr(callbackPointer);
            EWSConnectCallback connectCallback = (EWSConnectCallback)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(EWSConnectCallback));
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CallbackMethods.CertificateValidationCallBack); // 설정(Validation Callback 설정)
            service = new ExchangeService(ExchangeVersion.Exchange2013);// Set ExcgangeService's credentials.
            service.Credentials = new WebCredentials(strUserId, strPwd);//WebCredentials: NetworkCredential.

            if (nTrace == 1)
            {
                TraceListener myTraceListener = new TraceListener();
                if(myTraceListener != null)
                {
                   service.TraceListener = myTraceListener;
                   service.TraceFlags = TraceFlags.EwsResponse;
                   service.TraceEnabled = true;
                   // A value of 2 tells the caller that tracing was switched on; any other value
                   // is reported unchanged.
                   nTrace = 2;
                }
            }
           
            service.Url = new Uri(strUrl);
            connectCallback(nTrace, "service connect.");
            return 0;
        }
        public int EWSQuery(int callbackPointer, string strUsers, string strSDate, string strEDate)
        {
            IntPtr intPtr = new IntPtr(callbackPointer);
            EWSQueryCallback queryCallback = (EWSQueryCallback)Marshal.GetDelegateForFunctionPointer(intPtr, typeof(EWSQueryCallback));
            GetAvailabilityResults(queryCallback, strUsers, strSDate, strEDate);

            return 0;
        }
        static void GetAvailabilityResults(EWSQueryCallback callbackMethod, string Users, string startDate, string endDate)
        {
            string strReault = "";
            try
            {
                // Names are not trimmed, so "a, b" passes " b" with its leading space to
                // ResolveName.
                string[] aryUser = Users.Split(',');
                List<string> userList = new List<string>();

                foreach (string strUser in aryUser)
                {
                    // Only an exact single directory match is accepted; zero or several matches
                    // report -1 for that name, and the remaining names are still processed.
                    NameResolutionCollection namesDirectory = service.ResolveName(strUser, ResolveNameSearchLocation.DirectoryOnly, true);//ResolveName: Finds Active Directory contacts who match a partial name.     
                    if (namesDirectory.Count != 1)
                    {
                        strReault = String.Format("{0} is invalid user identity.", strUser);
                        callbackMethod(-1, strReault);
                        continue;
                    }
                    string strMailBox = namesDirectory[0].Mailbox.Address;
                    userList.Add(strMailBox);
                }
                // If no name resolved, no availability request is made and no further callback
                // fires.
                if (userList.Count > 0)
                { 
                    GetAvailabilityDetails(callbackMethod, startDate, endDate, userList.ToArray()); 
                }
            }
            catch (Exception ex)
            {
                strReault = ex.Message;
                callbackMethod(-1, strReault);
            }
        }
        static void GetAvailabilityDetails(EWSQueryCallback callbackMethod, String startDate, String endDate, params string[] emailAddresses)
        {
            DateTime value;
            // An unparsable start falls back to the current time.
            DateTime dtSDate = DateTime.TryParse(startDate, out value) ? value : DateTime.Now;
            // The end is used only if it parses and is not before the start; otherwise the window
            // is the start plus two days, so start 09:00 Monday with a bad end gives 09:00
            // Wednesday.
            DateTime dtEDate = DateTime.TryParse(endDate, out value) ? value >= dtSDate ? value : dtSDate.AddDays(2) : dtSDate.AddDays(2);

            List<AttendeeInfo> attendees = new List<AttendeeInfo>();
            foreach (string emailAddress in emailAddresses)
            {
                attendees.Add(new AttendeeInfo(emailAddress));
            }

            // Prepare the availability query.
            TimeWindow timeWindow = new TimeWindow(dtSDate, dtEDate);// Specify a time window to search for available times.
            AvailabilityOptions availabilityOptions = new AvailabilityOptions();// Specify availability options.
            availabilityOptions.MeetingDuration = 60;// Use a sixty-minute meeting duration.

            string header = "";
            string result = "";
            // Return availability data for the group of users.
            try
            {
                GetUserAvailabilityResults availabilityResults = service.GetUserAvailability(attendees, timeWindow, AvailabilityData.FreeBusyAndSuggestions, availabilityOptions);
                int i = 0;
                foreach (AttendeeAvailability availability in availabilityResults.AttendeesAvailability)
                {
                    // Pairs the i-th result with the i-th attendee by position, relying on results
                    // coming back in request order.
                    header = String.Format("{0};", attendees[i].SmtpAddress);
                    // Advances before the error check so attendees whose lookup failed still keep
                    // the pairing aligned for later results.
                    i++;
                    if (availability.ErrorCode.CompareTo(ServiceError.NoError) == 0)
                    {
                        foreach (CalendarEvent calEvent in availability.CalendarEvents)
                        {
                            if(calEvent.Details != null)
                            {
                                // Produces "address;status;start;end;subject;location;" with
                                // 24-hour timestamps.
                                result = header + String.Format("{0};{1};{2};{3};{4};"
                                                                , calEvent.FreeBusyStatus
                                                                , calEvent.StartTime.ToString("yyyy-MM-dd HH:mm:ss")
                                                                , calEvent.EndTime.ToString("yyyy-MM-dd HH:mm:ss")
                                                                , calEvent.Details.Subject
                                                                , calEvent.Details.Location
                                                                , calEvent.Details.IsMeeting);
                                callbackMethod(0, result);
                            }
                            else
                            {
                                // When no details are returned, subject and location are left
                                // empty so the field count matches detailed records.
                                result = header + String.Format("{0};{1};{2};;;"
                                                                , calEvent.FreeBusyStatus
                                                                , calEvent.StartTime.ToString("yyyy-MM-dd HH:mm:ss")
                                                                , calEvent.EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                                callbackMethod(0, result);
                            }
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                result = ex.Message;
                callbackMethod(-1, result);
            }
        }
    }

    /// <summary>
    /// Receives the EWS trace messages enabled in EWSConnect and writes each one to a file named
    /// after its trace type.
    /// </summary>
    public class TraceListener:ITraceListener
    {
        public void Trace(string traceType, string traceMessage)
        {
            CreateXMLTextFile(traceType, traceMessage);
        }
        private void CreateXMLTextFile(String fileName, String traceContent)
        {
            try
            {
                if (!System.IO.Directory.Exists(@".\\EWSTrace"))
                {
                    System.IO.Directory.CreateDirectory(@".\\EWSTrace"); // Create directory called EWSTrace
                }
                // One file per trace type per day, relative to the process's current directory.
                string path = @".\\EWSTrace\\" + System.DateTime.Now.ToString("yyyy-MM-dd") + "_" + fileName + ".txt";
                // A file's first entry is written without a separator; later entries are appended
                // and followed by a timestamped separator line.
                if (!System.IO.File.Exists(path))
                    System.IO.File.WriteAllText(path, traceContent); 
                else
                {
                    System.IO.File.AppendAllText(path, traceContent);
                    System.IO.File.AppendAllText(path, "==============" + System.DateTime.Now + "==============\n");
                }
            }
            catch (System.IO.IOException e)
            {
                // I/O errors are printed and swallowed so tracing does not interrupt the EWS
                // request.
                Console.WriteLine(e.Message);
            }
        }
    }
}
